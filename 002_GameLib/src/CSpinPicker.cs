/*
 * Lets the user step through a list of strings with arrow buttons, keys or a gamepad, wrapping at
 * both ends. The centred text sits between the two buttons. It is drawn into its own render
 * target, and that target is drawn only when the selection, focus or an animation requires it.
 * Each scroll changes SelectedIndex, which raises evSelectionChanged. It then starts a sliding
 * animation through the interface's animation manager. When the animation finishes, its cleanup
 * flags the text for one more static render. Keyboard and gamepad input act only while the control
 * has focus, which it asks the form manager for when clicked.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameLib
{
    public class CSpinPicker :IMultiControl, IFocusable, IThemed
    {
        private ORenderTarget _render;
        private ScaledFont _font;
        private int _selectedIndex;
        /// <summary>
        /// The buttons are child controls anchored to the left and right top corners; the picker's
        /// height is tied to the left button's height.
        /// </summary>
        private CTextOnlyButton btLeft;
        private CTextOnlyButton btRight;
        public List<string> Options;
        public OGamePad GamePad;
        public bool AlwaysShowArrowButtons;
        private ASlideChoice _anim;

        private FormManager _formManager;
        private bool _hasFocus;
        /// <summary>Default text color</summary>
        public Color clrText;
        /// <summary>Text color when focused</summary>
        public Color clrFocusedText;
        private Color clrButtons;

        /// <summary>
        /// Key lists checked each update while focused; Left and Right are always present and
        /// callers can only add more.
        /// </summary>
        private List<Keys> keysLeft = new List<Keys>{ Keys.Left };
        private List<Keys> keysRight = new List<Keys>{ Keys.Right };
        
        public CSpinPicker(IControlContainer iface, ScaledFont font) : base(iface)
        {
            _font = font;
            btLeft = new CTextOnlyButton(this, "<", font);
            layout.InsideControl(btLeft, this, eDimension.Left, eDimension.Top);
            btLeft.evClick += btLeft_evClick;
            btLeft.padHoriz = 0;
            btLeft.padVert = 0;

            btRight = new CTextOnlyButton(this, ">", font);
            btRight.evClick += btRight_evClick;
            layout.InsideControl(btRight, this, eDimension.Right, eDimension.Top);
            btRight.padHoriz = 0;
            btRight.padVert = 0;

            // Height is taken from the left button, so the text row is exactly as tall as the
            // arrow glyph button.
            Height = meas.RelativeControl(btLeft, eDimension.Height);

            _render = new ORenderTarget(iface);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Button colours are copied again here, since ApplyTheme may have set clrButtons after
            // the buttons were created.
            btLeft.clrButtonText = clrButtons;
            btRight.clrButtonText = clrButtons;
        }
        /// <summary>
        /// Add a key that will prompt a scroll left
        /// </summary>
        /// <param name="key"></param>
        public void AddKeyHandlerLeft(Keys key)
        {
            keysLeft.Add(key);
        }
        /// <summary>
        /// Add a key that will prompt a scroll right
        /// </summary>
        /// <param name="key"></param>
        public void AddKeyHandlerRight(Keys key)
        {
            keysRight.Add(key);
        }
        
        void btLeft_evClick()
        {
            // When a form manager is attached and refuses focus, the click does nothing; without a
            // manager the scroll always happens.
            if(_formManager != null && !this._formManager.TrySetFocus(this))
                return;

            this.ScrollLeft();
        }

        void btRight_evClick()
        {
            if (_formManager != null && !this._formManager.TrySetFocus(this))
                return;

            this.ScrollRight();
        }

        public override bool onLeftClick(int mx, int my)
        {
            if (_formManager != null)
                this._formManager.TrySetFocus(this);

            return base.onLeftClick(mx, my);
        }


        public override bool onUpdate()
        {
            if (_hasFocus)
            {
                // Left keys win over right keys, and the gamepad is consulted only when neither
                // key set fired this frame.
                if (GKeyboard.PressRepeatAny(keysLeft))
                {
                    this.ScrollLeft();
                }
                else if (GKeyboard.PressRepeatAny(keysRight))
                {
                    this.ScrollRight();
                }
                else
                {
                    if(GamePad != null)
                    {
                        ePadMenuDirection m = GamePad.CheckMenuMovement();
                        if(m== ePadMenuDirection.Left)
                            this.ScrollLeft();
                        else if (m == ePadMenuDirection.Right)
                            this.ScrollRight();
                    }
                }
            }

            // The arrow buttons mirror the picker's Enabled state every frame.
            btLeft.Enabled = this.Enabled;
            btRight.Enabled = this.Enabled;

            return base.onUpdate();
        }

        public void ScrollLeft()
        {
            Scroll(-1);
        }
        public void ScrollRight()
        {
            Scroll(1);
        }
        /// <summary>
        /// Options must hold at least one entry and _selectedIndex must point into it, since both
        /// are read before the new index is computed with math.Mod over Options.Count.
        /// </summary>
        private void Scroll(int Off)
        {
            //change the prev/next text
            string prev = Options[_selectedIndex];
            SelectedIndex = math.Mod(_selectedIndex + Off, Options.Count);

            // A negative offset counts as a left scroll, which selects the slide direction of the
            // animation.
            AnimSwitchToChoice(prev, Options[_selectedIndex], Off < 0);
        }

        public delegate void SelectionChangedHandler(int idx);
        public event SelectionChangedHandler evSelectionChanged;
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Assigning the current index does nothing, so no event fires and no re-render is
                // flagged.
                if (value == _selectedIndex)
                    return;

                this._selectedIndex = value;
                evSelectionChanged?.Invoke(value);
                
                _needToRender = true;
            }
        }
        bool _needToRender = true;

        public override void onRender()
        {
            if (!this.Visible || this.W == 0 || this.H == 0)
                return;

            int buttW = this.btLeft.W;
            // The render target only covers the strip between the two buttons, so text is centred
            // within this width.
            int textW = (this.W - buttW * 2);

            //skip re-rendering the text if it isn't needed
            if (_render.AssertSize(this.W - buttW * 2, this.H, false) && !_needToRender)
            {
                //text didn't change, but an animation is playing
                if(_anim != null && !_anim.Complete)
                { }
                else
                    return;
            }

            //which color?
            Color c = this.clrText;
            // Focus changes the colour, which is why the focus callbacks flag a re-render.
            if (_hasFocus)
                c = this.clrFocusedText;

            using (_render.DrawBlock())
            {
                //do we animate?
                if (_anim == null || _anim.Complete)
                {
                    //no animation
                    //re-measure text, use a non-overflowing version
                    string s = this.Options[_selectedIndex];
                    int x;
                    GetTextPosition(ref s, out x);

                    GScreen.DrawString(_font, s, x, 0, c);

                    // The static render clears the flag; while animating the flag is left alone,
                    // and the animation's cleanup raises it again for the final static frame.
                    _needToRender = false;
                    return;
                }

                //Yes animation!
                string prev = _anim.Prev;
                string next = _anim.Next;
                int xPrev;
                GetTextPosition(ref prev, out xPrev);
                int xNext;
                GetTextPosition(ref next, out xNext);

                // Offsets are fractions of the text strip width: an OffsetNext of 0.5 with a
                // 100-pixel strip moves the new text 50 pixels from its centred spot.
                xPrev += (int)(_anim.OffsetPrev * textW);
                xNext += (int)(_anim.OffsetNext * textW);

                GScreen.DrawString(_font, prev, xPrev, 0, c);
                GScreen.DrawString(_font, next, xNext, 0, c);

            }
            
        }
        /// <summary>
        /// Ellipsizes text wider than the strip, then centres it: a strip of 100 and a text width
        /// of 40 give X = 50 - 20 = 30.
        /// </summary>
        void GetTextPosition(ref string text, out int X)
        {
            int buttW = this.btLeft.W;
            int textW = (this.W - buttW * 2);

            int w = _font.Measure(text).X;
            if (w > textW)
            {
                text = _font.Elipsize(text, textW);
                w = _font.Measure(text).X;
            }
            X = textW / 2 - w/2;
        }
        void AnimSwitchToChoice(string a, string b, bool left)
        {
            ASlideChoice q = new ASlideChoice(a, b, left);
            q.evAnimationCleanup += (z) =>
            {
                //re-render the text
                this._needToRender = true;
            };
            // The running slide, if any, is handed to ReplaceAnimation together with the new one,
            // and the returned animation is kept for onRender to read.
            this._anim = (this.GetBaseIFace().AnimManager.ReplaceAnimation(this._anim, q)) as ASlideChoice;
        }
        public override void onDraw()
        {
            base.onDraw();

            // The cached text is placed just right of the left button, where its render target
            // strip begins.
            if (this.W > 0 && this.H > 0)
                GScreen.Draw(_render, this.X + this.btLeft.W, this.Y);
        }

        public void SetFormManager(FormManager manager)
        {
            this._formManager = manager;
        }

        public bool CanFocus()
        {
            return Enabled;
        }

        public void OnSetFocus()
        {
            this._hasFocus = true;
            _needToRender = true;
        }

        public bool CanLoseFocus()
        {
            return true;
        }

        public void OnLostFocus()
        {
            this._hasFocus = false;
            _needToRender = true;
        }

        public override void ApplyTheme(ref OTheme theme)
        {
            base.ApplyTheme(ref theme);

            this.clrText = theme.ParagraphText;
            this.clrFocusedText = theme.FocusText;
            this.clrButtons = theme.Label;

            if(this.btLeft != null)
            {
                this.btLeft.clrButtonText = this.clrButtons;
                this.btRight.clrButtonText = this.clrButtons;
            }
        }
        /// <summary>
        /// A 12-step slide that moves the new text in from one side while the old text leaves on
        /// the other.
        /// </summary>
        private class ASlideChoice : IStepAnimation
        {
            public string Prev;
            public string Next;
            public float OffsetPrev;
            public float OffsetNext;
            float _start;
            bool _left;
            public ASlideChoice(string prev, string next, bool left) : base(12)
            {
                Prev = prev;
                Next = next;
                _left = left;
                // A left scroll starts the new text one strip width to the right (+1); a right
                // scroll starts it one width to the left (-1).
                _start = left ? 1 : -1;
                OffsetNext = _start;
                OffsetPrev = 0;
            }
            public override void _Advance(int step)
            {
                // OffsetNext is eased by ease.InQuad from _start toward 0 over Duration steps.
                OffsetNext = ease.InQuad(this._start, 0, step, this.Duration);
                // The old text stays exactly one strip width behind the new one: for a left
                // scroll, OffsetNext 0.25 gives OffsetPrev -0.75.
                OffsetPrev = this.OffsetNext + (this._left ? -1 : 1);
            }
        }
    }

}
