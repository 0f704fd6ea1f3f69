/*
 * Three controls that draw behind or around other controls: CBoxFrame draws a stretchable box
 * asset as a border, CFrame draws a filled panel with an optional outline and title, and CBorder
 * draws only an outline. CBoxFrame and CFrame can size themselves around a set of controls. They
 * do this through measurements built from those controls' edges, so the frame follows them when
 * layout changes. CBorder's wrapping constructor also moves the wrapped control to the front of
 * its parent's children.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameLib {
    public class CBoxFrame : IBaseControl {
        public CBoxFrame(IControlContainer iface, StretchBoxAsset box)
            : base(iface) {
            _box = box;
        }

        public void PositionAround(params IBaseControl[] elems) {
            layout.PositionAround(this, meas.Pixel(0), elems);
        }

        public void PositionAround(IMeasurement pad, params IBaseControl[] elems) {
            layout.PositionAround(this, pad, elems);
        }

        public override void onDraw() {
            var scale = OverrideScale;
            // Dim reads scale when it is called, so the screen-scale fallback assigned on the next
            // line applies to it too.
            int Dim(int i) { return (int)(scale * i); };
            if (!scale.HasValue && ScreenScaled) scale = GScreen.Scale;

            // The border is drawn around the inner rectangle inset by one corner on each side;
            // with W=100, CornerWidth=8 and scale 2 that is X+16 and width 100-32=68.
            if (scale.HasValue) {
                _box.DrawAsBorderScaled(X + Dim(_box.CornerWidth), 
                                        Y + Dim(_box.CornerHeight), 
                                        W - Dim(2 * _box.CornerWidth), 
                                        H - Dim(2 * _box.CornerHeight), 
                                        scale.Value);
            } else {
                _box.DrawAsBorder(X + _box.CornerWidth, 
                                  Y + _box.CornerHeight, 
                                  W - 2 * _box.CornerWidth, 
                                  H - 2 * _box.CornerHeight);
            }
        }

        private StretchBoxAsset _box;
        /// <summary>
        /// OverrideScale takes precedence over ScreenScaled; with neither set the asset is drawn at
        /// its unscaled size.
        /// </summary>
        public float? OverrideScale = null;
        public bool ScreenScaled = true;
    }

    public class CFrame : IBaseControl {
        public CFrame(IControlContainer parent, ScaledFont fnt, string title) : base(parent) {
            _font = fnt;
            _title = title;
        }

        public CFrame(IControlContainer parent) : base(parent) {
        }

        public void PositionAround(params IBaseControl[] elems) {
            // Left is the minimum of the elements' left edges minus Pad, and right and bottom are
            // the maxima plus Pad. Each is a live measurement rather than a pixel snapshot.
            this.Left = meas.Minimum(elems.Select(e => meas.RelativeControl(e, IBaseControl.eDimension.Left)).ToArray()) - this.Pad;
            this.Right = meas.Maximum(elems.Select(e => meas.RelativeControl(e, IBaseControl.eDimension.Right)).ToArray()) + this.Pad;
            this.Bottom = meas.Maximum(elems.Select(e => meas.RelativeControl(e, IBaseControl.eDimension.Bottom)).ToArray()) + Pad;
            var top = meas.Minimum(elems.Select(e => meas.RelativeControl(e, IBaseControl.eDimension.Top)).ToArray()) - Pad;
            if (HasTitleLabel) {
                // With a title, the top is raised by one line of text measured from tall and
                // descending glyphs plus another Pad, leaving room for the label above the
                // content.
                Top = top - (_font.ScaledMeasureY("W|gqp")) - Pad;
            }
            else
                this.Top = top;
        }

        public override void onDraw() {
            // The outline is drawn only when BorderThickness resolves to more than zero pixels.
            if (HasBorder)
                GScreen.DrawRect(X, Y, W, H, clrBackGround, clrBorder, BorderThickness.PixelValue);
            else
                GScreen.DrawRect(X, Y, W, H, clrBackGround);

            if (HasTitleLabel)
                GScreen.DrawString(_font, _title, X + Pad.PixelValue, Y + Pad.PixelValue, clrLabel);
        }

        public bool HasBorder { get { return BorderThickness.PixelValue > 0; } }
        /// <summary>
        /// A title is shown only when the frame was built with a font; the font-less constructor
        /// gives a plain panel.
        /// </summary>
        public bool HasTitleLabel { get { return _font != null; } }

        private string _title = "";
        private ScaledFont _font;
        public ConfigColor clrBackGround = new ConfigColor(GTheme.Global.PopupFill);
        public ConfigColor clrBorder = new ConfigColor(GTheme.Global.PopupBorder);
        public ConfigColor clrLabel = new ConfigColor(GTheme.Global.HeaderText);

        public IMeasurement BorderThickness = meas.Pixel(1);
        public IMeasurement Pad = meas.Pixel(4);
    }

    public class CBorder : IBaseControl, IThemed
    {
        public CBorder(IControlContainer parent) : base(parent) { }

        public CBorder(IControlContainer parent, IBaseControl around, IMeasurement pad = null) : base(parent) {
            // Padding defaults to zero, so the border traces the wrapped control's edges exactly.
            layout.PositionAround(this, pad ?? meas.Pixel(0), around);
            parent.MoveChildToFront(around);
        }

        public static CBorder MakeWrapAround(IControlContainer parent, IBaseControl around, IMeasurement pad = null) {
            return new CBorder(parent, around, pad);
        }

        public override void onDraw() {
            GScreen.DrawBorder(X, Y, W, H, clrBorder, Thickness);
        }

        public ConfigColor clrBorder;
        public int Thickness = 1;

        public void ApplyTheme(ref OTheme theme) {
            // Only the theme slot of the color is set, which leaves any override on clrBorder in
            // place.
            clrBorder._Theme = theme.FieldBorder;
        }
    }
}
