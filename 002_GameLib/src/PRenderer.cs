/*
 * Particle renderers that draw one particle at a time from per-particle arrays held by the
 * ParticleController. RegisterVars fetches the arrays a renderer needs, such as Position, Color,
 * Rotation, Scale or Text, and DrawParticle later indexes them with the particle's index, so
 * RegisterVars has to run before any draw. The variants differ in what they draw, a pixel, a
 * texture or a string, and in which extra values they apply.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    public static class PRenderer
    {

		public class PixelSimple : IParticleRenderer
		{
			Vector2[] _positions;
			Color[] _colors;

			public override void RegisterVars(ParticleController controller)
			{
				_positions = controller.VectorGetVars("Position", true);
				_colors = controller.ColorGetVars("Color", true);
			}

			public override void DrawParticle(int idx)
			{
				GScreen.Draw(imgs.pixel, _positions[idx], _colors[idx]);
			}
		}

		public class TextureSimple : IParticleRenderer
		{
			Texture2D _tex;
			Vector2[] _positions;
			Color[] _colors;

			public TextureSimple(Texture2D tex)
			{
				_tex = tex;
			}

			public override void RegisterVars(ParticleController controller)
			{
				_positions = controller.VectorGetVars("Position", true);
				_colors = controller.ColorGetVars("Color", true);
			}

			public override void DrawParticle(int idx)
			{
				GScreen.Draw(_tex, _positions[idx], _colors[idx]);
			}
		}

		public class TextureWithRotation : IParticleRenderer
		{
			Texture2D _tex;
			Vector2[] _positions;
			Color[] _colors;
			float[] _rotations;
			Vector2 _origin;
			float _layer;

			public TextureWithRotation(Texture2D tex, float layer = 0)
			{
				_tex = tex;
				// The origin is the texture's center in integer halves, so rotation turns the
				// image about its middle and the position marks that center.
				_origin = new Vector2(_tex.Width / 2, _tex.Height / 2);
				_layer = layer;
			}

			public override void RegisterVars(ParticleController controller)
			{
				_positions = controller.VectorGetVars("Position", true);
				_colors = controller.ColorGetVars("Color", true);
				_rotations = controller.FloatGetVars("Rotation", true);
			}

			public override void DrawParticle(int idx)
			{
				// Scale is fixed at 1, and _layer sets the same layer depth for every particle
				// this renderer draws.
				GScreen.sb.Draw(_tex, _positions[idx], null, _colors[idx], _rotations[idx], //does not work when _colors is null
					_origin, 1, SpriteEffects.None, _layer);
			}

		}

        public class Text : IParticleRenderer,IListenForScaleEvents
        {
            Vector2[] _positions;
            Color[] _colors;
            string[] _strings;
            ScaledFont _font;
            FontAsset _scaledFont;

            public Text(ScaledFont font)
            {
                _font = font;
                _scaledFont = _font.GetForScreen();
                // Subscribing keeps _scaledFont matched to the screen scale, because
                // GScreen_OnScale swaps in the font for the new scale.
                GScreen.evScale.Subscribe(this);
            }

            public void GScreen_OnScale(float prev, float next)
            {
                _scaledFont = _font.GetForScale(next);
            }

            public override void RegisterVars(ParticleController controller)
            {
                _positions = controller.VectorGetVars("Position", true);
                _colors = controller.ColorGetVars("Color", true);
                _strings = controller.StringGetVars("Text", true);
            }

            public override void DrawParticle(int idx)
            {
                Vector2 v = _positions[idx];
                
                // The position is truncated to whole pixels before the string is drawn.
                GScreen.DrawString(_scaledFont, _strings[idx], (int)v.X, (int)v.Y, _colors[idx]);
            }
        }

        public class TextureAdvanced : IParticleRenderer
        {
            Texture2D _tex;
            Vector2[] _positions;
            Color[] _colors;
            float[] _rotations;
            float[] _scales;
            Vector2 _origin;
            float _layer;

            public TextureAdvanced(Texture2D tex, float layer = 0)
            {
                _tex = tex;
                _origin = new Vector2(_tex.Width / 2, _tex.Height / 2);
                _layer = layer;
            }

            public override void RegisterVars(ParticleController controller)
            {
                _positions = controller.VectorGetVars("Position", true);
                // Color, Rotation and Scale are fetched with false and may be null; DrawParticle
                // then falls back to white, no rotation and scale 1.
                _colors = controller.ColorGetVars("Color", false);
                _rotations = controller.FloatGetVars("Rotation", false);
                _scales = controller.FloatGetVars("Scale", false);
            }

            public override void DrawParticle(int idx)
            {
                float rot = _rotations == null ? 0 : _rotations[idx], scale = _scales == null ? 1 : _scales[idx];
                Color col = _colors == null ? Color.White : _colors[idx];
                
                GScreen.sb.Draw(_tex, _positions[idx], null, col, rot,
                    _origin, scale, SpriteEffects.None, _layer);
            }
        }

        public class Sprite : IParticleRenderer
        {
            public Sprite()
            {
            }
        }
    }
}
