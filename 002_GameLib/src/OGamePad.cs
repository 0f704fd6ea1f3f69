using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameLib {
	/// <summary>
	/// One gamepad slot. GGamepad feeds it its state once per update.
	/// </summary>
	public class OGamePad {
		/// <summary>
		/// Updates a menu direction is held before it repeats, then the updates between repeats.
		/// </summary>
		public const int MENU_REPEAT_DELAY = 20;
		public const int MENU_REPEAT_FRAMES = 6;
		/// <summary>
		/// How far the left stick must be pushed to count as a menu move.
		/// </summary>
		public const float MENU_STICK_THRESHOLD = 0.5f;

		/// <summary>
		/// True while a player owns the pad; only unassigned pads can join.
		/// </summary>
		public bool Assigned;

		public bool Connected { get { return _cur.IsConnected; } }

		/// <summary>
		/// Pad number shown to the user, from 1.
		/// </summary>
		public int Index { get; private set; }

		GamePadState _prev, _cur;
		ePadMenuDirection _menuHeldDir = ePadMenuDirection.None;
		int _menuHeldFrames;
		ePadMenuDirection _menuMove = ePadMenuDirection.None;

		internal OGamePad(int index) {
			Index = index;
		}

		internal void Initialize(GamePadState state) {
			_cur = state;
			_prev = state;
			_menuHeldDir = MenuDirection(state);
			_menuHeldFrames = 0;
			_menuMove = ePadMenuDirection.None;
		}

		internal void Update(GamePadState state) {
			_prev = _cur;
			_cur = state;

			// One move when a direction is first held, then repeats while it stays held.
			ePadMenuDirection dir = MenuDirection(_cur);
			_menuMove = ePadMenuDirection.None;
			if (dir != _menuHeldDir) {
				_menuHeldDir = dir;
				_menuHeldFrames = 0;
				_menuMove = dir;
			} else if (dir != ePadMenuDirection.None) {
				_menuHeldFrames++;
				if (_menuHeldFrames >= MENU_REPEAT_DELAY && (_menuHeldFrames - MENU_REPEAT_DELAY) % MENU_REPEAT_FRAMES == 0)
					_menuMove = dir;
			}
		}

		/// <summary>
		/// Stick position, -1..1 per axis, Y up positive.
		/// </summary>
		public Vector2 Stick(ePadSide side) {
			return side == ePadSide.Left ? _cur.ThumbSticks.Left : _cur.ThumbSticks.Right;
		}

		/// <summary>
		/// Any of the buttons went down this update.
		/// </summary>
		public bool WasButtonPressed(params eButton[] buttons) {
			foreach (eButton button in buttons) {
				Buttons b = ToButtons(button);
				if (_cur.IsButtonDown(b) && _prev.IsButtonUp(b))
					return true;
			}
			return false;
		}

		public ePadMenuDirection CheckMenuMovement() {
			return _menuMove;
		}

		internal float Trigger(ePadSide side) {
			return side == ePadSide.Left ? _cur.Triggers.Left : _cur.Triggers.Right;
		}

		internal float PreviousTrigger(ePadSide side) {
			return side == ePadSide.Left ? _prev.Triggers.Left : _prev.Triggers.Right;
		}

		static ePadMenuDirection MenuDirection(GamePadState state) {
			if (state.IsButtonDown(Buttons.DPadUp)) return ePadMenuDirection.Up;
			if (state.IsButtonDown(Buttons.DPadDown)) return ePadMenuDirection.Down;
			if (state.IsButtonDown(Buttons.DPadLeft)) return ePadMenuDirection.Left;
			if (state.IsButtonDown(Buttons.DPadRight)) return ePadMenuDirection.Right;

			// The stick's larger axis decides.
			Vector2 stick = state.ThumbSticks.Left;
			if (System.Math.Abs(stick.Y) >= System.Math.Abs(stick.X)) {
				if (stick.Y >= MENU_STICK_THRESHOLD) return ePadMenuDirection.Up;
				if (stick.Y <= -MENU_STICK_THRESHOLD) return ePadMenuDirection.Down;
			} else {
				if (stick.X >= MENU_STICK_THRESHOLD) return ePadMenuDirection.Right;
				if (stick.X <= -MENU_STICK_THRESHOLD) return ePadMenuDirection.Left;
			}
			return ePadMenuDirection.None;
		}

		static Buttons ToButtons(eButton button) {
			switch (button) {
				case eButton.Up: return Buttons.DPadUp;
				case eButton.Down: return Buttons.DPadDown;
				case eButton.Left: return Buttons.DPadLeft;
				case eButton.Right: return Buttons.DPadRight;
				case eButton.A: return Buttons.A;
				case eButton.B: return Buttons.B;
				case eButton.X: return Buttons.X;
				case eButton.Y: return Buttons.Y;
				case eButton.Start: return Buttons.Start;
				case eButton.Back: return Buttons.Back;
				case eButton.LBumper: return Buttons.LeftShoulder;
				case eButton.RBumper: return Buttons.RightShoulder;
				case eButton.BigButton: return Buttons.BigButton;
				case eButton.LStick: return Buttons.LeftStick;
				default: return Buttons.RightStick;
			}
		}
	}
}
