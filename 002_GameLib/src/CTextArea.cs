/*
 * Shows word-wrapped text whose height follows the wrapped result while the width is set from
 * outside. Relayout wraps the text to the inner width and sets H, but only after Initialize. It
 * runs again when the text, padding or scale changes, and when a resize changes the width. Each
 * draw aligns the whole wrapped block left, centre or right within the padded width.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameLib
{
    public class CTextArea :IBaseControl, IThemed
    {
        public CTextArea(IControlContainer iface, ScaledFont font, Color textColor) : base(iface)
        {
            this.TextColor = textColor;
            _font = font;
            _scaleFont = font;

            // The resize handler is stored in a field and the stored delegate is subscribed, so
            // the same instance stays reachable from the control.
            __CTextArea_evResize = new ResizeHandler(this.CTextArea_evResize);
            this.evResize.Subscribe(this.__CTextArea_evResize);
        }
        public CTextArea(IControlContainer iface, TextStyleClass style) : this(iface, style.Font, style.TextColor) { }

        private ResizeHandler __CTextArea_evResize;

        private void CTextArea_evResize(IBaseControl control, int originalW, int originalH, int w, int h)
        {
            // Only width changes rewrap; Relayout itself changes H, and height-only resizes leave
            // the text as it is.
            if (originalW != w)
            {
                this.Relayout();
            }
        }

        private ScaledFont _scaleFont;
        private FontAsset _font;
        private int _padding;

        private string _text = "";
        public string Text
        {
            get { return _text; }
            set { _text = value; this.Relayout(); }
        }

        public void SetText(string text, bool wrap = true)
        {
            this._text = text;
            if(!wrap)
            {
                // Without wrapping, the width is first set to fit the text on one line: text width
                // 80 and padding 4 give W = 90. Relayout then wraps at 90 - 8 + 2 = 84, so the
                // line stays whole.
                W = this._font.Measure(text).X + this._padding * 2 + 2;
            }
            this.Relayout();
        }

        private string _wrappedtext = "";
        public int Padding
        {
            get { return _padding; }
            set { _padding = value; this.Relayout(); }
        }
        private int _centerPadLeft = 0;

        public Color TextColor;

        public bool Bold;
        public enum eAlign { Left, Center, Right}
        public eAlign TextAlign = eAlign.Left;

        public override void Initialize()
        {
            base.Initialize();

            this.Relayout();
        }
        public override void onScaleChange(float prevScale, float newScale)
        {
            this._font = this._scaleFont.GetForScale(newScale);
            this.Relayout();
        }
        public void Relayout()
        {
            if (_initialized)
            {
                // The wrap width is the inner width plus 2 pixels, the same 2 that SetText adds
                // when it sizes to fit.
                _wrappedtext = util.WrapText(this._font, _text, (W - _padding * 2) + 2);
                H = this._font.Measure(this._wrappedtext).Y + (_padding * 2);
            }
        }
        public override void onDraw()
        {
            // Centre halves the free space and Right uses all of it: W 200, padding 5 and text
            // width 90 give an offset of 50 centred or 100 right-aligned.
            _centerPadLeft = TextAlign == eAlign.Left ? 0 : (W - this._padding * 2 - _font.Measure(_wrappedtext).X) / (TextAlign == eAlign.Center ? 2 : 1);
            GScreen.DrawString(_font, _wrappedtext, X + this._padding + _centerPadLeft, Y + this._padding, TextColor);

            if (Bold)
                GScreen.DrawString(_font, _wrappedtext, X + this._padding + 1 + _centerPadLeft, Y + this._padding, TextColor);
        }
        public override string ToString()
        {
            return "CTextArea " + this._text;
        }

        public void ApplyTheme(ref OTheme theme)
        {
            this.TextColor = theme.ParagraphText;
        }
    }
}
