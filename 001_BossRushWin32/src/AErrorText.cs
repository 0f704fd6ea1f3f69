/*
 * Shows a centered yellow message that fades in, holds, then fades out over a fixed run of ticks,
 * and plays a failure sound when it starts. Initialize records the manager's start tick, Advance
 * keeps the animation alive until the duration has elapsed, and Draw recomputes alpha and
 * re-centers the measured text on each frame.
 */
using GameLib;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
    class AErrorText : IAnimation
    {
        IMeasurement _cx, _cy;
        string _text;
        int _start;
        int _duration = 180;
        int _fadeDur = 30;
        ScaledFont _font;

        public AErrorText(string text, ScaledFont font, IMeasurement centerX, IMeasurement centerY)
        {
            _text = text;
            _font = font;
            _cx = centerX;
            _cy = centerY;
        }

        public override void Initialize(AnimationManager manager)
        {
            _start = manager.Tick;
            GSound.Play(SMainMenu.sndFail, 0.6f);
        }

        public override bool Advance(int tick)
        {
            return tick - _start < _duration;
        }

        public override void Draw(int tick)
        {
            float alpha = 1f;
            tick -= _start;

            // Past the fade-in, elapsed ticks are mirrored into ticks remaining so the same ramp
            // serves both ends: elapsed 160 becomes 20, giving alpha 20/30, while elapsed 100
            // becomes 80 and alpha stays 1.
            if (tick > _fadeDur)
                tick = _duration - tick;

            if (tick < _fadeDur)
                alpha = ease.Linear(0f, 1f, tick, _fadeDur);

            var size = _font.Measure(_text);
            var x = _cx.PixelValue - size.X / 2;
            var y = _cy.PixelValue - size.Y / 2;

            GScreen.DrawString(_font, _text, x, y, Color.Yellow * alpha);
        }
    }
}
