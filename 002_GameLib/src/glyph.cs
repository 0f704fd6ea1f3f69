/*
 * Turns a string into one line of text and glyph blocks. Refresh scans for tokens the glyph map
 * recognises, emits the text before each token as a Word and the map's glyph pieces for the token,
 * then sizes every block at the current screen scale and places them left to right.
 * CalculatedWidth and CalculatedHeight publish the result for hosts such as GlyphBlock and
 * CGlyphRenderer. CGlyphRenderer wraps a renderer as a control that shares those measurements and
 * draws at its position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GameLib
{
    // A control that renders emoji-like text.
    public class GlyphRenderer
        {
        GlyphMap _map;
        string _str;
        
        List<IFlowBlock> _elements;
        TextStyleClass _style;
        public meas.classes.Pixel CalculatedWidth = new meas.classes.Pixel(0);
        public meas.classes.Pixel CalculatedHeight = new meas.classes.Pixel(0);

        public GlyphRenderer(GlyphMap map, string str, ScaledFont font, Color clr)
            :this(map, str, new TextStyleClass { Font = font, TextColor = clr })
        {}

        public GlyphRenderer(GlyphMap map, string str, TextStyleClass style)
        {
            _map = map;
            _str = str;
            _style = style;
            Refresh(str);
        }

        public string Text
        {
            get { return _str; }
        }

        public void Refresh()
        {
            Refresh(_str);
        }

        public void Refresh(string text)
        {
            _str = text;

            string work = text;
            _elements = new List<IFlowBlock>();
            int idx = 0;

            // After a match, the text before it becomes a Word and scanning restarts at index 0 of
            // the rest. Example: a 2-character token found at index 3 emits characters 0–2, the
            // glyph, and continues after the token.
            while (idx < work.Length)
            {
                var match = _map.MatchToken(work, idx);
                // A zero-length match means no token starts at this index.
                if (match.Length > 0)
                {
                    if (idx > 0)
                    {
                        _elements.Add(new IFlowBlock.Word(_style, work.Substring(0, idx)));
                    }
                    _elements.AddRange(_map.MakeGlyph(match, _style.Font).SubPieces());

                    if (idx + match.Length >= work.Length)
                        work = "";
                    else
                        work = work.Substring(idx + match.Length);
                    idx = 0;
                }
                else
                {
                    idx++;
                }

            }

            if (work.Length > 0)
            {
                _elements.Add(new IFlowBlock.Word(_style, work));
            }


            int x = 0;
            foreach (var elem in _elements)
            {
                // Very large widths prevent wrapping; the sizes reflect GScreen.Scale at the time
                // Refresh runs.
                elem.Size(999999, 999999, GScreen.Scale);
                elem.X = x;
                x += elem.W;
            }

            CalculatedWidth.Update(x);
            // The height comes from measuring a fixed sample string in the style's font, not from
            // the blocks.
            CalculatedHeight.Update(_style.Font.Measure("|!$").Y);
            
        }

        public void Draw(int offX, int offY)
        {
            foreach(var elem in _elements)
            {
                elem.Draw(offX, offY);
            }
        }

        public void DrawCentered(int x, int y)
        {
            // Shifts by half the calculated size so that x, y is the centre.
            Draw(x - CalculatedWidth.PixelValue / 2, y - CalculatedHeight.PixelValue / 2);
        }

        public IEnumerable<Tuple<Rectangle, string>> IterGlyphLocations(int x = 0, int y = 0)
        {
            foreach (var elem in _elements)
            {
                if (elem is GameLib.IFlowBlock.Glyph)
                {
                    yield return new Tuple<Rectangle, string>(new Rectangle(elem.X + x, elem.Y + y, elem.W, elem.H), ((IFlowBlock.Glyph)elem)._symbol);
                 
                }
            }
        }

        public string GetGlyphUnder(int relX, int relY)
        {
            // Coordinates are relative to the renderer's origin.
            foreach (var t in IterGlyphLocations())
            {
                if (t.Item1.Contains(relX, relY))
                {
                    return t.Item2;
                }
            }
            return "";
        }

    }

    // An interactive control version of GlyphRenderer
    public class CGlyphRenderer : IInteractiveControl
    {
        public GlyphRenderer Rend;

        public CGlyphRenderer(IControlContainer iface, GlyphRenderer rend)
            :base(iface)
        {
            Rend = rend;
        }

        public CGlyphRenderer(IControlContainer iface, GlyphMap map, string str, TextStyleClass style)
            :base(iface)
        {
            Rend = new GlyphRenderer(map, str, style);
        }

        public override void Initialize()
        {
            base.Initialize();
            // The control shares the renderer's measurement objects, so the values Refresh writes
            // through Update reach the control.
            Width = Rend.CalculatedWidth;
            Height = Rend.CalculatedHeight;
        }

        public override void onDraw()
        {
            Rend.Draw(X, Y);
        }
    }

}
