namespace GameLib
{
    /// <summary>
    /// A texture loaded through the content pipeline (.xnb).
    /// </summary>
    public class ImageAsset : _IImageAsset
    {
        public ImageAsset(string path) : base(path) { }

        public static ImageAsset StaticConstructor(string path)
        {
            return new ImageAsset(path);
        }

        public override bool _Load(OLoad load)
        {
            _texture = load.Texture(Path);
            return true;
        }
    }
}
