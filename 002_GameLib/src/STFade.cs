/*
 * Fades the outgoing scene out to an intermediate color, then fades the incoming scene in from it,
 * each half taking half the duration. Both scenes are captured once into render targets on the
 * first Render. Update counts frames and requests close once the count passes the duration.
 */
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    public class STFade : ITransition
    {
        int _duration;
        int _time;
        bool _rendered;
        ORenderTarget _imgPrev;
        ORenderTarget _imgNext;
        /// <summary>
        /// This is the integer half of the duration: the default 30 gives 15, and an odd 31 also
        /// gives 15.
        /// </summary>
        int halfDur;
        public Microsoft.Xna.Framework.Color IntermediateColor = Microsoft.Xna.Framework.Color.Black;

        public STFade(int duration = 30)
        {
            _duration = duration;
            halfDur = _duration / 2;
            _imgPrev = new ORenderTarget(this);
            _imgNext = new ORenderTarget(this);
        }

        public override void Update()
        {
            base.Update();
            ++_time;
            if (_time > _duration)
            {
                RequestClose();
            }
        }
        public override void Render()
        {
            base.Render();
            if (_rendered)
            {
                return;
            }
            RenderScenesToTarget(_imgPrev, _fromState);
            RenderScenesToTarget(_imgNext, _toState);
            _rendered = true;
        }

        /// <summary>
        /// At exactly _time == halfDur neither property is true, although Draw already shows the
        /// incoming scene on that frame.
        /// </summary>
        public bool FadingInState => _time > halfDur;
        public bool FadingOutState => _time < halfDur;

        public override void Draw(bool active)
        {
            base.Draw(active);
            if (!_rendered)
            {
                return;
            }
            var scale = new Microsoft.Xna.Framework.Vector2(GScreen.width / _imgPrev.Width, GScreen.height / _imgPrev.Height);
            // Setting Transparent skips the clear, leaving whatever is already on screen
            // behind the images.
            if (IntermediateColor != Microsoft.Xna.Framework.Color.Transparent)
            {
                GScreen.Clear(IntermediateColor);
            }
            // With the default 30, frames 0 to 14 fade the old scene out. From 15 on the new scene
            // fades in, its fade time restarted at zero by subtracting halfDur.
            if (_time < halfDur)
            {
                GScreen.DrawScaled(_imgPrev, 0, 0, scale, math.Fade(Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.Transparent, _time, halfDur));
            }
            else
            {
                GScreen.DrawScaled(_imgNext, 0, 0, scale, math.Fade(Microsoft.Xna.Framework.Color.Transparent, Microsoft.Xna.Framework.Color.White, _time - halfDur, halfDur));
            }
        }
    }
}
