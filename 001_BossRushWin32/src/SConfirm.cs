/*
 * Shows a modal yes/no dialog whose result is a bool. The constructor lays out a prompt and two
 * buttons, placing them differently for keyboard and controller users, then sizes the frame from
 * those controls. Mouse clicks, Enter/Escape for keyboard users, and A/B polled in Update for pad
 * users all go through Accept or Cancel, which close the scene with true or false.
 * AsyncPromptContinue runs the dialog as a modal scene with slide transitions and awaits that
 * value.
 */
using System;
using System.Threading.Tasks;
using GameLib;
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
	class SConfirm : ISceneResult<bool>
	{
		/// <summary>
		/// Player whose input mode picks the button layout and decides whether Update polls a pad.
		/// </summary>
		private PlayerConfig _user;

		public SConfirm(PlayerConfig user, string prompt, string yes = "Continue", string no = "Cancel")
		{
			IMeasurement spacing = 10;
			_user = user;
			IFrameControl modal = new IFrameControl(iface);
			modal.clBackground = Color.Black;
			modal.clBorder = Color.White;


			layout.CenterOn(modal, meas.ScreenHorizCenter(), meas.ScreenHeightPercent(0.4f));

			CTextArea txtPrompt = new CTextArea(modal, g.font.Text, Color.White);
			txtPrompt.Text = prompt;
			layout.InsideControl(txtPrompt, modal, IBaseControl.eDimension.Top, IBaseControl.eDimension.Width, spacing, spacing);

			CButton btnNo = new CButton(modal, no, g.font.Text);
			btnNo.clrButtonFill = Color.Black;
			// The No button always sits two spacings (20) below the prompt, right-aligned 10 in
			// from the frame edge; the Okay button is positioned relative to it in both branches
			// below.
			btnNo.Top = meas.RelativeControl(txtPrompt, IBaseControl.eDimension.Bottom) + spacing * 2;
			btnNo.Right = meas.RelativeControl(modal, IBaseControl.eDimension.Right) - spacing;

			CButton btnOkay = new CButton(modal, yes, g.font.Text);
			btnOkay.clrButtonFill = Color.Black;

			btnOkay.evClick += Accept;
			btnNo.evClick += Cancel;

			if (user.UseKeyboard)
			{
				layout.RelativeToControl(btnOkay, btnNo, IBaseControl.eDimension.Left, IBaseControl.eDimension.Bottom, -spacing, null);
				btnOkay.AddKeyHandler(Microsoft.Xna.Framework.Input.Keys.Enter);
				btnNo.AddKeyHandler(Microsoft.Xna.Framework.Input.Keys.Escape);
			}
			else if (user.UseController)
			{
				// Pad layout runs right to left: No, then the B icon to its left, then Okay 20
				// left of that icon, then the A icon to Okay's left.
				var iB = g.AddControllerIcon(btnNo, g.imgs.controller.B, IBaseControl.eDimension.Left, 1.0f);
				btnOkay.Bottom = meas.RelativeControl(btnNo, IBaseControl.eDimension.Bottom);
				btnOkay.Right = meas.RelativeControl(iB, IBaseControl.eDimension.Left) - spacing * 2;
				g.AddControllerIcon(btnOkay, g.imgs.controller.A, IBaseControl.eDimension.Left, 1.0f);
				btnOkay.clrButtonBorder = Color.Black;
				btnOkay.padHoriz = 10;
				btnNo.clrButtonBorder = Color.Black;
				btnNo.padHoriz = 10;
			}
			// Width comes only from the buttons: both widths plus six button heights, so a long
			// prompt does not widen the frame.
			modal.Width = meas.RelativeControl(btnNo, IBaseControl.eDimension.Width)
							+ meas.RelativeControl(btnOkay, IBaseControl.eDimension.Width)
							+ meas.RelativeControl(btnOkay, IBaseControl.eDimension.Height) * 6;
			// The four spacings cover 10 above the prompt, the 20 gap before the buttons and 10
			// below them, for 40 in total.
			modal.Height = meas.RelativeControl(txtPrompt, IBaseControl.eDimension.Height)
							+ meas.RelativeControl(btnNo, IBaseControl.eDimension.Height)
							+ spacing * 4;
		}

		public override bool DefaultReturn()
		{
			return false;
		}

		public override void Update()
		{
			base.Update();
			if (_user.UseController)
			{
				// B is tested first, so if A and B are both pressed in the same frame the dialog
				// cancels.
				if (_user.Controller.WasButtonPressed(eButton.B))
				{
					Cancel();
				}
				else if (_user.Controller.WasButtonPressed(eButton.A))
				{
					Accept();
				}
			}
		}

		void Accept()
		{
			base.RequestClose(true);
		}

		void Cancel()
		{
			base.RequestClose(false);
		}

		public static async Task<bool> AsyncPromptContinue(PlayerConfig user, string prompt, string yes = @"Continue", string no = @"Cancel")
		{
			return await GSceneManager.RunModalResult(new SConfirm(user, prompt, yes, no),
					new STSlideIn(STSlideIn.eSlideDir.Up),
					new STSlideOut(STSlideOut.eSlideDir.Down),
					true);
		}
	}
}
