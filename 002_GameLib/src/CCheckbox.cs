/*
 * Implements a focusable three-state checkbox that draws a scaled border, plus a check image when
 * Checked or a filled square when Mixed. Clicks, and a released space bar while focused, go
 * through TryToggle, which ignores input unless the control is enabled and visible. Toggle turns
 * any state other than Unchecked (Mixed included) into Unchecked, turns Unchecked into Checked,
 * and then raises evCheck. Gaining focus registers the space-bar listener and losing focus removes
 * it. Drawing while focused reads the form manager's focus color, so SetFormManager must have been
 * called before focus arrives.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameLib
{
	/// <summary>
	/// Checkbox that flips colors when checked, and displays an X when checked
	/// </summary>
	[AutoInitialize(AutoInitialize.eLoadBy.Menu)]
	public class CCheckbox : IInteractiveControl, IFocusable
	{
		public static void Init()
		{
		}

		public static Color FillColor = colors.popupFont;
		public static ImageAsset imgCheck = new ImageAsset("base/UI/check");

		private eCheckState _state;
		int _border;
		private FormManager _formManager;
		private bool _hasFocus;
		private KeyListener _spaceBar;

		public eCheckState State => _state;

		public CCheckbox(IControlContainer iface, eCheckState initial = eCheckState.Unchecked) : base(iface)
		{
			_state = initial;
			SetScale(GScreen.Scale);
		}

		public CCheckbox(IControlContainer iface, bool check = false) : this(iface, check ? eCheckState.Checked : eCheckState.Unchecked)
		{
		}

		public override bool onLeftClick(int mx, int my)
		{
			TryToggle();
			return true;
		}

		private void TryToggle()
		{
			if (Enabled && Visible)
			{
				Toggle();
			}
		}

		public void Toggle()
		{
			if (_state != eCheckState.Unchecked)
			{
				_state = eCheckState.Unchecked;
			}
			else
			{
				_state = eCheckState.Checked;
			}

			evCheck?.Invoke(this, _state);
		}

		private void SetScale(float scale)
		{
			// For example, at scale 1.5 W and H are both 36 and the border is (int)1.5 + 1 = 2.
			W = (int)(24 * scale);
			H = W;
			_border = (int)(1 * scale) + 1;
		}

		public override void onScaleChange(float prevScale, float newScale)
		{
			SetScale(newScale);
		}

		public override void onDraw()
		{
			Color borderColor;
			if (_hasFocus)
			{
				borderColor = _formManager.FocusColor;

			}
			else
			{
				borderColor = FillColor;
			}
			GScreen.DrawBorder(X, Y, W, H, borderColor, _border);

			if (_state == eCheckState.Checked)
			{
				// The mark is inset by two border widths so it sits inside the frame. For the same
				// reason, the Mixed square is shrunk by four border widths in each dimension.
				GScreen.Draw(imgCheck, X + _border * 2, Y + _border * 2, borderColor, 0f, 0.5f * GScreen.Scale);
			}
			else if (_state == eCheckState.Mixed)
			{
				GScreen.DrawRect(X + _border * 2, Y + _border * 2, W - _border * 4, H - _border * 4, borderColor);
			}
		}

		public delegate void CheckboxClickEvent(CCheckbox but, eCheckState state);

		public event CheckboxClickEvent evCheck;

		public enum eCheckState
		{
			Unchecked,
			Checked,
			Mixed
		}

		public void SetFormManager(FormManager manager)
		{
			_formManager = manager;
		}

		public bool CanFocus()
		{
			return Enabled;
		}

		public void OnSetFocus()
		{
			_hasFocus = true;
			_spaceBar = GKeyboard.ListenFor(Keys.Space, k => { TryToggle(); }, KeyListener.eAction.Released);
		}

		public bool CanLoseFocus()
		{
			return true;
		}

		public void OnLostFocus()
		{
			_hasFocus = false;
			GKeyboard.StopListening(_spaceBar);
		}
	}
}
