/*
 * Shows the selected item of a list of T through a caller-supplied draw delegate, with a "v" arrow
 * at the right. Clicking pops out a CTemplatedListView below it. The popup lives in the base
 * interface, matches this control's width, and is resized on each show to hold one to ten rows. A
 * selection in the popup raises evSelectedIndexChange with the index. When the index is not
 * negative it also raises evItemSelected with the item, then hides the popup.
 */
using System;
using System.Collections.Generic;

namespace GameLib
{
	/// <summary>
	/// A select dropdown with a hidden drop-down select list for any templated object
	/// </summary>
	public class CTemplatedDropdown<T> : IInteractiveControl, IThemed
	{
		public event Action<int> evSelectedIndexChange;
		public event Action<T> evItemSelected;

		private CTemplatedListView<T> listPopOut;
		private List<T> _options;
		private IMeasurement _rowHeight;
		private IMeasurement _arrowWidth;
		private CTemplatedListView<T>.TemplatedDraw _render;

		public ConfigColor clrBorder;
		public ConfigColor clrFill;
		public ConfigColor clrArrow;
		public ConfigColor clrHover;

		public CTemplatedDropdown(IControlContainer iface, List<T> options, IMeasurement rowHeight, CTemplatedListView<T>.TemplatedDraw draw) : base(iface)
		{
			_rowHeight = rowHeight;
			_options = options;
			_render = draw;

			listPopOut = new CTemplatedListView<T>(iface.GetBaseIFace(), options, rowHeight, draw);
			listPopOut.Visible = false;

			layout.RelativeToControl(listPopOut, this, eDimension.Bottom, eDimension.Left);
			listPopOut.Width = meas.RelativeControl(this, eDimension.Width);
			listPopOut.Height = rowHeight;
			listPopOut.evSelectionChanged += ListPopOut_evSelectionChanged;
			listPopOut.clrBackground = GTheme.Global.PopupFill;

			Height = rowHeight;
		}

		private void ListPopOut_evSelectionChanged(int idx)
		{
			evSelectedIndexChange?.Invoke(idx);
			if (idx >= 0)
			{
				evItemSelected?.Invoke(_options[idx]);
			}

			HideDropDown();
		}

		public override void Initialize()
		{
			// The arrow width is measured only here, so onDraw relies on Initialize having run
			// first.
			_arrowWidth = font.normal.ScaledMeasureX(" v ");
		}

		public void SelectItem(T item)
		{
			listPopOut.Selected = item;
		}

		public void SelectIndex(int idx)
		{
			listPopOut.SelectedIdx = idx;
		}

		public void ClearSelection()
		{
			// Index -1 stands for no selection; the selection handler also treats a negative index
			// as having no item.
			SelectIndex(-1);
		}

		public void ShowDropDown()
		{
			// determine the height of all our options
			listPopOut.Height = _rowHeight * math.Clamp(_options.Count, 1, 10);
			listPopOut.Visible = true;
		}

		public void HideDropDown()
		{
			listPopOut.Visible = false;
		}

		public override bool onLeftClick(int mx, int my)
		{
			if (listPopOut.Visible)
				HideDropDown();
			else
				ShowDropDown();
			return true;
		}

		public override void onDraw()
		{
			GScreen.DrawRect(X, Y, W, H, clrFill, clrBorder);
			GScreen.DrawStringCentered(font.normal, "v", (X + W) - (_arrowWidth.PixelValue / 2), Y + H / 2, clrArrow);

			if (listPopOut.HasSelection)
				_render(listPopOut.Selected, X, Y, W - _arrowWidth.PixelValue, H, false, false);

			if (_mouseover)
			{
				GScreen.DrawRect(X, Y, W, H, clrHover);
			}
		}

		public void ApplyTheme(ref OTheme theme)
		{
			clrBorder._Theme = theme.FieldBorder;
			clrFill._Theme = theme.FieldBackground;
			clrArrow._Theme = theme.ButtonText;
			clrHover._Theme = theme.MouseoverOverlay;
		}
	}
}
