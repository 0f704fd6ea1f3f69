/*
 * A HUD button that switches on a ship mode for a limited number of updates and then makes the
 * player wait out a cooldown before using it again. onUpdate ticks two counters: _countdown while
 * the mode is active and _timeout during cooldown. Trigger toggles the button: while in use it
 * raises evCanceled and starts the cooldown; otherwise, once the cooldown is over, it starts the
 * countdown and raises evTriggered. When the countdown runs out, Trigger is called while still in
 * use, so expiry also raises evCanceled. The button stays hidden until SetMode receives a non-null
 * mode.
 */
using GameLib;
using static GameLib.doc;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
    class CFormButtom : IBaseControl
    {
        public delegate bool ConditionHandler();
        public delegate void OnTriggerHandler();
        public event OnTriggerHandler evTriggered;
        public event OnTriggerHandler evCanceled;

        /// <summary>
        /// Mode this button activates; null until SetMode is called.
        /// </summary>
        private TShip _mode;

        /// <summary>
        /// Cooldown updates left, set from the mode's ModeCooldown by Cancel; Trigger can start the
        /// mode only at zero.
        /// </summary>
        private int _timeout = 0;
        /// <summary>
        /// Active updates left; reaching zero while in use ends the mode through Trigger.
        /// </summary>
        private int _countdown = 0;

        private bool _inUse = false;

        public ConditionHandler hookTrigger;

        public TShip Mode => _mode;

        public CFormButtom(InterfaceManager iface, MPlayer player, ConditionHandler condition) : base(iface)
        {
            _mode = null;
            this.Visible = false;
            W = 48;
            H = 64;
            hookTrigger = condition;

            player.evModeSwitched += Player_evModeSwitched;
        }

        private void Player_evModeSwitched(TShip mode)
        {
            // Only an active use is cancelled by a switch; the switch does not raise evCanceled.
            if (this.Visible && this.Enabled && _inUse)
            {
                // what mode is the player in?
                // a different one?
                if (mode != _mode)
                {
                    // then cancel this button
                    this.Cancel();
                }
            }
        }

        public override bool onUpdate()
        {
            if (_timeout > 0)
            {
                _timeout--;
            }

            if (_countdown > 0)
            {
                _countdown--;
                // Countdown is counted in updates: Duration 3 goes 3, 2, 1 and is reset on the
                // third update, because Trigger runs when it reaches 0.
                if (_countdown == 0 && _inUse)
                {
                    // timeout the mode!
                    this.Trigger();
                }
            }

            if (this.Visible && this.Enabled && _mode != null)
            {
                // The hook is polled on each update, and each true result toggles the button, both
                // to start and to stop a mode.
                if (hookTrigger())
                {
                    this.Trigger();
                }
            }

            return base.onUpdate();
        }

        public void Cancel()
        {
            _countdown = 0;
            _inUse = false;
            // Cooldown falls back to zero when there is no mode.
            _timeout = _mode != null ? _mode.ModeCooldown : 0;
        }

        public void Trigger()
        {
            if (_inUse)
            {
                // cancel the mode!
                evCanceled?.Invoke();
                this.Cancel();
            }
            else if (_timeout == 0)
            {
                _inUse = true;
                _countdown = _mode.Duration;
                _timeout = 0;

                evTriggered?.Invoke();
            }
        }

        public void SetMode(TShip mode)
        {
            if (mode != null)
            {
                this.Visible = true;
            }
            _mode = mode;
        }

        public static void Load() {
        }

        public override void onDraw()
        {
            Color color = Color.White;
            if (_timeout > 0 || _inUse)
            {
                color = color * 0.4f;
            }

            if (_mode != null)
            {
                // Centres the mode image in the button: with W 48 and an image 32 wide, it is
                // drawn at X + 24 - 16 = X + 8.
                GScreen.Draw(_mode.Image, X + W / 2 - (_mode.Image.Width / 2), Y + H / 2 - (_mode.Image.Height / 2), color);
            }
        }
    }
}
