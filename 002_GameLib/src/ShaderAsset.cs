/*
 * Loads an Effect through the OLoad group's content manager in _Load, which returns true because
 * the load finishes at once; BaseEffect and the implicit conversion are null until then.
 */
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    /// <summary>
    /// An effect (shader) loaded from content.
    /// </summary>
    public class ShaderAsset : IAsset
    {
        public ShaderAsset(string path) : base(path) { }

        public Effect BaseEffect { get; private set; }

        public override bool _Load(OLoad load)
        {
            BaseEffect = load.con.Load<Effect>(Path);
            return true;
        }

        public static implicit operator Effect(ShaderAsset asset)
        {
            return asset?.BaseEffect;
        }
    }
}
