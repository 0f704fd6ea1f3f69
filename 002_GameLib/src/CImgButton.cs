using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
	/// <summary>
	/// Button that uses an image background. No scaling applied.
	/// </summary>
	public class CImgButton : CButton
	{
		/// <summary>
		/// The image to display
		/// </summary>
		private Texture2D _img;

		/// <summary>
		/// Fill color when hovering over button
		/// </summary>
		public Color clrButtonHover = new Color(247, 202, 61, 128);


		/// <summary>
		/// Color to apply to image.
		/// </summary>
		public Color clrMultiply = Color.White;

		/// <summary>
		/// Automatically size button to fit the contained image of one dimension is set.
		/// </summary>
		public bool SizeForImage = true;

		/// <summary>
		/// When set, hovering tints the image with the hover color; otherwise a hover fill is drawn behind the image.
		/// </summary>
		private bool _onlyChangeColor = true;

		private bool _dontBotherNone;

		/// <summary>
		/// Construct new image button
		/// </summary>
		/// <param name="iface">Interface that button will belong to</param>
		/// <param name="img">Image to draw onto the button</param>
		/// <param name="x">Position on screen</param>
		/// <param name="y">Position on screen</param>
		public CImgButton(IControlContainer iface, Texture2D img, int x = 0, int y = 0) : base(iface, "")
		{
			_img = img;
			X = x;
			Y = y;
			W = img.Width;
			H = img.Height;
			// Padding is zeroed so that SizeForText, run from the base layout, adds nothing around
			// the image.
			padHoriz = 0;
			padVert = 0;
		}

		/// <summary>
		/// Replace the button image
		/// </summary>
		public void SetImage(Texture2D tex)
		{
			_img = tex;
		}

		public Texture2D Image => _img;

		public override void onLayoutChildren()
		{
			// The flag guards against re-entry, since setting W or H here may trigger layout
			// again.
			if (_dontBotherNone || !SizeForImage)
				return;

			_dontBotherNone = true;
			if (Height != null && Width == null && (Left == null || Right == null))
			{
				// Keeps the image aspect ratio; a 64 by 32 image at H 16 gives W 32. A zero-size
				// image would divide by zero.
				W = H * _img.Width / _img.Height;
			}
			if (Width != null && Height == null && (Top == null || Bottom == null))
			{
				H = W * _img.Height / _img.Width;
			}
			_dontBotherNone = false;
		}

		public override void onDraw()
		{
			if (Visible)
			{
				Color clr = clrMultiply;
				if (hover && Enabled)
				{
					// The hover colour either tints the image or is drawn as a fill behind it.
					if (!_onlyChangeColor)
					{
						GScreen.DrawRect(X, Y, W, H, clrButtonHover);
					}
					else
					{
						clr = clrButtonHover;
					}
				}
				GScreen.Draw(_img, X, Y, W, H, clr);
			}
		}
	}
}
