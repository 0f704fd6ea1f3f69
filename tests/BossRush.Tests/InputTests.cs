/*
 * Feeds made-up keyboard, mouse and pad states to the static input devices through their Source
 * delegates and checks edge detection: one-update presses, held-key repeat, double clicks, pad
 * joining and commands with several triggers. The static constructor wires the delegates once; the
 * instance constructor runs before each test, resetting the fields, reinitializing the devices and
 * unassigning every pad; Step updates all three devices as a frame would.
 */
using System.Collections.Generic;
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BossRush.Tests {
	/// <summary>
	/// Input is fed through the devices' Source delegates. The devices are static, so every input
	/// test lives in this one class and xunit runs them one at a time.
	/// </summary>
	public class InputTests {
		class JoinListener : IListenForPlayerJoin {
			public List<OGamePad> Joined = new List<OGamePad>();
			public void GGamepad_NewPlayerJoined(OGamePad pad) {
				Joined.Add(pad);
			}
		}

		/// <summary>
		/// Static because the delegates set once in the static constructor read these fields; each
		/// test replaces them before calling Step.
		/// </summary>
		static KeyboardState _keys;
		static MouseState _mouse;
		static GamePadState[] _pads = new GamePadState[4];

		static InputTests() {
			GKeyboard.Source = () => _keys;
			GMouse.Source = () => _mouse;
			GGamepad.Source = i => _pads[i];
		}

		public InputTests() {
			_keys = new KeyboardState();
			_mouse = new MouseState();
			for (int i = 0; i < 4; i++)
				_pads[i] = new GamePadState();
			GKeyboard.Initialize();
			GMouse.Initialize();
			GGamepad.Initialize();
			// Cleared so that no pad starts a test already assigned, which the join test relies
			// on.
			foreach (OGamePad pad in GGamepad.GamePads())
				pad.Assigned = false;
		}

		static void Step() {
			GKeyboard.Update();
			GMouse.Update();
			GGamepad.Update();
		}

		static MouseState Left(bool down) {
			// The mouse stays at (10, 10) in every state, so only the left button changes between
			// steps.
			return new MouseState(10, 10, 0, down ? ButtonState.Pressed : ButtonState.Released,
				ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
		}

		static GamePadState Pad(params Buttons[] buttons) {
			// Sticks and triggers at rest, with only the given buttons down.
			return new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, buttons);
		}

		[Fact]
		public void KeyPressCountsOnOneUpdateOnly() {
			// With Space down for one Step it is a press; on a second Step with it still down it
			// is only held.
			_keys = new KeyboardState(Keys.Space);
			Step();
			Assert.True(GKeyboard.press(Keys.Space));
			Assert.True(GKeyboard.PressAny(Keys.Enter, Keys.Space));
			Step();
			Assert.False(GKeyboard.press(Keys.Space));
			Assert.True(GKeyboard.held(Keys.Space));
			_keys = new KeyboardState();
			Step();
			Assert.False(GKeyboard.press(Keys.Space));
			Assert.False(GKeyboard.held(Keys.Space));
		}

		[Fact]
		public void PressRepeatFiresOnPressThenEveryIntervalAfterTheDelay() {
			// A tap held for 12 updates steps once; held past the 20-update delay it repeats.
			_keys = new KeyboardState(Keys.Back);
			var fired = new List<int>();
			// Update 1 is the press; with interval 5 the repeats land on 21, 26 and 31, so the 32
			// updates catch three of them.
			for (int update = 1; update <= 32; update++) {
				Step();
				if (GKeyboard.PressRepeat(Keys.Back, 5))
					fired.Add(update);
			}
			Assert.Equal(new[] { 1, 21, 26, 31 }, fired);
		}

		[Fact]
		public void DoubleClickIsNotAlsoAClick() {
			_mouse = Left(true);
			Step();
			Assert.True(GMouse.down());
			_mouse = Left(false);
			Step();
			Assert.True(GMouse.click());
			Assert.False(GMouse.doubleClick());
			// The second press and release, one step apart, make a double click, and click reports
			// false on that step.
			_mouse = Left(true);
			Step();
			_mouse = Left(false);
			Step();
			Assert.True(GMouse.doubleClick());
			Assert.False(GMouse.click());
		}

		[Fact]
		public void OnlyUnassignedPadPressingStartJoins() {
			var listener = new JoinListener();
			GGamepad.evNewPlayerJoined.Subscribe(listener);
			try {
				OGamePad first = null;
				foreach (OGamePad pad in GGamepad.GamePads()) {
					first = pad;
					break;
				}
				// Gives the pad a prior state without Start, so the next Start is a new press
				// rather than one already held.
				_pads[0] = Pad();
				Step();
				// An assigned pad pressing Start must not join.
				first.Assigned = true;
				_pads[0] = Pad(Buttons.Start);
				Step();
				Assert.Empty(listener.Joined);

				first.Assigned = false;
				_pads[0] = Pad();
				Step();
				_pads[0] = Pad(Buttons.Start);
				Step();
				Assert.Equal(new[] { first }, listener.Joined);
				// The first pad's Index is 1, so pad indices count from 1 while _pads counts from
				// 0.
				Assert.Equal(1, first.Index);
			} finally {
				GGamepad.evNewPlayerJoined.Unsubscribe(listener);
			}
		}

		[Fact]
		public void CommandFiresFromKeyOrPadButton() {
			OGamePad pad = null;
			foreach (OGamePad p in GGamepad.GamePads()) {
				pad = p;
				break;
			}
			var cmd = new ICommand();
			var manager = new CommandManager();
			// Two triggers map to the same command, so either one requests it.
			manager.Add(cmd, new ITrigger.KeyPress(Keys.Space));
			manager.Add(cmd, new ITrigger.PadButtonPressed(pad, eButton.RBumper));

			_pads[0] = Pad();
			Step();
			Assert.False(manager.IsCommandRequested(cmd));

			_keys = new KeyboardState(Keys.Space);
			Step();
			Assert.True(manager.IsCommandRequested(cmd));
			_keys = new KeyboardState();
			Step();

			_pads[0] = Pad(Buttons.RightShoulder);
			Step();
			Assert.True(manager.IsCommandRequested(cmd));
			// PadButtonPressed holds only on the step the button goes down; with the button still
			// held on the next step the command is no longer requested.
			Step();
			Assert.False(manager.IsCommandRequested(cmd));
		}
	}
}
