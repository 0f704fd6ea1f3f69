/*
 * A filled rectangle, outlined unless built with the single-color constructor, whose colors come
 * from its constructors or public fields.
 */
using Microsoft.Xna.Framework;

namespace GameLib {
    public class CRectangle : IBaseControl {
        /// <summary>
        /// This constructor keeps the popup background and border defaults with the outline on.
        /// </summary>
        public CRectangle(IControlContainer iface) : base(iface) { }
        public CRectangle(IControlContainer iface, Color color) : base(iface) {
            // The single-color constructor turns the outline off.
            HasBorder = false;
            Background = color;
        }
        public CRectangle(IControlContainer iface, Color background, Color border) : base(iface) {
            Background = background;
            Border = border;
            HasBorder = true;
        }
        public override void onDraw() {
            if (HasBorder)
                GScreen.DrawRect(X, Y, W, H, Background, Border, BorderThickness.PixelValue);
            else
                GScreen.DrawRect(X, Y, W, H, Background);
        }

        public Color Background = colors.popupBackground;
        public bool HasBorder = true;
        public Color Border = colors.popupBorder;
        /// <summary>
        /// Used only when HasBorder is set.
        /// </summary>
        public IMeasurement BorderThickness = meas.Pixel(1);
    }
}
