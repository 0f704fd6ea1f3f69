/*
 * Shows a line of large white text centered on screen for 200 ticks, with its opacity driven by
 * math.Cycle from 0 to 1 over that span.
 */
using GameLib;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
    class ATextOver : IAnimation
    {
        string _text;
        int _start;
        int _end;
        int _duration;
        ScaledFont _font;

        public ATextOver(string text)
        {
            _text = text;
            _duration = 200;
            _font = g.font.Large;
        }
        
        public override void Initialize(AnimationManager manager)
        {
            _end = manager.Tick + _duration;
            _start = manager.Tick;
        }

        public override bool Advance(int tick)
        {
            return tick <= _end;
        }

        public override void Draw(int tick)
        {
            // Measured on every draw and halved so the text is centered on both axes.
            var size = _font.Measure(_text);
            var percent = math.Cycle(0, 1f, tick - _start, _duration);
            GScreen.DrawString(_font, _text, GScreen.halfWidth - size.X/2, GScreen.halfHeight - size.Y/2, Color.White * percent);
        }
    }
}
