/*
 * Cross-fades between two scenes. On the first Render it captures the outgoing and incoming scene
 * states into two render targets, once. Each Draw then paints both stretched to the screen over
 * black, the old one fading out while the new one fades in over the same span. Update counts
 * frames and requests close once the count passes the duration.
 */
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    public class STCrossFade : ITransition
    {
        int _duration;
        int _time;
        bool _rendered;
        ORenderTarget _imgPrev;
        ORenderTarget _imgNext;

        public STCrossFade(int duration)
        {
            _duration = duration;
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

        public override void Draw(bool active)
        {
            base.Draw(active);
            // Until both captures exist nothing is painted. After that, Render never captures
            // again, so the transition animates fixed snapshots.
            if (!_rendered)
            {
                return;
            }
            var scale = new Microsoft.Xna.Framework.Vector2(GScreen.width / _imgPrev.Width, GScreen.height / _imgPrev.Height);
            GScreen.Clear(Microsoft.Xna.Framework.Color.Black);
            GScreen.DrawScaled(_imgPrev, 0, 0, scale, math.Fade(Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.Transparent, _time, _duration));
            GScreen.DrawScaled(_imgNext, 0, 0, scale, math.Fade(Microsoft.Xna.Framework.Color.Transparent, Microsoft.Xna.Framework.Color.White, _time, _duration));
        }
    }
}
