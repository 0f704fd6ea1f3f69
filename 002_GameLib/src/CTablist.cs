/*
 * Draws a horizontal strip of text tabs laid side by side from padLeft, over a background with a
 * line along the bottom. Clicking a tab selects it and raises evTabSelected with the new tab and
 * the previous one. The selected tab is outlined and filled so that it opens into the pane below.
 * Hover tracking is cleared on every update and set again only by onHover, so the highlight
 * vanishes once the cursor leaves.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class CTablist : IInteractiveControl
    {
        public event TabSelected evTabSelected;

        private List<Tab> _tabs = new List<Tab>();

        public int BorderThickness = 3;
        public int padLeft = 6;

        public Color LineColor = new Color(255,255,255);
        public Color BackgroundColor = new Color(70,110,143);
        /// <summary>Fills the unfilled portion of the selected tab</summary>
        public Color PaneColor = new Color(70,110,143);

        public Color HoverColor = colors.mouseoverOverlay;

        public delegate void TabSelected(Tab current, Tab prev);

        public Tab Selected;
        private Tab _mouseoverTab;

        public CTablist(InterfaceManager iface) : base(iface)
        { }

        public Tab Add(string label)
        {
            Tab t = new Tab(label);
            this.Add(t);
            return t;
        }
        public void Add(Tab tab)
        {
            this._tabs.Add(tab);

            // The strip's height grows to the tallest tab added; it is never reduced here.
            if (tab.H > this.H)
                this.H = tab.H;
        }
        public void Clear()
        {
            this._tabs.Clear();
        }
        
        public override bool onLeftClick(int mx, int my)
        {
            // A click outside every tab selects nothing and is reported as unhandled.
            Tab t = GetTabUnder(mx, my);
            if(t != null)
                this.SetSelected(t);
            return t != null;
        }

        public int SelectedIdx
        {
            get
            {
                for (int i = 0; i < _tabs.Count; i++)
                    if (_tabs[i] == this.Selected)
                        return i;
                return -1;
            }
            set
            {
                // Any index outside 0..Count-1, including -1, clears the selection.
                if (value < 0 || value > _tabs.Count - 1)
                    this.SetSelected(null);
                else
                    this.SetSelected(_tabs[value]);
            }
        }
        public override bool onUpdate()
        {
            this._mouseoverTab = null;

            return base.onUpdate();
        }
        public override bool onHover(int mx, int my)
        {
            this._mouseoverTab = this.GetTabUnder(mx, my);

            return base.onHover(mx, my);
        }
        Tab GetTabUnder(int mx, int my)
        {
            if (!this.IsUnderCursor(mx, my))
                return null;

            int x = mx - this.X;
            int rx = this.padLeft;
            foreach(Tab t in _tabs)
            {
                // Both ends are inclusive, so a pixel on a shared edge goes to the earlier tab:
                // with padLeft 6 and a first tab of width 50, x = 56 still hits the first tab.
                if (x >= rx && x <= rx + t.W)
                    return t;
                rx += t.W;
            }
            return null;
        }

        public void SetSelected(Tab tab)
        {
            // Reselecting the current tab still runs both SetAsSelected calls and raises the
            // event, so its width ends up unchanged.
            Tab prev = this.Selected;
            if (this.Selected != null)
                this.Selected.SetAsSelected(false);

            this.Selected = tab;

            if (tab != null)
                tab.SetAsSelected(true);

            if (evTabSelected != null)
                evTabSelected(this.Selected, prev);
        }
        
        public override void onDraw()
        {
            GScreen.DrawRect(this.X, this.Y, this.W, this.H, this.BackgroundColor);

            // The bottom line spans the full width; the selected tab's fill below covers it.
            GScreen.DrawRect(this.X, this.Y + this.H - BorderThickness, this.W, BorderThickness, this.LineColor);

            int x = this.X + this.padLeft;
            foreach(Tab t in _tabs)
            {
                if(t == Selected)
                {
                    // Selected border
                    GScreen.DrawRect(x, this.Y, t.W, this.H, this.LineColor);
                    // fill
                    GScreen.DrawRect(x + this.BorderThickness, 
                        this.Y + this.BorderThickness, 
                        t.W - this.BorderThickness*2, 
                        this.H- this.BorderThickness, 
                        this.PaneColor);
                }
                t.Draw(x, this.Y, t == this.Selected);

                if (t == this._mouseoverTab)
                {
                    // The hover overlay stops above the bottom line.
                    GScreen.DrawRect(x, this.Y, t.W, this.H - this.BorderThickness, this.HoverColor);
                }
                x += t.W;
            }
        }

        /// <summary>
        /// Tab size comes from its label measured in the normal font plus padX and padY on each
        /// side; the parameterless constructor leaves W and H at zero.
        /// </summary>
        public class Tab
        {
            public string Label;
            public int W;
            public int H;

            private int padX = 10;
            private int padY = 5;

            public Tab() { }
            public Tab(string label)
            {
                this.Label = label;
                Position p = font.normal.Measure(label);
                this.W = p.X + padX * 2;
                this.H = p.Y + padY * 2;
            }

            public void SetAsSelected(bool selected)
            {
                // The selected tab is one pixel wider, matching the extra pixel of the bold redraw
                // in Draw.
                if (selected)
                    W += 1;
                else
                    W -= 1;
                this._OnSelectionChanged(selected);
            }
            /// <summary>
            /// Overridable hook, called after the width change, for subclasses that react to
            /// selection.
            /// </summary>
            public virtual void _OnSelectionChanged(bool selected) { }

            public virtual void Draw(int x, int y, bool selected)
            {
                GScreen.DrawString(font.normal, this.Label, x + padX, y + padY, Color.White);

                if (selected)
                    GScreen.DrawString(font.normal, this.Label, x + padX + 1, y + padY, Color.White);
            }
        }
    }
}
