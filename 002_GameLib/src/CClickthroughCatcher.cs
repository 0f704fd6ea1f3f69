namespace GameLib
{
	/// <summary>
	/// An interactive control that is behind everything in an interface, and catched clicks that would otherwise click through it.
	/// </summary>
	public class CClickthroughCatcher : IInteractiveControl
	{
		public event System.Action evClick;

		public CClickthroughCatcher(IControlContainer parent) : base(parent)
		{
			// Sized to the full screen so that any click not taken by another control lands here.
			Width = meas.ScreenRight();
			Height = meas.ScreenBottom();
		}

		public override bool PreventAffordancePassThrough(int mx, int my)
		{
			return false;
		}

		/// <summary>
		/// Shows the default cursor instead of a clickable one.
		/// </summary>
		public override GMouse.eMouseIcon MouseIcon => GMouse.eMouseIcon.Default;

		public override bool onLeftClick(int mx, int my)
		{
			evClick?.Invoke();
			return base.onLeftClick(mx, my);
		}
	}
}
