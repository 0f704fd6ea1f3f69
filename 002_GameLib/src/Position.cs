using Microsoft.Xna.Framework;
using System;

namespace GameLib
{
	/// <summary>
	/// Integer 2D point, used for grid cells and pixel sizes.
	/// </summary>
	public class Position : IComparable<Position>
	{
		public int X, Y;

		public Position(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Factory handed to Grid constructors.
		/// </summary>
		public static Position StaticConstructor(int x, int y)
		{
			return new Position(x, y);
		}

		public Vector2 ToVector()
		{
			return new Vector2(X, Y);
		}

		/// <summary>
		/// Orders by row, then column; 0 means the same cell, whatever the subclass.
		/// </summary>
		public int CompareTo(Position other)
		{
			if (Y != other.Y)
				return Y.CompareTo(other.Y);
			return X.CompareTo(other.X);
		}

		/// <summary>
		/// Two positions of the same cell are equal (TableRenderer finds a cell's home this way).
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as Position;
			return other != null && X == other.X && Y == other.Y;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(X, Y);
		}
	}
}
