/*
 * Asks a pad user to confirm switching to keyboard and mouse, in a fixed 400-wide modal with a
 * single Confirm button bound to click and Enter. Pad B, polled in Update, cancels. AsyncPrompt
 * awaits the result, and only on true does it detach the controller and mark the player as a
 * keyboard user.
 */
using System;
using System.Threading.Tasks;
using GameLib;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
	class SConfirmKeyboard : ISceneResult<bool>
	{
		private PlayerConfig _user;

		public SConfirmKeyboard(PlayerConfig user)
		{
			IMeasurement spacing = 10;
			_user = user;
			IFrameControl modal = new IFrameControl(iface);
			modal.clBackground = Color.Black;
			modal.clBorder = Color.White;
			modal.Width = 400;

			layout.CenterOn(modal, meas.ScreenHorizCenter(), meas.ScreenHeightPercent(0.4f));

			CTextArea txtPrompt = new CTextArea(modal, g.font.Text, Color.White);
			txtPrompt.Text = @"Are you sure you want to switch to keyboard / mouse controls?";
			layout.InsideControl(txtPrompt, modal, IBaseControl.eDimension.Top, IBaseControl.eDimension.Width, spacing, spacing);

			CButton btnOkay = new CButton(modal, @"Confirm", g.font.Text);
			btnOkay.clrButtonFill = Color.Black;
			btnOkay.Top = meas.RelativeControl(txtPrompt, IBaseControl.eDimension.Bottom) + spacing * 2;
			btnOkay.Right = meas.RelativeControl(modal, IBaseControl.eDimension.Right) - spacing;
			btnOkay.evClick += Accept;
			btnOkay.AddKeyHandler(Microsoft.Xna.Framework.Input.Keys.Enter);
			// Same height rule as the two-button dialog: prompt plus button plus 40 of padding (10
			// top, 20 gap, 10 bottom).
			modal.Height = meas.RelativeControl(txtPrompt, IBaseControl.eDimension.Height)
				+ meas.RelativeControl(btnOkay, IBaseControl.eDimension.Height)
							+ spacing * 4;
		}

		public override bool DefaultReturn()
		{
			return false;
		}

		public override void Update()
		{
			// B is checked before base.Update runs, so a cancel is requested ahead of the rest of
			// this frame's update.
			if (_user.Controller.WasButtonPressed(eButton.B))
			{
				Cancel();
			}
			base.Update();
		}

		void Accept()
		{
			base.RequestClose(true);
		}

		void Cancel()
		{
			base.RequestClose(false);
		}

		public static async Task<bool> AsyncPrompt(PlayerConfig user)
		{
			bool rv = await GSceneManager.RunModalResult(new SConfirmKeyboard(user),
				new STSlideIn(STSlideIn.eSlideDir.Up),
				new STSlideOut(STSlideOut.eSlideDir.Down),
				true);
			// Cancelling leaves the player's controller and input mode untouched.
			if (rv)
			{
				user.Controller = null;
				user.UseKeyboard = true;
			}
			return rv;
		}
	}
}
