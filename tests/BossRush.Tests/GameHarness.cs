using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using BossRushWin32;
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BossRush.Tests
{
    /// <summary>
    /// Starts the real program (Main, as Program.Main does) once per test run, on a thread of its
    /// own that owns the GL context, and steps it one frame at a time. Input reaches the game
    /// through the Source delegates of GKeyboard, GMouse and GGamepad.
    /// </summary>
    public static class GameHarness
    {
        public static KeyboardState Keys;
        public static MouseState Mouse;
        public static GamePadState[] Pads = new GamePadState[4];
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "bossrush-tests-" + Environment.ProcessId);
        public static string SaveDir { get { return Path.Combine(ConfigHome, "MelsaTec", "BossRushWin32"); } }

        static Main _main;
        static Thread _thread;
        static readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();

        public static Main Game { get { Start(); return _main; } }

        public static IScene Top { get { return GSceneManager.LoopScenesFrontToBack().FirstOrDefault(); } }

        /// <summary>
        /// Runs the action on the game thread and waits for it.
        /// </summary>
        public static void Run(Action act)
        {
            Start();
            RunRaw(act);
        }

        static void RunRaw(Action act)
        {
            if (Thread.CurrentThread == _thread) { act(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _work.Add(() => { try { act(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void Start()
        {
            if (_thread != null) return;
            Directory.CreateDirectory(ConfigHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            _thread = new Thread(() => { foreach (var act in _work.GetConsumingEnumerable()) act(); }) { IsBackground = true };
            _thread.Start();
            RunRaw(() =>
            {
                _main = new Main();
                // Frames are stepped as fast as they can be drawn; the game counts frames, not time.
                _main.IsFixedTimeStep = false;
            });
            StepUntil(() => Top is SMenuWaitForInput, 1200);
        }

        public static void Step(int frames = 1)
        {
            Run(() =>
            {
                for (int i = 0; i < frames; i++)
                {
                    GKeyboard.Source = () => Keys;
                    GMouse.Source = () => Mouse;
                    GGamepad.Source = p => Pads[p];
                    _main.RunOneFrame();
                }
            });
        }

        /// <summary>
        /// Steps until the condition holds (checked on the game thread); fails after max frames.
        /// </summary>
        public static void StepUntil(Func<bool> condition, int max = 600)
        {
            for (int i = 0; i < max; i++)
            {
                bool met = false;
                RunRaw(() => met = condition());
                if (met) return;
                RunRaw(() =>
                {
                    GKeyboard.Source = () => Keys;
                    GMouse.Source = () => Mouse;
                    GGamepad.Source = p => Pads[p];
                    _main.RunOneFrame();
                });
            }
            Assert.Fail("condition not met after " + max + " frames; top scene: " + Top?.GetType().Name);
        }

        /// <summary>
        /// Waits for a scene of type T, other than old, to be on top with no transition running.
        /// </summary>
        public static void Settle<T>(IScene old = null) where T : IScene
        {
            StepUntil(() => Top is T && Top != old && !GSceneManager.InTransition, 900);
            Step(2);
        }

        /// <summary>
        /// No keys, no pads and, unless clearSave is false, no saved run; a fresh title launched as
        /// backing out of the top menu launches it.
        /// </summary>
        internal static SMenuWaitForInput ToTitle(bool clearSave = true)
        {
            Start();
            Keys = new KeyboardState();
            Mouse = new MouseState();
            for (int i = 0; i < 4; i++)
                Pads[i] = new GamePadState();
            Step(2);
            IScene old = null;
            Run(() =>
            {
                old = Top;
                if (clearSave)
                    g.SaveGame.Clear();
                // A title that another test left by launching over it would still take pad joins.
                foreach (var l in GGamepad.evNewPlayerJoined.Listeners().ToList())
                    GGamepad.evNewPlayerJoined.Unsubscribe(l);
                GSceneManager.Launch(new SMenuWaitForInput(), new STMenuFade());
            });
            Settle<SMenuWaitForInput>(old);
            return (SMenuWaitForInput)Top;
        }

        /// <summary>
        /// Holds the keys down for one frame, then releases them for one.
        /// </summary>
        public static void Press(params Keys[] keys)
        {
            Keys = new KeyboardState(keys);
            Step();
            Keys = new KeyboardState();
            Step();
        }

        /// <summary>
        /// The pad in slot i is plugged in and presses the buttons for one frame, then lets go for one.
        /// </summary>
        public static void PadPress(int i, params Buttons[] buttons)
        {
            Pads[i] = new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, buttons);
            Step();
            Pads[i] = new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, new Buttons[0]);
            Step();
        }

        /// <summary>
        /// A field of the object or of one of its base classes, public or not.
        /// </summary>
        public static T Field<T>(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (f != null) return (T)f.GetValue(o);
            }
            return default(T);
        }

        /// <summary>
        /// The entries of the top scene's menu list.
        /// </summary>
        public static string[] MenuEntries()
        {
            string[] names = null;
            Run(() =>
            {
                var list = Top.iface.AllControlsRecursive().OfType<CListView>().Single();
                names = Enumerable.Range(0, list.Count)
                    .Select(i => (string)list.GetItem(i).GetType().GetProperty("Text").GetValue(list.GetItem(i)))
                    .ToArray();
            });
            return names;
        }

        /// <summary>
        /// Moves the top scene's menu cursor from where it is onto the entry and chooses it with Enter.
        /// </summary>
        public static void Choose(string entry)
        {
            int idx = Array.IndexOf(MenuEntries(), entry);
            Assert.True(idx >= 0, entry + " is not in the menu");
            int sel = 0;
            Run(() => sel = Top.iface.AllControlsRecursive().OfType<CListView>().Single().SelectedIdx);
            for (int i = sel; i < idx; i++)
                Press(Microsoft.Xna.Framework.Input.Keys.Down);
            Press(Microsoft.Xna.Framework.Input.Keys.Enter);
        }
    }
}
