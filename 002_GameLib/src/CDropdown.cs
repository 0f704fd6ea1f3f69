/*
 * Builds a string dropdown from three parts: a label showing the current choice, a "v" arrow drawn
 * at the right, and a CListView popup placed below that starts hidden. Clicking toggles the popup.
 * A selection in the list hides the popup and copies the chosen item's label into the label. It
 * then raises evSelectionChanged with the previous and new labels, using "" where there is none.
 * Every item is added as a CDropdownItem, so the list's selections are cast back to that type to
 * read their labels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
	/// <summary>
	/// A select dropdown with a hidden select list. DEPRECATED. Very hardcoded, use the generic one instead.
	/// </summary>
	public class CDropdown : IInteractiveControl
	{
		public delegate void DropdownSelectionChangedHandler(string prev, string next);

		public event DropdownSelectionChangedHandler evSelectionChanged;
		private CListView _dropdown;
		private CLabel _label;

		private IMeasurement arrowWidth = 25;

		public Color clrBorder = new Color(163, 183, 178);
		public Color clrFill = new Color(70, 110, 143);
		public Color clrDropDownFill = new Color(70, 110, 143);
		public Color clrDisabled = new Color(163, 163, 163);
		public Color clrText = new Color(255, 255, 255);
		public Color clrHover = new Color(247, 202, 61);

		public CDropdown(IControlContainer iface) : base(iface)
		{
			_dropdown = new CListView(iface);
			_dropdown.evSelectionChanged += dropdown_evSelectionChanged;
			_dropdown.Visible = false;

			_label = new CLabel(iface, "");
			_label.Padding = 2;
			_label.AutoWidth = false;

			Height = meas.RelativeControl(_label, eDimension.Height);

			layout.InsideControl(_label, this, eDimension.Top, eDimension.Left);
			// The label leaves arrowWidth (25) free on the right, where onDraw places the arrow
			// glyph.
			_label.Width = meas.RelativeControl(this, eDimension.Width) - arrowWidth;
			layout.RelativeToControl(_dropdown, this, eDimension.Bottom, eDimension.Width);
			// The popup height follows its content but is held between 20 and 250.
			_dropdown.Height = meas.Constrained(_dropdown.ChildHeight, 20, 250);
		}

		public override void Initialize()
		{
			base.Initialize();
			_label.TextColor = clrText;
		}

		private void dropdown_evSelectionChanged(IListItem prev, IListItem next)
		{
			HideDropdown();

			var p = "";
			var n = "";
			if (prev != null) p = ((CDropdownItem)prev).Label;
			if (next != null) n = ((CDropdownItem)next).Label;

			_label.Text = n;

			evSelectionChanged?.Invoke(p, n);
		}

		public override bool onLeftClick(int mx, int my)
		{
			_dropdown.Visible = !_dropdown.Visible;
			if (_dropdown.Visible)
			{
				_dropdown.MoveToFront();
			}
			return true;
		}

		public override bool onLostFocus()
		{
			HideDropdown();
			return base.onLostFocus();
		}

		private void HideDropdown()
		{
			// Hiding goes through the interface's Postpone with 5 rather than happening at once.
			// It is used both after a selection and on lost focus.
			GetBaseIFace().Postpone(5, () => { _dropdown.Visible = false; });
		}

		public void Add(string label, bool selected = false)
		{
			var item = new CDropdownItem(font.normal, label);
			item.clrBackground = clrDropDownFill;
			_dropdown.Add(item);
			if (selected)
			{
				_dropdown.SetSelected(item);
			}
		}

		public override bool onScrollY(int diff)
		{
			// A negative diff selects the next item; zero or a positive diff selects the previous
			// one.
			if (diff < 0)
			{
				_dropdown.SelectNext(true);
			}
			else
			{
				_dropdown.SelectPrev(true);
			}
			return true;
		}

		public void SetSelected(string select)
		{
			_dropdown.Select(item =>
			{
				var dd = (CDropdownItem)item;
				return dd.Label == select;
			});
		}

		public string GetSelected()
		{
			// Returns "" when nothing is selected, the same value the change event uses for no
			// selection.
			if (_dropdown.Selected == null) return "";
			return ((CDropdownItem)_dropdown.Selected).Label;
		}

		public override void onDraw()
		{
			GScreen.DrawRect(X, Y, W, H, clrFill, clrBorder);
			GScreen.DrawString(font.mediumBold, "v", X + W - arrowWidth.PixelValue + 4 + 1, Y, clrText);
		}

	}

	class CDropdownItem : IListItem
	{
		public string Label;
		private string _disp;
		int pad = 4;

		private FontAsset _font;
		private ScaledFont _scaled;

		public CDropdownItem(ScaledFont font, string Text)
		{
			Label = Text;
			_scaled = font;
			_font = (FontAsset)font;
			// The row height is the text height plus 4 pixels above and below. AfterWidthChanged
			// recomputes it with the font for the current scale and shortens the displayed text to
			// the width minus 8.
			H = _font.Measure(Text).Y + pad * 2;
		}

		public override void AfterWidthChanged()
		{
			_font = _scaled.GetForScale(GScreen.Scale);
			H = _font.Measure(Label).Y + pad * 2;
			_disp = util.Elipsize(_font, Label, W - (pad * 2));
		}

		public override void Draw(int x, int y, bool mouseover)
		{
			base.Draw(x, y, mouseover);
			GScreen.DrawString(_font, _disp, x + pad, y + pad - 1, Color.White);
		}
	}
}
