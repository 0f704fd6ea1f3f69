/*
 * Shared base of the image assets: it holds the texture that a subclass sets and reads its size
 * from that texture. It also has static helpers that copy a texture's pixels out, either as an [x,
 * y] matrix or as a lazy sequence of position and colour pairs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    /// <summary>
    /// Base of image assets; holds the texture once loaded.
    /// </summary>
    public class _IImageAsset : IAsset
    {
        protected Texture2D _texture;

        public _IImageAsset(string path) : base(path) { }

        /// <summary>
        /// Reads straight from _texture, so Width and Height must not be used before a subclass has
        /// set the texture.
        /// </summary>
        public int Width { get { return _texture.Width; } }
        public int Height { get { return _texture.Height; } }

        /// <summary>
        /// Indexed [x, y].
        /// </summary>
        public static Color[,] MakeTextureColorMatrix(Texture2D tex)
        {
            // GetData gives the pixels row by row, so pixel (x, y) sits at y * Width + x; in a 3
            // by 2 texture, (2, 1) is index 5.
            var data = new Color[tex.Width * tex.Height];
            tex.GetData(data);

            var result = new Color[tex.Width, tex.Height];
            for (int y = 0; y < tex.Height; y++)
            {
                for (int x = 0; x < tex.Width; x++)
                {
                    result[x, y] = data[y * tex.Width + x];
                }
            }
            return result;
        }

        /// <summary>
        /// An iterator: the texture data is read only when enumeration starts, and read again for
        /// each new enumeration.
        /// </summary>
        public static IEnumerable<KeyValuePair<Position, Color>> Pixels(Texture2D tex)
        {
            var data = new Color[tex.Width * tex.Height];
            tex.GetData(data);

            for (int y = 0; y < tex.Height; y++)
            {
                for (int x = 0; x < tex.Width; x++)
                {
                    yield return new KeyValuePair<Position, Color>(new Position(x, y), data[y * tex.Width + x]);
                }
            }
        }

        public static implicit operator Texture2D(_IImageAsset asset)
        {
            return asset?._texture;
        }
    }
}
