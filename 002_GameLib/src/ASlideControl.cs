/*
 * Slides one dimension of a control from its pixel value at Initialize toward a target
 * measurement, easing once per Advance call. Cleanup then sets the dimension to the target
 * measurement itself instead of the last pixel value.
 */
namespace GameLib
{
	public class ASlideControl : IAnimation
	{
		#region Private variables

		private IBaseControl.eDimension _dim;

		private IBaseControl _ctl;

		private int _start;
		private IMeasurement _meas;
		
		private int _time = 0;
		private int _duration = 0;
		
		private ease.funcEasing _ease;

		#endregion

		#region Constructor

		public ASlideControl (IBaseControl ctl, IBaseControl.eDimension dim, IMeasurement target, int duration, ease.funcEasing method = null)
		{
			_ctl = ctl;
			_dim = dim;
			_meas = target;
			_duration = duration;
			if (method == null)
				method = ease.InOutQuad;
			_ease = method;
		}
		#endregion

		#region Public functions

		public override void Initialize(AnimationManager manager)
		{
			_start = _ctl.GetPixelDimension(_dim);
		}
		
		public override bool Advance(int tick)
		{
			if (_time >= _duration)
				return false;
			_time++;
			// The target's PixelValue is read again on every step rather than cached at
			// Initialize.
			int cur = (int)_ease(_start, _meas.PixelValue, _time, _duration);
			_ctl.SetDimension(_dim, meas.Pixel(cur));
			
			return true;
		}
		
		public override void Cleanup(AnimationManager manager)
		{
			base.Cleanup (manager);
			
			_ctl.SetDimension(_dim, _meas);
		}
		
		#endregion
	}
}
