/*
 * Eases a control's X and Y from its position at Initialize to a target, one step per Advance
 * call, over duration calls.
 */
namespace GameLib
{
	public class AMoveControl : IAnimation
	{
		#region Private variables
		
		private Position _start;
		private Position _end;
		
		private IBaseControl _ctl;

		private int _time = 0;
		private int _duration = 0;
		
		private ease.funcEasing _ease;

		#endregion

		#region Constructor

		public AMoveControl (IBaseControl ctl, Position target, int duration, ease.funcEasing method = null)
		{
			if (method == null)
				method = ease.InOutQuad;

			_ctl = ctl;
			_end = target;
			_duration = duration;
			_ease = method;
		}
		#endregion

		#region Public functions
		
		public override void Initialize(AnimationManager manager)
		{
			// The start is read here rather than in the constructor, so the move begins from
			// wherever the control is when the animation starts.
			_start = new Position(_ctl.X, _ctl.Y);
		}
		
		public override bool Advance(int tick)
		{
			// Returns false once duration steps are done; a duration of 0 moves nothing.
			if (_time >= _duration)
				return false;
			_time++;
			_ctl.X = (int)_ease(_start.X, _end.X, _time, _duration);
			_ctl.Y = (int)_ease(_start.Y, _end.Y, _time, _duration);
			return true;
		}
		
		#endregion
	}
}
