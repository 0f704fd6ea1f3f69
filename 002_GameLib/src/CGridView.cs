/*
 * Lays out elements of a bound list as a grid of fixed-size padded cells that scrolls along one
 * axis. Horizontal mode swaps axes, so "parallel" means the scroll direction and "perpendicular"
 * the cross direction. Cells per line are fitted to the cross size, and the scroll range is the
 * padded length of all lines. Only visible lines are drawn through the draw hook into a render
 * target, re-rendered only when _needToRedraw is set. The same arithmetic maps mouse points back
 * to element indexes for tooltips, icons and clicks. CInteractiveGridView draws each cell as a
 * stack of templated controls and routes clicks, tooltips and icons to the controls under the
 * cursor, topmost first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using static GameLib.IBaseControl;

namespace GameLib
{
	public class CTemplatedGridView<T> : IMultiControl
	{
		/// <summary>
		/// x and y are the cell's top-left inside the render target, w and h the cell size, and
		/// hover tells whether the mouse is over this element.
		/// </summary>
		public delegate void TemplatedDraw(T element, int x, int y, int w, int h, bool hover);

		public delegate string TooltipHandler(T element);

		private ORenderTarget _render;
		private CScrollBar _scrollbar;
		private bool _horizontal;

		protected TemplatedDraw _hookDraw;

		public TooltipHandler hookTooltip;

		public IMeasurement CellWidth;
		public IMeasurement CellHeight;

		public event Action<T> evClick;
		public event Action<T> evRightClick;

		/// <summary>
		/// Held by reference: added or removed elements are caught by the count check in onUpdate,
		/// but edits that keep the count need Refresh.
		/// </summary>
		protected List<T> _bound;

		public int ScrollOffPixel
		{
			get => _scrollbar.CurrentScroll;
		}

		private int _prevElemCount;

		/// <summary>
		/// Divides the scaled wheel delta in onHover.
		/// </summary>
		private const int SCROLL_FACTOR = 2;


		private bool _needToRedraw = true;

		/// <summary>
		/// Gap between cells and around the grid edge, built from the int 10 by default.
		/// </summary>
		public IMeasurement Pad = 10;

		public CTemplatedGridView(IControlContainer iface, List<T> boundList, TemplatedDraw hookDraw,
			IMeasurement cellWidth, IMeasurement cellHeight, bool isHorizontal = false) : base(iface)
		{
			_bound = boundList;
			_hookDraw = hookDraw;
			CellWidth = cellWidth;
			CellHeight = cellHeight;

			_horizontal = isHorizontal;

			_scrollbar = new CScrollBar(this, isHorizontal);
			if (isHorizontal)
			{
				layout.InsideControl(_scrollbar, this, eDimension.Bottom, eDimension.Width);
				_scrollbar.Height = 20;
			}
			else
			{
				layout.InsideControl(_scrollbar, this, eDimension.Right, eDimension.Height);
				_scrollbar.Width = 20;
			}

			_scrollbar.evScroll += (b, s, p) => { _needToRedraw = true; };

			_render = new ORenderTarget(iface);
		}

		/// <summary>
		/// Cell size across the scroll direction, which decides how many cells fit on one line.
		/// </summary>
		private IMeasurement CellPerpendicular
		{
			get => _horizontal ? CellHeight : CellWidth;
		}

		/// <summary>
		/// Cell size along the scroll direction, which sets the line pitch.
		/// </summary>
		private IMeasurement CellParallel
		{
			get => _horizontal ? CellWidth : CellHeight;
		}


		public void Rebind(List<T> list)
		{
			_bound = list;
			if (_initialized)
			{
				onLayoutChildren();
			}
		}

		public T ElementAtIndex(int idx)
		{
			return _bound[idx];
		}

		public int Elements
		{
			get => _bound.Count;
		}

		public List<T> Bound
		{
			get => _bound;
		}

		public override void onLayoutChildren()
		{
			_needToRedraw = true;
			CalculateListHeight();
			Tooltip = "";
		}

		public override void onScaleChange(float prevScale, float newScale)
		{
			CalculateListHeight();
			_needToRedraw = true;
		}

		private void CalculateListHeight()
		{
			// Cells per line: width 330, pad 10 and cell 70 give (330 - 10) / 80 = 4; never below
			// 1, even when narrower than a cell.
			int numWide = ((_horizontal ? H : W) - Pad.PixelValue) / (CellPerpendicular.PixelValue + Pad.PixelValue);
			if (numWide < 1)
			{
				numWide = 1;
			}

			// Lines needed, rounded up: 10 elements at 4 per line give 3.
			int numHigh = math.CeilingDiv(_bound.Count, numWide);

			// Each line gets a leading pad and one pad closes the list: 3 lines of 50 give 150 +
			// 30 + 10 = 190.
			int listHeight = numHigh * CellParallel.PixelValue + (Pad.PixelValue * numHigh) + Pad.PixelValue;

			// Only a real change redraws and notifies bindings.
			if (listHeight != _scrollbar.ScrollMax)
			{
				_needToRedraw = true;
				_scrollbar.ScrollMax = listHeight;
				evInnerHeightChanged?.Invoke(listHeight);
			}


		}

		private event Action<int> evInnerHeightChanged;

		/// <summary>
		/// Returns a pixel measurement starting at the current range and updated on each later
		/// change; every call adds another handler that stays subscribed.
		/// </summary>
		public IMeasurement GetInnerHeightBinding()
		{
			meas.classes.Pixel ht = meas.Pixel(_scrollbar.ScrollMax);
			evInnerHeightChanged += (i) => { ht.Update(i); };

			return ht;
		}

		public override bool onUpdate()
		{
			if (!_mouseover && _scrollbar.Visible)
			{
				_scrollbar.FadeOut();
				_needToRedraw = true;
			}

			// Catches adds and removes made since the last update, but not items replaced in
			// place.
			if (_prevElemCount != _bound.Count)
			{
				// list element count changed
				CalculateListHeight();
			}

			_prevElemCount = _bound.Count;

			return base.onUpdate();
		}

		public override bool onHover(int mx, int my)
		{
			_needToRedraw = true;
			// The scrollbar shows near the far edge, within whichever is smaller of the last third
			// and the last 200 scaled px from the edge.
			if (_horizontal && my > math.Max(new int[] { Y + H * 2 / 3, Y + H - GScreen.GetScaledPixelDim(200) }))
			{
				_scrollbar.FadeIn();
			}
			else if (!_horizontal && mx > math.Max(new int[] { X + W * 2 / 3, X + W - GScreen.GetScaledPixelDim(200) }))
			{
				_scrollbar.FadeIn();
			}
			else
			{
				_scrollbar.FadeOut();
			}

			// Wheel delta negated, scaled and halved: 120 at scale 1 scrolls by -60; Scroll
			// ignores zero.
			Scroll((int)(-GMouse.scroll() * GScreen.Scale / SCROLL_FACTOR));

			Tooltip = GetTooltip(mx, my);
			// Stored for the MouseIcon property to return.
			_mouseIcon = GetMouseIcon(mx, my);

			// Always returns false, so the hover still passes through.
			return false;
		}


		protected virtual string GetTooltip(int mx, int my)
		{
			GetMouseUnder(mx - X, my - Y, out int idx);
			if (idx >= 0)
			{
				if (hookTooltip != null)
				{
					return hookTooltip(_bound[idx]);
				}
				else
				{
					return "";
				}
			}


			return "";
		}

		private GMouse.eMouseIcon _mouseIcon = GMouse.eMouseIcon.Default;

		public override GMouse.eMouseIcon MouseIcon => _mouseIcon;

		protected virtual GMouse.eMouseIcon GetMouseIcon(int mx, int my)
		{
			GetMouseUnder(mx - X, my - Y, out int idx);
			if (idx >= 0)
			{
				return GMouse.eMouseIcon.Interactive;
			}

			return GMouse.eMouseIcon.Default;
		}

		private void Scroll(int amount)
		{
			if (amount != 0)
			{
				_scrollbar.ScrollRelative(amount);
				_needToRedraw = true;
			}
		}

		public override bool onLeftClick(int mx, int my)
		{
			ClickHandler(mx, my, evClick);
			// Returns true even when disabled or when no element is hit, so the click is always
			// consumed here.
			return true;
		}

		public override bool onRightClick(int mx, int my)
		{
			ClickHandler(mx, my, evRightClick);
			return true;
		}

		private void ClickHandler(int mx, int my, Action<T> action)
		{
			_needToRedraw = true;
			if (!Enabled)
			{
				return;
			}
			if (action == null)
			{
				return;
			}

			GetMouseUnder(mx - X, my - Y, out int idx);
			if (idx >= 0)
			{
				action(_bound[idx]);
			}
		}

		protected void GetMouseUnder(int ctrlX, int ctrlY, out int idx, bool cap = true)
		{
			idx = -1;
			int pad = Pad.PixelValue;
			int mposParallel = _horizontal ? ctrlX : ctrlY;
			int mposPerpendicular = _horizontal ? ctrlY : ctrlX;
			// Each span of cell plus pad begins with the gap, matching the pad offset used when
			// drawing.
			if (mposPerpendicular % (CellPerpendicular.PixelValue + pad) < pad)
			{
				return;
			}

			int xcount = mposPerpendicular / (CellPerpendicular.PixelValue + pad);

			int numWide = ((_horizontal ? H : W) - pad) / (CellPerpendicular.PixelValue + pad);
			if (numWide < 1)
			{
				numWide = 1;
			}

			// Points beyond the last full column fall in unused space.
			if (xcount >= numWide)
			{
				return;
			}

			int yscroll = _scrollbar.CurrentScroll + mposParallel;
			if (yscroll % (CellParallel.PixelValue + pad) < pad)
			{
				return;
			}

			int yindex = yscroll / (CellParallel.PixelValue + pad);

			idx = (yindex * numWide + xcount);
			// With cap false, indexes at or past Count come back as computed.
			if (cap && idx >= _bound.Count)
			{
				idx = -1;
			}
		}

		/// <summary>
		/// Point relative to the top-left of the cell under it, using the same cell positions as
		/// onRender; meaningful only when the point is over a cell, which GetCellCoords checks
		/// first.
		/// </summary>
		protected void GetCellRelativeCoords(int ctrlX, int ctrlY, out int cx, out int cy)
		{

			GetMouseUnder(ctrlX, ctrlY, out int idx);

			int itemsPerLine = GetItemsPerLine();
			int pad = Pad.PixelValue;
			int cellHt = CellHeight.PixelValue;
			int cellWd = CellWidth.PixelValue;
			int currScroll = _scrollbar.CurrentScroll;

			int cellx, celly;
			if (_horizontal)
			{
				cellx = (idx / itemsPerLine * (cellWd + pad)) - currScroll;
				celly = (idx % itemsPerLine) * (cellHt + pad);
			}
			else
			{
				cellx = (idx % itemsPerLine) * (cellWd + pad);
				celly = (idx / itemsPerLine * (cellHt + pad)) - currScroll;
			}

			cx = ctrlX - cellx - pad;
			cy = ctrlY - celly - pad;
		}

		/// <summary>
		/// mx and my are screen coordinates; -1 when the point is outside the control.
		/// </summary>
		public int GetIndexUnder(int mx, int my, bool limitToListRange = true)
		{
			if (!IsUnderCursor(mx, my))
			{
				return -1;
			}

			GetMouseUnder(mx - X, my - Y, out int idx, limitToListRange);
			return idx;
		}

		public void Refresh()
		{
			_needToRedraw = true;
		}

		private int GetItemsPerLine()
		{
			int pad = Pad.PixelValue;
			int numWide = ((_horizontal ? H : W) - pad) / (CellPerpendicular.PixelValue + pad);
			if (numWide < 1)
			{
				numWide = 1;
			}

			return numWide;
		}


		public override void onRender()
		{
			if (!_needToRedraw || !Visible || W == 0 || H == 0)
			{
				return;
			}

			_render.AssertSize(W, H);
			using (_render.DrawBlock())
			{
				GScreen.Clear(Color.Transparent);
				int cellHt = CellHeight.PixelValue;
				int cellWd = CellWidth.PixelValue;
				int pad = Pad.PixelValue;
				int viewParallel = _horizontal ? W : H;

				int itemsPerLine = GetItemsPerLine();

				int yscroll = _scrollbar.CurrentScroll;

				int first = yscroll / (CellParallel.PixelValue + pad);
				int last = ((yscroll + viewParallel) / (CellParallel.PixelValue + pad));

				int indexFirst = first * itemsPerLine;
				// Exclusive end covering the whole last line, then capped to the list size: 7 * 4
				// + 4 = 32.
				int indexLast = last * (itemsPerLine) + itemsPerLine;
				if (indexLast >= _bound.Count)
				{
					indexLast = _bound.Count;
				}

				int idxMouseOver = -1;
				if (_mouseover)
				{
					// Hover uses the live mouse position at render time, which is why onHover
					// forces a redraw.
					GetMouseUnder(GMouse.x - X, GMouse.y - Y, out idxMouseOver);
				}

				int currScroll = _scrollbar.CurrentScroll;

				for (int i = indexFirst; i < indexLast; i++)
				{
					int cellx, celly;
					if (_horizontal)
					{
						cellx = (i / itemsPerLine * (cellWd + pad)) - currScroll;
						celly = (i % itemsPerLine) * (cellHt + pad);
					}
					else
					{
						cellx = (i % itemsPerLine) * (cellWd + pad);
						celly = (i / itemsPerLine * (cellHt + pad)) - currScroll;
					}

					// Adding pad moves each cell past its leading gap.
					DrawElem(_bound[i], cellx + pad, celly + pad, cellWd, cellHt, idxMouseOver == i);
				}
			}

			_needToRedraw = false;
		}

		protected virtual void DrawElem(T element, int x, int y, int w, int h, bool hover)
		{
			_hookDraw(element, x, y, w, h, hover);
		}

		public override void onDraw()
		{
			if (W <= 0 || H <= 0)
			{
				return;
			}
			GScreen.Draw(_render, X, Y, W, H, 0, 0, W, H);
		}
	}


	/// <summary>
	/// Cells are drawn by a stack of templated controls; clicks, tooltips and icons are offered to
	/// the controls under the cursor before the base behaviour.
	/// </summary>
	public class CInteractiveGridView<T> : CTemplatedGridView<T>, ITemplateControls
	{
		/// <summary>
		/// Drawn in the order added, so later controls paint over earlier ones; hit tests walk the
		/// list in reverse.
		/// </summary>
		List<ITemplatedControl<T>> _controls = new List<ITemplatedControl<T>>();

		public CInteractiveGridView(IControlContainer iface, List<T> elements, IMeasurement cellWidth,
			IMeasurement cellHeight, bool isHorizontal = false) : base(iface, elements, null, cellWidth, cellHeight,
			isHorizontal)
		{
			_hookDraw = DrawCell;

			// VirtualCell is a layout fixed at (0, 0) with the cell width and height.
			VirtualCell.OvdLeft = (IDimension) 0;
			VirtualCell.OvdTop = (IDimension) 0;
			VirtualCell.OvdHeight = (IDimension) cellHeight;
			VirtualCell.OvdWidth = (IDimension) cellWidth;
		}

		public void AddVControl(ITemplatedControl<T> ctl)
		{
			this._controls.Add(ctl);
		}

		public void AddSelectionOverlay()
		{
			_controls.Add(new VCDefaultHover<T>());
		}

		public void AddSelectionOverlay(Color selected, Color hover)
		{
			_controls.Add(new VCDefaultHover<T>(selected, hover));
		}

		public OLayout VirtualCell
		{
			get => _virtualCell;
		}

		private OLayout _virtualCell = new OLayout();

		public override void onLayoutChildren()
		{
			// Controls are laid out before the base pass recomputes list height and redraws.
			foreach (var itCtl in _controls)
			{
				itCtl._onLayout(this);
			}

			base.onLayoutChildren();
		}

		/// <summary>
		/// Returns the earliest-added control under the point; only DrawCell uses it, to mark
		/// hover.
		/// </summary>
		private ITemplatedControl<T> GetControlUnder(int ctlX, int ctlY)
		{
			foreach (var itCtl in _controls)
			{
				if (itCtl.IsUnderMouse(ctlX, ctlY))
				{
					return itCtl;
				}
			}

			return null;
		}

		private List<ITemplatedControl<T>> GetControlsUnder(int ctlX, int ctlY)
		{
			List<ITemplatedControl<T>> under = new List<ITemplatedControl<T>>();
			// Reversed so the last-added control, drawn on top, is tried first.
			foreach (var itCtl in Enumerable.Reverse(_controls))
			{
				if (itCtl.IsUnderMouse(ctlX, ctlY))
				{
					under.Add(itCtl);
				}
			}

			return under;
		}

		private bool GetCellCoords(int mx, int my, out int idx, out int cx, out int cy)
		{
			int ctlX = mx - X;
			int ctlY = my - Y;

			GetMouseUnder(ctlX, ctlY, out idx);
			if (idx >= 0)
			{
				GetCellRelativeCoords(ctlX, ctlY, out cx, out cy);
				return true;
			}
			else
			{
				cx = cy = 0;
				return false;
			}
		}

		/// <summary>
		/// Offers the element and cell-relative point to each control under it, topmost first, and
		/// stops at the first that returns true; false when off any cell or when none handles it.
		/// </summary>
		private bool ActOnFirstControlUnder(int mx, int my, Func<T, ITemplatedControl<T>, int, int, bool> func)
		{
			if (GetCellCoords(mx, my, out int idx, out int cx, out int cy))
			{
				var under = GetControlsUnder(cx, cy);
				var elem = _bound[idx];
				foreach (var ctl in under)
				{
					if (func(elem, ctl, cx, cy))
					{
						return true;
					}
				}
			}

			return false;
		}

		public override bool onLeftClick(int mx, int my)
		{
			// When no control handles the click, it falls back to evClick on the element.
			if (ActOnFirstControlUnder(mx, my, (i, ctl, cx, cy) => { return ctl.onClick(i, cx, cy); }))
			{
				return true;
			}

			return base.onLeftClick(mx, my);
		}

		protected override string GetTooltip(int mx, int my)
		{
			string tip = "";
			if (ActOnFirstControlUnder(mx, my, (i, ctl, cx, cy) =>
			{
				tip = ctl.getTooltip(i, cx, cy);
				// The first non-empty tooltip wins; otherwise the base hook is used.
				return tip != "";
			}))
			{
				return tip;
			}

			return base.GetTooltip(mx, my);
		}

		protected override GMouse.eMouseIcon GetMouseIcon(int mx, int my)
		{
			if (GetCellCoords(mx, my, out int idx, out int cx, out int cy))
			{
				var under = GetControlsUnder(cx, cy);

				// Takes each control's icon until one blocks passthrough; otherwise the
				// bottom-most control's icon, or Default when none is under the point.
				GMouse.eMouseIcon icon = GMouse.eMouseIcon.Default;
				foreach (var ctl in under)
				{
					icon = ctl.GetMouseIcon(cx, cy);
					if (ctl.PreventInteractionPassthrough(cx, cy))
					{
						return icon;
					}
				}

				return icon;
			}

			return base.GetMouseIcon(mx, my);
		}

		private void DrawCell(T element, int x, int y, int w, int h, bool hover)
		{
			ITemplatedControl<T> ctlMO = null;
			if (hover)
			{
				// x and y are the cell's top-left in the render target, so subtracting them from
				// the control-relative mouse gives a cell-relative point.
				ctlMO = GetControlUnder(GMouse.x - X - x, GMouse.y - Y - y);
			}

			foreach (var itedraw in _controls)
			{
				itedraw.DoDraw(element, x, y, false, itedraw == ctlMO);
			}
		}
	}
}
