/*
 * Buckets objects into square chunks so that objects near a point can be gathered from the 3 by 3
 * block of chunks around it. Add and Remove ignore positions whose chunk lies outside the grid.
 */
using System.Collections.Generic;

namespace GameLib
{
	public class SparseChunker<T>
	{
		private T _default;
		private int _chunk;
		private Grid<List<T>, Position, Position> _grid;
		
		public SparseChunker(int w, int h, int chunk, T def)
		{
			_default = def;
			
			_grid = new Grid<List<T>, Position, Position> (w/chunk, h/chunk, new List<T>(), Position.StaticConstructor, Position.StaticConstructor);
			_chunk = chunk;
		}
		
		public void Add(T obj, int x, int y)
		{
			Position pos = ChunkPosAt(x, y);
			if (_grid.InGrid(pos))
			{
				_grid.GetSafe(pos).Add(obj);
			}
		}
		
		public void Remove(T obj, int x, int y)
		{
			Position pos = ChunkPosAt(x, y);
			if (!_grid.InGrid(pos))
				return;
			_grid.GetSafe(pos).Remove(obj);
		}
		
		private Position ChunkPosAt(int x, int y)
		{
			return new Position(math.Div(x, _chunk), math.Div(y, _chunk));
		}
		
		public List<T> GetNearby(int x, int y)
		{
			List<T> ret = new List<T>();
			
			Position pos = ChunkPosAt(x, y);
			// Offsets -1 to 1 on both axes visit the chunk that contains (x, y) and its eight
			// neighbors, appending the contents of each to a new list.
			for (int i = -1; i <= 1; i++)
			{
				for (int j = -1; j <= 1; j++)
				{
					util.AppendList(ret, _grid.GetUnsafe(new Position(pos.X+i, pos.Y+j)));
				}
			}
			
			return ret;
		}
		
		public List<T> GetFromSingleChunk(int x, int y)
		{
			Position pos = ChunkPosAt(x, y);
			if (!_grid.InGrid(pos))
				return new List<T>();
			return _grid.GetSafe(pos);
		}
	}
}
