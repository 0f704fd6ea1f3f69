/*
 * Draws a full-screen tinted overlay whose color comes from a color-fade animation on the global
 * animation manager. It fades toward a fixed color on fade-in and toward transparent on fade-out.
 * Each new fade starts from the color the previous one reached, so reversing mid-fade does not
 * jump. Fading out can first put a full-screen blocking control in front, and completion is
 * reported through evClosed, which AsyncFadeOut turns into an awaitable task. CLockDown is that
 * control: it covers the screen and answers true to both pass-through checks at every point.
 */
namespace GameLib
{
    /// <summary>
    /// A full-screen color that fades in at the beginning of the scene, and fades out at the end.
    /// It also keeps the punched-through scenes scene data alive.
    /// </summary>
    public class CShieldOfJustice : IBaseControl
    {
        int _duration = 15;
        AColorFade _fade;

        public event System.Action evClosed;

        public CShieldOfJustice(IControlContainer parent, bool fadeImmediately = true) : base(parent)
        {
            if (fadeImmediately)
            {
                BeginFadeIn();
            }
        }

        public void BeginFadeIn()
        {
            Fade(colors.shieldOfJustice);
        }

        public void BeginFadeOut(bool lockdownScene)
        {
            if (lockdownScene)
            {
                CLockDown lock1 = new CLockDown(GetBaseIFace());
                lock1.MoveToFront();
            }

            // evClosed is raised from the fade's cleanup event rather than here, so listeners run
            // only after the fade to transparent has finished.
            Fade(Microsoft.Xna.Framework.Color.Transparent).evAnimationCleanup += a =>
            {
                evClosed?.Invoke();
            };
        }


        public async System.Threading.Tasks.Task AsyncFadeOut(bool lockdownScene)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            // Each call adds another handler to evClosed. TrySetResult lets a handler left from an
            // earlier call fire again without throwing.
            evClosed += () => 
            {
                tcs.TrySetResult(true);
            };
            BeginFadeOut(lockdownScene);
            await tcs.Task;
        }

        AColorFade Fade(Microsoft.Xna.Framework.Color target)
        {
            Microsoft.Xna.Framework.Color start;
            if (_fade != null)
            {
                start = _fade.FadeColor;
            }
            else
            {
                start = Microsoft.Xna.Framework.Color.Transparent;
            }
            // The fade being replaced is passed in, null on the first call. The `as` cast leaves
            // _fade null if anything other than an AColorFade comes back.
            _fade = AnimationManager.Global.ReplaceAnimation(_fade, new AColorFade(start, target, _duration)) as AColorFade;
            return _fade;
        }

        public override void onDraw()
        {
            base.onDraw();
            if (_fade != null)
            {
                GScreen.DrawRect(0, 0, GScreen.width, GScreen.height, _fade.FadeColor);
            }
        }
    }

    /// <summary>
    /// Locks down the game and prevents input mostly like "Shield of Justice" but specific to the screens shown in a scene.
    /// </summary>
    public class CLockDown : IInteractiveControl {
        public CLockDown(IControlContainer parent) : base(parent)
        {
            Width = meas.ScreenWidthPercent(1);
            Height = meas.ScreenHeightPercent(1);
        }

        public override GMouse.eMouseIcon MouseIcon => GMouse.eMouseIcon.Disabled;
        public override bool PreventAffordancePassThrough(int mx, int my)
        {
            return true;
        }
        public override bool PreventInteractionPassThrough(int mx, int my, InterfaceManager.Interaction action)
        {
            return true;
        }
    }
}
