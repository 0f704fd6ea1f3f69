/*
 * Wraps a SoundEffect that _Load fetches through the group's content manager, reporting the load
 * done at once; the implicit conversion gives null before loading or for a null asset.
 */
using Microsoft.Xna.Framework.Audio;

namespace GameLib
{
    /// <summary>
    /// A sound effect loaded from content.
    /// </summary>
    public class SoundAsset : IAsset
    {
        SoundEffect _sound;

        public SoundAsset(string path) : base(path) { }

        /// <summary>
        /// Used as the factory by folder containers such as FolderIdAssets, which build one
        /// SoundAsset per file path.
        /// </summary>
        public static SoundAsset StaticConstructor(string path)
        {
            return new SoundAsset(path);
        }

        public override bool _Load(OLoad load)
        {
            _sound = load.con.Load<SoundEffect>(Path);
            return true;
        }

        public static implicit operator SoundEffect(SoundAsset asset)
        {
            return asset?._sound;
        }
    }
}
