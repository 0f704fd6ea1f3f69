/*
 * Steps a color from start to end over a fixed number of enumerator frames. Each value is stored
 * in FadeColor and passed to the optional setter given to Bind.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class AColorFade : IEnumeratorAnimation
    {
        private int _duration;
        private Color _start;
        private Color _end;
        public Color FadeColor;
        private Action<Color> _setFunction;

        public AColorFade(Color start, Color end, int duration)
        {
            _start = start;
            _end = end;
            _duration = duration;
        }

        public override IEnumerable<bool> _Animation()
        {
            // Frames 0 to duration-1 yield true with partial fades. The exact end color is then
            // set once and false is yielded, so a duration of 0 jumps straight to end.
            for (int i = 0; i < _duration; i++)
            {
                FadeColor = math.Fade(_start, _end, i, _duration, null);
                _setFunction?.Invoke(FadeColor);
                yield return true;
            }
            FadeColor = _end;
            _setFunction?.Invoke(FadeColor);
            yield return false;
        }

        public void Bind(Action<Color> setFunction)
        {
            _setFunction = setFunction;
        }
    }
}
