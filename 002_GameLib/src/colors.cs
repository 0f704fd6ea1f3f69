using Microsoft.Xna.Framework;

namespace GameLib
{
	/// <summary>
	/// Fixed palette of the older controls, which predate OTheme.
	/// </summary>
	public static class colors
	{
		/// <summary>
		/// Dims what lies behind a modal shield or a disabled list.
		/// </summary>
		public static Color shieldOfJustice = Color.Black * 0.6f;

		public static Color selectionOverlay = Color.White * 0.3f;
		public static Color mouseoverOverlay = Color.White * 0.15f;

		public static Color popupBackground = new Color(40, 40, 40);
		public static Color popupBorder = new Color(210, 210, 210);
		public static Color popupTitle = Color.White;
		public static Color popupFont = new Color(240, 240, 240);

		public static Color focusText = Color.Yellow;
	}
}
