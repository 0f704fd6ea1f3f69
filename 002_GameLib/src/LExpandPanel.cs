/*
 * A layout control that chains controls one after another along a primary edge. The first control
 * is bound to the panel's own primary edge, and each later one to the opposite edge of the control
 * before it, plus spacing. After Initialize, the panel's own size is bound to its content: along
 * the primary axis to the sum of the children's sizes plus the gaps, and across it to the largest
 * child. Because these are measurement bindings rather than fixed numbers, they follow later size
 * changes of the children.
 */
using System.Collections.Generic;

namespace GameLib
{
    public class LExpandPanel : ILayoutControl
    {
        protected IBaseControl.eDimension _primary;
        protected IBaseControl.eDimension _secondary;
        public IMeasurement Spacing;

        protected List<IBaseControl> _controls = new List<IBaseControl>();
        public LExpandPanel(IControlContainer iface, IBaseControl.eDimension primary = IBaseControl.eDimension.Top, IBaseControl.eDimension secondary = IBaseControl.eDimension.Left )
            : base(iface)
        {
            _primary = primary;
            _secondary = secondary;
        }

        public override void Initialize()
        {
            base.Initialize();

            BuildBindings();
        }

        private void _Add(IBaseControl ctl)
        {
            // Position bindings are made before initialization; size bindings wait for
            // BuildBindings.
            var space = ScalarSpacing;
            IMeasurement prev;
            if (_controls.Count > 0)
            {
                prev = meas.RelativeControl(_controls[_controls.Count - 1], IBaseControl.OppositeDimension(_primary)) + space;
            }
            else
            {
                prev = meas.RelativeControl(this, _primary);
            }

            ctl.SetDimension(_primary, prev);
            _controls.Add(ctl);
            
            layout.InsideControl(ctl, this, _secondary);
        }

        /* interfacing different directions */
        private IMeasurement ScalarSpacing
        {
            // For Right or Bottom the offset is negated, so controls stack inward from that edge.
            get { return (_primary == IBaseControl.eDimension.Right || _primary == IBaseControl.eDimension.Bottom) ? -Spacing : Spacing; }
        }

        public void Append(params IBaseControl[] controls)
        {
            foreach (var ctl in controls)
                _Add(ctl);

            BuildBindings();
        }
        /// <summary>
        /// Does nothing before Initialize, which calls it once; Append calls it again after each
        /// batch. For example, children of height 20, 30 and 10 with Spacing 5 give a primary size
        /// of 60 + 2*5 = 70.
        /// </summary>
        private void BuildBindings()
        {
            if (!_initialized)
                return;

            var primaries = new IMeasurement[_controls.Count];
            var secondaries = new IMeasurement[_controls.Count];
            for (int i = 0; i < _controls.Count; i++)
            {
                primaries[i] = meas.RelativeControl(_controls[i], IBaseControl.PerpendicularSize(_primary));
                secondaries[i] = meas.RelativeControl(_controls[i], IBaseControl.PerpendicularSize(_secondary));
            }
            SetDimension(IBaseControl.PerpendicularSize(_primary), meas.Combined(primaries) + (this.Spacing * (float)(_controls.Count - 1)));
            SetDimension(IBaseControl.PerpendicularSize(_secondary), meas.Maximum(secondaries));
        }
    }
}
