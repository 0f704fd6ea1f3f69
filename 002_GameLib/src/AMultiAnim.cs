/*
 * A storyboard that schedules every given animation at frame 0, so they all start together.
 */
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class AMultiAnim : AStoryboard
    {
        public AMultiAnim(params IAnimation[] anims)
        {
            foreach (var a in anims)
            {
                BeginNow(a);
            }
        }
    }
}
