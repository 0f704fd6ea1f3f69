using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GameLib
{
    /// <summary>
    /// Runs a set of animations on its own tick counter. Global is app-wide and updated by the
    /// engine every frame; each scene's InterfaceManager owns another.
    /// </summary>
    public class AnimationManager
    {
        public static AnimationManager Global = new AnimationManager();

        /// <summary>
        /// Starts at 0 and goes up by one at the top of each Update.
        /// </summary>
        public int Tick { get; private set; }

        private List<IAnimation> _animations = new List<IAnimation>();
        private bool _updating;

        /// <summary>
        /// The animation starts on the next Update, or on the current one when added from inside
        /// Update (a callback, a storyboard). It starts by Initialize, then Advance in that same
        /// Update with the same Tick, so its first step is 0. Example: added between updates at
        /// Tick 10, it is initialized at Tick 11 and first advanced with 11.
        /// </summary>
        public void AddAnimation(IAnimation anim)
        {
            anim.Reset();
            _animations.Add(anim);
        }

        /// <summary>
        /// Cancels previous, if any, and starts replacement, so a slot holds one animation at a
        /// time.
        /// </summary>
        public IAnimation ReplaceAnimation(IAnimation previous, IAnimation replacement)
        {
            previous?.Cancel();
            if (replacement != null)
                AddAnimation(replacement);
            return replacement;
        }

        /// <summary>
        /// Runs callback on the frames-th Update after this call; 0 counts as 1, the next Update.
        /// An ATimer of n cycles ends on its (n + 1)-th Advance. Added between updates it first
        /// advances on the next Update, so it needs frames - 1 cycles; added from inside Update it
        /// first advances on this one, so it needs frames.
        /// </summary>
        public ATimer Postpone(int frames, Action callback)
        {
            int cycles = Math.Max(frames, 1);
            if (!_updating)
                cycles--;
            var timer = new ATimer(cycles, a => callback());
            AddAnimation(timer);
            return timer;
        }

        /// <summary>
        /// Completes on the frames-th Update after this call, as Postpone counts.
        /// </summary>
        public Task AsyncDelay(int frames)
        {
            return Postpone(frames, () => { }).Finished;
        }

        /// <summary>
        /// Polls condition once per Update from the next one, and completes on the first Update
        /// where it returns true.
        /// </summary>
        public Task AsyncWaitPollCondition(Func<bool> condition)
        {
            return AsyncRunWaitForAnimations(new ALoop(i => !condition()));
        }

        /// <summary>
        /// Adds anim and completes when it is removed, finished or cancelled.
        /// </summary>
        public Task AsyncRunWaitForAnimations(IAnimation anim)
        {
            AddAnimation(anim);
            return anim.Finished;
        }

        /// <summary>
        /// Walks the list by index and rereads its length, so animations added from callbacks
        /// are started in this same pass. Removed ones are only marked inside the loop and dropped
        /// from the list after it.
        /// </summary>
        public void Update()
        {
            Tick++;
            _updating = true;
            for (int i = 0; i < _animations.Count; i++)
            {
                var anim = _animations[i];
                if (anim.Removed)
                    continue;

                if (!anim.Cancelled)
                {
                    if (!anim.Started)
                    {
                        anim.Started = true;
                        anim.Initialize(this);
                    }

                    // Complete can also be set from outside (Dispose, Stop, a finished task).
                    if (!anim.Complete && anim.Advance(Tick))
                        continue;

                    // Advance may have cancelled it through a callback.
                    if (!anim.Cancelled)
                    {
                        anim.Complete = true;
                        anim.RaiseComplete();
                    }
                }

                anim.Remove(this);
            }
            _animations.RemoveAll(a => a.Removed);
            _updating = false;
        }

        public void Render()
        {
            for (int i = 0; i < _animations.Count; i++)
            {
                var anim = _animations[i];
                if (anim.Started && !anim.Complete)
                    anim.Render(Tick);
            }
        }

        public void Draw()
        {
            for (int i = 0; i < _animations.Count; i++)
            {
                var anim = _animations[i];
                if (anim.Started && !anim.Complete)
                    anim.Draw(Tick);
            }
        }
    }
}
