/*
 * A scrolling container that positions its children against an inner-top placeholder, which scroll
 * events move to Y minus the scroll amount. A vertical scrollbar on the right edge tracks the
 * inner height. By default it renders itself into a render target and draws that texture, which
 * confines children to its bounds; in NoClip mode children draw directly. It registers its
 * controls with a FormManager, creating and updating its own when none is given, and scrolls to
 * bring a newly focused control into view. Mouse wheel, touch drags and hovering over the right
 * third drive the scrollbar.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib {
    public class CScrollView : IMultiControl {
        public enum eClipMode
        {
            NoClip,
            RenderTarget
        }

        public CScrollView(IControlContainer iface, FormManager form = null) : base(iface) {
            Form = form;
        }

        public override void Initialize() {
            if (Form == null) {
                // A manager created here is marked as owned, so onUpdate updates it each frame.
                Form = FormManager.GetManualManager();
                _ownsForm = true;
            }

            _innerTop.Replace(meas.RelativeControl(this, eDimension.Top));
            base.Initialize();
            // Without an explicit inner height, the height is derived from the lowest child.
            if (InnerHeight == null)
                CalculateHeightFromChildren();

            _scrollBar = new CScrollBar(this, false);
            layout.InsideControl(_scrollBar, this, eDimension.Right, eDimension.Height);
            _scrollBar.Width = meas.Pixel(20); ;
            _scrollBar.ScrollMax = InnerHeight.PixelValue;
            // Keeps the scrollbar's content length in step with later changes to the inner height.
            _innerHeight.evMeasureChanged += (int p) => {
                _scrollBar.ScrollMax = p;
            };
            _scrollBar.evScroll += new CScrollBar.ScrollEvent(scrollBar_evScroll);
            Form.AddAll(this);
            Form.evFocused += Form_evFocused;
            // The render target exists only in RenderTarget mode, so ClipMode must be set before
            // initialization.
            if (ClipMode == eClipMode.RenderTarget)
                _render = new ORenderTarget(_parent);
        }

        void Form_evFocused(IFocusable focus)
        {
            var ctrl = focus as IBaseControl;
            if (ctrl == null) return;

            // ctrl.Y minus OffsetTop is the control's position within the content. A control above
            // the view is scrolled to sit 10 pixels below the top, and one past the bottom to end
            // 10 pixels above the bottom edge.
            if (ctrl.Y < Y)
                _scrollBar.ScrollTo(ctrl.Y - OffsetTop.PixelValue - 10);
            else if (ctrl.Y + ctrl.H > Y + H)
                _scrollBar.ScrollTo(ctrl.Y + ctrl.H - H - OffsetTop.PixelValue + 10);
        }

        public void CalculateHeightFromChildren() {
            // Picks the child whose bottom is lowest and binds the inner height to that child's
            // bottom minus the view's top, as a measurement that follows later layout changes.
            int maxY = 0;
            IMeasurement bottomY = meas.Pixel(0);
            foreach (IBaseControl child in this.Children) {
                if ((child.Y + child.H) > maxY) {
                    bottomY = meas.RelativeControl(child, eDimension.Bottom);
                    maxY = child.Y + child.H;
                }
            }
            _innerHeight = (IDimension)(bottomY - meas.RelativeControl(this, eDimension.Top));
        }

        void scrollBar_evScroll(CScrollBar scrollbar, int scroll, int prevScroll) {
            // With Y=100 and scroll 250 the inner top becomes 100-250=-150, shifting the content
            // up by the scroll amount.
            _innerTop.Replace(meas.Pixel(Y - scroll));
        }

        public override bool onUpdate() {
            if (!_mouseover)
                _scrollBar.FadeOut();

            if (this.IsUnderCursor(GMouse.x, GMouse.y))
                if (GMouse.scroll() != 0) {
                    // The wheel delta is divided by the screen scale and negated; a delta of 120
                    // at scale 2 scrolls by -60.
                    _scrollBar.ScrollRelative((int)-(GMouse.scroll() / (GScreen.Scale*1f)));
                }
            
            if (_ownsForm)
                Form.Update();
            return base.onUpdate();
        }

        public override bool onFingerDragOver(FingerDrag drag) {
            // Mouse drags are ignored here, and touch drags scroll opposite to the finger's
            // vertical movement.
            if (drag.InputType == GTouch.eDragInputSource.Mouse)
                return false;
            _scrollBar.ScrollRelative(-(int)(drag.FrameDelta.Y));
            return base.onFingerDragOver(drag);
        }

        public override bool onHover(int mx, int my) {
            // Only hovering over the right third of the view brings the scrollbar in.
            if (mx > X + W * 2 / 3)
                _scrollBar.FadeIn();
            else
                _scrollBar.FadeOut();
            return base.onHover(mx, my);
        }

        public override void onRender() {
            // In NoClip mode rendering is normal; in RenderTarget mode the view renders itself
            // into its target unless a target render is already under way.
            if (ClipMode == eClipMode.NoClip)
                base.onRender();

            if (!Visible || W == 0 || H == 0) return;

            if (ClipMode == eClipMode.RenderTarget && !ControlRenderer.IsRenderingToTarget)
                _render.RenderControlInto(this);
        }

        public override bool DrawChildren() {
            // In RenderTarget mode children draw only during the target pass, so they do not also
            // draw unclipped on screen.
            if (ClipMode == eClipMode.RenderTarget)
                return ControlRenderer.IsRenderingToTarget;
            return base.DrawChildren();
        }

        public override void onDraw() {
            // Outside the target pass, the captured texture is drawn at the view's position in
            // place of the children.
            if (ClipMode == eClipMode.RenderTarget && !ControlRenderer.IsRenderingToTarget)
                GScreen.Draw(_render, X, Y);
            else if (ClipMode == eClipMode.NoClip)
                base.onDraw();
        }

        public IMeasurement InnerHeight
        {
            get { return _innerHeight; }
            set { _innerHeight = (IDimension)value; }
        }

        public IMeasurement OffsetTop { get { return _innerTop; } }

        private meas.classes.Placeholder _innerTop = new meas.classes.Placeholder();
        public eClipMode ClipMode = eClipMode.RenderTarget;

        private ORenderTarget _render;
        private CScrollBar _scrollBar;
        private IDimension _innerHeight;
        public FormManager Form;
        private bool _ownsForm;
    }
}
