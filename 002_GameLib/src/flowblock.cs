/*
 * Defines the text style and the element and block types that FlowDocument lays out. An
 * IFlowElement gives the layout a sequence of IFlowBlocks. Each block reports its size in Size
 * from the full line width, the remaining space and the scale, and is then drawn at its X/Y plus a
 * caller's offset. Text blocks measure with the style's font for that scale and add margins to
 * their height. CharacterCount and DrawIncremental support progressive reveal; by default a block
 * counts as one step and draws in full.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
namespace GameLib
{
    // Either a default style, or an actual per character os style
    public class TextStyleClass
    {
        // Anything null counts as a default.
        public bool Bold;
        /// <summary>
        /// Margins add to a text block's height, and the top margin also moves the drawn text down.
        /// </summary>
        public IMeasurement TopMargin = null;
        public IMeasurement BottomMargin = null;

        public ScaledFont Font = GameLib.font.normal;
        public Color TextColor = Color.Black;

        /// <summary>
        /// A shallow copy: the font and margin objects are shared with the original.
        /// </summary>
        public TextStyleClass Clone() { return this.MemberwiseClone() as TextStyleClass; }

        public enum eAlign { Left, Center, Right };

    }


    public class IFlowElement
    {
        internal virtual void Initialize(FlowDocument parent) { }
        virtual internal IEnumerable<IFlowBlock> SubPieces()
        {
            // The default returns _blocks, so an element can simply fill that list.
            return _blocks;
        }
        virtual internal void SetScale(float scale) { }

        internal List<IFlowBlock> _blocks = new List<IFlowBlock>();
    }

    // A "piece" something that's composable in a layout engine.
    internal class IFlowBlock
    {
        /// <summary>
        /// X and Y are set by the layout relative to the document origin; W and H are set by Size.
        /// </summary>
        internal int X, Y;
        internal int W, H;
        /// <summary>
        /// Spacers are left out of the render list and can be consumed when a line wraps.
        /// </summary>
        internal bool IsSpacer;

        // Compute the actual size from the parent.
        virtual internal void Size(int linewidth, int remaining, float scale) { }
        virtual internal bool CanSplit(int lineWidth) { return false; }
        /// <summary>
        /// Split is called only after CanSplit returns true.
        /// </summary>
        virtual internal IEnumerable<IFlowBlock> Split(int lineWidth) { return null; }
        virtual internal int CharacterCount() { return 1; }

        virtual internal void Draw(int offx, int offy) { }
        virtual internal void DrawIncremental(int offx, int offy, int characters) { Draw(offx, offy); }



        // Forces a new line, but creates a (possibly variable height, if the value is 0) line between the last and next elements.
        public class LineBreak : IFlowBlock
        {
            /// <summary>
            /// A LineBreak takes all the remaining width, so the next block wraps. After other
            /// content, the break first closes that line and then takes a line of its own that is h
            /// tall.
            /// </summary>
            public LineBreak(int h = 0)
            {
                H = h;
            }
            internal override void Size(int linewidth, int remaining, float scale)
            {
                W = remaining;
                IsSpacer = true;
            }
        }

        // Basic text.
        public class Word : IFlowBlock
        {
            TextStyleClass _style;
            FontAsset _font;
            string _text;
            /// <summary>
            /// The bold offset shifts the second draw pass; it is set on every Size call, so
            /// repeated layouts give the same width.
            /// </summary>
            int _boldOff = 0;

            public Word(TextStyleClass style, string str)
            {
                _style = style;
                _text = str;
            }

            // If word is long, allow breaking up into two parts.
            internal override bool CanSplit(int lineWidth)
            {
                // Only split words that are too big.
                if (_text.Length < 5) return false;
                // Never split numbers.
                double tmp;
                if (double.TryParse(_text, out tmp)) return false;


                return true;
            }
            /// <summary>
            /// Splits at the first vowel from index 4 up to Length − 4. Example: "fantastic" splits
            /// at index 4 into "fant-" and "astic"; with no vowel in range the word comes back
            /// whole, and Advance then wraps it normally.
            /// </summary>
            internal override IEnumerable<IFlowBlock> Split(int lineWidth)
            {
                bool split = false;

                // Look for the first vowel we can split on, but skip the first 4 chars and don't use the last 3
                for (int i = 4; i < _text.Length - 3; i++)
                {
                    if ("aeiou".Contains((_text[i] + "").ToLower()))
                    {
                        yield return new Word(_style, _text.Substring(0, i) + "-");
                        yield return new Word(_style, _text.Substring(i));
                        split = true;
                        break;
                    }
                }

                if (!split)
                    yield return this;
            }

            // Checks height/width needed, and may temporarily change state to respects whats left.
            internal override void Size(int linewidth, int remaining, float scale)
            {
                // Width is the measured text plus one pixel for bold; height is the measured text
                // plus both margins.
                _font = _style.Font.GetForScale(scale);
                var dims = _font.Measure(_text);
                W = dims.X;
                H = dims.Y;
                if (_style.Bold)
                {
                    _boldOff = 1;
                    W += _boldOff;
                }
                if (_style.BottomMargin != null)
                {
                    H += _style.BottomMargin.PixelValue;
                }
                if (_style.TopMargin != null)
                {
                    H += _style.TopMargin.PixelValue;
                }
            }




            internal override void Draw(int offx, int offy)
            {
                int ypos = Y;
                if (_style.TopMargin != null) ypos += _style.TopMargin.PixelValue;
                GScreen.DrawString(_font, _text, X + offx, ypos + offy, _style.TextColor);

                if (_style.Bold)
                    GScreen.DrawString(_font, _text, X + offx + _boldOff, ypos + offy, _style.TextColor);

            }

            internal override int CharacterCount()
            {
                return _text.Length;
            }

            internal override void DrawIncremental(int offx, int offy, int characters)
            {
                int ypos = Y;
                // characters must be between 0 and the text length for Substring.
                string drawtext = _text.Substring(0, characters);
                if (_style.TopMargin != null) ypos += _style.TopMargin.PixelValue;
                GScreen.DrawString(_font, drawtext, X + offx, ypos + offy, _style.TextColor);

                if (_style.Bold)
                    GScreen.DrawString(_font, drawtext, X + offx + _boldOff, ypos + offy, _style.TextColor);
                        
            }
        }

        // Word wrapped text.
        public class TextBlock : IFlowBlock
        {
            TextStyleClass _style;
            FontAsset _font;
            string _text;
            int _boldOff = 0;
            TextStyleClass.eAlign _align;
            /// <summary>
            /// The lines from the last Size call, each with its own x offset for alignment.
            /// </summary>
            List<TextLine> _wrapped = new List<TextLine>();
            private class TextLine
            {
                public int X;
                public string Text;
            }
            public TextBlock(TextStyleClass style, string str, TextStyleClass.eAlign align = TextStyleClass.eAlign.Left)
            {
                _style = style;
                _text = str;
                _align = align;
            }

            /// <summary>
            /// Wraps when the text is wider than the whole line, or wider than the remaining space
            /// while that space exceeds minwidth. Example: with text 20 tall at scale 1, minwidth
            /// is 260, so with 200 pixels left the block keeps its natural width and Advance moves
            /// it to the next line.
            /// </summary>
            internal override void Size(int linewidth, int remaining, float scale)
            {
                _wrapped = new List<TextLine>();
                bool willwrap = false;
                _font = _style.Font.GetForScale(scale);
                var dims = _font.Measure(_text);
                if (_style.Bold) _boldOff = 1;
                else            _boldOff = 0;
                int minwidth = (int)(13 * dims.Y * scale);

                if (dims.X > linewidth)
                {
                    willwrap = true;
                    W = linewidth - _boldOff;
                }
                else if (dims.X > remaining && remaining > minwidth)
                {
                    W = remaining - _boldOff;
                    willwrap = true;
                }
                else
                    W = dims.X + _boldOff;


                if (willwrap)
                {
                    // The width after wrapping comes from measuring the wrapped text, and each
                    // newline-separated piece becomes one TextLine.
                    var txt = _font.WrapText(_text, W);
                    dims = _font.Measure(txt);
                    foreach (var t in util.Split(txt, "\n"))
                        _wrapped.Add(new TextLine { Text = t });
                }
                else
                {_wrapped.Add(new TextLine { Text = _text }); }
                
                
                    


                // re-center the text
                if (_align == TextStyleClass.eAlign.Left)
                {
                    W = dims.X + _boldOff;
                }
                else
                {
                    // Expand to fill whole line.
                    if (remaining > W)
                        W = remaining;
                    // Shift just the lines.
                    for (int i = 0; i < _wrapped.Count; i++)
                    {
                        var w = _font.Measure(_wrapped[i].Text).X;
                        if (_align == TextStyleClass.eAlign.Center)
                            _wrapped[i].X = (W - w) / 2;
                        else if (_align == TextStyleClass.eAlign.Right)
                            _wrapped[i].X = W - w;

                    }
                }
                H = dims.Y;
                if (_style.BottomMargin != null) H += _style.BottomMargin.PixelValue;
                if (_style.TopMargin != null) H += _style.TopMargin.PixelValue;
            }


            internal override void Draw(int offx, int offy)
            {
                int ypos = Y;
                int xpos = X + offx;
                if (_style.TopMargin != null) ypos += _style.TopMargin.PixelValue;
                for (int i = 0; i < _wrapped.Count; i++)
                {
                    GScreen.DrawString(_font, _wrapped[i].Text, xpos + _wrapped[i].X, ypos + offy, _style.TextColor);
                    if (_style.Bold)
                        GScreen.DrawString(_font, _wrapped[i].Text, xpos + _wrapped[i].X + _boldOff, ypos + offy, _style.TextColor);

                    // Lines step down by the font's LineHeight, while H came from measuring the
                    // whole wrapped text.
                    ypos += _font.LineHeight;
                }
            }
            internal override int CharacterCount()
            {
                // Counts only the characters of the wrapped lines, so the total depends on the
                // last Size call.
                return _wrapped.Sum(s => s.Text.Length);
            }

            internal override void DrawIncremental(int offx, int offy, int characters)
            {
                int ypos = Y;
                int xpos = X + offx;
                if (_style.TopMargin != null) ypos += _style.TopMargin.PixelValue;
                for (int i = 0; i < _wrapped.Count; i++)
                {
                    var txt = _wrapped[i].Text;
                    if (characters < txt.Length) txt = txt.Substring(0, characters);
                    GScreen.DrawString(_font, txt, xpos + _wrapped[i].X, ypos + offy, _style.TextColor);
                    if (_style.Bold)
                        GScreen.DrawString(_font, txt, xpos + _wrapped[i].X + _boldOff, ypos + offy, _style.TextColor);

                    ypos += _font.LineHeight;
                    // The budget runs across lines in order; once it is used up, the remaining
                    // lines are drawn as empty strings.
                    characters -= txt.Length;
                }
            }
        }

        public class WhiteSpace : IFlowBlock
        {
            ScaledFont _scaleFont;
            FontAsset _actualFont;
            string _spaces = "";

            /// <summary>
            /// Always a spacer; its width is the measured width of the given number of spaces in
            /// the font at the layout scale.
            /// </summary>
            public WhiteSpace(ScaledFont font, int spaces = 1)
            {
                _scaleFont = font;
                IsSpacer = true;
                for (int i = 0; i < spaces; i++) _spaces += " ";
            }

            internal override void Size(int linewidth, int remaining, float scale)
            {
                _actualFont = _scaleFont.GetForScale(scale);
                var dims = _actualFont.Measure(_spaces);
                W = dims.X;
                H = dims.Y;
            }
        }


        // A image
        public class Image : IFlowBlock
        {
            Texture2D _tex;
            public Image(Texture2D tex)
            {
                _tex = tex;
            }


            // Checks height/width needed, and may temporarily change state to respects whats left.
            internal override void Size(int linewidth, int remaining, float scale)
            {
                // The texture size times the scale, truncated to whole pixels.
                W = (int)(scale * _tex.Width);
                H = (int)(scale * _tex.Height);
            }

            internal override void Draw(int offx, int offy)
            {
                GScreen.Draw(_tex, X + offx, Y + offy, W, H);
            }

        }

        /// <summary>
        /// Its width is always the full line width, so it sits on a line by itself. In fill mode
        /// the height keeps the aspect ratio; for example, a 200×100 texture on a 400-pixel line is
        /// 200 tall.
        /// </summary>
        public class ImageDiv : IFlowBlock
        {
            Texture2D _tex;
            bool _fillHorizontally;
            TextStyleClass.eAlign _align;
            int _offX;
            int _w;
            Color _color = Color.White;


            public ImageDiv(Texture2D tex, bool fillHorizontally = false, TextStyleClass.eAlign align = TextStyleClass.eAlign.Left, Color? multiply = null)
            {
                _tex = tex;
                _fillHorizontally = fillHorizontally;
                _align = align;
                if (multiply != null)
                    _color = (Color)multiply;
            }


            internal override void Size(int linewidth, int remaining, float scale)
            {
                // Fill mode takes the whole line width and keeps the aspect ratio; otherwise
                // the block takes the whole line and draws the texture at its natural scaled size.
                if (_fillHorizontally)
                {
                    W = linewidth;
                    H = (int)((float)_tex.Height * W / _tex.Width);
                    _w = W;
                }
                else
                {
                    W = linewidth;
                    _w = (int)(scale * _tex.Width);
                    H = (int)(scale * _tex.Height);
                    // _offX is set only for right and centre alignment; left alignment keeps its
                    // initial 0.
                    if (_align == TextStyleClass.eAlign.Right)
                        _offX = (linewidth - _w);
                    else if (_align == TextStyleClass.eAlign.Center)
                        _offX = (linewidth / 2 - _w / 2);
                }
            }

            internal override void Draw(int offx, int offy)
            {
                GScreen.Draw(_tex, X + offx + _offX, Y + offy, _w, H, _color);
            }

        }

        public class SubDoc : IFlowBlock
        {
            FlowDocument _doc;
            public bool FillWidth = false;
            public SubDoc(FlowDocument doc)
            {
                _doc = doc;
            }

            // Checks height/width needed, and may temporarily change state to respects whats left.
            internal override void Size(int linewidth, int remaining, float scale)
            {

                // FillWidth resizes the nested document to the line width, subject to Resize's
                // checks for widths under 5 and unchanged values; otherwise the nested document
                // lays out at its own width.
                if (FillWidth)
                    _doc.Resize(linewidth, scale);
                else
                    _doc.LayoutNow();

                W = _doc.W;
                H = _doc.H;
            }

            internal override void Draw(int offx, int offy)
            {
                _doc.Draw(X + offx, Y + offy);
            }

            internal override int CharacterCount()
            {
                // Uses the nested document's cached step count, so the outer reveal runs through
                // the inner text.
                return _doc.IncrementalDrawSteps();
            }
            internal override void DrawIncremental(int offx, int offy, int characters)
            {
                _doc.DrawIncremental(X + offx, Y + offy, characters);
            }
        }


        public class Table : IFlowBlock
        {
            TableRenderer _table;
            public bool FillWidth;
            public Table(TableRenderer table)
            {
                _table = table;
            }


            // Checks height/width needed, and may temporarily change state to respects whats left.
            internal override void Size(int linewidth, int remaining, float scale)
            {
                // With FillWidth the table width is set to the line width before layout; otherwise
                // the table keeps its own width.
                if (FillWidth)
                    _table.Width = meas.Pixel(linewidth);
                _table.Layout();
                W = _table.W;
                H = _table.H;
            }

            internal override void Draw(int offx, int offy)
            {
                _table.Draw(X + offx, Y + offy);
            }
        }

        public class Glyph : IFlowBlock
        {
            Texture2D _tex;
            ScaledFont _scaleFont;
            Color _multiply; 
            IMeasurement _topMargin;
            internal string _symbol;


            public Glyph(Texture2D tex,ScaledFont scaleFont, string symbol, IMeasurement topMargin = null)
                :this(tex, scaleFont, symbol, Color.White, topMargin)
            {}

            public Glyph(Texture2D tex, ScaledFont scaleFont, string symbol, Color color, IMeasurement topMargin = null)
            {
                _scaleFont = scaleFont;
                _tex = tex;
                _multiply = color;
                _topMargin = topMargin;
                _symbol = symbol;
            }


            // Checks height/width needed, and may temporarily change state to respects whats left.
            internal override void Size(int linewidth, int remaining, float scale)
            {
                // Height is the height of "M" in the font at the layout scale, and width keeps the
                // texture's aspect ratio: for example, a 64×32 texture 20 tall is 40 wide. The top
                // margin only moves the drawing and doesn't add to H.
                H = _scaleFont.GetForScale(scale).Measure("M").Y;
                W = H * _tex.Width / _tex.Height;
            }

            internal override void Draw(int offx, int offy)
            {
                int yoff = 0;
                if (_topMargin != null) yoff = _topMargin.PixelValue;
                GScreen.Draw(_tex, X + offx, Y + offy + yoff, W, H, _multiply);
            }

        }

        // A GlyphRenderer right in the document.
        public class GlyphBlock : IFlowBlock
        {
            GlyphRenderer _block;

            public GlyphBlock(GlyphRenderer block)
            {
                _block = block;
            }


            internal override void Size(int linewidth, int remaining, float scale)
            {
                // Uses the renderer's precomputed size and ignores the line width and scale.
                W = _block.CalculatedWidth.PixelValue;
                H = _block.CalculatedHeight.PixelValue;
                
            }

            internal override void Draw(int offx, int offy)
            {
                _block.Draw(offx + X, offy + Y);
                
            }

        }



        public class Grouper : IFlowBlock
        {
            List<IFlowBlock> _children = new List<IFlowBlock>();
            public void AddRange(IEnumerable<IFlowBlock> toAdd)
            {
                _children.AddRange(toAdd);
            }

            /// <summary>
            /// Children stay together as one block that never splits: W is the sum of their widths
            /// and H the tallest child.
            /// </summary>
            internal override void Size(int linewidth, int remaining, float scale) {
                W = 0;
                foreach (var child in _children)
                {
                    child.Size(linewidth, remaining, scale);
                    W += child.W;
                    if (child.H > H) H = child.H;
                }
            }

            internal override void Draw(int offx, int offy)
            {
                foreach (var child in _children)
                {
                    child.Draw(X + offx, Y + offy);
                    // Each child is drawn one child-width further right than the one before it.
                    offx += child.W;
                }
            }
        }
    }
}
