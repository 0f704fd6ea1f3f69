using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BossRushWin32;
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BossRush.Tests
{
	/// <summary>
	/// A run as a user plays it: title, Enter, Solo, Launch, then the floor (jobs J13-J20).
	/// </summary>
	public class PlayTests
	{
		static string Save(string file) { return Path.Combine(GameHarness.ConfigHome, "MelsaTec", "BossRushWin32", file); }

		static void Delete(string file)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Save(file)));
			File.Delete(Save(file));
		}

		static T StepTo<T>(int max = 1200) where T : IScene
		{
			GameHarness.StepUntil(() =>
			{
				if (GameHarness.Top is SError)
					throw new Exception("the game showed an error", GameHarness.Field<Exception>(GameHarness.Top, "_error"));
				return GameHarness.Top is T && !GSceneManager.InTransition;
			}, max);
			return (T)GameHarness.Top;
		}

		/// <summary>
		/// From wherever the last test left the game: title, Enter, Solo, Launch.
		/// </summary>
		static SGame StartSolo()
		{
			GameHarness.Start();
			// Bloom under Mesa's software renderer costs about 0.9 s a frame; the Graphics option
			// itself is J16's test.
			GameHarness.Run(() => g.Settings.Quality = g.OSettings.eQuality.Performance);
			GameHarness.ToTitle();
			GameHarness.Press(Keys.Enter);
			StepTo<SMenuTop>();
			GameHarness.Press(Keys.S);
			GameHarness.Press(Keys.Enter);
			StepTo<SMenuSingle>();
			GameHarness.Press(Keys.Enter);
			return StepTo<SGame>();
		}

		static MPlayer Player(SGame game) { return game._initPlayers[0]; }

		static MBoss WaitForBoss(SGame game)
		{
			MBoss boss = null;
			GameHarness.StepUntil(() => (boss = game.Enemies.OfType<MBoss>().FirstOrDefault()) != null, 900);
			return boss;
		}

		/// <summary>
		/// Kills the boss through its own damage call and waits until the room counts as cleared.
		/// </summary>
		static void ClearFloor(SGame game)
		{
			var boss = WaitForBoss(game);
			GameHarness.StepUntil(() => { boss.Damage(1000); return game._levelComplete; }, 1500);
		}

		/// <summary>
		/// Holds W/A/S/D toward the target, first along Y, then along X, until the condition holds.
		/// </summary>
		static void WalkTo(SGame game, Func<Vector2> target, Func<bool> arrived, int max = 900)
		{
			GameHarness.StepUntil(() =>
			{
				if (arrived())
				{
					GameHarness.Keys = new KeyboardState();
					return true;
				}
				var d = target() - Player(game).Position;
				var keys = new List<Keys>();
				if (Math.Abs(d.Y) > 6)
					keys.Add(d.Y < 0 ? Keys.W : Keys.S);
				else if (Math.Abs(d.X) > 6)
					keys.Add(d.X < 0 ? Keys.A : Keys.D);
				GameHarness.Keys = new KeyboardState(keys.ToArray());
				return false;
			}, max);
		}

		static void Click(IBaseControl ctl)
		{
			int x = ctl.X + ctl.W / 2, y = ctl.Y + ctl.H / 2;
			GameHarness.Mouse = new MouseState(x, y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
			// Long enough after any earlier click that this one is not read as a double click.
			GameHarness.Step(40);
			GameHarness.Mouse = new MouseState(x, y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
			GameHarness.Step();
			GameHarness.Mouse = new MouseState(x, y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
			GameHarness.Step();
		}

		static void KillPlayer(SGame game)
		{
			GameHarness.StepUntil(() => { Player(game).Damage(10); return Player(game).IsDead(); }, 300);
		}

		/// <summary>
		/// Walks onto the elevator, waits for CONNECT and presses Enter; returns the next floor's game.
		/// </summary>
		static SGame Connect(SGame game)
		{
			var room = game.Room;
			var pad = Enumerable.Range(0, room.GridWidth * room.GridHeight)
				.Select(i => MRoom.PosToVector(new Position(i % room.GridWidth, i / room.GridWidth)))
				.First(v => room.AreaCollision(v, 1, MRoom.eCollision.Elevator)) + new Vector2(MRoom.SCALE, MRoom.SCALE);
			var button = GameHarness.Field<CButton>(game, "btNextWave");
			WalkTo(game, () => pad, () => button.Visible);
			GameHarness.Press(Keys.Enter);
			GameHarness.StepUntil(() => GameHarness.Top is SGame && GameHarness.Top != game && !GSceneManager.InTransition, 1200);
			return (SGame)GameHarness.Top;
		}

		[Fact]
		public void J13_BossIsNamedAndWasdMouseAndSpaceDriveTheShip()
		{
			var game = StartSolo();
			var boss = WaitForBoss(game);
			Assert.False(string.IsNullOrWhiteSpace(boss.Name));
			// Bosses of later floors grow to the edge of their 29x29 grid and stop there.
			GameHarness.Run(() =>
			{
				for (int seed = 0; seed < 30; seed++)
					new MBoss(game, Vector2.Zero, 40, NameGenerator.GetFaction(new Random(seed)), new Random(seed));
			});
			var player = Player(game);
			var start = player.Position;
			bool left = start.X > game.Room.ScreenWidth / 2;
			GameHarness.Keys = new KeyboardState(left ? Keys.A : Keys.D);
			GameHarness.Step(20);
			GameHarness.Keys = new KeyboardState();
			Assert.True(Math.Abs(player.Position.X - start.X) > 20);

			// The mouse aims at the boss; the left button fires the primary.
			var bullets = GameHarness.Field<List<Bullet>>(game, "_playerBullets");
			GameHarness.StepUntil(() =>
			{
				var at = game.Cam.WorldToScreen(boss.Position, 0);
				GameHarness.Mouse = new MouseState((int)at.X, (int)at.Y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
				return bullets.Count > 0;
			}, 60);
			GameHarness.Mouse = new MouseState();
			Assert.True(Vector2.Distance(player.CrossHairs, boss.Position) < Vector2.Distance(player.CrossHairs, start));

			Assert.True(player.ClassAbility.CanTriggerNow());
			GameHarness.Press(Keys.Space);
			Assert.False(player.ClassAbility.CanTriggerNow());
		}

		[Fact]
		public void J15_EscPausesResumesAndSurrenderConfirmsToTopMenu()
		{
			var game = StartSolo();
			GameHarness.Press(Keys.Escape);
			StepTo<SPause>();
			GameHarness.Press(Keys.Escape);
			StepTo<SGame>();
			Assert.Same(game, GameHarness.Top);

			GameHarness.Press(Keys.Escape);
			StepTo<SPause>();
			GameHarness.Press(Keys.S);
			GameHarness.Press(Keys.S);
			GameHarness.Press(Keys.Enter); // SURRENDER
			StepTo<SConfirm>();
			GameHarness.Press(Keys.Enter);
			StepTo<SMenuTop>();
		}

		[Fact]
		public void J18_AllPlayersDeadShowsGameOverAndExitGoesToTopMenu()
		{
			Delete("scores.sav");
			var game = StartSolo();
			KillPlayer(game);
			var fail = StepTo<SFail>(600);
			GameHarness.Step(30);
			Assert.Single(GSceneManager.LoopScenesFrontToBack().OfType<SFail>());
			var exit = GameHarness.Field<CTextOnlyButton>(fail, "btRestart");
			Assert.True(exit.Visible);
			Click(exit);
			StepTo<SMenuTop>();
		}

		[Fact]
		public void J13a_ConnectOnTheElevatorLoadsTheNextFloor()
		{
			var game = StartSolo();
			ClearFloor(game);
			var next = Connect(game);
			Assert.Equal(2, next._floor);
		}

		[Fact]
		public void J17_SaveAndQuitAfterTheFloorWritesRunSav()
		{
			var game = StartSolo();
			ClearFloor(game);
			GameHarness.Press(Keys.Escape);
			StepTo<SPause>();
			GameHarness.Press(Keys.S);
			GameHarness.Press(Keys.S);
			GameHarness.Press(Keys.S);
			GameHarness.Press(Keys.Enter); // SAVE AND QUIT
			StepTo<SConfirm>();
			GameHarness.Press(Keys.Enter);
			StepTo<SMenuTop>();
			var text = File.ReadAllText(Save("run.sav"));
			Assert.Contains("NextLevel=2", text);
			Assert.Contains("CanContinue=True", text);
		}

		[Fact]
		public void J19_InitialsAreWrittenToScoresSav()
		{
			var game = StartSolo();
			// A table of low scores, written by the game's own class, so the run's score qualifies.
			GameHarness.Run(() =>
			{
				var table = new HighScores();
				table.SinglePlayer.ForEach(l => l.Score = 1);
				table.CommitChanges();
			});
			GameHarness.StepUntil(() => File.Exists(Save("scores.sav")) && File.ReadAllText(Save("scores.sav")).Contains("Scores=[1,1"), 120);
			// The boss's gold is drawn in and scores.
			ClearFloor(game);
			var pickups = GameHarness.Field<List<MPickup>>(game, "_pickups");
			MPickup.Gold gold = null;
			GameHarness.StepUntil(() => (gold = pickups.OfType<MPickup.Gold>().FirstOrDefault()) != null, 300);
			// The gold can land behind a column, so the ship is put on it (walking is J13's).
			GameHarness.Run(() => Player(game).Position = gold.Position);
			GameHarness.StepUntil(() => Player(game).Config.Score > 1, 300);
			KillPlayer(game);
			var fail = StepTo<SFail>(600);

			var entry = GameHarness.Field<List<SFail.CHighScoreEntry>>(fail, "_inputs").Single();
			var letter = GameHarness.Field<List<SFail.CHighScoreEntry.CLetterPicker>>(entry, "_letters")[0];
			GameHarness.Mouse = new MouseState(letter.X + letter.W / 2, letter.Y + letter.H / 2, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
			GameHarness.Step(2);
			GameHarness.Press(Keys.W);
			GameHarness.Press(Keys.W);
			Assert.Equal('C', letter.Letter);
			Click(entry.Children.Single(b => b.GetType() == typeof(CButton)));
			var exit = GameHarness.Field<CTextOnlyButton>(fail, "btRestart");
			GameHarness.StepUntil(() => exit.Visible, 60);
			Click(exit);
			StepTo<SMenuHighScores>();
			GameHarness.StepUntil(() => File.ReadAllText(Save("scores.sav")).Contains("\"CAA\""), 120);
		}

		[Fact]
		public void J20_GameOverPastFloorOneUnlocksTheNextShipAndSavesProgress()
		{
			Delete("scores.sav");
			var game = StartSolo();
			int progress = g.Settings.Progress;
			ClearFloor(game);
			game = Connect(game);
			KillPlayer(game);
			var fail = StepTo<SFail>(600);
			Click(GameHarness.Field<CTextOnlyButton>(fail, "btRestart"));
			StepTo<SMenuUnlock>();
			GameHarness.Press(Keys.Escape);
			StepTo<SMenuTop>();
			Assert.Contains("Progress=" + (progress + 1), File.ReadAllText(Save("settings.sav")));
		}
	
		[Fact]
		public void J14_FOnABossWeaponSwapsItIn()
		{
			var game = StartSolo();
			ClearFloor(game);
			var pickups = GameHarness.Field<List<MPickup>>(game, "_pickups");
			MPickup.Weapon loot = null;
			GameHarness.StepUntil(() => (loot = pickups.OfType<MPickup.Weapon>().FirstOrDefault()) != null, 300);
			var weapon = loot.WeaponPickup;
			// Something held in that slot, so there is something to compare against.
			if (Player(game).GetWeapon(weapon.Slot) == null)
				GameHarness.Run(() => Player(game).SetWeapon(weapon.Slot, new TWeapon(1, 1, weapon.Slot)));
			var popup = GameHarness.Field<Dictionary<MPlayer, CDiffer>>(game, "_infoPopups")[Player(game)];
			// The loot lands anywhere, columns included, so the ship is put on it (walking is J13's).
			GameHarness.Run(() => Player(game).Position = loot.Position);
			// In solo the compare view opens by itself; F swaps and leaves it open (Tab is its key).
			GameHarness.StepUntil(() => popup.Visible && popup.Pickup == loot && GameHarness.Field<bool>(popup, "_diffing"), 300);
			GameHarness.Press(Keys.F);
			Assert.Same(weapon, Player(game).GetWeapon(weapon.Slot).Template);
			Assert.True(GameHarness.Field<bool>(popup, "_diffing"));
		}

		[Fact]
		public void J16_GraphicsOptionInThePauseMenuIsSavedAndSwitchesBloom()
		{
			var game = StartSolo();
			Assert.False(SGame.DrawBlur);
			GameHarness.Press(Keys.Escape);
			StepTo<SPause>();
			for (int i = 0; i < 4; i++)
				GameHarness.Press(Keys.S);
			GameHarness.Press(Keys.Enter); // OPTIONS
			StepTo<SPauseOptions>();
			for (int i = 0; i < 5; i++)
				GameHarness.Press(Keys.Down);
			GameHarness.Press(Keys.A); // Graphics: Performance -> Quality
			GameHarness.Press(Keys.Escape);
			StepTo<SPause>();
			Assert.True(SGame.DrawBlur);
			Assert.Contains("Quality=1", File.ReadAllText(Save("settings.sav")));
		}
	}
}
