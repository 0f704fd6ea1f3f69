/*
 * Computes a value for each key through the supplied lookup on first request, then returns the
 * stored value until Flush clears everything.
 */
using System;
using System.Collections.Generic;

namespace GameLib
{
	public class LazyCache<T,U>
	{
		private Func<T, U> _hookLookup;
		
		private Dictionary<T, U> _dict = new Dictionary<T, U>();
		
		public LazyCache(Func<T, U> hookLookup)
		{
			_hookLookup = hookLookup;
		}
		
		public U Get(T key)
		{
			if (!_dict.ContainsKey(key))
			{
				_dict.Add(key, _hookLookup.Invoke(key));
			}
			
			return _dict[key];
		}
		
		public U this[T i]
		{
			get { return Get(i); }
		}
		
		public void Flush()
		{
			_dict.Clear();
		}
	}
}
