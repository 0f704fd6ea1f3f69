/*
 * Base types for world objects: a position, plus a circle radius for collision tests.
 */
using Microsoft.Xna.Framework;

namespace BossRushWin32
{
	class IObject
	{
		public Vector2 Position;

		public IObject(Vector2 pos)
		{
			Position = pos;
		}
	}

	class ICollidable : IObject
	{
		public float CollisionRadius;

		public ICollidable(Vector2 pos, float collide) : base(pos)
		{
			CollisionRadius = collide;
		}
	}
}
