using Microsoft.Xna.Framework.Input;

namespace GameLib {
	/// <summary>
	/// A physical input that can request a command.
	/// </summary>
	public abstract class ITrigger {
		/// <summary>
		/// True when the input fires this update.
		/// </summary>
		internal abstract bool Fired();

		/// <summary>
		/// Mouse button went down this update: the left one when primary, else the right one.
		/// </summary>
		public class MouseDown : ITrigger {
			bool _primary;
			public MouseDown(bool primary) {
				_primary = primary;
			}
			internal override bool Fired() {
				return _primary ? GMouse.down() : GMouse.rDown();
			}
		}

		public class MouseHeld : ITrigger {
			bool _primary;
			public MouseHeld(bool primary) {
				_primary = primary;
			}
			internal override bool Fired() {
				return _primary ? GMouse.pressed() : GMouse.rPressed();
			}
		}

		public class KeyPress : ITrigger {
			Keys _key;
			public KeyPress(Keys key) {
				_key = key;
			}
			internal override bool Fired() {
				return GKeyboard.press(_key);
			}
		}

		/// <summary>
		/// Pad trigger crossed the threshold this update.
		/// </summary>
		public class PadTriggerPulled : ITrigger {
			OGamePad _pad;
			ePadSide _side;
			float _threshold;
			public PadTriggerPulled(OGamePad pad, ePadSide side, float threshold) {
				_pad = pad;
				_side = side;
				_threshold = threshold;
			}
			internal override bool Fired() {
				return _pad.Trigger(_side) >= _threshold && _pad.PreviousTrigger(_side) < _threshold;
			}
		}

		public class PadTriggerHeld : ITrigger {
			OGamePad _pad;
			ePadSide _side;
			float _threshold;
			public PadTriggerHeld(OGamePad pad, ePadSide side, float threshold) {
				_pad = pad;
				_side = side;
				_threshold = threshold;
			}
			internal override bool Fired() {
				return _pad.Trigger(_side) >= _threshold;
			}
		}

		public class PadButtonPressed : ITrigger {
			OGamePad _pad;
			eButton _button;
			public PadButtonPressed(OGamePad pad, eButton button) {
				_pad = pad;
				_button = button;
			}
			internal override bool Fired() {
				return _pad.WasButtonPressed(_button);
			}
		}
	}
}
