namespace GameLib
{
	public class CClickCatcher : IInteractiveControl
	{
		public event System.Action evClick;

		public CClickCatcher(IControlContainer parent) : base(parent)
		{
		}

		/// <summary>
		/// Returning false lets mouse affordances such as the cursor come from the control
		/// underneath.
		/// </summary>
		public override bool PreventAffordancePassThrough(int mx, int my)
		{
			return false;
		}

		public override bool onLeftClick(int mx, int my)
		{
			evClick?.Invoke();
			return base.onLeftClick(mx, my);
		}

		/// <summary>
		/// Attach a mouse listener to the top of an existing control (use for buttons with images and whatnot)
		/// </summary>
		/// <param name="ctl">Control to listen on</param>
		/// <param name="onClick">Invoked when the control is clicked</param>
		public static void CreateMouseListener(IBaseControl ctl, System.Action onClick)
		{
			var iface = ctl.GetBaseIFace();
			var catcher = new CClickCatcher(iface);
			// The catcher is laid over the target control and follows its visibility, so a hidden
			// control cannot be clicked through it.
			layout.InsideControl(catcher, ctl, null);

			// mirror target's visibility
			catcher.Visible = ctl.Visible;
			ctl.evVisibilityChanged += vis =>
			{
				catcher.Visible = vis;
			};

			catcher.evClick += () =>
			{
				onClick();
			};
		}
	}
}
