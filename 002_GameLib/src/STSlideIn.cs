/*
 * Slides the incoming scene over a stationary outgoing scene, both captured once into render
 * targets. The old one is drawn fixed at the origin, and the new one is drawn on top at an offset
 * that eases from one full screen away to zero. The enum names the direction of travel, so the
 * scene starts from the opposite side. An optional cross-fade fades the old scene out while the
 * new one fades in. Update counts frames and requests close once the count passes the duration.
 */
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    // Flip through screens, like a book.
    public class STSlideIn : ITransition
    {
        public enum eSlideDir
        {
            Up, Down, Left, Right,
        }

        int _duration;
        int _time;
        bool _rendered;
        ORenderTarget _imgPrev;
        ORenderTarget _imgNext;
        /// <summary>
        /// The signs are the reverse of STPan's: Up sets sy to 1, so the new scene starts a full
        /// screen height below and travels up.
        /// </summary>
        float sx;
        float sy;
        ease.funcEasing _func;
        public bool CrossFade;

        public static STSlideIn Left()
        {
            return new STSlideIn(eSlideDir.Left);
        }

        public static STSlideIn Right()
        {
            return new STSlideIn(eSlideDir.Right);
        }

        public static STSlideIn Up()
        {
            return new STSlideIn(eSlideDir.Up);
        }

        public static STSlideIn Down()
        {
            return new STSlideIn(eSlideDir.Down);
        }

        public STSlideIn(eSlideDir slide, int duration = 30, ease.funcEasing func = null)
        {
            _duration = duration;
            sx = 0;
            sy = 0;
            switch (slide)
            {
                case eSlideDir.Up: sy = 1; break;
                case eSlideDir.Down: sy = -1; break;
                case eSlideDir.Left: sx = 1; break;
                case eSlideDir.Right: sx = -1; break;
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
            // For Left, sx is 1, so x runs from width at _time 0 to 0 at _duration, moving the new
            // scene leftward into place.
            int x = (int)_func(sx * GScreen.width, 0, _time, _duration);
            int y = (int)_func(sy * GScreen.height, 0, _time, _duration);

            Microsoft.Xna.Framework.Color c1, c2;
            if (CrossFade)
            {
                c1 = math.Fade(Microsoft.Xna.Framework.Color.Transparent, Microsoft.Xna.Framework.Color.White, _time, _duration, ease.InQuad);
                c2 = math.Fade(Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.Transparent, _time, _duration, ease.OutQuad);
            }
            else
            {
                c1 = Microsoft.Xna.Framework.Color.White;
                c2 = Microsoft.Xna.Framework.Color.White;
            }
            GScreen.Draw(_imgPrev, 0, 0, GScreen.width, GScreen.height, c2);
            // Painted after the fixed old scene and before the new one, so whatever it draws stays
            // under the arriving scene.
            DrawShieldIfPresent();
            GScreen.Draw(_imgNext, x, y, GScreen.width, GScreen.height, c1);
        }
    }
}
