using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    /// <summary>
    /// One sprite font at one scale.
    /// </summary>
    public class FontAsset : IAsset
    {
        SpriteFont _font;

        public FontAsset(string path) : base(path) { }

        public override bool _Load(OLoad load)
        {
            _font = load.con.Load<SpriteFont>(Path);
            return true;
        }

        public Position Measure(string text)
        {
            var size = _font.MeasureString(text);
            return new Position((int)size.X, (int)size.Y);
        }

        /// <summary>
        /// Breaks the text into lines that fit width pixels.
        /// </summary>
        public string WrapText(string text, int width)
        {
            return util.WrapText(_font, text, width);
        }

        public int LineHeight { get { return _font.LineSpacing; } }

        public static implicit operator SpriteFont(FontAsset font)
        {
            return font?._font;
        }
    }
}
