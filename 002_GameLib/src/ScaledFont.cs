using System;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    /// <summary>
    /// A content folder of fonts, one file per UI scale named by the scale ("1", "1.5", "2"); the
    /// font for a scale is the one with the largest scale not above it.
    /// </summary>
    public class ScaledFont : IAsset
    {
        private LookbackList<float, FontAsset> _scaled = new LookbackList<float, FontAsset>(null);

        public ScaledFont(string folder) : base(folder) { }

        /// <summary>
        /// Like ScaledImageAsset: the file at scale 1 is the default, and an error is raised
        /// without it.
        /// </summary>
        public override bool _Load(OLoad load)
        {
            var assets = new IAssetBundle();

            foreach (var data in fileUtils.ScaledFiles(load.con.RootDirectory + "/" + Path, "xnb"))
            {
                var fa = new FontAsset(Path + "/" + data.Item3);
                _scaled.Add(data.Item1, fa);
                if (data.Item1 == 1) { _scaled.Default = fa; }

                load.Queue(fa);
                assets.Register(fa);
            }

            if (_scaled.Default == null)
            {
                Core.RaiseError(new Exception("could not find default font for " + Path));
            }

            if (assets.CheckIsLoaded()) { return true; }

            assets.evLoaded += (IAssetBundle b) => { CompleteLoad(); };
            return false;
        }

        public FontAsset GetForScale(float scale) { return _scaled.Lookback(scale); }

        public FontAsset GetForScreen() { return _scaled.Lookback(GScreen.Scale); }

        public Position Measure(string text) { return GetForScreen().Measure(text); }

        public IMeasurement ScaledMeasureX(string text) { return new TextMeasurement(this, text, true); }

        public IMeasurement ScaledMeasureY(string text) { return new TextMeasurement(this, text, false); }

        public string Elipsize(string text, int width) { return util.Elipsize(GetForScreen(), text, width); }

        public static implicit operator FontAsset(ScaledFont font) { return font.GetForScreen(); }
        public static implicit operator SpriteFont(ScaledFont font) { return font.GetForScreen(); }

        /// <summary>
        /// Width or height of a text, measured again with the font of each new scale.
        /// </summary>
        private class TextMeasurement : IMeasurement, IListenForScaleEvents
        {
            ScaledFont _font;
            string _text;
            bool _width;

            public TextMeasurement(ScaledFont font, string text, bool width)
            {
                _font = font;
                _text = text;
                _width = width;
                GScreen.evScale.Subscribe(this);
                Update(GScreen.Scale);
            }

            public void GScreen_OnScale(float prev, float next)
            {
                Update(next);
            }

            void Update(float scale)
            {
                var size = _font.GetForScale(scale).Measure(_text);
                PixelValue = _width ? size.X : size.Y;
            }
        }
    }
}
