using Microsoft.Xna.Framework;
using System;

namespace GameLib
{
    /// <summary>
    /// Small spinner drawn over the shown stack while the next scenes load.
    /// </summary>
    public class SLoadBuffer : IScene
    {
        public override void Draw(bool active)
        {
            base.Draw(active);
            // A bar turning about its centre near the bottom right corner, one turn per second.
            float radius = 12 * GScreen.Scale;
            var center = new Vector2(GScreen.width - 3 * radius, GScreen.height - 3 * radius);
            float angle = GameEngine.Tick * MathF.PI * 2 / 60;
            var arm = new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;
            GScreen.DrawSimpleLine(center - arm, center + arm, Color.White, 3 * GScreen.Scale);
        }
    }
}
