/*
 * Queues raised events and hands them to WaitForEvent callers in arrival order. A caller that
 * finds the queue empty awaits a completion source, which the next RaiseEvent completes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GameLib
{
	public class AsyncEventListener<T>
	{
		#region Private variables

		private Queue<T> _events = new Queue<T>();

		private TaskCompletionSource<bool> _wait;

		#endregion

		#region Public functions

		public async Task<T> WaitForEvent()
		{
			int count;

			lock (_events)
			{
				count = _events.Count;
				if (count == 0)
				{
					_wait = new TaskCompletionSource<bool>();
				}
			}

			if (count == 0)
				await _wait.Task;

			lock (_events)
			{
				return _events.Dequeue();
			}
		}

		public void RaiseEvent(T e)
		{
			lock (_events)
			{
				int count = _events.Count;

				_events.Enqueue(e);

				if (count == 0 && _wait != null)
				{
					_wait.TrySetResult(false);
				}
			}
		}

		public void FlushAll()
		{
			lock (_events)
			{
				// Clears only the queued events; a pending waiter stays in place.
				_events.Clear();
			}
		}

		#endregion
	}
}
