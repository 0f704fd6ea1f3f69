/*
 * Builds flow-document content. Each nested element class turns its constructor input into flow
 * blocks in its _blocks list, and containers such as Paragraph and Grouper pull in a child's
 * pieces through SubPieces. Text splits strings at newlines into line breaks and at spaces into
 * word and whitespace blocks, and it can cut glyph tokens out in between. SubDoc and Table use
 * Initialize to flag the parent document dirty when their size changes. CustomElement lets a
 * subclass size and draw itself through a private block.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib {
	public static class doc {
		public class Text : IFlowElement {
			public Text(TextStyleClass style, string text) {
				AddText(style, text);
			}

			public Text(TextStyleClass style, string text, GlyphMap glyphs) {
				// orig keeps the full string so that, at the end, a shrunken text shows that a
				// token was cut out.
				string orig = text;
				for (int k=0;k<text.Length;k++) {
					// A non-empty result counts as a glyph token starting at position k.
					string symbol = glyphs.MatchToken(text, k);
					if (symbol.Length>0) {
						// Text before the token goes out first, pre-split, so its leading spaces
						// become WhiteSpace blocks instead of one space Word.
						if (k>0)
							AddText(style, text.Substring(0, k), true);

						_blocks.AddRange(glyphs.MakeGlyph(symbol, style.Font).SubPieces());

						// The rest after the token becomes the new text, and k = -1 restarts the
						// scan at its first character after the loop's increment. For example, in
						// "a:x:b" with token ":x:" at k = 1, "a" is added, then the glyph pieces,
						// and the scan resumes on "b".
						if (k+symbol.Length >= text.Length)
							text = "";
						else
							text = text.Substring(k+symbol.Length);

						k=-1;
					}
				}

				// The leftover is pre-split only when a token was cut out before it, which is when
				// it is shorter than orig.
				if (text.Length>0)
					AddText(style, text, text.Length<orig.Length);
			}
			
			void AddText(TextStyleClass style, string text, bool preSplit = false) {
				string[] lines = util.Split(text, "\n");

				for (int i=0;i<lines.Length;i++) {
					// Every line after the first starts with a break one font line tall, measured
					// on "W|gqp" so that ascenders and descenders count.
					if (i>0)
						_blocks.Add(new IFlowBlock.LineBreak(style.Font.ScaledMeasureY("W|gqp").PixelValue));
					
					string[] words = util.Split(lines[i], " ");
					int start = 0;
					// Leading empty words, one for each leading space, are skipped except on the
					// first line of a pre-split piece.
					if (!preSplit || i>0) {
						while(start<words.Length && words[start]=="")
							start++;
					}

					// Skipped leading spaces are kept as one Word of that many spaces. A line
					// split as ["", "", "hi"] gives Word("  ") and then Word("hi").
					if (start > 0)
						_blocks.Add(new IFlowBlock.Word(style, util.RepeatString(" ", start)));

					// A WhiteSpace block goes between consecutive words even when a word is empty,
					// so "a  b" gives Word a, WhiteSpace, WhiteSpace, Word b. Empty words add no
					// Word of their own.
					for (int j=start; j<words.Length; j++) {
						if (j>start)
							_blocks.Add(new IFlowBlock.WhiteSpace(style.Font));

						if (words[j].Length>0)
							_blocks.Add(new IFlowBlock.Word(style, words[j]));
					}
				}
			}
		}

		public class Glyph : IFlowElement {
			ScaledFont _font;
			Texture2D _img;
			Color _multiply;
			string _symbol;

			/// <summary>
			/// Without a colour, the glyph is built with Color.White.
			/// </summary>
			public Glyph(ScaledFont font, Texture2D img, string symbol="", IMeasurement topMargin=null) : this(font, img, symbol, Color.White, topMargin) {
				
			}

			public Glyph(ScaledFont font, Texture2D img, string symbol, Color color, IMeasurement topMargin = null) {
				_symbol = symbol;
				_font = font;
				_img = img;
				_multiply = color;

				_blocks.Add(new IFlowBlock.Glyph(img, font, _symbol, color, topMargin));
			}
		}

		public class GlyphBlock : IFlowElement {
			public GlyphBlock(GlyphRenderer render) {
				_blocks.Add(new IFlowBlock.GlyphBlock(render));
			}
		}

		public class Paragraph : IFlowElement {
			TextStyleClass _style;
			public Paragraph(TextStyleClass style) {
				_style = style;
			}

			public Paragraph(TextStyleClass style, IFlowElement child) {
				_style = style;
				Add(child);
			}

			/// <summary>
			/// The child's pieces are copied in at call time, so pieces added to the child later do
			/// not appear here.
			/// </summary>
			public void Add(IFlowElement child) {
				_blocks.AddRange(child.SubPieces());
			}

			/// <summary>
			/// A plain string becomes a Text in the paragraph's own style.
			/// </summary>
			public void Add(string text) {
				Add(new doc.Text(_style, text));
			}
		}

		public class Image : IFlowElement {
			public Image(Texture2D img) {
				_blocks.Add(new IFlowBlock.Image(img));
			}
		}

		public class ImageDiv : IFlowElement {
			public ImageDiv(Texture2D img, bool fillHorizontally=true, TextStyleClass.eAlign align=TextStyleClass.eAlign.Left, Color? multiply=null) {
				_blocks.Add(new IFlowBlock.ImageDiv(img, fillHorizontally, align, multiply));
			}
		}

		public class LineBreak : IFlowElement {
			public LineBreak(int height=0) {
				_blocks.Add(new IFlowBlock.LineBreak(height));
			}
		}

		public class Grouper : IFlowElement {
			/// <summary>
			/// All children's pieces go into this one group block, which is the only block in the
			/// element's list.
			/// </summary>
			IFlowBlock.Grouper _group = new IFlowBlock.Grouper();

			public Grouper() {
				_blocks.Add(_group);
			}

			public void Add(IFlowElement child) {
				_group.AddRange(child.SubPieces());
			}
		}

		public class TextBlock : IFlowElement {
			public TextBlock(TextStyleClass style, string text, TextStyleClass.eAlign align = TextStyleClass.eAlign.Left) {
				_blocks.Add(new IFlowBlock.TextBlock(style, text, align));
			}
		}

		public class DivBlock : IFlowElement {
			public DivBlock(TextStyleClass style, string text, TextStyleClass.eAlign align = TextStyleClass.eAlign.Left) {
				_blocks.Add(new IFlowBlock.TextBlock(style, text, align));
				// Unlike TextBlock, this ends with a line break one font line tall, so following
				// content starts below it.
				_blocks.Add(new IFlowBlock.LineBreak(style.Font.ScaledMeasureY("W|gqp").PixelValue));
			}
		}

		public class SubDoc : IFlowElement {
			bool _fillWidth;
			FlowDocument _doc;

			public SubDoc(FlowDocument doc, bool fillWidth=false) {
				_fillWidth = fillWidth;
				_doc = doc;
				_blocks.Add(new IFlowBlock.SubDoc(doc) { FillWidth = fillWidth });
			}

			/// <summary>
			/// Marks the parent dirty whenever the sub-document raises its resize event, so the
			/// parent lays out again.
			/// </summary>
			internal override void Initialize(FlowDocument parent) {
				_doc.evResized += () => {
					parent.FlagDirty();
				};	
			}
		}

		public class Table : IFlowElement {
			bool _fillWidth;
			TableRenderer _table;

			public Table(TableRenderer table, bool fillWidth=false) {
				_table = table;
				_fillWidth = fillWidth;
				_blocks.Add(new IFlowBlock.Table(table) { FillWidth = fillWidth });
			}

			internal override void Initialize(FlowDocument parent) {
				// Only a table that does not fill the width and has its own Width measurement
				// reports width changes to the parent.
				if (!_fillWidth && _table.Width!=null) {
					_table.Width.evMeasureChanged += (int m) => {
						parent.FlagDirty();
					};
				}
			}
		}

		#region Anchors

		/// <summary>
		/// Adds no blocks itself; the derived anchors only hold data, a tooltip or a key.
		/// </summary>
		public class Anchor : IFlowElement {

		}

		public class EndAnchor : Anchor {

		}

		public class TooltipAnchor : Anchor {
			public string Tooltip;

			public TooltipAnchor(string tooltip) {
				Tooltip = tooltip;
			}
		}

		public class CustomAnchor : Anchor {
			public string Key;

			public CustomAnchor(string key) {
				Key = key;
			}
		}

		#endregion Anchors

		/// <summary>
		/// Subclasses override _Size and _Draw. The private CustomBlock forwards the layout's Size
		/// call to _Size, keeps the W and H written out, and hands them back to _Draw.
		/// </summary>
		public class CustomElement : IFlowElement{
			public CustomElement() {
				_blocks.Add(new CustomBlock(this));
			}

			/// <summary>
			/// By default the element measures zero by zero and draws nothing.
			/// </summary>
			public virtual void _Size(int linewidth, int remaining, float scale, out int W, out int H) {
				W = 0;
				H = 0;
			}
			public virtual void _Draw(int offx, int offy, int W, int H) {
			}

			private class CustomBlock : IFlowBlock {
				CustomElement _callback;

				public CustomBlock(CustomElement elem) {
					_callback = elem;
				}

				internal override void Size(int linewidth, int remaining, float scale) {
					_callback._Size(linewidth, remaining, scale, out W, out H);
				}

				internal override void Draw(int offx, int offy) {
					_callback._Draw(offx, offy, W, H);
				}
			}
		}

		/// <summary>
		/// Shared style instances: the Header ones use the medium bold font, and the White ones use
		/// white text.
		/// </summary>
		public static class styles {
			public static TextStyleClass Normal = new TextStyleClass();

			public static TextStyleClass Header = new TextStyleClass() { Font = font.mediumBold };

			public static TextStyleClass NormalWhite = new TextStyleClass() { TextColor = Color.White };

			public static TextStyleClass HeaderWhite = new TextStyleClass() { Font = font.mediumBold, TextColor = Color.White };

			public static TextStyleClass Tooltip = new TextStyleClass() { Font = font.tooltip };
		}
	}
}
