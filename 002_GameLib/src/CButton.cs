using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
	public class CButton : CButtonBase, IThemed
	{
		private ScaledFont _scaledFont;
		protected FontAsset _font;
		protected string _label = "";
		public int padHoriz = 48;
		public int padVert = 12;
		public Color clrButtonBorder = new Color(163, 183, 178);
		public Color clrButtonFill = new Color(70, 110, 143);
		public Color clrButtonDisabled = new Color(163, 163, 163);
		public Color clrButtonHoverText = new Color(247, 202, 61);
		public Color clrButtonText = new Color(255, 255, 255);
		public Color clrButtonTextDisabled = new Color(180, 180, 180);

		/// <summary>
		/// Create a new button with text
		/// </summary>
		/// <param name="iface">Interface button will belong to</param>
		/// <param name="text">Initial display text on button</param>
		/// <param name="font">Font to use on button label</param>
		public CButton(IControlContainer iface, string text, ScaledFont font = null) : base(iface)
		{
			// The font is kept both as the scaled source and as a concrete asset, so it can be
			// re-resolved on scale change.
			if (font == null) font = GameLib.font.buttonLabel;
			this._font = (FontAsset)font;
			this._scaledFont = font;
			this._label = text;
		}

		/// <summary>
		/// Automatically size button based on label
		/// </summary>
		private void SizeForText()
		{
			// Example: a label measuring 100 by 20 with default padding gives a 196 by 44 button.
			var measure = _font.Measure(_label);
			// Width is only derived from the label when neither Width nor both Left and Right fix
			// it already.
			if (Width == null && (Left == null || Right == null))
			{
				// only set the width of the button if it's not applied already.
				W = measure.X + padHoriz * 2;
			}

			if (Height == null && (Top == null || Bottom == null))
			{
				H = measure.Y + padVert * 2;
			}
		}

		public override void onLayoutChildren()
		{
			base.onLayoutChildren();
			SizeForText();
		}

		/// <summary>
		/// Button text
		/// </summary>
		public string Label
		{
			get => _label;
			set => SetLabel(value);
		}

		public void SetLabel(string label)
		{
			// An unchanged label skips the resize.
			if (_label == label)
				return;
			_label = label;
			SizeForText();
		}

		public override void onScaleChange(float prevScale, float newScale)
		{
			// The font is re-resolved for the new scale before resizing, so the size tracks the
			// scaled text.
			_font = _scaledFont.GetForScale(newScale);
			SizeForText();
		}

		public override string ToString()
		{
			return "CButton " + _label;
		}

		public override void onDraw()
		{
			if (Visible)
			{
				Color borderColor;
				if (_hasFocus)
				{
					// Drawing with focus needs SetFormManager to have been called, since the focus
					// colour comes from the form manager.
					borderColor = _formManager.FocusColor;
				}
				else
				{
					borderColor = clrButtonBorder;
				}
				Color fillColor = Enabled ? clrButtonFill : clrButtonDisabled;
				DrawBackground(fillColor, borderColor);

				Color textColor;
				if (hover && Enabled)
				{
					textColor = clrButtonHoverText;
				}
				else if (Enabled)
				{
					textColor = clrButtonText;
				}
				else
				{
					textColor = clrButtonTextDisabled;
				}
				DrawText(textColor);
			}
		}

		/// <summary>
		/// Draw the button outline and background fill.
		/// </summary>
		protected virtual void DrawBackground(Color backColor, Color borderColor)
		{
			GScreen.DrawRect(X, Y, W, H, backColor, borderColor, 1);
		}

		/// <summary>
		/// Draw the button's text.
		/// </summary>
		protected virtual void DrawText(Color textColor)
		{
			var measure = _font.Measure(_label);
			// The text is centred in the button; with W 196 and a text width of 100, it starts 48
			// pixels in.
			var textX = X + W / 2 - measure.X / 2;
			var textY = Y + H / 2 - measure.Y / 2;
			GScreen.DrawString(_font, _label, textX, textY, textColor);
		}

		public void ApplyTheme(ref OTheme theme)
		{
			clrButtonBorder = theme.ButtonBorder;
			clrButtonFill = theme.ButtonFill;
			clrButtonText = theme.ButtonText;
			clrButtonHoverText = theme.MouseoverText;
			clrButtonDisabled = theme.DisabledFill;
			clrButtonTextDisabled = theme.DisabledText;
		}

	}
}
