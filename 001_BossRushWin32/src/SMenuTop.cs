/*
 * Runs the top-level menu for a leader player. Loading awaits the save game before the base load.
 * Initialization builds an option list whose entries depend on save and unlock state, adds a Back
 * button, and, for pad users, preselects the entry that leads back to the scene they came from.
 * Options either pan to a submenu or build a GameConfig and start a game through LoadAndGo.
 * Backing out clears the leader's controller and fades to the wait-for-input screen.
 */
using System;
using System.Threading.Tasks;
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BossRushWin32
{
	class SMenuTop : SMenu
	{
		private CMenu mnuMain;
		private CButton btBack;
		/// <summary>
		/// Scene this menu was reached from; it is used only to choose the initial selection.
		/// </summary>
		private SMenu _prevState;

		public SMenuTop(PlayerConfig config, SMenu prevState = null)
			: base(config)
		{
			_prevState = prevState;
		}

		public override async Task _OnLoadAsync()
		{
			await g.SaveGame.Load(_leader);
			await base._OnLoadAsync();
		}

		void BtBack_evClick()
		{
			BackOut();
		}

		public override void _OnInitialize()
		{
			base._OnInitialize();

			mnuMain = new CMenu(iface, _leader);
			g.font.Medium.Measure(@"High Scores");

			// Menu width is the scaled width of "High Scores" in the medium font plus 64.
			mnuMain.Width = g.font.Medium.ScaledMeasureX(@"High Scores") + 64;
			mnuMain.Top = meas.ScreenHeightPercent(0.4f);
			mnuMain.Bottom = meas.ScreenBottom() - spacing_v;
			layout.CenterOnHorizontally(mnuMain, meas.ScreenHorizCenter());

			if (g.SaveGame.CanContinue())
			{
				// Continue is async, so it is wrapped in util.Defer instead of being called
				// directly.
				mnuMain.AddOption(@"Continue", () => util.Defer(Continue));
			}
			mnuMain.AddOption(@"Solo", SinglePlayer);
			// Challenge is listed only once Progress has reached the ship count.
			if (g.Settings.Progress >= TShip.ShipCount)
			{
				mnuMain.AddOption(@"Challenge", Challenge);
			}
			mnuMain.AddOption(@"Co-Op", Multiplayer);

			mnuMain.AddOption(@"High Scores", HighScores);
			mnuMain.AddOption(@"Options", OptionsMenu);
			if (GScreen.IsFullScreen || _leader.UseController)
			{
				mnuMain.AddOption(@"Exit", GameEngine.Current.Exit);
			}

			btBack = new CTextOnlyButton(iface, @"Back", g.font.Medium)
			{
				Left = meas.ScreenSafe.Left(),
				Bottom = meas.ScreenSafe.Bottom()
			};
			btBack.AddKeyHandler(Keys.Escape);
			btBack.AddKeyHandler(Keys.Back);
			btBack.evClick += BtBack_evClick;
			if (_leader.UseController)
			{
				g.AddControllerIcon(btBack, g.imgs.controller.B, IBaseControl.eDimension.Right, 1.0f);
			}

			if (_leader.UseController)
			{
				// Indices assume the base list Solo 0, Co-Op 1, High Scores 2, Options 3, and each
				// optional entry shifts them by one. For example, returning from Options with
				// Continue and Challenge both listed gives 3+1+1 = 5, which is Options in
				// Continue, Solo, Challenge, Co-Op, High Scores, Options.
				int selIdx = 0;
				if (_prevState is SMenuCoop)
				{
					selIdx = 1;
				}
				else if (_prevState is SMenuHighScores)
				{
					selIdx = 2;
				}
				else if (_prevState is SMenuOptions)
				{
					selIdx = 3;
				}
				if (selIdx > 0)
				{
					if (g.SaveGame.CanContinue())
					{
						++selIdx;
					}
					if (g.Settings.Progress >= TShip.ShipCount)
					{
						++selIdx;
					}
				}
				mnuMain.SelectIdx(selIdx);
			}

			menuBackground.DeferTextJigger();
			load.Game.Preload();
		}

		public override Color clrBackground
		{
			get
			{
				return new Color(48, 0, 12);
			}
		}

		public override void Update()
		{
			// Either B or Back on the pad backs out.
			if (_leader.UseController && _leader.Controller.WasButtonPressed(eButton.B, eButton.Back))
			{
				BackOut();
			}
			// Debug-only M key starts the trailer scene.
			if (Core.Debug && GKeyboard.press(Keys.M))
			{
				util.Defer(() => SMenuTrailer.DoLaunch(_leader));
			}
			base.Update();
		}

		void BackOut()
		{
			// The controller is cleared before returning to the wait screen, which builds a new
			// PlayerConfig when someone joins.
			_leader.Controller = null;
			util.Defer(SwitchToFade(new SMenuWaitForInput()));
		}

		void SinglePlayer()
		{
			StartSwitchTo(new SMenuSingle(_leader), STPan.ePanDir.Right);
		}

		void Challenge()
		{
			// A Challenge run gets a random ship, no primary, a color from a fresh pool and
			// shuffled boss songs, and passes 20 to SGame where Continue passes the saved next
			// level.
			Random rand = new Random();

			var launch = new GameConfig
			{
				Rand = rand,
				SetupComplete = false,
				Mode = eGameMode.Challenge
			};
			_leader.SetShip(TShip.GetRandom(rand));
			_leader.Primary = null;
			_leader.ShipColor = new CPlayerSelect.ColorPool().Checkout();
			launch.Players.Add(_leader);
			util.Shuffle(GMusic.BossSongs.Bag);
			GSound.Play(SMainMenu.sndLaunch);
			util.Defer(LoadAndGo(new SGame(20, launch)));
		}

		void Multiplayer()
		{
			StartSwitchTo(new SMenuCoop(_leader), STPan.ePanDir.Right);
		}

		void HighScores()
		{
			StartSwitchTo(new SMenuHighScores(_leader), STPan.ePanDir.Up);
		}

		void OptionsMenu()
		{
			StartSwitchTo(new SMenuOptions(_leader), STPan.ePanDir.Down);
		}

		async Task Continue()
		{
			// NextLevel is read before Clear wipes the save, and LoadContinue restores the leader
			// before that wipe.
			int nextLevel = g.SaveGame.NextLevel;

			var launch = new GameConfig();
			launch.Players.Add(_leader);
			GMusic.Stop();
			g.SaveGame.LoadContinue(_leader);
			g.SaveGame.Clear();
			await LoadAndGo(new SGame(nextLevel, launch));
		}

		public override void Draw(bool active)
		{
			base.Draw(active);
			// Menu text is skipped while the menu fade transition is drawing.
			if (!STMenuFade.Drawing)
			{
				menuBackground.DrawText();
			}
		}
	}
}
