using System;
using System.Collections.Generic;

namespace GameLib
{
	/// <summary>
	/// W x H grid of T. Cells start as default(T); outsideValue is what Get returns for a position
	/// outside the grid. Positions handed out are built with makePos. TVirt is the type callers use
	/// for positions that may lie outside.
	/// </summary>
	public class Grid<T, TPos, TVirt> where TPos : Position where TVirt : Position
	{
		private T[,] _cells;
		private T _outside;
		private Func<int, int, TPos> _makePos;

		public int W { get; private set; }
		public int H { get; private set; }

		public Grid(int w, int h, T outsideValue, Func<int, int, TPos> makePos, Func<int, int, TVirt> makeVirtual)
		{
			W = w;
			H = h;
			_cells = new T[w, h];
			_outside = outsideValue;
			_makePos = makePos;
		}

		public bool InGrid(Position pos)
		{
			return pos.X >= 0 && pos.Y >= 0 && pos.X < W && pos.Y < H;
		}

		public T Get(Position pos)
		{
			return Get(pos.X, pos.Y);
		}

		public T Get(int x, int y)
		{
			if (x < 0 || y < 0 || x >= W || y >= H)
				return _outside;
			return _cells[x, y];
		}

		/// <summary>
		/// Same as Get: outside the grid it gives the outside value.
		/// </summary>
		public T GetSafe(Position pos)
		{
			return Get(pos.X, pos.Y);
		}

		/// <summary>
		/// No bounds check: a position outside the grid throws.
		/// </summary>
		public T GetUnsafe(Position pos)
		{
			return _cells[pos.X, pos.Y];
		}

		public void Set(Position pos, T value)
		{
			_cells[pos.X, pos.Y] = value;
		}

		public void Fill(Func<int, int, T> fill)
		{
			for (int y = 0; y < H; y++)
			{
				for (int x = 0; x < W; x++)
				{
					_cells[x, y] = fill(x, y);
				}
			}
		}

		/// <summary>
		/// Row by row unless byColumn; skipDefault leaves out cells that hold default(T) when
		/// reached.
		/// </summary>
		public IEnumerable<TPos> AllPos(bool byColumn = false, bool skipDefault = false)
		{
			int outer = byColumn ? W : H;
			int inner = byColumn ? H : W;
			for (int i = 0; i < outer; i++)
			{
				for (int j = 0; j < inner; j++)
				{
					int x = byColumn ? i : j;
					int y = byColumn ? j : i;
					if (skipDefault && EqualityComparer<T>.Default.Equals(_cells[x, y], default(T)))
						continue;
					yield return _makePos(x, y);
				}
			}
		}

		public IEnumerable<TPos> PosInRegion(Position start, int w, int h)
		{
			for (int y = start.Y; y < start.Y + h; y++)
			{
				for (int x = start.X; x < start.X + w; x++)
				{
					yield return _makePos(x, y);
				}
			}
		}

		public IEnumerable<T> DataInRegion(Position start, int w, int h)
		{
			foreach (var pos in PosInRegion(start, w, h))
			{
				yield return Get(pos);
			}
		}

		public IEnumerable<Tuple<TPos, T>> AllCells()
		{
			foreach (var pos in AllPos())
			{
				yield return Tuple.Create(pos, _cells[pos.X, pos.Y]);
			}
		}

		public IEnumerable<TPos> FilteredPos(Func<T, bool> filter)
		{
			foreach (var pos in AllPos())
			{
				if (filter(_cells[pos.X, pos.Y]))
					yield return pos;
			}
		}
	}
}
