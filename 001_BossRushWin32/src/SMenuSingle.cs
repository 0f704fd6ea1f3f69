/*
 * Single-player setup screen, with a ship selector on the left, the single-player score table on
 * the right, and Back and Launch buttons along the bottom of the safe area. Update polls the
 * controller each frame, hides the scores when the panel is too narrow, and enables Launch only
 * while the chosen ship is unlocked. Launching resets the leader, builds a one-player GameConfig,
 * shuffles the boss songs and defers loading the game scene. Backing out pans up to the top menu.
 */
using GameLib;
using System;
using System.Linq;

namespace BossRushWin32 {
    class SMenuSingle : SMenu {
        CButton btBack;
        CButton btLaunch;
        CPlayerSelect ctlPlayer;
        /// <summary>
        /// The player's colour is checked out of this pool before the selector, which is handed the
        /// same pool, is built.
        /// </summary>
        CPlayerSelect.ColorPool ShipColors = new CPlayerSelect.ColorPool();
        CHighScores ctlHighScores;
        CLabel lblScores;

        public SMenuSingle(PlayerConfig player) : base(player) {
            btBack = new CTextOnlyButton(iface, "Back", g.font.Medium);
            btBack.Left = meas.ScreenSafe.Left();
            btBack.Bottom = meas.ScreenSafe.Bottom();
            btBack.AddKeyHandler(Microsoft.Xna.Framework.Input.Keys.Escape);
            btBack.AddKeyHandler(Microsoft.Xna.Framework.Input.Keys.Back);
            btBack.evClick += BtBack_evClick;
            if (player.UseController) {
                g.AddControllerIcon(btBack, g.imgs.controller.B, IBaseControl.eDimension.Right);
            }

            btLaunch = new CTextOnlyButton(iface, "Launch", g.font.Medium);
            btLaunch.Right = meas.ScreenSafe.Right();
            btLaunch.Bottom = meas.ScreenSafe.Bottom();
            btLaunch.AddKeyHandler(Microsoft.Xna.Framework.Input.Keys.Enter);
            btLaunch.evClick += btLaunch_evClick;
            if (player.UseController) {
                g.AddControllerIcon(btLaunch, g.imgs.controller.Start, IBaseControl.eDimension.Left);
            }
            player.ShipColor = ShipColors.Checkout();

            ctlPlayer = new CPlayerSelect(iface, player, ShipColors, false);
            ctlPlayer.ShowReady = false;
            // With a single player, the ready state is set on and its display is hidden.
            ctlPlayer.Ready = true;
            ctlPlayer.Width = meas.ScreenWidthPercent(0.4f);
            ctlPlayer.Height = meas.ScreenWidthPercent(0.30f);
            layout.CenterOnVertically(ctlPlayer, meas.ScreenVertMid());
            ctlPlayer.Left = meas.ScreenSafe.Left();

            HighScores scores = new HighScores();
            ctlHighScores = new CHighScores( iface, scores.SinglePlayer, player);
            layout.CenterOnVertically(ctlHighScores, meas.ScreenVertMid());
            ctlHighScores.Left = meas.RelativeControl(ctlPlayer, IBaseControl.eDimension.Right) + 40;
            ctlHighScores.Right = meas.ScreenSafe.Right();
            // The scores panel takes its height from the selector, so both stay the same size.
            ctlHighScores.Height = meas.RelativeControl(ctlPlayer, IBaseControl.eDimension.Height);

            lblScores = new CLabel(iface, "High Scores", g.font.Medium );
            layout.RelativeToControl( lblScores, ctlHighScores, IBaseControl.eDimension.Top, IBaseControl.eDimension.Left, -5, 5);
            
            CLabel lblBots = new CLabel(iface, "Select Bot", g.font.Medium);
            layout.RelativeToControl(lblBots, ctlPlayer, IBaseControl.eDimension.Top, IBaseControl.eDimension.Left, -5, 5);

            VisualOffset = new Microsoft.Xna.Framework.Vector2(1, 1);


        }

        public override Microsoft.Xna.Framework.Color clrBackground {
            get {
                return new Microsoft.Xna.Framework.Color(43, 28, 0);
            }
        }

        public override void Update() {
            base.Update();
            // The scores are hidden when the panel is narrower than 400 scaled units; at a scale
            // of 1.5 that means less than 600 wide. The heading follows.
            ctlHighScores.Visible = ctlHighScores.W > GScreen.Scale * 400;
            lblScores.Visible = ctlHighScores.Visible;
            if ( _leader.UseController ) {
                // Y or Start launches, and Launch itself checks Unlocked again, so a press on a
                // locked ship does nothing.
                if (_leader.Controller.WasButtonPressed( eButton.Y, eButton.Start) ) {
                    Launch();
                } else if ( _leader.Controller.WasButtonPressed( eButton.B, eButton.Back ) ) {
                    BackOut();
                }
            }
            // Launch is enabled again each frame from the selector's current unlock state.
            btLaunch.Enabled = ctlPlayer.Unlocked;
        }

        void btLaunch_evClick() {
            Launch();
        }

        void Launch() {
            if (!ctlPlayer.Unlocked) {
                return;
            }

            GameConfig conf = new GameConfig();
            _leader.Reset();
            _leader.SetShip(ctlPlayer.GetShip());
            conf.Players.Add(_leader);
            GMusic.Stop();
            // bag of songs
            util.Shuffle(GMusic.BossSongs.Bag);

            GSound.Play( SMainMenu.sndLaunch );
            // Clearing the save data and loading the game scene run inside the deferred callback,
            // after the launch sound has been started.
            util.Defer(async () => {
                g.SaveGame.Clear();
                await LoadAndGo(new SGame(1, conf));
            });
        }

        void BtBack_evClick() {
            BackOut();
        }

        void BackOut() {
            StartSwitchTo(new SMenuTop(_leader, this), STPan.ePanDir.Up);
        }
    }
}
