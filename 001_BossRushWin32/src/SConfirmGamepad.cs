/*
 * Shows a modal panel asking the player to press start on a controller and resolves to true once a
 * gamepad is bound to the given player, or false on Cancel or Escape. AsyncPrompt runs the scene
 * modally with upward slide transitions. _OnInitialize subscribes the scene to the
 * new-player-joined notification and the closing handler removes it, so GGamepad_NewPlayerJoined
 * can only fire while the prompt is open.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Threading.Tasks;

namespace BossRushWin32
{
	class SConfirmGamepad : ISceneResult<bool>, IListenForPlayerJoin
	{
		PlayerConfig _user;
		public SConfirmGamepad(PlayerConfig user)
		{
			_user = user;
			var spacing = meas.PixelScaled(10);

			var ctlControl = new IFrameControl(iface)
			{
				clBackground = Color.Black,
				clBorder = Color.White,
			};
			ctlControl.Width = meas.PixelScaled(400);
			layout.CenterOn(ctlControl, meas.ScreenHorizCenter(), meas.ScreenHeightPercent(0.4f));

			var lblInstruction = new CTextArea(ctlControl, g.font.Text, Color.White)
			{
				Text = "Press start on the controller you wish to use to confirm input method",
			};
			layout.InsideControl(lblInstruction, ctlControl, IBaseControl.eDimension.Top, IBaseControl.eDimension.Width, spacing, spacing);

			var btCancel = new CButton(ctlControl, "Cancel", g.font.Text)
			{
				clrButtonFill = Color.Black,
			};
			btCancel.Top = meas.RelativeControl(lblInstruction, IBaseControl.eDimension.Bottom) + spacing * 2;
			btCancel.Right = meas.RelativeControl(ctlControl, IBaseControl.eDimension.Right) - spacing;
			btCancel.evClick += Cancel;
			btCancel.AddKeyHandler(Keys.Escape);

			// The four spacings are one above the label, two between label and button, and one
			// below the button.
			ctlControl.Height =
				meas.RelativeControl(lblInstruction, IBaseControl.eDimension.Height) +
				meas.RelativeControl(btCancel, IBaseControl.eDimension.Height) +
				spacing * 4;
		}

		public override void _OnInitialize()
		{
			GGamepad.evNewPlayerJoined.Subscribe(this);
			evClosing += () =>
			{
				GGamepad.evNewPlayerJoined.Unsubscribe(this);
			};
		}

		void Accept()
		{
			RequestClose(true);
		}

		void Cancel()
		{
			RequestClose(false);
		}

		public override bool DefaultReturn()
		{
			return false;
		}

		public static async Task<bool> AsyncPrompt(PlayerConfig user)
		{
			return await GSceneManager.RunModalResult(new SConfirmGamepad(user), new STSlideIn(STSlideIn.eSlideDir.Up, 30), new STSlideOut(STSlideOut.eSlideDir.Up, 30), true);
		}

		public void GGamepad_NewPlayerJoined(OGamePad pad)
		{
			_user.Controller = pad;
			// The player is switched to the pad that joined and off the keyboard before the prompt
			// closes with true.
			_user.UseKeyboard = false;
			Accept();
		}
	}
}
