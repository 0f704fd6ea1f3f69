using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Threading.Tasks;

namespace GameLib
{
	public class CButtonBase : IInteractiveControl, IFocusable
	{
		/// <summary>
		/// Event fires when button is pressed
		/// </summary>
		public event Action evClick;

		/// <summary>
		/// Keyboard keys that will trigger this button
		/// </summary>
		public System.Collections.Generic.List<Keys> triggers = new System.Collections.Generic.List<Keys>();

		/// <summary>
		/// The mouse is currently hovering over the button
		/// </summary>
		protected bool hover;
		protected bool _hasFocus;

		/// <summary>
		/// Optional. If set responds to gamepad A and Start button pushes
		/// </summary>
		public OGamePad GamePad;
		protected FormManager _formManager;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="iface">Interface button belongs to</param>
		public CButtonBase(IControlContainer iface) : base(iface)
		{
		}

		public override bool onUpdate()
		{
			// Hover is cleared every update and set again by onHover, so it only holds for frames
			// where the mouse is over the button.
			hover = false;

			// check for keyboard triger keypresses
			if (triggers != null)
			{
				foreach (Keys key in triggers)
				{
					if (GKeyboard.press(key))
					{
						if (Enabled && Visible)
						{
							Activate();
						}

						// A trigger key swallows the update even when the button is disabled or
						// hidden, so the key never reaches base handling or later triggers.
						return true;
					}
				}
			}

			// Space, Enter and gamepad A or Start only act while focused, and unlike trigger keys
			// they do not check Enabled or Visible.
			if (_hasFocus)
			{
				if (GKeyboard.PressAny(Keys.Space, Keys.Enter))
				{
					Activate();
				}
				else if (GamePad != null && GamePad.WasButtonPressed(eButton.A, eButton.Start))
				{
					Activate();
				}
			}

			return base.onUpdate();
		}

		/// <summary>
		/// Add a keyboard key that will trigger this button
		/// </summary>
		public void AddKeyHandler(Keys key)
		{
			if (triggers == null) triggers = new System.Collections.Generic.List<Keys>();
			triggers.Add(key);
		}

		/// <summary>
		/// Handle user click
		/// </summary>
		public override bool onLeftClick(int mx, int my)
		{
			if (Enabled && Visible)
			{
				Activate();
			}

			// The click is consumed even when disabled or hidden, so it never passes through to
			// controls underneath.
			return true;
		}

		/// <summary>
		/// Evaluate button as if user clicked it.
		/// </summary>
		public virtual void Activate()
		{
			evClick?.Invoke();
		}

		/// <summary>
		/// Detect the mouse hovering over the button.
		/// </summary>
		public override bool onHover(int mx, int my)
		{
			hover = true;
			// Returning false leaves hover handling open to other controls.
			return false;
		}

		/// <summary>
		/// Wait for a button to be pressed
		/// </summary>
		public async Task WaitForPress()
		{
			// Completes on the next click and then unsubscribes; the handler stays attached if no
			// click ever comes.
			var tcs = new TaskCompletionSource<bool>();
			Action callback = () => { tcs.TrySetResult(true); };
			evClick += callback;
			await tcs.Task;
			evClick -= callback;
		}

		public void SetFormManager(FormManager manager)
		{
			_formManager = manager;
		}

		/// <summary>
		/// Disabled buttons are skipped by focus navigation.
		/// </summary>
		public bool CanFocus()
		{
			return Enabled;
		}

		public void OnSetFocus()
		{
			_hasFocus = true;
		}

		public bool CanLoseFocus()
		{
			return true;
		}

		public void OnLostFocus()
		{
			_hasFocus = false;
		}
	}
}
