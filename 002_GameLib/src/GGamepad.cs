using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace GameLib {
	/// <summary>
	/// Every gamepad slot. Update is called once per update by the engine.
	/// </summary>
	public static class GGamepad {
		public const int SLOTS = 4;

		/// <summary>
		/// Where slot i's state is read from; tests replace it to feed input.
		/// </summary>
		public static Func<int, GamePadState> Source = i => GamePad.GetState(i);

		/// <summary>
		/// Told when a connected pad that is not Assigned presses Start.
		/// </summary>
		public static WeakEventManager<IListenForPlayerJoin> evNewPlayerJoined = new WeakEventManager<IListenForPlayerJoin>();

		static OGamePad[] _pads = CreatePads();

		static OGamePad[] CreatePads() {
			var pads = new OGamePad[SLOTS];
			for (int i = 0; i < SLOTS; i++)
				pads[i] = new OGamePad(i + 1);
			return pads;
		}

		public static void Initialize() {
			for (int i = 0; i < SLOTS; i++)
				_pads[i].Initialize(Source(i));
		}

		public static void Update() {
			for (int i = 0; i < SLOTS; i++)
				_pads[i].Update(Source(i));

			foreach (OGamePad pad in _pads) {
				if (pad.Connected && !pad.Assigned && pad.WasButtonPressed(eButton.Start))
					evNewPlayerJoined.Trigger(l => l.GGamepad_NewPlayerJoined(pad));
			}
		}

		public static bool AnyControllersPluggedIn {
			get {
				foreach (OGamePad pad in _pads)
					if (pad.Connected)
						return true;
				return false;
			}
		}

		public static bool AnyControllerPressing(params eButton[] buttons) {
			foreach (OGamePad pad in _pads)
				if (pad.Connected && pad.WasButtonPressed(buttons))
					return true;
			return false;
		}

		public static IEnumerable<OGamePad> GamePads() {
			return _pads;
		}
	}
}
