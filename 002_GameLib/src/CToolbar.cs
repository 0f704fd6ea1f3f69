/*
 * Lays child controls out in a row along one edge. Each added control's leading edge is tied to
 * the far edge of the previous control plus Spacing, or to the toolbar's own edge for the first
 * control, and its cross-axis dimension is tied to the toolbar's. Positions are stored as
 * measurements relative to other controls rather than as fixed numbers. The Add helpers build
 * labels, buttons and spacers and pass each one through AddControl.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion


namespace GameLib
{
	public class CToolbar : IMultiControl
	{
		private IBaseControl.eDimension _primary;
		private IBaseControl.eDimension _secondary;
		
		public IMeasurement Spacing;

		protected List<IBaseControl> _controls = new List<IBaseControl>();


		public CToolbar(IControlContainer iface, IBaseControl.eDimension primary = IBaseControl.eDimension.Left, IBaseControl.eDimension secondary  = IBaseControl.eDimension.Height) : base(iface)
		{
			_primary   = primary;
			_secondary = secondary;
		}


		public override void Initialize()
		{
			base.Initialize();
		}


		public void AddControl(IBaseControl ctl)
		{
			IMeasurement m;
			// Chaining to the previous control means the order of adding is the order on screen. A
			// new control starts at the previous control's edge opposite _primary, plus Spacing.
			if (_controls.Count > 0)
				m = meas.RelativeControl(_controls[_controls.Count-1], IBaseControl.OppositeDimension(_primary)) + Spacing;
			else
				m = meas.RelativeControl(this, _primary);
			
			ctl.SetDimension(_primary, m);
			ctl.SetDimension(_secondary, meas.RelativeControl(this, _secondary));
			// When _secondary names a size, the edge from PerpendicularEdge is also copied from
			// the toolbar, so the control gets both its extent and its position on that axis.
			if (IBaseControl.IsDimensionSize(_secondary))
				ctl.SetDimension(IBaseControl.PerpendicularEdge(_secondary, false), meas.RelativeControl(this, IBaseControl.PerpendicularEdge(_secondary, false)));
			_controls.Add(ctl);
		}


		public CLabel AddLabel(string str, Color clr, ScaledFont fnt = null)
		{
			if (fnt == null)
				fnt = font.normal;

			CLabel lbl = new CLabel(this, str, fnt, clr);
			AddControl(lbl);
			return lbl;
		}


		public CButton AddButton(string str, Action onClick, Color? clr=null, string tooltip="", ScaledFont fnt=null, Keys? hotKeys=null)
		{
			if (clr == null)
				clr = Theme.ButtonText;

			CTextOnlyButton btn = new CTextOnlyButton(this, str, fnt);
			btn.clrButtonText = (Color)clr;
			btn.Tooltip = tooltip;
			AddControl(btn);
			// Clicks are forwarded through a wrapper lambda. A given hotKeys value registers a
			// keyboard trigger on the same button.
			btn.evClick += () => onClick();

			if (hotKeys != null)
				btn.AddKeyHandler((Keys)hotKeys);

			return btn;
		}


		public CButton AddButton(Texture2D img, Action onClick, string tooltip="", Keys? hotKeys=null)
		{
			CImgButton btn = new CImgButton(this, img, 0, 0);
			btn.Tooltip = tooltip;
			AddControl(btn);
			btn.evClick += () => onClick();
			
			if (hotKeys != null)
				btn.AddKeyHandler((Keys)hotKeys);

			return btn;
		}


		public void AddSpace(IMeasurement pad)
		{
			CSpacer spacer = new CSpacer(this);
			// The spacer is sized by pad only along the axis perpendicular to _secondary, leaving
			// a gap before the next control that is added.
			spacer.SetDimension(IBaseControl.PerpendicularSize(_secondary), pad);
			AddControl(spacer);
		}
	}
}
