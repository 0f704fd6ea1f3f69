namespace GameLib
{
    /// <summary>
    /// An abitrary animation using custom boolean logic. Loops while true; stops when false.
    /// </summary>
    public class ALoop : IAnimation
    {
        public delegate bool LoopHandler(int i);
        LoopHandler _handle;
        int _start;
        System.Action _init;
        public ALoop(LoopHandler handle, System.Action initialize = null)
        {
            _handle = handle;
            _init = initialize;
        }
        /// <summary>
        /// Ticks passed to the handler count from the manager tick at initialization.
        /// </summary>
        public override void Initialize(AnimationManager manager)
        {
            _start = manager.Tick;
            _init?.Invoke();
        }
        public override bool Advance(int tick)
        {
            // The animation continues while the handler returns true and ends on the first false.
            return _handle(tick - _start);
        }
    }
}
