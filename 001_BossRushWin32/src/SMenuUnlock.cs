/*
 * Shows the unlock reward after a win. Initialization plays victory music, explodes the
 * background, fades in a translucent band, and advances Progress when there are unlocks. It then
 * announces either Challenge mode or the ship at the new Progress index, fading that ship in on a
 * circle. The label appears once the storyboard finishes. Leaving by button, Escape or pad Start
 * saves settings and pans down to the top menu.
 */
using System;
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BossRushWin32
{
	/// <summary>
	/// The key given here is the one _StaticContent looks up.
	/// </summary>
	[AutoInitialize(AutoInitialize.eLoadBy.RunType, @"SMenuUnlock")]
	class SMenuUnlock : SMenu
	{
		private CImage ctlPlayer;
		public static ImageAsset imgCircle = new ImageAsset(@"UI/unlock circle");

		public SMenuUnlock(PlayerConfig config)
			: base(config)
		{

		}

		public override void _OnInitialize()
		{
			// The background pans to the current VisualOffset before it is reset to zero at the
			// end of initialization.
			menuBackground.PanTo(VisualOffset);

			menuBackground.ExplodeOut(clrBackground, true);
			GMusic.Play(GMusic.Victory);
			PlayUnlockMusic = true;

			var sb = new AStoryboard();
			Animator.AddAnimation(sb);
			CRectangle ctlRect = new CRectangle(iface, Color.Transparent);
			layout.PositionOnScreen(ctlRect, 0, 0.55f, 1, 0.75f);

			sb.BeginAt(0, new AFor(30, (i) =>
			{
				// Over 30 frames the band fades from transparent to white at 15% opacity.
				ctlRect.Background = math.Fade(Color.Transparent, Color.White * 0.15f, i, 30);
			}));

			// Progress advances only when HasUnlocks is true; otherwise the message below is based
			// on the existing value.
			if (g.Settings.HasUnlocks())
			{
				g.Settings.Progress++;
			}

			string text;
			// With, say, six ships, Progress 6 announces Challenge mode and Progress 3 announces
			// the ship at index 3.
			if (g.Settings.Progress >= TShip.ShipCount)
			{
				text = @"Challenge mode unlocked!";
			}
			else
			{
				var unlock = TShip.GetShipAtIndex(g.Settings.Progress);
				text = unlock.Name + @" unlocked!";

				CImage ctlCircle = new CImage(iface, imgCircle, false, 1f);
				ctlCircle.Width = 200;
				ctlCircle.Height = 200;
				layout.CenterHorizontally(ctlCircle);
				ctlCircle.Bottom = meas.ScreenHeightPercent(0.5f);
				ctlPlayer = new CImage(iface, unlock.Image, true, 1f);
				ctlPlayer.Width = 120;
				ctlPlayer.Height = 120;
				layout.CenterOnControl(ctlPlayer, ctlCircle);
				ctlCircle.MultiplyColor = Color.Transparent;
				ctlPlayer.MultiplyColor = Color.Transparent;


				sb.BeginAt(0, new AFor(30, (i) =>
				{
					ctlCircle.MultiplyColor = math.Fade(Color.Transparent, Color.White, i, 30);
					ctlPlayer.MultiplyColor = math.Fade(Color.Transparent, Color.White, i, 30);


				}));
			}


			CLabel lblSuccess = new CLabel(iface, text, g.font.Large, Color.White);
			layout.CenterHorizontally(lblSuccess);
			layout.CenterOnVertically(lblSuccess, meas.ScreenHeightPercent(0.65f));
			lblSuccess.Visible = false;
			// Then runs after the storyboard's scheduled animations, so the text shows only once
			// the fades are done.
			sb.Then(() => lblSuccess.Visible = true);


			CTextOnlyButton btReturn = new CTextOnlyButton(iface, @"Main Menu", g.font.Medium);
			btReturn.AddKeyHandler(Keys.Escape);
			// Pad users get a 75 bottom margin, leaving room for the Start icon placed below the
			// button.
			btReturn.Bottom = meas.ScreenBottom() - (_leader.UseController ? 75 : spacing_v);
			layout.CenterHorizontally(btReturn);
			btReturn.evClick += btReturn_evClick;
			if (_leader.UseController)
			{
				g.AddControllerIcon(btReturn, g.imgs.controller.Start, IBaseControl.eDimension.Bottom, 1.0f);
			}

			VisualOffset = new Vector2(0, 0);
		}

		void btReturn_evClick()
		{
			Return();
		}

		public override void Update()
		{
			// The Start icon drawn under Main Menu is the pad's way out.
			if (_leader.UseController && _leader.Controller.WasButtonPressed(eButton.Start))
				Return();
			base.Update();
		}

		void Return()
		{
			// Settings, including the incremented Progress, are saved in the background while the
			// scene switches.
			util.Defer(g.Settings.SaveAsync);
			StartSwitchTo(new SMenuTop(_leader, this), STPan.ePanDir.Down);
		}

		public override GameLib.OLoad _StaticContent
		{
			get
			{
				return GameLib.load.GetKeyedLoad(@"SMenuUnlock");
			}
		}

		public override Color clrBackground
		{
			get
			{
				return new Color(30, 30, 0);
			}
		}
	}
}
