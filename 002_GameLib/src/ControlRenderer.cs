using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib {

    /// <summary>
    /// Caches one control's image in an off-screen target and redraws it only when flagged dirty,
    /// through the global render queue at the given priority.
    /// </summary>
    public class ControlRenderer : IRenderable {
		IBaseControl _control;
		bool _dirty;
		bool _skipDraw;
		ORenderTarget _render;
		int _priority;
		public Action onDrawInteractive;
		ResizeHandler _resizeHandler;

		public ControlRenderer(IBaseControl control, bool dirty=true, int priority = 2) {
			_control = control;
			_priority = priority;
			if (dirty) {
				// A zero-sized control is not queued here; a later resize sets Dirty through the
				// handler below.
				if (control.W != 0 && control.H != 0) {
					Dirty = true;
				}
			}
			// The handler is kept in a field so the same delegate instance stays referenced for
			// the subscription.
			_resizeHandler = Control_evResize;
			control.evResize.Subscribe(_resizeHandler);
			_render = new ORenderTarget(control.GetBaseIFace());
		}

		void Control_evResize(IBaseControl control, int originalW, int originalH, int w, int h)
		{
			Dirty = true;
		}

		public bool Dirty {
			get { return _dirty; }
			// Queues only on the false-to-true change, so repeated FlagDirty calls before
			// PreRender add this renderer once.
			set {
				if (value && !_dirty) {
					// it's ready to rerender
					GRenderQueue.Add(this,_priority);
				}
				_dirty = value;
			}
		}
		public void FlagDirty() { Dirty = true; } // for event handling.

		/// <summary>
		/// False while a redraw is pending or the last render was skipped for zero size, so TryDraw
		/// never shows a stale or empty target.
		/// </summary>
		public bool ReadyToDraw {
			get { return !Dirty && !_skipDraw; }
		}

		public Texture2D RenderedImage {
			get { return _render;  }
		}

		public void DrawInteractive() {
			onDrawInteractive?.Invoke();
		}




		/// <summary>
		/// Call this when your form is rendering to the screen in order to update the display    
		/// Returns true IFF the image was available to draw.
		/// </summary>
		public bool TryDraw() {

			if (!ReadyToDraw) {
				return false;
			}
			// DRAW THE IMAGE TO THE SCREEN
			GScreen.Draw(_render, _control.X, _control.Y);
			return true;
		}

		public void PreRender() {
			if (!Dirty) return;   // nothing to see here.
			// A zero width or height skips rendering, but Dirty is still cleared so the renderer
			// is not requeued forever.
			_skipDraw = _control.W == 0 || _control.H == 0;
			if (!_skipDraw) { RenderControl(_render, _control); }
			Dirty = false;
		}


		static public bool IsRenderingToTarget = false;


		/// <summary>
		/// Pre-render must finish before drawing starts, since pre-render may itself draw and
		/// cannot run inside the draw block.
		/// </summary>
		static public void RenderDrawControlToTarget(ref RenderTarget2D render, IBaseControl control) {
			PreRenderControl(ref render, control);  // Pre-render may cause additional drawing to occur!
			RenderControl(ref render, control);     // Which makes this count as a DRAW and that apparently can't be done during pre-render! 
		}

		static public void PreRenderControl(ref RenderTarget2D render, IBaseControl control ) {
			GScreen.MakeRenderTargetIfNeeded(ref render, control.W, control.H);
			_PreRenderHelper(control);
		}

		static public void RenderControl(ref RenderTarget2D render, IBaseControl control) {
			GScreen.MakeRenderTargetIfNeeded(ref render, control.W, control.H);
			_DrawHelper(render, control);
		}

		static public void RenderControl(ORenderTarget render, IBaseControl control) {
			render.AssertSize(control.W, control.H);
			_DrawHelper(render, control);
		}


		static void _PreRenderHelper(IBaseControl control) {
			var iface = control as IControlContainer;
			// if this is a controlIFace, render all its children
			IsRenderingToTarget = true;
			control.onRender();
			if (iface != null && control.DrawChildren()) {
				foreach (var ctl in InterfaceManager.IterateControlTree(iface)) {
					ctl.onRender();
				}
			}
			IsRenderingToTarget = false;
		}




		static void _DrawHelper(RenderTarget2D render, IBaseControl control) {
			var iface = control as IControlContainer;
			// The translation by minus X and Y lets controls draw at their screen coordinates
			// while landing at the target's origin; a control at 100,40 draws its top-left pixel
			// at 0,0.
			using (GScreen.RenderTargetBlock(render))
			using (GScreen.DrawBlock(Matrix.CreateTranslation(new Vector3(-control.X, -control.Y, 0f)), SpriteSortMode.Immediate)) {
				GScreen.Clear(Color.Transparent);    // clear the render target and fill it with transparencies.

				// if this is a controlIFace, render all its children
				IsRenderingToTarget = true;
				control.onDraw();
				if (iface != null && control.DrawChildren()) {
					foreach (var ctl in InterfaceManager.IterateControlTree(iface)) {
						ctl.onDraw();
					}
				}
				IsRenderingToTarget = false;


			}  // DRAW BLOCK-- done rendering, broadcast our results back to the gods.
		}


		static public void RenderDrawControlToTarget(ORenderTarget render, IBaseControl control) {
			// Resizing may discard the old target's contents, which is fine because the whole
			// control is redrawn right after.
			render.AssertSize(control.W, control.H);         // Resize as neccisary. We dont care the destruction is nessisary since we will be redrawing.

			_PreRenderHelper(control);

			_DrawHelper(render, control);
		}




	}

}
