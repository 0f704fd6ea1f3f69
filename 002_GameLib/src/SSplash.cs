/*
 * Plays the opening splash: two logo images and a title fade in, the logos slide to positions
 * either side of center, and everything fades out, all scheduled on one storyboard built in the
 * constructor. The scene closes once the storyboard is complete and the menu content reports it is
 * loaded. It can also close earlier on a key, gamepad or mouse press, but only once the skip flag
 * is set and the menu is loaded. After the storyboard completes, a loading label appears after a
 * short delay and stays up for as long as loading continues.
 */
using Microsoft.Xna.Framework.Input;

namespace GameLib
{
    public class SSplash : IScene
    {
        // Animations.
        AStoryboard _storyboard;
        
        // Booleans.
        bool _canSkip;

        // Images.
        CImage _imgLogoTop;
        CImage _imgLogoBottom;
        CImage _imgTitle;

        // Labels.
        CLabel _lblLoading;

        // Ints
        int animMax = 180;
        int fadeTimer = 50;

        /// <summary>
        /// Debug shortens fadeTimer to 2 and animMax to 10. The fade-outs are then scheduled at 10,
        /// before the slides at 22, and the skip flag sets at 5.
        /// </summary>
        public SSplash(bool debug)
        {
            if (debug)
            {
                fadeTimer = 2;
                animMax = 10;
            }

            _imgLogoTop = new CImage(iface, imgs.logoTop, true, 0.5f) { ApplyScreenScaleWhenSizing = true };
            layout.CenterOn(_imgLogoTop, meas.ScreenWidthPercent(0.5f), meas.ScreenHeightPercent(0.35f));
            _imgLogoTop.Visible = false;

            _imgLogoBottom = new CImage(iface, imgs.logoBottom, true, 0.5f) { ApplyScreenScaleWhenSizing = true };
            layout.RelativeToControl(_imgLogoBottom, _imgLogoTop, IBaseControl.eDimension.Bottom, IBaseControl.eDimension.Left, meas.Zero, null);
            _imgLogoBottom.Visible = false;

            _imgTitle = new CImage(iface, imgs.MWtitle, true, 0.5f) { ApplyScreenScaleWhenSizing = true };
            _imgTitle.Top = meas.RelativeControl(_imgLogoBottom, IBaseControl.eDimension.Bottom) + 20;
            layout.CenterOnHorizontally(_imgTitle, meas.ScreenHorizCenter());
            _imgTitle.Visible = false;

            _lblLoading = new CLabel(iface, "Loading...", font.mediumBold, Microsoft.Xna.Framework.Color.Yellow);
            _lblLoading.Right = meas.ScreenRight() - 20;
            _lblLoading.Bottom = meas.ScreenBottom() - 20;
            _lblLoading.Visible = false;

            _storyboard = new AStoryboard();
            _storyboard.BeginAt(0, _imgLogoTop.AnimFadeIn(fadeTimer));
            _storyboard.BeginAt(0, _imgLogoBottom.AnimFadeIn(fadeTimer));
            // The title starts 20 later and is given fadeTimer + 20, so with the default 50 it
            // begins at 20 and is passed 70.
            _storyboard.BeginAt(20, _imgTitle.AnimFadeIn(fadeTimer + 20));

            int dur = 45;
            IMeasurement offSet = 52;

            // The target left edge is the centered position shifted by offSet. The top logo ends
            // 52 left of center and the bottom logo 52 right, over 45 with quadratic ease in and
            // out. Both slides start at fadeTimer + 20, which is 70 by default.
            _storyboard.BeginAt(fadeTimer + 20, 
                new ASlideControl(
                    _imgLogoTop, 
                    IBaseControl.eDimension.Left, meas.ScreenHorizCenter() - meas.RelativeControl(_imgLogoTop, IBaseControl.eDimension.Width) / 2 - offSet, 
                    dur, ease.InOutQuad));

            _storyboard.BeginAt(fadeTimer + 20,
                new ASlideControl(
                    _imgLogoBottom,
                    IBaseControl.eDimension.Left, meas.ScreenHorizCenter() - meas.RelativeControl(_imgLogoBottom, IBaseControl.eDimension.Width) / 2 + offSet,
                    dur, ease.InOutQuad));

            _storyboard.BeginAt(animMax, _imgLogoTop.AnimFadeOut(20));
            _storyboard.BeginAt(animMax, _imgLogoBottom.AnimFadeOut(20));
            _storyboard.BeginAt(animMax, _imgTitle.AnimFadeOut(20));

            iface.AnimManager.AddAnimation(_storyboard);

            // With the default animMax of 180 the flag sets at 90. A press still has no effect
            // until the menu is loaded.
            _storyboard.ActionAt(animMax / 2, () => { _canSkip = true; });

            _storyboard.evAnimationComplete += a => // When animation is complete, show the loading label.
            {
                iface.Postpone(25, () =>
                {
                    _lblLoading.Visible = true;
                });
            };
        }
        public override void Update()
        {
            base.Update();
            if (_canSkip && load.Menu.IsLoaded)
            {
                if (GKeyboard.PressAny(Keys.Space, Keys.Enter, Keys.Escape) ||
                    (GGamepad.AnyControllersPluggedIn && GGamepad.AnyControllerPressing(eButton.Start, eButton.A)) ||
                    GMouse.click())
                {
                    RequestClose();
                }
            }

            // If loaded, proceed to the game.
            if (_storyboard.Complete && load.Menu.IsLoaded)
            {
                RequestClose();
            }
        }
    }
}
