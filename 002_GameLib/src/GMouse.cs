using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameLib {
	public interface IListenForMouseIconChange {
		/// <summary>
		/// Called when the mouse icon changes.
		/// </summary>
		void MouseIconChanged(GMouse.eMouseIcon icon);
	}

	public interface IHaveCustomMouseIcon {
		/// <summary>
		/// Lets a control supply its own mouse cursor texture.
		/// </summary>
		Texture2D ControlGetMouseIcon();
	}

	/// <summary>
	/// Mouse state for the current update, in back-buffer pixels. Update is called once per
	/// update by the engine and also moves the mouse drag in GTouch.
	/// </summary>
	public static class GMouse {
		public enum eMouseIcon {
			Default,
			Interactive,
			Text,
			Disabled,
			/// <summary>
			/// Expects the control to implement IHaveCustomMouseIcon.
			/// </summary>
			Texture
		}

		/// <summary>
		/// Updates within which a second click counts as a double click.
		/// </summary>
		public const int DOUBLE_CLICK_FRAMES = 30;

		/// <summary>
		/// Where the state is read from; tests replace it to feed input.
		/// </summary>
		public static Func<MouseState> Source = Mouse.GetState;

		public static int x, y, dx, dy;
		public static bool Disabled;
		public static bool CursorHidden;
		public static bool outsideOffApp;
		public static int MouseIdleFrameCount;
		public static eMouseIcon CurrentIcon = eMouseIcon.Default;
		public static Texture2D currentPointer;

		static MouseState _prev, _cur;
		static int _frame;
		static int _lastClickFrame;
		static bool _click, _doubleClick;

		public static void Initialize() {
			_cur = Source();
			_prev = _cur;
			x = _cur.X;
			y = _cur.Y;
			dx = dy = 0;
			MouseIdleFrameCount = 0;
			_frame = 0;
			_lastClickFrame = -DOUBLE_CLICK_FRAMES - 1;
			_click = _doubleClick = false;
		}

		public static void Update() {
			_frame++;
			_prev = _cur;
			_cur = Source();

			dx = _cur.X - x;
			dy = _cur.Y - y;
			x = _cur.X;
			y = _cur.Y;
			if (dx == 0 && dy == 0)
				MouseIdleFrameCount++;
			else
				MouseIdleFrameCount = 0;
			outsideOffApp = x < 0 || y < 0 || x >= GScreen.width || y >= GScreen.height;

			// A click completes on release; a second one soon after is a double click instead.
			_click = _doubleClick = false;
			if (release()) {
				if (_frame - _lastClickFrame <= DOUBLE_CLICK_FRAMES) {
					_doubleClick = true;
					_lastClickFrame = -DOUBLE_CLICK_FRAMES - 1;
				} else {
					_click = true;
					_lastClickFrame = _frame;
				}
			}

			GTouch.Update();
		}

		public static void UpdatePointer(eMouseIcon icon) {
			CurrentIcon = icon;
		}

		public static bool click() {
			return _click;
		}

		public static bool doubleClick() {
			return _doubleClick;
		}

		public static bool pressed() {
			return _cur.LeftButton == ButtonState.Pressed;
		}

		public static bool down() {
			return _cur.LeftButton == ButtonState.Pressed && _prev.LeftButton == ButtonState.Released;
		}

		public static bool release() {
			return _cur.LeftButton == ButtonState.Released && _prev.LeftButton == ButtonState.Pressed;
		}

		public static bool rClick() {
			return _cur.RightButton == ButtonState.Released && _prev.RightButton == ButtonState.Pressed;
		}

		public static bool rPressed() {
			return _cur.RightButton == ButtonState.Pressed;
		}

		internal static bool rDown() {
			return _cur.RightButton == ButtonState.Pressed && _prev.RightButton == ButtonState.Released;
		}

		public static int scroll() {
			return _cur.ScrollWheelValue - _prev.ScrollWheelValue;
		}
	}
}
