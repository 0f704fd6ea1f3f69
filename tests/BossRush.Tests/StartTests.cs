/*
 * Covers starting the game, joining on the title screen and the Exit entry. It checks that the
 * window matches the display, that the settings file survives save and load (including tiny values
 * and unknown fields), which input device becomes the leader, and that the top menu's Exit asks
 * the engine to close. Leader waits for the top menu to settle and reads its private leader
 * config. J22 cancels the engine's Exiting event so the request can be counted while the game
 * keeps running.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BossRushWin32;
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BossRush.Tests
{
    /// <summary>
    /// Start (J01), joining on the title (J02) and Exit (J22).
    /// </summary>
    public class StartTests
    {
        static PlayerConfig Leader()
        {
            GameHarness.Settle<SMenuTop>();
            PlayerConfig p = null;
            GameHarness.Run(() => p = GameHarness.Field<PlayerConfig>(GameHarness.Top, "_leader"));
            return p;
        }

        [Fact]
        public void J01_WindowCoversTheScreenAndSettingsSaveWhereOSaveNamesThem()
        {
            GameHarness.Start();
            int w = 0, h = 0, dw = 0, dh = 0;
            GameHarness.Run(() =>
            {
                w = GScreen.width; h = GScreen.height;
                dw = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                dh = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
            });
            // The back buffer must equal the adapter's current display mode.
            Assert.Equal((dw, dh), (w, h));
            // The X window itself, which a borderless full screen does not enlarge without a window manager.
            var xdo = Process.Start(new ProcessStartInfo("xdotool", "search --name \"^Binary Heresy$\" getwindowgeometry --shell") { RedirectStandardOutput = true });
            string geo = xdo.StandardOutput.ReadToEnd();
            xdo.WaitForExit();
            Assert.Contains("WIDTH=" + w + "\n", geo);
            Assert.Contains("HEIGHT=" + h + "\n", geo);

            string file = Path.Combine(GameHarness.ConfigHome, "MelsaTec", "BossRushWin32", "settings.sav");
            Task save = null;
            GameHarness.Run(() => save = g.Settings.SaveAsync());
            GameHarness.StepUntil(() => save.IsCompleted, 60);
            // Rethrows any exception from the save, so a failed write fails the test here.
            save.GetAwaiter().GetResult();
            Assert.Contains("FullScreen=", File.ReadAllText(file));
            float volume = 0;
            // Changes the volume only in memory, then Load reads the file back, which must bring
            // the saved value back.
            GameHarness.Run(() => { volume = g.Settings.MusicVolume; g.Settings.MusicVolume = volume + 0.5f; g.Settings.Load(); });
            Assert.Equal(volume, g.Settings.MusicVolume);

            // A tiny volume is written in exponent form, and a field this version lacks is read past.
            GameHarness.Run(() => { g.Settings.MusicVolume = 1E-05f; save = g.Settings.SaveAsync(); });
            GameHarness.StepUntil(() => save.IsCompleted, 60);
            // Inserts an unknown field holding an array just before FullScreen. Load must skip it
            // and still read the fields after it.
            File.WriteAllText(file, File.ReadAllText(file).Replace("FullScreen=", "Retired=[1,\"a\"],\nFullScreen="));
            float loaded = 0;
            // After reading the value back, puts the original volume back and saves it so later
            // tests get the normal settings file.
            GameHarness.Run(() => { g.Settings.Load(); loaded = g.Settings.MusicVolume; g.Settings.MusicVolume = volume; save = g.Settings.SaveAsync(); });
            GameHarness.StepUntil(() => save.IsCompleted, 60);
            Assert.Equal(1E-05f, loaded);
        }

        [Fact]
        public void J02_TitleReadsConnectAndEnterSpaceOrPadStartJoinAsPlayerOne()
        {
            var title = GameHarness.ToTitle();
            // The title's new-game button reads CONNECT.
            Assert.Equal("CONNECT", GameHarness.Field<CButton>(title, "btNewGame").Label);
            GameHarness.Press(Keys.Enter);
            Assert.True(Leader().UseKeyboard);

            GameHarness.ToTitle();
            GameHarness.Press(Keys.Space);
            Assert.True(Leader().UseKeyboard);

            GameHarness.ToTitle();
            GameHarness.PadPress(0, Buttons.Start);
            // Start on pad 0 makes the first gamepad the leader's controller instead of the
            // keyboard.
            Assert.Same(GGamepad.GamePads().First(), Leader().Controller);
        }

        [Fact]
        public void J22_ExitEntryOfTheFullScreenTopMenuAsksTheEngineToExit()
        {
            // Full screen, as it starts: the entry is listed for a keyboard leader.
            GameHarness.Run(() => GScreen.SetFullScreen(true));
            GameHarness.ToTitle();
            GameHarness.Press(Keys.Enter);
            // Called only to wait until the top menu has settled.
            Leader();
            int exits = 0;
            System.EventHandler<ExitingEventArgs> cancel = (s, e) => { exits++; e.Cancel = true; };
            GameHarness.Run(() => GameHarness.Game.Exiting += cancel);
            try
            {
                var list = GameHarness.Top.iface.AllControlsRecursive().OfType<CListView>().Single();
                // Finds the index of the Exit item by reading each item's Text property through
                // reflection.
                int idx = Enumerable.Range(0, list.Count).Single(i => (string)list.GetItem(i).GetType().GetProperty("Text").GetValue(list.GetItem(i)) == "Exit");
                // Presses Down idx + 1 times, four presses when Exit is at index 3, before Enter.
                for (int i = 0; i <= idx; i++)
                    GameHarness.Press(Keys.Down);
                GameHarness.Press(Keys.Enter);
                GameHarness.Step(2);
                // Exactly one exit request must have reached the engine, and the handler cancelled
                // it.
                Assert.Equal(1, exits);
            }
            finally
            {
                // Removes the cancelling handler so the game can still exit normally later.
                GameHarness.Run(() => GameHarness.Game.Exiting -= cancel);
            }
        }
    }
}
