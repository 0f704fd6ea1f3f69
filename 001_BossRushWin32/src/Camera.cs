/*
 * Holds a 2D camera that eases its position and zoom toward targets. It clamps the position to
 * padded world bounds and builds a world-to-screen matrix and its inverse once per Update.
 * FitPlayers and FitRegion choose a target centre and zoom that cover a set of points, and Fake3D
 * pushes points away from a focus just below the camera to fake depth. AScreenShake adds a
 * decaying offset to the camera's Shake each tick, which Update folds into the matrix and then
 * clears.
 */
using GameLib;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace BossRushWin32
{
    class Camera
    {
        Matrix _transform;
        Matrix _invert;
		Vector2 _pos;
		Vector2 _focus;
		Vector2 _target;
        float _rotation;
		float _zoom;
		float _targetZoom;
        public bool InCinematic;

		public int TargetSensitivity = 8;

		private IMeasurement _viewWidth;
		private IMeasurement _viewHeight;
		private int _worldWidth;
		private int _worldHeight;

		public Vector2 Shake = Vector2.Zero;

        public Camera(IMeasurement width, IMeasurement height)
        {
			_viewHeight = height;
			_viewWidth = width;
			_zoom = 1f;
			_targetZoom = 1f;
        }
        public void Update()
        {
			// Moves a TargetSensitivity/100 share of the way toward the target each call. Steps
			// whose squared length is 0.1 or less are dropped, so the camera settles instead of
			// creeping forever.
			var idealPos = ease.Ease2D(ease.Linear, _pos, _target, TargetSensitivity, 100);
			if (Vector2.DistanceSquared(idealPos, _pos) > 0.1f)
				_pos = idealPos;

			// Widening eases over 100 steps and narrowing over 300, so the view narrows more
			// gently than it widens.
			_zoom = ease.Linear(_zoom, _targetZoom, TargetSensitivity, _zoom < _targetZoom ? 100 : 300);

			// The clamp bounds are the half-view edges, widened by 150 pixels and then passed
			// through Fake3D at depth 0.5. When the world is narrower than that span, the bounds
			// cross and the camera is centred on the world midpoint on that axis.
			const int dfPadding = 150;
			var topleft = Fake3D(new Vector2(GScreen.halfWidth * _zoom - dfPadding, GScreen.halfHeight * _zoom - dfPadding), 0.5f);
			var bottomRight = Fake3D(new Vector2(_worldWidth - GScreen.halfWidth * _zoom + dfPadding, _worldHeight - GScreen.halfHeight * _zoom + dfPadding), 0.5f);

			if (topleft.X >= bottomRight.X)
				_pos.X = Fake3DX(_worldWidth / 2, 0.5f);
			else if (_pos.X < topleft.X)
				_pos.X = topleft.X;
			else if (_pos.X > bottomRight.X)
				_pos.X = bottomRight.X;

			if (topleft.Y >= bottomRight.Y)
				_pos.Y = Fake3DY(_worldHeight / 2, 0.5f);
			else if (_pos.Y < topleft.Y)
				_pos.Y = topleft.Y;
			else if (_pos.Y > bottomRight.Y)
				_pos.Y = bottomRight.Y;

            _focus = _pos + new Vector2(0, 50* _zoom);
            // Scaling by 1/_zoom means a larger zoom shows more of the world. The final
            // translation puts the camera position at the centre of the view.
            _transform = Matrix.CreateTranslation(new Vector3(-_pos.X + Shake.X, -_pos.Y + Shake.Y, 1)) *
                    Matrix.CreateRotationZ(Rotation) *
                    Matrix.CreateScale(1.0f / _zoom, 1.0f / _zoom, 1) *
                    Matrix.CreateTranslation(new Vector3(_viewWidth.PixelValue * 0.5f, _viewHeight.PixelValue * 0.5f, 0));

            _invert = Matrix.Invert(_transform);
			// Shake is cleared after use, so a shake animation has to add its offset again on
			// every tick for it to stay visible.
			Shake = Vector2.Zero;
        }
		public void MoveInstantly(Vector2 target)
		{
			_pos = target;
			_target = target;
            _focus = _pos + new Vector2(0, 50 * _zoom); 
		}
		public void SetTarget(Vector2 target)
		{
			_target = target;
		}
		public void SetTargetZoom(float zoom)
		{
			_targetZoom = zoom;
		}
		public float Zoom
		{
			get { return _zoom; }
			set {
				_zoom = value;
				_targetZoom = value;
			}
		}
		public void SetBounds(int w, int h)
		{
			_worldWidth = w;
			_worldHeight = h;
		}
        public float Rotation
        {
            get
            {
                return _rotation;
            }
            set
            {
                _rotation = value;
            }
        }

		public Matrix GetTransform()
		{
			return _transform;
		}

		public Matrix GetInvert()
		{
			return _invert;
		}

		public Vector2 ScreenToWorld(int x, int y)
		{
			return ScreenToWorld(new Vector2(x, y));
		}

		public Vector2 ScreenToWorld(Vector2 pos)
		{
			return Vector2.Transform(pos, _invert);
		}
		public Vector2 WorldToScreen(Vector2 pos, float z = 0)
		{
			var topLeftScreenPos = Vector2.Transform(pos, _transform);

			return Fake3D(topLeftScreenPos, z);
		}
        /// <summary>
        /// Converts an integer distance on the world into a screen (zoomed) distance
        /// Will not work for Fake3D positions
        /// </summary>
        public float WorldDistanceToScreen(float dist)
        {
            return dist * _zoom;
        }

		public Vector2 Fake3D(Vector2 vec, float z)
		{
			// This equals vec + (vec - _focus) * z, which scales the point's offset from the focus
			// by (1 + z). For example, with the focus at (0,0), the point (100,0) at z 0.5 becomes
			// (150,0).
			return vec - (vec - _focus) * -z;
		}

		private float Fake3DX(float val, float z)
		{
			return val - (val - _focus.X) * -z;
		}

		private float Fake3DY(float val, float z)
		{
			return val - (val - _focus.Y) * -z;
		}

		public Position Fake3D(Position vec, float z)
		{
			return new Position((int)Fake3DX(vec.X, z), (int)Fake3DY(vec.Y, z));
		}
        /// <summary>
        /// Converts an integer on-screen position to a floating point screen position
        /// </summary>
        public Vector2 Fake3DVector(Position vec, float z)
        {
            return new Vector2(Fake3DX(vec.X, z), Fake3DY(vec.Y, z));
        }
        /// <summary>
        /// Converts a position on the world into a screen position
        /// </summary>
        public Vector2 Fake3DVector(Vector2 vec, float z)
        {
            return new Vector2(Fake3DX(vec.X, z), Fake3DY(vec.Y, z));
        }
		internal void FitMap(bool immediate)
		{
			FitRegion(Vector2.Zero, new Vector2(_worldWidth, _worldHeight), immediate, 1.25f);
		}
		/// <summary>
		/// While InCinematic is set, and when there are no players, it returns the current zoom and
		/// leaves the targets unchanged. Otherwise it grows a box around each player's position and
		/// _LaggedTarget.
		/// </summary>
		internal float FitPlayers(List<MPlayer> players, List<MActor> enemies, bool immediate = false)
		{
			if (InCinematic)
				return Zoom;
			if (players.Count == 0)
				return _zoom;

			var topleft = players[0].Position;
			var bottomRight = topleft;
			Action<Vector2> adjust = e => {
				if (topleft.X > e.X) topleft.X = e.X;
				if (topleft.Y > e.Y) topleft.Y = e.Y;

				if (bottomRight.X < e.X) bottomRight.X = e.X;
				if (bottomRight.Y < e.Y) bottomRight.Y = e.Y;
			};

			foreach (var i in players)
			{
				adjust(i.Position);
				adjust(i._LaggedTarget);
			}

			// The rectangle holds only the players' box, so each enemy is tested against it and
			// not against a box already widened by other enemies.
			var view = new Rectangle(topleft.ToPoint(), (bottomRight - topleft).ToPoint());

			foreach (var i in enemies)
			{
				if (!view.Contains(i.Position))
				{
					// Enemies outside the box are passed through Clampish, with 0.6 for bosses and
					// 0.8 for others, before they widen the box.
					float factor = i is MBoss ? 0.6f : 0.8f;
					adjust(PullAway(view, i.Position,factor));
				}
			}



			return FitRegion(topleft, bottomRight, immediate, 1.5f);
		}

		private static Vector2 PullAway(Rectangle view, Vector2 target, float factor)
		{
			var x = GameLib.math.Clampish(target.X, view.Left, view.Right, factor, 0.01f);
			var y = GameLib.math.Clampish(target.Y, view.Top, view.Bottom, factor, 0.01f);


			return new Vector2(x, y);
		}

		public float FitRegion(Vector2 topleft, Vector2 bottomRight, bool immediate, float zoomMod)
		{
			Vector2 center;
			float zoom;

			GetZoomToCoverRegion(topleft, bottomRight, out center, out zoom);
			zoom *= zoomMod;

			if (immediate)
			{
				MoveInstantly(center);
				Zoom = zoom;
			}
			else
			{
				SetTarget(center);
				SetTargetZoom(zoom);
			}
			return zoom;
		}

		private void GetZoomToCoverRegion(Vector2 topleft, Vector2 bottomRight, out Vector2 center, out float zoom)
		{
			// ensure we don't zoom off the map
			if (topleft.X < 0) topleft.X = 0;
			if (topleft.Y < 0) topleft.Y = 0;
			if (bottomRight.X > _worldWidth) bottomRight.X = _worldWidth;
			if (bottomRight.Y > _worldHeight) bottomRight.Y = _worldHeight;

			// The region is clipped to the world first. Each side is then held between a minimum
			// (400 wide, 300 high) and 90% of the world, and the larger of the width and height
			// ratios to the screen wins. For example, an 800-wide region on a 1600-wide screen
			// gives 0.5, and the 300-high minimum on a 900-high screen gives 0.33, so zoom is 0.5.
			// FitPlayers then multiplies this by 1.5, giving 0.75.
			center = (topleft + bottomRight) / 2;
			zoom = 0;

			{
				var boundWidth = bottomRight.X - topleft.X;
				if (boundWidth < 400)
					boundWidth = 400;
				else if (boundWidth > _worldWidth * 0.9f)
					boundWidth = _worldWidth * 0.9f;


				var withZoom = boundWidth / GScreen.width;
				if (withZoom > zoom)
					zoom = withZoom;
			}
			{
				var boundHeight = bottomRight.Y - topleft.Y;
				if (boundHeight < 300)
					boundHeight = 300;
				else if (boundHeight > _worldHeight * 0.9f)
					boundHeight = _worldHeight * 0.9f;


				var withZoom = boundHeight / GScreen.height;
				if (withZoom > zoom)
					zoom = withZoom;
			}

		}
	}
    class AScreenShake : IAnimation
    {
        Camera _cam;
        Vector2 _velocity;
		Vector2 _off;

        public AScreenShake(Camera cam, Vector2 velocity)
        {
            _cam = cam;
            _velocity = velocity;
			_off = _velocity;
        }

        /// <summary>
        /// Acts as a damped spring. Velocity is blended 9:1 with a pull of -_off. Starting from
        /// (10,0), velocity becomes (90 - 10)/10 = 8 and the offset becomes 18, then swings back
        /// and decays.
        /// </summary>
        public override bool Advance(int tick)
        {
            if (g.Settings.ComfortMode)
                return false;

			var duration = 10;
			var force = -_off;
			_velocity = (_velocity * (duration - 1) + force) / duration;

			_off += _velocity;
			_cam.Shake += _off;

			// The animation ends once velocity is almost zero. In comfort mode it ends at once
			// without ever adding shake.
			if (_velocity.LengthSquared() < 0.001f) return false;

			return true;
        }
    }
	class AScreenFlicker : IStepAnimation
	{
		Color _color;
		public AScreenFlicker(Color color) : base(1)
		{
			_color = color;
		}
		public override void _Draw(int step)
		{
			if (g.Settings.ComfortMode)
				return;

			// The rectangle is large enough to cover the screen under any ordinary camera
			// transform, tinting it with the colour for one step.
			GScreen.DrawRect(-10000, -10000, 10000000, 10000000, _color);
		}
	}
}
