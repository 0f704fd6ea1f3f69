/*
 * A grid of rows by columns in which each cell holds one control, resized to fill its cell.
 * Padding is the pixel gap between cells and along the top and left edges; CellPadding insets each
 * control inside its cell. Layout reruns when the grid moves or resizes, when either padding
 * changes, and on AddChild after initialization.
 */
using System;

namespace GameLib
{
    public class LGrid : ILayoutControl
    {
        private meas.classes.Placeholder _cellPadding = new meas.classes.Placeholder();
        private ResizeHandler __CLayoutPanel_evResize;
        private MoveHandler __CLayoutPanel_evMove;
        public LGrid(InterfaceManager iface, int rows, int columns)
            : base(iface)
        {
            // The grid is created with columns as its width and rows as its height, so positions
            // are (column, row).
            _children = new Grid<IBaseControl, AdjustedPosition, VirtualPosition>(columns, rows, null, AdjustedPosition.StaticConstructor, VirtualPosition.StaticConstructor);
            __CLayoutPanel_evMove = new MoveHandler(this.CLayoutPanel_evMove);
            this.evMove.Subscribe(__CLayoutPanel_evMove);
            __CLayoutPanel_evResize = new ResizeHandler(this.CLayoutPanel_evResize);
            this.evResize.Subscribe(__CLayoutPanel_evResize);
        }
        private Grid<IBaseControl, AdjustedPosition, VirtualPosition> _children;

        private int _padding = 0;
        public int Padding
        {
            get { return _padding; }
            set { _padding = value; onLayoutChildren(); }
        }
        public IMeasurement CellPadding
        {
            // The getter returns the current pixel value of the placeholder, not the measurement
            // that was assigned.
            get { return _cellPadding.PixelValue; }
            set { _cellPadding.Replace(value); onLayoutChildren(); }
        }
        private void CLayoutPanel_evResize(IBaseControl control, int originalW, int originalH, int w, int h)
        {
            onLayoutChildren();
        }
        private void CLayoutPanel_evMove(IBaseControl control, int originalX, int originalY, int x, int y)
        {
            onLayoutChildren();
        }

        /// <summary>
        /// x is the column and y the row of the cell.
        /// </summary>
        public void AddChild(IBaseControl ctl, int x, int y)
        {
            var pos = new AdjustedPosition(x, y);
            _children.Set(pos, ctl);

            if (_initialized)
                onLayoutChildren();
        }

        bool _ImBusyGoAway;
        public override void onLayoutChildren()
        {
            // Skipped while the grid has no area.
            if (W == 0 || H == 0)
                return;

            _ImBusyGoAway = true;

            // Cell sizes use integer division. For example, W=310, Padding 10 and 3 columns give
            // (300)/3 - 10 = 90, so column 1 starts at X + 100 + 10 + CellPadding; leftover pixels
            // stay at the right and bottom.
            int cellWidth = (W - _padding) / _children.W - _padding;
            int cellHeight = (H - _padding) / _children.H - _padding;

            int pad = _cellPadding.PixelValue;

            foreach (var pos in _children.AllPos())
            {
                var child = _children.GetSafe(pos);
                if (child != null)
                {
                    child.X = this.X + ((cellWidth + _padding) * pos.X) + _padding + pad;
                    child.Y = this.Y + ((cellHeight + _padding) * pos.Y) + _padding + pad;

                    child.W = cellWidth - pad * 2;
                    child.H = cellHeight - pad * 2;
                }
            }

            _ImBusyGoAway = false;
        }
    }
}
