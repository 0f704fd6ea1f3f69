/*
 * A dock layout. Top controls are stacked downward and bottom controls upward, each at full width.
 * Left and right controls then take the remaining height, stacked inward from their sides, and the
 * fill control gets the rectangle left over. Layout reruns when the panel moves or resizes, and
 * whenever a docked side control resizes. Each control keeps its own size along the docking axis,
 * so its height or width decides how much space it takes.
 */
using System;
using System.Collections.Generic;

namespace GameLib
{
    public class LLayoutPanel : ILayoutControl
    {
        private List<IBaseControl> _top = new List<IBaseControl>();
        private List<IBaseControl> _bottom = new List<IBaseControl>();
        private List<IBaseControl> _left = new List<IBaseControl>();
        private List<IBaseControl> _right = new List<IBaseControl>();

        private IBaseControl _fill = null;

        private ResizeHandler __CLayoutPanel_evResize;
        private MoveHandler __CLayoutPanel_evMove;

        private int _padding = 0;
        public int Padding
        {
            get { return _padding; }
            set { _padding = value; onLayoutChildren(); }
        }


        public LLayoutPanel(IControlContainer iface)
            : base(iface)
        {
            __CLayoutPanel_evMove = new MoveHandler(this.CLayoutPanel_evMove);
            this.evMove.Subscribe(__CLayoutPanel_evMove);
            __CLayoutPanel_evResize = new ResizeHandler(this.CLayoutPanel_evResize);
            this.evResize.Subscribe(__CLayoutPanel_evResize);

        }

        /// <summary>
        /// Subscribing the panel's own resize handler to the child makes a change in the child's
        /// size re-run the whole layout. The same applies to the three methods below.
        /// </summary>
        public void AddToTop(IBaseControl ctl)
        {
            _top.Add(ctl);
            ctl.evResize.Subscribe(this.__CLayoutPanel_evResize);
        }
        public void AddToLeft(IBaseControl ctl)
        {
            _left.Add(ctl);
            ctl.evResize.Subscribe(this.__CLayoutPanel_evResize);
        } 
        public void AddToRight(IBaseControl ctl)
        {
            _right.Add(ctl);
            ctl.evResize.Subscribe(this.__CLayoutPanel_evResize);
        }
        public void AddToBottom(IBaseControl ctl)
        {
            _bottom.Add(ctl);
            ctl.evResize.Subscribe(this.__CLayoutPanel_evResize);
        }
        /// <summary>
        /// Replaces any earlier fill. It is not subscribed to resize events and is placed on the
        /// next layout pass.
        /// </summary>
        public void SetFill(IBaseControl ctl)
        {
            _fill  = ctl;
        }

        void ctl_evResize(IBaseControl control, int originalW, int originalH, int w, int h)
        {
            if (_ImBusyGoAway)
                return;

            onLayoutChildren();
        }
        private void CLayoutPanel_evResize(IBaseControl control, int originalW, int originalH, int w, int h)
        {
            onLayoutChildren();
        }
        private void CLayoutPanel_evMove(IBaseControl control, int originalX, int originalY, int x, int y)
        {
            onLayoutChildren();
        }


        bool _ImBusyGoAway;
        /// <summary>
        /// Example: H=300, a top control 40 high and a bottom control 30 high leave remH=230. With
        /// W=400, a left control 50 wide and a right control 60 wide, the fill goes at x+50, 290
        /// wide.
        /// </summary>
        public override void onLayoutChildren()
        {
            if (W == 0 || H == 0)
                return;

            _ImBusyGoAway = true;

            int y = 0;
            foreach (var ctl in _top)
            {
                ctl.W = W;
                ctl.X = this.X;
                ctl.Y = this.Y + y;
                y += ctl.H;
            }
            int yBottom = 0;
            // The first bottom control added sits at the very bottom, and later ones stack above
            // it.
            foreach (var ctl in _bottom)
            {
                ctl.W = W;
                ctl.X = this.X;
                ctl.Y = this.Y + H - yBottom - ctl.H;
                yBottom += ctl.H;
            }

            // Not clamped: if the top and bottom controls together exceed H, the side and fill
            // controls get a negative height.
            int remH = H - y - yBottom;
            
            int x = 0;
            foreach (var ctl in _left)
            {
                ctl.H = remH;
                ctl.Y = this.Y + y;
                ctl.X = this.X + x;
                x += ctl.W;
            }

            int xRight = 0;
            foreach (var ctl in _right)
            {
                ctl.H = remH;
                ctl.Y = this.Y + y;
                ctl.X = this.X + W - xRight - ctl.W;
                xRight += ctl.W;
            }

            int remW = W - x - xRight;

            if (_fill != null)
            {
                _fill.X = this.X + x;
                _fill.Y = this.Y + y;
                _fill.W = remW;
                _fill.H = remH;
            }

            _ImBusyGoAway = false;
        }
    }
}
