/*
 * Shows the control bindings of the player whose menus these are, centred on screen. Escape, the
 * Back button and gamepad B or Back all lead back to `SMenuOptions`, which slides in from the
 * right.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace BossRushWin32
{
    class SMenuControls : SMenu
    {
        public SMenuControls(PlayerConfig config) : base(config)
        {
            // `CControls` gets the player config, so it shows that player's input setup.
            layout.CenterOn(
              new CControls(iface, config, g.font.Medium) { Width = 600, Height = 600 },
              meas.ScreenHorizCenter(),
              meas.ScreenVertMid());


            var btCancel = new CTextOnlyButton(iface, "Back", g.font.Medium);
            btCancel.AddKeyHandler(Microsoft.Xna.Framework.Input.Keys.Escape);
            btCancel.Bottom = meas.ScreenBottom() - spacing_v;
            btCancel.Left = meas.ScreenLeft() + 20;
            btCancel.evClick += btCancel_evClick;
            if (config.UseController)
                g.AddControllerIcon(btCancel, g.imgs.controller.B, IBaseControl.eDimension.Right);

            // Set in the constructor, so the base `_OnInitialize` pans the background here.
            VisualOffset = new Vector2(1, 2);
        }

        public override Color clrBackground
        {
            get { return new Color(0, 12, 27); }
        }

        public override void Update()
        {
            base.Update();

            // The gamepad B (the icon shown) or Back button leaves the screen the same way Escape
            // or the Back button does.
            if (_leader.UseController &&
              _leader.Controller.WasButtonPressed(eButton.B, eButton.Back))
            {
                Cancel();
            }
        }

        void btCancel_evClick()
        {
            Cancel();
        }

        void Cancel()
        {
            StartSwitchTo(new SMenuOptions(_leader), STPan.ePanDir.Right);
        }
    }
}
