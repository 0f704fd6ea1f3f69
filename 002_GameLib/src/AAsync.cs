/*
 * Wraps an async function as an animation. The function receives a cancellation source, Complete
 * is set once its task finishes, and Cleanup cancels that source unless it is already cancelled.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace GameLib
{
    public class AAsync : IAnimation
    {
        private CancellationTokenSource _cts;
        private Func<CancellationTokenSource, Task> _task;
        public AAsync(Func<CancellationTokenSource, Task> task)
        {
            _task = task;
        }

        public override void Initialize(AnimationManager manager)
        {
            // Run is handed to util.Defer instead of being awaited here, so Initialize returns at
            // once.
            util.Defer(() => Run());
        }

        private async Task Run()
        {
            _cts = new CancellationTokenSource();
            await _task(_cts);
            Complete = true;
        }

        /// <summary>
        /// Advance always returns true, so the only way this animation ends is Run setting
        /// Complete.
        /// </summary>
        public override bool Advance(int tick)
        {
            return true;
        }

        public override void Cleanup(AnimationManager manager)
        {
            if(!_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }
            base.Cleanup(manager);
        }
    }
}
