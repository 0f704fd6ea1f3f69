/*
 * Static helpers that position controls by assigning measurements, rather than fixed pixels, to
 * their edges and sizes. The measurements are built from screen-relative and control-relative meas
 * values. Centering subtracts half of the control's own width or height from a midpoint. Popup
 * combines a size with a minimum and then centers the frame on screen.
 */
using System.Linq;

namespace GameLib
{
    public static class layout
    {
        /// <summary>
        /// Arguments are fractions of screen height, 0 for the top and 1 for the bottom, and the
        /// defaults span the full height. For example, top 0.25 with bottom 0.75 fills the middle
        /// half.
        /// </summary>
        public static void FillVerticalPortion(IBaseControl ctl, float top = 0f, float bottom = 1f)
        {
            ctl.Top = meas.ScreenHeightPercent(top);
            ctl.Bottom = meas.ScreenHeightPercent(bottom);
        }
        public static void FillHorizontalPortion(IBaseControl ctl, float left = 0f, float right = 1f)
        {
            ctl.Left = meas.ScreenWidthPercent(left);
            ctl.Right = meas.ScreenWidthPercent(right);
        }

        public static void PositionOnScreen(IBaseControl ctl, float left=0f, float top=0f, float right=1f, float bottom=1f)
        {
            FillHorizontalPortion(ctl, left, right);
            FillVerticalPortion(ctl, top, bottom);
        }

        /// <summary>
        /// Size is set first because the centering offsets read the frame's own Height and Width
        /// back through RelativeControl. A 400px wide frame gets a left edge at half the screen
        /// width minus 200.
        /// </summary>
        public static void Popup(IBaseControl frame, IMeasurement minWidth, IMeasurement minHeight, IMeasurement Width, IMeasurement Height)
        {
            frame.Width = meas.Constrained(Width, minWidth);
            frame.Height = meas.Constrained(Height, minHeight);

            frame.Top = meas.ScreenHeightPercent(0.5f) - meas.RelativeControl(frame, IBaseControl.eDimension.Height) / 2f;
            frame.Left = meas.ScreenWidthPercent(0.5f) - meas.RelativeControl(frame, IBaseControl.eDimension.Width) / 2f;
        }

        public static void RelativeToControl(IBaseControl target, IBaseControl relative, IBaseControl.eDimension primary, IMeasurement primaryPad = null)
        {
            // The secondary dimension is always the opposite of primary, as given by
            // OppositeDimension.
            target.BindRelative(relative, primary, IBaseControl.OppositeDimension(primary), primaryPad);
        }
        public static void RelativeToControl(IBaseControl target, IBaseControl relative, IBaseControl.eDimension primary, IBaseControl.eDimension secondary, IMeasurement primaryPad = null, IMeasurement secondaryPad = null)
        {
            target.BindRelativeToControl(relative, primary, secondary, primaryPad, secondaryPad);
        }
        public static void InsideControl(IBaseControl target, IBaseControl host, IMeasurement margin = null)
        {
            // A null margin becomes a zero measurement through the int conversion. The right and
            // bottom edges get the negated margin, so a margin of 8 insets all four edges by 8.
            margin = margin ?? 0;
            target.BindInsideControl(host, IBaseControl.eDimension.Left, IBaseControl.eDimension.Top, margin, margin);
            target.BindInsideControl(host, IBaseControl.eDimension.Right, IBaseControl.eDimension.Bottom, -margin, -margin);

        }

        public static void InsideControl(IBaseControl target, IBaseControl host, IBaseControl.eDimension primary, IBaseControl.eDimension secondary, IMeasurement primaryPad = null, IMeasurement secondaryPad = null)
        {
            target.BindInsideControl(host, primary, secondary, primaryPad, secondaryPad);
        }
        public static void InsideControl(IBaseControl target, IBaseControl relative, IBaseControl.eDimension dimension, IMeasurement pad = null)
        {
            // Passes the same dimension for both target and relative.
            target.BindRelative(relative, dimension, dimension, pad);
        }

        public static void CenterOnControlVertically(IBaseControl target, IBaseControl relative)
        {
            // Top is relative.Top plus half of relative.Height minus half of target.Height. A
            // relative at 100 with height 60 and a target with height 20 puts the target's Top at
            // 120.
            target.Top = meas.Combined(meas.RelativeControl(relative, IBaseControl.eDimension.Top), meas.RelativeControl(relative, IBaseControl.eDimension.Height) / 2f, meas.RelativeControl(target, IBaseControl.eDimension.Height) / -2f);
        }
        public static void CenterOnControlHorizontally(IBaseControl target, IBaseControl relative)
        {
            target.Left = meas.Combined(meas.RelativeControl(relative, IBaseControl.eDimension.Left), meas.RelativeControl(relative, IBaseControl.eDimension.Width) / 2f, meas.RelativeControl(target, IBaseControl.eDimension.Width) / -2f);
        }
        public static void CenterOnControl(IBaseControl target, IBaseControl relative)
        {
            CenterOnControlHorizontally(target, relative);
            CenterOnControlVertically(target, relative);
        }

        public static void CenterOn(IBaseControl target, IMeasurement midX, IMeasurement midY)
        {
            CenterOnHorizontally(target, midX);
            CenterOnVertically(target, midY);
        }

        public static void CenterOnHorizontally(IBaseControl target, IMeasurement midX)
        {
            // A midX of 500 and a width of 200 put Left at 400.
            target.Left = midX - meas.RelativeControl(target, IBaseControl.eDimension.Width) / 2f;
        }

        public static void CenterHorizontally(IBaseControl target)
        {
            CenterOnHorizontally(target, meas.ScreenHorizCenter());
        }

        public static void CenterOnVertically(IBaseControl target, IMeasurement midY)
        {
            target.Top = midY - meas.RelativeControl(target, IBaseControl.eDimension.Height) / 2f;
        }

        public static void CenterVertically(IBaseControl target)
        {
            CenterOnVertically(target, meas.ScreenVertMid());
        }

        public static void Center(IBaseControl target)
        {
            CenterVertically(target);
            CenterHorizontally(target);
        }

        public static void PositionAround(IBaseControl ctl, IMeasurement Pad, params IBaseControl[] elems)
        {
            // Builds a bounding box of all elements with Pad on every side. Left and top use the
            // smallest edge minus Pad, and right and bottom use the largest edge plus Pad.
            ctl.Left = meas.Minimum(elems.Select(e => meas.RelativeControl(e, IBaseControl.eDimension.Left)).ToArray()) - Pad;
            ctl.Right = meas.Maximum(elems.Select(e => meas.RelativeControl(e, IBaseControl.eDimension.Right)).ToArray()) + Pad;
            ctl.Bottom = meas.Maximum(elems.Select(e => meas.RelativeControl(e, IBaseControl.eDimension.Bottom)).ToArray()) + Pad;
            ctl.Top = meas.Minimum(elems.Select(e => meas.RelativeControl(e, IBaseControl.eDimension.Top)).ToArray()) - Pad;
        }

    }
}
