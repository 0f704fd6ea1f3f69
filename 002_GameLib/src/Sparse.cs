/*
 * Maps sorted keys to values and answers a lookup of an absent key with a fallback instead of
 * failing.
 */
using System;
using System.Collections.Generic;

namespace GameLib
{
	class SparseKeyedCollection<T, U>
	{
		private Dictionary<T, U> _dic = new Dictionary<T, U>();


	}

	class SparseIndex<T, U> where T : IComparable
	{
		private Func<U> _fallback = null;
		private SortedDictionary<T, U> _dic = new SortedDictionary<T, U>();

		public SparseIndex(U fallback)
		{
			// A fixed fallback is wrapped in a closure, so every missing key returns that same
			// value; the Func constructor instead calls its function on each miss.
			_fallback = () => fallback;
		}

		public SparseIndex(Func<U> fallback)
		{
			_fallback = fallback;
		}

		public bool ContainsKey(T key)
		{
			return _dic.ContainsKey(key);
		}

		public U GetValue(T key)
		{
			if (ContainsKey(key))
				return _dic[key];
			return _fallback();
		}

		public void SetValue(T key, U value)
		{
			if (!ContainsKey(key))
				_dic.Add(key, value);
			else
				_dic[key] = value;
		}

		public U this[T i]
		{
			get { return GetValue(i); }
			set { SetValue(i, value); }
		}

		public void Remove(T key)
		{
			if (ContainsKey(key))
				_dic.Remove(key);
		}
	}
}
