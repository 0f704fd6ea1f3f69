using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;




namespace GameLib {

    /// <summary>
    /// Wraps a RenderTarget2D whose lifetime is tied to an owner's close or unload event; the inner
    /// target is created lazily by AssertSize.
    /// </summary>
    public class ORenderTarget {
        RenderTarget2D _render;
        /// <summary>
        /// Yields null until AssertSize has run and again after Unload.
        /// </summary>
        public static implicit operator RenderTarget2D(ORenderTarget asset) => asset._render;
        public RenderTarget2D Target => _render;

        private ORenderTarget()
        {

        }

        /// <summary>
        /// Make a new render target, and unload it when this scene is unloaded
        /// </summary>
        public ORenderTarget(IScene owner) {
            owner.evClosing += this.Unload;
        }


        /// <summary>
        /// Make a new render target, and unload it when the container that is it's owner is unloaded.
        /// </summary>
        public ORenderTarget(IControlContainer owner) {
            owner.GetBaseIFace().evUnload += this.Unload;
        }

    
        /// <summary>
        /// Width and Height throw while no target exists, before the first AssertSize or after
        /// Unload.
        /// </summary>
        public int Width => _render.Width;
        public int Height => _render.Height;


        /// <summary>
        /// Safe to call repeatedly; nulling the field lets a later AssertSize build a fresh target.
        /// </summary>
        public void Unload() {
            if (_render == null) return;
            if (_render.IsDisposed) return;
            _render.Dispose();
            _render = null;
        }







        #region OCollections


        public IDisposable DrawBlock() => new ScreenBuffer(this);

        public IDisposable DrawBlock(BlendState blend) => new ScreenBuffer(this, blend);

        public IDisposable DrawBlock(Matrix transform) => new ScreenBuffer(this, transform);

        public IDisposable DrawBlock(Position offset) => new ScreenBuffer(this, offset);

        public IDisposable DrawBlock(SpriteSortMode sort) => new ScreenBuffer(this, sort);

        public IDisposable DrawBlock(BlendState blend, Effect eff) => new ScreenBuffer(this, blend, eff);

        public IDisposable DrawBlock(Matrix transform, BlendState blend, Effect effect, SpriteSortMode sortMode)
            => new ScreenBuffer(this, transform, blend, effect, sortMode);





        #endregion





        #region AssertSize


        public void RenderControlInto(IBaseControl ctl) {
            ControlRenderer.RenderDrawControlToTarget(this, ctl);
        }






        /// <summary>
        /// Returns true when the target already had this size and was kept; false when
        /// MakeRenderTargetIfNeeded had to make a new one, whose contents are lost.
        /// </summary>
        public bool AssertSize(int w, int h, bool mipMap = false, SurfaceFormat preferredFormat = SurfaceFormat.Color, DepthFormat preferredDepthFormat = DepthFormat.None, int preferredMultiSampleCount = 0, RenderTargetUsage usage = RenderTargetUsage.DiscardContents, bool shared = false) {

            return !GScreen.MakeRenderTargetIfNeeded(ref _render, w, h, mipMap, preferredFormat, preferredDepthFormat,
                preferredMultiSampleCount, usage, shared);




        }

        #endregion



        /// <summary>
        /// Creates a temporary render target, allowing you to cache graphical components. Returns a disposable that unloads the render target when disposed. DONT FORGET!
        /// </summary>
        static public IDisposable CreateTemporary(out ORenderTarget target) {
            // Owned by no scene or container, so only disposing the returned object frees the
            // target.
            target = new ORenderTarget();

            return new ODisposable(() => { }, target.Unload);
            

        }






       



    }




}
