/*
 * Slides the outgoing scene away to uncover the incoming one, both captured once into render
 * targets. The new scene is drawn fixed at the origin. The old one is drawn on top at an offset
 * easing from zero to one full screen in the named direction. Update counts frames and requests
 * close once the count passes the duration.
 */
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    // Flip through screens, like a book.
    public class STSlideOut : ITransition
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
        /// These are target signs: Left sets tx to -1, so the old scene ends a full screen width to
        /// the left.
        /// </summary>
        float tx;
        float ty;
        ease.funcEasing _func;

        public static STSlideOut Left()
        {
            return new STSlideOut(eSlideDir.Left);
        }

        public static STSlideOut Right()
        {
            return new STSlideOut(eSlideDir.Right);
        }

        public static STSlideOut Up()
        {
            return new STSlideOut(eSlideDir.Up);
        }

        public static STSlideOut Down()
        {
            return new STSlideOut(eSlideDir.Down);
        }

        public STSlideOut(eSlideDir slide, int duration = 30, ease.funcEasing func = null)
        {
            _duration = duration;
            tx = 0;
            ty = 0;
            switch (slide)
            {
                case eSlideDir.Up: ty = -1; break;
                case eSlideDir.Down: ty = 1; break;
                case eSlideDir.Left: tx = -1; break;
                case eSlideDir.Right: tx = 1; break;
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
            // Unlike the pan and slide-in transitions, the easing here runs from 0 to the
            // off-screen offset. Right, for example, moves x from 0 at _time 0 to width at
            // _duration.
            int x = (int)_func(0, tx * GScreen.width, _time, _duration);
            int y = (int)_func(0, ty * GScreen.height, _time, _duration);

            GScreen.Draw(_imgNext, 0, 0, GScreen.width, GScreen.height);
            DrawShieldIfPresent();
            // The old scene is drawn last, so it covers both the new scene and whatever
            // DrawShieldIfPresent paints, until it has moved off.
            GScreen.Draw(_imgPrev, x, y, GScreen.width, GScreen.height);
        }
    }
}
