/*
 * Shows a scrolling list of fixed-height rows, each drawn by a caller-supplied delegate into a
 * cached render target. Scroll state lives in a child scrollbar, and row i sits at y = i *
 * rowHeight - CurrentScroll. Hit-testing, rendering and visibility checks all walk the rows from
 * that formula. Any change that affects the picture sets _needToRedraw, and onRender repaints only
 * when it is set. The list is bound by reference, so callers that change its contents must call
 * Refresh or ReplaceBoundList to update the scroll range.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
    public class CTemplatedListView<T> : IMultiControl
    {
        private ORenderTarget _render;
        private CScrollBar _scrollbar;
        protected TemplatedDraw _hookDraw;
        private List<T> _elements;

        public TooltipHandler hookTooltip;

        public delegate void SelectionIndexChangedHandler(int idx);
        public event SelectionIndexChangedHandler evSelectionChanged;
        public event SelectionIndexChangedHandler evItemClicked;

        /// <summary>
        /// Mouse wheel values are divided by this after scaling: a wheel value of 120 at scale 1.0
        /// scrolls by -60.
        /// </summary>
        private const int SCROLL_FACTOR = 2;

        public CTemplatedListView(IControlContainer iface, List<T> elements, IMeasurement rowHeight, TemplatedDraw draw) : base(iface)
        {
            _scrollbar = new CScrollBar(this, false);
            layout.InsideControl(_scrollbar, this, eDimension.Right, eDimension.Height);
            _scrollbar.Width = 20;

            // Any scroll movement invalidates the cached rendering.
            _scrollbar.evScroll += (CScrollBar b, int s, int p)=> { _needToRedraw = true; };

            _hookDraw = draw;
            _elements = elements;
            this.RowHeight.Replace(rowHeight);

            _render = new ORenderTarget(iface);
        }

        private bool _needToRedraw = true;

        public meas.classes.Placeholder RowHeight = new meas.classes.Placeholder();
        public Color clrBackground = Color.Transparent;

        private int _selectedIdx = -1;

        /// <summary>
        /// Index if the selected row, -1 if none selected.
        /// </summary>
        public int SelectedIdx
        {
            get { return _selectedIdx; }
            // The setter does not compare against the current value, so reassigning still raises
            // evSelectionChanged and scrolls the row into view.
            set {
                _needToRedraw = true;
                _selectedIdx = value;
                evSelectionChanged?.Invoke(value);
                this.EnsureSelectedVisible();
            }
        }
        /// <summary>
        /// Sets the selected object, or gets the selected object.
        /// </summary>
        public T Selected
        {
            // Reads _elements[_selectedIdx] directly, so it needs HasSelection to be true.
            get { return GetItem(_selectedIdx); }
            // An object not in the list gives IndexOf -1, which clears the selection.
            set { this.SelectedIdx = _elements.IndexOf(value); }
        }

        public bool HasSelection
        {
            get { return this.SelectedIdx >= 0; }
        }

        /// <summary>
        /// Selects the next item in the list, if possible
        /// </summary>
        public void SelectNext()
        {
            if (this.SelectedIdx < _elements.Count -1)
                this.SelectedIdx++;
        }
        /// <summary>
        /// Selects the prev item in the list, if possible
        /// </summary>
        public void SelectPrev()
        {
            if (this.SelectedIdx > 0)
                this.SelectedIdx--;
        }
        private void ClearSelection()
        {
            this.SelectedIdx = -1;
        }
        /// <summary>
        /// Ensures that the currently selected cell is visible from the current scroll state, and ensures a scroll state that makes it visible if it isn't.
        /// </summary>
        public void EnsureSelectedVisible()
        {
            if (this.SelectedIdx < 0)
                return;

            // Example: rowH 20, H 100, scroll 0, selected row 6 gives y = 120; its bottom at 140
            // exceeds 100, so the list scrolls by 40.
            int y = -_scrollbar.CurrentScroll;
            int rH = this.RowHeight.PixelValue;
            for (int i = 0; i < _elements.Count; i++)
            {
                if(i == _selectedIdx)
                {
                    if (y < 0)
                        _scrollbar.ScrollRelative(y);
                    if (y + rH > this.H)
                        _scrollbar.ScrollRelative(y + rH - this.H);
                    else if (y + rH > 0)
                        return;
                }
                else if (y > this.H && i > _selectedIdx)
                    return;

                y += rH;
            }

            
        }



        public void ReplaceBoundList(List<T> list)
        {
            this._elements = list;
            // A selection past the end of the new list is cleared; a smaller index is kept even
            // though it now refers to a different item.
            if (this.SelectedIdx >= list.Count)
                this.SelectedIdx = -1;

            this.CalculateListHeight();
            this._needToRedraw = true;
        }

        public T GetItem(int idx)
        {
            return _elements[idx];
        }

        public override void onLayoutChildren()
        {
            _needToRedraw = true;
            this.CalculateListHeight();
        }

        public override void onScaleChange(float prevScale, float newScale)
        {
            this.CalculateListHeight();
            _needToRedraw = true;
        }

        private void CalculateListHeight()
        {
            //Determine list height
            int totalHeight = _elements.Count * RowHeight.PixelValue;
            // The scroll range is the full content height: 30 rows of 20 pixels give ScrollMax
            // 600.
            _scrollbar.ScrollMax = totalHeight;
        }

        bool _prevMouseover = false;
        public override bool onUpdate()
        {
            // Fades the scrollbar only on the frame the mouse leaves, not on every frame it stays
            // away.
            if (!_mouseover && _prevMouseover)
            {
                _scrollbar.FadeOut();
                this._needToRedraw = true;
            }
                

            _prevMouseover = _mouseover;

            return base.onUpdate();
        }

        GMouse.eMouseIcon _mouseIcon = GMouse.eMouseIcon.Default;
        public override bool onHover(int mx, int my)
        {
            int idx;
            this.GetMouseUnder(mx - this.X, my - this.Y, out idx);
            _needToRedraw = true;

            // The scrollbar shows only while the cursor is over the right third of the control.
            if (mx > this.X + this.W * 2 / 3)
                _scrollbar.FadeIn();
            else
                _scrollbar.FadeOut();

            this.Scroll(-(int)(GMouse.scroll()*GScreen.Scale / SCROLL_FACTOR));

            if (idx >= 0)
                {
                    this._mouseIcon = GMouse.eMouseIcon.Interactive;
                    if (this.hookTooltip != null)
                        this.Tooltip = this.hookTooltip(_elements[idx]);
                    // Hover always reports false, so it does not claim the hover event.
                    return false;
                }
            else
                {
                    this.Tooltip = "";
                    this._mouseIcon = GMouse.eMouseIcon.Default;
                }
            

            return false;
        }

        public override GMouse.eMouseIcon MouseIcon
        {
            get
            {
                return _mouseIcon;
            }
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
            if (!this.Enabled)
                return false;

            int idx;
            GetMouseUnder(mx - X, my - Y, out idx);
            if(idx >= 0)
            {
                this.SelectedIdx = idx;
                if (this.evItemClicked != null)
                    this.evItemClicked.Invoke(idx);
            }

            _needToRedraw = true;
            // When enabled, the click is consumed even if no row was hit.
            return true;
        }
        /// <summary>
        /// Returns the first row whose bottom lies below ctrlY; ctrlX is not used. Example: scroll
        /// 10, rowH 20, ctrlY 25 makes row 0 end at 10 and row 1 end at 30, giving idx 1. A point
        /// below the last row gives -1.
        /// </summary>
        protected void GetMouseUnder(int ctrlX, int ctrlY, out int idx)
        {
            idx = -1;

            int y = -_scrollbar.CurrentScroll;
            int rowH = RowHeight.PixelValue;

            for (int i = 0; i < _elements.Count; i++)
            {
                if (y + rowH > ctrlY)
                {
                    idx = i;
                    return;
                }
                y += rowH;
            }
        }

        protected void GetCellRelativeCoords(int ctrlX, int ctrlY, out int cx, out int cy)
        {
            int idx;
            GetMouseUnder(ctrlX, ctrlY, out idx);

            cx = ctrlX;
            // Converts to coordinates inside the hit row: with the example above, cy = 25 + 10 -
            // 20 = 15, which is 15 pixels below row 1's top at y = 10.
            cy = ctrlY + _scrollbar.CurrentScroll - (idx * this.RowHeight.PixelValue);
        }

        public void Refresh()
        {
            this.CalculateListHeight();
            _needToRedraw = true;
        }

        public override void onRender()
        {
            if (!_needToRedraw || !this.Visible || this.W == 0 || this.H == 0)
                return;

            _render.AssertSize(this.W, this.H);

            using (_render.DrawBlock())
            {
                GScreen.Clear(clrBackground);

                int y = -_scrollbar.CurrentScroll;

                int rowH = RowHeight.PixelValue;

                int mouseUnder = -1;
                // The hovered row is found again from the live mouse position, since rendering may
                // run apart from onHover.
                if (_mouseover)
                    GetMouseUnder(GMouse.x - this.X, GMouse.y - this.Y, out mouseUnder);


                for (int i = 0; i < _elements.Count; i++)
                {
                    // Rows that lie entirely above the top edge are skipped.
                    if (y + rowH > 0)
                    {
                        _hookDraw(_elements[i], 0, y, this.W, rowH, i == SelectedIdx, mouseUnder == i);
                    }
                    else if (y > this.H)
                        break;

                    y += rowH;
                }
                
            }
            _needToRedraw = false;
        }

        /// <summary>
        /// Called once per drawn row with its rectangle inside the render target, plus flags for
        /// selection and hover.
        /// </summary>
        public delegate void TemplatedDraw(T element, int x, int y, int w, int h, bool selected, bool hover);
        public delegate string TooltipHandler(T element);

        public override void onDraw()
        {
            if (this.W > 0 && this.H > 0)
                GScreen.Draw(_render, this.X, this.Y, this.W, this.H, 0 , 0, this.W, this.H);
        }
    }
}
