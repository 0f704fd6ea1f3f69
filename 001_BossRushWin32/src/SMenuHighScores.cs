/*
 * High-scores screen showing a Solo table in the top half and a Co-op table in the bottom half
 * from one HighScores instance. Back leaves to the top menu and Credits opens the credits screen,
 * through buttons, keys or controller buttons.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BossRushWin32
{
    class SMenuHighScores : SMenu
    {
        CButton btBack;
        CButton btCredits;
        HighScores _scores;


        public SMenuHighScores(PlayerConfig config)
            : base(config)
        {
            btBack = new CTextOnlyButton(iface, "Back", g.font.Medium);
            btBack.Left = meas.ScreenSafe.Left();
            btBack.Bottom = meas.ScreenSafe.Bottom();
            btBack.AddKeyHandler(Keys.Escape);
            btBack.AddKeyHandler(Keys.Back);
            btBack.evClick += BtBack_evClick;

            btCredits = new CTextOnlyButton(iface, "Credits", g.font.Medium);
            btCredits.evClick += Credits;
            btCredits.Right = meas.ScreenSafe.Right();
            btCredits.Bottom = meas.ScreenSafe.Bottom();

            // Controller icons are added only when the leader uses a controller and not the
            // keyboard.
            if (!_leader.UseKeyboard && _leader.UseController)
            {
                g.AddControllerIcon(btCredits, g.imgs.controller.Y, IBaseControl.eDimension.Left, 1.0f);
                g.AddControllerIcon(btBack, g.imgs.controller.B, IBaseControl.eDimension.Right, 1.0f);
            }

            // One HighScores instance feeds both tables, its single-player list above and its
            // multiplayer list below.
            _scores = new HighScores();
            var lblSinglePlayer = new CLabel(iface, "Solo", g.font.Large);
            IBaseControl ctlSinglePlayer = new CHighScores(iface, _scores.SinglePlayer, _leader);
            // The Solo table spans 30% to 70% of the screen width, running from its label, 40
            // pixels from the top, down to 5 pixels above the vertical middle.
            layout.FillHorizontalPortion(lblSinglePlayer, 0.3f, 0.7f);
            lblSinglePlayer.Top = 40;
            layout.FillHorizontalPortion(ctlSinglePlayer, 0.3f, 0.7f);
            ctlSinglePlayer.Bottom = meas.ScreenVertMid() - 5;
            ctlSinglePlayer.Top = meas.RelativeControl(lblSinglePlayer, IBaseControl.eDimension.Bottom);

            var lblMultiPlayer = new CLabel(iface, "Co-op", g.font.Large);
            IBaseControl ctlMultiPlayer = new CHighScores(iface, _scores.MultiPlayer, _leader);
            layout.FillHorizontalPortion(lblMultiPlayer, 0.3f, 0.7f);
            // The Co-op half mirrors the Solo half, starting 5 pixels below the vertical middle
            // and ending 40 pixels above the screen bottom.
            lblMultiPlayer.Top = meas.ScreenVertMid() + 5;
            layout.FillHorizontalPortion(ctlMultiPlayer, 0.3f, 0.7f);
            ctlMultiPlayer.Bottom = meas.ScreenBottom() - 40;
            ctlMultiPlayer.Top = meas.RelativeControl(lblMultiPlayer, IBaseControl.eDimension.Bottom);

            VisualOffset = new Vector2(0, 0);
        }

        void Credits()
        {
            StartSwitchTo(new SMenuCredits(_leader), STPan.ePanDir.Right);
        }

        public override Color clrBackground
        {
            get { return new Color(46, 0, 30); }
        }

        /// <summary>
        /// Controller B or Back leaves, and Y opens credits; keyboard users use the Escape and
        /// Backspace key handlers on btBack or click the buttons.
        /// </summary>
        public override void Update()
        {
            if (_leader.UseController)
            {
                if (_leader.Controller.WasButtonPressed(eButton.B, eButton.Back))
                    BackOut();

                if (_leader.Controller.WasButtonPressed(eButton.Y))
                    Credits();
            }
            
            base.Update();
        }

        void BtBack_evClick()
        {
            BackOut();
        }

        void BackOut()
        {
            // Builds a new top menu that is given this screen, and pans down to it.
            StartSwitchTo(new SMenuTop(_leader, this), STPan.ePanDir.Down);
        }
    }

}
