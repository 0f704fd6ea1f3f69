using System.Collections.Generic;

namespace GameLib
{
	/// <summary>
	/// Min-priority queue of (priority, value). Values of equal priority leave in the order they
	/// were queued.
	/// </summary>
	public class PriorityQueue<TPriority, TValue>
	{
		private List<KeyValuePair<TPriority, TValue>> _items = new List<KeyValuePair<TPriority, TValue>>();
		private Comparer<TPriority> _comparer = Comparer<TPriority>.Default;

		public bool IsEmpty { get { return _items.Count == 0; } }

		public void Enqueue(TPriority priority, TValue value)
		{
			// Kept sorted: the new entry goes after every entry of lower or equal priority.
			int idx = _items.Count;
			while (idx > 0 && _comparer.Compare(_items[idx - 1].Key, priority) > 0)
				idx--;
			_items.Insert(idx, new KeyValuePair<TPriority, TValue>(priority, value));
		}

		public TPriority LowestPriority()
		{
			return _items[0].Key;
		}

		public TValue DequeueLowest()
		{
			var value = _items[0].Value;
			_items.RemoveAt(0);
			return value;
		}

		public IEnumerable<TValue> DequeueAll()
		{
			while (!IsEmpty)
			{
				yield return DequeueLowest();
			}
		}
	}
}
