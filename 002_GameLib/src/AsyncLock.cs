/*
 * Provides an awaitable lock built on a counting semaphore whose waiters are tasks rather than
 * blocked threads. AsyncSemaphore hands out its count at once while any remains. Otherwise it
 * queues one TaskCompletionSource per caller and completes them first-in first-out on Release.
 * AsyncLock wraps a semaphore of count one, and LockAsync yields a Releaser whose Dispose returns
 * the slot. A caller therefore holds the lock from the awaited LockAsync until it disposes the
 * Releaser.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace GameLib
{
    public class AsyncLock {
        public struct Releaser : IDisposable
        {
            private readonly AsyncLock _toRelease;
            internal Releaser(AsyncLock toRelease) { _toRelease = toRelease; }
            public void Dispose() 
            {
                // A default Releaser carries no lock, so disposing it does nothing.
                if (_toRelease != null)
                {
                    _toRelease._semaphore.Release();
                }
            }
        }

        private readonly AsyncSemaphore _semaphore;
        private readonly Task<Releaser> _releaser;
        public AsyncLock()
        {
            _semaphore = new AsyncSemaphore(1);
            // This cached completed task is returned on every uncontended acquisition, so that
            // path allocates no new task.
            _releaser = Task.FromResult(new Releaser(this));
        }
        public Task<Releaser> LockAsync()
        {
            var wait = _semaphore.WaitAsync();
            // A completed wait means the slot is already taken. Otherwise a continuation builds
            // the Releaser once a Release grants this queued waiter, running inline on the
            // releasing thread.
            return wait.IsCompleted ?
                _releaser :
                wait.ContinueWith(
                    (_, state) => new Releaser((AsyncLock)state),
                    this, CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
        }
    }
    public class AsyncSemaphore
    {
        private static readonly Task _completed = Task.FromResult(true);
        private readonly Queue<TaskCompletionSource<bool>> _waiters = new Queue<TaskCompletionSource<bool>>();
        private int _currentCount;
        public AsyncSemaphore(int initialCount)
        {
            if (initialCount < 0) throw new ArgumentOutOfRangeException("initialCount");
            _currentCount = initialCount;
        }
        public Task WaitAsync()
        {
            lock (_waiters)
            {
                if (_currentCount > 0)
                {
                    --_currentCount;
                    return _completed;
                }
                else
                {
                    var waiter = new TaskCompletionSource<bool>();
                    _waiters.Enqueue(waiter);
                    return waiter.Task;
                }
            }
        }
        public void Release()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (_waiters)
                if (_waiters.Count > 0)
                    toRelease = _waiters.Dequeue();
                else
                    ++_currentCount;
            // SetResult runs after the lock is left because completing the source may run the
            // waiter's continuation inline, which would otherwise execute while _waiters is still
            // locked.
            if (toRelease != null)
                toRelease.SetResult(true);
        }
    }
}
