/*
 * Drives the running game through GameHarness to check whole run modes end to end. It covers
 * saving and continuing a solo run, ignoring saves from another seed version or with an unreadable
 * field, the Challenge start and its graded victory, keeping a changed aim setting, and the debug
 * screens. Each test reaches a fresh top menu through ToTopMenu and waits on the scene stack with
 * StepUntil and Settle. It reads or changes game objects only inside GameHarness.Run callbacks.
 * Tests that change global settings (Progress, Quality, Core.Debug, SPerformance.Enabled) or write
 * run.sav restore or delete them in finally blocks, so later tests start from the same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BossRushWin32;
using GameLib;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BossRush.Tests
{
    public class RunModesTests
    {
        /// <summary>
        /// Waits up to 600 steps until no scene transition is running and no next scene is still
        /// loading, then steps two more frames before the caller presses keys or reads the new top
        /// scene.
        /// </summary>
        static void Settle()
        {
            GameHarness.StepUntil(() => !GSceneManager.InTransition && !GSceneManager.WaitingForNextSceneToLoad, 600);
            GameHarness.Step(2);
        }

        /// <summary>
        /// Back to the title screen, then Enter as the keyboard player: a fresh top menu.
        /// </summary>
        static void ToTopMenu()
        {
            // clearSave is false so that a run.sav written earlier in the same test survives and
            // the top menu can list Continue.
            GameHarness.ToTitle(clearSave: false);
            GameHarness.Press(Keys.Enter);
            GameHarness.StepUntil(() => GameHarness.Top is SMenuTop);
            Settle();
        }

        [Fact]
        public void ContinueRestoresSavedRunAndDeletesSave()
        {
            // Solo, then Enter on the single-player menu, starts a normal run whose first player
            // is then given non-default values in every saved field.
            ToTopMenu();
            GameHarness.Choose("Solo");
            GameHarness.StepUntil(() => GameHarness.Top is SMenuSingle);
            Settle();
            GameHarness.Press(Keys.Enter);
            GameHarness.StepUntil(() => GameHarness.Top is SGame);
            Settle();

            PlayerConfig player = null;
            Task save = null;
            GameHarness.Run(() =>
            {
                var game = (SGame)GameHarness.Top;
                player = game._config.Players[0];
                // Every field is set away from its default (ship index 2, two seeded weapons,
                // score, HP, colour, an uncommon Decoy with two charges), so a save/load round
                // trip that dropped any one of them would fail an assertion below.
                player.SetShip(TShip.GetShipAtIndex(2));
                player.Primary = new TWeapon(7, 1234, TWeapon.eSlot.Primary);
                player.Secondary = new TWeapon(5, 99, TWeapon.eSlot.Secondary);
                player.Score = 4321;
                player.HP = 3;
                player.ShipColor = Microsoft.Xna.Framework.Color.Orange;
                player.Item = new TAbility.Decoy(TAbility.eRarity.Uncommon, 600);
                player.ItemCount = 2;
                // Saves this player at floor 6. The returned task is polled by stepping the game
                // rather than blocked on.
                save = g.SaveGame.Save(player, 6);
            });
            GameHarness.StepUntil(() => save.IsCompleted);
            Assert.True(File.Exists(Path.Combine(GameHarness.SaveDir, "run.sav")));

            ToTopMenu();
            // With a valid save present, Continue is the first top-menu entry.
            Assert.Equal("Continue", GameHarness.MenuEntries()[0]);
            GameHarness.Choose("Continue");
            GameHarness.StepUntil(() => GameHarness.Top is SGame);
            Settle();
            GameHarness.Run(() =>
            {
                var game = (SGame)GameHarness.Top;
                var p = game._config.Players[0];
                Assert.Equal(6, game._floor);
                Assert.Equal(4321, p.Score);
                Assert.Equal(3, p.HP);
                Assert.Equal((2, Microsoft.Xna.Framework.Color.Orange), (TShip.GetShipIndex(p.Ship), p.ShipColor));
                Assert.Equal((TAbility.eRarity.Uncommon, 2), (Assert.IsType<TAbility.Decoy>(p.Item).Rarity, p.ItemCount));
                // Weapons are compared by level seed, seed and slot. The next lines build a fresh
                // weapon from the same seeds (7, 1234) and require equal Damage, Cooldown, Range
                // and Volley, so the restored stats must match the ones those seeds produce.
                Assert.Equal((7, 1234, TWeapon.eSlot.Primary), (p.Primary._levelSeed, p.Primary._seed, p.Primary.Slot));
                Assert.Equal((5, 99, TWeapon.eSlot.Secondary), (p.Secondary._levelSeed, p.Secondary._seed, p.Secondary.Slot));
                var expected = new TWeapon(7, 1234, TWeapon.eSlot.Primary);
                Assert.Equal((expected.Damage, expected.Cooldown, expected.Range, expected.Volley), (p.Primary.Damage, p.Primary.Cooldown, p.Primary.Range, p.Primary.Volley));
            });
            // Once the run has been continued, the save file is gone.
            Assert.False(File.Exists(Path.Combine(GameHarness.SaveDir, "run.sav")));
            ToTopMenu();
        }

        [Fact]
        public void SaveOfAnotherSeedVersionOrUnreadableShowsNoContinue()
        {
            string path = Path.Combine(GameHarness.SaveDir, "run.sav");
            Task save = null;
            // A default one-player config saved at floor 4 gives a valid file to tamper with.
            GameHarness.Run(() => save = g.SaveGame.Save(new PlayerConfig(1), 4));
            GameHarness.StepUntil(() => save.IsCompleted);
            string text = File.ReadAllText(path);
            try
            {
                // Only the seed version is bumped by one. A save from another seed version must
                // not offer Continue.
                File.WriteAllText(path, text.Replace("SeedVersion=" + g.SeedVersion, "SeedVersion=" + (g.SeedVersion + 1)));
                ToTopMenu();
                Assert.DoesNotContain("Continue", GameHarness.MenuEntries());
                // Cuts the text at ShipIndex= and gives it the value "@", so the field cannot be
                // parsed and every field after it is missing.
                File.WriteAllText(path, text.Substring(0, text.IndexOf("ShipIndex=")) + "ShipIndex=@");
                ToTopMenu();
                Assert.DoesNotContain("Continue", GameHarness.MenuEntries());
            }
            finally
            {
                // The tampered file is deleted even when an assertion fails, so later tests do not
                // see it.
                File.Delete(path);
            }
        }

        [Fact]
        public void ChallengeStartsInArmoryOnFloor20AndVictoryOpensGrades()
        {
            int progress = 0;
            // Placeholder only; the Run below overwrites both progress and quality with the
            // current settings before changing them.
            var quality = g.OSettings.eQuality.Quality;
            // Performance drawing (no blur/bloom passes) only to keep the frames cheap under Xvfb.
            GameHarness.Run(() => { progress = g.Settings.Progress; quality = g.Settings.Quality; g.Settings.Progress = TShip.ShipCount; g.Settings.Quality = g.OSettings.eQuality.Performance; });
            try
            {
                ToTopMenu();
                GameHarness.Choose("Challenge");
                GameHarness.StepUntil(() => GameHarness.Top is SGame);
                Settle();
                SGame game = null;
                GameHarness.Run(() =>
                {
                    game = (SGame)GameHarness.Top;
                    // Challenge starts on floor 20, and the room is built from the armory
                    // template, read through the private Template field.
                    Assert.Equal(20, game._floor);
                    Assert.Same(TRoom.GetArmory(), GameHarness.Field<TRoom>(game.Room, "Template"));
                });
                // Starter loot: 2 primaries, 2 secondaries, 2 items, 15 ticks apart; then the floor is done.
                GameHarness.StepUntil(() => game._levelComplete, 300);
                // Six pickups: the two primaries, two secondaries and two items of the starter
                // loot.
                GameHarness.Run(() => Assert.Equal(6, GameHarness.Field<System.Collections.IList>(game, "_pickups").Count));

                // Stand on the elevator and CONNECT.
                GameHarness.Run(() =>
                {
                    // Takes the first armory cell whose collision is Elevator and moves player one
                    // onto it, which should show the btNextWave button within 60 steps.
                    var cell = TRoom.GetArmory().Collisions.AllPos().First(pos => TRoom.GetArmory().Collisions.Get(pos) == MRoom.eCollision.Elevator);
                    game._players[0].Position = MRoom.PosToVector(cell);
                });
                GameHarness.StepUntil(() => GameHarness.Field<CButton>(game, "btNextWave").Visible, 60);
                GameHarness.Press(Keys.Enter);
                // A new SGame instance replaces the armory scene, and it must be floor 21.
                GameHarness.StepUntil(() => GameHarness.Top is SGame next && next != game, 600);
                var boss = (SGame)GameHarness.Top;
                GameHarness.Run(() => Assert.Equal(21, boss._floor));

                // Past floor 15 a boss with the player behind it may flip round; its cells, kept
                // relative to the core, stay inside its 29x29 grid.
                MBoss first = null;
                // Waits up to 900 steps for the first MBoss to appear among the enemies.
                GameHarness.StepUntil(() => (first = boss.Enemies.OfType<MBoss>().FirstOrDefault()) != null, 900);
                GameHarness.Run(() =>
                {
                    float facing = first.Rotation;
                    var player = boss._players[0];
                    // Up to 50 tries: each puts the player 300 units opposite the boss's facing
                    // direction, then runs the turn-to-face state with 50. The loop stops as soon
                    // as Rotation changes, and the assertion requires that it did.
                    for (int i = 0; i < 50 && first.Rotation == facing; i++)
                    {
                        player.Position = first.Position - math.DirectionToVector(first.Rotation) * 300;
                        first.stateTurnToFacePlayer(player, 50);
                    }
                    Assert.NotEqual(facing, first.Rotation);
                    // Every placed cell must lie within ±14 of the core on both axes, which is
                    // exactly the 29 cells (14 + 1 + 14) of the grid.
                    Assert.All(GameHarness.Field<List<Position>>(first, "_placed"), p => Assert.True(Math.Abs(p.X) <= 14 && Math.Abs(p.Y) <= 14));
                });

                GameHarness.StepUntil(() =>
                {
                    // Kills any boss still alive on every step until the stats page is on top, for
                    // at most 3000 steps.
                    if (boss.Enemies.Any(e => e is MBoss)) boss.DebugKill();
                    return GameHarness.Top is SStatsPage;
                }, 3000);
                Settle();
                GameHarness.Run(() =>
                {
                    var grades = GameHarness.Field<System.Collections.Generic.List<CLabel>>(GameHarness.Top, "_grades");
                    // Seven grade labels, each a single letter from F to S.
                    Assert.Equal(7, grades.Count);
                    Assert.All(grades, l => Assert.Contains(l.Text, new[] { "F", "D", "C", "B", "A", "S" }));
                });
                GameHarness.Press(Keys.Enter);
                GameHarness.StepUntil(() => GameHarness.Top is SMenuTop);
            }
            finally
            {
                // Puts back the progress and quality read before the test.
                GameHarness.Run(() => { g.Settings.Progress = progress; g.Settings.Quality = quality; });
            }
        }

        [Fact]
        public void ChangedSoloAimIsSavedOnReturnToMenu()
        {
            ToTopMenu();
            GameHarness.Choose("Solo");
            GameHarness.StepUntil(() => GameHarness.Top is SMenuSingle);
            Settle();
            GameHarness.Press(Keys.Enter);
            GameHarness.StepUntil(() => GameHarness.Top is SGame);
            Settle();
            // Filled inside Run. It must differ from DefaultAim for the later disk check to prove
            // that anything was saved.
            PlayerConfig.eAimAssist aim = 0;
            GameHarness.Run(() =>
            {
                var player = ((SGame)GameHarness.Top)._config.Players[0];
                player.ToggleAimAssist();
                aim = player.AimAssist;
                Assert.NotEqual(g.Settings.DefaultAim, aim);
            });

            // Pause, SURRENDER, confirm.
            GameHarness.Press(Keys.Escape);
            GameHarness.StepUntil(() => GameHarness.Top is SPause);
            Settle();
            GameHarness.Choose("SURRENDER");
            GameHarness.StepUntil(() => GameHarness.Top is SConfirm);
            Settle();
            GameHarness.Press(Keys.Enter);
            GameHarness.StepUntil(() => GameHarness.Top is SMenuTop);
            // Polls up to 120 steps, loading a fresh OSettings from disk each time. A load that
            // throws, for example while the file is still being written, counts as not yet saved.
            GameHarness.StepUntil(() =>
            {
                var saved = new g.OSettings();
                try { saved.Load(); } catch (System.Exception) { return false; }
                return saved.DefaultAim == aim;
            }, 120);
        }

        [Fact]
        public void DebugPanelUnlockAllUnlocksEveryShip()
        {
            int progress = 0;
            // Progress 1 and Core.Debug on before reaching the top menu and pressing F12. The
            // originals are kept for the finally block.
            GameHarness.Run(() => { progress = g.Settings.Progress; g.Settings.Progress = 1; Core.Debug = true; });
            try
            {
                ToTopMenu();
                GameHarness.Press(Keys.F12);
                GameHarness.StepUntil(() => GameHarness.Top is SDebug);
                Settle();
                GameHarness.Run(() =>
                {
                    var bt = GameHarness.Top.iface.AllControlsRecursive().OfType<CButton>().Single(b => b.Label == "Unlock All");
                    bt.Activate();
                    // HasUnlocks must be false once Unlock All has been activated.
                    Assert.False(g.Settings.HasUnlocks());
                });
                GameHarness.Press(Keys.Escape);
                GameHarness.StepUntil(() => GameHarness.Top is SMenuTop);

                // The Performance box records frames; F11 shows them and Esc closes the overlay.
                GameHarness.Run(() => SPerformance.Enabled = true);
                GameHarness.Press(Keys.F11);
                GameHarness.StepUntil(() => GameHarness.Top is SPerformance);
                GameHarness.Press(Keys.Escape);
                GameHarness.StepUntil(() => GameHarness.Top is SMenuTop);
            }
            finally
            {
                // Restores progress and switches the debug flag and performance recording off
                // again.
                GameHarness.Run(() => { g.Settings.Progress = progress; Core.Debug = false; SPerformance.Enabled = false; });
            }
        }
    }
}
