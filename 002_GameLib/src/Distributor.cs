using System;
using System.Collections.Generic;

namespace GameLib
{
	/// <summary>
	/// Weighted random picker. The default value is drawn with the SetDefaultChance weight (0 unless
	/// set) and is what a draw gives when nothing can be drawn. A draw takes one number from the
	/// Random it uses, so a seeded Random repeats the same picks.
	/// </summary>
	public class Distributor<T>
	{
		private static Random _shared = new Random();

		private List<KeyValuePair<T, int>> _nodes = new List<KeyValuePair<T, int>>();
		private T _default;
		private int _defaultChance;
		private Random _rand;

		public Distributor(T defaultValue, Random rand = null)
		{
			_default = defaultValue;
			_rand = rand;
		}

		public int Count { get { return _nodes.Count; } }

		public void SetDefaultChance(int weight)
		{
			_defaultChance = weight;
		}

		public void AddNode(T node, int weight = 1)
		{
			_nodes.Add(new KeyValuePair<T, int>(node, weight));
		}

		public void AddMultiple(int weight, params T[] nodes)
		{
			foreach (var node in nodes)
			{
				AddNode(node, weight);
			}
		}

		/// <summary>
		/// Removes the first entry of node.
		/// </summary>
		public void RemoveNode(T node)
		{
			int idx = _nodes.FindIndex(n => EqualityComparer<T>.Default.Equals(n.Key, node));
			if (idx >= 0)
				_nodes.RemoveAt(idx);
		}

		/// <summary>
		/// Uses rand, else the Random given at construction, else a shared one.
		/// </summary>
		public T GetRandomNode(Random rand = null)
		{
			rand = rand ?? _rand ?? _shared;

			long total = _defaultChance;
			foreach (var n in _nodes)
			{
				total += n.Value;
			}
			if (total <= 0)
				return _default;

			// The default owns the first _defaultChance numbers, then each node its weight.
			long pick = rand.NextInt64(total) - _defaultChance;
			if (pick < 0)
				return _default;
			foreach (var n in _nodes)
			{
				pick -= n.Value;
				if (pick < 0)
					return n.Key;
			}
			return _default;
		}

		/// <summary>
		/// The node with the lowest weight (the first added among equals), or the default when
		/// empty. Nothing is drawn, so rand is not used.
		/// </summary>
		public T GetLowestNode(Random rand = null)
		{
			if (_nodes.Count == 0)
				return _default;
			var lowest = _nodes[0];
			foreach (var n in _nodes)
			{
				if (n.Value < lowest.Value)
					lowest = n;
			}
			return lowest.Key;
		}
	}
}
