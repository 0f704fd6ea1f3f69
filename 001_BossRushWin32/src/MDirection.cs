/*
 * Models the four compass directions as a fixed ring of shared instances. Init must run before N,
 * S, E, W, All, the turning properties or ToString are used, since all of them read objects that
 * Init creates. Right steps to the next id (East, South, West, North, then back to East) and Left
 * steps the other way. Translate moves a grid position along the direction's axis.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BossRushWin32
{
	class MDirection
	{
		static List<MDirection> _dirs;
		MDirection left;
		MDirection right;
		float _angle;
		int _id;
		const int EDGES = 4;
		private MDirection(int id)
		{
			// Integer maths before the float conversion: id 1 gives 360 * 1 / 4 = 90, and id 3
			// gives 270.
			_angle = 360 * id / EDGES;
			_id = id;
		}
		public static void Init()
		{
			_dirs = new List<MDirection>();
			for (int itt = 0; itt < EDGES; itt++)
			{
				_dirs.Add(new MDirection(itt));
			}
			for (int itt = 0; itt < EDGES; itt++)
			{
				// The modulo closes the ring, so North's Right is East and East's Left is North.
				_dirs[itt].right = _dirs[(itt + 1) % EDGES];
				_dirs[(itt + 1) % EDGES].left = _dirs[itt];
			}
			MDirection.E = _dirs[0];
			MDirection.S = _dirs[1];
			MDirection.W = _dirs[2];
			MDirection.N = _dirs[3];
			MDirection.E.name = "East";
			MDirection.W.name = "West";
			MDirection.S.name = "South";
			MDirection.N.name = "North";
		}
		public static IEnumerable<MDirection> All()
		{
			foreach (MDirection dir in _dirs) { yield return dir; }
		}
		private string name;
		public MDirection Left { get { return left; } }
		public MDirection Right { get { return right; } }
		/// <summary>
		/// Two quarter steps make a half turn: East to South to West.
		/// </summary>
		public MDirection Reverse { get { return Right.Right; } }

		public static MDirection N;
		public static MDirection S;
		public static MDirection E;
		public static MDirection W;

		public VirtualPosition Translate(GameLib.Position pos, int amount = 1)
		{
			// The cases follow the order in which Init builds the directions: 0 East adds to X, 1
			// South adds to Y, 2 West subtracts from X, and 3 North subtracts from Y.
			switch (_id)
			{
				case 0:
					return new VirtualPosition(pos.X + amount, pos.Y);
				case 1:
					return new VirtualPosition(pos.X, pos.Y + amount);
				case 2:
					return new VirtualPosition(pos.X - amount, pos.Y);
				case 3:
					return new VirtualPosition(pos.X, pos.Y - amount);
				default:
					return null;
			}
		}
		public override string ToString()
		{
			return name;
		}

	}
}
