namespace GameLib
{
	/// <summary>
	/// A position that may lie outside a grid; Grid.Get gives the grid's outside value there.
	/// </summary>
	public class VirtualPosition : Position
	{
		public VirtualPosition(int x, int y) : base(x, y)
		{
		}

		public static new VirtualPosition StaticConstructor(int x, int y)
		{
			return new VirtualPosition(x, y);
		}
	}
}
