/*
 * Builds one player's ship-selection panel. It holds a flip view with one page per ship, an
 * input-device icon with a hidden READY label, and either a color button for keyboard users or
 * controller hint labels for everyone else. onUpdate turns controller and keyboard input into page
 * moves, color changes, aim-assist toggles and ready-up. Colors come from a ColorPool passed in by
 * the caller. Ready-up writes the current page's ship into the PlayerConfig and disables the flip
 * view. Unlocked ship pages list their stats as rows of pips and spin the ship image while in
 * view, and locked pages show a grid of changing hex digits.
 */
using GameLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BossRushWin32
{
    class CPlayerSelect : IFrameControl
    {
        /// <summary>
        /// Player settings that this panel reads for input device, color and aim assist, and writes
        /// the chosen ship and color back into.
        /// </summary>
        PlayerConfig _config;
        /// <summary>
        /// Pool supplied by the constructor's caller; ChangeColors returns the current color to it
        /// before taking the next one.
        /// </summary>
        ColorPool _colors;
        CLabel lblAimAssist;
        CLabel lblReady;
        CTextOnlyButton btChangeColor;
        CFlipView<CShipDisplay> ctlFlip;
        /// <summary>
        /// Set only by ReadyUp. Once true, ReadyUp does nothing more, and IncrementShip refuses
        /// page changes while ShowReady is also true.
        /// </summary>
        public bool Ready;
        /// <summary>
        /// Decides whether ReadyUp reveals the READY label; when false, IncrementShip still allows
        /// page changes after the player is ready.
        /// </summary>
        public bool ShowReady = true;

        /// <summary>
        /// Queue of colors shuffled once at construction. Checkout takes from the front and Checkin
        /// appends to the back, so a returned color is handed out again only after every color
        /// ahead of it. Checkout on an empty list throws from the index access.
        /// </summary>
        public class ColorPool
        {
            List<Color> _colors = new List<Color>()
            {
                new Color( 255, 255, 255), // White
                new Color(194, 106, 226), // Purple
                new Color(86, 187, 233), // Blue
                new Color(79, 200, 120), // Green
                new Color(225, 220, 118), // Yellow
                new Color(255, 106, 203), // Pink
                new Color(250, 111, 80), // Orange
                new Color(62, 193, 193), // Light Blue
            };

            public ColorPool()
            {
                util.Shuffle(_colors);
            }

            public Color Checkout()
            {
                var color = _colors[0];
                _colors.RemoveAt(0);
                return color;
            }

            public void Checkin(Color color)
            {
                _colors.Add(color);
            }
        }

        /// <summary>
        /// One page of the flip view. It shows either an unlocked ship's picture, description and
        /// stat pips, or a locked placeholder. The page receives callbacks from the flip view when
        /// it is switched to, switched away from, or slid into view.
        /// </summary>
        public class CShipDisplay : IMultiControl, IFlipViewPage
        {
            CImage imgPlayer;
            public TShip Ship;
            public bool Unlocked;
            IAnimation _anim;

            public CShipDisplay(IControlContainer iface, TShip ship)
                : base(iface)
            {
                Ship = ship;
                var index = TShip.GetShipIndex(ship);
                // A ship is unlocked when the saved progress is at least its index; for example,
                // progress 2 unlocks the ships at indices 0, 1 and 2.
                Unlocked = g.Settings.Progress >= index;

                if (Unlocked)
                {
                    imgPlayer = new CImage(this, ship.Image, true);
                    // The image is half the page's height, its width is set equal to its height so
                    // it is square, and it is centered on the point a quarter of the way across
                    // the page.
                    imgPlayer.Height = meas.RelativeControl(this, IBaseControl.eDimension.Height) / 2f;
                    imgPlayer.Width = meas.RelativeControl(imgPlayer, IBaseControl.eDimension.Height);
                    layout.CenterOnHorizontally(imgPlayer, meas.InsideControlX(this, 0.25f));
                    layout.CenterOnControlVertically(imgPlayer, this);

                    var lblName = new CLabel(this, "Codename: " + ship.Name, g.font.Medium, Color.White);
                    layout.InsideControl(lblName, this, IBaseControl.eDimension.Left, IBaseControl.eDimension.Top, 10, 10);

                    var doc = new FlowDocument();
                    var white = new GameLib.TextStyleClass() { Font = g.font.Text, TextColor = Color.White };
                    var gray = new GameLib.TextStyleClass() { Font = g.font.Text, TextColor = Color.Gray };

                    doc.Add(new GameLib.doc.DivBlock(gray, ship.Description), GameLib.FlowDocument.eHFloat.Left);
                    doc.Add(new GameLib.doc.DivBlock(white, ""), GameLib.FlowDocument.eHFloat.Left);
                    doc.Add(new GameLib.doc.DivBlock(white, ship.AbilityDescription + "\n"), GameLib.FlowDocument.eHFloat.Left);

                    doc.Add(new GameLib.doc.Text(gray, "Speed: "), GameLib.FlowDocument.eHFloat.Left);
                    // Pip count is (Speed - 2) * 5 compared as a float, so any fraction rounds up.
                    // Speed 3.0 gives 5 pips, 2.5 gives 3 (i = 0, 1, 2), and 2.0 or lower gives
                    // none.
                    for (int i = 0; i < (ship.Speed - 2.0f) * 5.0f; i++)
                        doc.Add(new GameLib.doc.Glyph(gray.Font, g.imgs.Pip, ""), GameLib.FlowDocument.eHFloat.Left);
                    doc.Add(new GameLib.doc.LineBreak(), GameLib.FlowDocument.eHFloat.Left);

                    doc.Add(new GameLib.doc.Text(gray, "HP: "), GameLib.FlowDocument.eHFloat.Left);
                    for (int i = 0; i < ship.MaxHP; i++)
                        doc.Add(new GameLib.doc.Glyph(gray.Font, g.imgs.Pip, ""), GameLib.FlowDocument.eHFloat.Left);
                    doc.Add(new GameLib.doc.LineBreak(), GameLib.FlowDocument.eHFloat.Left);

                    doc.Add(new GameLib.doc.Text(gray, "Cooldown: "), GameLib.FlowDocument.eHFloat.Left);
                    // Integer division, so lower cooldowns give more pips: a cooldown of 350 gives
                    // (700 - 350) / 100 = 3 pips, and a cooldown of 700 or more gives none.
                    for (int i = 0; i < (700 - ship.ClassCooldown) / 100; i++)
                        doc.Add(new GameLib.doc.Glyph(gray.Font, g.imgs.Pip, ""), GameLib.FlowDocument.eHFloat.Left);
                    doc.Add(new GameLib.doc.LineBreak(), GameLib.FlowDocument.eHFloat.Left);

                    // The viewer fills the right half of the page, from just below the name label
                    // down to the page's bottom, leaving the left half for the ship image.
                    IBaseControl viewer = new CFlowDocumentViewer(this, doc);
                    viewer.Top = meas.RelativeControl(lblName, IBaseControl.eDimension.Bottom) + 10;
                    viewer.Bottom = meas.RelativeControl(this, IBaseControl.eDimension.Bottom);
                    viewer.Left = meas.Midpoint(meas.RelativeControl(this, IBaseControl.eDimension.Left), meas.RelativeControl(this, IBaseControl.eDimension.Right));
                    viewer.Right = meas.RelativeControl(this, IBaseControl.eDimension.Right);
                }
                else
                {
                    // A locked page creates no imgPlayer, so SetColor and OnSwitchedTo do nothing
                    // on it, and OnSlidIntoView never starts a spin.
                    var lblName = new CLabel(this, ship.Name, g.font.Medium, Color.Gray);
                    layout.InsideControl(lblName, this, IBaseControl.eDimension.Left, IBaseControl.eDimension.Top, 10, 10);

                    var lblToWin = new CLabel(this, "Continue playing to unlock", g.font.Small, Color.Gray);
                    lblToWin.Bottom = meas.RelativeControl(this, IBaseControl.eDimension.Bottom) - 20;
                    layout.CenterOnControlHorizontally(lblToWin, this);

                    var lblEncrypted = new CLabel(this, "ENCRYPTED", g.font.Medium, Color.LightGray);
                    lblEncrypted.Bottom = meas.RelativeControl(lblToWin, IBaseControl.eDimension.Top);
                    layout.CenterOnControlHorizontally(lblEncrypted, this);

                    var stuff = new VHexStuff(this);
                    layout.InsideControl(stuff, this, IBaseControl.eDimension.Width, 20);

                    // The hex grid fills the vertical gap between the name label and the ENCRYPTED
                    // label, with 20 and 10 pixels of margin.
                    stuff.Top = meas.RelativeControl(lblName, IBaseControl.eDimension.Bottom) + 20;
                    stuff.Bottom = meas.RelativeControl(lblEncrypted, IBaseControl.eDimension.Top) - 10;
                }
            }
            /// <summary>
            /// Only pages that have a ship image are tinted; on locked pages the color is ignored.
            /// </summary>
            public void SetColor(Color clr)
            {
                if (imgPlayer != null)
                    imgPlayer.MultiplyColor = clr;
            }

            /// <summary>
            /// Sets the rotation back to 0, so a page shown again starts upright rather than at the
            /// angle it last spun to.
            /// </summary>
            public void OnSwitchedTo()
            {
                if (imgPlayer != null)
                    imgPlayer.Rotation = 0;
            }

            /// <summary>
            /// Stops this page's spin animation, if one was started, when the flip view leaves it.
            /// </summary>
            public void OnSwitchedAway()
            {
                if (_anim != null)
                    _anim.Cancel();
            }

            /// <summary>
            /// Starts a loop that turns the image by one degree for every 3 counts of i, a full
            /// turn at i = 1080. The returned animation is stored in _anim so that OnSwitchedAway
            /// can cancel it and a later slide can replace it.
            /// </summary>
            public void OnSlidIntoView()
            {
                if (Unlocked)
                {
                    var spin = new ALoop((int i) =>
                    {
                        imgPlayer.Rotation = math.DegreesToRadians(i / 3f);
                        return true;
                    });

                    _anim = GetBaseIFace().AnimManager.ReplaceAnimation(_anim, spin);
                }
            }

            /// <summary>
            /// Decorative grid of random bytes drawn as two-digit hex. Every other tick one random
            /// cell may get a new value, and cells that changed recently fade from red toward gray
            /// over 90 ticks.
            /// </summary>
            class VHexStuff : IBaseControl
            {
                Point _inset;
                FontAsset _asset;
                int[] _numbers;
                int[] _updateTick;
                int _rows, _cols;
                Position _cellSize;
                int _pad;

                public VHexStuff(IControlContainer parent)
                    : base(parent)
                {
                    _asset = g.font.Small;
                }

                /// <summary>
                /// Sizes the grid from the font. Each cell is the width of "AA", with one space of
                /// padding between columns. For example, with W = 200, a cell of 20×10 and a pad of
                /// 5, cols = 200 / 25 = 8 and insetX = (200 - 160 - 35) / 2 = 2.
                /// </summary>
                public override void onLayoutChildren()
                {
                    _cellSize = _asset.Measure("AA");
                    _pad = _asset.Measure(" ").X;
                    _cols = W / (_cellSize.X + _pad);
                    _rows = H / _cellSize.Y;

                    var insetX = (W - _cols * _cellSize.X - (_cols - 1) * _pad) / 2;
                    var insetY = (H - _rows * _cellSize.Y) / 2;
                    _inset = new Point(insetX, insetY);

                    var entries = _rows * _cols;
                    // Both arrays are reallocated on every layout pass, which re-rolls every value
                    // and resets every cell's last-change tick to 0.
                    _numbers = new int[entries];
                    _updateTick = new int[entries];

                    for (int i = 0; i < entries; i++)
                        _numbers[i] = g.rand.Next(256);
                }

                public override bool onUpdate()
                {
                    var tick = GameLib.GameEngine.Tick;

                    if (tick % 2 == 0)
                    {
                        var random = g.rand.Next(_rows * _cols);
                        // A cell changes only if its last change was more than 90 ticks ago, the
                        // same span as the red-to-gray fade, so a cell has finished fading before
                        // its value changes again.
                        if (_updateTick[random] < tick - 90)
                        {
                            _numbers[random] = g.rand.Next(256);
                            _updateTick[random] = tick;
                        }
                    }

                    return base.onUpdate();
                }

                public override void onDraw()
                {
                    var hex = "0123456789ABCDEF";
                    var tick = GameLib.GameEngine.Tick;

                    for (int j = 0; j < _cols; j++)
                    {
                        for (int i = 0; i < _rows; i++)
                        {
                            // Cells are stored column by column (j * _rows + i), matching the
                            // _rows * _cols entries allocated in onLayoutChildren.
                            var index = j * _rows + i;
                            var value = _numbers[index];
                            // The high nibble picks the first digit and the low nibble the second;
                            // for example, 171 gives 171 / 16 = 10 and 171 % 16 = 11, which is
                            // "AB".
                            var digit = hex[value / 16].ToString() + hex[value % 16];

                            var elapsed = tick - _updateTick[index];
                            // Color comes from the ticks since the cell last changed, faded
                            // between red and gray over a span of 90 ticks.
                            var clr = math.Fade(Color.Red, Color.Gray, elapsed, 90);

                            // The cell offset, the centering inset and the padding between columns
                            // are added to the control's own X and Y.
                            var x = j * _cellSize.X + _inset.X + _pad * j + X;
                            var y = i * _cellSize.Y + _inset.Y + Y;

                            GameLib.GScreen.DrawString(_asset, digit, x, y, clr);
                        }
                    }
                }
            }
        }

        public CPlayerSelect(InterfaceManager iface, PlayerConfig config, ColorPool pool, bool multiplayer)
            : base(iface)
        {
            _config = config;
            _colors = pool;
            clBackground = Color.White * 0.15f;
            showBorder = false;

            ctlFlip = new CFlipView<CShipDisplay>(this);

            // The device icon and READY label exist only in multiplayer or when a controller is
            // plugged in; otherwise lblReady stays null.
            if (multiplayer || GGamepad.AnyControllersPluggedIn)
            {
                var theImg = _config.UseController ? g.imgs.inputs.Controller : g.imgs.inputs.Keyboard;
                var imgDevice = new CImage(this, theImg);
                if (_config.UseController)
                    imgDevice.Tooltip = "Using controller " + _config.Controller.Index;
                else
                    imgDevice.Tooltip = "Using mouse/keyboard controls";

                layout.InsideControl(imgDevice, this, IBaseControl.eDimension.Top, IBaseControl.eDimension.Right, 5, -10);

                // Add this only after the img is locked in
                lblReady = new CLabel(this, "READY", g.font.Medium);
                lblReady.Visible = false;
                // The icon takes the READY label's height and then copies its own height into its
                // width, which keeps it square at text size.
                imgDevice.Height = meas.RelativeControl(lblReady, IBaseControl.eDimension.Height);
                imgDevice.Width = meas.RelativeControl(imgDevice, IBaseControl.eDimension.Height); // Square
                // READY sits against the icon's left edge, aligned with its top.
                layout.RelativeToControl(lblReady, imgDevice, IBaseControl.eDimension.Left, IBaseControl.eDimension.Top);
            }

            ctlFlip.showBorder = false;
            ctlFlip.clBackground = Color.Transparent;
            // One page per ship that TShip.Unlocked returns, each tinted with the player's current
            // color before it is added.
            foreach (var ship in TShip.Unlocked())
            {
                var display = new CShipDisplay(ctlFlip, ship);
                display.SetColor(_config.ShipColor);
                ctlFlip.AddPage(display);
            }
            layout.InsideControl(ctlFlip, this);

            // Keyboard users get a clickable color button. Everyone else gets arrow and
            // controller-button hints, and the flip view's own arrow buttons are hidden.
            if (_config.UseKeyboard)
            {
                btChangeColor = new CTextOnlyButton(this, "Change Color", GameLib.font.normal);
                layout.InsideControl(btChangeColor, this, IBaseControl.eDimension.Left, IBaseControl.eDimension.Bottom, 10, -5);
                btChangeColor.evClick += ChangeColors;
            }
            else
            {
                var left = new CLabel(this, "<", g.font.Medium);
                layout.InsideControl(left, this, IBaseControl.eDimension.Left, IBaseControl.eDimension.Bottom, 10, -5);

                var right = new CLabel(this, ">", g.font.Medium);
                layout.InsideControl(right, this, IBaseControl.eDimension.Right, IBaseControl.eDimension.Bottom, -10, -5);

                ctlFlip.ShowArrowButtons = false;

                var colorLbl = new CLabel(this, "Color", g.font.Text);
                layout.RelativeToControl(colorLbl, left, IBaseControl.eDimension.Right, IBaseControl.eDimension.Bottom, 10);

                var controllerY = new CImage(this, g.imgs.controller.Y);
                layout.RelativeToControl(controllerY, colorLbl, IBaseControl.eDimension.Right, IBaseControl.eDimension.Height, 10);

                var controllerX = new CImage(this, g.imgs.controller.X);
                layout.RelativeToControl(controllerX, right, IBaseControl.eDimension.Left, IBaseControl.eDimension.Bottom, -10);
                controllerX.Height = meas.RelativeControl(controllerY, IBaseControl.eDimension.Height);

                // lblAimAssist is created only in this non-keyboard branch; the X-button handler
                // in onUpdate rewrites its text.
                lblAimAssist = new CLabel(this, "Aim Assist: " + config.AimAssist.ToString(), GameLib.font.normal);
                lblAimAssist.Enabled = false;
                layout.RelativeToControl(lblAimAssist, controllerX, IBaseControl.eDimension.Left, IBaseControl.eDimension.Bottom, -10);
            }
        }

        /// <summary>
        /// The controller and keyboard are both polled each update. Only the controller can change
        /// color by button, toggle aim assist or ready up here; keyboard users change color through
        /// the button's click event.
        /// </summary>
        public override bool onUpdate()
        {
            if (_config.UseController)
            {
                if (_config.Controller.WasButtonPressed(eButton.Y))
                    ChangeColors();

                // A left or right menu movement moves one page back or forward.
                var direction = _config.Controller.CheckMenuMovement();
                if (direction == ePadMenuDirection.Left)
                    IncrementShip(false);
                if (direction == ePadMenuDirection.Right)
                    IncrementShip(true);

                if (_config.Controller.WasButtonPressed(eButton.X))
                {
                    _config.ToggleAimAssist();
                    lblAimAssist.Text = "Aim Assist: " + _config.AimAssist.ToString();
                }

                if (_config.Controller.WasButtonPressed(eButton.Start))
                    ReadyUp();
            }

            if (_config.UseKeyboard)
            {
                if (GKeyboard.press(Keys.Left) || GKeyboard.press(Keys.A))
                    IncrementShip(false);
                if (GKeyboard.press(Keys.Right) || GKeyboard.press(Keys.D))
                    IncrementShip(true);
            }

            return base.onUpdate();
        }

        /// <summary>
        /// Any running flip animation is completed before the current page is checked and read
        /// below.
        /// </summary>
        private void ReadyUp()
        {
            if (Ready)
                return;

            ctlFlip.CompleteAnimation();

            // Locked ships can't play!
            if (!Unlocked)
                return;

            // The choice is written into the config only at this point; moving between pages alone
            // does not change the config's ship.
            _config.SetShip(GetShip());

            Ready = true;
            // Lock everything down
            ctlFlip.Enabled = false;
            lblReady.Visible = ShowReady;
        }

        /// <summary>
        /// Ship on the flip view's current page.
        /// </summary>
        public TShip GetShip()
        {
            return ctlFlip.CurrentPage().Ship;
        }

        /// <summary>
        /// Whether the flip view's current page is an unlocked ship, as computed when that page was
        /// built.
        /// </summary>
        public bool Unlocked
        {
            get
            {
                return ctlFlip.CurrentPage().Unlocked;
            }
        }

        /// <summary>
        /// Page changes are blocked only when the player is both ready and ShowReady is set.
        /// </summary>
        void IncrementShip(bool forward)
        {
            // Can't switch the ship after the player is ready
            if (Ready && ShowReady)
                return;

            if (forward)
                ctlFlip.NextPage();
            else
                ctlFlip.PrevPage();

            // The color button is hidden on locked pages, which have no image to tint.
            if (btChangeColor != null)
                btChangeColor.Visible = Unlocked;
        }

        /// <summary>
        /// Check-in happens before checkout, so a pool that was empty still yields a color, namely
        /// the current one returned. For example, with pool [Blue, Green] and current White, the
        /// pool becomes [Blue, Green, White], Blue is taken, and [Green, White] is left.
        /// </summary>
        void ChangeColors()
        {
            _colors.Checkin(_config.ShipColor);
            _config.ShipColor = _colors.Checkout();

            // Let all the pages change color
            foreach (var page in ctlFlip.Pages())
                page.SetColor(_config.ShipColor);
        }
    }
}
