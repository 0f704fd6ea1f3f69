/*
 * Swings a color back and forth between two endpoints with InOutQuad easing, repeating every
 * framesPerCycle ticks from the manager tick at Initialize. Each new color is stored in Output and
 * raised through evColorChange.
 */
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class AColorCycle : IAnimation
    {
        public Color Output;
        private Color _a;
        private Color _b;
        private int _cycle;
        private int _start;

        public delegate void ColorChangeHandler(Color color);
        public event ColorChangeHandler evColorChange;

        public AColorCycle(Color start, Color end, int framesPerCycle)
        {
            _a = start;
            _b = end;
            _cycle = framesPerCycle;
        }

        public override void Initialize(AnimationManager manager)
        {
            _start = manager.Tick;
        }

        public override bool Advance(int tick)
        {
            // Example: with a cycle of 60, 75 ticks after start gives c = 15, which fades a to b
            // at step 15 of 30. At c = 45 it fades b back to a at step 15.
            int c = (tick - _start) % _cycle;
            if (c < _cycle / 2)
            {
                Output = math.Fade(_a, _b, c, _cycle / 2, ease.InOutQuad);
            }
            else
            {
                Output = math.Fade(_b, _a, c - _cycle / 2, _cycle / 2, ease.InOutQuad);
            }

            evColorChange?.Invoke(Output);
            return true;
        }
    }

}
