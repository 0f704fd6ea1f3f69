/*
 * Gives each particle a lifetime: Duration stores a random end time per particle in the
 * controller's shared "TimeEnd" array and reports the particle alive until that time.
 */
using Microsoft.Xna.Framework;

namespace GameLib
{
    public static class PConstraints
    {
        public class Duration : IParticleEffect
        {
            int _low;
            int _high;
            int[] _durations;

            public Duration(int low, int high)
            {
                _low = low;
                _high = high;
            }

            public Duration(int time) : this(time, time) { }

            public override void RegisterVars(ParticleController controller)
            {
                _durations = controller.IntGetVars("TimeEnd", true);
            }

            public override void InitializeParticle(int idx, int time)
            {
                // Example: at time 1000 with low 200 and high 500, the end time lands between 1200
                // and 1500.
                _durations[idx] = time + ParticleSystem.Rand.Next(_low, _high);
            }

            public override bool UpdateParticle(int idx, int time)
            {
                return time < _durations[idx];
            }
        }

    }
}
