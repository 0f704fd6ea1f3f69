/*
 * Draws a texture as a control, optionally sized to the texture times a scale and, if asked, times
 * the screen scale. An ImageAsset delays SetImage until it has loaded. If layout sets only one of
 * width and height, and the other side is not pinned by both edges, the texture's aspect ratio
 * fills it in. Fade and MultiplyColor combine into the tint used for drawing, and the fade
 * animations drive Fade and toggle visibility.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
	public class CImage : IBaseControl
	{
		private Texture2D _asset;
		private float _scale;
		private float _roation;

		public bool ApplyScreenScaleWhenSizing;

		/// <summary>
		/// Set while onLayoutChildren changes W or H, so a re-entrant layout call returns early.
		/// </summary>
		private bool _dontBotherNone;

		public CImage(IControlContainer iface, ImageAsset asset, bool sizeForImage = true, float scale = 1) : base(
			iface)
		{
			// A null asset leaves the control with no texture, so nothing is drawn.
			if (asset == null)
			{
				return;
			}

			asset.doRunNowOrWhenLoaded(() =>
			{
				SetImage(asset, sizeForImage, scale);
			});
		}

		public CImage(IControlContainer iface, Texture2D texture, bool sizeForImage = true, float scale = 1) : base(
			iface)
		{
			SetImage(texture, sizeForImage, scale);
		}

		public override void onScaleChange(float prevScale, float newScale)
		{
			SetScale(newScale);
		}

		private void SetScale(float newScale)
		{
			if (_asset != null)
			{
				if (_sizeForImage)
				{
					// A 64-wide texture at scale 2 with screen scale 1.5 becomes 128 wide, or 192
					// with the flag.
					if (!ApplyScreenScaleWhenSizing)
					{
						newScale = 1;
					}
					W = (int) (_asset.Width * _scale * newScale);
					H = (int) (_asset.Height * _scale * newScale);
				}
			}
		}

		public void SetImage(Texture2D tex, bool sizeForImage = true, float scale = 1)
		{
			_asset = tex;
			_sizeForImage = sizeForImage;
			this._scale = scale;
			SetScale(GScreen.Scale);
			if (_initialized)
			{
				onLayoutChildren();
			}
		}


		public override void onDraw()
		{
			if (_asset != null)
			{
				if (_roation == 0)
				{
					GScreen.Draw(_asset, X, Y, W, H, _fadeColor);
				}
				else
				{
					// Rotates about the control's center.
					GScreen.DrawCenterRotated(_asset, X + W/2, Y + H/2, W, H, _roation, _fadeColor);
				}
				
			}
		}

		private Color _fadeColor = Color.White;
		private Color _multiplyColor = Color.White;
		private float _fade = 1;

		public float Fade
		{
			set
			{
				// Tint is the multiply color times fade; Color times float scales every channel,
				// alpha included, so 0.5 halves them all.
				_fadeColor = MultiplyColor * value;
				_fade = value;
			}
		}

		public float Rotation
		{
			get { return _roation; }
			set { _roation = value; }
		}

		public Color MultiplyColor
		{
			set
			{
				_multiplyColor = value;
				// Reapplies the current fade so both settings stay combined.
				_fadeColor = _multiplyColor * _fade;
			}
			get { return _multiplyColor; }
		}

		public override void onLayoutChildren()
		{
			base.onLayoutChildren();
			if (_asset == null)
			{
				return;
			}

			// Already inside this method.
			if (_dontBotherNone)
			{
				return;
			}

			_dontBotherNone = true;

			if (Height != null && Width == null)
			{
				if (Left == null || Right == null)
				{
					// Integer width from aspect ratio: H 100 for a 200x50 texture gives W 400.
					W = H * _asset.Width / _asset.Height;
				}
			}

			if (Width != null && Height == null)
			{
				if (Top == null || Bottom == null)
				{
					// Same rule the other way: W 400 for a 200x50 texture gives H 100.
					H = W * _asset.Height / _asset.Width;
				}
			}

			_dontBotherNone = false;
		}

		public override string ToString()
		{
			if (_asset == null)
			{
				return "CImage";
			}
			else
			{
				return "CImage " + _asset.Name;
			}
		}

		private bool _sizeForImage = true;


		/// <summary>
		/// Shows the image at start, fades linearly from 1 to 0 over the steps, then hides it on
		/// completion.
		/// </summary>
		public IAnimation AnimFadeOut(int steps)
		{
			var af = new AFor(steps, (i) =>
			{
				Fade = ease.Linear(1, 0, i, steps);
			}, () => { Visible = true; });

			af.evAnimationComplete += (a) => { Visible = false; };

			return af;
		}

		/// <summary>
		/// Shows the image at start and fades it linearly from 0 to 1, leaving it visible.
		/// </summary>
		public IAnimation AnimFadeIn(int steps)
		{
			return new AFor(steps, (i) =>
			{
				Fade = ease.Linear(0, 1, i, steps);
			}, () =>
			{
				Visible = true;
			});
		}
	}
}
