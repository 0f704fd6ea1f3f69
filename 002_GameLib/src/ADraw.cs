using System;

namespace GameLib
{
    /// <summary>
    /// An abitrary animation using custom boolean logic combined with a custom draw cycle. Loops while true; stops when false.
    /// </summary>
    public class ADraw : IAnimation
    {
        public delegate bool LoopHandler(int i);
        LoopHandler _condition;
        Action<int> _draw;
        int _start;
        Action _init;
        public ADraw(LoopHandler condition, Action<int> draw, Action initialize = null)
        {
            _condition = condition;
            _draw = draw;
            _init = initialize;
        }
        public override void Initialize(AnimationManager manager)
        {
            _start = manager.Tick;
            _init?.Invoke();
        }
        /// <summary>
        /// The condition alone decides how long this runs. The draw callback receives the same
        /// relative tick and may be null.
        /// </summary>
        public override bool Advance(int tick)
        {
            return _condition(tick - _start);
        }

        public override void Draw(int tick)
        {
            _draw?.Invoke(tick - _start);
        }
    }

    /// <summary>
    /// A loop that also draws at the conclusion of a looping advance.
    /// </summary>
    public class AForDraw : IAnimation
    {
        Action<int> _handle;
        int _start;
        int _end;
        public AForDraw(int max, Action<int> handle)
        {
            _handle = handle;
            _end = max;
        }
        public override void Initialize(AnimationManager manager)
        {
            _start = manager.Tick;
            _end += _start;
        }
        /// <summary>
        /// Stays alive through tick _end inclusive. The handler runs in Draw, not here, so an
        /// advanced frame that is never drawn skips it.
        /// </summary>
        public override bool Advance(int tick)
        {
            if (tick > _end)
            {
                return false;
            }
            return true;
        }
        public override void Draw(int tick)
        {
            _handle(tick - _start);
            // The handler draws before the base draw.
            base.Draw(tick);
        }
    }

}
