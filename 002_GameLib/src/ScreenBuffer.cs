using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace GameLib {

    /// <summary>
    /// Draws into a render target for the life of a using block: binds the target, clears it to
    /// transparent and opens the sprite batch; Dispose ends the batch and binds again whatever was
    /// bound before.
    /// </summary>
    public class ScreenBuffer : IDisposable {

        public ScreenBuffer(RenderTarget2D target)
            : this(target, Matrix.Identity, null, null, SpriteSortMode.Deferred) {
        }

        public ScreenBuffer(RenderTarget2D target, BlendState blend)
            : this(target, Matrix.Identity, blend, null, SpriteSortMode.Deferred) {
        }

        public ScreenBuffer(RenderTarget2D target, Matrix transform)
            : this(target, transform, null, null, SpriteSortMode.Deferred) {
        }

        /// <summary>
        /// The content point offset lands on the target's top-left corner.
        /// </summary>
        public ScreenBuffer(RenderTarget2D target, Position offset)
            : this(target, Matrix.CreateTranslation(-offset.X, -offset.Y, 0), null, null, SpriteSortMode.Deferred) {
        }

        public ScreenBuffer(RenderTarget2D target, SpriteSortMode sort)
            : this(target, Matrix.Identity, null, null, sort) {
        }

        public ScreenBuffer(RenderTarget2D target, BlendState blend, Effect effect)
            : this(target, Matrix.Identity, blend, effect, SpriteSortMode.Deferred) {
        }

        public ScreenBuffer(RenderTarget2D target, Matrix transform, BlendState blend, Effect effect, SpriteSortMode sort) {
            GScreen.PushRenderTarget(target);
            // A freshly bound target holds no usable content, so it starts transparent.
            GScreen.Clear(Color.Transparent);
            GScreen.BeginBatch(transform, sort, blend, effect);
        }

        public void Dispose() {
            GScreen.sb.End();
            GScreen.PopRenderTarget();
        }
    }
}
