/*
 * Sets up and runs the game: it fixes a 60-per-second update rate, loads settings, window options
 * and tooltip colors, then loads game data before showing the wait-for-input menu with a fade. It
 * also picks the UI scale from the window size or the user's scale setting. Because the system
 * mouse is hidden, it draws its own cursor after everything else.
 */
using System;
using System.Threading.Tasks;
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BossRushWin32
{
    [AutoInitialize(AutoInitialize.eLoadBy.Default, "", 1)]
    public class Main : GameEngine
    {
        public static Main Current;
        public Main():base("", false)
        {
            Current = this;
            // Sets 60 updates per second.
            TargetElapsedTime = TimeSpan.FromSeconds(1 / 60f);
            // Settings load here, before the screen is set up, because _InitFullScreen and
            // GetScale read them.
            g.Settings.Load();
            GScreen.ApplicationSetsScale = true;
            GScreen.AutoDisplayMode = GScreen.eAutoDisplaySizeMode.PickLowest27Inch;
            GTheme.SetDefaultTheme(GTheme.LightOnDark);
            Window.AllowUserResizing = true;
            Window.Title = "Binary Heresy";
            InterfaceManager.clrTooltipBack = Color.Black;
            InterfaceManager.clrTooltipBorder = Color.White;
            InterfaceManager.clrTooltipText = Color.White;
            InterfaceManager.TooltipMargin = 24;
        }

        protected override void _InitializeScreen(GraphicsDeviceManager graphics)
        {
            graphics.PreferMultiSampling = true;
            
            graphics.HardwareModeSwitch = false;
            base._InitializeScreen(graphics);
            // Flags the window so the screen setup just applied is refreshed.
            FlagWindowAsDirty();
        }


        public override async Task _AsyncMain()
        {
            // Window changes are applied through the global animation manager, with a one-unit
            // wait before the base main loop starts.
            await AnimationManager.Global.Postpone(0, ApplyWindowChanges);
            await AnimationManager.Global.AsyncDelay(1);
            await base._AsyncMain();

        }

        public static ImageAsset imgCursor = new ImageAsset("UI/cursor");
        public static ImageAsset imgHighlight = new ImageAsset("UI/cursorHighlighted");

        public float GetScale()
        {
            // The suggested scale is the window width over 1024, rounded to a quarter, e.g. 1600
            // wide gives 1.5625, which rounds to 1.5.
            float ideal = math.RoundToNearest(1.0f * Window.ClientBounds.Width / 1024, 0.25f);
            float trySize;
            switch (g.Settings.ScaleOverride)
            {
                case g.OSettings.eScale.Small:
                    trySize = 1;
                    break;
                case g.OSettings.eScale.Normal:
                    trySize = 1.5f;
                    break;
                case g.OSettings.eScale.Large:
                    trySize = 2;
                    break;
                default:
                    trySize = ideal;
                    break;
            }

            // The chosen scale is dropped if the window can't fit it. At scale 1.5 a 1280x720
            // window is lower than 900, so the second check gives 1; anything under 600x480 per
            // unit of scale gives 0.75. The fallback ignores the user's override.
            if (Window.ClientBounds.Width < 600 * trySize || Window.ClientBounds.Height < 480 * trySize)
            {
                trySize = 0.75f;
            }
            else if (Window.ClientBounds.Width < 800 * trySize || Window.ClientBounds.Height < 600 * trySize)
            {
                trySize = 1;
            }
            return trySize;
        }

        protected override IScene _GetFirstScreen()
        {
            return new SMenuWaitForInput();
        }

        protected override ITransition _GetFirstTransition()
        {
            return new STMenuFade();
        }

        public override float GetScaleForWindow()
        {
            return GetScale();
        }

        protected override int _InitialHeight()
        {
            return Window.ClientBounds.Height;
        }

        protected override int _InitialWidth()
        {
            return Window.ClientBounds.Width;
        }

        protected override Color _GetDefaultBackColor()
        {
            return Color.Black;
        }

        /// <summary>
        /// The system cursor stays hidden because _DrawAfterStack draws imgCursor instead.
        /// </summary>
        protected override bool _GetIsMouseVisible()
        {
            return false;
        }

        protected override bool _InitFullScreen()
        {
            return g.Settings.FullScreen;
        }

        protected override void _DrawAfterStack()
        {
            {
                // The cursor is drawn only once loading is done, while the mouse is inside the
                // window and enabled. Any icon other than Default uses the highlighted image.
                if (Core.Loaded && !GMouse.outsideOffApp && !GMouse.Disabled)
                {
                    Texture2D img;
                    if (GMouse.CurrentIcon == GMouse.eMouseIcon.Default)
                        img = imgCursor;
                    else
                        img = imgHighlight;
                    GScreen.DrawScaled(img, GMouse.x, GMouse.y, GScreen.Scale);
                }
            }
        }

        protected override async Task _LoadAsync()
        {
            // Loading runs synchronously in this fixed order; the only await is the yield at the
            // end. MActor.Load loads ships and enemies.
            g.font.Load();
            MDirection.Init();
            MActor.Load();
            Bullet.Load();
            MPickup.Load();
            CFormButtom.Load();
            MBoss.Init();
            TWaveBuilder.Init();
            NameGenerator.Init();
            g.imgs.Load();
            TWeapon.Init();
            await Task.Yield();
        }
    }
}
