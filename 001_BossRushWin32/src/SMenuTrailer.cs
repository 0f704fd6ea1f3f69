/*
 * Plays the title animation from the top menu's debug key. DoLaunch stops music, swaps in an empty
 * TempScene, waits 30 frames, then launches the trailer behind a 30-frame fade from black. A
 * storyboard then ramps _fade from 0 to 1 over 60 frames, which Draw passes to the background
 * text, and it starts the logo animation 30 frames after that. Escape fades back to the top menu.
 */
using System;
using System.Threading.Tasks;
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BossRushWin32
{
	class SMenuTrailer : SMenu
	{
		class TempScene : IScene
		{
		}
		CImage _imgLogoTop, _imgLogoBottom, _imgTitle;
		/// <summary>
		/// Text opacity from 0 to 1, written by the DoLaunch storyboard and read in Draw.
		/// </summary>
		float _fade;
		/// <summary>
		/// Starts false; while it is true the text fade and the storyboard stay off.
		/// </summary>
		bool _justBack = false;

		public SMenuTrailer(PlayerConfig leader)
			: base(leader)
		{
			menuBackground.Reset();
		}

		public override void _OnInitialize()
		{
			base._OnInitialize();
			menuBackground.DeferTextJigger();
		}

		public override void Update()
		{
			base.Update();

			if (GKeyboard.press(Keys.Escape))
			{
				// This trailer is not one of the scene types SMenuTop checks for, so the top menu
				// opens with index 0 selected.
				util.Defer(SwitchToFade(new SMenuTop(_leader, this)));
			}
		}

		public override Color clrBackground
		{
			get
			{
				return new Color(48, 0, 12);
			}
		}

		public override void Draw(bool active)
		{
			base.Draw(active);
			if (!STMenuFade.Drawing && !_justBack)
			{
				menuBackground.DrawText(_fade);
			}
		}

		public static async Task DoLaunch(PlayerConfig leader)
		{
			GMusic.Stop();
			// The empty TempScene replaces the current scene for the 30-frame pause before the
			// trailer launches.
			await GSceneManager.Launch(new TempScene());
			await AnimationManager.Global.AsyncDelay(30);
			SMenuTrailer state = new SMenuTrailer(leader);
			const int nFadePre = 30;
			await GSceneManager.Launch(state, new STMenuFadeBlack(nFadePre));
			AStoryboard sb = new AStoryboard();

			// Starting at frame 30, _fade goes linearly from 0 to 1 over 60 frames, reaching 0.5
			// at i = 30.
			sb.BeginAt(nFadePre, new AFor(60, (i) => state._fade = ease.Linear(0, 1, i, 60), null));
			// The logo storyboard starts at frame 60, so its own frame 0 is frame 60 of this
			// storyboard.
			sb.BeginAt(nFadePre + 30, state.AnimateLogo());
			if (!state._justBack)
			{
				state.Animator.AddAnimation(sb);
			}
		}

		AStoryboard AnimateLogo()
		{
			const int spacing = 20;
			AStoryboard rv = new AStoryboard();
			const int fade = 50;

			// All three images start hidden and appear through the fade-ins added below.
			_imgLogoTop = new CImage(iface, imgs.logoTop, true, 0.25f) { ApplyScreenScaleWhenSizing = true };
			layout.CenterOn(_imgLogoTop, meas.ScreenWidthPercent(0.5f), meas.ScreenHeightPercent(0.65f));
			_imgLogoTop.Visible = false;

			_imgLogoBottom = new CImage(iface, imgs.logoBottom, true, 0.25f) { ApplyScreenScaleWhenSizing = true };
			layout.RelativeToControl(_imgLogoBottom, _imgLogoTop, IBaseControl.eDimension.Bottom, IBaseControl.eDimension.Left, 0);
			_imgLogoBottom.Visible = false;

			_imgTitle = new CImage(iface, imgs.MWtitle, true, 0.25f) { ApplyScreenScaleWhenSizing = true };

			_imgTitle.Top = meas.RelativeControl(_imgLogoBottom, IBaseControl.eDimension.Bottom) + spacing;
			layout.CenterOnHorizontally(_imgTitle, meas.ScreenHorizCenter());
			_imgTitle.Visible = false;

			// Both logo halves fade together over 50 frames; the title starts 20 frames later and
			// takes 70, so it finishes at frame 90. The slide starts at frame 70.
			rv.BeginAt(0, _imgLogoTop.AnimFadeIn(fade));

			rv.BeginAt(0, _imgLogoBottom.AnimFadeIn(fade));

			rv.BeginAt(spacing, _imgTitle.AnimFadeIn(fade + spacing));


			const int slideTime = 45;
			IMeasurement edgeBuf = 26;
			// The top half slides to 26 left of centred and the bottom half to 26 right of
			// centred. On a 1280-wide screen with 200-wide halves, that puts their left edges at
			// 640−100−26 = 514 and 640−100+26 = 566.
			rv.BeginAt(fade + spacing, new ASlideControl(_imgLogoTop, IBaseControl.eDimension.Left,
				meas.ScreenHorizCenter() - meas.RelativeControl(_imgLogoTop, IBaseControl.eDimension.Width) / 2 - edgeBuf,
				slideTime, ease.InOutQuad));
			rv.BeginAt(fade + spacing, new ASlideControl(_imgLogoBottom, IBaseControl.eDimension.Left,
				meas.ScreenHorizCenter() - meas.RelativeControl(_imgLogoBottom, IBaseControl.eDimension.Width) / 2 + edgeBuf,
				slideTime, ease.InOutQuad));

			return rv;
		}
	}
}
