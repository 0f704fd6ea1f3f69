using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    /// <summary>
    /// Nine-slice frame: the texture is cut into three columns and three rows of equal size.
    /// Corners keep their size, edges and centre stretch.
    /// </summary>
    public class StretchBoxAsset : IAsset
    {
        Texture2D _texture;

        public StretchBoxAsset(string path) : base(path) { }

        public override bool _Load(OLoad load)
        {
            _texture = load.Texture(Path);
            return true;
        }

        public int CornerWidth { get { return _texture.Width / 3; } }
        public int CornerHeight { get { return _texture.Height / 3; } }

        /// <summary>
        /// x, y, w, h is the inner area; the frame is drawn around it at scale 1.
        /// </summary>
        public void DrawAsBorder(int x, int y, int w, int h)
        {
            DrawAsBorderScaled(x, y, w, h, 1f);
        }

        public void DrawAsBorderScaled(int x, int y, int w, int h, float scale)
        {
            int cw = CornerWidth, ch = CornerHeight;
            int dw = (int)(cw * scale), dh = (int)(ch * scale);

            // source and destination columns/rows: corner, middle, corner
            int[] srcX = { 0, cw, _texture.Width - cw };
            int[] srcW = { cw, _texture.Width - 2 * cw, cw };
            int[] srcY = { 0, ch, _texture.Height - ch };
            int[] srcH = { ch, _texture.Height - 2 * ch, ch };
            int[] dstX = { x - dw, x, x + w };
            int[] dstW = { dw, w, dw };
            int[] dstY = { y - dh, y, y + h };
            int[] dstH = { dh, h, dh };

            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    GScreen.DrawCropped(_texture,
                        new Rectangle(srcX[col], srcY[row], srcW[col], srcH[row]),
                        new Rectangle(dstX[col], dstY[row], dstW[col], dstH[row]));
                }
            }
        }
    }
}
