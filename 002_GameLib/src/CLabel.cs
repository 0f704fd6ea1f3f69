/*
 * Shows one line of text in a control whose font follows the interface scale. Relayout measures
 * the text with the current font. Height is always the text height plus padding on both sides.
 * With AutoWidth on, the width grows or shrinks to fit the text. With it off, the width stays
 * fixed and text that is too long is ellipsized, with the full text moved into the tooltip. The
 * colour comes from the theme unless the caller sets one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    public class CLabel : IBaseControl, IThemed
    {
        /// <summary>
        /// The scalable source font, kept so that a scale change can fetch the matching asset into
        /// _font.
        /// </summary>
        private ScaledFont _scaleFont;
        private FontAsset _font;
        private int _padding;

        private Color _baseColor;
        /// <summary>
        /// Caller override colour; while it is null, TextColor falls back to the theme's label
        /// colour.
        /// </summary>
        private Color? _ovdColor;
        public Color TextColor
        {
            set { _ovdColor = value; }
            get { return _ovdColor ?? _baseColor; }
        }

        /// <summary>
        /// A null font falls back to the library's normal font; a null textColor leaves the theme
        /// colour in charge.
        /// </summary>
        public CLabel(IControlContainer iface, string text, ScaledFont font = null, Color? textColor = null) : base(iface)
        {
            font = font ?? GameLib.font.normal;
            _ovdColor = textColor;
            _font = font;
            _scaleFont = font;
            this._text = text;
        }

        public override void onScaleChange(float prevScale, float newScale)
        {
            this._font = this._scaleFont.GetForScale(newScale);
            this.Relayout();
        }

        /// <summary>
        /// When true, onDraw draws the text a second time one pixel to the right to fake a bold
        /// weight.
        /// </summary>
        public bool Bold;


        private string _text = "";
        private string _displayText = "";
        public bool AutoWidth = true;

        public string Text
        {
            get { return _text; }
            set { this._text = value; Relayout(); }
        }

        public override void Initialize()
        {
            base.Initialize();

            this.Relayout();
        }
        private void Relayout()
        {
            // Before Initialize, layout is skipped; Initialize calls Relayout once the control is
            // ready, so early Text or Padding changes are not lost.
            if (!_initialized)
                return;

            // Example: text measuring 120x16 with Padding 4 gives H = 24; with AutoWidth on, W =
            // 128.
            Position sz = _font.Measure(_text);
            this.H = sz.Y + this.Padding * 2;
            if (!AutoWidth)
            {
                if (sz.X > this.W)
                {
                    // Only the displayed copy is shortened; Text still returns the full string,
                    // which is also shown as the tooltip.
                    this._displayText = util.Elipsize(_font, _text, W);
                    this.Tooltip = this._text;
                }
                else
                {
                    this._displayText = this._text;
                    this.Tooltip = "";
                }
                    
                return;
            }

            this.W = sz.X + this.Padding * 2;
            this._displayText = _text;

        }
        
        public int Padding
        {
            get { return _padding; }
            set { _padding = value; Relayout(); }
        }

        /// <summary>
        /// Text is offset by the padding on both axes to match the size that Relayout computed.
        /// </summary>
        public override void onDraw()
        {
            GScreen.DrawString(_font, _displayText, X + this._padding, Y + this._padding, TextColor);
            
            if (Bold)
                GScreen.DrawString(_font, _displayText, X + this._padding + 1, Y + this._padding, TextColor);
        }
        public override string ToString()
        {
            return "CLabel " + this._text;
        }

        public void ApplyTheme(ref OTheme theme)
        {
            this._baseColor = theme.Label;
        }
    }
}
