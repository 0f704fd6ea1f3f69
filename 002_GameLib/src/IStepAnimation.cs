/*
 * A base for fixed-length animations whose subclasses receive steps relative to Initialize instead
 * of absolute ticks. The sealed Advance, Render and Draw forward those steps to the virtual
 * _Advance, _Render and _Draw.
 */
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class IStepAnimation : IAnimation
    {
        public int Duration;
        private int _start;

        public IStepAnimation(int duration)
        {
            this.Duration = duration;
        }

        public override void Initialize(AnimationManager manager)
        {
            _start = manager.Tick;
        }

        public sealed override bool Advance(int tick)
        {
            _Advance(tick - _start);
            // _Advance still runs on the final step. With a duration of 10 it sees step 10, and
            // that call returns false.
            return tick < _start + Duration;
        }

        public virtual void _Advance(int step) { }

        public sealed override void Render(int tick)
        {
            _Render(tick - _start);
        }

        public virtual void _Render(int step)
        {
        }

        public sealed override void Draw(int tick)
        {
            _Draw(tick - _start);
        }

        public virtual void _Draw(int step)
        {
        }
    }
}
