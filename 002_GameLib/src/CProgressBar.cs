/*
 * A horizontal bar showing Current as a fraction of Maximum, drawn by GScreen.DrawHorizBar. Its
 * fill, background and border colors come from the theme's focus text, button fill and button
 * border.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib {
    public class CProgressBar : IBaseControl, IThemed {
        public CProgressBar(IControlContainer parent) : base(parent) {
        }

        public override void onDraw()
        {
            // The fraction is computed in floating point through the 1f factor; Current=30 and
            // Maximum=120 give 0.25 instead of integer division's 0.
            GScreen.DrawHorizBar(X, Y, W, H, 1f*Current / Maximum,
                                 clrFill,
                                 clrBackground,
                                 clrBorder,
                                 measBorder.PixelValue,
                                 measPad.PixelValue);
        }

        public int Maximum;
        public int Current;

        public Color clrFill;
        public Color clrBackground;
        public Color clrBorder;
        /// <summary>
        /// Border and padding default to zero pixels.
        /// </summary>
        public IMeasurement measBorder = meas.Pixel(0);
        public IMeasurement measPad = meas.Pixel(0);

        public void ApplyTheme(ref OTheme theme) {
            clrFill = theme.FocusText;
            clrBorder = theme.ButtonBorder;
            clrBackground = theme.ButtonFill;
        }
    }
}
