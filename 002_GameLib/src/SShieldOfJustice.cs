namespace GameLib
{
    /// <summary>
    /// A full-screen color that fades in at the beginning of the scene, and fades out at the end.
    /// It also keeps the punched-through scenes scene data alive.
    /// </summary>
    public class SShieldOfJustice : IScene
    {
        int _duration = 15;
        AColorFade _fade;


        public void BeginFadeIn()
        {
            Fade(colors.shieldOfJustice);
        }

        /// <summary>
        /// The scene closes only after the fade-out animation has been cleaned up.
        /// </summary>
        public void BeginFadeOut()
        {
            Fade(Microsoft.Xna.Framework.Color.Transparent).evAnimationCleanup += a =>
            {
                RequestClose();
            };
        }

        /// <summary>
        /// Each fade starts from the current colour of the previous one, so reversing mid-fade does
        /// not jump. ReplaceAnimation swaps out the earlier fade.
        /// </summary>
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
            _fade = AnimationManager.Global.ReplaceAnimation(_fade, new AColorFade(start, target, _duration)) as AColorFade;
            return _fade;
        }

        public override void Draw(bool active)
        {
            base.Draw(active);
            if (_fade != null)
            {
                GScreen.DrawRect(0, 0, GScreen.width, GScreen.height, _fade.FadeColor);
            }
        }
    }
}
