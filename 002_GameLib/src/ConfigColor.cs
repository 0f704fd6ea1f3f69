/*
 * Pairs a theme color with an optional override: Color returns the override when one is set and
 * the theme value otherwise. ConfigColor converts implicitly to a plain Color through that
 * property.
 */
using Microsoft.Xna.Framework;

namespace GameLib
{

    public struct ConfigColor
    {
        public Color _Theme;


        public Color Color => Override ?? _Theme;
        public static implicit operator Color(ConfigColor clr) => clr.Color;

        public Color? Override;

        public ConfigColor(Color themeColor)
        {
            _Theme = themeColor;
            Override = null;
        }

        public ConfigColor(int r, int g, int b)
        {
            _Theme = new Color(r, g, b);
            Override = null;
        }

        /// <summary>
        /// Transparent counts as a set override, so the theme value is ignored from then on.
        /// </summary>
        public void SetTransparent() => Override = Color.Transparent;
    }
}
