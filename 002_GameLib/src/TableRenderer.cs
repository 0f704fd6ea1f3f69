/*
 * Lays out a fixed grid of flow documents into columns of given widths and rows sized to their
 * content, then draws it at a screen position. Add wraps content in a Cell and stores that same
 * Cell at every grid position its span covers; only the position equal to HomeCell is laid out and
 * drawn. Layout resolves the table width and percentage columns, sizes each home cell and takes
 * each row's height from its tallest single-row cell. Layout is subscribed to every width
 * measure's evMeasureChanged and must run before Draw.
 */
using static GameLib.meas;
using static GameLib.meas.classes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameLib
{
    public class TableRenderer
    {
        internal class Cell
        {
            FlowDocument _doc;
            internal int RowSpan;
            internal int ColSpan;
            Position _gridPos;
            int _h;
            public Position HomeCell { get { return _gridPos; } }

            public Cell(FlowDocument doc, Position start, int rowspan, int colspan)
            {
                RowSpan = rowspan;
                ColSpan = colspan;
                _gridPos = start;
                _doc = doc;
            }

            /// <summary>
            /// The width is the sum of the pixel widths of every column the cell spans, so each of
            /// those columns needs a width. The document is resized to that width and its resulting
            /// height is returned.
            /// </summary>
            internal void Layout(List<IDimension> widths, out int h)
            {
                int width = 0;
                for (int i = 0; i < ColSpan; i++)
                {
                    width += widths[_gridPos.X + i].PixelValue;
                }

                _doc.Resize(width, GScreen.Scale);
                h = _doc.H;

            }

            internal void Draw(int x, int y)
            {
                _doc.Draw(x, y);
            }
        }


        Grid<Cell, Position, VirtualPosition> _grid;
        Placeholder _width = meas.PlaceHolder();
        IDimension _widthDim;
        Dictionary<Placeholder, int> _relativeCols = new Dictionary<Placeholder, int>();

        List<IDimension> _columns;
        List<IDimension> _rows;

        int _w;
        int _h;

        public TableRenderer(int columns, int rows)
        {
            _grid = new Grid<Cell, Position, VirtualPosition>(columns, rows, null, Position.StaticConstructor, VirtualPosition.StaticConstructor);

            _columns = new List<IDimension>(columns);
            _rows = new List<IDimension>(rows);

            _widthDim = _width;
            // Any measure change on the table width re-runs the whole layout.
            _widthDim.evMeasureChanged += (int m) => { Layout(); };
        }

        public IDimension Width
        {
            get { return _width; }
            set { _width.Replace(value); }
        }
        public int W { get { return _w; } }
        public int H { get { return _h; } }

        public void SetColumnWidthPercent(int col, int percent)
        {
            var ph = new Placeholder();
            // The placeholder gets a pixel value only in Layout, and only when the table width is
            // nonzero.
            _relativeCols.Add(ph, percent);
            SetColumnWidth(col, ph);
        }
        public void SetColumnWidth(int col, IMeasurement meas)
        {
            IDimension dim = meas;
            // Insert shifts later columns and needs col to be at most the current count;
            // SetAllColumns relies on this by appending columns 0 to W-1 in order.
            _columns.Insert(col, dim);
            dim.evMeasureChanged += (int m) => { Layout(); };
        }
        public void SetColumns(params IMeasurement[] widths)
        {
            // Replaces the whole column list and requires exactly one width per grid column.
            if (widths.Length != _grid.W) throw new Exception("column mismatch");
            _columns.Clear();
            foreach (var width in widths)
            {
                var dim = (IDimension)width;
                dim.evMeasureChanged += (int m) => { Layout(); };
                _columns.Add(dim);
            }
        }

        public void SetAllColumns(IMeasurement width)
        {
            for (int i = 0; i < _grid.W; i++)
            {
                SetColumnWidth(i, width);
            }
        }

        public void Add(IFlowElement element, int x,int y,int colspan = 1, int rowspan = 1)
        {
            FlowDocument doc = new FlowDocument();
            doc.Add(element,FlowDocument.eHFloat.None);
            doc.DoneAdding();
            Add(doc, x, y, colspan, rowspan);
        }

        public void Add(FlowDocument doc, int x, int y, int colspan = 1, int rowspan = 1)
        {
            Position start = new Position(x,y);

            Cell cell = new Cell(doc, start, rowspan, colspan);
            
            // The same Cell object is stored at each covered position; a later Add over the same
            // positions overwrites them.
            foreach(var pos in _grid.PosInRegion(start,colspan,rowspan))
            {
                AssignToCell(cell, pos);
            }

        }

        private void AssignToCell(Cell cell, Position pos)
        {
            _grid.Set(pos, cell);
        }

        public void Layout()
        {
            //Layout each row first, we get the maximum cell height and set the row
            //to the maximum cell height among all cells in the row
            //(ignoring cell spans for now
            int totalh = 0;
            _w = _width.PixelValue;
            if (_w == 0)
            {
                // With no table width set, the width becomes the sum of the columns, and missing
                // entries count as 0.
                _w = _columns.Sum(i => i == null ? 0 : i.PixelValue);
            }
            else
            {
                foreach(var rcv in _relativeCols)
                {
                    // Percentage columns become pixel shares of the table width; e.g. 400 px at
                    // 25% gives 100 px.
                    rcv.Key.Replace(meas.Pixel((int)(_w * rcv.Value / 100f)));
                }
            }
            _rows.Clear();
            for(int y=0;y<_grid.H;y++)
            {
                int maxh = 0;
                for (int x = 0; x < _grid.W; x++)
                {
                    Position pos = new Position(x, y);
                    Cell cell = _grid.GetSafe(pos);
                    if (cell == null || !cell.HomeCell.Equals(pos)) continue; //skip "virtual" cells (which are there because of row/column spanning

                    int h;
                    cell.Layout(_columns, out h );

                    if(h > maxh && cell.RowSpan == 1) //currently not accounting for span in row height
                    {
                        maxh = h;
                    }
                }

                // A row that holds only row-spanning cells, or no cells, gets height 0. A spanning
                // cell is drawn from its home row at its own height and reaches into the following
                // rows.
                _rows.Insert(y, meas.Pixel(maxh));
                totalh += maxh;
            }

            _h = totalh;
        }

        public void Draw(int screenX, int screenY)
        {
            int curry = screenY;
            // Home cells are drawn at the running sums of the preceding column widths and row
            // heights, which needs the _rows list that Layout fills.
            for (int y = 0; y < _grid.H; y++)
            {
                int currx = screenX;
                for (int x = 0; x < _grid.W; x++)
                {
                    Position pos = new Position(x, y);
                    Cell cell = _grid.GetSafe(pos);
                    if (cell != null && cell.HomeCell.Equals(pos)) cell.Draw(currx, curry);
                    currx += _columns[x].PixelValue;
                }

                curry += _rows[y].PixelValue;
            }
        }

        private void FillRemainingColumns()
        {
            int cnt = _columns.Count(i => i == null);
            int wdsofar = _columns.Sum(i => i == null ? 0 : i.PixelValue);
        }
    }
}
