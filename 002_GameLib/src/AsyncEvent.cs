using System.Threading.Tasks;

namespace GameLib
{
	/// <summary>
	/// A class that can be asynchronously waited on using C# async/await
	/// to get a notification that an event has occured.
	/// </summary>
	public class AsyncEvent
	{
		#region Private variables

		private object _lock = new object();

		private TaskCompletionSource<bool> _wait;

		private int _lastWaiting;

		#endregion

		#region Public functions

		/// <summary>
		/// With clearPreceeding false, a RaiseEvent that arrived with no waiter within the last
		/// debounce ticks completes at once and is consumed.
		/// </summary>
		public async Task WaitForEvent(bool clearPreceeding = true, int debounce = 15)
		{
			lock (_lock)
			{
				if (clearPreceeding)
				{
					// Moves the last raise behind the debounce window so any earlier raise is
					// ignored.
					_lastWaiting = GameEngine.Tick - debounce - 1;
				}

				if (_lastWaiting + debounce > GameEngine.Tick)
				{
					_lastWaiting = 0;
					return;
				}
				_wait = new TaskCompletionSource<bool>();
			}

			await _wait.Task;

			lock (_lock)
			{
				_wait = null;
			}
		}

		/// <summary>
		/// Raises the event on one current listener, or marks the last listen to
		/// fire immediately on the next WaitForEvent, provided clearPreceeding is
		/// set to false.
		/// </summary>
		public void RaiseEvent()
		{
			lock (_lock)
			{
				if (_wait != null)
				{
					_wait.TrySetResult(true);
				}
				else
				{
					// With no listener, the tick is remembered for a later non-clearing wait.
					_lastWaiting = GameEngine.Tick;
				}
			}
		}
	}

	/// <summary>
	/// AsyncEvent that carries a value: WaitForEvent returns the value given to RaiseEvent, under
	/// the same debounce rules.
	/// </summary>
	public class AsyncEvent<T>
	{
		private object _lock = new object();

		private TaskCompletionSource<T> _wait;

		private int _lastWaiting;

		private T _lastValue;

		public async Task<T> WaitForEvent(bool clearPreceeding = true, int debounce = 15)
		{
			lock (_lock)
			{
				if (clearPreceeding)
				{
					_lastWaiting = GameEngine.Tick - debounce - 1;
				}

				if (_lastWaiting + debounce > GameEngine.Tick)
				{
					_lastWaiting = 0;
					return _lastValue;
				}
				_wait = new TaskCompletionSource<T>();
			}

			var result = await _wait.Task;

			lock (_lock)
			{
				_wait = null;
			}
			return result;
		}

		/// <summary>
		/// Completes the current waiter with value, or remembers value and the tick for a later
		/// non-clearing wait.
		/// </summary>
		public void RaiseEvent(T value)
		{
			lock (_lock)
			{
				if (_wait != null)
				{
					_wait.TrySetResult(value);
				}
				else
				{
					_lastWaiting = GameEngine.Tick;
					_lastValue = value;
				}
			}
		}
	}


	#endregion
}
