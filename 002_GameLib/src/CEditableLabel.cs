/*
 * Shows a text entry as plain, ellipsized text while it is unfocused and valid, and falls back to
 * the full CTextEntry box with background, border and cursor when it has focus or fails
 * validation.
 */
#region Using Directives


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

#endregion


namespace GameLib
{
	public class CEditableLabel : CTextEntry
	{
		public CEditableLabel(IControlContainer iface, ScaledFont font, string text="") : base(iface, font, text)
		{
		}


		public override void ApplyTheme(ref OTheme theme)
		{
			base.ApplyTheme(ref theme);
			clrBackground._Theme = Color.Transparent;
			clrBorder._Theme = Color.Transparent;
		}


		public override void onDraw()
		{
			if (_hasFocus || _valid != FormManager.eValidStatus.Valid)
			{
				base.onDraw();
				return;
			}

			// The text is shortened to fit the control width W, so an unfocused label never draws
			// past its bounds.
			string txt = _font.Elipsize(_text, W);
			GScreen.DrawString(_font, txt, X, Y+Padding.PixelValue, clrText);
		}
	}
}
