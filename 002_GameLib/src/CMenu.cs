/*
 * A vertical menu built on a list view that fills the control, where each option is a list item
 * that runs its callback when clicked and then clears its own selection. MenuItem sizes itself
 * from its title text and draws a "> " marker when focused or hovered. DocumentMenuItem wraps a
 * flow document, takes its size from the document and shows the document's tooltip under the
 * cursor. Subclasses change item drawing through _MenuItemDraw and item creation through the
 * virtual text AddOption. The menu's height is bound to the list's child height.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace GameLib {
    public class CMenu : IMultiControl {
        public class MenuItem : IListItem {
            protected string _title;
            protected CMenu _menu;
            protected ScaledFont _font;

            public MenuItem(CMenu menu, ScaledFont font, string title, Action callback, string tooltip = "") {
                _menu = menu;
                _font = font;
                _title = title;
                Callback = callback;
                SizeForText();
                Tooltip = tooltip;
            }

            public override void OnScale(float scale) {
                SizeForText();
            }

            private void SizeForText() {
                // Height is 1.2 times the measured text height, so text 20 pixels tall gives a
                // 24-pixel row; OnScale recomputes it after a scale change.
                H = (int)(_font.Measure(_title).Y * 1.2f);
            }

            public override void OnClick(int mx, int my) {
                base.OnClick(mx, my);
                Callback();
                // Selection is cleared after the callback so the item does not stay highlighted
                // after being chosen.
                Selected = false;
            }

            public string Text {
                get { return _title; }
                set { _title = value; }
            }

            /// <summary>
            /// Sealed so subclasses change appearance only through _MenuItemDraw, which receives
            /// Selected as the focus flag.
            /// </summary>
            public sealed override void Draw(int x, int y, bool mouseover) {
                _MenuItemDraw(x, y, mouseover, Selected);
            }

            public virtual void _MenuItemDraw(int x, int y, bool mouseover, bool focused) {
                Color text;
                if (mouseover) {
                    text = _menu.Theme.MouseoverText;
                }
                else
                    text = _menu.Theme.Label;
                // The title is always indented by the width of "> ", so titles line up whether or
                // not the marker is drawn.
                int pad = _font.Measure("> ").X;
                GScreen.DrawString(_font, _title, x + pad, y, text);
                if (focused || mouseover)
                    GScreen.DrawString(_font, ">", x, y, text);
            }

            public Action Callback;
        }

        internal class DocumentMenuItem : IListItem {
            public DocumentMenuItem(FlowDocument doc, Action callback) {
                _doc = doc;
                Callback = callback;
                // Resizes the item each time the document reports a resize, keeping the list row
                // the same size as the document.
                _doc.evResized += () => SizeForText();
            }

            public override void OnScale(float scale) {
                // The document is laid out first if needed, so the size copied next reflects the
                // new scale.
                _doc.LayoutIfDirty();
                SizeForText();
            }

            private void SizeForText() {
                this.W = _doc.W;
                this.H = _doc.H;
            }

            public override void OnHover(int mx, int my) {
                // The tooltip is refreshed on every hover from whatever part of the document lies
                // under the cursor.
                Tooltip = _doc.GetTooltipUnder(mx, my);
                base.OnHover(mx, my);
            }

            public override void OnClick(int mx, int my) {
                base.OnClick(mx, my);
                Callback();
                Selected = false;
            }

            public override void Draw(int x, int y, bool mouseover) {
                if (mouseover)
                {
                    // Hover highlight is a 20% white overlay drawn beneath the document.
                    GScreen.DrawRect(x, y, W, H, Color.White * 0.2f);
                }
                _doc.Draw(x, y);
            }

            private Action Callback;
            private FlowDocument _doc;
        }

        public CMenu(IControlContainer iface) : base(iface) {
            liMenu = new CListView(this);
            layout.InsideControl(liMenu, this);

            // Height is bound to the list's child-height measurement, so the menu follows the
            // total height of its items.
            this.Height = ChildHeight;
        }

        public override bool onUpdate() {
            return base.onUpdate();
        }

        void SelectNext() {
            liMenu.SelectNext(true);
        }

        void SelectPrev() {
            liMenu.SelectPrev(true);
        }

        public void SelectIdx(int idx) {
            liMenu.SelectedIdx = idx;
        }


        /// <summary>
        /// Virtual so a subclass can build a different item type for the same call, as the context
        /// menu does.
        /// </summary>
        public virtual void AddOption(ScaledFont font, string label, Action callback, string tooltip = "") {
            var item = new MenuItem(this, font, label, callback, tooltip);
            AddOption(item);
        }

        public void AddOption(FlowDocument doc, Action callback) {
            liMenu.Add(new DocumentMenuItem(doc, callback));
        }

        public void AddOption(MenuItem item) {
            liMenu.Add(item);
        }

        /// <summary>
        /// Protected overload that takes any list item, such as separator rows, not only menu
        /// items.
        /// </summary>
        protected void AddOption(IListItem item) {
            liMenu.Add(item);
        }

        public void Clear() {
            liMenu.Clear();
        }
        
        public Color clrBackground {
            get { return liMenu.clrBackground; }
            // The getter returns the list's background as it stands, while the setter writes only
            // the override slot.
            set { liMenu.clrBackground.Override = value; }
        }
        
        public IMeasurement ChildHeight { get { return liMenu.ChildHeight; } }

        protected CListView liMenu;
    }
}
