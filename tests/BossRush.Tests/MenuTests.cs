/*
 * Runs the menu screens end to end on the running game, feeding keys, mouse states and pad buttons
 * through GameHarness and waiting with Settle or StepUntil for the expected scene to reach the
 * top. ToTopMenu is the common start: it goes back to the title, sets Progress, joins as player 1
 * and returns the top menu's leader, whose settings later steps check. Private state is read by
 * field name through GameHarness.Field, so the tests depend on those names. Tests that write the
 * scores or settings file remove or reset it afterwards, so later tests start from defaults.
 */
using System;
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
    /// The menu jobs (J03, J05, J07-J12), each started from a top menu launched the way the title
    /// screen launches it, and driven by keys, clicks and pad buttons.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Fades to the title, as backing out of the top menu does, and joins there as player 1
        /// with Enter, or with Start on the pad when padIndex is given.
        /// </summary>
        static PlayerConfig ToTopMenu(int padIndex = -1, int progress = 1)
        {
            // Starting from the title gives every test the same screen, whatever the previous test
            // left.
            GameHarness.ToTitle();
            // Progress is set before joining, so the top menu builds its entries for that
            // progress.
            GameHarness.Run(() => g.Settings.Progress = progress);
            if (padIndex < 0)
                GameHarness.Press(Keys.Enter);
            else
                GameHarness.PadPress(padIndex, Buttons.Start);
            GameHarness.Settle<SMenuTop>();
            PlayerConfig player = null;
            // _leader is private; it is read inside Run and returned to the test for its checks.
            GameHarness.Run(() => player = GameHarness.Field<PlayerConfig>(GameHarness.Top, "_leader"));
            return player;
        }

        /// <summary>
        /// Fails unless every document viewer on the top scene has drawn something (its tables or
        /// text) into the image it shows.
        /// </summary>
        static void AssertViewersShowContent()
        {
            GameHarness.Run(() =>
            {
                // The viewers draw into a render target kept in _render; any pixel with nonzero
                // alpha shows that something was drawn.
                var viewers = GameHarness.Top.iface.AllControlsRecursive().OfType<CFlowDocumentViewer>().ToList();
                Assert.NotEmpty(viewers);
                foreach (var v in viewers)
                {
                    var target = GameHarness.Field<ORenderTarget>(v, "_render").Target;
                    var pixels = new Color[target.Width * target.Height];
                    target.GetData(pixels);
                    Assert.Contains(pixels, c => c.A != 0);
                }
            });
        }

        /// <summary>
        /// Every controls help on the top screen has laid its table out: it has a width, and its
        /// rows stack to a height, rather than every cell lying at one point.
        /// </summary>
        static void AssertControlTablesLaidOut()
        {
            GameHarness.Run(() =>
            {
                var helps = GameHarness.Top.iface.AllControlsRecursive().OfType<CControls>().ToList();
                Assert.NotEmpty(helps);
                foreach (var h in helps)
                {
                    var table = GameHarness.Field<TableRenderer>(h, "_table");
                    // A table with zero width or height has not been laid out; the message gives
                    // its size.
                    Assert.True(table.W > 0 && table.H > 0, "table " + table.W + "x" + table.H);
                }
            });
        }

        [Fact]
        public void J03_TopMenuListsEntriesByConditionAndEscapeReturnsToTitle()
        {
            var player = ToTopMenu();
            bool full = false;
            // Exit is listed only in full screen, so the expected list depends on the current
            // mode.
            GameHarness.Run(() => full = GScreen.IsFullScreen);
            var expected = new[] { "Solo", "Co-Op", "High Scores", "Options" }.Concat(full ? new[] { "Exit" } : new string[0]);
            Assert.Equal(expected, GameHarness.MenuEntries());

            // With a saved run, the next top menu offers Continue first.
            GameHarness.Run(() => g.SaveGame.Save(player, 3).Wait());
            GameHarness.Press(Keys.Escape);
            GameHarness.Settle<SMenuWaitForInput>();
            GameHarness.Press(Keys.Enter);
            GameHarness.Settle<SMenuTop>();
            Assert.Equal("Continue", GameHarness.MenuEntries()[0]);

            // Joined from pad 0 with Progress at TShip.ShipCount, the list gains Challenge and
            // here always ends with Exit; B on the pad then backs out to the title.
            ToTopMenu(0, TShip.ShipCount);
            Assert.Equal(new[] { "Solo", "Challenge", "Co-Op", "High Scores", "Options", "Exit" }, GameHarness.MenuEntries());
            GameHarness.PadPress(0, Buttons.B);
            GameHarness.Settle<SMenuWaitForInput>();
        }

        [Fact]
        public void J05_SoloRefusesLockedShipAndEnterLaunchesFloorOne()
        {
            var player = ToTopMenu();
            GameHarness.Choose("Solo");
            GameHarness.Settle<SMenuSingle>();

            Color before = player.ShipColor;
            // The button is activated directly, not by key; the assert only needs the leader's
            // colour to differ from before.
            GameHarness.Run(() => GameHarness.Top.iface.AllControlsRecursive().OfType<CTextOnlyButton>()
                .Single(b => b.Label == "Change Color").Activate());
            Assert.NotEqual(before, player.ShipColor);

            // Ship 2 is locked at progress 1.
            GameHarness.Press(Keys.Right);
            GameHarness.Press(Keys.Right);
            GameHarness.Step(30);
            GameHarness.Press(Keys.Enter);
            GameHarness.Step(30);
            Assert.IsType<SMenuSingle>(GameHarness.Top);

            GameHarness.Press(Keys.Left);
            GameHarness.Step(30);
            GameHarness.Press(Keys.Enter);
            GameHarness.StepUntil(() => GameHarness.Top is SGame, 1200);
            GameHarness.Run(() => Assert.Equal(1, ((SGame)GameHarness.Top)._floor));
            Assert.Equal(1, TShip.GetShipIndex(player.Ship));
        }

        /// <summary>
        /// Reads the Co-Op screen's current error text through its private _errAnim, or gives null
        /// when there is no error animation.
        /// </summary>
        static string CoopError()
        {
            string text = null;
            GameHarness.Run(() =>
            {
                var anim = GameHarness.Field<object>(GameHarness.Top, "_errAnim");
                text = anim == null ? null : GameHarness.Field<string>(anim, "_text");
            });
            return text;
        }

        [Fact]
        public void J07_CoopRefusesUntilTwoReadyPlayersThenLaunches()
        {
            ToTopMenu();
            GameHarness.Choose("Co-Op");
            GameHarness.Settle<SMenuCoop>();

            // Enter with only the leader joined is refused.
            GameHarness.Press(Keys.Enter);
            GameHarness.Step();
            Assert.Equal("Waiting for players", CoopError());

            // Start from pad 1 joins a second player who is not yet ready; a second Start from the
            // same pad is what lets the next Enter launch the game.
            GameHarness.PadPress(1, Buttons.Start);
            GameHarness.Step(5);
            GameHarness.Press(Keys.Enter);
            GameHarness.Step();
            Assert.Equal("Not all players ready", CoopError());
            Assert.IsType<SMenuCoop>(GameHarness.Top);

            GameHarness.PadPress(1, Buttons.Start);
            GameHarness.Press(Keys.Enter);
            GameHarness.StepUntil(() => GameHarness.Top is SGame, 1200);
        }

        [Fact]
        public void J08_J09_HighScoresShowsScoresFileAndCreditsRoundTrip()
        {
            Directory.CreateDirectory(GameHarness.SaveDir);
            // The file holds one single-player line for ZED and two multiplayer lines for DUO and
            // TWO; it is deleted in finally.
            File.WriteAllText(Path.Combine(GameHarness.SaveDir, "scores.sav"),
                "1\n{SinglePlayer={Names=[\"ZED\"],Scores=[123],Inputs=[1],ShipIdx=[2]},\nMultiPlayer={Names=[\"DUO\",\"TWO\"],Scores=[50,40],Inputs=[0,1],ShipIdx=[0,1]}}");
            try
            {
                ToTopMenu();
                GameHarness.Choose("High Scores");
                GameHarness.Settle<SMenuHighScores>();
                GameHarness.Run(() =>
                {
                    var scores = GameHarness.Field<HighScores>(GameHarness.Top, "_scores");
                    Assert.Equal(new[] { "ZED" }, scores.SinglePlayer.Select(l => l.Name));
                    Assert.Equal(new[] { "DUO", "TWO" }, scores.MultiPlayer.Select(l => l.Name));
                    Assert.Equal(2, GameHarness.Top.iface.AllControlsRecursive().OfType<CHighScores>().Count());
                });
                AssertViewersShowContent();

                // Credits by a mouse click on its button.
                Rectangle r = Rectangle.Empty;
                GameHarness.Run(() =>
                {
                    var bt = GameHarness.Top.iface.AllControlsRecursive().OfType<CTextOnlyButton>().Single(b => b.Label == "Credits");
                    r = new Rectangle(bt.X, bt.Y, bt.W, bt.H);
                });
                // The mouse first rests over the button's centre with the button up, so the press
                // that follows starts over it, and the release then completes the click.
                GameHarness.Mouse = new MouseState(r.Center.X, r.Center.Y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                GameHarness.Step(2);
                GameHarness.Mouse = new MouseState(r.Center.X, r.Center.Y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                GameHarness.Step();
                GameHarness.Mouse = new MouseState(r.Center.X, r.Center.Y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                GameHarness.Settle<SMenuCredits>();
                AssertViewersShowContent();

                // Escape from Credits returns to High Scores, and Back from there returns to the
                // top menu.
                GameHarness.Press(Keys.Escape);
                GameHarness.Settle<SMenuHighScores>();
                GameHarness.Press(Keys.Back);
                GameHarness.Settle<SMenuTop>();
            }
            finally
            {
                File.Delete(Path.Combine(GameHarness.SaveDir, "scores.sav"));
            }
        }

        [Fact]
        public void J10_OptionsRowsChangeSettingsAndBackWritesSettingsFile()
        {
            // Starts with no settings file and default settings, so each row's first change is
            // from a known value.
            DefaultSettings();
            ToTopMenu();
            GameHarness.Choose("Options");
            GameHarness.Settle<SMenuOptions>();

            // Focus starts on Input Method; Down passes the Controls button to reach Music Volume.
            GameHarness.Press(Keys.Down);
            GameHarness.Press(Keys.Down);
            GameHarness.Press(Keys.A);           // music volume down
            GameHarness.Press(Keys.Down);
            GameHarness.Press(Keys.A);           // effects volume down
            GameHarness.Press(Keys.Down);
            GameHarness.Press(Keys.D);           // windowed
            GameHarness.Press(Keys.Down);
            GameHarness.Press(Keys.D);           // Small
            GameHarness.Press(Keys.D);           // Medium
            GameHarness.Press(Keys.Down);
            GameHarness.Press(Keys.D);           // shake disabled
            GameHarness.Press(Keys.Down);
            GameHarness.Press(Keys.D);           // performance
            GameHarness.Step(20);
            // Escape leaves Options, which writes settings.sav; a new OSettings then reads it
            // back.
            GameHarness.Press(Keys.Escape);
            GameHarness.Settle<SMenuTop>();

            // A new OSettings loaded from disk, not g.Settings, so the checks are on what was
            // written.
            var read = new g.OSettings();
            GameHarness.Run(() => Assert.True(read.Load()));
            Assert.True(read.MusicVolume < 0.75f);
            Assert.True(read.EffectsVolume < 0.75f);
            Assert.False(read.FullScreen);
            // Two Ds from the default scale pass Small and reach Medium, which is stored as
            // eScale.Normal.
            Assert.Equal(g.OSettings.eScale.Normal, read.ScaleOverride);
            // Disabling shake is stored as ComfortMode true.
            Assert.True(read.ComfortMode);
            Assert.Equal(g.OSettings.eQuality.Performance, read.Quality);
            GameHarness.Run(() => Assert.False(GScreen.IsFullScreen));

            // Reset again so the file written here does not carry over into later tests.
            DefaultSettings();
        }

        /// <summary>
        /// No settings file and the default settings in force: full screen at the automatic scale.
        /// </summary>
        static void DefaultSettings()
        {
            GameHarness.Run(() =>
            {
                // Deletes the file and replaces g.Settings, then applies full screen and scale
                // again so the window matches the fresh settings.
                File.Delete(Path.Combine(GameHarness.SaveDir, "settings.sav"));
                g.Settings = new g.OSettings();
                GScreen.SetFullScreen(g.Settings.FullScreen);
                GScreen.SetScale(Main.Current.GetScale());
            });
        }

        [Fact]
        public void J11_InputMethodSwitchesToPadAndBackWithConfirmation()
        {
            var player = ToTopMenu();
            GameHarness.Choose("Options");
            GameHarness.Settle<SMenuOptions>();

            // Input Method has the focus first, so D moves it to Gamepad; Escape then asks for a
            // pad to confirm.
            GameHarness.Press(Keys.D);           // Input Method: Gamepad
            GameHarness.Press(Keys.Escape);
            GameHarness.Settle<SConfirmGamepad>();
            // Pad 2 in the harness is the controller with Index 3, as pad indices count from 1.
            GameHarness.PadPress(2, Buttons.Start);
            GameHarness.Settle<SMenuTop>();
            Assert.False(player.UseKeyboard);
            Assert.Equal(3, player.Controller.Index);

            // Now on the pad, whose cursor comes back on Options: Input Method back to Keyboard,
            // B, then Enter confirms.
            GameHarness.PadPress(2, Buttons.A);
            GameHarness.Settle<SMenuOptions>();
            GameHarness.PadPress(2, Buttons.DPadLeft);
            GameHarness.PadPress(2, Buttons.B);
            GameHarness.Settle<SConfirmKeyboard>();
            GameHarness.Press(Keys.Enter);
            GameHarness.Settle<SMenuTop>();
            Assert.True(player.UseKeyboard);
            Assert.False(player.UseController);
        }

        [Fact]
        public void J12_ControlsScreenFromOptionsAndPadBLeavesIt()
        {
            ToTopMenu(0);
            // Options is the fourth entry for a pad leader; the pad starts on Solo.
            int idx = Array.IndexOf(GameHarness.MenuEntries(), "Options");
            for (int i = 0; i < idx; i++)
                GameHarness.PadPress(0, Buttons.DPadDown);
            GameHarness.PadPress(0, Buttons.A);
            GameHarness.Settle<SMenuOptions>();

            GameHarness.PadPress(0, Buttons.DPadDown);       // Controls button
            GameHarness.PadPress(0, Buttons.A);
            GameHarness.Settle<SMenuControls>();
            AssertViewersShowContent();
            AssertControlTablesLaidOut();
            GameHarness.PadPress(0, Buttons.B);
            GameHarness.Settle<SMenuOptions>();

            // In a solo game: Esc pauses, CONTROLS opens the help, Esc closes it again.
            ToTopMenu();
            GameHarness.Choose("Solo");
            GameHarness.Settle<SMenuSingle>();
            // Enter on the Solo screen launches with the ship already chosen.
            GameHarness.Press(Keys.Enter);
            GameHarness.Settle<SGame>();
            GameHarness.Press(Keys.Escape);
            GameHarness.Settle<SPause>();
            // Choose picks the pause entry by its label.
            GameHarness.Choose("CONTROLS");
            GameHarness.Settle<SControls>();
            AssertControlTablesLaidOut();
            GameHarness.Press(Keys.Escape);
            GameHarness.Settle<SPause>();
        }
    }
}
