/*
 * Animates all four edges of a control from their current pixel values to target measurements,
 * easing each edge separately over a fixed number of Advance calls. Initialize takes a snapshot of
 * the current edges, and Advance interpolates in pixels. Once the steps are used up, Advance
 * assigns the target measurement objects themselves rather than pixel values built from them.
 */
namespace GameLib
{
	public class AMoveControlDimensions : IAnimation
	{
		#region Private variables

		private IBaseControl _ctl;

		private int _time = 0;
		private int _duration = 0;
		
		private ease.funcEasing _ease;

		private IMeasurement _left;
		private IMeasurement _top;
		private IMeasurement _right;
		private IMeasurement _bottom;
		
		private IMeasurement _sleft;
		private IMeasurement _stop;
		private IMeasurement _sright;
		private IMeasurement _sbottom;
		
		#endregion

		#region Constructor

		public AMoveControlDimensions (IBaseControl ctl, IMeasurement left, IMeasurement top, IMeasurement right, IMeasurement bottom, int duration, ease.funcEasing method = null)
		{
			if (method == null)
				method = ease.InOutQuad;

			_ctl = ctl;
			_left = left;
			_right = right;
			_bottom = bottom;
			_top = top;
			_duration = duration;
			_ease = method;
		}
		#endregion

		#region Public functions
		
		public override void Initialize(AnimationManager manager)
		{
			// Start edges are read here so the animation begins from the control's layout at that
			// moment, not from its layout at construction.
			_sleft = meas.RelativeControl(_ctl, IBaseControl.eDimension.Left);
			_sright = meas.RelativeControl(_ctl, IBaseControl.eDimension.Right);
			_sbottom = meas.RelativeControl(_ctl, IBaseControl.eDimension.Bottom);
			_stop = meas.RelativeControl(_ctl, IBaseControl.eDimension.Top);
		}
		
		public override bool Advance(int tick)
		{
			// Once time reaches duration, every further call reassigns the targets and returns
			// false.
			if (_time >= _duration)
			{
				_ctl.Left = _left;
				_ctl.Right = _right;
				_ctl.Bottom = _bottom;
				_ctl.Top = _top;
				return false;
			}
			_time++;
			_ctl.Left = meas.Pixel((int)_ease(_sleft.PixelValue, _left.PixelValue, _time, _duration));
			_ctl.Right = meas.Pixel((int)_ease(_sright.PixelValue, _right.PixelValue, _time, _duration));
			_ctl.Top = meas.Pixel((int)_ease(_stop.PixelValue, _top.PixelValue, _time, _duration));
			_ctl.Bottom = meas.Pixel((int)_ease(_sbottom.PixelValue, _bottom.PixelValue, _time, _duration));
			return true;
		}
		
		#endregion
	}
}
