using System;
using System.Collections.Generic;

namespace GameLib
{
	/// <summary>
	/// Weighted picker whose entries are open only for a range of levels (floors).
	/// </summary>
	public class LeveledDistributor<T>
	{
		private class Entry
		{
			public int From, To;
			public T Node;
			public int Weight;
		}

		private List<Entry> _entries = new List<Entry>();
		private T _default;

		public LeveledDistributor(T defaultValue)
		{
			_default = defaultValue;
		}

		public void AddChanceConstant(T node, int weight)
		{
			AddChanceBetween(int.MinValue, int.MaxValue, node, weight);
		}

		/// <summary>
		/// Open from level on.
		/// </summary>
		public void AddChanceAfter(int level, T node, int weight)
		{
			AddChanceBetween(level, int.MaxValue, node, weight);
		}

		/// <summary>
		/// Open from fromLevel to toLevel, both included.
		/// </summary>
		public void AddChanceBetween(int fromLevel, int toLevel, T node, int weight)
		{
			_entries.Add(new Entry() { From = fromLevel, To = toLevel, Node = node, Weight = weight });
		}

		public T GetRandomNode(int level, Random rand)
		{
			return GetDistributorForLevel(level).GetRandomNode(rand);
		}

		public Distributor<T> GetDistributorForLevel(int level)
		{
			var dist = new Distributor<T>(_default);
			foreach (var e in _entries)
			{
				if (level >= e.From && level <= e.To)
					dist.AddNode(e.Node, e.Weight);
			}
			return dist;
		}
	}
}
