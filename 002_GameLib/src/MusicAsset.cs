/*
 * Wraps a Song that an OLoad group loads through its content manager; the implicit conversion
 * hands out that song, and gives null before loading or for a null asset.
 */
using Microsoft.Xna.Framework.Media;

namespace GameLib
{
    /// <summary>
    /// A song loaded from content.
    /// </summary>
    public class MusicAsset : IAsset
    {
        Song _song;

        public MusicAsset(string path) : base(path) { }

        /// <summary>
        /// Passed as the factory to folder containers such as FolderAssetBag, which build one asset
        /// per file they find.
        /// </summary>
        public static MusicAsset StaticConstructor(string path)
        {
            return new MusicAsset(path);
        }

        public override bool _Load(OLoad load)
        {
            _song = load.con.Load<Song>(Path);
            return true;
        }

        public static implicit operator Song(MusicAsset asset)
        {
            return asset?._song;
        }
    }
}
