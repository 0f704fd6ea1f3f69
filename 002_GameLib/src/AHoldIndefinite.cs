/*
 * Holds until Stop sets Complete; nothing else here ends it.
 */
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class AHoldIndefinite : IAnimation
    {
        public void Stop()
        {
            Complete = true;
        }
    }
}
