/*
 * Implements a scrollable, filterable list control whose rows are IListItem objects drawn into an
 * off-screen render target. CListView keeps every added item in one list and the items passing the
 * current filter in another. Layout, hit testing, scrolling and drawing walk only the filtered
 * list, stacking rows top to bottom by their H. Items report size or look changes through
 * evNeedsRedraw, which makes the list recompute its scroll range and mark itself for redraw.
 * onRender repaints the target only while that flag is set, and onDraw blits it every frame;
 * selection flows through SetSelected, which updates item state, raises evSelectionChanged and
 * scrolls the row into view.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using static GameLib.doc;

namespace GameLib
{
	/// <summary>
	/// Base row type. It holds its own size, colors and selection flag, and notifies the owning
	/// list through evNeedsRedraw whenever W or H is assigned.
	/// </summary>
	public class IListItem
	{
		public Color clrBackground = Color.Transparent;
		public Color clrBorder = Color.Gray;
		/// <summary>
		/// Overlay tints drawn over the background in Draw; setting any of them to
		/// Color.Transparent turns that overlay off.
		/// </summary>
		public Color clrDisabled = colors.shieldOfJustice;
		public Color clrSelected = colors.selectionOverlay;
		public Color clrMouseover = colors.mouseoverOverlay;
		public bool Enabled = true;
		public string Tooltip = "";

		public delegate bool ItemMatch(IListItem item);

		private bool _selected;
		public bool Selected
		{
			get { return _selected; }
			set
			{
				// Assigning the current value raises nothing. The events fire before _selected
				// changes, so a handler that reads Selected still sees the old value.
				if (_selected != value)
				{
					if (value)
						evSelected?.Invoke();
					else
						evUnselected?.Invoke();
					_selected = value;
				}
			}
		}

		public event ItemVisuallyChangedHandle evNeedsRedraw;
		public delegate void ItemVisuallyChangedHandle(IListItem item);

		int _w;
		public int W
		{
			get { return _w; }
			// Every assignment raises evNeedsRedraw, even when the value is unchanged, so an
			// animation that sets H redraws the list on each step.
			set { _w = value; FlagDirty(); }
		}

		int _h;
		public int H
		{
			get { return _h; }
			set { _h = value; FlagDirty(); }
		}

		public event Action evSelected, evUnselected;

		protected void FlagDirty()
		{
			evNeedsRedraw?.Invoke(this);
		}

		/// <summary>
		/// Layers are drawn in a fixed order: background and border, then the disabled, selected
		/// and mouseover tints. The mouseover tint is skipped for disabled items.
		/// </summary>
		public virtual void Draw(int x, int y, bool mouseover)
		{
			GScreen.DrawRect(x, y, W, H, clrBackground, clrBorder);
			if (!Enabled && clrDisabled != Color.Transparent)
				GScreen.DrawRect(x, y, W, H, clrDisabled);
			if (Selected && clrSelected != Color.Transparent)
				GScreen.DrawRect(x, y, W, H, clrSelected);
			if (mouseover && Enabled && clrMouseover != Color.Transparent)
				GScreen.DrawRect(x, y, W, H, clrMouseover);
		}

		/// <summary>
		/// CListView calls these hooks. AfterWidthChanged runs after it sets W, and OnScale runs on
		/// Add and on scale changes. Update runs while heights are totaled. OnSelect and OnUnselect
		/// run after the Selected flag changes, and OnHover receives row-relative coordinates.
		/// </summary>
		public virtual void AfterWidthChanged() { }
		public virtual void OnClick(int mx, int my) { }
		public virtual void OnScale(float scale) { }
		public virtual void Update() { }
		public virtual void OnSelect() { }
		public virtual void OnUnselect() { }
		public virtual void OnHover(int mx, int my) { }
		public virtual void OnHoverEnded() { }
	}

	/// <summary>
	/// Row whose content is a FlowDocument; its height follows the document once the list assigns a
	/// width.
	/// </summary>
	public class IFlowDocumentListItem : IListItem
	{
		FlowDocument doc;
		public IFlowDocumentListItem(int w, int h)
		{
			W = w;
			H = h;
			// The document is created after W and H are set, so the FlagDirty calls from those
			// assignments have no list listening yet.
			doc = new FlowDocument(w, GScreen.Scale);
			// This virtual call runs from the base constructor, before any derived constructor
			// body; subclasses override it to fill the document.
			_SetupFlowDoc(doc);
		}
		public virtual void _SetupFlowDoc(FlowDocument flodoc)
		{
			flodoc.Add(new TextBlock(new TextStyleClass(), "OVERRIDE ME", TextStyleClass.eAlign.Left), FlowDocument.eHFloat.None);
		}
		public override void OnScale(float scale)
		{
			doc.Resize(W, scale);
		}
		public override void AfterWidthChanged()
		{
			doc.Resize(W, GScreen.Scale);
			// Setting H raises evNeedsRedraw, so the list picks up the new row height.
			H = doc.H;
		}
		public override void Draw(int x, int y, bool mouseover)
		{
			base.Draw(x, y, mouseover);
			doc.Draw(x, y);
		}
	}

	/// <summary>
	/// Row that grows from a collapsed to an expanded height when selected and shrinks back when
	/// unselected, animating H through the global AnimationManager.
	/// </summary>
	public class IExpandableListItem : IListItem
	{
		int _collapsedH, _expandedH;
		IAnimation _aExpand = null;
		const int ANIM_TIME = 15;
		bool _fullyExpanded;

		public bool FullyExpanded { get { return _fullyExpanded; } }

		/// <summary>
		/// Subclasses call this to set both heights. H jumps straight to the height matching the
		/// current selection, without animating.
		/// </summary>
		protected void SetExpandSizes(int collapsedH, int expandedH)
		{
			_expandedH = expandedH;
			_collapsedH = collapsedH;
			if (Selected)
				H = _expandedH;
			else
				H = _collapsedH;
			FlagDirty();
		}

		public override void OnSelect()
		{
			// The grow animation always starts from the collapsed height, not the current H. For
			// example, with collapsed 40 and expanded 120, each step sets H to an eased value
			// moving from 40 toward 120 over ANIM_TIME steps.
			var start = _collapsedH;
			var end = _expandedH;
			var a = new AFor(ANIM_TIME, (i) =>
			{
				H = (int)ease.InOutQuad(start, end, i, ANIM_TIME);
			});
			// _fullyExpanded turns true only when growing completes, so Draw keeps using
			// DrawCollapsed while the row is still growing.
			a.evAnimationComplete += (an) =>
			{
				_fullyExpanded = true;
				FlagDirty();
			};
			// The previous animation is passed in along with the new one, and the returned
			// animation is kept in _aExpand for the next select or unselect.
			_aExpand = AnimationManager.Global.ReplaceAnimation(_aExpand, a);
		}
		public override void OnUnselect()
		{
			// This is cleared before shrinking starts, so the collapsed drawing is used for the
			// whole collapse.
			_fullyExpanded = false;
			var start = _expandedH;
			var end = _collapsedH;
			var a = new AFor(ANIM_TIME, (i) =>
			{
				H = (int)ease.InOutQuad(start, end, i, ANIM_TIME);
			});
			_aExpand = AnimationManager.Global.ReplaceAnimation(_aExpand, a);
		}

		public override void Draw(int x, int y, bool mouseover)
		{
			base.Draw(x, y, mouseover);
			if (_fullyExpanded)
				DrawExpanded(x, y, mouseover);
			else
				DrawCollapsed(x, y, mouseover);
		}

		public virtual void DrawExpanded(int x, int y, bool mouseover)
		{
		}
		public virtual void DrawCollapsed(int x, int y, bool mouseover)
		{
		}
	}

	/// <summary>
	/// List control over IListItem rows. It is also an IControlContainer whose only child is its
	/// scrollbar, so the rows themselves never enter the control tree.
	/// </summary>
	public class CListView : IInteractiveControl, IControlContainer, IThemed
	{
		ORenderTarget _render;
		/// <summary>
		/// _visibleControls is the filtered subset of _allControls, kept in the same order.
		/// SelectedIdx, hit tests and drawing index into it, while GetItem and Count use
		/// _allControls.
		/// </summary>
		public List<IListItem> _visibleControls;
		List<IListItem> _allControls;
		public IListItem Selected { get; private set; }
		/// <summary>
		/// Holds the total height of the visible rows and is refreshed each time that total is
		/// recomputed, so other layouts can measure the list's content.
		/// </summary>
		public meas.classes.Pixel ChildHeight = new meas.classes.Pixel(0);

		float _inertia;
		public ConfigColor clrBackground;
		CScrollBar _scrollbar;
		IListItem _hovering;

		IListItem.ItemMatch _filter;

		/// <summary>
		/// Set by item, scroll, selection, filter and layout changes; onRender repaints only while
		/// it is true.
		/// </summary>
		public bool _needToRedraw;
		/// <summary>
		/// When true, SetSelected clears the selection right after selecting. A click still runs
		/// OnClick and raises evSelectionChanged twice, but no row stays selected.
		/// </summary>
		public bool DiscardSelection = false;
		public int Count { get { return _allControls.Count; } }

		const int SCROLL_FACTOR = 2;
		public event SelectionChangedHandler evSelectionChanged = null;
		GMouse.eMouseIcon _mouseIcon;

		public CListView(IControlContainer iface) : base(iface)
		{
			Selected = null;
			_visibleControls = new List<IListItem>();
			_allControls = new List<IListItem>();
			_scrollbar = new CScrollBar(this, false);
			// The scrollbar is docked to the list's right edge at full height.
			layout.InsideControl(_scrollbar, this, eDimension.Right, eDimension.Height);
			_scrollbar.Width = 20;
			_scrollbar.evScroll += scrollbar_evScroll;
			_render = new ORenderTarget(iface);
		}
		/// <summary>
		/// New items are scaled at once but receive a width only if the list is already
		/// initialized; otherwise onLayoutChildren sets it later. Items that fail the filter are
		/// stored but not drawn.
		/// </summary>
		public void Add(IListItem item)
		{
			_allControls.Add(item);
			item.OnScale(GScreen.Scale);
			if (_initialized)
			{
				item.W = W;
				item.AfterWidthChanged();
			}
			if (FilterMatchesItem(item))
			{
				_visibleControls.Add(item);
				_needToRedraw = true;
			}
			item.evNeedsRedraw += item_evNeedsRedraw;
			CalculateListHeight();
		}
		public IListItem GetItem(int idx)
		{
			return _allControls[idx];
		}

		/// <summary>
		/// Sums the visible heights without calling each item's Update, unlike CalculateListHeight.
		/// </summary>
		void item_evNeedsRedraw(IListItem item)
		{
			_needToRedraw = true;
			var total_height = _visibleControls.Sum(c => c.H);
			_scrollbar.ScrollMax = total_height;
			ChildHeight.Update(total_height);
		}

		public void Clear()
		{
			_visibleControls.Clear();
			_allControls.Clear();
			CalculateListHeight();
			_needToRedraw = true;
		}

		/// <summary>
		/// Widths are pushed to visible items only. Hidden items keep their old width until they
		/// are laid out while visible.
		/// </summary>
		public override void onLayoutChildren()
		{
			foreach (var ch in _visibleControls)
			{
				ch.W = W;
				ch.AfterWidthChanged();
			}
			_needToRedraw = true;
			CalculateListHeight();
			EnsureSelectedVisible();
		}
		public override void Initialize()
		{
			base.Initialize();
			// Keeps the scrollbar in front of the list within its container's ordering.
			GetBaseIFace().MoveControlToFront(_scrollbar);
			_needToRedraw = true;
		}

		public void ApplyTheme(ref OTheme theme)
		{
			clrBackground._Theme = theme.InsetFill;
		}

		/// <summary>
		/// Returns the position of the selection among visible rows. It is -1 when nothing is
		/// selected or the selected item is filtered out, and assigning an out-of-range index
		/// clears the selection.
		/// </summary>
		public int SelectedIdx
		{
			get
			{
				for (int i = 0; i < _visibleControls.Count; i++)
				{
					if (_visibleControls[i] == Selected)
						return i;
				}
				return -1;
			}
			set
			{
				if (value < 0 || value > _visibleControls.Count - 1)
				{ SetSelected(null); return; }
				SetSelected(_visibleControls[value]);
			}
		}

		public override bool onLeftClick(int mx, int my)
		{
			if (!Enabled) return false;

			IListItem item;
			int itemx, itemy;
			// Coordinates are made list-relative before the hit test. Disabled rows select
			// nothing, but the click is still reported as handled whenever the list is enabled.
			GetMouseUnder(mx - X, my - Y, out item, out itemx, out itemy);
			if (item != null && item.Enabled)
			{
				SetSelected(item);

				if (item != null)
					item.OnClick(itemx, itemy);
			}
			_needToRedraw = true;
			return true;
		}
		/// <summary>
		/// Steps run in order: the old item gets Selected=false (evUnselected), then OnUnselect.
		/// The new item then gets Selected=true (evSelected) and OnSelect,
		/// evSelectionChanged(previous, new) fires, and the row is scrolled into view. Passing the
		/// current selection does nothing.
		/// </summary>
		public void SetSelected(IListItem selected)
		{
			if (selected == Selected)
				return;

			var prev_selected = Selected;

			if (Selected != null)
			{
				Selected.Selected = false;
				Selected.OnUnselect();
				Selected = null;
			}

			if (selected != null)
			{
				selected.Selected = true;
				selected.OnSelect();
				Selected = selected;
				if (evSelectionChanged != null && prev_selected != selected)
					evSelectionChanged(prev_selected, selected);
				EnsureSelectedVisible();
			}
			else
			{
				if (evSelectionChanged != null && prev_selected != selected)
					evSelectionChanged(prev_selected, selected);
			}

			// The recursive call runs the full unselect path, so OnUnselect and a second
			// evSelectionChanged follow immediately.
			if (DiscardSelection && selected != null)
				SetSelected(null);
			_needToRedraw = true;
		}
		public void EnsureSelectedVisible()
		{
			EnsureItemVisible(Selected);
		}
		/// <summary>
		/// y tracks each row's top in view coordinates. For example, with scroll 100 and a row top
		/// at 60 in content, y is -40 and the view scrolls up 40. A row whose bottom passes H
		/// scrolls down by the overflow instead.
		/// </summary>
		public void EnsureItemVisible(IListItem item)
		{
			if (item == null) return;
			int y = -_scrollbar.CurrentScroll;
			for (int i = 0; i < _visibleControls.Count; i++)
			{
				var ctl = _visibleControls[i];
				if (ctl == item)
				{
					if (y < 0)
						_scrollbar.ScrollRelative(y);
					if (y + ctl.H > H)
						_scrollbar.ScrollRelative((y + ctl.H) - H);
					else if (y + ctl.H > 0)
						return;
				}
				y += ctl.H;
			}
		}

		/// <summary>
		/// Picks the first visible item matching criteria; with no match, the selection is cleared.
		/// </summary>
		public void Select(IListItem.ItemMatch criteria)
		{
			IListItem match = null;
			foreach (var c in _visibleControls)
			{
				if (criteria(c))
				{
					match = c;
					break;
				}
			}
			SetSelected(match);
		}
		public void SelectNext(bool wrap = true)
		{
			// With wrap, no selection (-1) moves to index 0, and the last row wraps to the first
			// through math.Mod. Without wrap, it stops at the last row.
			if (wrap)
				SelectedIdx = math.Mod(SelectedIdx + 1, _visibleControls.Count);
			else if (SelectedIdx < _visibleControls.Count - 1)
				SelectedIdx += 1;
		}
		public void SelectPrev(bool wrap = true)
		{
			// Without wrap, this stops at index 0 and does nothing when nothing is selected.
			if (wrap)
				SelectedIdx = math.Mod(SelectedIdx - 1, _visibleControls.Count);
			else if (SelectedIdx > 0)
				SelectedIdx -= 1;
		}

		public override bool onFingerDragOver(FingerDrag drag)
		{
			// Mouse drags are ignored; only touch drags scroll the list.
			if (drag.InputType == GTouch.eDragInputSource.Mouse)
				return false;
			// A downward finger movement gives a positive Y delta and scrolls up by the same
			// pixels. The method returns true only if the list actually scrolled.
			int offset = (int)-drag.FrameDelta.Y;
			Scroll(offset);
			return offset != 0;
		}

		public void ClearSelection()
		{
			SetSelected(null);
		}
		public void Scroll(int amount)
		{
			if (amount != 0)
			{
				_scrollbar.ScrollRelative(amount);
				_needToRedraw = true;
			}
		}
		public override bool onHover(int mx, int my)
		{
			IListItem item;
			int itemx, itemy;
			GetMouseUnder(mx - X, my - Y, out item, out itemx, out itemy);
			_needToRedraw = true;

			// Example: with X 0 and W 300, the scrollbar fades in once the cursor passes x 200 and
			// fades out left of it.
			if (mx > X + W * 2 / 3)
				_scrollbar.FadeIn();
			else
				_scrollbar.FadeOut();

			// Wheel movement is scaled by the screen scale, halved by SCROLL_FACTOR and
			// sign-flipped.
			Scroll(-(int)(GMouse.scroll() * GScreen.Scale / SCROLL_FACTOR));
			if (item != null)
			{
				// The previous hover target gets OnHoverEnded even when it is the same item, so a
				// row under a still cursor sees an end/hover pair on each call.
				_hovering?.OnHoverEnded();
				item.OnHover(itemx, itemy);
				_hovering = item;
				_mouseIcon = item.Enabled ? GMouse.eMouseIcon.Interactive : GMouse.eMouseIcon.Default;
				Tooltip = item.Tooltip;
				return false;
			}
			_hovering?.OnHoverEnded();
			_hovering = null;
			Tooltip = "";
			_mouseIcon = GMouse.eMouseIcon.Default;

			return false;
		}

		public override GMouse.eMouseIcon MouseIcon { get { return _mouseIcon; } }

		/// <summary>
		/// The hit test uses only Y, matching each row by its bottom edge: a point above the first
		/// row takes the first row, and for a point past all rows item stays null.
		/// </summary>
		void GetMouseUnder(int ctrlX, int ctrlY, out IListItem item, out int itemX, out int itemY)
		{
			item = null;
			itemX = 0; itemY = 0;
			// h is the top of each row in list coordinates after scrolling.
			int h = -_scrollbar.CurrentScroll;
			for (int i = 0; i < _visibleControls.Count; i++)
			{
				var ch = _visibleControls[i];
				if (h + ch.H > ctrlY)
				{
					item = ch;
					itemX = ctrlX;
					// itemY is the offset inside the row; itemX is passed through unchanged.
					itemY = ctrlY - h;
					break;
				}
				h += ch.H;
			}
		}

		public override bool onUpdate()
		{
			if (!_mouseover)
			{
				// Hides the scrollbar whenever the cursor is off the list.
				_scrollbar.FadeOut();
				if (_hovering != null) // remove hover when the cursor leaves, required due to animated items
				{
					_hovering.OnHoverEnded();
					_hovering = null;
					_needToRedraw = true;
				}
			}
			return base.onUpdate();
		}

		public override void onScaleChange(float prevScale, float newScale)
		{
			// All items are rescaled, hidden ones included, so they are ready when a filter shows
			// them again.
			foreach (var ch in _allControls)
				ch.OnScale(newScale);
			CalculateListHeight();
			_needToRedraw = true;
		}

		/// <summary>
		/// Updates the scroll range and ChildHeight from the visible rows.
		/// </summary>
		void CalculateListHeight()
		{
			var total_height = ChildrenTotalHeight();
			_scrollbar.ScrollMax = total_height;
			ChildHeight.Update(total_height);
		}
		int ChildrenTotalHeight()
		{
			int ret = 0;
			foreach (var ch in _visibleControls)
			{
				// Update runs on every visible item while totaling, so item logic placed in Update
				// runs whenever the height is recomputed.
				ch.Update();
				ret += ch.H;
			}
			return ret;
		}

		public void SetFilter(IListItem.ItemMatch filter)
		{
			_filter = filter;
			RefreshFilter();
		}
		/// <summary>
		/// Rebuilds the visible list from scratch in insertion order. The selection is kept even if
		/// the selected item no longer matches.
		/// </summary>
		public void RefreshFilter()
		{
			_visibleControls.Clear();
			foreach (var ch in _allControls)
			{
				if (FilterMatchesItem(ch))
					_visibleControls.Add(ch);
			}
			CalculateListHeight();
			_needToRedraw = true;
		}
		bool FilterMatchesItem(IListItem item)
		{
			// A null filter shows every item.
			if (_filter == null) return true;
			return _filter(item);
		}
		void scrollbar_evScroll(CScrollBar scrollbar, int scroll, int prevScroll)
		{
			_needToRedraw = true;
		}

		/// <summary>
		/// Repaints the cached target only when it is flagged, visible and non-empty. Rows whose
		/// bottom edge is at or above the top of the view are skipped; the others are drawn at
		/// their scrolled y.
		/// </summary>
		public override void onRender()
		{
			if (!_needToRedraw) return;
			if (!Visible) return;
			if (W == 0 || H == 0) return;
			_render.AssertSize(W, H);
			using (GScreen.RenderTargetBlock(_render))
			{
				GScreen.device.Clear(clrBackground);
				using (GScreen.DrawBlock())
				{
					int h = -_scrollbar.CurrentScroll;
					for (int i = 0; i < _visibleControls.Count; i++)
					{
						var ch = _visibleControls[i];
						if (h + ch.H > 0)
							ch.Draw(0, h, ch == _hovering);
						else if (h > H)
							break;
						h += ch.H;
					}
				}
			}
			// The flag is cleared only after a full repaint; the early returns leave it set so the
			// repaint happens once the list is visible and sized.
			_needToRedraw = false;
		}
		/// <summary>
		/// Blits the cached texture every frame, whether or not it was repainted.
		/// </summary>
		public override void onDraw()
		{
			if (W > 0 && H > 0)
				GScreen.Draw(_render, X, Y, W, H, 0, 0, W, H);
		}

		public IControlContainer GetParent()
		{
			return _parent;
		}
		/// <summary>
		/// Items go through Add(IListItem); container calls with controls are ignored.
		/// </summary>
		public void Add(IBaseControl ctl)
		{
			// do nothing, direct control over listview
		}

		public void Remove(IBaseControl ctl)
		{
			// do nothing, direct control over listview
		}

		/// <summary>
		/// Only the scrollbar is exposed as a child, so code walking the container sees it but
		/// never the rows.
		/// </summary>
		public IEnumerable<IBaseControl> Children(bool highZFirst = false)
		{
			yield return _scrollbar;
		}

		public void ChangeParent(IControlContainer parent)
		{
			_parent.Remove(this);
			_parent = parent;
		}

		public void SortZ() { }

		public void MoveChildToFront(IBaseControl ctl)
		{
			// do nothing, cannot sort the elements along z buffer
		}

		public void MoveChildToBack(IBaseControl ctl)
		{
			// do nothing, cannot sort the elements along z buffer
		}

	}
}
