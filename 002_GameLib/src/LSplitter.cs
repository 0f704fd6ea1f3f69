/*
 * Provides draggable divider controls: one moves horizontally and one vertically. Holding the left
 * button on a divider removes its Left or Top anchor and starts a drag. Each update then moves the
 * divider with the cursor, clamped between the min and max measurements. When the button is no
 * longer pressed, the drag ends and evSplitterReleased fires so owners can re-lay out their panes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameLib
{
    public class LVertSplitter : IInteractiveControl
    {
        /// <summary>
        /// Both bounds are read on every update during a drag, so they must be set before the
        /// splitter is dragged.
        /// </summary>
        public IMeasurement MinX;
        public IMeasurement MaxX;
        public LVertSplitter(IControlContainer iface) : base(iface)
        { }

        public event System.Action evSplitterReleased;

        private bool _dragging;
        public override bool onUpdate()
        {
            if(_dragging)
            {
                // The divider's left edge is placed at the cursor's x, clamped to the bounds: with
                // MinX 100 and MaxX 400, a cursor at 450 puts X at 400.
                this.X = math.Clamp(GMouse.x, MinX.PixelValue, MaxX.PixelValue);
                if(!GMouse.pressed())
                {
                    _dragging = false;
                    evSplitterReleased?.Invoke();
                }
            }

            // Update always returns true, whether or not a drag is active.
            return true;
        }
        public override bool onLeftHeld(int mx, int my)
        {
            // A held event without the button currently down is rejected, so no drag starts.
            if (!GMouse.down())
                return false;

            _dragging = true;
            //clear all anchors
            this.Left = null;

            return base.onLeftHeld(mx, my);
        }

        public override void onDraw()
        {
            if(_mouseover)
                GScreen.DrawRect(this.X + this.W/3, this.Y, this.W/3, this.H, Color.Orange * 0.5f);
        }
    }

    public class LHorizSplitter : IInteractiveControl
    {
        public IMeasurement MinY;
        public IMeasurement MaxY;
        public LHorizSplitter(IControlContainer iface) : base(iface)
        { }

        public event System.Action evSplitterReleased;

        private bool _dragging;
        public override bool onUpdate()
        {
            if (_dragging)
            {
                // Same scheme as the vertical splitter, on the y axis: the top edge follows the
                // cursor, clamped between MinY and MaxY.
                this.Y = math.Clamp(GMouse.y, MinY.PixelValue, MaxY.PixelValue);
                if (!GMouse.pressed())
                {
                    _dragging = false;
                    evSplitterReleased?.Invoke();
                }
            }

            return true;
        }
        public override bool onLeftHeld(int mx, int my)
        {
            if (!GMouse.down())
                return false;

            _dragging = true;
            //clear all anchors
            this.Top = null;

            return base.onLeftHeld(mx, my);
        }

        public override void onDraw()
        {
            if (_mouseover)
                GScreen.DrawRect(this.X, this.Y + this.H / 3, this.W, this.H/3, Color.Orange * 0.5f);
        }
    }
}
