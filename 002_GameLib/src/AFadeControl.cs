/*
 * Fades a control in or out by drawing its pre-rendered image tinted by an alpha that eases
 * between 0 and 1 over duration frames. A fade-out clears the control's Visible flag before it
 * starts, and a fade-in sets it only after the loop ends. During the animation, therefore, only
 * this tinted image is shown.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace GameLib
{
    public class AFadeControl : IEnumeratorAnimation
    {
        private int _duration;
        private float _fade;
        private ControlRenderer _renderer;
        private IBaseControl _control;
        private ease.funcEasing _ease = ease.Linear;
        private bool _fadeIn;

        public AFadeControl(IRenderableControl control, bool fadeIn, int duration = 30)
        {
            _control = control as IBaseControl;
            _renderer = control.GetRenderer();
            _duration = duration;
            _fadeIn = fadeIn;
        }

        public override IEnumerable<bool> _Animation()
        {
            float begin, end;
            if (_fadeIn)
            {
                begin = 0;
                end = 1;
            }
            else
            {
                begin = 1;
                end = 0;
            }

            if(!_fadeIn)
            {
                _control.Visible = false;
            }

            for (int i = 0; i < _duration; i++)
            {
                _fade = _ease(begin, end, i, _duration);
                yield return true;
            }

            if(_fadeIn)
            {
                _control.Visible = true;
            }
        }

        public override void Render(int tick)
        {
            // The image is rebuilt only when the renderer reports it dirty.
            if(_renderer.Dirty)
            {
                _renderer.PreRender();
            }
        }

        public override void Draw(int tick)
        {
            if (_renderer.ReadyToDraw)
            {
                // Color.White * _fade scales every channel, including alpha, which gives a
                // uniformly transparent copy drawn at the control's position.
                GScreen.Draw(_renderer.RenderedImage, _control.X, _control.Y, Color.White * _fade);
            }
        }
    }
}
