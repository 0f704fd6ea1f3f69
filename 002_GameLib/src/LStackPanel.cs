/*
 * Stacks controls along a primary edge. Each control's primary edge is bound to the previous
 * control's opposite edge plus Spacing, and the first control's to the panel's own primary edge.
 * The panel's opposite edge is bound to the last control's, so the panel grows and shrinks with
 * its content. Across the stack, each child is kept inside the panel along the secondary
 * dimension. When that dimension is an edge rather than a size, the panel's cross size is bound to
 * the largest child's.
 */
using System.Collections.Generic;
using System.Linq;

namespace GameLib
{
    public class LStackPanel : ILayoutControl
    {
        protected IBaseControl.eDimension _primary;
        protected IBaseControl.eDimension _secondary;
        protected IBaseControl.eDimension _opposite;
        public IMeasurement Spacing;

        protected List<IBaseControl> _controls = new List<IBaseControl>();

        public LStackPanel(IControlContainer iface, IBaseControl.eDimension primary = IBaseControl.eDimension.Top, 
            IBaseControl.eDimension secondary = IBaseControl.eDimension.Width)
            : base(iface)
        {
            _primary = primary;
            // For example, Top as primary gives Bottom as the opposite, the edge each next control
            // attaches to.
            _opposite = IBaseControl.OppositeDimension(_primary);
            _secondary = secondary;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// padSecondary is an optional inset, passed through to the cross-axis InsideControl
        /// binding.
        /// </summary>
        public void Add(IBaseControl ctl, IMeasurement padSecondary=null)
        {
            IMeasurement prev;
            if (_controls.Count > 0)
            {
                prev = meas.RelativeControl(_controls[_controls.Count - 1], _opposite) + Spacing;
            }
            else
            {
                prev = meas.RelativeControl(this, _primary);
            }

            ctl.SetDimension(_primary, prev);
            _controls.Add(ctl);

            layout.InsideControl(ctl, this, _secondary, padSecondary);
            BuildSecondaryBinding();

            this.SetDimension(_opposite, meas.RelativeControl(ctl, _opposite));
        }
        /// <summary>
        /// The removed control's position binding is cleared, and the whole chain is rebuilt so
        /// that later controls close the gap. When the panel becomes empty, its opposite edge is
        /// bound to its primary edge, giving zero extent.
        /// </summary>
        public void Remove(IBaseControl ctl)
        {
            _controls.Remove(ctl);
            ctl.SetDimension(_primary, null);

            ResetPrimaryBindings();
            if (_controls.Count == 0)
            {
                this.SetDimension(_opposite, this.GetDimension(_primary));
            }

            BuildSecondaryBinding();
        }
        public void Clear()
        {
            foreach (IBaseControl ctl in _controls)
                ctl.SetDimension(_primary, null);
            _controls.Clear();
            this.SetDimension(_opposite, this.GetDimension(_primary));
            BuildSecondaryBinding();
        }

        /* Private Methods */

        private void BuildSecondaryBinding()
        {
            if (IBaseControl.IsDimensionSize(_secondary)) // width/height requires no work
                return;

            var size = IBaseControl.PerpendicularSize(IBaseControl.PerpendicularSize(_secondary));
            //Bind to 0
            if (_controls.Count == 0)
            {
                this.SetDimension(size, 0);
                return;
            }

            List<IMeasurement> childMeas = new List<IMeasurement>();
            foreach (IBaseControl ctl in _controls)
            {
                childMeas.Add(meas.RelativeControl(ctl, size));
            }

            this.SetDimension(size, meas.Maximum(childMeas.ToArray()));
        }
        /// <summary>
        /// Spacing goes only between controls, never before the first. The panel's opposite edge
        /// ends up bound to the last control's.
        /// </summary>
        private void ResetPrimaryBindings()
        {
            if (_controls.Count == 0)
                return;

            IMeasurement prev = meas.RelativeControl(this, _primary);
            for (int i = 0; i < _controls.Count; i++ )
            {
                if (i > 0)
                    prev += Spacing;
                _controls[i].SetDimension(_primary, prev);
                prev = meas.RelativeControl(_controls[i], _opposite);
            }

            SetDimension(_opposite, prev);
        }
    }
}
