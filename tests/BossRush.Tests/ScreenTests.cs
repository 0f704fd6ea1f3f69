/*
 * Exercises the GameLib screen and layout code inside GameHarness.Run, so every draw and render
 * target uses the running game's GraphicsDevice. The Draw helper renders into an off-screen target
 * over a black background and reads the pixels back row-major, so pixel (x, y) is px[y * w + x].
 * Other tests check render target reuse and nesting, layouts bound to another layout's edge, and
 * scale events. The scale test puts the scale and its subscription back in a finally block, so
 * later tests see the original state.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BossRush.Tests
{
    /// <summary>
    /// GScreen and layout with the running game's GraphicsDevice.
    /// </summary>
    public class ScreenTests
    {
        /// <summary>
        /// Counts OnScale callbacks, so a test can tell whether SetScale raised the event.
        /// </summary>
        class ScaleListener : IListenForScaleEvents
        {
            public int Calls;
            public void GScreen_OnScale(float prev, float next) { Calls++; }
        }

        /// <summary>
        /// Clears to black first, so any pixel the draw call leaves untouched reads back as
        /// Color.Black.
        /// </summary>
        static Color[] Draw(int w, int h, System.Action draw)
        {
            var rt = new RenderTarget2D(GScreen.device, w, h);
            using (GScreen.RenderTargetBlock(rt))
            {
                GScreen.Clear(Color.Black);
                using (GScreen.DrawBlock())
                    draw();
            }
            var data = new Color[w * h];
            // The copy runs after RenderTargetBlock has ended, and the target is disposed once its
            // pixels are in the array.
            rt.GetData(data);
            rt.Dispose();
            return data;
        }

        [Fact]
        public void RenderTargetsAreKeptAtTheirSizeAndBlocksRestoreTheOuterTarget()
        {
            GameHarness.Run(() =>
            {
                RenderTarget2D rt = null;
                // Returns true only when it made a new target: first from null, not again at the
                // same 16x8 size (same instance kept), then again at 8x16, where the old target is
                // disposed.
                Assert.True(GScreen.MakeRenderTargetIfNeeded(ref rt, 16, 8));
                var first = rt;
                Assert.False(GScreen.MakeRenderTargetIfNeeded(ref rt, 16, 8));
                Assert.Same(first, rt);
                Assert.True(GScreen.MakeRenderTargetIfNeeded(ref rt, 8, 16));
                Assert.Equal(new Point(8, 16), new Point(rt.Width, rt.Height));
                Assert.True(first.IsDisposed);

                var inner = new RenderTarget2D(GScreen.device, 4, 4);
                // Each block restores the target outside it; after the outermost one, no render
                // target is bound.
                using (GScreen.RenderTargetBlock(rt))
                {
                    using (GScreen.RenderTargetBlock(inner))
                        Assert.Same(inner, GScreen.device.GetRenderTargets()[0].RenderTarget);
                    Assert.Same(rt, GScreen.device.GetRenderTargets()[0].RenderTarget);
                }
                Assert.Empty(GScreen.device.GetRenderTargets());
                inner.Dispose();
                rt.Dispose();
            });
        }

        [Fact]
        public void BorderedRectAndBarColourTheirPixels()
        {
            GameHarness.Run(() =>
            {
                // 10x6 red rect with a 2-pixel blue border inside it, at (1, 1)
                var px = Draw(12, 8, () => GScreen.DrawRect(1, 1, 10, 6, Color.Red, Color.Blue, 2));
                // The rect covers x 1..10 and y 1..6, so (1,1), (10,2) and (5,6) sit in the
                // 2-pixel border, (3,3) and (8,4) inside it, and (0,0) and (11,7) outside.
                Assert.Equal(Color.Black, px[0 * 12 + 0]);
                Assert.Equal(Color.Blue, px[1 * 12 + 1]);
                Assert.Equal(Color.Blue, px[2 * 12 + 10]);
                Assert.Equal(Color.Blue, px[6 * 12 + 5]);
                Assert.Equal(Color.Red, px[3 * 12 + 3]);
                Assert.Equal(Color.Red, px[4 * 12 + 8]);
                Assert.Equal(Color.Black, px[7 * 12 + 11]);

                // 20 wide bar, 1-pixel border, 25% fill of the 18 inner pixels (4.5 wide)
                px = Draw(20, 4, () => GScreen.DrawHorizBar(0, 0, 20, 4, 0.25f, Color.Red, Color.Green, Color.Blue, 1));
                // Inner pixels span x 1..18; a fill of 4.5 makes (4,2) red and (6,2) green, while
                // x 0, x 19 and row 0 are border.
                Assert.Equal(Color.Blue, px[0 * 20 + 5]);
                Assert.Equal(Color.Blue, px[1 * 20 + 0]);
                Assert.Equal(Color.Red, px[1 * 20 + 1]);
                Assert.Equal(Color.Red, px[2 * 20 + 4]);
                Assert.Equal(Color.Green, px[2 * 20 + 6]);
                Assert.Equal(Color.Green, px[1 * 20 + 18]);
                Assert.Equal(Color.Blue, px[2 * 20 + 19]);
            });
        }

        [Fact]
        public void LayoutBoundToAnotherLayoutsEdgeFollowsItWhenItMoves()
        {
            GameHarness.Run(() =>
            {
                var a = new OLayout { OvdLeft = 10, OvdTop = 0, OvdWidth = 20, OvdHeight = 5 };
                // b's left is bound to a's right edge, so after FlushUpdates b.X is 30, then 70
                // once a moves to 50.
                var b = new OLayout { OvdLeft = a.GetRight(), OvdTop = 0, OvdWidth = 4, OvdHeight = 4 };
                OLayout.FlushUpdates();
                Assert.Equal(a.X + a.W, b.X);
                a.OvdLeft = 50;
                OLayout.FlushUpdates();
                Assert.Equal(a.X + a.W, b.X);
            });
        }

        [Fact]
        public void SetScaleTellsListenersOnlyOfAChange()
        {
            GameHarness.Run(() =>
            {
                var listener = new ScaleListener();
                GScreen.evScale.Subscribe(listener);
                var scale = GScreen.Scale;
                try
                {
                    // Setting the current scale again raises no event; a real change raises
                    // exactly one.
                    GScreen.SetScale(scale);
                    Assert.Equal(0, listener.Calls);
                    GScreen.SetScale(scale + 0.5f);
                    Assert.Equal(1, listener.Calls);
                }
                finally
                {
                    GScreen.SetScale(scale);
                    GScreen.evScale.Unsubscribe(listener);
                }
            });
        }
    }
}
