/*
 * Pause screen opened by one player. It pauses the music, builds a menu and per-player info
 * panels, and handles resume and page-flip input in each Update. In multiplayer, each living
 * player gets a flip view of info pages in a screen quadrant; a solo player gets a grid of fixed
 * panels plus Controls and Options entries. Resume, Surrender and Save and Quit check the
 * _alreadyResuming flag. Surrender and Save and Quit go through a confirmation prompt before
 * launching the top menu.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GameLib;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
    [AutoInitialize(AutoInitialize.eLoadBy.MethodInPhase2, "", 1)]
    class SPause : IScene
    {
        PlayerConfig _owner;
        CMenu mnuMain;
        GameConfig _config;
        SGame _game;

        /// <summary>
        /// Holds one flip view per living player in multiplayer. It stays empty in solo, so page
        /// flipping in Update does nothing there.
        /// </summary>
        Dictionary<PlayerConfig, CFlipView> _flippers = new Dictionary<PlayerConfig, CFlipView>();

        /// <summary>
        /// Set once an exit is under way, so later Resume, Quit or Save and Quit calls return
        /// early.
        /// </summary>
        bool _alreadyResuming;

        public SPause(SGame game, GameConfig config, PlayerConfig player)
        {
            _game = game;
            _config = config;
            _owner = player;

            mnuMain = new CMenu(iface, player);
            mnuMain.IgnoreStartButton = true;

            mnuMain.AddOption("RESUME", Resume);
            mnuMain.AddOption("SURRENDER", Quit);

            // Save and Quit is offered only to a solo player in Normal mode once the level is
            // complete.
            if (config.Players.Count == 1 && _game._levelComplete && _game._config.Mode == eGameMode.Normal)
                mnuMain.AddOption("SAVE AND QUIT", SaveAndQuit);

            // The menu width comes from measuring a sample string with an arrow prefix: SURRENDER
            // in multiplayer, SAVE AND QUIT in solo.
            var message = _config.Players.Count> 1 ? " --> SURRENDER" : " --> SAVE AND QUIT";
            mnuMain.Width = g.font.Medium.ScaledMeasureX(message);
            

            var flipwidth = meas.PixelScaled(320);
            var flipheight = meas.PixelScaled(260);

            // Shows the disconnect error as soon as the pause opens; the result is not used here.
            CheckForDisconnectedPlayer();

            if (config.Players.Count > 1)
            {
                for(int i=0;i< config.Players.Count; i++)
                {
                    var pc = config.Players[i];
                    // Quadrant comes from the ID: even IDs go to the right column at 80% and odd
                    // IDs to the left at 20%, while IDs above 2 drop to the lower row at 75%. For
                    // example, ID 3 sits at (20%, 75%) and ID 2 at (80%, 25%).
                    var cx = meas.ScreenWidthPercent(0.2f + (pc.ID%2 == 0 ? 0.6f : 0f) );
                    var cy = meas.ScreenHeightPercent(0.25f + (pc.ID > 2 ? 0.5f : 0f));
                    // Dead players get a static label instead of a flip view and are left out of
                    // _flippers.
                    if(pc.HP>0)
                    {
                        var flip = CreatePlayerControl(pc, cx, cy, flipwidth, flipheight);
                        _flippers.Add(pc, flip);
                    }
                    else
                    {
                        var lbl = new CLabel(iface,"DEAD",g.font.Large,Color.White);
                        layout.CenterOn(lbl, cx, cy);
                        var lbl2 = new CLabel(iface, "pray for victory", g.font.Text, Color.Gray) { Top = meas.RelativeControl(lbl, IBaseControl.eDimension.Bottom) + meas.PixelScaled(4) };
                        layout.CenterOnHorizontally(lbl2, cx);
                    }
                }
                mnuMain.Height = meas.PixelScaled(120);
                layout.CenterOn(mnuMain, meas.ScreenHorizCenter(), meas.ScreenVertMid());

            }
            else
            {
                var soloPlayer = config.Players[0];
                // Panel count is the player info panel plus one each for a primary, a secondary
                // and items, so from 1 to 4. LayoutSingle uses it to pick the grid.
                var counter = 1;
                if (soloPlayer.Primary != null)
                    counter++;
                if (soloPlayer.Secondary != null)
                    counter++;
                if (soloPlayer.ItemCount > 0)
                    counter++;

                var ctl = new CPlayerInfo(iface, soloPlayer);
                LayoutSingle(ctl, 0, counter);
                var cur = 1;
                if (soloPlayer.Primary != null)
                {
                    var ctlPrim = new CWeaponInfo(iface, soloPlayer, soloPlayer.Primary);
                    LayoutSingle(ctlPrim, cur++, counter);
                }
                if (soloPlayer.Secondary != null)
                {
                    var ctlSec = new CWeaponInfo(iface, soloPlayer, soloPlayer.Secondary);
                    LayoutSingle(ctlSec, cur++, counter);
                }
                if (soloPlayer.ItemCount > 0)
                {
                    var ctlItem = new CItemInfo(iface, soloPlayer, soloPlayer.Item, soloPlayer.ItemCount);
                    LayoutSingle(ctlItem, cur++, counter);

                }

                mnuMain.Height = meas.ScreenHeightPercent(.3f);
                mnuMain.Bottom = meas.ScreenBottom() - meas.PixelScaled(20);
                // The deferred RunScene opens the sub-scene with 20-tick cross-fades in and out.
                mnuMain.AddOption("CONTROLS", () => { util.Defer(GSceneManager.RunScene(new SControls(soloPlayer), new STCrossFade(20), new STCrossFade(20))); });
                mnuMain.AddOption("OPTIONS", () => { util.Defer(GSceneManager.RunScene(new SPauseOptions(soloPlayer), new STCrossFade(20), new STCrossFade(20))); });
                layout.CenterHorizontally(mnuMain);
            }

            mnuMain.MoveToFront();

        }

        /// <summary>
        /// Places panel idx of count on a grid. With 1 or 2 panels, all sit at 30% height; with 3
        /// or 4, idx 0 and 1 form a top row at 20% and the rest sit at 50% plus a margin. Even idx
        /// goes left and odd idx goes right, each half a width plus half a margin from center, so
        /// neighbors are one margin apart. A lone panel and the third of three are centered; with
        /// count 3, for example, idx 2 sits centered below the top pair.
        /// </summary>
        private void LayoutSingle(IBaseControl control, int idx, int count)
        {
            var width = meas.PixelScaled(350);
            control.Width = width;
            // Height is 30% of the screen, bounded by the 200 and 350 scaled-pixel limits passed
            // to Constrained.
            control.Height = meas.Constrained(meas.ScreenHeightPercent(0.30f), meas.PixelScaled(200), meas.PixelScaled(350));

            var margin = meas.PixelScaled(10);

            IMeasurement cx;
            IMeasurement cy;
            
            if (count < 3)
                cy = meas.ScreenHeightPercent(.3f);
            else if (idx < 2)
                cy = meas.ScreenHeightPercent(0.2f);
            else
                cy = meas.ScreenHeightPercent(0.5f) + margin;            

            if (count == 1 || (count==3 && idx==2) )
            {
                cx = meas.ScreenHorizCenter();
            }
            else
            {
                if (idx % 2 == 0)
                    cx = meas.ScreenHorizCenter() - width/2f - margin/2f;
                else
                    cx = meas.ScreenHorizCenter() + width/2f + margin/2f;
            }

            layout.CenterOn(control, cx, cy);
            CBorder.MakeWrapAround(iface, control);
        }
        /// <summary>
        /// Builds a flip view whose pages are player info, primary, secondary and item (only those
        /// present), then controls. Update pages through them in that order.
        /// </summary>
        private CFlipView CreatePlayerControl(PlayerConfig config, IMeasurement cx, IMeasurement cy, IMeasurement width, IMeasurement height)
        {
            var flipview = new CFlipView(iface);
            flipview.Width = width;
            flipview.Height = height;
            flipview.clBackground = Color.Black;
            flipview.clBorder = Color.Gray;
            layout.CenterOn(flipview, cx, cy);

            flipview.AddPage(new CPlayerInfo(flipview, config));
            if (config.Primary != null)
                flipview.AddPage(new CWeaponInfo(flipview, config, config.Primary));
            if (config.Secondary != null)
                flipview.AddPage(new CWeaponInfo(flipview, config, config.Secondary));
            if (config.ItemCount > 0)
                flipview.AddPage(new CItemInfo(flipview, config, config.Item, config.ItemCount));

            flipview.AddPage(new CControls(flipview, config, g.font.Text));

            // Controller players get LB and RB icons over the top corners, the same bumpers Update
            // uses to flip pages.
            if (config.UseController)
            {
                var left = new CImage(iface, g.imgs.controller.LB);
                var right = new CImage(iface, g.imgs.controller.RB);

                layout.RelativeToControl(left, flipview, IBaseControl.eDimension.Top, IBaseControl.eDimension.Left, meas.PixelScaled(-5));
                layout.RelativeToControl(right, flipview, IBaseControl.eDimension.Top, IBaseControl.eDimension.Right, meas.PixelScaled(-5));
                left.Width = meas.PixelScaled(40);
                right.Width = meas.PixelScaled(40);
            }

            return flipview;
        }

        /// <summary>
        /// Checks only living controller players; disconnected ends up holding the ID of the last
        /// one whose controller is not connected. Each positive result adds a new error-text
        /// animation and returns true, which lets Resume refuse to close.
        /// </summary>
        private bool CheckForDisconnectedPlayer()
        {
            var disconnected = 0;
            for(int i = 0; i < _config.Players.Count; i++)
            {
                if (_config.Players[i].HP > 0 && _config.Players[i].UseController && !_config.Players[i].Controller.Connected)
                    disconnected = _config.Players[i].ID;
            }
            if (disconnected > 0)
            {
                Animator.AddAnimation(new AErrorText("Controller Disconnected", g.font.Medium, meas.ScreenHorizCenter(), meas.PixelScaled(20)));
            }
            return disconnected > 0;
        }

        public override void _OnInitialize()
        {
            // Music stays paused until Resume resumes it or Save and Quit stops it.
            GMusic.Pause();
        }

        public override void Update()
        {
            // Escape, Start and B are ignored while the menu is disabled, which happens during the
            // Save and Quit prompt.
            if (mnuMain.Enabled && _owner.UseKeyboard && GKeyboard.press(Microsoft.Xna.Framework.Input.Keys.Escape))
                Resume();
            if (mnuMain.Enabled && _owner.UseController && _owner.Controller.WasButtonPressed(eButton.Start, eButton.B))
                Resume();

            // Controller players flip with their own bumpers. Keyboard players all read the same
            // keyboard, so Left/A or Right/D flips every keyboard player's view. The else-if
            // allows at most one flip per view per frame.
            foreach (var fv in _flippers)
            {
                if (fv.Key.UseController)
                {
                    if (fv.Key.Controller.WasButtonPressed(eButton.LBumper))
                        fv.Value.PrevPage();
                    else if (fv.Key.Controller.WasButtonPressed(eButton.RBumper))
                        fv.Value.NextPage();
                }
                else if (fv.Key.UseKeyboard)
                {
                    if (GKeyboard.PressRepeatAny(Microsoft.Xna.Framework.Input.Keys.Left, Microsoft.Xna.Framework.Input.Keys.A))
                        fv.Value.PrevPage();
                    else if (GKeyboard.PressRepeatAny(Microsoft.Xna.Framework.Input.Keys.Right, Microsoft.Xna.Framework.Input.Keys.D))
                        fv.Value.NextPage();
                }

            }

            base.Update();
        }

        private void Resume()
        {
            if (_alreadyResuming)
                return;
            // Resuming is blocked while a living player's controller is disconnected, and the
            // error text is shown again instead.
            if (this.CheckForDisconnectedPlayer())
                return;
            // The flag is set before closing, so repeated presses in later frames do nothing.
            _alreadyResuming = true;
            RequestClose();
            GMusic.Resume();
        }
        private void Quit()
        {
            if (_alreadyResuming)
                return;
            // The task is started without being awaited, so the menu callback returns at once
            // while the prompt runs.
            DoQuit();
        }
        async Task DoQuit()
        {
            string message;
            if (_config.Mode == eGameMode.Normal)
                message = "Are you sure you want to quit? Unsaved progress will be lost.";
            else
                message = "Are you sure you want to quit?";

            if (await SConfirm.AsyncPromptContinue(_owner, message, "Quit", "Cancel"))
            {
                var config = g.CleanupForReturnToMenu(_config);
                // Set only after confirmation, so cancelling leaves the pause menu working.
                _alreadyResuming = true;
                await GSceneManager.Launch(new SMenuTop(config, null) , new STMenuFadeBlack(30));
            }
            
        }
        private void SaveAndQuit()
        {
            // The menu stays disabled while the prompt is open and is re-enabled only on cancel.
            mnuMain.Enabled = false;
            ConfirmSaveQuit();
        }
        async Task ConfirmSaveQuit()
        {
            if (_alreadyResuming)
                return;
            if( await SConfirm.AsyncPromptContinue(_config.Players[0], "You will continue the fight on the next server. Take everything you need.", "Save and Quit","Cancel"))
            {
                // Stores the next floor number, so a save made on floor 3 records 4.
                await g.SaveGame.Save(_config.Players[0], _game._floor + 1);
                _alreadyResuming = true;
                // Music is stopped here rather than resumed, since play does not continue.
                GMusic.Stop();
                await GSceneManager.Launch(new SMenuTop(g.CleanupForReturnToMenu(_config), null), new STMenuFadeBlack(30));    
            }
            else
            {
                mnuMain.Enabled = true;
            }
        }

        /// <summary>
        /// Info page for one weapon: a scrollable flow document laid out 30 scaled pixels inside
        /// the control.
        /// </summary>
        class CWeaponInfo : IMultiControl
        {
            private TWeapon _weap;
            private CFlowDocumentViewer _ctlDoc;
            private PlayerConfig _config;

            public CWeaponInfo(IControlContainer iface, PlayerConfig config, TWeapon weap) : base(iface)
            {
                _config = config;
                _weap = weap;


                var flow = new RWeaponInfo(meas.PixelScaled(120), weap, null);
                _ctlDoc = new CFlowDocumentViewer(this, flow.Expanded);

                g.SetupScroller(_ctlDoc, config, false, true);

                layout.InsideControl(_ctlDoc, this, meas.PixelScaled(30));
            }

            public override bool onUpdate()
            {
                // Mirrors the page's visibility onto the document viewer, so hidden flip pages do
                // not show their viewer.
                _ctlDoc.Visible = this.Visible;
                return base.onUpdate();
            }
        }
        /// <summary>
        /// Same layout as CWeaponInfo, but for the carried item, with its charge count passed into
        /// the document.
        /// </summary>
        class CItemInfo : IMultiControl
        {
            private TAbility _ability;
            private CFlowDocumentViewer _ctlDoc;
            PlayerConfig _config;

            public CItemInfo(IControlContainer iface, PlayerConfig config, TAbility ability, int charges) : base(iface)
            {
                _config = config;
                _ability = ability;

                var flow = new RItemInfo(meas.PixelScaled(120), ability, charges);
                _ctlDoc = new CFlowDocumentViewer(this, flow.Expanded);

                g.SetupScroller(_ctlDoc, config, false, true);

                layout.InsideControl(_ctlDoc, this, meas.PixelScaled(30));
            }

            public override bool onUpdate()
            {
                _ctlDoc.Visible = this.Visible;
                return base.onUpdate();
            }
        }
        /// <summary>
        /// Info page showing the ship image, name and ability description, plus an aim-assist
        /// toggle for controller players.
        /// </summary>
        class CPlayerInfo : IMultiControl
        {
            private PlayerConfig _config;
            private CLabel lblAimAssist;

            public CPlayerInfo(IControlContainer iface, PlayerConfig config) : base(iface)
            {
                _config = config;

                var margin = meas.PixelScaled(20);

                var img = new CImage(this, config.Ship.Image);
                layout.CenterOnControlVertically(img, this);
                // The image is a square a quarter of the panel width, inset one margin from the
                // left edge.
                img.Width = meas.RelativeControl(this, eDimension.Width) / 4f;
                img.Height = img.Width;
                img.Left = meas.RelativeControl(this, eDimension.Left) + margin;
                img.MultiplyColor = config.ShipColor;

                var lblName = new CLabel(this, config.Ship.Name, g.font.Medium);
                layout.InsideControl(lblName, this, IBaseControl.eDimension.Top, meas.PixelScaled(30));
                lblName.Left = meas.RelativeControl(img, eDimension.Right) + margin / 2f;


                var txtDesc = new CTextArea(this, g.font.Text, Color.Gray);
                txtDesc.SetText(config.Ship.AbilityDescription, true);
                layout.RelativeToControl(txtDesc, lblName, eDimension.Bottom);
                txtDesc.Right = meas.RelativeControl(this, eDimension.Right) - margin;

                if (config.UseController)
                {
                    var x = new CImage(this, g.imgs.controller.X);
                    x.Right = meas.RelativeControl(this, eDimension.Right) - margin;
                    x.Bottom = meas.RelativeControl(this, eDimension.Bottom) - margin;



                    // The label exists only for controller players, and onUpdate touches it only
                    // under the same UseController check.
                    lblAimAssist = new CLabel(this, "Aim Assist: " + config.AimAssist, font.normal) { Enabled = false };
                    
                    x.Height = meas.RelativeControl(lblAimAssist, eDimension.Height);
                    layout.RelativeToControl(lblAimAssist, x, eDimension.Left, eDimension.Bottom, -margin/2f);

                }
            }

            public override bool onUpdate()
            {
                if (this.Visible)
                {
                    // A toggles aim assist only while this page is the visible one, so pressing A
                    // on other pages does nothing here.
                    if (_config.UseController && _config.Controller.WasButtonPressed(eButton.A))
                    {
                        _config.ToggleAimAssist();
                        lblAimAssist.Text = "Aim Assist: " + _config.AimAssist;
                    }
                }
                return base.onUpdate();
            }

        }

    }
}
