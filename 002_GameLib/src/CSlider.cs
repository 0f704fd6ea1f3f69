/*
 * A horizontal slider whose Value stays in 0..1. The value changes by clicking or dragging to the
 * mouse x, by the wheel while hovered, and, while focused, by the left and right keys and gamepad.
 * Clicks, the wheel, keys and gamepad steps raise evSliderReleased with the result at once, while
 * a drag raises only evValueChanged as it moves and evSliderReleased on release. With a
 * FormManager, mouse positioning first requests focus and does nothing if it is refused, and the
 * wheel needs focus. Without one, the wheel always works and the thumb is drawn in its focused
 * color.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace GameLib {
    public class CSlider : IInteractiveControl, IFocusable, IDraggable, IThemed {
        public CSlider(IControlContainer iface) : base(iface) {
        }

        public delegate void ValueChangedHandler(float value);

        public event ValueChangedHandler evValueChanged;
        public event ValueChangedHandler evSliderReleased;

        public float Value {
            get { return _value; }
            set {
                // The stored value is clamped to 0..1, and evValueChanged is raised whenever the
                // incoming value differs from the stored one.
                if (_value != value) {
                    _value = math.Clamp(value, 0f, 1f);
                    if (evValueChanged != null)
                        evValueChanged(_value);
                }
            }
        }

        private float _value;

        public IMeasurement SliderWidth = meas.Pixel(10);
        public OGamePad GamePad;

        public void AddKeyHandlerLeft(Keys key) {
            keysLeft.Add(key);
        }

        public void AddKeyHandlerRight(Keys key) {
            keysRight.Add(key);
        }

        public override bool onUpdate() {
            if (_hasFocus) {
                if (GKeyboard.PressRepeatAny(keysRight)) {
                    // Each press or key repeat steps by 0.1, clamped at the ends, so 0.95 becomes
                    // 1.
                    this.Value = this.Value + .1f;
                    if (evSliderReleased != null)
                        evSliderReleased(this.Value);
                }
                else if (GKeyboard.PressRepeatAny(keysLeft)) {
                    this.Value = this.Value - .1f;
                    if (evSliderReleased != null)
                        evSliderReleased(this.Value);
                }
                if (GamePad != null) {
                    // Gamepad left and right step the value by 0.1 in the same way as the keys.
                    var movement = GamePad.CheckMenuMovement();
                    if (movement == ePadMenuDirection.Left) {
                        this.Value = this.Value - .1f;
                        if (evSliderReleased != null)
                            evSliderReleased(this.Value);
                    }
                    else if (movement == ePadMenuDirection.Right) {
                        this.Value = this.Value + .1f;
                        if (evSliderReleased != null)
                            evSliderReleased(this.Value);
                    }
                }
            }
            return base.onUpdate();
        }

        private void SlideToMouseX(int mx) {
            // With a form manager the slider must win focus first, and a refusal leaves the value
            // untouched.
            if (_formManager != null && !_formManager.TrySetFocus(this))
                return;
            int SliderW = this.SliderWidth.PixelValue;
            int mouse = mx - this.X;
            // The offset is measured from the control's left over the free track; X=100, W=210,
            // SliderW=10 and mx=200 give 100/200=0.5, and positions past the track clamp.
            this.Value = 1f * mouse / (this.W - SliderW);
        }

        public override bool onLeftClick(int mx, int my) {
            this.SlideToMouseX(mx);
            if (evSliderReleased != null)
                evSliderReleased(this.Value);
            return base.onLeftClick(mx, my);
        }

        public override bool onHover(int mx, int my) {
            if (_formManager == null || _hasFocus) {
                int sc = GMouse.scroll();
                if (sc != 0) {
                    // Each wheel event moves one 0.1 step in the sign's direction, whatever its
                    // magnitude.
                    Value = Value + .1f * (sc > 0 ? 1 : -1);
                    if (evSliderReleased != null)
                        evSliderReleased(this.Value);
                }
            }
            return base.onHover(mx, my);
        }

        private bool CursorOnSlider(int mx) {
            int SliderW = this.SliderWidth.PixelValue;
            // True when mx lies strictly inside the thumb's horizontal span at the current value.
            int slider = this.X + (int)(this.Value * (this.W - SliderW));
            if (mx > slider && mx < (slider + SliderW))
                return true;
            return false;
        }

        public override void onDraw() {
            int SliderW = this.SliderWidth.PixelValue;

            // The background rectangle is skipped while both its colors are transparent, as
            // ApplyTheme leaves them.
            if (clrBackground != Color.Transparent || clrBorder != Color.Transparent)
                GScreen.DrawRect(X, Y, W, H, clrBackground, clrBorder);

            // The guide line runs between the thumb's centers at both ends, along the vertical
            // middle.
            GScreen.DrawRect(X + SliderW / 2, Y + H / 2, W - SliderW, 1, clrLine);

            Color thisColor;
            if (_hasFocus || _formManager == null)
                thisColor = this.clrSliderFocused;
            else if (_mouseover)
                thisColor = this.clrSliderHover;
            else
                thisColor = this.clrSlider;

            // The thumb's left edge sits at Value times the free track, so at 1 its right edge
            // meets the control's right edge.
            GScreen.DrawRect(X + (int)(this.Value * (this.W - SliderW)), Y, SliderW, H, thisColor);
        }

        public void SetFormManager(FormManager manager) {
            this._formManager = manager;
        }

        public bool CanFocus() {
            return Enabled;
        }

        public void OnSetFocus() {
            _hasFocus = true;
        }

        public bool CanLoseFocus() {
            return true;
        }

        public void OnLostFocus() {
            _hasFocus = false;
        }

        public override bool onDragBegin(FingerDrag drag) {
            // Attaching the drag to the slider routes later movement and release to DragMove and
            // DragRelease.
            drag.AttachToObject(this);
            return true;
        }

        public bool DragUpdateHandled { get; set; }

        public void DragMove(FingerDrag drag, Vector2 delta) {
            // Position comes from the current mouse x, not from the drag delta.
            this.SlideToMouseX(GMouse.x);
        }

        public void DragRelease(Position final) {
            if (this.evSliderReleased != null)
                evSliderReleased(this.Value);
        }

        private List<Keys> keysLeft = new List<Keys>() { Keys.Left };
        private List<Keys> keysRight = new List<Keys>() { Keys.Right };

        private bool _hasFocus = false;
        private FormManager _formManager;
        private Color clrBackground = Color.Transparent;
        private Color clrBorder = Color.Transparent;
        private Color clrSlider = Color.White * 0.75f;
        private Color clrSliderFocused = colors.focusText;
        private Color clrSliderHover = Color.White;
        private Color clrLine = Color.White * 0.5f;

        public void ApplyTheme(ref OTheme theme) {
            // Themes always leave the background and border transparent.
            clrBackground = Color.Transparent;
            clrBorder = Color.Transparent;
            clrSlider = theme.ControlElement;
            clrLine = theme.ControlGuide;
            clrSliderFocused = theme.FocusText;
            clrSliderHover = theme.MouseoverObject;
        }
    }
}
