using System.Collections.Generic;

namespace GameLib
{
	/// <summary>
	/// Ring buffer of the most recent items; once full, each Push drops the oldest.
	/// </summary>
	public class HistoryList<T>
	{
		private T[] _items;
		private int _next;

		public int Count { get; private set; }

		public HistoryList(int capacity)
		{
			_items = new T[capacity];
		}

		public void Push(T item)
		{
			_items[_next] = item;
			_next = (_next + 1) % _items.Length;
			if (Count < _items.Length)
				Count++;
		}

		/// <summary>
		/// Index 0 is the newest item, as in LoopBackwards.
		/// </summary>
		public T Get(int idx)
		{
			return _items[math.Mod(_next - 1 - idx, _items.Length)];
		}

		public IEnumerable<T> LoopBackwards()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return Get(i);
			}
		}
	}
}
