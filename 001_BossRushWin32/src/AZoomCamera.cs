/*
 * Puts the camera into cinematic mode, aimed at the boss with a fixed zoom. It holds until the
 * boss is ready for cleanup, and Cleanup then clears the cinematic flag.
 */
using GameLib;

namespace BossRushWin32
{
    class AZoomCamera : IAnimation
    {
        Camera _cam;
        MBoss _boss;

        public AZoomCamera(Camera cam, MBoss boss)
        {
            _cam = cam;
            _boss = boss;
        }

        public override void Initialize(AnimationManager manager)
        {
            _cam.SetTarget(_boss.Position);
            // Zoom is 480 over the screen width, so a 1920-pixel screen gives 0.25.
            _cam.SetTargetZoom(480f / GScreen.width);
            _cam.InCinematic = true;
        }

        public override void Cleanup(AnimationManager manager)
        {
            _cam.InCinematic = false;
        }

        public override bool Advance(int tick)
        {
            return !_boss.ReadyForCleanup();
        }
    }
}
