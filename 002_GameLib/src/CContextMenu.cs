/*
 * A popup menu that stays hidden until shown at a point, lays its list inside itself with padding,
 * and closes on an outside click of either mouse button or on Escape. It reports itself under the
 * cursor at every position. It still blocks pass-through of interactions only where the mouse is
 * over its real bounds, which base.IsUnderCursor tests. ShowAt picks which edges to anchor so the
 * menu opens away from the right and bottom screen margins. Hiding after a dismissal is deferred
 * through BaseAnimator.Postpone rather than applied at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;

namespace GameLib {
    public class CContextMenu : CMenu {
        /// <summary>
        /// Draws the title flush at x in button text color, with no "&gt; " marker or indent,
        /// unlike the base MenuItem.
        /// </summary>
        public class ContextMenuItem : MenuItem {
            public ContextMenuItem(CMenu menu, ScaledFont font, string title, Action callback, string tooltip = "") :
                base(menu, font, title, callback, tooltip) { }

            public override void _MenuItemDraw(int x, int y, bool mouseover, bool focused) {
                Color text;
                if (mouseover) {
                    text = _menu.Theme.MouseoverText;
                }
                else
                    text = _menu.Theme.ButtonText;

                GScreen.DrawString(_font, _title, x, y, text);
            }
        }
        /// <summary>
        /// A separator row with no callback that draws a short horizontal line in the menu's button
        /// text color.
        /// </summary>
        public class SpacerMenuItem : IListItem {
            private CMenu _menu;

            public SpacerMenuItem(CMenu menu) {
                _menu = menu;
            }

            public override void AfterWidthChanged()
            {
                base.AfterWidthChanged();
                // Height is reset whenever the width changes, so the row stays 10 scaled pixels
                // tall.
                this.H = GScreen.GetScaledPixelDim(10);
            }

            public override void Draw(int x, int y, bool mouseover) {
                // The line is offset by half the row height from the left and top and spans a
                // third of the row; with H=10 and W=150 it starts at x+5, y+5 and is 50 pixels
                // wide.
                int lineMid = H / 2;
                GScreen.DrawRect(x + lineMid, y + lineMid, W / 3, 1, _menu.Theme.ButtonText);
            }
        }

        public CContextMenu(IControlContainer iface, IMeasurement pad = null) : base(iface) {
            // Padding defaults to 10 pixels around the list on every side.
            if (pad == null) pad = meas.Pixel(10);

            layout.InsideControl(liMenu, this, pad);
            // Bound to the list's child-height measurement plus padding above and below, so the
            // popup grows with its options.
            this.Height = ChildHeight + pad * 2;
            liMenu.clrBackground.Override = GTheme.Global.PopupFill;
            Visible = false;
        }

        public override void ApplyTheme(ref OTheme theme) {
            base.ApplyTheme(ref theme);
            // The list background follows the new theme's popup fill only once the control has
            // been initialized.
            if (_initialized)
                liMenu.clrBackground.Override = theme.PopupFill;
        }

        public override void onDraw() {
            GScreen.DrawRect(X, Y, W, H, Theme.PopupFill, Theme.PopupBorder);
            base.onDraw();
        }

        public override void AddOption(ScaledFont font, string label, Action callback, string tooltip = "") {
            var item = new ContextMenuItem(this, font, label, callback, tooltip);
            AddOption(item);
        }
        public void AddSpacer() {
            var item = new SpacerMenuItem(this);
            AddOption(item);
        }

        public override bool IsUnderCursor(int mx, int my) {
            return true;
        }

        public override bool PreventInteractionPassThrough(int mx, int my, InterfaceManager.Interaction action) {
            return base.IsUnderCursor(mx, my) && base.PreventInteractionPassThrough(mx, my, action);
        }

        public override bool onUpdate() {
            if (Visible) {
                // A click of either button outside the real bounds closes the menu, while clicks
                // inside are left to the list items.
                if (GMouse.click() || GMouse.rClick())
                    if (!base.IsUnderCursor(GMouse.x, GMouse.y))
                        Dismiss();
                if (GKeyboard.press(Keys.Escape))
                    Dismiss();
            }
            return base.onUpdate();
        }

        public void Dismiss() {
            BaseAnimator.Postpone(1, () => { Visible = false; });
        }

        public void ShowAtMouse(IMeasurement pad = null) {
            ShowAt(meas.Pixel(GMouse.x), meas.Pixel(GMouse.y), pad);
        }

        public void ShowAt(IMeasurement x, IMeasurement y, IMeasurement pad = null) {
            if (pad == null) pad = meas.Pixel(0);
            // All four anchors are cleared first so the previous placement cannot combine with the
            // new one.
            this.Left = null;
            this.Right = null;
            this.Top = null;
            this.Bottom = null;
            // With a screen 800 wide and W=200 the threshold is 800-200-100=500: x=300 anchors the
            // left edge at x+pad, and x=600 anchors the right edge at x-pad so the menu opens
            // leftward.
            if (x.PixelValue < GScreen.width - W - GScreen.width / 8)
                Left = x + pad;
            else
                Right = x - pad;

            // Same choice vertically with a sixteenth-of-height margin: low on screen, the bottom
            // edge is anchored and the menu opens upward.
            if (y.PixelValue < GScreen.height - H - GScreen.height / 16)
                Top = y + pad;
            else
                Bottom = y - pad;
            
            Show();
        }

        public void Show() {
            Visible = true;
        }
        public void Hide() {
            Visible = false;
        }
        public void Toggle() {
            Visible = !Visible;
        }
    }
}
