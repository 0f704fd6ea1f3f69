/*
 * Game-over scene that records each player's score and lets players enter a three-letter name
 * before returning to a menu. In Normal mode it builds one ScoreLine per player, passes them to
 * the single- or multi-player table, and opens a CHighScoreEntry panel for every line that is not
 * null afterwards. Each panel hides itself and raises evOnAccept when its name is confirmed. Once
 * all panels are hidden, the exit button and its controller icon appear after a short delay.
 * Pressing exit commits the scores and picks the next menu scene.
 */
using GameLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace BossRushWin32
{
	[AutoInitialize(AutoInitialize.eLoadBy.Variable)]
	class SFail : IScene
	{
		/// <summary>
		/// Arrow images for the up and down buttons of each CLetterPicker.
		/// </summary>
		public static ImageAsset imgUp = new ImageAsset("UI/up button"),
			imgDown = new ImageAsset("UI/down button");

		CTextOnlyButton btRestart;

		public class CHighScoreEntry : IFrameControl
		{
			public event Action evOnAccept;
			PlayerConfig _config;
			FormManager _form;
			ScoreLine _score;
			List<CLetterPicker> _letters = new List<CLetterPicker>();

			public CHighScoreEntry(IControlContainer iface, PlayerConfig config, ScoreLine score, bool singlePlayer) : base(iface)
			{
				_config = config;
				_score = score;
				clBorder = Color.White;
				clBackground = new Color(8, 8, 8);

				// The player number label appears only when several panels share the screen.
				if (!singlePlayer)
				{
					layout.InsideControl(
						new CLabel(this, "Player " + config.ID, g.font.HighScores),
						this,
						IBaseControl.eDimension.Left, IBaseControl.eDimension.Top,
						meas.PixelScaled(5), meas.PixelScaled(5));
				}

				// This manual manager is updated from onUpdate, and focus starts on the first
				// letter.
				_form = FormManager.GetManualManager();
				for (int i = 0; i < 3; ++i)
				{
					var letter = new CLetterPicker(this, config);
					_form.Add(letter);
					_letters.Add(letter);
				}
				_form.TrySetFocus(_letters[0]);
				// The middle picker is centered and the outer two sit 10 scaled pixels to either
				// side of it.
				layout.CenterOnControlHorizontally(_letters[1], this);
				layout.CenterOnControlVertically(_letters[1], this);
				layout.RelativeToControl(_letters[0], _letters[1], IBaseControl.eDimension.Left, IBaseControl.eDimension.Top, meas.PixelScaled(-10));
				layout.RelativeToControl(_letters[2], _letters[1], IBaseControl.eDimension.Right, IBaseControl.eDimension.Top, meas.PixelScaled(10));

				layout.CenterOnControlHorizontally(
					new CLabel(this, $"{score.Score}", g.font.Medium)
					{
						Bottom = meas.RelativeControl(_letters[1], IBaseControl.eDimension.Top) - meas.PixelScaled(10),
					}, this);

				// Keyboard players confirm with this button; controller players confirm with A or
				// Start in onUpdate.
				if(config.UseKeyboard)
				{
					var btAccept = new CButton(this, $"Accept", null)
					{
						clrButtonFill = Color.Black
					};
					btAccept.evClick += Accept;
					layout.CenterOnControlHorizontally(btAccept, this);
					btAccept.Bottom = meas.RelativeControl(this, IBaseControl.eDimension.Bottom) - meas.PixelScaled(10);
				}
			}

			public override bool onUpdate()
			{
				// The Visible check stops a hidden, already accepted panel from accepting again.
				if(_config.UseController && Visible)
				{
					if (_config.Controller.WasButtonPressed(eButton.A) || 
						_config.Controller.WasButtonPressed(eButton.Start))
					{
						Accept();
					}
				}

				_form.Update();
				return base.onUpdate();
			}

			/// <summary>
			/// The three letters are joined in order, so pickers showing B, O, B give "BOB", which
			/// is written to the ScoreLine passed in.
			/// </summary>
			void Accept()
			{
				string name = "";
				_letters.ForEach(l => name += l.Letter);
				_score.Name = name;
				Visible = false;
				evOnAccept?.Invoke();
			}

			/// <summary>
			/// One letter slot cycling through A to Z, changed by arrows, mouse, keys or gamepad
			/// depending on the player's input mode.
			/// </summary>
			public class CLetterPicker : IMultiControl, IFocusable
			{
				CImgButton btUp, btDown;
				CLabel lblLetter;
				public char Letter = 'A';
				PlayerConfig _config;
				const string LETTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
				FormManager _manager;
				bool _hasFocus = false;

				public CLetterPicker(IControlContainer iface, PlayerConfig config) : base(iface)
				{
					_config = config;
					btUp = new CImgButton(this, imgUp, 0, 0) { SizeForImage = false };
					btDown = new CImgButton(this, imgDown, 0, 0) { SizeForImage = false };
					// Controller players see the arrows only while this picker has focus;
					// OnSetFocus shows them.
					if(_config.UseController)
					{
						btUp.Visible = false;
						btDown.Visible = false;
					}	
					lblLetter = new CLabel(this, "A", g.font.Medium);

					layout.CenterOnControlHorizontally(btUp, this);
					btUp.Width = meas.PixelScaled(20);
					btUp.Height = meas.PixelScaled(20);
					layout.CenterOnControlHorizontally(lblLetter, this);
					layout.CenterOnControlHorizontally(btDown, this);
					btDown.Width = meas.PixelScaled(20);
					btDown.Height = meas.PixelScaled(20);

					btUp.Top = meas.RelativeControl(this, eDimension.Top);
					lblLetter.Top = meas.RelativeControl(btUp, eDimension.Bottom);
					btDown.Top = meas.RelativeControl(lblLetter, eDimension.Bottom) + meas.PixelScaled(5);

					// The extra 5 scaled pixels matches the gap placed between the letter and the
					// down arrow.
					Height = meas.RelativeControl(btUp, eDimension.Height) +
						meas.RelativeControl(lblLetter, eDimension.Height) +
						meas.RelativeControl(btDown, eDimension.Height) +
						meas.PixelScaled(5);
					Width = meas.PixelScaled(40);
				}

				void btUp_evClick(CButton but)
				{
					ChangeLetter(1);
				}

				void btDown_evClick(CButton but)
				{
					ChangeLetter(-1);
				}

				void ChangeLetter(int diff)
				{
					int idx = LETTERS.IndexOf(Letter);
					// The index wraps around the alphabet, so stepping up from Z gives (25 + 1)
					// mod 26 = 0, which is A.
					idx = math.Mod(idx + diff, LETTERS.Length);
					Letter = LETTERS[idx];
					lblLetter.Text = Letter + "";
				}

				public override bool onUpdate()
				{
					// With a controller only the first matching branch runs each update, so a
					// D-pad press changes the letter and does not move focus in the same update.
					if(_hasFocus && _config.UseController)
					{
						var dir = _config.Controller.CheckMenuMovement();
						if (_config.Controller.WasButtonPressed(eButton.Up))
						{
							ChangeLetter(1);
						}
						else if(_config.Controller.WasButtonPressed(eButton.Down))
						{
							ChangeLetter(-1);
						}
						else if(dir == ePadMenuDirection.Down)
						{
							// The focus move goes through _manager, the value from SetFormManager,
							// and is postponed by one tick on the animation manager instead of
							// happening during this update.
							this.GetBaseIFace().AnimManager.Postpone(1, () => _manager.TryAdvanceFocus(true));
						}
						else if(dir == ePadMenuDirection.Up)
						{
							this.GetBaseIFace().AnimManager.Postpone(1, () => _manager.TryAdvanceFocus(false));
						}
						else if(_config.Controller.Stick(ePadSide.Left).Y > 0.5f && GameEngine.Tick % 8 == 0)
						{
							ChangeLetter(1);
						}
						else if(_config.Controller.Stick(ePadSide.Left).Y < -0.5f && GameEngine.Tick % 8 == 0)
						{
							ChangeLetter(-1);
						}
					}
					else if(_config.UseKeyboard && IsUnderCursor(GMouse.x, GMouse.y))
					{
						int scroll = GMouse.scroll();
						if (scroll != 0)
						{
							// Scroll amounts of any size are reduced to a single step up or down.
							scroll = scroll > 0 ? 1 : -1;
							ChangeLetter(scroll);
						}
						if (GMouse.down())
						{
							if (btUp.IsUnderCursor(GMouse.x, GMouse.y))
							{
								ChangeLetter(1);
							}
							else if (btDown.IsUnderCursor(GMouse.x, GMouse.y))
							{
								ChangeLetter(-1);
							}
						}
						// W and S step the letter with key repeat.
						if (GKeyboard.PressRepeat(Keys.W, 5))
						{
							ChangeLetter(1);
						}
						else if (GKeyboard.PressRepeat(Keys.S, 5))
						{
							ChangeLetter(-1);
						}
					}

					return base.onUpdate();
				}

				public void SetFormManager(FormManager manager)
				{
					_manager = manager;
				}

				public bool CanFocus()
				{
					return true;
				}

				public void OnSetFocus()
				{
					btUp.Visible = true;
					btDown.Visible = true;
					_hasFocus = true;
				}

				public bool CanLoseFocus()
				{
					return true;
				}

				public void OnLostFocus()
				{
					_hasFocus = false;
					// Keyboard players keep the arrows visible after focus leaves.
					if (_config.UseKeyboard)
						return;
					btUp.Visible = false;
					btDown.Visible = false;
				}
			}
		}

		void ctlHigh_evOnAccept()
		{
			// The exit button waits until every entry panel has been accepted and hidden.
			if(_inputs.All(i => i.Visible == false))
			{
				iface.Postpone(5, () =>
				{
					btRestart.Visible = true;
					if (imgControllerIcon != null)
						imgControllerIcon.Visible = true;
				});
			}
		}

		CImage imgControllerIcon;
		HighScores _scores;
		List<CHighScoreEntry> _inputs = new List<CHighScoreEntry>();
		GameConfig _config;
		int _floor;

		public SFail(GameConfig config, int floor)
		{
			_config = config;
			_floor = floor;
			new CShieldOfJustice(iface, true);
			if (_config.Mode == eGameMode.Normal)
			{
				_scores = new HighScores();
				List<ScoreLine> scores = new List<ScoreLine>();
				foreach (var player in _config.Players)
				{
					scores.Add(new ScoreLine("???", player.HighScore, player.UseController ? ScoreLine.eInput.Controller : ScoreLine.eInput.Keyboard, TShip.GetShipIndex(player.Ship)));
				}
				// More than one player uses the multi-player table.
				HighScores.TryInsertScores(scores, _config.Players.Count > 1 ? _scores.MultiPlayer : _scores.SinglePlayer);
				for (int i = 0; i < scores.Count; ++i)
				{
					var line = scores[i];
					// Lines that are null after TryInsertScores get no panel.
					if (line == null) continue;

					// With several players, odd indexes go to the right column (75%) and even ones
					// to the left (25%); indexes above 1 use the lower row, so player 3 is
					// centered at (75%, 75%).
					IMeasurement hor = _config.Players.Count > 1 ? meas.ScreenWidthPercent((i % 2 == 1 ? 0.75f : 0.25f)) : meas.ScreenHorizCenter();
					IMeasurement vert = meas.ScreenHeightPercent(i > 1 ? 0.75f : 0.25f);
					// scores was filled in player order, so index i matches Players[i].
					var ctlHigh = new CHighScoreEntry(iface, _config.Players[i], line, _config.Players.Count == 1);
					ctlHigh.Width = meas.PixelScaled(300);
					ctlHigh.Height = meas.PixelScaled(250);
					layout.CenterOn(ctlHigh, hor, vert);
					_inputs.Add(ctlHigh);
					ctlHigh.evOnAccept += ctlHigh_evOnAccept;
				}
			}

			var lblDisconnectd = new CLabel(iface, "DISCONNECTED", g.font.Large);
			layout.CenterOnHorizontally(lblDisconnectd, meas.ScreenHorizCenter());
			// With more than two players the label ends at mid-screen; otherwise it starts at 60%
			// of the screen height.
			if (_config.Players.Count > 2)
				lblDisconnectd.Bottom = meas.ScreenVertMid();
			else
				lblDisconnectd.Top = meas.ScreenHeightPercent(0.6f);


			btRestart = new CTextOnlyButton(iface, "Exit to Menu", g.font.Medium);
			btRestart.evClick += BtRestart_evClick;
			layout.CenterOnHorizontally(btRestart, meas.ScreenHorizCenter());
			btRestart.Top = meas.RelativeControl(lblDisconnectd, IBaseControl.eDimension.Bottom);
			// With no entry panels the exit button is available at once.
			btRestart.Visible = _inputs.Count == 0;
			// The A button icon is added only when the first player uses a controller.
			if (_config.Players[0].UseController)
				imgControllerIcon = g.AddControllerIcon(btRestart, g.imgs.controller.A, IBaseControl.eDimension.Bottom);
			if (imgControllerIcon != null)
				imgControllerIcon.Visible = btRestart.Visible;
		}

		private void BtRestart_evClick()
		{
			// Disabling the button keeps a second click from launching another scene.
			btRestart.Enabled = false;
			_scores?.CommitChanges();

			util.Shuffle(GMusic.BossSongs.Bag);
			var cfg = g.CleanupForReturnToMenu(_config);
			// The unlock menu takes priority after reaching past floor 1, then Challenge mode
			// returns to the top menu, then any name entry leads to the high-score menu.
			if(_floor > 1 && g.Settings.HasUnlocks())
			{
				util.Defer(GSceneManager.Launch(new SMenuUnlock(cfg), new STMenuFadeBlack(30)));
			}
			else if (_config.Mode == eGameMode.Challenge)
			{
				util.Defer(GSceneManager.Launch(new SMenuTop(cfg), new STMenuFadeBlack(120)));
			}
			else if (_inputs.Count > 0)
			{
				util.Defer(
					GSceneManager.Launch(
						new SMenuHighScores(cfg),
						new STMenuFadeBlack(120)));
			}
			else
			{
				util.Defer(GSceneManager.Launch(new SMenuTop(cfg), new STMenuFadeBlack(120)));
			}
		}

		public override void _OnInitialize()
		{
			GMusic.Pause();
		}

		public override void Update()
		{
			base.Update();
			// Only the first player's controller can trigger exit, with Start or A while the
			// button is visible.
			if (_config.Players[0].UseController && btRestart.Visible)
			{
				if(_config.Players[0].Controller.WasButtonPressed(eButton.Start) || _config.Players[0].Controller.WasButtonPressed(eButton.A))
				{
					btRestart.Activate();
				}
			}

		}
	}
}
