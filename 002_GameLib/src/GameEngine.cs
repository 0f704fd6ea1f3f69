using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GameLib
{
    /// <summary>
    /// The framework's Game. Runs the input, loading, animation and scene services once per update
    /// and the scene stack once per draw. All awaits in game code continue on the game thread,
    /// at the start of the next update.
    /// </summary>
    public class GameEngine : Game
    {
        public static GameEngine Current;

        /// <summary>
        /// Engine updates so far. Declared new so that it hides Game.Tick().
        /// </summary>
        public static new int Tick;

        /// <summary>
        /// Draws only every other frame.
        /// </summary>
        public bool HalfDrawRate;

        // The most samples asked of the device; Mesa's software renderer allows no more.
        const int MaxMultiSampleCount = 4;

        GraphicsDeviceManager _graphics;
        bool _debug;
        bool _windowDirty;
        int _drawCount;
        int _scaledWidth, _scaledHeight;
        GameSynchronizationContext _context = new GameSynchronizationContext();

        public GameEngine(string contentRoot, bool debug)
        {
            Current = this;
            _debug = debug;
            Core.Debug = debug;
            Content.RootDirectory = contentRoot == "" ? "Content" : contentRoot;

            _graphics = new GraphicsDeviceManager(this);
            _graphics.PreparingDeviceSettings += graphics_PreparingDeviceSettings;
            _InitializeScreen(_graphics);

            Window.ClientSizeChanged += Window_ClientSizeChanged;
            Window.TextInput += Window_TextInput;
        }

        #region Window
        /// <summary>
        /// Sets up the GraphicsDeviceManager before the device exists.
        /// </summary>
        protected virtual void _InitializeScreen(GraphicsDeviceManager graphics)
        {
            _PrepareWindow(graphics);
        }

        void _PrepareWindow(GraphicsDeviceManager graphics)
        {
            graphics.PreferredBackBufferWidth = _InitialWidth();
            graphics.PreferredBackBufferHeight = _InitialHeight();
            graphics.IsFullScreen = _InitFullScreen();
            IsMouseVisible = _GetIsMouseVisible();
        }

        /// <summary>
        /// Marks the window settings (size, full screen, cursor) to be read again by the next
        /// ApplyWindowChanges.
        /// </summary>
        protected void FlagWindowAsDirty()
        {
            _windowDirty = true;
        }

        protected void ApplyWindowChanges()
        {
            if (!_windowDirty) return;
            _windowDirty = false;

            _ApplyAutoDisplayMode();
            _PrepareWindow(_graphics);
            _graphics.ApplyChanges();
            _CheckScreenSize();
        }

        /// <summary>
        /// PickLowest27Inch sizes the window (windowed) to the lower of the display and a 27-inch
        /// monitor (2560x1440) before the application's own settings are applied. A borderless
        /// full screen keeps that window size where no window manager enlarges it (Xvfb).
        /// </summary>
        void _ApplyAutoDisplayMode()
        {
            if (GScreen.AutoDisplayMode != GScreen.eAutoDisplaySizeMode.PickLowest27Inch) return;
            var mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            _graphics.IsFullScreen = false;
            _graphics.PreferredBackBufferWidth = Math.Min(mode.Width, 2560);
            _graphics.PreferredBackBufferHeight = Math.Min(mode.Height, 1440);
            _graphics.ApplyChanges();
        }

        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            var pp = e.GraphicsDeviceInformation.PresentationParameters;
            if (pp.MultiSampleCount > MaxMultiSampleCount)
                pp.MultiSampleCount = MaxMultiSampleCount;
        }

        void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            // Keeps the user's window size for later device resets (e.g. leaving full screen).
            if (!_graphics.IsFullScreen && Window.ClientBounds.Width > 0 && Window.ClientBounds.Height > 0)
            {
                _graphics.PreferredBackBufferWidth = Window.ClientBounds.Width;
                _graphics.PreferredBackBufferHeight = Window.ClientBounds.Height;
            }
            _CheckScreenSize();
        }

        /// <summary>
        /// Tells GScreen when the back buffer size differs from the one it knows, and sets the
        /// scale again for each new size (GScreen.SetFullScreen resizes GScreen on its own).
        /// </summary>
        void _CheckScreenSize()
        {
            if (GScreen.device == null) return;
            var pp = GraphicsDevice.PresentationParameters;
            int w = pp.BackBufferWidth, h = pp.BackBufferHeight;
            // A minimised window reports an empty back buffer.
            if (w <= 0 || h <= 0) return;

            if (w != GScreen.width || h != GScreen.height)
                GScreen.OnResize(w, h);

            if (w == _scaledWidth && h == _scaledHeight) return;
            _scaledWidth = w;
            _scaledHeight = h;
            if (GScreen.ApplicationSetsScale)
                GScreen.SetScale(GetScaleForWindow());
        }

        void Window_TextInput(object sender, TextInputEventArgs e)
        {
            GKeyboard.OnTextInput(e.Character);
        }
        #endregion

        #region Overrides for the application
        /// <summary>
        /// Runs once the launch content is loaded: shows the splash while the menu loads, then
        /// launches the first screen.
        /// </summary>
        public virtual async Task _AsyncMain()
        {
            load.Menu.Preload();
            await GSceneManager.RunScene(new SSplash(_debug));
            await GSceneManager.Launch(_GetFirstScreen(), _GetFirstTransition());
        }

        protected virtual IScene _GetFirstScreen()
        {
            return null;
        }

        protected virtual ITransition _GetFirstTransition()
        {
            return null;
        }

        public virtual float GetScaleForWindow()
        {
            return 1f;
        }

        protected virtual int _InitialHeight()
        {
            return GraphicsDeviceManager.DefaultBackBufferHeight;
        }

        protected virtual int _InitialWidth()
        {
            return GraphicsDeviceManager.DefaultBackBufferWidth;
        }

        protected virtual Color _GetDefaultBackColor()
        {
            return Color.Black;
        }

        protected virtual bool _GetIsMouseVisible()
        {
            return true;
        }

        protected virtual bool _InitFullScreen()
        {
            return false;
        }

        /// <summary>
        /// Drawn after the scene stack, inside the same draw block.
        /// </summary>
        protected virtual void _DrawAfterStack()
        {
        }

        /// <summary>
        /// The application's own loading, awaited after the launch content and before
        /// _AsyncMain.
        /// </summary>
        protected virtual Task _LoadAsync()
        {
            return Task.CompletedTask;
        }
        #endregion

        #region Game loop
        protected override void Initialize()
        {
            SynchronizationContext.SetSynchronizationContext(_context);

            Core.Initialize(Content);
            GScreen.Initialize(_graphics);
            _CheckScreenSize();
            AutoInitialize.InitializeAll();

            // Calls LoadContent.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            _Startup();
        }

        /// <summary>
        /// Each await continues in a later update, so the startup runs while the engine does.
        /// </summary>
        async void _Startup()
        {
            try
            {
                await Core.LoadContent();
                await _LoadAsync();
                await _AsyncMain();
            }
            catch (Exception e)
            {
                Core.RaiseError(e);
            }
        }

        protected override void Update(GameTime gameTime)
        {
            SPerformance.BeginBlock(SPerformance.eMajorTraceType.update);

            SPerformance.BeginBlock(SPerformance.eMajorTraceType.sync);
            _context.Pump();
            SPerformance.EndBlock(SPerformance.eMajorTraceType.sync);

            Tick++;
            try
            {
                GKeyboard.Update();
                GMouse.Update();
                GGamepad.Update();
                load.Update();
                AnimationManager.Global.Update();

                if (Core.Debug && GKeyboard.press(Keys.F12) && !GSceneManager.sceneTypeInStack(typeof(SDebug)))
                    util.Defer(GSceneManager.RunModal(new SDebug(this)));
                // F11 shows the frames recorded while SDebug's Performance box is on; Esc closes it.
                if (Core.Debug && SPerformance.Enabled && GKeyboard.press(Keys.F11) && !GSceneManager.sceneTypeInStack(typeof(SPerformance)))
                    util.Defer(GSceneManager.RunModal(SPerformance._state));

                GSceneManager.Update();
                _CheckScreenSize();
            }
            catch (Exception e)
            {
                Core.RaiseError(e);
            }

            SPerformance.EndBlock(SPerformance.eMajorTraceType.update);
            base.Update(gameTime);
        }

        protected override bool BeginDraw()
        {
            // A skipped frame is not presented either, so the last one stays on screen.
            _drawCount++;
            if (HalfDrawRate && _drawCount % 2 == 0) return false;
            return base.BeginDraw();
        }

        protected override void Draw(GameTime gameTime)
        {
            SPerformance.BeginBlock(SPerformance.eMajorTraceType.render);
            try
            {
                GRenderQueue.Render();
                GSceneManager.Render();
            }
            catch (Exception e)
            {
                Core.RaiseError(e);
            }
            SPerformance.EndBlock(SPerformance.eMajorTraceType.render);

            SPerformance.BeginBlock(SPerformance.eMajorTraceType.draw);
            try
            {
                GraphicsDevice.SetRenderTarget(null);
                GScreen.Clear(_GetDefaultBackColor());
                GSceneManager.PreDraw();
                using (GScreen.DrawBlock())
                {
                    GSceneManager.Draw();
                    // A top scene that draws its own pointer hides the application's cursor.
                    if (!(GSceneManager.LoopScenesFrontToBack().FirstOrDefault() is INeedToHideCursor))
                        _DrawAfterStack();
                }
            }
            catch (Exception e)
            {
                Core.RaiseError(e);
            }
            SPerformance.EndBlock(SPerformance.eMajorTraceType.draw);

            base.Draw(gameTime);
        }
        #endregion

        /// <summary>
        /// Queues every continuation posted to it; the engine runs the queue at the start of each
        /// update, on the game thread.
        /// </summary>
        private class GameSynchronizationContext : SynchronizationContext
        {
            Queue<KeyValuePair<SendOrPostCallback, object>> _queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_queue)
                {
                    _queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Post(d, state);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            /// <summary>
            /// Runs what was queued before this call; work queued while it runs waits for the next
            /// update.
            /// </summary>
            public void Pump()
            {
                KeyValuePair<SendOrPostCallback, object>[] work;
                lock (_queue)
                {
                    work = _queue.ToArray();
                    _queue.Clear();
                }
                foreach (var w in work)
                {
                    try
                    {
                        w.Key(w.Value);
                    }
                    catch (Exception e)
                    {
                        Core.RaiseError(e);
                    }
                }
            }
        }
    }
}
