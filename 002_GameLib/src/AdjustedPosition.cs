namespace GameLib
{
	/// <summary>
	/// Cell position of a layout grid (LGrid), where the cell's pixel place is worked out from it.
	/// </summary>
	public class AdjustedPosition : Position
	{
		public AdjustedPosition(int x, int y) : base(x, y)
		{
		}

		public static new AdjustedPosition StaticConstructor(int x, int y)
		{
			return new AdjustedPosition(x, y);
		}
	}
}
