/*
 * Runs the co-op lobby where 2–4 players join before launching a game. The menu's player is added
 * first. Gamepads other than that player's are unassigned, so pressing Start on them raises
 * `GGamepad_NewPlayerJoined`, which adds a player and a `CPlayerSelect`. `TryLaunch` needs at
 * least two selectors, all of them ready. Before it loads `SGame`, it clears the save and
 * unsubscribes from join events. Going back clears the joined players' controllers and also
 * unsubscribes.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BossRushWin32
{
    class SMenuCoop : SMenu, IListenForPlayerJoin
    {
        /// <summary>
        /// Holds the joined players in order; index 0 is the menu's player, added in the
        /// constructor.
        /// </summary>
        private GameConfig _gameConf;

        private CButton btBack;
        private CButton btLaunch;
        private LGrid panePlayers;

        private List<CPlayerSelect> _selectors = new List<CPlayerSelect>();
        /// <summary>
        /// Each added player checks out a ship colour from this pool, which is also passed to its
        /// selector.
        /// </summary>
        private CPlayerSelect.ColorPool ShipColors = new CPlayerSelect.ColorPool();

        private CLabel lblPressStart;

        /// <summary>
        /// These flags make a repeated launch attempt show a second, more specific hint after the
        /// first.
        /// </summary>
        private bool _joinMessaage = false;
        private bool _readyUpMessaage = false;

        private IAnimation _errAnim;
        
        public SMenuCoop(PlayerConfig config) : base(config)
        {
            _gameConf = new GameConfig();

            btBack = new CTextOnlyButton(iface, "Back", g.font.Medium);
            btBack.Left = meas.ScreenSafe.Left();
            btBack.Bottom = meas.ScreenSafe.Bottom();
            btBack.AddKeyHandler(Keys.Escape);
            btBack.AddKeyHandler(Keys.Back);
            btBack.evClick += BtBack_evClick;
            if (config.UseController)
                g.AddControllerIcon(btBack, g.imgs.controller.B, IBaseControl.eDimension.Right);

            btLaunch = new CTextOnlyButton(iface, "Launch", g.font.Medium);
            btLaunch.Right = meas.ScreenSafe.Right();
            btLaunch.Bottom = meas.ScreenSafe.Bottom();
            btLaunch.AddKeyHandler(Keys.Enter);
            btLaunch.evClick += TryLaunch;
            if (config.UseController)
                g.AddControllerIcon(btLaunch, g.imgs.controller.Start, IBaseControl.eDimension.Left);

            lblPressStart = new CLabel(iface, "Press Start to Join", GameLib.font.mediumBold);
            layout.CenterHorizontally(lblPressStart);
            lblPressStart.Top = meas.ScreenHeightPercent(0.6f);

            panePlayers = new LGrid(iface, 2, 2);
            panePlayers.CellPadding = meas.ScreenWidthPercent(0.01f);
            layout.CenterOn(panePlayers, meas.ScreenHorizCenter(), meas.ScreenVertMid());
            panePlayers.Width = meas.Constrained(meas.ScreenWidthPercent(0.8f), 400);
            panePlayers.Top = meas.ScreenSafe.Top();
            // The player grid fills the space from the safe top down to the Back button.
            panePlayers.Bottom = meas.RelativeControl(btBack, IBaseControl.eDimension.Top);

            // The lobby's own player comes first, so its player ID is used for the grid slot.
            AddPlayer(config);
            foreach (var pad in GGamepad.GamePads())
            {
                if (config.Controller != pad)
                    pad.Assigned = false;
            }

            VisualOffset = new Vector2(1, 1);
        }

        public override void _OnInitialize()
        {
            base._OnInitialize();
            // The subscription is removed on both exits, `TryLaunch` and `BackOut`.
            GGamepad.evNewPlayerJoined.Subscribe(this);
        }

        private CPlayerSelect AddPlayer(PlayerConfig player)
        {
            player.ShipColor = ShipColors.Checkout();
            _gameConf.Players.Add(player);
            if (_gameConf.Players.Count > 2)
            {
                // The join prompt hides once a third player is added.
                lblPressStart.Visible = false;
            }
            var select = new CPlayerSelect(iface, player, ShipColors, true);
            if (_leader == player)
            {
                // The player who opened the lobby counts as ready and shows no ready marker.
                select.Ready = true;
                select.ShowReady = false;
            }
            // Player IDs start at 1 and fill the 2×2 grid row by row. ID 3 gives index 2, which is
            // column 0, row 1.
            var ind = player.ID - 1;
            panePlayers.AddChild(select, ind % 2, ind / 2);
            _selectors.Add(select);
            return select;
        }

        private void TryLaunch()
        {
            if (_selectors.Count < 2)
            {
                if (!_joinMessaage)
                    ShowError("Waiting for players");
                else
                    ShowError("Press Start to join");
                _joinMessaage = true;
                return;
            }

            // Each selector's `Ready` must be true; an empty list can't get here because of the
            // count check above.
            if (!_selectors.All(delegate(CPlayerSelect s) { return s.Ready == true; }))
            {
                if (!_readyUpMessaage)
                    ShowError("Not all players ready");
                else
                    ShowError("Press Start to ready up");
                _readyUpMessaage = true;
                return;
            }

            GSound.Play(SMainMenu.sndLaunch);
            GMusic.Stop();
            util.Shuffle(GMusic.BossSongs.Bag);
            // The save is cleared and the configuration reset before `SGame` is built from it.
            g.SaveGame.Clear();
            _gameConf.Reset();
            GGamepad.evNewPlayerJoined.Unsubscribe(this);

            util.Defer(LoadAndGo(new SGame(1, _gameConf)));
        }

        private void ShowError(string text)
        {
            var anim = new AErrorText(text, g.font.Medium, meas.ScreenHorizCenter(), meas.ScreenVertMid());
            // Replacing the previous error animation keeps only one message on screen.
            _errAnim = Animator.ReplaceAnimation(_errAnim, anim);
        }

        public override Color clrBackground
        {
            get { return new Color(0, 25, 24); }
        }

        public override void Update()
        {
            if (_leader.UseController)
            {
                // Start launches and Back or B leaves. These leader presses are checked before
                // `base.Update` processes the controls.
                if (_leader.Controller.WasButtonPressed(eButton.Start))
                {
                    TryLaunch();
                }
                else if (_leader.Controller.WasButtonPressed(eButton.Back, eButton.B))
                {
                    BackOut();
                }
            }
            base.Update();
        }

        private void BtBack_evClick()
        {
            BackOut();
        }

        private void BackOut()
        {
            // Starts at 1, so the leader keeps their controller while the joined players lose
            // theirs.
            for (int i = 1; i < _gameConf.Players.Count; i++)
                _gameConf.Players[i].Controller = null;
            GGamepad.evNewPlayerJoined.Unsubscribe(this);
            StartSwitchTo(new SMenuTop(_leader, this), STPan.ePanDir.Right);
        }

        /////////////////////
        // Join interface
        /////////////////////
        public void GGamepad_NewPlayerJoined(OGamePad pad)
        {
            // The player count is read inside the delegate, when it runs three steps later, so the
            // four-player cap is checked against the count at that time.
            iface.Postpone(3, delegate()
            {
                int len = _gameConf.Players.Count;
                if (len < 4)
                {
                    // The new ID is the current count plus one; with three players joined, the
                    // fourth gets ID 4.
                    var player = new PlayerConfig(len + 1);
                    player.Controller = pad;
                    AddPlayer(player);
                }
            }
            );
        }
    }
}
