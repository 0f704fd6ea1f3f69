/*
 * Builds the shared look and navigation of the menu screens: `SMenu` is the base scene that the
 * concrete menus derive from, and the transitions below are what those menus move between. One
 * static `MenuBackgroundRenderer` holds a grid of pulsing, bouncing cells and the glitching title
 * image. It outlives any single scene, so its colours and pan carry over from menu to menu. When a
 * scene initializes it pans this background to the scene's `VisualOffset` and sweeps a new colour
 * across it. While a transition runs, the transition draws the background itself, so the sliding
 * or fading scenes do not capture it.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BossRushWin32
{
    class SMenu : GameLib.IScene
    {
        protected const string STR_TITLE = "Binary Heresy";
        /// <summary>
        /// Margin kept between a menu's lowest control and the screen bottom.
        /// </summary>
        protected const int spacing_v = 20;

        /// <summary>
        /// Player the menus belong to. It can be null; then the debug "Unlock 1" button is
        /// disabled.
        /// </summary>
        protected PlayerConfig _leader;
        /// <summary>
        /// Background pan target in grid-cell units. Subclasses set it in their constructor, before
        /// `_OnInitialize` reads it.
        /// </summary>
        public Vector2 VisualOffset = new Vector2(0, 1);

        /// <summary>
        /// Static, so every menu scene draws the same grid. `STMenuFadeBlack` replaces it with a
        /// fresh renderer.
        /// </summary>
        public static MenuBackgroundRenderer menuBackground = new MenuBackgroundRenderer();
        /// <summary>
        /// While true, `_OnInitialize` leaves whatever music is playing alone.
        /// </summary>
        public static bool PlayUnlockMusic = false;

        public SMenu(PlayerConfig leader)
        {
            _leader = leader;
        }

        public override void _OnInitialize()
        {

            // Restarts the menu track only when it isn't already playing, so moving between menus
            // doesn't cut it off.
            if (!PlayUnlockMusic && GMusic.CurrentlyPlaying != GMusic.Menu)
            {
                GMusic.Play(GMusic.Menu);
                MediaPlayer.IsRepeating = true;
            }

            menuBackground.PanTo(VisualOffset);
            // Reads the subclass override; the base property throws, so a scene must override
            // `clrBackground` before it can initialize.
            menuBackground.UpdateColor(clrBackground);
        }

        /// <summary>
        /// Hands the navigation task to `util.Defer` instead of awaiting it, so it can be called
        /// from synchronous click handlers.
        /// </summary>
        public static void StartSwitchTo(SMenu target, STPan.ePanDir dir = STPan.ePanDir.Up)
        {
            util.Defer(SwitchTo(target, dir));
        }

        protected static async Task SwitchTo(SMenu target, STPan.ePanDir dir)
        {
            GSound.Play(SMainMenu.sndNavigate);
            await GSceneManager.Launch(target, new STMenuSlide(dir));
        }

        protected static async Task SwitchToFade(SMenu target)
        {
            GSound.Play(SMainMenu.sndNavigate);
            await GSceneManager.Launch(target, new STMenuFade());
        }

        /// <summary>
        /// The game content load finishes before the game scene launches with a 60-frame fade.
        /// </summary>
        protected async Task LoadAndGo(SGame game)
        {
            await GameLib.load.Game.AsyncLoad(GameLib.load.eThrottle.Fast);
            await GSceneManager.Launch(game, new STFade(60));
        }

        public virtual Color clrBackground
        {
            get { throw new NotImplementedException("must implement background color"); }
        }

        public override void Draw(bool active)
        {
            // The menu transitions draw the shared background themselves. A scene being rendered
            // into a transition target skips it, so only the scene's controls are captured.
            if (ITransition.IsCurrentlyRenderingToTarget == false)
                menuBackground.Draw();
            base.Draw(active);
        }

        // Hack madness, because C# doesn't offer a great way to do this nicely
        public delegate void JiggerHandle(IBaseControl ctl);

        /// <summary>
        /// The timer period is drawn once (90–119). On each firing, every control gets a storyboard
        /// that calls `jigger` at steps 0 to lim-1, where lim is 6–14 and chosen per control, then
        /// calls `restore` once afterwards.
        /// </summary>
        public static void JiggerControl(AnimationManager manager, System.Collections.Generic.List<IBaseControl> ctls, JiggerHandle restore, JiggerHandle jigger)
        {
            manager.AddAnimation( new ARecurringTimer( g.rand.Next(90, 120),
              delegate()
              {
                foreach(var ctl in ctls)
                {
                AStoryboard storyboard = new AStoryboard();
                int lim = g.rand.Next(6, 15);
                for (int i = 0; i < lim; i++)
                {
                    storyboard.BeginAt(i, new AAction(delegate() { jigger(ctl); }));
                }
                storyboard.BeginAfter(new AAction(delegate() { restore(ctl); }));
                manager.AddAnimation(storyboard);
                }
              }
                ));
        }

        public override void GenerateDebugPanel(SDebug debugScene, InterfaceManager iface, LStackPanel pane)
        {
            base.GenerateDebugPanel(debugScene, iface, pane);

            var btUnlockAll = new CButton(iface, "Unlock All");
            pane.Add(btUnlockAll, null);
            btUnlockAll.evClick +=
              delegate()
              {
                  // Setting progress to the ship count counts as everything unlocked; the reset
                  // button below sets it back to 1.
                  g.Settings.Progress = TShip.ShipCount;
              };

            var btResetProg = new CButton(iface, "Reset Progress");
            pane.Add(btResetProg, null);
            btResetProg.evClick +=
              delegate()
              {
                  g.Settings.Progress = 1;
              };

            var btUnlock = new CButton(iface, "Unlock 1");
            pane.Add(btUnlock, null);
            btUnlock.evClick += delegate()
            {
                util.Defer(
                   GSceneManager.Launch(new SMenuUnlock(_leader), new STMenuFadeBlack())
                  );
            };
            if (_leader == null)
            {
                btUnlock.Enabled = false;
            }
        }

        public class MenuBackgroundRenderer
        {
            /// <summary>
            /// A background tile. It has a random phase (`_iter`) within a brightness period of
            /// 150–249 ticks (`_cycle`), so neighbouring tiles pulse out of step.
            /// </summary>
            public class Cell
            {
                private int _iter;
                private int _cycle;
                private int Bounce = 30;
                private int bumpOver;

                public Color BaseColor;

                static int BounceCycle = 90;

                public Cell()
                {
                    _cycle = g.rand.Next(150, 250);
                    _iter = g.rand.Next(_cycle);
                    BaseColor = new Color(0, 0, 0);
                    Bounce = g.rand.Next(20, 35);
                }

                public Color GetColor(int tick)
                {
                    // The `math.Cycle` value in the 0–256 range for the current phase is divided
                    // by 256 and scaled by 1.5. A tile therefore runs from dark up to half again
                    // brighter than its base colour.
                    var fac = math.Cycle(0, 256, (_iter + tick) % _cycle, _cycle) / 256f * 1.5f;
                    // Alpha is fixed at 120. Example: a blue of 27 at a factor of 1.5 gives int
                    // 40.
                    return new Color((int)(BaseColor.R * fac), (int)(BaseColor.G * fac), (int)(BaseColor.B * fac), 120);
                }

                public void Bump(int tick)
                {
                    // Starts a bounce lasting `Bounce` ticks (20–34) from now; `GetZ` adds the
                    // lift until `bumpOver` is reached.
                    bumpOver = tick + Bounce;
                }

                public float GetZ(int tick)
                {
                    // Resting height is 0.05, with a gentle ±0.03 sine wave over a 90-tick period.
                    var z = 0.05f + cycle.Sine(0.03f, _iter + tick, BounceCycle);
                    // During a bump, the argument climbs from 0 to `Bounce` over a period of
                    // 2·`Bounce`, i.e. half a cycle, so the tile rises by up to 0.25 and settles
                    // back.
                    if (bumpOver > tick)
                        z += cycle.Sine(0.25f, (Bounce - (bumpOver - tick)), Bounce * 2);
                    return z;
                }
            }

            private Grid<Cell, Position, VirtualPosition> _cells;
            private Camera _cam;
            private int _nextJigger;
            private int _jiggerCount;
            private Vector2 _offset;
            private float _textFade = 1;
            private IAnimation _pan;

            public MenuBackgroundRenderer()
            {
                // Debug builds use a 10×10 grid instead of 30×30.
                int dim = 30;
                if (Core.Debug)
                    dim = 10;
                _cells = new Grid<Cell, Position, VirtualPosition>(dim, dim, null, Position.StaticConstructor, VirtualPosition.StaticConstructor);
                _cells.Fill((int x, int y) => { return new Cell(); });

                _cam = new Camera(meas.ScreenRight(), meas.ScreenBottom());
            }

            public void Reset()
            {
                _cells.Fill((int x, int y) => { return new Cell(); });
            }

            public void UpdateColor(Color color)
            {
                // A dark grey wave with bounces runs first. After a 12-step postpone, a second
                // wave in the target colour follows it without bouncing.
                _updateColor(new Color(30, 30, 30), true);
                AnimationManager.Global.Postpone(12,
                  delegate()
                  {
                      _updateColor(color, false);
                  });

            }

            private void _updateColor(Color color, bool bounce)
            {
                int framesForStep = 1;
                // Step i recolours the anti-diagonal where x + y = i, a wave from the top-left
                // corner. On a 30×30 grid that is 60 steps, while the largest x + y is 58.
                var anim = new AFor((_cells.W + _cells.H) * framesForStep,
                  (int i) =>
                  {
                      if (i % framesForStep != 0)
                          return;
                      for (var y = 0; y < Math.Max(_cells.W, _cells.H); y++)
                      {
                          // Positions with negative x or past the edge are discarded by
                          // `TryChangeCell`'s `InGrid` check.
                          var pos = new Position(i / framesForStep - y, y);
                          TryChangeCell(pos, color, bounce);
                      }
                  });
                AnimationManager.Global.AddAnimation(anim);
            }

            private void TryChangeCell(Position pos, Color clr, bool bounce)
            {
                if (_cells.InGrid(pos))
                {
                    var cell = _cells.GetSafe(pos);
                    cell.BaseColor = clr;
                    if (bounce)
                        cell.Bump(GameEngine.Tick);
                }
            }

            public void ExplodeOut(Color color, bool bounce)
            {
                int space = 2;
                // Only every second step acts, moving one column further out each time. On a
                // 30-wide grid, the columns 15 ± n are reached at step 2n.
                var anim = new AFor((_cells.W + _cells.H) * space,
                  (int i) =>
                  {
                      if (i % space != 0)
                          return;
                      for (var y = 0; y < _cells.H; y++)
                      {
                          TryChangeCell(new Position(_cells.W / 2 - i / space, y), color, bounce);
                          TryChangeCell(new Position(_cells.W / 2 + i / space, y), color, bounce);
                      }
                  });
                AnimationManager.Global.AddAnimation(anim);
            }

            public void PanTo(Vector2 offset)
            {
                Vector2 start = _offset;
                int dur = 20;
                var ani = new AFor(dur,
                  delegate(int i)
                  {
                      // `start` is captured when `PanTo` is called, so the ease runs from wherever
                      // the background was then.
                      _offset = ease.Ease2D(ease.InOutQuad, start, offset, i, dur);
                  });
                // Replacing the previous pan stops two pans writing `_offset` at once.
                _pan = AnimationManager.Global.ReplaceAnimation(_pan, ani);
            }

            public void PanToImmediate(Vector2 offset)
            {
                // Cancelling keeps a running pan from overwriting the offset on its next step.
                if (_pan != null)
                    _pan.Cancel();
                _offset = offset;
            }

            public void Draw()
            {
                _cam.Update();
                _cam.SetBounds(GScreen.width, GScreen.height);
                // Cell size is sized so that W-2 cells span the larger screen side. At 1920×1080
                // with 30 cells that is 1920/28 = 68 px, leaving spare cells for the pan offset.
                int factor = Math.Max(GScreen.width, GScreen.height) / (_cells.W - 2);
                foreach (var pos in _cells.AllPos())
                {
                    var c = _cells.GetSafe(pos);
                    // Pan offsets are in cells; multiplying by `factor` converts them to pixels.
                    var vec = new Vector2((pos.X - _offset.X) * factor, (pos.Y - _offset.Y) * factor);
                    GScreen.DrawRect(_cam.Fake3DVector(vec, c.GetZ(GameEngine.Tick)),
                      new Vector2(factor, factor),
                      c.GetColor(GameEngine.Tick), 0);
                }
            }

            public void DeferTextJigger()
            {
                // Postpones the next glitch by 180 ticks and ends any glitch in progress.
                _nextJigger = GameEngine.Tick + 180;
                _jiggerCount = 0;
            }

            public void DrawText(float fade = 1)
            {
                // The title is 80% of the screen width, capped at 800·Scale. At 1920 wide with
                // Scale 1 that gives min(1536, 800) = 800.
                int width = (int)Math.Min(GScreen.width * 8 / 10, 800 * GScreen.Scale);
                // The height keeps the image's aspect ratio; the title is centred horizontally,
                // with its centre at a quarter of the screen height.
                int height = (SMainMenu.imgTitle.Height * width) / SMainMenu.imgTitle.Width;
                int left = GScreen.halfWidth - width / 2;
                int top = GScreen.halfHeight / 2 - height / 2;
                // `_jiggerCount` counts `DrawText` calls, so a glitch lasts 12–17 drawn frames of
                // red, blue and green copies, each at a random offset of -10 to 9 scaled pixels.
                if (_jiggerCount > 0)
                {
                    var clrs = new Color[]{ Color.Red, Color.Blue, Color.Green };
                    _jiggerCount--;
                    foreach (var clr in clrs)
                    {
                        int xoff = (int)(g.rand.Next(-10, 10) * GScreen.Scale);
                        int yoff = (int)(g.rand.Next(-10, 10) * GScreen.Scale);
                        GScreen.Draw(SMainMenu.imgTitle, left + xoff, top + yoff, width, height, clr * fade);
                    }
                }
                else if (_nextJigger < GameEngine.Tick)
                {
                    // Starts a glitch and schedules the next check 120–179 ticks ahead.
                    GSound.Play(SMainMenu.sndBzzt, 0.1f);
                    _jiggerCount = g.rand.Next(12, 18);
                    _nextJigger = GameEngine.Tick + g.rand.Next(120, 180);
                }
                // The steady white title is drawn last, over any glitch copies.
                GScreen.Draw(SMainMenu.imgTitle, left, top, width, height, Color.White * _textFade * fade);
            }
        }

    }

    /// <summary>
    /// A 20-step ease-out slide that draws the shared background first, so the background stays
    /// still while the scenes pan.
    /// </summary>
    class STMenuSlide : GameLib.STPan
    {
        public STMenuSlide(STPan.ePanDir slide) : base(slide, 20, ease.OutQuad)
        {
        }

        public override void Draw(bool active)
        {
            SMenu.menuBackground.Draw();
            base.Draw(active);
        }
    }

    class STMenuFade : GameLib.STFade
    {
        /// <summary>
        /// True only while this transition's `Draw` runs.
        /// </summary>
        public static bool Drawing = false;
        public STMenuFade() : base(30)
        {
            IntermediateColor = Color.Transparent;
        }

        public override void Draw(bool active)
        {
            Drawing = true;
            SMenu.menuBackground.Draw();
            // This fade draws the title as well, so the title stays up through a fade between
            // menus.
            SMenu.menuBackground.DrawText();
            base.Draw(active);
            Drawing = false;
        }
    }

    class STMenuFadeBlack : GameLib.STFade
    {
        public STMenuFadeBlack(int time = 30) : base(time)
        {
            IntermediateColor = Color.Transparent;
            // A new renderer starts with black cells at new random phases and a zero pan offset.
            SMenu.menuBackground = new SMenu.MenuBackgroundRenderer();
        }

        public override void Draw(bool active)
        {
            SMenu.menuBackground.Draw();
            base.Draw(active);
        }
    }
}
