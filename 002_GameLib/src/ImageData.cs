using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    /// <summary>
    /// A texture read straight from an image file under the content root, e.g. "maps/x" with
    /// extension "png" reads Content/maps/x.png.
    /// </summary>
    public class ImageData : _IImageAsset
    {
        string _extension;

        public ImageData(string path, string extension) : base(path)
        {
            _extension = extension;
        }

        public override bool _Load(OLoad load)
        {
            using (var stream = TitleContainer.OpenStream(load.con.RootDirectory + "/" + Path + "." + _extension))
            {
                // Premultiplied like the textures the content pipeline builds.
                _texture = Texture2D.FromStream(GScreen.device, stream, DefaultColorProcessors.PremultiplyAlpha);
            }
            return true;
        }
    }
}
