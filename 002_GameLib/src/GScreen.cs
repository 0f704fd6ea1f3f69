using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib {
	/// <summary>
	/// The graphics device, the shared sprite batch, the back-buffer size and UI scale, and the
	/// draw helpers. Draw calls go inside a DrawBlock (an open sprite batch).
	/// </summary>
	public static class GScreen {
		public enum eAutoDisplaySizeMode {
			None,
			PickLowest27Inch,
		}

		public static GraphicsDevice device;
		public static SpriteBatch sb;

		public static int width, height, halfWidth, halfHeight;

		/// <summary>
		/// UI scale factor, 1 = 100%. Change it through SetScale so listeners hear of it.
		/// </summary>
		public static float Scale = 1;
		public static bool ApplicationSetsScale;
		public static eAutoDisplaySizeMode AutoDisplayMode;

		public static WeakEventManager<IListenForScaleEvents> evScale = new WeakEventManager<IListenForScaleEvents>();
		public static WeakEventManager<IListenForWindowResize> evResize = new WeakEventManager<IListenForWindowResize>();

		static GraphicsDeviceManager _graphics;

		// Bindings to restore when a render target block ends; blocks nest.
		static Stack<RenderTargetBinding[]> _targetStack = new Stack<RenderTargetBinding[]>();

		/// <summary>
		/// Called by the engine once the device exists.
		/// </summary>
		public static void Initialize(GraphicsDeviceManager graphics) {
			_graphics = graphics;
			device = graphics.GraphicsDevice;
			sb = new SpriteBatch(device);
			width = device.PresentationParameters.BackBufferWidth;
			height = device.PresentationParameters.BackBufferHeight;
			halfWidth = width / 2;
			halfHeight = height / 2;
		}

		/// <summary>
		/// Called by the engine when the back buffer size changed; listeners get the new size,
		/// then the old one.
		/// </summary>
		public static void OnResize(int width, int height) {
			if (width == GScreen.width && height == GScreen.height)
				return;
			int oldW = GScreen.width, oldH = GScreen.height;
			GScreen.width = width;
			GScreen.height = height;
			halfWidth = width / 2;
			halfHeight = height / 2;
			evResize.Trigger(l => l.GScreen_OnResize(width, height, oldW, oldH));
		}

		public static void SetScale(float scale) {
			if (scale == Scale)
				return;
			float prev = Scale;
			Scale = scale;
			evScale.Trigger(l => l.GScreen_OnScale(prev, scale));
		}

		public static int GetScaledPixelDim(int pixels) {
			return (int)(pixels * Scale);
		}

		public static bool IsFullScreen {
			get { return _graphics != null && _graphics.IsFullScreen; }
		}

		public static void SetFullScreen(bool fullScreen) {
			if (_graphics.IsFullScreen == fullScreen)
				return;
			_graphics.IsFullScreen = fullScreen;
			_graphics.ApplyChanges();
			OnResize(device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
		}

		#region Blocks
		/// <summary>
		/// Clears whatever target is bound now.
		/// </summary>
		public static void Clear(Color color) {
			device.Clear(color);
		}

		public static IDisposable DrawBlock() {
			return DrawBlock(Matrix.Identity);
		}

		public static IDisposable DrawBlock(Matrix transform, SpriteSortMode sort = SpriteSortMode.Deferred, BlendState blend = null, Effect effect = null) {
			return new ODisposable(() => BeginBatch(transform, sort, blend, effect), () => sb.End());
		}

		// Layer depth only orders sprites within a batch. The device clips anything whose depth
		// lies outside 0..1 (world draws pass negative depths), so z is flattened to 0.
		static readonly Matrix _flatZ = Matrix.CreateScale(1, 1, 0);

		internal static void BeginBatch(Matrix transform, SpriteSortMode sort, BlendState blend, Effect effect) {
			sb.Begin(sort, blend, null, null, null, effect, transform * _flatZ);
		}

		/// <summary>
		/// Binds target; disposing binds again whatever was bound before.
		/// </summary>
		public static IDisposable RenderTargetBlock(RenderTarget2D target) {
			return new ODisposable(() => PushRenderTarget(target), PopRenderTarget);
		}

		internal static void PushRenderTarget(RenderTarget2D target) {
			_targetStack.Push(device.GetRenderTargets());
			device.SetRenderTarget(target);
		}

		internal static void PopRenderTarget() {
			device.SetRenderTargets(_targetStack.Pop());
		}

		/// <summary>
		/// Creates target, or replaces it when its size or formats differ, and returns true when it
		/// did; the old target is disposed and its contents are lost.
		/// </summary>
		public static bool MakeRenderTargetIfNeeded(ref RenderTarget2D target, int w, int h, bool mipMap = false, SurfaceFormat preferredFormat = SurfaceFormat.Color, DepthFormat preferredDepthFormat = DepthFormat.None, int preferredMultiSampleCount = 0, RenderTargetUsage usage = RenderTargetUsage.DiscardContents, bool shared = false) {
			if (target != null && !target.IsDisposed && target.Width == w && target.Height == h
				&& target.Format == preferredFormat && target.DepthStencilFormat == preferredDepthFormat)
				return false;
			target?.Dispose();
			target = new RenderTarget2D(device, w, h, mipMap, preferredFormat, preferredDepthFormat, preferredMultiSampleCount, usage, shared);
			return true;
		}
		#endregion

		#region Rectangles and lines
		// Every rectangle and line is the white pixel stretched and tinted.
		static void _Pixel(float x, float y, float w, float h, Color color, float rotation, Vector2 origin, float depth) {
			sb.Draw(imgs.pixel, new Vector2(x, y), null, color, rotation, origin, new Vector2(w, h), SpriteEffects.None, depth);
		}

		public static void DrawRect(int x, int y, int w, int h, Color fill) {
			_Pixel(x, y, w, h, fill, 0, Vector2.Zero, 0);
		}

		public static void DrawRect(int x, int y, int w, int h, Color fill, float depth) {
			_Pixel(x, y, w, h, fill, 0, Vector2.Zero, depth);
		}

		public static void DrawRect(Vector2 pos, Vector2 size, Color fill, float depth = 0) {
			_Pixel(pos.X, pos.Y, size.X, size.Y, fill, 0, Vector2.Zero, depth);
		}

		/// <summary>
		/// The border lies inside the rectangle.
		/// </summary>
		public static void DrawRect(int x, int y, int w, int h, Color fill, Color border, int borderThickness = 1) {
			DrawRect(x, y, w, h, fill);
			DrawBorder(x, y, w, h, border, borderThickness);
		}

		/// <summary>
		/// Outline drawn inside the rectangle.
		/// </summary>
		public static void DrawBorder(int x, int y, int w, int h, Color color, int thickness) {
			_Border(x, y, w, h, color, thickness);
		}

		static void _Border(float x, float y, float w, float h, Color color, float t) {
			_Pixel(x, y, w, t, color, 0, Vector2.Zero, 0);
			_Pixel(x, y + h - t, w, t, color, 0, Vector2.Zero, 0);
			_Pixel(x, y + t, t, h - t * 2, color, 0, Vector2.Zero, 0);
			_Pixel(x + w - t, y + t, t, h - t * 2, color, 0, Vector2.Zero, 0);
		}

		/// <summary>
		/// Background, then the fill for percent (not clamped) inside the border and padding, then
		/// the border. A border thinner than a pixel is drawn one pixel thick.
		/// </summary>
		public static void DrawHorizBar(int x, int y, int w, int h, float percent, Color fill, Color background, Color border, float borderThickness = 0, float padding = 0) {
			float t = _BarBorder(borderThickness);
			DrawRect(x, y, w, h, background);
			_BarFill(x, y, w, h, percent, fill, t + padding);
			if (t > 0)
				_Border(x, y, w, h, border, t);
		}

		/// <summary>
		/// Like the one-value bar, with fill2 for percent2 drawn over fill.
		/// </summary>
		public static void DrawHorizBar(int x, int y, int w, int h, float percent, float percent2, Color fill, Color fill2, Color background, Color border, float borderThickness = 0) {
			float t = _BarBorder(borderThickness);
			DrawRect(x, y, w, h, background);
			_BarFill(x, y, w, h, percent, fill, t);
			_BarFill(x, y, w, h, percent2, fill2, t);
			if (t > 0)
				_Border(x, y, w, h, border, t);
		}

		static float _BarBorder(float thickness) {
			return thickness > 0 ? (float)Math.Ceiling(thickness) : 0;
		}

		static void _BarFill(int x, int y, int w, int h, float percent, Color fill, float inset) {
			_Pixel(x + inset, y + inset, (w - inset * 2) * percent, h - inset * 2, fill, 0, Vector2.Zero, 0);
		}

		/// <summary>
		/// A line thickness pixels wide, centred on the segment from one point to the other.
		/// </summary>
		public static void DrawLine(Vector2 from, Vector2 to, Color color, int thickness) {
			DrawSimpleLine(from, to, color, thickness);
		}

		public static void DrawSimpleLine(Vector2 from, Vector2 to, Color color, float thickness = 1, float depth = 0) {
			Vector2 d = to - from;
			_Pixel(from.X, from.Y, d.Length(), thickness, color, (float)Math.Atan2(d.Y, d.X), new Vector2(0, 0.5f), depth);
		}
		#endregion

		#region Textures
		/// <summary>
		/// A render target not rendered yet is drawn as nothing (SPerformance's flame graph draws its
		/// target before any frame is selected).
		/// </summary>
		public static void Draw(Texture2D tex, int x, int y) {
			if (tex != null) sb.Draw(tex, new Vector2(x, y), Color.White);
		}

		public static void Draw(Texture2D tex, int x, int y, Color color) {
			sb.Draw(tex, new Vector2(x, y), color);
		}

		public static void Draw(Texture2D tex, int x, int y, int w, int h) {
			sb.Draw(tex, new Rectangle(x, y, w, h), Color.White);
		}

		public static void Draw(Texture2D tex, int x, int y, int w, int h, Color color) {
			sb.Draw(tex, new Rectangle(x, y, w, h), color);
		}

		/// <summary>
		/// Draws the part (srcX, srcY, srcW, srcH) of tex into (x, y, w, h).
		/// </summary>
		public static void Draw(Texture2D tex, int x, int y, int w, int h, int srcX, int srcY, int srcW, int srcH) {
			sb.Draw(tex, new Rectangle(x, y, w, h), new Rectangle(srcX, srcY, srcW, srcH), Color.White);
		}

		/// <summary>
		/// Top-left at (x, y), scaled.
		/// </summary>
		public static void Draw(Texture2D tex, int x, int y, Color color, float depth, float scale) {
			sb.Draw(tex, new Vector2(x, y), null, color, 0, Vector2.Zero, scale, SpriteEffects.None, depth);
		}

		/// <summary>
		/// Centred on (x, y), scaled and rotated (radians) about its centre.
		/// </summary>
		public static void Draw(Texture2D tex, int x, int y, Color color, float depth, float scale, float rotation) {
			Draw(tex, new Vector2(x, y), color, depth, scale, rotation);
		}

		public static void Draw(Texture2D tex, Vector2 pos, Color color) {
			sb.Draw(tex, pos, color);
		}

		/// <summary>
		/// Centred on pos, scaled and rotated (radians) about its centre.
		/// </summary>
		public static void Draw(Texture2D tex, Vector2 pos, Color color, float depth, float scale, float rotation) {
			sb.Draw(tex, pos, null, color, rotation, _Center(tex), scale, SpriteEffects.None, depth);
		}

		static Vector2 _Center(Texture2D tex) {
			return new Vector2(tex.Width / 2f, tex.Height / 2f);
		}

		public static void DrawScaled(Texture2D tex, int x, int y, float scale) {
			DrawScaled(tex, x, y, scale, Color.White);
		}

		public static void DrawScaled(Texture2D tex, int x, int y, float scale, Color color) {
			sb.Draw(tex, new Vector2(x, y), null, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
		}

		public static void DrawScaled(Texture2D tex, int x, int y, Vector2 scale, Color color) {
			sb.Draw(tex, new Vector2(x, y), null, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
		}

		public static void DrawStretched(Texture2D tex, Rectangle rect) {
			sb.Draw(tex, rect, Color.White);
		}

		public static void DrawStretched(Texture2D tex, Rectangle rect, float depth, Color color) {
			sb.Draw(tex, rect, null, color, 0, Vector2.Zero, SpriteEffects.None, depth);
		}

		public static void DrawCentered(Texture2D tex, int x, int y, float scale, Color color) {
			sb.Draw(tex, new Vector2(x, y), null, color, 0, _Center(tex), scale, SpriteEffects.None, 0);
		}

		/// <summary>
		/// Stretched into a w by h box centred on (x, y), rotated (radians) about its centre.
		/// </summary>
		public static void DrawCenterRotated(Texture2D tex, int x, int y, int w, int h, float rotation, Color color) {
			// The origin is in texture pixels; the box is placed so that point lands on (x, y).
			sb.Draw(tex, new Rectangle(x, y, w, h), null, color, rotation, _Center(tex), SpriteEffects.None, 0);
		}

		public static void DrawCenterRotated(Texture2D tex, Vector2 pos, float rotation) {
			DrawCenterRotated(tex, pos, rotation, Color.White, 1, 0);
		}

		public static void DrawCenterRotated(Texture2D tex, Vector2 pos, float rotation, Color color) {
			DrawCenterRotated(tex, pos, rotation, color, 1, 0);
		}

		public static void DrawCenterRotated(Texture2D tex, Vector2 pos, float rotation, Color color, float scale, float depth) {
			sb.Draw(tex, pos, null, color, rotation, _Center(tex), scale, SpriteEffects.None, depth);
		}

		public static void DrawCropped(Texture2D tex, Rectangle src, Rectangle dest) {
			sb.Draw(tex, dest, src, Color.White);
		}

		public static void DrawCropped(Texture2D tex, Rectangle src, Rectangle dest, Color color) {
			sb.Draw(tex, dest, src, color);
		}

		/// <summary>
		/// The src part of tex with its top-left at pos, scaled.
		/// </summary>
		public static void DrawCropped(Texture2D tex, Rectangle src, Vector2 pos, float scale, Color color) {
			sb.Draw(tex, pos, src, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
		}

		public static void DrawCropped(Texture2D tex, int srcX, int srcY, int srcW, int srcH, int x, int y, int w, int h, Color color) {
			sb.Draw(tex, new Rectangle(x, y, w, h), new Rectangle(srcX, srcY, srcW, srcH), color);
		}

		public static void DrawCropped(Texture2D tex, int srcX, int srcY, int srcW, int srcH, int x, int y, int w, int h, SpriteEffects effects, Color color) {
			sb.Draw(tex, new Rectangle(x, y, w, h), new Rectangle(srcX, srcY, srcW, srcH), color, 0, Vector2.Zero, effects, 0);
		}
		#endregion

		#region Text
		/// <summary>
		/// Text with its top-left at (x, y).
		/// </summary>
		public static void DrawString(SpriteFont font, string text, float x, float y, Color color) {
			sb.DrawString(font, text, new Vector2(x, y), color);
		}

		public static void DrawStringCentered(SpriteFont font, string text, float x, float y, Color color) {
			Vector2 size = font.MeasureString(text);
			sb.DrawString(font, text, new Vector2(x - size.X / 2, y - size.Y / 2), color);
		}
		#endregion
	}

	public interface IListenForScaleEvents {
		/// <summary>
		/// Gives the previous and the new scale factor.
		/// </summary>
		void GScreen_OnScale(float prev, float next);
	}

	public interface IListenForWindowResize {
		/// <summary>
		/// The new size comes first, then the old size.
		/// </summary>
		void GScreen_OnResize(int width, int height, int oldW, int oldH);
	}

	public interface IListenForFullScreenToggle {
		void GScreen_OnFullScreenChanged(bool fullScreen);
	}
}
