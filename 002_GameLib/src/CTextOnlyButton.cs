/*
 * Draws a button as centered label text only, with no background or border. The focus color takes
 * priority, then the hover color when enabled. A disabled button uses the normal text color
 * multiplied by 0.5 in all channels, alpha included.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
	public class CTextOnlyButton : CButton
	{
		public CTextOnlyButton(IControlContainer iface, string text, ScaledFont font = null) : base(iface, text, font)
		{
		}

		public override void onDraw()
		{
			Color c;
			if (_hasFocus)
			{
				c = _formManager.FocusColor;
			}
			else
			{
				if (Enabled)
				{
					if (hover)
					{
						c = clrButtonHoverText;
					}
					else
					{
						c = clrButtonText;
					}
				}
				else
				{
					c = clrButtonText * 0.5f;
				}
			}

			var measure = _font.Measure(_label);
			var textX = X + W / 2 - measure.X / 2;
			var textY = Y + H / 2 - measure.Y / 2;
			GScreen.DrawString(_font, _label, textX, textY, c);
		}
	}
}
