/*
 * Draws particles as sprites in faked depth. RegisterVars must run first, because it fetches the
 * controller's per-particle arrays that DrawParticle then indexes. Each draw maps a particle's 2D
 * position and Z height through the camera, then draws the shared texture there.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BossRushWin32
{
    class P3DRenderer : IParticleRenderer
    {
        private Texture2D _tex;
        private Vector2[] _positions;
        private float[] _Zs;
        private float[] _scales;
        private float[] _rotations;
        private Color[] _colors;

        private Camera _cam;

        public P3DRenderer(Camera cam, Texture2D tex)
        {
            _cam = cam;
            _tex = tex;
        }

        public override void RegisterVars(ParticleController controller)
        {

            _positions = controller.VectorGetVars("Position", true);
            _colors = controller.ColorGetVars("Color", true);
            _Zs = controller.FloatGetVars("Z", true);
            _scales = controller.FloatGetVars("Scale", true);
            _rotations = controller.FloatGetVars("Rotation", true);
        }

        public override void DrawParticle(int idx)
        {

            // Z is cut to a tenth for the projection, while the draw call below gets the full Z,
            // negated.
            var pos = _cam.Fake3D(_positions[idx], _Zs[idx] / 10);

            GScreen.Draw(_tex, (int)pos.X, (int)pos.Y, _colors[idx], -_Zs[idx], _scales[idx], _rotations[idx]);
        }
    }
}
