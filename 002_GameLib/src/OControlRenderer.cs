using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;


namespace GameLib {
   

    // PUT THIS ON A FORM
    public struct OControlRenderer : IDisposable {

        public RenderTarget2D Texture;
        public bool IsDirty;
        public IBaseControl Control;

        public OControlRenderer(IBaseControl ctl) {
            this.Control = ctl;
            IsDirty = true;
            Texture = default(RenderTarget2D);
        }

        public void RenderIfDirty() {
            // IT must have been resized, so need another texture made
            if (Texture == null) {
                Texture = new RenderTarget2D(GScreen.device, Control.W, Control.H);
            }

            if (!IsDirty) return;

            // Passed by ref so RenderControl can replace the target when the control's size no
            // longer matches.
            ControlRenderer.RenderControl(ref this.Texture, Control);
            IsDirty = false;            
        }

        // Call this to draw to the screen
       

        public void DrawToScreen() {
            GScreen.Draw(Texture, Control.X, Control.Y);
        }

        public void Dispose() {
            Texture?.Dispose();
        }



    }
}
