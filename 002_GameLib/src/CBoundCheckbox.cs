/*
 * Pairs a checkbox with a label to its right and binds it to two delegates. The getter is read
 * only once, here, to set the initial check state. After that, each toggle calls the setter with
 * true exactly when the new state is Checked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib
{
	/// <summary>
	/// Checkbox with label attached that is bound to a setter and a getter
	/// </summary>
	public class CBoundCheckbox : IMultiControl
	{
		private CCheckbox _chk;
		private CLabel _label;

		public delegate void SetBoolHandler(bool binding);

		public delegate bool GetBoolHandler();

		private SetBoolHandler _set;
		private GetBoolHandler _get;

		public CBoundCheckbox(IControlContainer iface, string label, SetBoolHandler set, GetBoolHandler get) : base(iface)
		{
			_get = get;
			_set = set;
			W = 200;
			_chk = new CCheckbox(this, _get());
			_chk.evCheck += chk_evCheck;
			layout.InsideControl(_chk, this, eDimension.Left, eDimension.Top);
			_label = new CLabel(this, label);
			_label.Left = meas.RelativeControl(_chk, eDimension.Right) + 4;
			_label.Right = meas.RelativeControl(this, eDimension.Right);
			_label.Top = meas.RelativeControl(this, eDimension.Top);
			// The row height follows the label, not the checkbox, which sizes itself from the
			// scale.
			Height = meas.RelativeControl(_label, eDimension.Height);
		}

		private void chk_evCheck(CCheckbox but, CCheckbox.eCheckState state)
		{
			_set(state == CCheckbox.eCheckState.Checked);
		}
	}
}
