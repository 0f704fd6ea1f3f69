/*
 * Runs a handler on each advance for a fixed span of ticks, counted from the manager's tick at
 * Initialize, then ends the animation.
 */
namespace GameLib
{
    /// <summary>
    /// Loop a set number of times, activating a function each frame.
    /// </summary>
    public class AFor : IAnimation
    {
        public delegate void LoopHandler(int i);
        LoopHandler _handle;
        int _start;
        /// <summary>
        /// Starts as the span length and becomes an absolute tick in Initialize. For example, max 3
        /// started at tick 10 runs the handler with i up to 3, and tick 14 ends it.
        /// </summary>
        int _end;
        System.Action _init;
        public AFor(int max, LoopHandler handle, System.Action initialize = null)
        {
            _handle = handle;
            _end = max;
            _init = initialize;
        }
        public override void Initialize(AnimationManager manager)
        {
            _start = manager.Tick;
            _end += _start;
            _init?.Invoke();
        }
        public override bool Advance(int tick)
        {
            if (tick > _end)
            {
                return false;
            }
            _handle(tick - _start);
            return true;
        }
    }
}
