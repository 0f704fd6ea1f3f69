using System;

namespace GameLib
{
    /// <summary>
    /// An action to initiate upon being executed.
    /// </summary>
    public class AAction : IAnimation
    {
        Action _act;
        public AAction(Action act)
        {
            _act = act;
        }
        /// <summary>
        /// The action runs once, when the manager initializes this animation.
        /// </summary>
        public override void Initialize(AnimationManager manager)
        {
            _act();
        }
    }
}
