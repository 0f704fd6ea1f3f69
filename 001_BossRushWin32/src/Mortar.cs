/*
 * A lobbed enemy shell that travels from Start to Target over Duration ticks of g.Tick and then
 * bursts at Target. The class also builds grid wave patterns. CanCleanup turns true once Duration
 * ticks have passed, and DoCleanup then triggers the explosion. The draw methods only read the
 * elapsed ticks, so they change no state and can be called at any time. GetWavePattern chooses one
 * of four sweep directions from a seed and yields the room's grid in rows or columns, in sweep
 * order.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BossRushWin32
{
	[AutoInitialize]
	class Mortar
	{
		public static ImageAsset imgMortar = new ImageAsset("bullet/mortar");

		Vector2 Start;
		Vector2 Target;
		int InitTick;
		int Duration;
		/// <summary>
		/// Fixed at creation, so the spin taken from PsuedoRandom stays the same on every frame.
		/// </summary>
		int _seed;
		public Mortar(SGame game, Vector2 start, Vector2 target, int duration = 180)
		{
			Start = start;
			Target = target;
			Duration = duration;
			InitTick = g.Tick;
			_seed = g.rand.Next();
			game.PuffOneSmoke(start, 4f);
		}

		public bool CanCleanup()
		{
			// Strictly greater than: a shell created at tick 100 with duration 180 is ready from
			// tick 281.
			return (g.Tick > InitTick + Duration);
		}

		public void DoCleanup(SGame game)
		{
			game.EnemyTriggerExplosion(Target, 32, 1);
		}

		public void DrawTarget()
		{
			int diff = g.Tick - InitTick;
			ImageAsset ia = MSpell.imgBorder.GetForScale(0.5f);
			// The marker goes from transparent through orange at half time to red on impact, while
			// its scale grows linearly from 0 to 1.
			Color col = math.ColorCurve(Color.Transparent, Color.Orange, Color.Red, diff, Duration / 2, Duration);
			float scale = ease.Linear(0f, 1f, diff, Duration);
			GScreen.DrawCentered(ia, (int)Target.X, (int)Target.Y, scale, col);
		}

		public void DrawMissle(Camera cam)
		{
			int diff = g.Tick - InitTick;
			Vector2 pos; float z;
			GetMisslePos(out pos, out z);
			// The seed gives a spin amount between -10 and 10, which is eased in linearly over the
			// flight.
			int rot = util.PsuedoRandom(_seed, -10, 10);
			float arot = ease.Linear(0f, rot, diff, Duration);
			Color col = math.ColorCurve(Color.Gray, Color.Gray * 0.4f, Color.Orange, diff, Duration / 2, Duration);
			float scale = ease.ThereAndBackAgain(ease.OutQuad, 1f, 3f, diff, Duration);
			GScreen.DrawCenterRotated(imgMortar, cam.Fake3DVector(pos, z), arot, col, scale, 0f);
		}

		void GetMisslePos(out Vector2 pos, out float z)
		{
			int diff = g.Tick - InitTick;
			// The ground position moves linearly from Start to Target, while the height z uses
			// ThereAndBackAgain between 0 and 3. Fake3DVector combines the two when drawing.
			z = ease.ThereAndBackAgain(ease.OutQuad, 0f, 3f, diff, Duration);
			pos = ease.Ease2D(ease.Linear, Start, Target, diff, Duration);
		}

		/// <summary>
		/// Yields one column at a time, spaced delta apart across the width. Every second column
		/// starts at offy instead of 0. For example, delta 3 on a width of 7 gives columns at x =
		/// 0, 3 and 6.
		/// </summary>
		private static IEnumerable<List<Position>> IterWaveRight(MRoom room, int seed)
		{
			int delta = util.PsuedoRandom(seed, 2, 5);
			int offy = util.PsuedoRandom(seed, 0, 3);
			bool doOff = false;
			for (int itt_X = 0; itt_X < room.GridWidth; itt_X += delta)
			{
				List<Position> list = new List<Position>();
				for (int itt_Y = doOff ? offy : 0; itt_Y < room.GridHeight; itt_Y += delta)
				{
					list.Add(new Position(itt_X, itt_Y));
				}
				// The flag is toggled before the yield here and after it in IterWaveDown. Both
				// orders take effect before the next list is built, because the rest of the loop
				// body runs on the next MoveNext.
				doOff = !doOff;
				yield return list;
			}
		}

		private static IEnumerable<List<Position>> IterWaveDown(MRoom room, int seed)
		{
			int delta = util.PsuedoRandom(seed, 2, 5);
			int offx = util.PsuedoRandom(seed, 0, 3);
			bool doOff = false;
			for (int itt_Y = 0; itt_Y < room.GridHeight; itt_Y += delta)
			{
				List<Position> list = new List<Position>();
				for (int itt_X = doOff ? offx : 0; itt_X < room.GridWidth; itt_X += delta)
				{
					list.Add(new Position(itt_X, itt_Y));
				}
				yield return list;
				doOff = !doOff;
			}
		}

		private static IEnumerable<List<Position>> IterWaveUp(MRoom room, int seed)
		{
			// LINQ Reverse buffers the whole sequence first, then yields the rows from last to
			// first.
			return IterWaveDown(room, seed).Reverse();
		}

		private static IEnumerable<List<Position>> IterWaveLeft(MRoom room, int seed)
		{
			return IterWaveRight(room, seed).Reverse();
		}

		public static IEnumerable<List<Position>> GetWavePattern(MRoom room, int seed)
		{
			// The array order decides which sweep a given index selects, so reordering it changes
			// the pattern each seed produces.
			Func<MRoom, int, IEnumerable<List<Position>>>[] _gen = new Func<MRoom, int, IEnumerable<List<Position>>>[] {
				IterWaveRight, IterWaveDown, IterWaveUp, IterWaveLeft,
			};
			int rnd = util.PsuedoRandom(seed, 0, _gen.Length);
			return _gen[rnd](room, seed);
		}
	}
}
