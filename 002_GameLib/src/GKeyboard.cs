using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework.Input;

namespace GameLib {
	/// <summary>
	/// Keyboard state for the current update plus the text typed since the last one. Update is
	/// called once per update by the engine.
	/// </summary>
	public static class GKeyboard {
		/// <summary>
		/// Repeat interval, in updates, of the PressRepeatAny forms.
		/// </summary>
		public const int DEFAULT_REPEAT_FRAMES = 8;

		/// <summary>
		/// Where the state is read from; tests replace it to feed input.
		/// </summary>
		public static Func<KeyboardState> Source = Keyboard.GetState;

		static KeyboardState _prev, _cur;
		// Updates each key has been held, counting from 1 on the update it went down.
		static Dictionary<Keys, int> _heldFrames = new Dictionary<Keys, int>();
		static StringBuilder _typed = new StringBuilder();
		static string _text = "";
		static List<KeyListener> _listeners = new List<KeyListener>();

		public static void Initialize() {
			_cur = Source();
			_prev = _cur;
			_heldFrames.Clear();
			_typed.Clear();
			_text = "";
		}

		public static void Update() {
			_prev = _cur;
			_cur = Source();

			// Keys already down at Initialize are not counted until pressed again.
			var counts = new Dictionary<Keys, int>();
			foreach (Keys key in _cur.GetPressedKeys()) {
				int n;
				if (_heldFrames.TryGetValue(key, out n))
					counts[key] = n + 1;
				else if (_prev.IsKeyUp(key))
					counts[key] = 1;
			}
			_heldFrames = counts;

			_text = _typed.ToString();
			_typed.Clear();

			foreach (KeyListener listener in _listeners.ToArray()) {
				bool fire = false;
				switch (listener.When) {
					case KeyListener.eAction.Pressed: fire = press(listener.Key); break;
					case KeyListener.eAction.Released: fire = _prev.IsKeyDown(listener.Key) && _cur.IsKeyUp(listener.Key); break;
					case KeyListener.eAction.Held: fire = held(listener.Key); break;
				}
				if (fire)
					listener.Callback(listener.Key);
			}
		}

		/// <summary>
		/// Hooked to the window's text input; control characters are dropped.
		/// </summary>
		public static void OnTextInput(char c) {
			if (!char.IsControl(c))
				_typed.Append(c);
		}

		public static string GetText() {
			return _text;
		}

		public static bool press(Keys key) {
			return _cur.IsKeyDown(key) && _prev.IsKeyUp(key);
		}

		public static bool held(Keys key) {
			return _cur.IsKeyDown(key);
		}

		public static bool PressAny(params Keys[] keys) {
			foreach (Keys key in keys)
				if (press(key))
					return true;
			return false;
		}

		public static bool HoldingAny(params Keys[] keys) {
			foreach (Keys key in keys)
				if (held(key))
					return true;
			return false;
		}

		/// <summary>
		/// True on the update the key went down, then, once it has been held as long as the pad's
		/// menu repeat delay, every `frames` updates while it is held.
		/// </summary>
		public static bool PressRepeat(Keys key, int frames) {
			int n;
			if (!_heldFrames.TryGetValue(key, out n))
				return false;
			int since = n - 1;
			return since == 0 || (since >= OGamePad.MENU_REPEAT_DELAY && (since - OGamePad.MENU_REPEAT_DELAY) % frames == 0);
		}

		public static bool PressRepeatAny(params Keys[] keys) {
			foreach (Keys key in keys)
				if (PressRepeat(key, DEFAULT_REPEAT_FRAMES))
					return true;
			return false;
		}

		public static bool PressRepeatAny(List<Keys> keys) {
			foreach (Keys key in keys)
				if (PressRepeat(key, DEFAULT_REPEAT_FRAMES))
					return true;
			return false;
		}

		/// <summary>
		/// The callback runs from Update when the key event happens.
		/// </summary>
		public static KeyListener ListenFor(Keys key, Action<Keys> callback, KeyListener.eAction action) {
			var listener = new KeyListener(key, callback, action);
			_listeners.Add(listener);
			return listener;
		}

		public static void StopListening(KeyListener listener) {
			_listeners.Remove(listener);
		}
	}
}
