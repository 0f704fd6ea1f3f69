/*
 * Marks a spawn point with two squares around a target, projected through the camera's Fake3D with
 * staggered cycle values. The animation lives a fixed number of ticks from Initialize, 120 by
 * default.
 */
using GameLib;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
    class ASpawn : IAnimation
    {
        Camera _cam;
        Vector2 _target;
        int _end;
        int _duration;
        Vector2 topleft;
        Vector2 botRight;
        Color _color;

        public ASpawn(Camera cam, Vector2 target, int size, Color color, int duration = 120)
        {
            _cam = cam;
            _target = target;
            // Corners of the square, size units out from the target on each axis.
            topleft = target + new Vector2(-size, -size);
            botRight = target + new Vector2(size, size);
            _duration = duration;
            _color = color;
        }

        public override void Initialize(AnimationManager manager)
        {
            _end = manager.Tick + _duration;
        }

        public override bool Advance(int tick)
        {
            return tick <= _end;
        }

        public override void Draw(int tick)
        {
            var count = 2;
            var duration = 150;
            for(int i=0;i<count;i++)
            {
                // The two squares are offset by half of the 150-tick cycle (0 and 75 ticks), so
                // one is mid-cycle when the other restarts.
                var a = math.CycleOneWay(.25f, 0, tick + i*duration/count, duration);

                var corner1 = _cam.Fake3D(topleft, a);
                var corner2 = _cam.Fake3D(botRight, a);

                var x = (int)corner1.X;
                var y = (int)corner1.Y;
                var width = (int)corner2.X - x;
                var height = (int)corner2.Y - y;
                // The color factor is .5 - 2a, so a of 0 gives 0.5 and a of .25 gives 0.
                GScreen.DrawRect(x,y,width,height, _color * (.5f-a*2) , -.1f);

            }

        }
    }
}
