using Microsoft.Xna.Framework;

namespace GameLib
{
    /// <summary>
    /// Full loading screen, shown by GSceneManager in place of the stack while the next scenes
    /// take long to load.
    /// </summary>
    public class SLoading : IScene
    {
        public override void Draw(bool active)
        {
            base.Draw(active);
            GScreen.DrawStringCentered(font.normal, "Loading...", GScreen.halfWidth, GScreen.halfHeight, Color.White);
        }
    }
}
