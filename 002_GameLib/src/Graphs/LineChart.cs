using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace GameLib.Graphs
{
    /// <summary>
    /// Scales every line to a shared range found from all points, so lines with different extents
    /// stay comparable on one set of axes.
    /// </summary>
    public class LineChart : IInteractiveControl, IRenderableControl
    {
        public class Line
        {
            public Color LineColor;
            /// <summary>
            /// Keyed by X so points are always visited in ascending X order when the line is drawn.
            /// </summary>
            internal SortedDictionary<int, float> _vals = new SortedDictionary<int, float>();

            /// <summary>
            /// Array index becomes the X value, so vals {3, 7, 5} plots as (0,3), (1,7), (2,5).
            /// </summary>
            public Line(float[] vals, Color clr)
            {
                for (int i = 0; i < vals.Length; i++)
                    _vals.Add(i, vals[i]);
                LineColor = clr;
            }
            /// <summary>
            /// Keeps the caller's dictionary rather than a copy, so later edits to it show up after
            /// the next GraphComplete.
            /// </summary>
            public Line(SortedDictionary<int, float> vals, Color clr)
            {
                _vals = vals;
                LineColor = clr;
            }
        }

        private ControlRenderer _renderer;
        List<Line> _lines = new List<Line>();
        private float Ymin, Ymax;
        private int Xmin, Xmax;

        private Color _clrBackground = Color.White * 0.4f;
        private Color _clrAxis = Color.DarkGray;

        IMeasurement pad = 5;

        public LineChart(InterfaceManager iface, List<Line> lines):base(iface)
        {
            _lines = lines;
            _renderer = new ControlRenderer(this, true);
            _renderer.onDrawInteractive += onDrawInteractive;
            // Needs at least one line with at least one point, because Stats reads the first entry
            // of the first line.
            this.Stats(out this.Xmin, out this.Xmax, out this.Ymin, out this.Ymax);
        }

        public LineChart(InterfaceManager iface, Line line):this(iface,new List<Line>() { line}){}

        public void AddLine(Line ln)
        {
            _lines.Add(ln);
        }

        /// <summary>
        /// Recalculates the scale and flags the renderer dirty.
        /// </summary>
        public void GraphComplete(bool dynamicScale=true)
        {
            if (dynamicScale)
                CalcStats();
            else
                throw new NotImplementedException();

            _renderer.FlagDirty();
        }

        private void CalcStats()
        {
            Stats(out Xmin, out Xmax, out Ymin, out Ymax);
        }

        /// <summary>
        /// Seeds the range from the first point of the first line so no sentinel values are needed;
        /// an empty line list or empty first line throws here.
        /// </summary>
        private void Stats(out int Xmin, out int Xmax, out float Ymin, out float Ymax)
        {
            Xmin = _lines[0]._vals.First().Key;
            Xmax = Xmin;
            Ymin = _lines[0]._vals.First().Value;
            Ymax = Ymin;

            foreach (Line l in _lines)
                foreach (var s in l._vals)
                {
                    // The else is sound because the seed makes min equal max; a value below the
                    // minimum cannot also exceed the maximum.
                    if (s.Key < Xmin) Xmin = s.Key;
                    else if (s.Key > Xmax) Xmax = s.Key;

                    if (s.Value < Ymin) Ymin = s.Value;
                    else if (s.Value > Ymax) Ymax = s.Value;
            }
        }

        /// <summary>
        /// Flips Y so larger values sit higher on screen. With H 110, pad 5, range 0..10, a value
        /// of 10 maps to 0 and 0 maps to 100.
        /// </summary>
        private float GraphYToScreenRelativeY(float val)
        {
            int pixS = H - pad.PixelValue * 2;
            // If every point has the same Y, the line is drawn at mid height.
            if (Ymax == Ymin)
                return pixS / 2f;
            return (pixS - pixS * (val - Ymin) / (Ymax - Ymin));
        }

        private float GraphXToScreenRelativeX(float val)
        {
            // With W 210, pad 5, X range 0..4, an X of 2 maps to 100 px; a single X value maps
            // to the left edge.
            if (Xmax == Xmin)
                return 0;
            return (W - pad.PixelValue * 2) * (val - Xmin) / (Xmax - Xmin);
        }

        /// <summary>
        /// Converts absolute screen X to graphX(value), which is something X screen is representing
        /// </summary>
        /// <param name="val">screen X</param>
        private float ScreenXToGraphX(float val)
        {
            int pQ = pad.PixelValue;
            return (val - ( (X - pQ))) * (Xmax - Xmin) / (W - pQ * 2);
        }

        private float ScreenYToGraphY(float val)
        {
            int pQ = pad.PixelValue;
            return (H-pQ*2 - (val - ( (Y-pQ))))*(Ymax-Ymin)/(H-pQ*2);
        }

        /// <summary>
        /// The line points are relative to the chart's own render target, inside the padding,
        /// not absolute screen positions.
        /// </summary>
        public override void onDraw()
        {
            GScreen.DrawRect(X, Y, W, H, _clrBackground);//Backgorund

            GScreen.DrawRect(X, Y, 1, H, _clrAxis);

            foreach (Line ln in _lines)
            {
                LineDrawer ld = new LineDrawer(ln.LineColor);

                foreach (var pt in ln._vals)
                {
                    ld.AddPoint2D(pad.PixelValue + GraphXToScreenRelativeX(pt.Key), pad.PixelValue + GraphYToScreenRelativeY(pt.Value));
                }

                ld.DoneAdding();
                ld.Draw();
            }
        }

        /// <summary>
        /// Draws a marker at the mouse position while the mouse is over the chart.
        /// </summary>
        public void onDrawInteractive()
        {
            if (!_mouseover)
                return;

            GScreen.DrawRect(GMouse.x, GMouse.y, 10, 10, Color.Orange);
        }

        public ControlRenderer GetRenderer()
        {
            return _renderer;
        }



    }
}
