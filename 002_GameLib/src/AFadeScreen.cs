/*
 * Covers the whole screen with a rectangle whose color fades from transparent toward a target
 * color over duration ticks counted from Initialize.
 */
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class AFadeScreen : IAnimation
    {
        private Color _target;
        private int _start;
        private int _duration;

        public AFadeScreen(int duration, Color fadeTo)
        {
            _target = fadeTo;
            _duration = duration;
        }

        public override bool Advance(int tick)
        {
            // The strict comparison keeps it running one extra tick. For example, with duration 30
            // it ends only when 31 ticks have passed.
            if (tick - _start > _duration)
                return false;

            return true;
        }

        public override void Initialize(AnimationManager manager)
        {
            _start = manager.Tick;
        }

        public override void Draw(int tick)
        {
            GScreen.DrawRect(0, 0, GScreen.width, GScreen.height,
                math.Fade(Color.Transparent, _target, tick - _start, _duration, null));
        }
    }
}
