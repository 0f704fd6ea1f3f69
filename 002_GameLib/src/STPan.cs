/*
 * Pans between two scenes that are captured once into render targets. They are drawn a screen
 * apart and moved together, so the incoming scene slides in from off-screen while the outgoing one
 * leaves by the opposite edge. The direction is a unit sign on one axis, and the motion follows an
 * easing function over the duration. An optional cross-fade also blends the two as they move.
 * Update counts frames and requests close once the count passes the duration.
 */
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    // Flip through screens, like a book.
    public class STPan : ITransition
    {
        public enum ePanDir
        {
            Up, Down, Left, Right,
        }

        int _duration;
        int _time;
        bool _rendered;
        ORenderTarget _imgPrev;
        ORenderTarget _imgNext;
        /// <summary>
        /// These are unit signs for the pan axis. Exactly one of sx and sy is nonzero for each enum
        /// value, and its sign marks the side the incoming scene starts on.
        /// </summary>
        int sx;
        int sy;
        ease.funcEasing _func;
        public bool CrossFade;

        public static STPan Left()
        {
            return new STPan(ePanDir.Left);
        }

        public static STPan Right()
        {
            return new STPan(ePanDir.Right);
        }

        public static STPan Up()
        {
            return new STPan(ePanDir.Up);
        }

        public static STPan Down()
        {
            return new STPan(ePanDir.Down);
        }

        public STPan(ePanDir pan, int duration = 30, ease.funcEasing func = null)
        {
            _duration = duration;
            sx = 0;
            sy = 0;
            switch (pan)
            {
                case ePanDir.Up: sy = -1; break;
                case ePanDir.Down: sy = 1; break;
                case ePanDir.Left: sx = -1; break;
                case ePanDir.Right: sx = 1; break;
            }
            if (func == null)
            {
                func = ease.OutQuad;
            }
            _func = func;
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
            if (!_rendered)
            {
                return;
            }
            // x and y run from one full screen along the sign at _time 0 to 0 at _duration, shaped
            // by _func.
            int x = (int)_func(sx * GScreen.width, 0, _time, _duration);
            int y = (int)_func(sy * GScreen.height, 0, _time, _duration);

            Microsoft.Xna.Framework.Color c1, c2;
            if (CrossFade)
            {
                // c1 tints the incoming scene and c2 the outgoing one, using different easings for
                // the fade in and the fade out.
                c1 = math.Fade(Microsoft.Xna.Framework.Color.Transparent, Microsoft.Xna.Framework.Color.White, _time, _duration, ease.InQuad);
                c2 = math.Fade(Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.Transparent, _time, _duration, ease.OutQuad);
            }
            else
            {
                c1 = Microsoft.Xna.Framework.Color.White;
                c2 = Microsoft.Xna.Framework.Color.White;
            }
            // The outgoing scene sits one screen behind the incoming one. For Left, sx is -1, so
            // at _time 0 the new scene is at -width and the old at 0. At the end they are at 0 and
            // width.
            GScreen.Draw(_imgPrev, x - sx * GScreen.width, y - sy * GScreen.height, GScreen.width, GScreen.height, c2);
            // Whatever this paints lands above the outgoing image and beneath the incoming one.
            DrawShieldIfPresent();
            GScreen.Draw(_imgNext, x, y, GScreen.width, GScreen.height, c1);
        }
    }
}
