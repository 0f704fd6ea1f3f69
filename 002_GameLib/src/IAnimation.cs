using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GameLib
{
    /// <summary>
    /// Base of every animation run by an AnimationManager. The manager calls Initialize once when
    /// it starts the animation, then Advance on each update until it returns false or Complete is
    /// set, and Cleanup when it removes it. Awaiting an animation resumes once it has been removed,
    /// whether it finished or was cancelled.
    /// </summary>
    public class IAnimation
    {
        public delegate void AnimationCompleteHandler(IAnimation anim);

        /// <summary>
        /// Raised when the animation finishes by itself, not when it is cancelled.
        /// </summary>
        public event AnimationCompleteHandler evAnimationComplete;

        /// <summary>
        /// Raised on every removal, cancelled or not, after Cleanup.
        /// </summary>
        public event AnimationCompleteHandler evAnimationCleanup;

        public bool Complete { get; set; }

        // Run state, kept by the AnimationManager.
        internal bool Started;
        internal bool Cancelled;
        internal bool Removed;
        private TaskCompletionSource _removed;

        public virtual void Initialize(AnimationManager manager)
        {
        }

        /// <summary>
        /// Returns true to keep running. The default ends the animation on its first update.
        /// </summary>
        public virtual bool Advance(int tick)
        {
            return false;
        }

        public virtual void Render(int tick)
        {
        }

        public virtual void Draw(int tick)
        {
        }

        public virtual void Cleanup(AnimationManager manager)
        {
        }

        /// <summary>
        /// Stops the animation where it is. It is not advanced again; the manager removes it on its
        /// next update, running Cleanup and evAnimationCleanup but not evAnimationComplete.
        /// </summary>
        public void Cancel()
        {
            if (Removed)
                return;
            Cancelled = true;
            Complete = true;
        }

        /// <summary>
        /// False for null, and for an animation that has finished or been cancelled.
        /// </summary>
        public static bool IsActive(IAnimation anim)
        {
            return anim != null && !anim.Complete;
        }

        public TaskAwaiter GetAwaiter()
        {
            return Finished.GetAwaiter();
        }

        /// <summary>
        /// Completes when the manager removes the animation.
        /// </summary>
        internal Task Finished
        {
            get
            {
                if (_removed == null)
                {
                    _removed = new TaskCompletionSource();
                    if (Removed)
                        _removed.SetResult();
                }
                return _removed.Task;
            }
        }

        /// <summary>
        /// Clears the state of any earlier run, so a finished animation can be added again.
        /// </summary>
        internal void Reset()
        {
            Complete = false;
            Started = false;
            Cancelled = false;
            // Awaiters of the earlier run have been released; those of a pending one wait on.
            if (Removed)
                _removed = null;
            Removed = false;
        }

        internal void RaiseComplete()
        {
            evAnimationComplete?.Invoke(this);
        }

        /// <summary>
        /// Cleanup runs only for an animation that was initialized; the event and the awaiters
        /// run in every case.
        /// </summary>
        internal void Remove(AnimationManager manager)
        {
            Removed = true;
            Complete = true;
            if (Started)
                Cleanup(manager);
            evAnimationCleanup?.Invoke(this);
            _removed?.TrySetResult();
        }
    }
}
