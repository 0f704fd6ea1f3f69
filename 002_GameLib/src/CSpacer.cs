/*
 * A control that draws nothing and only takes up space in a layout, sized by the given width and
 * height measurements.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameLib
{
    public class CSpacer :IBaseControl
    {
        public CSpacer(IControlContainer iface, IMeasurement w, IMeasurement h) : base(iface)
        {
            this.Width = w;
            this.Height = h;
        }
        /// <summary>
        /// Leaves Width and Height as the base control sets them.
        /// </summary>
        public CSpacer(IControlContainer iface) : base(iface)
        {
        }
    }
}
