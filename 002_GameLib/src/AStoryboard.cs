/*
 * Schedules child animations on a parent AnimationManager. Frame-keyed entries sit in a priority
 * queue and are released once the storyboard's own step reaches their frame. Idle-queue entries
 * start one at a time, and only when no child is active. Started children go to the parent and are
 * tracked in _active until complete. Initialize must run before Advance, because it supplies
 * _parent.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace GameLib
{
    public class AStoryboard : IAnimation
    {
        private PriorityQueue<int, IAnimation> _queue = new PriorityQueue<int, IAnimation>();
        private Queue<IAnimation> _idleQueue = new Queue<IAnimation>();
        private List<IAnimation> _active = new List<IAnimation>();
        private AnimationManager _parent;
        private int _start;

        public void BeginNow(IAnimation anim)
        {
            BeginAt(0, anim);
        }

        public void BeginAt(int frame, IAnimation anim)
        {
            _queue.Enqueue(frame, anim);
        }

        public void ActionAt(int frame, Action act)
        {
            _queue.Enqueue(frame, new AAction(act));
        }

        public void Then(IAnimation anim)
        {
            BeginAfter(anim);
        }

        public void Then(Action act)
        {
            BeginAfter(new AAction(act));
        }

        public void BeginAfter(IAnimation anim)
        {
            _idleQueue.Enqueue(anim);
        }

        public void BeginAfter(IAnimation newAnim, IAnimation prevAnim)
        {
            // Chains through prevAnim's completion event instead of the queues. Because newAnim
            // joins _active right away, the storyboard keeps running until newAnim completes.
            prevAnim.evAnimationComplete += (IAnimation a) => _parent.AddAnimation(newAnim);
            _active.Add(newAnim);
        }

        public override void Initialize(AnimationManager manager)
        {
            _start = manager.Tick;
            _parent = manager;
        }

        public override bool Advance(int tick)
        {
            int step = tick - _start;
            _active.RemoveAll(i => i.Complete);

            while (!_queue.IsEmpty && _queue.LowestPriority() <= step)
            {
                var e = _queue.DequeueLowest();
                _parent.AddAnimation(e);
                _active.Add(e);
            }

            // Only one idle entry starts per tick. For example, RunSequentially(a, b) starts a,
            // then starts b on the first tick after a is seen complete.
            if (_active.Count == 0 && _idleQueue.Count > 0)
            {
                var anim = _idleQueue.Dequeue();
                _parent.AddAnimation(anim);
                _active.Add(anim);
            }

            // The storyboard finishes only when no child is active and no frame-keyed entry is
            // pending.
            if (_active.Count == 0 && _queue.IsEmpty)
                return false;

            return true;
        }

        public override void Cleanup(AnimationManager manager)
        {
            base.Cleanup(manager);
            // Cancels children still running, so ending a storyboard also stops whatever it
            // started.
            _active.ForEach(a => a.Cancel());
        }

        public static AStoryboard RunSequentially(params IAnimation[] anims)
        {
            var result = new AStoryboard();
            foreach(var a in anims)
            {
                result.BeginAfter(a);
            }
            return result;
        }
    }
}
