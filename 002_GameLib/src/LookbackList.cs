using System.Collections.Generic;

namespace GameLib
{
	/// <summary>
	/// Step function over ordered keys: Lookback(k) gives the value of the largest added key that
	/// is not above k, or Default when every key is above k.
	/// </summary>
	public class LookbackList<TKey, TValue>
	{
		private SortedList<TKey, TValue> _steps = new SortedList<TKey, TValue>();

		public TValue Default;

		public LookbackList(TValue defaultValue)
		{
			Default = defaultValue;
		}

		public void Add(TKey key, TValue value)
		{
			_steps[key] = value;
		}

		public TValue Lookback(TKey key)
		{
			var result = Default;
			var comparer = _steps.Comparer;
			foreach (var step in _steps)
			{
				if (comparer.Compare(step.Key, key) > 0)
					break;
				result = step.Value;
			}
			return result;
		}
	}
}
