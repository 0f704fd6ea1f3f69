using System;
using Microsoft.Xna.Framework.Input;

namespace GameLib {
	/// <summary>
	/// Handle returned by GKeyboard.ListenFor; pass it to StopListening to remove the callback.
	/// </summary>
	public class KeyListener {
		public enum eAction {
			Pressed,
			Released,
			Held
		}

		internal Keys Key;
		internal Action<Keys> Callback;
		internal eAction When;

		internal KeyListener(Keys key, Action<Keys> callback, eAction when) {
			Key = key;
			Callback = callback;
			When = when;
		}
	}
}
