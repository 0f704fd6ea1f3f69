/*
 * Drives an AnimationManager by hand, one Update at a time, and checks on which Update postponed
 * actions, storyboard children, completion and cleanup events and awaiters fire. Each test counts
 * Updates from 1 in a local variable that its callbacks capture, so every callback records the
 * Update it ran on. FirstUpdateWhere turns a condition into the number of Updates it took to hold.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GameLib;
using Xunit;

namespace BossRush.Tests
{
    /// <summary>
    /// AnimationManager timing: every check counts Updates from the call, and records the Update
    /// on which something happens.
    /// </summary>
    public class AnimationTests
    {
        /// <summary>
        /// Stays active until it is cancelled or replaced, since Advance returns true on every
        /// call; the counters tell a test how many Updates reached it and whether cleanup ran.
        /// </summary>
        class Probe : IAnimation
        {
            public int Advances;
            public int Cleanups;
            public override bool Advance(int tick)
            {
                Advances++;
                return true;
            }
            public override void Cleanup(AnimationManager manager)
            {
                Cleanups++;
            }
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(1, 1)]
        [InlineData(3, 3)]
        public void PostponeRunsOnTheNthUpdate(int frames, int expected)
        {
            var m = new AnimationManager();
            var runs = new List<int>();
            int update = 0;
            // Frames 0 and 1 both run on Update 1, so even a zero delay waits for the next Update
            // instead of running inside Postpone; frames 3 runs on Update 3.
            m.Postpone(frames, () => runs.Add(update));
            for (update = 1; update <= 6; update++)
                m.Update();
            Assert.Equal(new[] { expected }, runs);
        }

        [Theory]
        [InlineData(0, 3)]
        [InlineData(1, 3)]
        [InlineData(2, 4)]
        public void PostponeFromInsideUpdateCountsFromTheNextUpdate(int frames, int expected)
        {
            var m = new AnimationManager();
            var runs = new List<int>();
            int update = 0;
            // The outer action runs during Update 2, and the inner delay then counts from Update
            // 3: frames 0 and 1 land on Update 3, and frames 2 on Update 4.
            m.Postpone(2, () => m.Postpone(frames, () => runs.Add(update)));
            for (update = 1; update <= 6; update++)
                m.Update();
            Assert.Equal(new[] { expected }, runs);
        }

        [Fact]
        public void StoryboardStartsChildrenOnTheirFrames()
        {
            var m = new AnimationManager();
            var started = new List<(string, int)>();
            int update = 0;
            var sb = new AStoryboard();
            // Frame 0 fires on Update 1 and frame 3 on Update 4, so storyboard frame n is Update n
            // + 1; the timer begun at frame 1 therefore starts on Update 2.
            sb.ActionAt(0, () => started.Add(("at0", update)));
            sb.ActionAt(3, () => started.Add(("at3", update)));
            sb.BeginAt(1, new ATimer(4));
            // Idle items wait for every child: the timer ends on update 6, the storyboard sees it
            // on update 7.
            sb.Then(() => started.Add(("then", update)));
            m.AddAnimation(sb);
            for (update = 1; update <= 10; update++)
                m.Update();
            Assert.Equal(new[] { ("at0", 1), ("at3", 4), ("then", 7) }, started);
        }

        [Fact]
        public void CancelRunsCleanupButNotComplete()
        {
            var m = new AnimationManager();
            var a = new Probe();
            int complete = 0, cleanup = 0;
            a.evAnimationComplete += x => complete++;
            a.evAnimationCleanup += x => cleanup++;
            m.AddAnimation(a);
            m.Update();
            // Cancel clears IsActive at once; after it Advance is never called again, Cleanup and
            // evAnimationCleanup run exactly once, and evAnimationComplete never fires.
            a.Cancel();
            Assert.False(IAnimation.IsActive(a));
            m.Update();
            m.Update();
            Assert.Equal(1, a.Advances);
            Assert.Equal(1, a.Cleanups);
            Assert.Equal(0, complete);
            Assert.Equal(1, cleanup);
        }

        [Fact]
        public void FinishRunsCompleteThenCleanup()
        {
            var m = new AnimationManager();
            var order = new List<string>();
            // Five Updates are more than AFor(2) needs, so both events have fired by the assert,
            // and the list shows evAnimationComplete comes before evAnimationCleanup.
            var a = new AFor(2, i => { });
            a.evAnimationComplete += x => order.Add("complete");
            a.evAnimationCleanup += x => order.Add("cleanup");
            m.AddAnimation(a);
            for (int i = 0; i < 5; i++)
                m.Update();
            Assert.Equal(new[] { "complete", "cleanup" }, order);
        }

        [Fact]
        public void AsyncDelayCompletesOnTheNthUpdate()
        {
            var m = new AnimationManager();
            // AsyncDelay(3) completes its task on the same Update that Postpone(3) would run on.
            var t = m.AsyncDelay(3);
            Assert.Equal(3, FirstUpdateWhere(m, () => t.IsCompleted));
        }

        [Fact]
        public void AwaitedAnimationResumesOnTheUpdateItEnds()
        {
            // Clears the synchronization context so the continuation after await is not queued to
            // a context that this test never pumps; the asserts then show it ran within the Update
            // that ended the animation.
            SynchronizationContext.SetSynchronizationContext(null);
            var m = new AnimationManager();
            // AFor(2) advances with steps 0, 1, 2 and ends on its fourth Update.
            var a = new AFor(2, i => { });
            m.AddAnimation(a);
            int resumedAt = -1;
            Task waiter = AwaitAndRecord(a, m, t => resumedAt = t);
            Assert.Equal(4, FirstUpdateWhere(m, () => waiter.IsCompleted));
            // Tick, read inside the continuation, is 4 as well, the same count of Updates on this
            // fresh manager.
            Assert.Equal(4, resumedAt);

            // A cancelled animation releases its awaiters too, on the Update that removes it.
            var b = new Probe();
            m.AddAnimation(b);
            m.Update();
            // The awaiter is taken before Cancel; it stays pending right after Cancel and
            // completes on the next Update.
            var awaiter = b.GetAwaiter();
            b.Cancel();
            Assert.False(awaiter.IsCompleted);
            Assert.Equal(1, FirstUpdateWhere(m, () => awaiter.IsCompleted));
        }

        [Fact]
        public void ReplaceAnimationLeavesOnlyTheReplacementRunning()
        {
            var m = new AnimationManager();
            var a = new Probe();
            var b = new Probe();
            m.AddAnimation(a);
            m.Update();
            // ReplaceAnimation returns the replacement; a keeps its one Advance and gets its
            // cleanup, while b advances on both later Updates and stays active.
            Assert.Same(b, m.ReplaceAnimation(a, b));
            m.Update();
            m.Update();
            Assert.Equal(1, a.Advances);
            Assert.Equal(1, a.Cleanups);
            Assert.Equal(2, b.Advances);
            Assert.True(IAnimation.IsActive(b));
        }

        /// <summary>
        /// Records m.Tick at the moment the await resumes, which separates the Update of the resume
        /// from the Update on which the Task is later found complete.
        /// </summary>
        static async Task AwaitAndRecord(IAnimation anim, AnimationManager m, System.Action<int> record)
        {
            await anim;
            record(m.Tick);
        }

        /// <summary>
        /// Runs Updates until done() holds after one, and returns how many it took (counted from
        /// the call).
        /// </summary>
        static int FirstUpdateWhere(AnimationManager m, System.Func<bool> done)
        {
            // Caps the wait at 20 Updates and returns -1 if the condition never holds, so a
            // condition that never comes true fails the assert instead of looping.
            for (int i = 1; i <= 20; i++)
            {
                m.Update();
                if (done())
                    return i;
            }
            return -1;
        }
    }
}
