/*
 * Keeps one target control placed against the screen edges, independently on each axis. It listens
 * for screen resize and scale events, and also reapplies when either padding is set. Nothing
 * happens before Initialize. Paddings are stored unscaled and multiplied by the current screen
 * scale. Absolute on an axis leaves that axis of the target untouched.
 */
using System;

namespace GameLib
{
    public class LScreenDock : ILayoutControl, IListenForScaleEvents, IListenForWindowResize
    {
        public enum eVerticalDock
        {
            Top,
            Middle,
            Bottom,
            Fill,
            Absolute
        }
        public enum eHorizontalDock
        {
            Left,
            Middle,
            Right,
            Fill,
            Absolute,
        }

        eVerticalDock _vert;
        eHorizontalDock _horiz;
        IBaseControl _target;

        public LScreenDock(InterfaceManager iface, IBaseControl target, eVerticalDock vert, eHorizontalDock horiz)
            : base(iface)
        {
            _vert = vert;
            _horiz = horiz;
            _target = target;

            // The dock subscribes itself, and its two handler methods below simply re-run
            // UpdateTarget.
            GScreen.evScale.Subscribe(this);
            GScreen.evResize.Subscribe(this);
        }

        public override void Initialize()
        {
            base.Initialize();

            UpdateTarget();
        }

        int _padHoriz;
        public int PadHorizontal
        {
            get { return _padHoriz; }
            set { _padHoriz = value; UpdateTarget(); }
        }
        int _padVert;
        public int PadVertical
        {
            get { return _padVert; }
            set { _padVert = value; UpdateTarget(); }
        }
        public void GScreen_OnResize(int width, int height, int oldW, int oldH)
        {
            UpdateTarget();
        }

        public void GScreen_OnScale(float prev, float next)
        {
            UpdateTarget();
        }

        /// <summary>
        /// Example: scale 2 and PadVertical 10 give 20 pixels, so a Bottom-docked target of height
        /// 100 on a 720-high screen gets Y=600. Middle ignores padding, and Fill sets size as well
        /// as position.
        /// </summary>
        private void UpdateTarget()
        {
            if (!_initialized) return;

            int padHoriz = (int)(GScreen.Scale * _padHoriz);
            int padVert = (int)(GScreen.Scale * _padVert);

            if (_vert == eVerticalDock.Bottom)
                _target.Y = GScreen.height - _target.H - padVert;
            else if (_vert == eVerticalDock.Middle)
                _target.Y = GScreen.halfHeight - _target.H / 2;
            else if (_vert == eVerticalDock.Top)
                _target.Y = padVert;
            else if (_vert == eVerticalDock.Fill)
            {
                _target.Y = padVert;
                _target.H = GScreen.height - padVert * 2;
            }

            if (this._horiz == eHorizontalDock.Left)
                _target.X = padHoriz;
            else if (_horiz == eHorizontalDock.Middle)
                _target.X = GScreen.halfWidth - _target.W / 2;
            else if (_horiz == eHorizontalDock.Right)
                _target.X = GScreen.width - padHoriz - _target.W;
            else if (_horiz == eHorizontalDock.Fill)
            {
                _target.X = padHoriz;
                _target.W = GScreen.width - padHoriz * 2;
            }
        }
    }
}
