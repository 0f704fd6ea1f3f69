/*
 * Shows a waiting screen that has no player until someone provides input. Initialization unassigns
 * every gamepad and subscribes to player-join events. Enter, Space or a click creates a keyboard
 * player 1, and a joining pad creates player 1 bound to that pad. Both paths go through
 * LaunchTopMenu, which unsubscribes and fades to the top menu.
 */
using System;
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BossRushWin32
{
	class SMenuWaitForInput : SMenu, IListenForPlayerJoin
	{
		CTextOnlyButton btNewGame;

		public SMenuWaitForInput()
			: base(null)
		{
			string txt;
			// The label reads PRESS START only when a controller is plugged in; otherwise it reads
			// CONNECT.
			if (GGamepad.AnyControllersPluggedIn)
			{
				txt = @"PRESS START";
			}
			else
			{
				txt = @"CONNECT";
			}
			btNewGame = new CTextOnlyButton(iface, txt, g.font.Medium);
			btNewGame.evClick += () =>
			{
				var one = new PlayerConfig(1);
				one.UseKeyboard = true;
				LaunchTopMenu(one);
			};
			btNewGame.AddKeyHandler(Keys.Enter);
			btNewGame.AddKeyHandler(Keys.Space);
			btNewGame.Top = meas.ScreenHeightPercent(0.5f);
			layout.CenterOnHorizontally(btNewGame, meas.ScreenHorizCenter());
		}

		public override GameLib.OLoad _StaticContent
		{
			get
			{
				return load.Menu;
			}
		}

		void BtQuickDebug_evClick(CButton but)
		{
			var config = new PlayerConfig(1);
			config.UseKeyboard = true;
			var gameConfig = new GameConfig();
			gameConfig.Players.Add(config);
			GMusic.Stop();
			util.Defer(LoadAndGo(new SGame(1, gameConfig)));
			return;
		}

		public override Color clrBackground
		{
			get
			{
				return new Color(36, 0, 46);
			}
		}

		public override void _OnInitialize()
		{
			base._OnInitialize();
			foreach (var pad in GGamepad.GamePads())
			{
				// Every pad is released so that any of them can join again as the new player.
				pad.Assigned = false;
			}

			menuBackground.DeferTextJigger();
			GGamepad.evNewPlayerJoined.Subscribe(this);
		}

		void LaunchTopMenu(PlayerConfig player)
		{
			// Unsubscribing first keeps a later join from launching the top menu a second time.
			GGamepad.evNewPlayerJoined.Unsubscribe(this);
			util.Defer(SwitchToFade(new SMenuTop(player, this)));
		}

		public override void Draw(bool active)
		{
			base.Draw(active);
			if (!STMenuFade.Drawing)
			{
				menuBackground.DrawText();
			}

		}

		public void GGamepad_NewPlayerJoined(OGamePad pad)
		{
			var player = new PlayerConfig(1);
			player.Controller = pad;
			LaunchTopMenu(player);
		}
	}
}
