/*
 * Provides three tick-driven timers. ATimer runs a fixed number of ticks from Initialize, and
 * Postpone can restart it. AQueueTimer runs queued actions one per interval. ARecurringTimer
 * raises evTick every interval ticks. The last two never end through Advance; they stop only when
 * Dispose sets Complete.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class ATimer : IAnimation
    {
        private int _cycles;
        private int _end;
        private AnimationManager _manager;

        public ATimer(int cycles)
        {
            _cycles = cycles;
        }

        public ATimer(int cycles, IAnimation.AnimationCompleteHandler callback)
        {
            _cycles = cycles;
            evAnimationComplete += callback;
        }

        public override void Initialize(AnimationManager manager)
        {
            _end = manager.Tick + _cycles;
            _manager = manager;
        }

        /// <summary>
        /// Resets the deadline to a full cycle count from the current tick. Before Initialize there
        /// is no manager, so it does nothing.
        /// </summary>
        public void Postpone()
        {
            if (_manager != null)
            {
                _end = _manager.Tick + _cycles;
            }
        }

        public override bool Advance(int tick)
        {
            return tick < _end;
        }
    }

    public class AQueueTimer : IAnimation, IDisposable
    {
        private int _countdown;
        private int _interval;

        private Queue<Action> _queue = new Queue<Action>();

        public AQueueTimer(int interval)
        {
            _interval = interval;
            _countdown = 0;
        }

        public void Dispose()
        {
            Complete = true;
        }

        public override bool Advance(int tick)
        {
            if (_queue.Count == 0)
                return true;

            // A queued action runs as soon as the countdown is zero, and the countdown is re-armed
            // only if more actions remain. With an interval of 2, action A runs on tick 1, the
            // countdown goes 2, 1, 0 on ticks 2 and 3, and action B runs on tick 4. An action
            // enqueued after the queue emptied runs immediately.
            if (_countdown == 0)
            {
                _queue.Dequeue()();
                if (_queue.Count > 0)
                    _countdown = _interval;
            }
            else if(_countdown > 0)
            {
                _countdown--;
            }

            return true;
        }

        public void EnqueueAction(Action act)
        {
            _queue.Enqueue(act);
        }
    }

    public class ARecurringTimer : IAnimation, IDisposable
    {
        public event Action evTick;

        private int _interval;
        private int _begin = -1;

        public ARecurringTimer(int interval, Action tick = null)
        {
            _interval = interval;
            if (tick != null)
                evTick += tick;
        }

        public void Dispose()
        {
            Complete = true;
        }

        public override bool Advance(int tick)
        {
            if (_begin < 0)
            {
                _begin = tick;
            }

            // Fires on the first Advance and then every interval ticks after it; an interval of 5
            // fires at offsets 0, 5 and 10.
            if ((tick - _begin) % _interval == 0)
            {
                evTick?.Invoke();
            }

            return true;
        }
    }
}
