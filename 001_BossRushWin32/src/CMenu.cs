/*
 * A vertical menu of labelled options, each tied to an Action, built on a list view that fills
 * this control. Each update reads whichever input sources the player config enables. Controller
 * up/down or the W/S and arrow keys move the selection with a sound. A, Start (unless
 * IgnoreStartButton is set), Enter or Space run the selected item's callback, and clicking an item
 * runs it too. Items draw as text with a rotated triangle marker beside the selected or hovered
 * entry.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace BossRushWin32
{
    class CMenu : IMultiControl
    {
        private CListView liMenu;
        private PlayerConfig _player;

        /// <summary>
        /// Set to ignore Start only; A still confirms.
        /// </summary>
        public bool IgnoreStartButton = false;

        public ScaledFont Font = g.font.Medium;

        public CMenu(IControlContainer iface, PlayerConfig player) : base(iface)
        {
            _player = player;
            liMenu = new CListView(this);
            layout.InsideControl(liMenu, this);

            // Transparent so whatever lies behind the menu shows through.
            liMenu.clrBackground.Override = Color.Transparent;
        }

        public override void Initialize()
        {
            base.Initialize();
            // A controller has no pointer, so an item must be selected before the pad can confirm
            // one. An existing selection (index 0 or more) is kept.
            if (_player.UseController)
            {
                // select the first item
                if (liMenu.SelectedIdx < 0)
                {
                    liMenu.SelectNext();
                }
            }
        }

        public override bool onUpdate()
        {
            if (_player.UseController)
            {
                var move = _player.Controller.CheckMenuMovement();
                // Down is checked first, then up, then confirm, so a movement on the same update
                // stops a confirm from being handled.
                if (move == ePadMenuDirection.Down)
                {
                    SelectNext();
                }
                else if (move == ePadMenuDirection.Up)
                {
                    SelectPrev();
                }
                else if (liMenu.Selected != null)
                {
                    if ((_player.Controller.WasButtonPressed(eButton.Start) && !IgnoreStartButton) || _player.Controller.WasButtonPressed(eButton.A))
                    {
                        (liMenu.Selected as MenuItem).Callback();
                    }
                }
            }
            // Keyboard input is handled separately from the controller, so both can act in one
            // update when both are enabled.
            if (_player.UseKeyboard)
            {
                if (GKeyboard.PressAny(Microsoft.Xna.Framework.Input.Keys.W, Microsoft.Xna.Framework.Input.Keys.Up))
                {
                    SelectPrev();
                } else if (GKeyboard.PressAny(Microsoft.Xna.Framework.Input.Keys.S, Microsoft.Xna.Framework.Input.Keys.Down))
                {
                    SelectNext();
                } else if (liMenu.Selected != null && GKeyboard.PressAny(Microsoft.Xna.Framework.Input.Keys.Enter, Microsoft.Xna.Framework.Input.Keys.Space))
                {
                    (liMenu.Selected as MenuItem).Callback();
                }
            }
            return base.onUpdate();
        }

        private void SelectNext()
        {
            GSound.Play(SMainMenu.sndMove);
            liMenu.SelectNext();
        }

        private void SelectPrev()
        {
            GSound.Play(SMainMenu.sndMove);
            liMenu.SelectPrev();
        }

        /// <summary>
        /// Sets the index directly, without the move sound.
        /// </summary>
        public void SelectIdx(int idx)
        {
            liMenu.SelectedIdx = idx;
        }

        public void AddOption(string label, Action callback)
        {
            MenuItem item = new MenuItem(label, callback, Font);
            liMenu.Add(item);
        }

        /// <summary>
        /// The setter does not measure again, so the item's height stays at the size measured for
        /// its old label until the next OnScale.
        /// </summary>
        public void UpdateOption(int idx, string label)
        {
            (liMenu.GetItem(idx) as MenuItem).Text = label;
        }

        class MenuItem : IListItem
        {
            public Action Callback;
            private string _title;
            private ScaledFont _font;
            public MenuItem(string title, Action callback, ScaledFont font)
            {
                _title = title;
                Callback = callback;
                _font = font;
                SizeForText();
            }

            public override void OnScale(float scale)
            {
                SizeForText();
            }

            private void SizeForText()
            {
                // Height is the text height plus 8 units scaled to the screen, e.g. 32 + 8 = 40 at
                // scale 1.
                H = _font.Measure(_title).Y + (int) (GScreen.Scale * 8);
            }

            public override void OnClick(int mx, int my)
            {
                base.OnClick(mx, my);
                Callback();
            }

            public string Text
            {
                get => _title;
                set
                {
                    _title = value;
                }
            }

            public override void Draw(int x, int y, bool mouseover)
            {
                Color Tc;
                if (mouseover)
                {
                    Tc = Color.Goldenrod;
                } else
                {
                    Tc = Color.White;
                }
                var triangle = TShip.imgTriangle;
                // Scales the triangle to the item height minus 16 scaled units. With H 40, scale 1
                // and a triangle 24 wide, tscale = 24 / 24 = 1 and adj = 12, so text starts at x +
                // 28.
                float tscale = (H - GScreen.Scale * 16) * 1f / triangle.Width;
                int adj = (int)(triangle.Width * tscale) / 2;
                GScreen.DrawString(_font, _title, x + (adj*2) + 4, y, Tc);
                if (Selected || mouseover)
                {
                    // The marker is drawn rotated 90 degrees, at half height, adj pixels from the
                    // left edge.
                    GScreen.Draw(triangle, x + adj, y + this.H / 2, Tc, 1.0f, tscale, GameLib.math.DegreesToRadians(90));
                }
            }
        }
    }
}
