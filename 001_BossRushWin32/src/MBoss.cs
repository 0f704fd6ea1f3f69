/*
 * Builds and runs a boss made of a core MBoss surrounded by SubPiece children laid out on a 29×29
 * grid. The constructor spends a floor-scaled difficulty budget through CreateChildPiece, which
 * grows the shape one cell at a time with optional mirroring. It then gives each occupied cell a
 * depth layer and fills weighted distributors with movement behaviours, signature attacks and
 * phase stages. Whenever the animation system asks for a new plan, GetNextState runs a queued
 * state, a phase stage once HP drops past the next threshold, a response to a hidden target, or a
 * random behaviour. Structural attacks share one lock over the pieces' target offsets, and pieces
 * pass damage to the core, which copies its HP back to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GameLib;


namespace BossRushWin32
{
	/// <summary>
	/// The boss core. It owns the piece list, the layout grid and every behaviour. Its children
	/// read _weaponsHot, _invincible, _baseDifficulty, _chaff and _seedNumber directly.
	/// </summary>
	[AutoInitialize(AutoInitialize.eLoadBy.stBeginGameResource)]
	class MBoss : MEnemy
	{
		/// <summary>
		/// Catalogue of piece types for the whole class. Each entry is registered with a floor
		/// value, and the constructor and CreateChildPiece draw from it with the current floor. The
		/// default is null.
		/// </summary>
		static LeveledDistributor<EnemyWeighting> _distPieces = new LeveledDistributor<EnemyWeighting>(null);
		/// <summary>
		/// Chooses how many HP phases a boss has. It is drawn with the floor number in the
		/// constructor and falls back to 1.
		/// </summary>
		static LeveledDistributor<int> _distNumStages = new LeveledDistributor<int>(1);

		public static ImageAsset imgCenter = new ImageAsset("enemy/boss");

		/// <summary>
		/// Fills both static distributors. It must have run before any MBoss is constructed,
		/// because the constructor and CreateChildPiece draw from these tables.
		/// </summary>
		public static void Init()
		{
			// The first argument to EnemyWeighting is the difficulty cost taken from the layout
			// budget, and the last argument of the Add call is the draw weight. A plain SubPiece
			// costs 1 with weight 8, so it is the most common filler.
			_distPieces.AddChanceConstant(new EnemyWeighting(1, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new SubPiece(g, b, o, i); }), 8);
			_distPieces.AddChanceConstant(new EnemyWeighting(2, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.Ping(g, b, o, i); }), 1);
			_distPieces.AddChanceConstant(new EnemyWeighting(2, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.Forward(g, b, o, i); }), 2);

			// WeakSpot costs 0, so placing one only uses up the flat 1 that each CreateChildPiece
			// call removes.
			_distPieces.AddChanceAfter(2, new EnemyWeighting(0, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new WeakSpot(g, b, o, i); }), 6);
			_distPieces.AddChanceAfter(3, new EnemyWeighting(3, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.Pulse(g, b, o, i); }), 1);
			_distPieces.AddChanceAfter(4, new EnemyWeighting(3, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.Bishop(g, b, o, i); }), 1);
			// Queen has a high cost of 8 but also a high weight of 8.
			_distPieces.AddChanceAfter(5, new EnemyWeighting(8, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.Queen(g, b, o, i); }), 8);
			_distPieces.AddChanceAfter(3, new EnemyWeighting(3, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.Trident(g, b, o, i); }), 1);
			_distPieces.AddChanceAfter(4, new EnemyWeighting(4, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.Stream(g, b, o, i); }), 1);
			_distPieces.AddChanceAfter(6, new EnemyWeighting(5, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.Sweep(g, b, o, i); }), 1);
			_distPieces.AddChanceAfter(7, new EnemyWeighting(5, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.BigBoy(g, b, o, i); }), 1);
			_distPieces.AddChanceAfter(8, new EnemyWeighting(1, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new SubPiece(g, b, o, i); }), 8);
			_distPieces.AddChanceAfter(9, new EnemyWeighting(8, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.SpinningSpltter(g, b, o, i); }), 1);
			_distPieces.AddChanceAfter(8, new EnemyWeighting(8, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.Grenade(g, b, o, i); }), 1);
			_distPieces.AddChanceAfter(8, new EnemyWeighting(12, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.Flamethrower(g, b, o, i); }), 1);
			// The three missile entries share cost and weight and differ only in the eMissleType
			// passed to the launcher.
			_distPieces.AddChanceAfter(9, new EnemyWeighting(10, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.MissleLauncher(g, b, o, i, Weapon.eMissleType.Tracker); }), 1);
			_distPieces.AddChanceAfter(9, new EnemyWeighting(10, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.MissleLauncher(g, b, o, i, Weapon.eMissleType.SteerToward); }), 1);
			_distPieces.AddChanceAfter(9, new EnemyWeighting(10, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.MissleLauncher(g, b, o, i, Weapon.eMissleType.Accellerate); }), 1);
			_distPieces.AddChanceAfter(9, new EnemyWeighting(6, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.BigLaser(g, b, o, i); }), 1);
			_distPieces.AddChanceAfter(12, new EnemyWeighting(14, (SGame g, MBoss b, Vector2 o, ImageAsset i) => { return new Weapon.Laser(g, b, o, i); }), 1);

			// The ranges given as the first two arguments overlap between 7 and 14 and again
			// between 14 and 21. Counts 3 to 5 are registered open-ended after floors 14, 21 and
			// 28.
			_distNumStages.AddChanceBetween(0, 14, 1, 1);
			_distNumStages.AddChanceBetween(7, 21, 2, 1);
			_distNumStages.AddChanceAfter(14, 3, 1);
			_distNumStages.AddChanceAfter(21, 4, 1);
			_distNumStages.AddChanceAfter(28, 5, 1);
		}

		/// <summary>
		/// Every child piece, including mirrored copies and pieces added mid-fight by
		/// AddPiecesStage. Firing, invincibility tinting, repositioning and the death sequence all
		/// walk this list.
		/// </summary>
		List<SubPiece> _pieces = new List<SubPiece>();

		int _maxHP;
		float _maxSpeed;
		/// <summary>
		/// The speed the boss returns to after each stage or behaviour that raises _maxSpeed.
		/// GetNextState also resets to it at the start of every plan.
		/// </summary>
		float _baseMaxSpeed;
		/// <summary>
		/// Per-axis scale factor used by _NormalizeDelta to give the boss different top speeds
		/// along its local X and Y axes.
		/// </summary>
		float _speedDirRatio;
		public Color clrInvincible = Color.Maroon;

		/// <summary>
		/// Weighted pool of general behaviours that GetNextState draws from when the target is
		/// visible and no stage is due.
		/// </summary>
		Distributor<BossStateHandle> _behaviors;
		/// <summary>
		/// A copy of _difficulty taken after layout. Many behaviours and the piece hardening rule
		/// compare against it.
		/// </summary>
		internal int _baseDifficulty;
		public bool _invincible;
		/// <summary>
		/// Cleared during pattern attacks and some structural moves. Weapon.CanFire and
		/// FireZeWeapon both check it, and BigLaser cancels its beam when it goes false.
		/// </summary>
		public bool _weaponsHot = true;
		/// <summary>
		/// A value from 2 to 7. It sets the charge/strafe weights and the chance that
		/// CreateChildPiece slices rows instead of columns.
		/// </summary>
		int _mod;
		int _difficulty;
		/// <summary>
		/// Seed fed to util.PsuedoRandom by stages, patterns and the Flamethrower to choose their
		/// parameters.
		/// </summary>
		int _seedNumber;
		Random rand;
		bool _lastStrafedLeft;
		/// <summary>
		/// Counts consecutive plans in which the target was out of sight. GetNextState uses it to
		/// escalate from strafing to teleports or mortars and finally to retargeting.
		/// </summary>
		int _targetHidingCount;
		/// <summary>
		/// Phase stages waiting to run. GetNextState dequeues one each time HP crosses the next
		/// phase threshold.
		/// </summary>
		Queue<BossStageHandle> _stages = new Queue<BossStageHandle>();
		/// <summary>
		/// One-shot states that run before anything else in the next plan. PickTarget queues
		/// SeekingState here.
		/// </summary>
		Queue<Action<AStoryboard, MActor>> _queuedAnims = new Queue<Action<AStoryboard, MActor>>();

		public enum eChaffDirection
		{
			Forward, Away, Side
		}
		delegate int GetDimHandle(Position pos);
		public eChaffDirection _chaff;

		private enum eFireDirection
		{
			Forward, Away, SplitAngle
		}
		/// <summary>
		/// Read by GetFireAngle for Forward, SpinningSpltter and missile pieces. SplitSprayState
		/// and WagonWheelState change it, and their cleanup handlers set it back to Forward.
		/// </summary>
		eFireDirection _fireDir;
		float _fireAngle;

		delegate void BossStageHandle(AStoryboard plan, AStoryboard sideTrack, MActor player);
		delegate void BossStateHandle(AStoryboard plan, MActor player);

		bool _flipHoriz;
		bool _flipVert;

		/// <summary>
		/// Layout grid indexed in absolute cells. The core sits at GetGridCenter, and each placed
		/// piece fills the cell its relative position maps to.
		/// </summary>
		Grid< MEnemy, Position, VirtualPosition> _grid;
		/// <summary>
		/// Occupied cells in coordinates relative to the core, so the core itself is (0,0).
		/// CreateChildPiece grows the shape from these entries.
		/// </summary>
		List<Position> _placed;
		/// <summary>
		/// Exposed through CollidesWithFriends. It is turned off while structural or wagon-wheel
		/// moves drive the core at high speed.
		/// </summary>
		bool _collidesWithSubpieces = true;

		public int _phases;
		public int _currentPhase;

		public string Name;
		/// <summary>
		/// Set by LockStructure and cleared by UnlockStrcuture. While it is set, no second
		/// behaviour can snapshot and move the piece offsets.
		/// </summary>
		bool _structureLock;

		public MBoss(SGame parent, Vector2 pos, int floor, string faction, Random rand) : base(parent, pos, 16f, 12f)
		{
			this.rand = rand;
			// rand.Next(6) returns 0 to 5, so _mod falls between 2 and 7.
			_mod = rand.Next(6) + 2;
			_seedNumber = rand.Next();
			// Example: floor 5 with 2 initial players gives (5 + 1) × 100 + 2 × 5 × 15 = 750 HP.
			HP = _maxHP = (floor + floor / 5) * 100 + parent._initPlayers.Count * floor * 15;
			// Bosses below floor 6 get a base speed from 0.75 up to 1.75. Deeper floors get 1 up
			// to 3.
			if (floor < 6)
			{
				_baseMaxSpeed = .75f + (float)rand.NextDouble();
			}
			else
			{
				_baseMaxSpeed = 1 + (float)rand.NextDouble() * (float)2.0;
			}
			_maxSpeed = _baseMaxSpeed;
			_speedDirRatio = distribution.Normal(0.5f, 1.5f, rand);
			// Faster bosses get a smaller difficulty. Example: floor 5 at speed 1.25 gives (10 −
			// (int)0.5) × 2 = 20.
			_difficulty = (floor * 2 - (int)(_maxSpeed * 2 - 2))*2;
			_placed = new List<Position>();
			// The core takes the centre cell. Its relative position (0,0) seeds _placed, so the
			// first slice always runs through the core.
			_grid = new Grid<MEnemy, Position, VirtualPosition>(29, 29, null, GameLib.Position.StaticConstructor, VirtualPosition.StaticConstructor);
			_grid.Set(GetGridCenter(), this);
			_placed.Add(new Position(0, 0));
			// The layout is mirrored left/right five times in six, and top/bottom one time in ten.
			_flipHoriz = rand.Next(6) != 0;
			_flipVert = rand.Next(10) == 0;
			// min and max are passed by reference into CreateChildPiece as topLeft/bottomRight and
			// widened in place. Later they gate ExplodeOutState and PunchState.
			Position min = new Position(0, 0);
			Position max = new Position(0, 0);

			_chaff = util.QuickPickEnum<eChaffDirection>(rand, typeof(eChaffDirection));

			// Number of HP phases. GetNextState compares the HP fraction against steps of
			// 1/_phases.
			_phases = _distNumStages.GetRandomNode(floor, rand);
			// Phase stages are chosen in three steps. First floor/16 + 1 candidates are drawn from
			// the four minor stages. Then one to three of those are kept. Then _phases + 1 picks
			// from the kept list fill the queue, so a boss tends to repeat a few stage types.
			Distributor<BossStageHandle> minorStageGenerator = new Distributor<BossStageHandle>(MinionWaveStage);
			minorStageGenerator.AddNode(AddPiecesStage,1);
			minorStageGenerator.AddNode(MinionWaveStage, 1);
			minorStageGenerator.AddNode(SpeedUpStage, 1);
			minorStageGenerator.AddNode(MortarStage, 1);

			Distributor<BossStageHandle> sequence = new Distributor<BossStageHandle>(null);
			for (int i = 0; i < floor/16 + 1; i++)
			{
				sequence.AddNode(minorStageGenerator.GetRandomNode(rand), 1);
			}
			List<BossStageHandle> sequential = new List<BossStageHandle>();
			// rand.Next(1, 4) is evaluated again on every loop test.
			for (int i = 0; i < rand.Next(1, 4); i++)
			{
				sequential.Add(sequence.GetRandomNode(rand));
			}
			for (int i = 0; i < _phases+1; i++)
			{
				_stages.Enqueue(util.Pick(rand, sequential));
			}

			// Layout budget. Example: _difficulty 20 and floor 5 give 15 points and a cap of 23
			// pieces (5 × 3 + 8).
			int difficulty = _difficulty / 2 + 5;
			int subsleft = floor * 3 + 8;
			// Keeps adding pieces until the piece count passes subsleft, or until the budget is
			// spent and at least one Weapon exists. A spent budget with no weapon yet keeps the
			// loop going.
			while(true)
			{
				difficulty = CreateChildPiece(parent, difficulty, _pieces, min, max);
				if (_pieces.Count > subsleft)
					break;
				if (difficulty <= 0)
				{
					var weapons = _pieces.Any(p => p is Weapon);
					if (weapons)
						break;
				}
			}

			// Depth pass over the occupied cells. They all start at layer 0. On pass ct, any
			// occupied cell whose four neighbours are all at least ct moves up to ct + 1. Passes
			// repeat until one changes nothing.
			bool loopFlag = false;
			Grid<int, Position, VirtualPosition> layers = new Grid<int, Position, VirtualPosition>(_grid.W, _grid.H, -1, GameLib.Position.StaticConstructor, VirtualPosition.StaticConstructor);
			layers.Fill((i,p)=>{return -1;});
			foreach (var p in layers.AllPos())
			{
				if (_grid.GetSafe(p) != null)
					layers.Set(p, 0);
				
			}
			int ct = 0;
			while (!loopFlag)
			{
				loopFlag = true;

				foreach (var p in layers.AllPos())
				{
					// Example: a core with pieces on all four sides reaches layer 1 on the first
					// pass. Its arms touch empty cells, so they stay at 0 and the loop ends on the
					// next pass.
					if (layers.GetSafe(p) >= 0 && layers.Get(relativePos(p,-1,0)) >= ct && layers.Get(relativePos(p, 1, 0)) >= ct && layers.Get(relativePos(p, 0, -1)) >= ct && layers.Get(relativePos(p, 0, 1)) >= ct)
					{
						layers.Set(p, ct + 1);
						loopFlag = false;
					}
				}
				ct++;
			}

			// Deeper cells get a larger Z, 0.04 per layer. This gives the core its Z as well,
			// since it occupies the centre cell.
			foreach (var p in layers.AllPos())
			{
				if (layers.GetSafe(p)>=0)
					_grid.GetSafe(p).Z = layers.GetSafe(p) * 0.04f;
			}

			_baseDifficulty = _difficulty;
			// Charge and strafe are weighted _mod and 10 − _mod, so together they always weigh 10.
			// Seeking joins only for bosses with difficulty under 10.
			_behaviors = new Distributor<BossStateHandle>(ChargeState);
			_behaviors.AddNode(ChargeState, _mod);
			_behaviors.AddNode(StrafeState, 10 - _mod);
			if (_difficulty < 10)
				_behaviors.AddNode(SeekingState, 1);

			// Spray-dependent attacks are only offered when at least one piece returns true from
			// CanSprayAndPray.
			bool sprayWeaponMakesSense = _pieces.Any(p => p.CanSprayAndPray());
			Distributor<BossStateHandle> sig = new Distributor<BossStateHandle>(TurretState);
			sig.AddNode(TurretState, 1);
			sig.AddNode(TurretBigBallState, 1);
			sig.AddNode(TurretLaser, 1);
			if (floor > 5)
				sig.AddNode(MortarState, 1);
			sig.AddNode(PatternSpiral, 1);
			sig.AddNode(PatternWaves, 1);
			sig.AddNode(TeleportState, 1);
			sig.AddNode(BullChargeState, 1);
			// ExplodeOutState is offered only when some piece was placed above the core, that is
			// with a negative relative Y.
			if((min.Y < 0))
				sig.AddNode(ExplodeOutState, 1);

			sig.AddNode(TornadoState, 1);
			if(sprayWeaponMakesSense)
			{
				// SplitSprayState needs a spray-capable layout and at least one piece off the
				// centre column, because GetFireAngle aims pieces with X of 0 straight ahead.
				bool split = _pieces.Any(p => p._targetOffset.X != 0);
				if (split)
					sig.AddNode(SplitSprayState, 1);
			}
			// The wagon wheel is limited to 6 to 22 pieces, since its ring radius grows with the
			// piece count.
			if (_pieces.Count > 5 && _pieces.Count <= 22 && sprayWeaponMakesSense)
				sig.AddNode(WagonWheelState, 1);
			// PunchState needs pieces on both sides of the core, because it alternates between the
			// left and right groups.
			if(min.X < 0 && max.X > 0)
			{
				sig.AddNode(PunchState, 1);
			}
			// Rail attacks are offered only in rooms that have waypoints. StateAsync wraps them as
			// ordinary state handlers.
			if (_room.HasWayPoints)
			{
				sig.AddNode(StateAsync(AsyncRailStrafe), 1);
				sig.AddNode(StateAsync(AsyncRailLap), 1);
			}

			// floor/10 + 1 signature attacks are drawn without replacement, each added at weight
			// 2. The Count check stops early if the pool runs out.
			for (int i = 0; i < floor / 10 + 1 && sig.Count > 0;i++)
			{
				BossStateHandle hit = sig.GetRandomNode(rand);
				sig.RemoveNode(hit);
				_behaviors.AddNode(hit, 2);
			}

			// Above floor 5, one boss in ten also gets a shiver behaviour.
			if (rand.Next(10) == 0 && _game._floor > 5)
			{
				BossStateHandle hit = util.Pick(rand, new BossStateHandle[] { RotateShiver, BreatheShiver });
				_behaviors.AddNode(hit, 2);
			}

			Name = NameGenerator.GetRandomName(rand, faction);

			_lastStrafedLeft = rand.Next(2) == 0;
			// The screen-effect flag is static, so building any boss clears a lock that an earlier
			// boss may still have held.
			_lockScreenEffect = false;
		}
		
		/// <summary>
		/// The centre cell of the layout grid, which is (14,14) for the 29×29 grid.
		/// </summary>
		Position GetGridCenter()
		{
			return new Position(_grid.W/2, _grid.H/2);
		}
		/// <summary>
		/// Adds one piece, plus its mirror copies, to the edge of the current shape and returns the
		/// budget left. A row or column is drawn from a distributor holding one node per entry in
		/// _placed, and the new cell goes just past either its lowest or highest occupied cell. The
		/// flat 1 is subtracted even when no cell is placed.
		/// </summary>
		int CreateChildPiece(SGame parent, int remainingDifficultyToDistribute, List<SubPiece> added, Position topLeft=null, Position bottomRight = null)
		{
			int floor = parent._floor;
			// _mod 2 slices rows 7 times in 10, and _mod 7 only 2 times in 10.
			bool horizontalSlicing = rand.Next(10) > _mod;
			bool forward = rand.Next(2) == 0;
			GetDimHandle primary, secondary;

			if (horizontalSlicing)
			{
				primary = (Position p) => p.Y;
				secondary = (Position p) => p.X;
			}
			else
			{
				primary = (Position p) => p.X;
				secondary = (Position p) => p.Y;
			}

			Distributor<int> weights = new Distributor<int>(0);
			foreach (Position p in _placed)
			{
				weights.AddNode(primary(p), 1);
			}

			int slice = weights.GetRandomNode(rand);

			var inslice = _placed.FindAll(p => primary(p) == slice);

			int gridGen;

			if(forward)
			{
				// Extends the chosen slice one cell past its lowest occupied coordinate. The other
				// branch extends past the highest.
				gridGen = inslice.Min(p => secondary(p)) - 1;
			}
			else
			{
				gridGen = inslice.Max(p => secondary(p)) + 1;
			}
			// Relative cells must stay strictly inside ±W/2, which is ±14 on the 29-wide grid.
			// Otherwise the call places nothing but still costs its 1.
			if(gridGen < _grid.W/2 && gridGen > -_grid.W/2)
			{
				Position pos;
				if (horizontalSlicing)
					pos = new Position(gridGen, slice);
				else
					pos = new Position(slice, gridGen);

				// All mirror copies share one piece type and image, so the shape stays symmetric
				// in both kind and look.
				EnemyWeighting enemyWeighting = _distPieces.GetRandomNode(floor, rand);
				ImageAsset img = util.Pick(rand, _images.Bag);
				

				foreach (var vTarget in Targets(pos, _flipHoriz, _flipVert))
				{
					// The bounds are widened only for cells that were actually placed. A copy that
					// lands on an occupied cell is skipped without cost.
					if (TryPlaceSubPiece(parent, _placed, added, vTarget, ref remainingDifficultyToDistribute, enemyWeighting, img))
					{
						if (topLeft != null && bottomRight != null)
						{
							if (vTarget.X < topLeft.X) topLeft.X = vTarget.X;
							if (vTarget.X > bottomRight.X) bottomRight.X = vTarget.X;

							if (vTarget.Y < topLeft.Y) topLeft.Y = vTarget.Y;
							if (vTarget.Y > bottomRight.Y) bottomRight.Y = vTarget.Y;
						}
					}
				}


			}

			remainingDifficultyToDistribute--;

			return remainingDifficultyToDistribute;
		}
		/// <summary>
		/// Yields the start cell and its mirror images. When X or Y is 0, a mirror equals the start
		/// cell, and TryPlaceSubPiece rejects it as occupied.
		/// </summary>
		IEnumerable<Position> Targets(Position start, bool flipHoriz, bool flipVertical)
		{
			yield return start;
			if (flipHoriz)
				yield return new Position(-start.X, start.Y);
			if (flipVertical)
				yield return new Position(start.X, -start.Y);
			if (flipHoriz && flipVertical)
				yield return new Position(-start.X, -start.Y);
		}
		VirtualPosition relativePos(Position pos, int dx, int dy)
		{
			return new VirtualPosition(pos.X + dx, pos.Y + dy);
		}
		/// <summary>
		/// Turns a position relative to the core into an absolute grid cell by adding the grid
		/// centre.
		/// </summary>
		Position getGridFromRelative(Position pos, Grid<MEnemy, Position, VirtualPosition> grid)
		{
			return new Position(grid.W / 2 + pos.X, grid.H / 2 + pos.Y);
		}
		/// <summary>
		/// Places one piece at a relative cell unless the grid cell is taken. It subtracts the
		/// piece's cost from the caller's budget through the ref parameter and records the cell in
		/// both placed and the grid.
		/// </summary>
		bool TryPlaceSubPiece(SGame game, List<Position> placed, List<SubPiece> added, Position pos, ref int difficulty, EnemyWeighting weight, ImageAsset img)
		{
			Position gridPos = getGridFromRelative(pos, _grid);

			if (_grid.GetSafe(gridPos) != null)
				return false;

			placed.Add(pos);

			difficulty -= weight.Difficulty;

			Vector2 offset = PosToVector(pos);

			SubPiece sp = weight.Spawner(game, this, offset, img);
			_grid.Set(gridPos, sp);
			// The piece faces outward from the core along its offset. Half of the off-axis
			// (diagonal) pieces get up to ±0.5 radian of random tilt.
			float fac = math.FacingDirection(offset);
			if (rand.Next(4) == 0)
				fac += math.fPI * 2;

			if (pos.X != 0 && pos.Y != 0 && rand.Next(2) == 0)
				fac += (float)(rand.NextDouble() - 0.5);
			sp._facing = fac;
			added.Add(sp);
			return true;
		}
		/// <summary>
		/// Measures the occupied grid area, core included. Example: cells spanning x 12..16 and y
		/// 13..15 give 1 + (2 + 4) / 2 = 4.
		/// </summary>
		public int GetRelativeGridSize()
		{
			int top = _grid.H;
			int left = _grid.W;
			int right = 0;
			int bottom = 0;

			foreach (var cell in _grid.AllCells())
			{
				if (cell.Item2!=null)
				{
					Position pos = cell.Item1;
					if (pos.Y < top)
						top = pos.Y;
					if (pos.Y > bottom)
						bottom = pos.Y;

					if (pos.X < left)
						left = pos.X;
					if (pos.X > right)
						right = pos.X;
				}
			}
			return 1+((bottom - top) + (right - left)) / 2;
		}

		/// <summary>
		/// Each grid cell is 32 world units, so relative cell (1,-2) becomes offset (32,-64).
		/// </summary>
		Vector2 PosToVector(Position pos)
		{
			return new Vector2(pos.X * 32, pos.Y * 32);
		}
		public override int GetScoreValue()
		{
			return 10;
		}
		/// <summary>
		/// Every tick each piece steers back toward its slot around the core. The core also fires
		/// its own aimed shot on every tick that is a multiple of 75.
		/// </summary>
		public override void Update(AnimationManager anim)
		{
			base.Update(anim);
			if (IsDead())
				return;

			_pieces.ForEach(p => p.Reposition());

			if (anim.Tick % 75 == 0)
				FireBullet();
		}
		/// <summary>
		/// Caps speed as an ellipse in the boss's local frame. The local X top speed is baseSpeed ×
		/// _speedDirRatio and the local Y top speed is baseSpeed / _speedDirRatio. Example: ratio
		/// 1.5 and base speed 2 give 3 along X and about 1.33 along Y. The capped vector replaces
		/// Delta only when it is shorter, so slower motion is kept as it is.
		/// </summary>
		protected override void _NormalizeDelta(float baseSpeed)
		{
			if (IsDead())
			{
				Delta = Vector2.Zero;
				return;
			}
			// A zero Delta is skipped because it has no direction to normalize.
			if(Delta.X!=0 || Delta.Y!=0)
			{
				Vector2 unrot = math.RotateAround(Delta, -Rotation);
				Vector2 speeds = new Vector2(_speedDirRatio, 1 / _speedDirRatio);
				Vector2 acum = unrot / speeds;

				acum.Normalize();

				acum *= speeds;
				acum *= baseSpeed;

				if (acum.LengthSquared() < Delta.LengthSquared())
				{
					Delta = math.RotateAround(acum, Rotation);
				}

			}
		}
		/// <summary>
		/// Each hit on the core gives the bullet's owning player 10 points before normal hit
		/// processing.
		/// </summary>
		protected override void onBulletHit(Bullet b, int actDmg)
		{
			MPlayer player = MSummon.GetRightfulOwner(b._owner);
			int value = GetScoreValue();
			if (value > 0)
				player.Config.Score += value;

			base.onBulletHit(b, actDmg);
		}
		/// <summary>
		/// Firing direction for pieces that use boss-relative aim. Away points from the core
		/// through the piece. SplitAngle turns pieces left of centre by −_fireAngle and pieces
		/// right of centre by +_fireAngle. Pieces on the centre column fire straight ahead.
		/// </summary>
		public float GetFireAngle(SubPiece pc)
		{
			switch (_fireDir)
			{
				case eFireDirection.Forward:
					return Rotation;
				case eFireDirection.Away:
					return math.FacingDirection(pc.Position - this.Position);
				case eFireDirection.SplitAngle:
					{
						float offset = pc._targetOffset.X;
						if (offset == 0)
							return Rotation;
						if (offset < 0)
							return Rotation - _fireAngle;
						return Rotation + _fireAngle;
					}
				default:
					return Rotation;
			}
		}
		#region stages
		/// <summary>
		/// Spawns a minion wave on the side track and keeps seeking on the main plan. Unless
		/// PsuedoRandom returns 10 or less out of 0..100, the wave uses one minion type chosen by
		/// the seed.
		/// </summary>
		void MinionWaveStage(AStoryboard plan, AStoryboard sideTrack, MActor player)
		{
			List<MEnemy> spawns = new List<MEnemy>();

			List<MEnemy.SpawnConstructorHandler> spawnTypes = new List<MEnemy.SpawnConstructorHandler>();
			
			spawnTypes.Add(MEnemy.Durdle.StaticConstructor);
			spawnTypes.Add(MEnemy.Crab.StaticConstructor);
			spawnTypes.Add(MEnemy.Arrow.StaticConstructor);
			spawnTypes.Add(MEnemy.Lazer.StaticConstructor);

			int floor = _game._floor;

			if (util.PsuedoRandom(_seedNumber, 0, 100) > 10)
			{
				int seed = util.PsuedoRandom(_seedNumber, 0, spawnTypes.Count);
				spawnTypes = new List<MEnemy.SpawnConstructorHandler>() { spawnTypes[seed] };
			}
			// Example: floor 25 gives 25/10 + 2 + (0 or 1), so 4 or 5 minions, capped by the
			// room's SpawnCount.
			int count = Math.Min(_game.Room.SpawnCount(), floor / 10 + 2 + g.rand.Next(2));
			for (int i = 0; i < count; i++)
			{
				Vector2 next = _game.Room.NextSpawn();
				MEnemy e = util.QuickPick(spawnTypes).Invoke(_game, next);
				sideTrack.BeginAt(1, new AAction(() => { _game.SummonEnemy(e); }));
				spawns.Add(e);
			}

			// Above floor 30 the boss stays invincible until every minion in this wave is dead.
			// The loop's cleanup handler lifts the invincibility.
			if (floor > 30)
			{
				SetInvincible(true);
				ALoop loop = new ALoop((int i) => { return !spawns.All(e => e.IsDead()); });
				loop.evAnimationCleanup += (IAnimation a)=>{SetInvincible(false);};
				sideTrack.BeginNow(loop);
			}

			SeekingState(plan, player);
		}
		/// <summary>
		/// Grows the boss mid-fight. Every 45 loop steps it adds another piece and its mirrors,
		/// until the budget of floor/4 is spent. New pieces start at the core's position and then
		/// slide to their slots. No bounds are passed, so min and max no longer change.
		/// </summary>
		void AddPiecesStage(AStoryboard plan, AStoryboard sideTrack, MActor player)
		{
			int difficulty = _game._floor / 4;

			ALoop loop = new ALoop((int i) =>
			{
				if (i % 45 == 0)
				{
					List<SubPiece> added = new List<SubPiece>();

					difficulty = CreateChildPiece(_game, difficulty, added);
					_pieces.AddRange(added);

					foreach (var piece in added)
					{
						piece.Position = Position;
						_game.AddEnemy(piece);
					}

					
				}
				return difficulty > 0;
			});

			plan.BeginNow(loop);
		}
		/// <summary>
		/// Gives a speed boost of 2.5 for 600 ticks. Above floor 18 the boss is also invincible for
		/// that time.
		/// </summary>
		void SpeedUpStage(AStoryboard plan, AStoryboard sideTrack, MActor player)
		{
			_maxSpeed = _baseMaxSpeed + 2.5f;
			if (_game._floor > 18)
				SetInvincible(true);

			ATimer evTimer = new ATimer(600, (a) => { _maxSpeed = _baseMaxSpeed;
				if (_game._floor > 18)
					SetInvincible(false);
			});

			sideTrack.BeginNow(evTimer);
		}
		/// <summary>
		/// Mortar barrage over the whole room. The static screen-effect lock lets only one boss run
		/// it at a time, and a second caller returns an empty plan. The lock is released in the
		/// plan's cleanup.
		/// </summary>
		void MortarStage(AStoryboard plan, AStoryboard sideTrack, MActor player)
		{
			if (!LockScreenEffect())
				return;

			if(_game._floor > 10)
			{
				SetInvincible(true);
				plan.evAnimationCleanup += (a) => { SetInvincible(false); };
			}

			plan.evAnimationCleanup += (a) => { UnlockScreenEffect(); };
			plan.Then(()=>{GSound.Play(GSound.Game.Alarm, 0.9f, -0.5f, SGame.GetPan(Position));});

			// Each wave is a list of room cells. Solid cells are removed, the order is reversed on
			// a seeded coin flip, and the list is split into about waveBreak chunks that fire one
			// after another.
			List<List<Position>> wavePattern = Mortar.GetWavePattern(_game.Room, _seedNumber).ToList();

			

			int fireDuration = util.PsuedoRandom(_seedNumber, 35, 50);
			int waveBreak = util.PsuedoRandom(_seedNumber, 1, 7);
			int crits = util.PsuedoRandom(_seedNumber, 1, 4);

			for (int i = 0; i < wavePattern.Count; i++)
			{
				var wave = wavePattern[i];
				wave.RemoveAll(p => _room.CollideCellSafe(p));

				if(util.PsuedoRandom(_seedNumber+1,0,2)==0)
					wave.Reverse();

				int chunkSize = Math.Max(wave.Count / waveBreak, 1);
				var chunkedWave = util.ChunkList(wave, chunkSize).ToList();

				for (int j = 0; j < chunkedWave.Count; j++)
				{
					int _j = j;
					// Chunks start after a 60-tick alarm lead-in, and waves are fireDuration
					// apart. Example: fireDuration 40, 3 chunks and crits 2 put wave 0's chunks at
					// ticks 60, 86 and 112, and wave 1 starts at 100.
					plan.ActionAt(60+fireDuration*i+ fireDuration*j/chunkedWave.Count* crits, () =>
					{
						GSound.Play(GSound.Game.Mortar, 0.5f, 0, SGame.GetPan(Position));
						for (int k = 0; k < chunkedWave[_j].Count; k++)
						{
							Position cell = chunkedWave[_j][k];
							Vector2 pos = _room.GridCenterToWorld(cell);

							_game.FireEnemyMortar(this, pos);
						}

					});
				}
			}

			if(_target!=null)
			plan.BeginAt(60,stateTurnToFacePlayer(_target,120));
		}
		#endregion
		#region misc states

		/// <summary>
		/// Shakes the boss's rotation to original + magnitude, then original − 2 × magnitude, 20 to
		/// 30 ticks each, and finally back to the original rotation. The magnitude is 10 to 25
		/// degrees.
		/// </summary>
		void RotateShiver(AStoryboard plan, MActor player)
		{
			int magnitude = util.PsuedoRandom(_seedNumber, 10, 25);
			int count = util.PsuedoRandom(_seedNumber, 1, 2);

			int frames = util.PsuedoRandom(_seedNumber, 20, 30);

			float original = Rotation;

			for (int i = 0; i < count; i++)
			{
				plan.Then(() => { Rotation = original + math.DegreesToRadians(magnitude); });
				plan.Then(new ATimer(frames));
				plan.Then(() => { Rotation = original +  math.DegreesToRadians(magnitude)*-2; });
				plan.Then(new ATimer(frames));
			}

			plan.Then(() => { Rotation = original; });
		}
		/// <summary>
		/// Scales every piece's offset by a factor from 1.05 to 2 for a few ticks. The plan's
		/// cleanup restores the offsets. If another behaviour holds the structure lock, it returns
		/// at once.
		/// </summary>
		void BreatheShiver(AStoryboard plan, MActor player)
		{
			float factor = util.PsuedoRandomF(_seedNumber, 1.05f, 2f);
			int magnitude = util.PsuedoRandom(_seedNumber, 4, 8);

			var restore =LockStructure();
			if (restore == null)
				return;
			plan.BeginAfter(new AAction(() =>
			{
				foreach (var kvp in restore)
				{
					kvp.Key._targetOffset = kvp.Value*factor;
				}
			}));
			plan.BeginAfter(new ATimer(magnitude));
			plan.evAnimationCleanup += (a) => { UnlockStrcuture(restore); };
		}
		#endregion
		#region specific states

		/// <summary>
		/// Above floor 15, half the time, a target more than 0.8π behind the boss makes the whole
		/// boss flip 180° at once. Offsets are negated while the rotation gains π, so each piece
		/// keeps the same world position. The grid and _placed are mirrored to match, so the new
		/// front faces the target.
		/// </summary>
		public override IAnimation stateTurnToFacePlayer(MActor player, int ticks)
		{
			if (player != null && _game._floor > 15 && g.rand.Next(2) == 0)
			{
				float dir = math.FacingDirection(player.Position - Position);
				if (Math.Abs(math.DiffBetweenDirections(Rotation, dir)) > math.fPI*0.8f)
				{
					foreach (var piece in _pieces)
					{
						piece._targetOffset.X = -piece._targetOffset.X;
						piece._targetOffset.Y = -piece._targetOffset.Y;
						piece._facing += math.fPI;
					}

					Position center = GetGridCenter();
					// Point-mirrors the grid through its centre. It visits every row above the
					// centre plus the centre row up to the centre cell, so each pair is swapped
					// exactly once.
					for (int y = 0; y <= center.Y; y++)
					{
						for (int x = 0; x < _grid.W; x++)
						{
							if (y == center.Y && x == center.X)
								break;

							int _y = center.Y - y + center.Y;
							int _x = center.X - x + center.X;

							var temp = _grid.Get(x, y);
							_grid.Set(new Position(x, y), _grid.Get(_x, _y));
							_grid.Set(new Position(_x, _y), temp);

						}
					}

					// _placed holds positions relative to the core, so they reflect through (0,0).
					foreach (Position pos in _placed)
					{
						pos.X = -pos.X;
						pos.Y = -pos.Y;
					}

					Rotation = Rotation + math.fPI;
				}
			}

			return base.stateTurnToFacePlayer(player, ticks);
		}
		/// <summary>
		/// Always asks the base class for a line-of-sight target and queues a SeekingState for the
		/// next plan.
		/// </summary>
		protected override MActor PickTarget(List<MActor> allies, bool lineOfSite = false)
		{
			_queuedAnims.Enqueue(SeekingState);
			return base.PickTarget(allies, true);
		}
		/// <summary>
		/// Builds the next plan in priority order: a queued one-shot state, then a due phase stage,
		/// then hidden-target handling, then a random behaviour from _behaviors.
		/// </summary>
		protected override IAnimation GetNextState(MActor player, List<MActor> allies)
		{
			_maxSpeed = _baseMaxSpeed;
			AStoryboard plan = new AStoryboard();

			if (_queuedAnims.Count > 0)
			{
				_queuedAnims.Dequeue()(plan,player);
			}
			else if ((float)HP / MaxHP() < 1f - (_currentPhase + 1) / (float)_phases)
			{
				BossStageHandle set = _stages.Dequeue();

				if(set!=null)
				{
					AStoryboard sideTrack = new AStoryboard();
					set(plan, sideTrack, player);
					// The stage's side track runs on its own in the animation manager, alongside
					// the main plan.
					Anim.AddAnimation(sideTrack);
				}
				_currentPhase++;
			}
			else if (!_game.Room.CanSee(Position, player.Position))
			{
				_targetHidingCount++;
				// After more than two hidden plans, there is a 1-in-6 chance per plan to teleport
				// or mortar. After more than five, the boss retargets. Otherwise it charges when
				// farther than 320 units (102400 is 320 squared) and strafes when closer.
				if (_targetHidingCount > 2 && g.rand.Next(6) == 0)
				{
					_targetHidingCount = 0;
					if (g.rand.Next(2) == 0)
						TeleportState(plan, player);
					else
						MortarState(plan, player);
				}
				else if (_targetHidingCount > 5)
				{
					_target = PickTarget(allies);
					_targetHidingCount = 0;
				}
				else if ((Position - player.Position).LengthSquared() > 102400f)
				{
					ChargeState(plan, player);
				}
				else
				{
					StrafeState(plan, player);
				}
			}
			else
			{
				_targetHidingCount = 0;
				BossStateHandle toRun = _behaviors.GetRandomNode(null);
				toRun(plan, player);
			}


			return plan;
		}
		/// <summary>
		/// Waits 16 ticks while turning to face the player. At tick 10 it schedules a sideways
		/// strafe of 70 to 109 ticks, flipping to the other side if the first direction is blocked.
		/// </summary>
		private void ChargeState(AStoryboard plan, MActor player)
		{
			plan.BeginAfter(new ATimer(16));
			plan.BeginNow(stateTurnToFacePlayer(player, 50));
			plan.ActionAt(10, () =>
			{
				int strafeT = rand.Next(70, 110);
				float strafeDist = strafeT * _maxSpeed;
				int direc = _lastStrafedLeft ? -1 : 1;
				float strafeRot = math.fPI / 2 * direc;

				strafeRot = WallSensorTest(strafeDist, 0, strafeRot, -strafeRot);

				plan.BeginAfter(stateStrafe(strafeT, strafeRot));
			});
		}
		/// <summary>
		/// Turns toward the player, flipping its usual strafe side one time in twelve. It tries
		/// that side, then the opposite side, then straight ahead, then straight back. Any result
		/// other than the first choice flips _lastStrafedLeft for next time.
		/// </summary>
		private void StrafeState(AStoryboard plan, MActor player)
		{
			plan.BeginAfter(new ATimer(10));
			plan.BeginAt(10, stateTurnToFacePlayer(player, 60));
			plan.ActionAt(10, () =>
			{
				float strafeRot = math.fPI / 2;
				if(g.rand.Next(12)==0)
					_lastStrafedLeft = !_lastStrafedLeft;
				if (_lastStrafedLeft)
					strafeRot = -strafeRot;

				int strafeT = rand.Next(50, 70);
				float strafeDist = strafeT * _maxSpeed;
				float initRot = strafeRot;

				strafeRot = WallSensorTest(strafeDist, strafeRot, -strafeRot, 0, math.fPI);
				if (strafeRot != initRot)
					_lastStrafedLeft = !_lastStrafedLeft;
				plan.BeginAt(10, stateStrafe(strafeT, strafeRot));
			});
		}

		/// <summary>
		/// Returns the first rotation, relative to the boss's facing, whose end point dist ahead
		/// can be seen from the current position. If none can be seen, it falls back to the first
		/// rotation given.
		/// </summary>
		float WallSensorTest(float dist, params float[] relativeRots)
		{
			foreach(var seg in relativeRots)
			{
				Vector2 dest = Position + math.DirectionToVector(seg+Rotation) * dist;
				if (_game.Room.CanSee(Position, dest))
					return seg;
			}
			return relativeRots[0];
		}

		/// <summary>
		/// Fires every piece weapon floor/5 + 2 times at 40-tick intervals while tracking the
		/// player. Example: floor 10 gives 4 volleys at ticks 40 to 160 and 200 ticks of turning.
		/// </summary>
		private void TurretState(AStoryboard plan, MActor player)
		{
			int count = _game._floor / 5 + 2;
			plan.BeginNow(stateTurnToFacePlayer(player,  40 * (count + 1)));
			for(int i = 1; i <= count; i++)
			{
				plan.BeginAt(40 * i, new AAction(() => { FireZeWeapon(); }));
			}


		}
		/// <summary>
		/// Same cadence as TurretState, but each volley also fires a large bullet from the core
		/// along its facing.
		/// </summary>
		void TurretBigBallState(AStoryboard plan, MActor player)
		{
			int count = _game._floor / 5 + 2;
			plan.BeginNow(stateTurnToFacePlayer(player, 40 * (count + 1)));
			for (int i = 1; i <= count; i++)
			{
				plan.BeginAt(40 * i, new AAction(() => {
				
					FireZeWeapon();

					Vector2 offset = Position + math.DirectionToVector(Rotation)*BulletCollisionRadius;
					_game.AddEnemyBullet(new Bullet.BigEnemy(this, offset, Rotation, Vector2.Zero, 9999, 1,1.5f));
				}
				
				));
			}

		}
		/// <summary>
		/// After a 120-tick turn-up, piece volleys fire every 40 ticks while the core adds a
		/// forward laser every tick. The laser's length grows as an InQuad step is added each tick.
		/// Every fourth beam is created as a dummy.
		/// </summary>
		void TurretLaser(AStoryboard plan, MActor player)
		{
			int count = _game._floor / 5 + 2;
			int startUp = 120;
			plan.BeginNow(stateTurnToFacePlayer(player, 120));

			for (int i = 1; i <= count; i++)
			{
				plan.BeginAt(startUp+40 * i, new AAction(() => { FireZeWeapon(); }));
			}

			float range = 1;
			plan.BeginAt(startUp, new AFor(40*count, (int i)=> {
				Vector2 offset = Position + math.DirectionToVector(Rotation) * BulletCollisionRadius;
				bool dummy = i % 4 == 0;
				range += ease.InQuad(1, 16, i, 180);
				_game.AddEnemyBullet(new Bullet.Laser(this, offset, Rotation, 1, range, false, TWeapon.eCritModifier.ExtraDamage, dummy));
			}));
		}
		/// <summary>
		/// Drops one to four lines of mortar strikes, capped at floor/3, which means none below
		/// floor 3. Lines are 60 ticks apart. Each line is centred on the current target and turned
		/// a seeded multiple of 90° from the boss-to-target direction. Strikes land every 4 ticks
		/// from one end of the line to the other.
		/// </summary>
		void MortarState(AStoryboard plan, MActor player)
		{
			int count = util.PsuedoRandom(_seedNumber+1,1,5);
			if (count > _game._floor / 3)
				count = _game._floor / 3;

			for (int m = 0; m < count; m++)
			{
				int phase = m * 60;
				plan.ActionAt(phase, () =>
				{
					int strikes = util.PsuedoRandom(_seedNumber+2, 3, 6);
					int crossDist = util.PsuedoRandom(_seedNumber+3, 32, 64);

					Vector2 center = _target.Position;
					float dir = math.FacingDirection(Position, center);
					float rot = util.PsuedoRandom(_seedNumber+1, 0, 4)*math.fPI/2+dir;
					// Example: 4 strikes spaced 40 apart give half = 80, so the strikes run from
					// −80 to +80 along the turned axis.
					int half = (crossDist * strikes) / 2;

					Vector2 vector1 = math.RotateAround(new Vector2(0, -half), rot) + center;
					Vector2 vector2 = math.RotateAround(new Vector2(0, +half), rot) + center;

					for (int i = 0; i < strikes; i++)
					{
						Vector2 pos = ease.Ease2D(ease.Linear, vector1, vector2, i, strikes - 1);

						plan.BeginAt(i * 4 + phase, new AAction(() =>
						{
							GSound.Play(GSound.Game.Mortar,0.5f,0,SGame.GetPan(Position));
							_game.FireEnemyMortar(this, pos);
						}));
					}


				});
			}
		}
		/// <summary>
		/// Fires repeat rings of evenly spaced shots, spaced runup ticks apart after a 60-tick
		/// charge. Each ring is turned a little more, up to offsetDegrees by the last ring. Piece
		/// weapons stay cold until the plan's cleanup.
		/// </summary>
		private void PatternWaves(AStoryboard plan, MActor player)
		{
			_weaponsHot = false;
			plan.evAnimationCleanup += (a) => { _weaponsHot = true; };

			int repeat = util.PsuedoRandom(_seedNumber,6,10);
			int bullets = util.PsuedoRandom(_seedNumber, 20, 35);
			int offsetDegrees = util.PsuedoRandom(_seedNumber, 0, 9) * 10;

			int startUp = 60;

			GSound.Play(GSound.Game.Charge, 1,-0.5f,SGame.GetPan(Position));

			int runup = util.PsuedoRandom(_seedNumber, 30, 60);

			for (int i = 1; i <= repeat; i++)
			{
				int wave = i;
				plan.BeginAt(runup*i+startUp, new AAction(() =>
				{

					float rota = math.DegreesToRadians(ease.Linear(0, offsetDegrees, wave, repeat));
					for (int j = 0; j < bullets; j++)
					{
						GSound.Play(GSound.Weapon.Default, 0.4f, 0, SGame.GetPan(Position));


						float rot = ease.Linear(0, (float)(Math.PI * 2), j, bullets)+rota;

						_game.AddEnemyBullet(new Bullet.EnemyShot(this, Position + math.DirectionToVector(rot) * BulletCollisionRadius, rot,
							PrevDelta, 9999, 1, 2.5f, false, TWeapon.eCritModifier.ExtraDamage));
						
					}
				}));
			}

			plan.BeginAfter(new ATimer(30));
		}
		/// <summary>
		/// Fires one shot per step in a turning spiral. dAngle uses integer division, so 25 bullets
		/// step 14° each and cover 350° per lap. The spiral does repeat × bullets steps in total.
		/// </summary>
		private void PatternSpiral(AStoryboard plan, MActor player)
		{
			_weaponsHot = false;
			plan.evAnimationCleanup += (a) => { _weaponsHot = true; };

			int repeat = util.PsuedoRandom(_seedNumber, 3, 4);
			int bullets = util.PsuedoRandom(_seedNumber, 20, 35);
			float angle = util.PsuedoRandom(_seedNumber, 0, 36)*10;
			float dAngle = math.DegreesToRadians(360 / bullets);

			int total = repeat * bullets;

			GSound.Play(GSound.Game.Charge, 1, 0, SGame.GetPan(Position));

			plan.BeginAt(60, new AFor(total, (int i) =>
			{

				angle += dAngle;

				_game.AddEnemyBullet(new Bullet.EnemyShot(this, Position + math.DirectionToVector(angle) * BulletCollisionRadius, angle,
					PrevDelta, 9999, 1, 2.5f, false, TWeapon.eCritModifier.ExtraDamage));

			}));

			plan.BeginAfter(new ATimer(30));
		}
		/// <summary>
		/// For 100 steps, spray-capable pieces fire every 6 steps while the left and right halves
		/// swing apart from −20° to 120° through GetFireAngle. The cleanup handler returns to
		/// forward fire.
		/// </summary>
		private void SplitSprayState(AStoryboard plan, MActor player)
		{
			plan.BeginNow(stateTurnToFacePlayer(player, 150));

			int dur = 100;
			int offset = 40;
			plan.ActionAt(offset, () => { _fireDir = eFireDirection.SplitAngle; });
			plan.BeginAt(offset, new AFor(dur, (int i) =>
			{
				_fireAngle = ease.Linear(math.DegreesToRadians(-20), math.DegreesToRadians(120), i, dur);

				if (i % 6 == 0)
					FireZeWeapon(true);

			}));

			plan.evAnimationCleanup += (a) => { _fireAngle = 0; _fireDir = eFireDirection.Forward; };
		}
		/// <summary>
		/// Marks both the current spot and a spawn point behind the player for 90 ticks, teleports
		/// there, turns briefly, waits 120 ticks and then fires all weapons.
		/// </summary>
		private void TeleportState(AStoryboard plan, MActor player)
		{
			Vector2 pos = _game.GetSpawnBehind(player.Position, Rotation);
			plan.ActionAt(0, () =>
			{
				_game.TelegraphTeleport(Position, 90);
			});
			plan.ActionAt(0, () =>
			{
				_game.TelegraphTeleport(pos, 90);
			});
			plan.BeginAt(90, new AAction(() =>
			{
				_game.Teleport(this, pos);
			}));
			plan.BeginAt(90, stateTurnToFacePlayer(player, 10));
			plan.BeginAt(90, new ATimer(120));

			plan.BeginAfter(new AAction(() =>
			{
				FireZeWeapon();
			}));
		}

		/// <summary>
		/// Sways 20 to 39 degrees to one side and then to the same angle on the other side. Both
		/// targets are computed from the rotation at the moment the plan is built.
		/// </summary>
		private void SeekingState(AStoryboard plan, MActor player)
		{
			float mag = 20+g.rand.Next(20);
			mag = math.DegreesToRadians(mag);
			if (g.rand.Next(1) == 0)
				mag = -mag;
			plan.BeginNow(stateTurnToFace(Rotation + mag, 30));
			plan.BeginAfter(new ATimer(20));
			plan.BeginAfter(stateTurnToFace(Rotation - mag, 60));
			plan.BeginAfter(new ATimer(20));
		}

		/// <summary>
		/// Arranges all pieces on a ring, then spins the boss half a turn over 120 ticks. Meanwhile
		/// spray-capable pieces fire outward every 5 steps at speed 6, without colliding with the
		/// other pieces.
		/// </summary>
		private void WagonWheelState(AStoryboard plan, MActor player)
		{
			var restore = LockStructure();
			if (restore == null)
				return;

			plan.evAnimationCleanup += (a) => 
			{
				_maxSpeed = _baseMaxSpeed;
				UnlockStrcuture(restore);
				_collidesWithSubpieces = true;
				_fireDir = eFireDirection.Forward;
			};
			
			plan.BeginAfter(new ATimer(16));

			plan.BeginAfter(new AAction(() => 
			{
				_maxSpeed = 6f;
				_collidesWithSubpieces = false;
				_fireDir = eFireDirection.Away;
			}));

			if (_game._floor > 15)
			{
				plan.BeginAfter(new AAction(() => { SetInvincible(true); }));
				plan.evAnimationCleanup += (a) => { SetInvincible(false); };
			}

			List<SubPiece> pieces = util.CopyList(_pieces);

			// The ring gives each piece about 35 units of circumference. Example: 12 pieces give a
			// radius near 66.8.
			float radius = 35 * pieces.Count / (float)(Math.PI * 2);
			// Pieces sorted by offset Y, then by distance from the centre column, are matched to
			// ring slots sorted by Y. Each piece therefore moves to a slot at a similar height.
			pieces.Sort((a, b) => 
			{
				int cmp = a._targetOffset.Y.CompareTo(b._targetOffset.Y);
				if (cmp != 0)
					return cmp;
				return Math.Abs(a._targetOffset.X).CompareTo(Math.Abs(b._targetOffset.X));
			});

			List<Vector2> targets = new List<Vector2>();

			
			for (int i = 0; i < pieces.Count; i++)
			{
				var dir = ease.Linear(0, 2 * math.fPI, i, pieces.Count);
				targets.Add(math.DirectionToVector(dir) * radius);
			}

			targets.Sort((a, b) => a.Y.CompareTo(b.Y));
			plan.ActionAt(16, () => 
			{
				for (int i = 0; i < pieces.Count; i++)
				{
					pieces[i]._targetOffset = targets[i];
				}
			});


			int dur = 120;
			float startRot = this.Rotation;
			int sign = g.rand.Next(2) == 0 ? 1 : -1;
			plan.BeginAt(180, new AFor(dur, (int i) => 
			{
				Rotation = startRot + ease.Linear(0, math.fPI * sign, i, dur);
				if(i%5==0)
					FireZeWeapon(true);
			}));

			
		}
		/// <summary>
		/// Turns to the player, backs off 16 ticks, then charges at speed 6 for 100 ticks after
		/// three alarm beeps. Bosses with base difficulty above 20 are invincible during the
		/// charge.
		/// </summary>
		private void BullChargeState(AStoryboard plan, MActor player)
		{
			plan.evAnimationCleanup += (a) => { _maxSpeed = _baseMaxSpeed; };
			plan.BeginAfter(new ATimer(16));
			plan.BeginAfter(stateTurnToFacePlayer(player, 50));
			plan.BeginAfter(stateRetreat(16));
			plan.BeginAfter(new AAction(() =>
			{
				_maxSpeed = 6f;
			}));

			Action warnBeep = () => 
			{
				GSound.Play(GSound.Game.Alarm, 0.9f, 0, SGame.GetPan(Position));
			};
			plan.ActionAt(15 * 2, warnBeep);
			plan.ActionAt(55, warnBeep);
			plan.ActionAt(70, warnBeep);

			if (_baseDifficulty > 20)
			{
				plan.BeginAfter(new AAction(() => { SetInvincible(true); }));
				plan.evAnimationCleanup += (a) => { SetInvincible(false); };
			}

			plan.BeginAfter(new ATimer(90));

			plan.BeginAfter(stateAdvance(100));
		}
		

		/// <summary>
		/// Pulls every piece to half its offset for 60 ticks, then throws them out to 20 times
		/// their offset for 120 ticks. The shared helper handles locking, speed and restoring the
		/// offsets.
		/// </summary>
		void ExplodeOutState(AStoryboard plan, MActor player)
		{
			var restore = LockStructure();
			if (restore == null)
				return;

			AStoryboard frag = new AStoryboard();
			frag.BeginAfter(new AAction(() => 
			{
				foreach (var kvp in restore)
				{
					kvp.Key._targetOffset = kvp.Value * 0.5f;
				}
			}));
			frag.BeginAfter(new ATimer(60));
			frag.BeginAfter(new AAction(() =>
			{
				foreach (var kvp in restore)
				{
					kvp.Key._targetOffset = kvp.Value * 20f;
				}
			}));
			frag.BeginAfter(new ATimer(120));

			UngulateStateHelper(plan, player, restore, frag);
			
		}
		/// <summary>
		/// Spins the locked structure for 360 steps. The rotation and the pull-in factor of every
		/// snapshot offset are derived from the eased step.
		/// </summary>
		void TornadoState(AStoryboard plan, MActor player)
		{
			int durr = 360;
			var restore = LockStructure();
			if (restore == null)
				return;

			AFor frag = new AFor(durr, (i)=> 
			{
				// Time is eased so the spin speeds up. realPos reaches durr by step 240 and stays
				// there for the last steps. Radius follows 1 − sine, so
				// pieces pull in and spread out.
				int realPos = (int)ease.InQuad(0,durr,i,240);
				float rot = math.DegreesToRadians(realPos*2);
				float mag = 1 - cycle.Sine(.5f,realPos, durr/2);
				foreach (var kvp in restore)
				{
					kvp.Key._targetOffset = math.RotateAroundPoint(Vector2.Zero,kvp.Value, rot)*mag;
				}
			});

			UngulateStateHelper(plan, player, restore, frag,10);
		}

		/// <summary>
		/// Gathers the pieces to half their offset, then punches four times, alternating sides. The
		/// punching side's offsets are moved 640 units along −Y while the other side pulls in.
		/// Pieces on the centre column only take part in the opening pull-in.
		/// </summary>
		void PunchState(AStoryboard plan, MActor player)
		{
			var restore = LockStructure();
			if (restore == null)
				return;

			var right = restore.Where(pair => pair.Value.X > 0);
			var left = restore.Where(pair => pair.Value.X < 0);

			AStoryboard main = new AStoryboard();
			main.BeginAfter(new AAction(() =>
			{
				foreach (var kvp in restore)
				{
					kvp.Key._targetOffset = kvp.Value * 0.5f;
				}
			}));
			main.BeginAfter(new ATimer(30));

			void punchWith(IEnumerable<KeyValuePair<SubPiece, Vector2>> punch, IEnumerable<KeyValuePair<SubPiece, Vector2>> retract)
			{
				main.BeginAfter(new AAction(() =>
				{
					foreach (var kvp in retract)
					{
						kvp.Key._targetOffset = kvp.Value * 0.5f;
					}
				}));
				main.BeginAfter(stateTurnToFacePlayer(player, 30));
				main.BeginAfter(new AAction(() =>
				{
					foreach (var kvp in punch)
					{
						kvp.Key._targetOffset = kvp.Value + new Vector2(0, -640);
					}
				}));
				main.BeginAfter(new ATimer(50));
			}

			for (int i = 0; i < 2; i++)
			{
				punchWith(right, left);
				punchWith(left, right);
			}

			UngulateStateHelper(plan, player, restore, main,10);
		}
		#endregion
		#region utilities
		/// <summary>
		/// Snapshots every piece's current target offset and takes the structure lock. It returns
		/// null, and the caller must back out, when another behaviour already holds the lock.
		/// </summary>
		Dictionary<SubPiece, Vector2> LockStructure()
		{
			if (_structureLock)
				return null;

			_structureLock = true;

			Dictionary<SubPiece, Vector2> ret = new Dictionary<SubPiece, Vector2>();

			foreach (var p in _pieces)
			{
				ret.Add(p, p._targetOffset);
			}
			


			return ret;
		}
		/// <summary>
		/// Restores the snapshot offsets and clears the lock. Calling it twice with the same
		/// snapshot leaves the same result.
		/// </summary>
		void UnlockStrcuture(Dictionary<SubPiece, Vector2> restore)
		{
			_structureLock = false;
			foreach (var kvp in restore)
			{
				kvp.Key._targetOffset = kvp.Value;
			}
		}
		/// <summary>
		/// Static, so the lock is shared by every boss instance.
		/// </summary>
		static bool _lockScreenEffect = false;
		static bool LockScreenEffect()
		{
			if (_lockScreenEffect)
				return false;
			_lockScreenEffect = true;
			return true;
		}

		static void UnlockScreenEffect()
		{
			_lockScreenEffect = false;
		}
		/// <summary>
		/// Shared frame for structural attacks. Structural moves run at speed 6 without colliding
		/// with other pieces, preceded by three alarm beeps at ticks 0, 25 and 50. The shape is
		/// restored right after the main motion and again in cleanup, which also releases the lock
		/// if the plan is cut short. diffDelta lowers the difficulty thresholds and shortens the
		/// tail.
		/// </summary>
		void UngulateStateHelper(AStoryboard plan, MActor player, Dictionary<SubPiece, Vector2> restore, IAnimation mainMotion, int diffDelta = 0)
		{
			plan.evAnimationCleanup += (a) => 
			{
				UnlockStrcuture(restore);
				_maxSpeed = _baseMaxSpeed;
				_collidesWithSubpieces = true;		
			};

			// Example: with diffDelta 10, weapons stay cold when base difficulty is below 30,
			// invincibility applies above 10, and the closing wait is 70 ticks.
			if (_baseDifficulty < 40-diffDelta)
			{
				_weaponsHot = false;
				plan.evAnimationCleanup += (a) => { _weaponsHot = true; };
			}

			plan.BeginAfter(new ATimer(16));

			plan.BeginAfter(new AAction(() => 
			{
				_maxSpeed = 6f;
				_collidesWithSubpieces = false;
			}));

			if (_baseDifficulty > 15 - diffDelta/2)
			{
				plan.BeginAfter(new AAction(() => { SetInvincible(true); }));
				plan.evAnimationCleanup += (a) => { SetInvincible(false); };
			}

			plan.BeginAfter(mainMotion);

			plan.BeginAfter(new AAction(() => 
			{
				UnlockStrcuture(restore);
			}));

			plan.BeginAfter(new ATimer(120-diffDelta*5));

			Action warnBeep = () =>
			{
				GSound.Play(GSound.Game.Alarm, 0.9f, 0, SGame.GetPan(Position));
			};
			plan.ActionAt(0,warnBeep);
			plan.ActionAt(25, warnBeep);
			plan.ActionAt(50, warnBeep);
		}
		#endregion
		#region async behaviors
		protected override bool CollidesWithFriends { get => _collidesWithSubpieces; }
		/// <summary>
		/// Wraps an async routine as a state handler by adding it to the plan as an AAsync
		/// animation. The routine receives a cancellation source through which its moves can be
		/// stopped.
		/// </summary>
		BossStateHandle StateAsync(Func<CancellationTokenSource, Task> func)
		{
			BossStateHandle ret = (plan, player) => 
			{
				var async = new AAsync(func);
				plan.BeginAfter(async);
			};

			return ret;
		}
		/// <summary>
		/// Moves to the nearest waypoint, then makes two or three short runs of one or two
		/// waypoints each along the waypoint ring, reversing direction after every run. A waypoint
		/// out of sight reverses early, and a failed or cancelled move ends the routine.
		/// </summary>
		async Task AsyncRailStrafe(CancellationTokenSource tcs)
		{
			Position next = _room.FindNearbyWaypoint(Position);
			if (next == null)
				return;

			Vector2 vec = _room.GridCenterToWorld(next);

			await AsyncRotate(tcs, math.FacingDirection(Position, vec));
			if (!await AsyncMoveToPoint(tcs, next))
				return;

			int distPerRun = rand.Next(2) + 1;
			int runs = rand.Next(2) + 2;
			bool clockwise = util.QuickPick(true, false);

			for (int i = 0; i < runs; i++)
			{
				for (int j = 0; j < distPerRun; j++)
				{
					next =_room.GetNextWaypoint(next, clockwise);
					vec = _room.GridCenterToWorld(next);

					if (!_room.CanSee(Position, vec))
					{
						clockwise = !clockwise;
						break;
					}

					float rot = CalcInwardRailFacing(vec, clockwise);

					
					await AsyncRotate(tcs, rot);
					if (!await AsyncMoveToPoint(tcs, next))
						return;
				}
				clockwise = !clockwise;
			}


		}
		/// <summary>
		/// Runs a full lap and then restores the base speed, however the lap ended.
		/// </summary>
		async Task AsyncRailLap(CancellationTokenSource tcs)
		{
			await _AsyncRailLap(tcs);
			_maxSpeed =_baseMaxSpeed;
		}
		/// <summary>
		/// Moves to the nearest waypoint and circles the ring at +2.5 speed until it is back at
		/// that waypoint. The stop check compares references, so the lap ends only if
		/// GetNextWaypoint hands back that same instance. A second blocked waypoint ends the lap
		/// early.
		/// </summary>
		async Task _AsyncRailLap(CancellationTokenSource tcs)
		{
			Position next = _room.FindNearbyWaypoint(Position);
			if (next == null)
				return;
			Position start = next;
			Vector2 vec = _room.GridCenterToWorld(next);

			await AsyncRotate(tcs, math.FacingDirection(Position, vec));
			if (!await AsyncMoveToPoint(tcs, next))
				return;
			_maxSpeed = _baseMaxSpeed+2.5f;

			bool clockwise = util.QuickPick(true, false);
			bool hitWall = false;
			do
			{
				next = _room.GetNextWaypoint(next, clockwise);
				vec = _room.GridCenterToWorld(next);

				if (!_room.CanSee(Position, vec))
				{
					if (hitWall)
						return;

					clockwise = !clockwise;
					hitWall = true;

				}

				float rot = CalcInwardRailFacing(vec, clockwise);
				
				await AsyncRotate(tcs, rot);
				if (!await AsyncMoveToPoint(tcs, next))
					return;

			} while ((object)next != (object)start);
		}

		/// <summary>
		/// Faces 90° off the line to the next waypoint, with the sign chosen by the travel
		/// direction.
		/// </summary>
		float CalcInwardRailFacing(Vector2 target, bool clockwise)
		{
			return math.FacingDirection(Position, target) + math.fPI / 2 * (clockwise ? 1 : -1);
		}

		/// <summary>
		/// Turns at about 20 ticks per radian. Example: a quarter turn (1.571 radians) takes
		/// (int)31.4 + 1 = 32 steps. Cancellation freezes the turn but still lets the animation
		/// finish.
		/// </summary>
		async Task AsyncRotate(CancellationTokenSource tcs, float target)
		{
			if (IsDead())
				return;

			float dist = Math.Abs(math.DiffBetweenDirections(Rotation, target));
			int dur = (int)(dist * 20)+1;

			float init = Rotation;

			AFor spin = new AFor(dur, (int i) =>
			{
				if (tcs.IsCancellationRequested)
					return;
				Rotation = math.FaceTowards(init, target, i, dur);
			});

			await Anim.AsyncRunWaitForAnimations(spin);
		}

		/// <summary>
		/// Steers straight at the waypoint every step until within 8 units (64 is 8 squared). The
		/// line-of-sight check runs only on every tenth step, and losing sight counts as failure.
		/// The result is also false if cancellation was requested.
		/// </summary>
		async Task<bool> AsyncMoveToPoint(CancellationTokenSource tcs, Position pos)
		{
			bool success = true;
			ALoop move = new ALoop((int i) =>
			{
				if (tcs.IsCancellationRequested)
					return false;

				Vector2 vec = _room.GridCenterToWorld(pos);
				Delta = vec - Position;
				if (Delta.LengthSquared() < 64)
					return false;

				if (i % 10 == 0 && !_game.Room.CanSee(Position, vec))
				{
					success = false;
					return false;
				}

				return true;
			});

			await Anim.AsyncRunWaitForAnimations(move);
			return success && !tcs.IsCancellationRequested;
		}
		#endregion
		#region fire behaviors
		/// <summary>
		/// The core's own aimed shot needs a target and a live core that is not stunned.
		/// _weaponsHot is not checked here.
		/// </summary>
		protected virtual bool CanFire()
		{
			if (_target == null)
				return false;

			if (Stunned)
				return false;

			if (IsDead())
				return false;

			 return true;
		}
		
		protected override void FireBullet()
		{
			if (!CanFire())
				return;

			GSound.Play(GSound.Weapon.Default, 0.2f, 0, SGame.GetPan(Position));

			float rot = math.FacingDirection(_target.Position - Position);
			_game.AddEnemyBullet(new Bullet.EnemyShot(this, Position + math.DirectionToVector(rot) * BulletCollisionRadius, rot,
				PrevDelta, 9999, 1, 2.5f, false, TWeapon.eCritModifier.ExtraDamage));
		}
		/// <summary>
		/// Triggers every piece's BossFire while weapons are hot. When checkSprayAndPray is true,
		/// only pieces that return true from CanSprayAndPray fire.
		/// </summary>
		public void FireZeWeapon(bool checkSprayAndPray = false)
		{
			if (!_weaponsHot)
				return;

			_pieces.ForEach((pc) => 
			{
				if (!checkSprayAndPray || pc.CanSprayAndPray())
					pc.BossFire();
			});
		}

		/// <summary>
		/// Returns early when the state does not change. This keeps repeated cleanup calls from
		/// restarting the colour fade on every piece.
		/// </summary>
		public void SetInvincible(bool invincible)
		{
			if (_invincible == invincible)
				return;
			_invincible = invincible;

			_pieces.ForEach(p => p.BossInvincibilityChanged(invincible, clrInvincible));
		}
		#endregion
		
		#region relayStats
		/// <summary>
		/// Damage that arrives through a piece reaches the core without the ×3 applied to hits on
		/// the core itself.
		/// </summary>
		public int SubPieceDamaged(int amount)
		{
			return base.Damage(amount);
		}

		/// <summary>
		/// Direct hits on the core count three times. Example: 10 damage removes 30 HP.
		/// </summary>
		public override int Damage(int amount)
		{
			return base.Damage(amount*3);
		}
		protected override int DamageMultiplier()
		{
			return 1;
		}
		#endregion
		#region overrides
		
		public event Action<MBoss> evOnCleanup;

		/// <summary>
		/// Stops all activity and makes the boss invincible, then plays a death sequence. Pieces
		/// explode one after another in the reversed order of a queue keyed by squared distance
		/// from the core. Then come three pairs of small blasts around the core and a final large
		/// blast. evOnCleanup fires with that last blast, and _cleanup is set 10 ticks later.
		/// </summary>
		public override void OnDead()
		{
			CancelAnimation(null);
			SetInvincible(true);

			Delta = Vector2.Zero;
			PrevDelta = Vector2.Zero;
			_weaponsHot = false;
			_game.OnBossDeath(this);
			AStoryboard dieOut = new AStoryboard();

			GameLib.PriorityQueue<float, SubPiece> pq = new GameLib.PriorityQueue<float, SubPiece>();
			// Spacing between piece explosions. Example: 10 pieces give 20 frames, and 50 pieces
			// give 4, which is raised to 5.
			int frames = math.Clamp(200 / _pieces.Count, 5, 25);
			int dt = 0;
			foreach (SubPiece sp in _pieces)
			{
				Vector2 d = sp.Position - Position;
				pq.Enqueue(d.LengthSquared(), sp);
				sp.OnDead();
			}

			foreach (var piece in pq.DequeueAll().Reverse())
			{
				dieOut.ActionAt(dt, () => { _game.CreateExplosion(piece.Position, 40); });
				dieOut.ActionAt(dt+frames/2,()=> { piece.Cleanup(); });
				dt += frames;
			}


			var frand = new Func<float>(() => { return g.rand.Next(64) - 32; });
			for (int i = 0; i < 3; i++)
			{
				dieOut.ActionAt(dt, () => { _game.CreateExplosion(Position + new Vector2(frand(), frand()), 32); });
				dieOut.ActionAt(dt+10, () => { _game.CreateExplosion(Position + new Vector2(frand(), frand()), 32); });
				dt += 20;
			}
			dt = dt + 45;
			dieOut.ActionAt(dt, () => { _game.CreateExplosion(Position, 64); });
			dieOut.ActionAt(dt+10, () => { _cleanup = true; });
			dieOut.ActionAt(dt, () => { evOnCleanup?.Invoke(this); });
			_game.WorldAnimator.AddAnimation(dieOut);
		}
		
		bool _cleanup;
		public override bool ReadyForCleanup()
		{
			return _cleanup;
		}
		protected override void onDamaged()
		{
			if(!IsDead())
				GSound.Play(GSound.Game.EnemyHit);
		}
		public override int GetInvulnFrames()
		{
			return 0;
		}
		public override float GetMaxSpeed()
		{
			return _maxSpeed;
		}
		#endregion
		#region accessors
		public override int MaxHP()
		{
			return _maxHP;
		}
		public override ImageAsset GetImage()
		{
			return imgCenter;
		}
		#endregion

		/// <summary>
		/// Adds the core together with all of its current pieces to the game in one call.
		/// </summary>
		public void Summon(SGame game)
		{
			List<MEnemy> lst = new List<MEnemy>();
			lst.AddRange(_pieces);
			game.SummonEnemy(this, lst);
		}


		#region subtypes
		#region spawn util
		[AutoInitialize(AutoInitialize.eLoadBy.stBeginGameResource)]
		public static FolderAssetBag<ImageAsset> _images = new FolderAssetBag<ImageAsset>("enemy/boss", ImageAsset.StaticConstructor, "xnb");
		/// <summary>
		/// Pairs a piece's budget cost with a factory that builds it at a given offset for a given
		/// boss.
		/// </summary>
		class EnemyWeighting
		{
			public delegate SubPiece SubSpawnHandler(SGame game, MBoss boss, Vector2 offset, ImageAsset img);

			public int Difficulty;
			public SubSpawnHandler Spawner;

			public EnemyWeighting(int difficulty, SubSpawnHandler spawn)
			{
				Difficulty = difficulty;
				Spawner = spawn;
			}
		}
		#endregion
		/// <summary>
		/// A child of the boss that steers every tick to its offset, turned by the boss's rotation.
		/// It passes its damage to the boss and copies the boss's HP.
		/// </summary>
		public class SubPiece : MEnemy
		{
			/// <summary>
			/// Offset from the core in the boss's local frame. Structural behaviours overwrite it,
			/// and UnlockStrcuture restores it.
			/// </summary>
			public Vector2 _targetOffset;
			ImageAsset _img;
			/// <summary>
			/// Added to the boss's rotation in Reposition to give the piece's own rotation.
			/// </summary>
			internal float _facing;
			protected MBoss _boss;

			/// <summary>
			/// Builds up with damage taken, capped at 120, and counts down every other tick while
			/// the boss is vulnerable. Past a threshold the piece hardens and stops passing damage
			/// on.
			/// </summary>
			private int _hardenedCountdown;
			Color _actualColor = Color.White;
			protected bool _hardened;
			IAnimation _animColorChange;
			
			bool _destroyed;

			public SubPiece(SGame game, MBoss parent, Vector2 offset, ImageAsset img) 
				: base(game, Vector2.Zero, 8f, 12f)
			{
				_targetOffset = offset;
				_img = img;
				_boss = parent;
				_actualColor = GetBaseColor();
			}
			public override int MaxHP()
			{
				if(_boss == null)
					return 5;
				return _boss.MaxHP();
			}

			public void Cleanup()
			{
				_destroyed = true;
			}
			public override bool ReadyForCleanup()
			{
				return _destroyed;
			}
			public virtual bool CanSprayAndPray()
			{
				return false;
			}
			/// <summary>
			/// Scales damage by DamageMultiplier, then passes it to the boss unless the piece is
			/// hardened or the boss is invincible. A WeakSpot passes damage even while the boss is
			/// invincible.
			/// </summary>
			public override int Damage(int amount)
			{
				//damage multiplier
				int actual = amount * DamageMultiplier();
				int dealt = 0;

				_hardenedCountdown += actual;
				if (_hardenedCountdown > 120)
					_hardenedCountdown = 120;

				if (!_hardened && (!_boss._invincible || this is WeakSpot))
				{
					dealt = _boss.SubPieceDamaged(actual);
					// The hardening threshold is _baseDifficulty/8 + 10. Example: base difficulty
					// 20 hardens a piece once its counter passes 12.
					if (_hardenedCountdown > _boss._baseDifficulty / 8 + 10)
					{
						_hardened = true;
						SetColor(_boss.clrInvincible);
					}
				}

				// Copies the boss's HP after every hit, so every piece shows the shared pool.
				HP = _boss.HP;
				return dealt;
			}
			/// <summary>
			/// A hardened piece or an invincible boss makes the multiplier 0.
			/// </summary>
			protected override int DamageMultiplier()
			{
				if(_hardened || _boss._invincible)
				{
					return 0;
				}
				return base.DamageMultiplier();
			}

			public void BossInvincibilityChanged(bool invincible, Color clrInv)
			{
				if(invincible)
				{
					SetColor(clrInv);
				}
				else
				{
					SetColor(GetBaseColor());
				}
			}

			/// <summary>
			/// Fades from the current colour to the new one over 10 ticks. Any fade still running
			/// is replaced through the global animation manager.
			/// </summary>
			void SetColor(Color color)
			{
				Color temp = _actualColor;
				int time = 10;

				AFor move = new AFor(time, (i) =>
				{
					_actualColor = math.Fade(temp, color, i, time);
				});

				_animColorChange = AnimationManager.Global.ReplaceAnimation(_animColorChange, move);
			}

			bool _colliding;
			int _collideCountdown = 180;
			/// <summary>
			/// Sets Delta to cover the whole gap to the slot in one step. How far the piece
			/// actually moves is limited by GetMaxSpeed, which is the boss's speed + 1, so pieces
			/// can catch up with a moving core.
			/// </summary>
			public void Reposition()
			{
				Rotation = _boss.Rotation + _facing;

				Vector2 rotated = Vector2.Transform(_targetOffset, Matrix.CreateRotationZ(_boss.Rotation));

				Delta = rotated + _boss.Position - Position;
			}
			public override void Update(AnimationManager anim)
			{
				base.Update(anim);
				// A piece that keeps hitting walls for 180 updates in a row, is not hardened, and
				// is more than twice its offset length from the core teleports back to the core
				// with a smoke puff.
				if(_colliding)
				{
					_collideCountdown--;

					if(_collideCountdown <= 0 && !_hardened)
					{
						var distance = (Position - _boss.Position).Length();
						if( distance> _targetOffset.Length() * 2)
						{
							_game.PuffSmoke(Position, 20);
							_game.Teleport(this, _boss.Position);

							_collideCountdown = 180;
						}

						
					}
				}
				else
				{
					_collideCountdown = 180;
				}

				// Cleared every update and set again by onWallCollision, so the countdown only
				// runs during unbroken contact with walls.
				_colliding = false;
				if (_hardenedCountdown > 0 && !_boss._invincible && g.Tick % 2 == 0)
				{
					_hardenedCountdown--;
					if (_hardenedCountdown == 0)
					{
						SetColor(GetBaseColor());
						_hardened = false;
					}
				}
			}
			/// <summary>
			/// A wall hit on a piece is also passed to the boss's own wall handling.
			/// </summary>
			protected override void onWallCollision(Vector2 orig, ref Vector2 diff)
			{
				_boss.onWallCollision(orig,ref diff);
				_colliding = true;
			}
			public override ImageAsset GetImage()
			{
				return _img;
			}
			public override int GetScoreValue()
			{
				return 1;
			}
			public virtual void BossFire()
			{
				return;
			}

			public override float GetMaxSpeed()
			{
				return _boss.GetMaxSpeed()+1;
			}
			public override Color GetColor()
			{
				if (Stunned || Frozen)
					return base.GetColor();

				return _actualColor;
			}
			protected virtual Color GetBaseColor()
			{
				return Color.LightGray;
			}
		}
		/// <summary>
		/// Takes double damage, except while hardened, and keeps passing damage while the boss is
		/// invincible.
		/// </summary>
		class WeakSpot : SubPiece
		{
			public WeakSpot(SGame game, MBoss parent, Vector2 offset, ImageAsset img) 
				: base(game, parent, offset, img)
			{

			}
			protected override int DamageMultiplier()
			{
				if(_hardened)
				{
					return 0;
				}

				return 2;
			}
			protected override Color GetBaseColor()
			{
				return Color.Goldenrod;
			}
			public override int GetScoreValue()
			{
				return 3;
			}
		}
		/// <summary>
		/// Base class for armed pieces. Between boss commands it waits _freq ticks and runs its
		/// fire script on its own.
		/// </summary>
		class Weapon : SubPiece
		{
			public enum eMissleType
			{
				Tracker, SteerToward, Accellerate
			}

			int _freq;
			public Weapon(SGame game, MBoss parent, Vector2 offset, ImageAsset img, int freq) 
				: base(game, parent, offset, img)
			{
				_freq = freq;
			}
			protected override Color GetBaseColor()
			{
				return Color.LightPink;
			}
			/// <summary>
			/// Starts the fire script on command through CancelAnimation, as long as the piece is
			/// alive.
			/// </summary>
			public override void BossFire()
			{
				if (!IsDead())
					CancelAnimation(BossFireScript());
			}
			public virtual IAnimation BossFireScript()
			{
				return null;
			}
			protected override IAnimation GetNextState(MActor player, List<MActor> allies)
			{
				AStoryboard plan = new AStoryboard();

				plan.BeginNow(new ATimer(_freq));
				plan.BeginAfter(BossFireScript());

				return plan;
			}
			/// <summary>
			/// Needs a target, hot boss weapons and a piece that is not stunned.
			/// </summary>
			protected bool CanFire()
			{
				if (_target == null)
					return false;

				if (!_boss._weaponsHot)
					return false;

				if (Stunned)
					return false;

				return true;
			}
			protected override void FireBullet()
			{
				if (!CanFire())
					return;

				GSound.Play(GetFireSound(), 0.2f, 0, SGame.GetPan(Position));
				Vector2 firePos = WeaponOrigin();
				
				float rot = math.FacingDirection(_target.Position - Position);
				_game.AddEnemyBullet(new Bullet.EnemyShot(this, firePos, rot,
					PrevDelta, 9999, 1, 2.5f, false, TWeapon.eCritModifier.ExtraDamage));
			}
			private Vector2 WeaponOrigin()
			{
				float rot = math.FacingDirection(_target.Position - Position);
				return Position+math.DirectionToVector(rot) * BulletCollisionRadius;
			}
			protected virtual SoundAsset GetFireSound()
			{
				return GSound.Weapon.Default;
			}
			/// <summary>
			/// Direction for spread weapons. Forward uses the boss's rotation. Side adds ±90° by
			/// which side of centre the piece sits on, and a piece on the centre column gets no
			/// offset. Away adds the direction of the piece's offset.
			/// </summary>
			public virtual float ChaffRotate()
			{
				float rot = _boss.Rotation;
				if (_boss._chaff == eChaffDirection.Side)
				{
					rot += Math.Sign(_targetOffset.X) * math.DegreesToRadians(90);
				}
				else if(_boss._chaff == eChaffDirection.Away)
				{
					rot += math.FacingDirection(_targetOffset);
				}
				return rot;
			}
			/// <summary>
			/// Single aimed shot every 90 ticks, spray-capable.
			/// </summary>
			public class Ping : Weapon
			{
				public Ping(SGame game, MBoss parent, Vector2 offset, ImageAsset img) 
					: base(game, parent, offset, img, 90)
				{ }

				public override IAnimation BossFireScript()
				{
					return new AAction(() => { FireBullet(); });
				}

				public override bool CanSprayAndPray() { return true; }
			}
			public class Bishop : Weapon
			{
				public Bishop(SGame game, MBoss parent, Vector2 offset, ImageAsset img) 
					: base(game, parent, offset, img, 90)
				{ }

				public override IAnimation BossFireScript()
				{
					return new AAction(() => { FireBullet(); });
				}
				public override bool CanSprayAndPray() { return true; }

				/// <summary>
				/// Four shots at ±45° and ±135° from the aim line, so none flies straight at the
				/// target.
				/// </summary>
				protected override void FireBullet()
				{
					if (!CanFire())
						return;


					GSound.Play(GetFireSound(), 0.2f, 0, SGame.GetPan(Position));
					float baseRot = math.FacingDirection(_target.Position - Position);
					float offset = (float)(Math.PI / 4);
					for (int i = 0; i < 4; i++)
					{
						float rot = baseRot + offset;
						Vector2 pos = Position + math.DirectionToVector(rot) * BulletCollisionRadius;
						_game.AddEnemyBullet(new Bullet.EnemyShot(this, pos, rot, PrevDelta,
							 9999, 1, 2.5f, false, TWeapon.eCritModifier.ExtraDamage));
						offset += (float)(Math.PI / 2);
					}
				}
			}
			public class Queen : Weapon
			{
				public Queen(SGame game, MBoss parent, Vector2 offset, ImageAsset img)
					: base(game, parent, offset, img, 220)
				{ }

				public override IAnimation BossFireScript()
				{
					return new AAction(() => { FireBullet(); });
				}
				public override bool CanSprayAndPray() { return false; }

				/// <summary>
				/// Eight shots 45° apart, one of them straight at the target.
				/// </summary>
				protected override void FireBullet()
				{
					if (!CanFire())
						return;

					GSound.Play(GetFireSound(), 0.2f, 0, SGame.GetPan(Position));
					float baseRot = math.FacingDirection(_target.Position - Position);
					float offset = 0;
					for (int i = 0; i < 8; i++)
					{
						float rot = baseRot + offset;
						Vector2 pos = Position + math.DirectionToVector(rot) * BulletCollisionRadius;
						_game.AddEnemyBullet(new Bullet.EnemyShot(this, pos, rot, PrevDelta,
							 9999, 1, 2.5f, false, TWeapon.eCritModifier.ExtraDamage));
						offset += (float)(Math.PI / 4);
					}
				}
			}
			public class Trident : Weapon
			{
				public Trident(SGame game, MBoss parent, Vector2 offset, ImageAsset img)
					: base(game, parent, offset, img, 90)
				{ }

				public override IAnimation BossFireScript()
				{
					return new AAction(() => { FireBullet(); }); 
				}
				public override bool CanSprayAndPray() { return true; }

				protected override void FireBullet()
				{
					if (!CanFire())
						return;

					GSound.Play(GetFireSound(), 0.2f, 0, SGame.GetPan(Position));
					// Three shots at −22.5°, 0° and +22.5° around the aim line.
					float baseRot = math.FacingDirection(_target.Position - Position) - (float)Math.PI / 8;
					float offset = 0;
					for (int i = 0; i < 3; i++)
					{
						float rot = baseRot + offset;
						Vector2 pos = Position + math.DirectionToVector(rot) * BulletCollisionRadius;
						_game.AddEnemyBullet(new Bullet.EnemyShot(this, pos, rot, PrevDelta,
							 9999, 1, 2.5f, false, TWeapon.eCritModifier.ExtraDamage));
						offset += (float)(Math.PI / 8);
					}
				}
			}
			/// <summary>
			/// One large slow bullet every 360 ticks.
			/// </summary>
			public class BigBoy : Weapon
			{
				public BigBoy(SGame game, MBoss parent, Vector2 offset, ImageAsset img)
					: base(game, parent, offset, img, 360)
				{ }

				public override IAnimation BossFireScript()
				{
					return new AAction(() => { FireBullet(); });
				}
				protected override void FireBullet()
				{
					if (!CanFire())
						return;

					GSound.Play(GetFireSound(), 0.4f, -0.2f, SGame.GetPan(Position));
					Vector2 firePos = WeaponOrigin();
					float rot = math.FacingDirection(_target.Position - Position);
					_game.AddEnemyBullet(new Bullet.BigEnemy(this, firePos, rot, PrevDelta, 9999, 1, 1.5f));
				}
			}
			public class Pulse : Weapon
			{
				public Pulse(SGame game, MBoss parent, Vector2 offset, ImageAsset img)
					: base(game, parent, offset, img, 110)
				{ }
				/// <summary>
				/// Four aimed shots, 10 ticks apart.
				/// </summary>
				public override IAnimation BossFireScript()
				{
					AStoryboard storyboard = new AStoryboard();
					for (int i = 0; i < 4; i++)
					{
						storyboard.BeginAfter(new AAction(() => { FireBullet(); }));
						storyboard.BeginAfter(new ATimer(10));
					}
					return storyboard;
				}
			}
			public class Sweep : Weapon
			{
				float _rot;
				public Sweep(SGame game, MBoss parent, Vector2 offset, ImageAsset img)
					: base(game, parent, offset, img, 160)
				{

				}

				/// <summary>
				/// Fires on every fourth step for clamp(base difficulty, 8, 40) steps, re-aiming
				/// each time with an offset eased from −1 radian toward +1 on a 40-step scale. A
				/// short run stops before reaching +1.
				/// </summary>
				public override IAnimation BossFireScript()
				{
					if (_target == null) return null;
					
					MActor target = _target;
					return new AFor(math.Clamp(_boss._baseDifficulty, 8, 40), (i) =>
					{
						if (i % 4 == 0)
						{
							_rot = math.FacingDirection(target.Position - Position);
							_rot += ease.Linear(-1, 1, i, 40);
							FireBullet();
						}
					});
				}
				protected override void FireBullet()
				{
					if (!CanFire())
						return;
					_game.AddEnemyBullet(new Bullet.EnemyShot(this, Position + math.DirectionToVector(_rot) * BulletCollisionRadius, _rot, 
						PrevDelta, 9999, 1, 1.5f, false, TWeapon.eCritModifier.ExtraDamage));
				}
			}
			public class Stream : Weapon
			{
				public Stream(SGame game, MBoss parent, Vector2 offset, ImageAsset img) :
					base(game, parent, offset, img, 120)
				{
				}
				/// <summary>
				/// Queues clamp(base difficulty, 8, 30) aimed shots back to back.
				/// </summary>
				public override IAnimation BossFireScript()
				{
					AStoryboard storyboard = new AStoryboard();
					int count = math.Clamp(_boss._baseDifficulty, 8, 30);
					for (int i = 0; i < count; i++)
					{
						storyboard.BeginAfter(new AAction(() => { FireBullet(); }));
					}
					return storyboard;
				}
			}
			public class SpinningSpltter : Weapon
			{
				public SpinningSpltter(SGame game, MBoss parent, Vector2 offset, ImageAsset img)
					: base(game, parent, offset, img, 150)
				{ }

				public override IAnimation BossFireScript()
				{
					return new AAction(() => { FireBullet(); });
				}
				protected override void FireBullet()
				{
					if (!CanFire())
						return;
					Vector2 firePos = WeaponOrigin();
					
					// Fires a bullet that splits on hit, along the boss-controlled fire angle.
					_game.AddEnemyBullet(new Bullet.EnemySplitOnHit(this, firePos, _boss.GetFireAngle(this), PrevDelta, 9999, 1, 1.5f));
				}
			}
			public class Flamethrower : Weapon
			{
				public Flamethrower(SGame game, MBoss parent, Vector2 offset, ImageAsset img)
					: base(game, parent, offset, img, 120)
				{ }

				/// <summary>
				/// Four to seven flame bursts 8 ticks apart, with the count chosen by the boss's
				/// seed.
				/// </summary>
				public override IAnimation BossFireScript()
				{
					AStoryboard plan = new AStoryboard();
					int ct = util.PsuedoRandom(_boss._seedNumber, 4, 8);
					for(int i = 0; i < ct; i++)
					{
						plan.BeginAt(i * 8, new AAction(()=> {FireBullet(); }));
					}

					return plan;
				}
				protected override void FireBullet()
				{
					if (!CanFire())
						return;

					// Chaff direction with ±0.25 radian of jitter and a random speed from 4 to 8.
					float rot = ChaffRotate();
					
					rot += (float)(g.rand.NextDouble()/2 - 0.25);

					float speed = (float)(g.rand.NextDouble() * 4.0 + 4.0);

					Bullet.EnemyFlame fire = new Bullet.EnemyFlame(this, Position + math.DirectionToVector(rot) * BulletCollisionRadius, rot, PrevDelta, 9999, 1, speed);
					_game.AddEnemyBullet(fire);
				}
				protected override SoundAsset GetFireSound()
				{
					return GSound.Weapon.Medium[0];
				}
			}
			public class Forward : Weapon
			{
				public Forward(SGame game, MBoss parent, Vector2 offset, ImageAsset img)
					: base(game, parent, offset, img, 60)
				{ }

				public override IAnimation BossFireScript()
				{
					return new AAction(() => { FireBullet(); });
				}
				protected override void FireBullet()
				{
					if (!CanFire())
						return;
					float rot = _boss.GetFireAngle(this);
					_game.AddEnemyBullet(new Bullet.EnemyShot(this, Position + math.DirectionToVector(rot) * BulletCollisionRadius, rot, 
						PrevDelta, 9999, 1, 3, false, TWeapon.eCritModifier.ExtraDamage));
				}
				public override bool CanSprayAndPray() { return true; }
			}
			public class Grenade : Weapon
			{
				public Grenade(SGame game, MBoss parent, Vector2 offset, ImageAsset img)
					: base(game, parent, offset, img, 300)
				{ }
				public override IAnimation BossFireScript()
				{
					return new AAction(() => { FireBullet(); });
				}
				protected override void FireBullet()
				{
					if (!CanFire())
						return;

					float rot = ChaffRotate();
					
					// A grenade thrown along the chaff direction.
					Bullet.EnemyGrenade grenade = new Bullet.EnemyGrenade(this, Position + math.DirectionToVector(rot) * BulletCollisionRadius, rot, PrevDelta, 120, 1, 6);
					_game.AddEnemyBullet(grenade);
				}

				protected override SoundAsset GetFireSound()
				{
					return GSound.Weapon.Heavy[0];
				}
			}
			public class Laser : Weapon
			{
				public Laser(SGame game, MBoss parent, Vector2 offset, ImageAsset img)
					: base(game, parent, offset, img, 250)
				{ }

				/// <summary>
				/// Ignores boss commands, so this laser only fires on its own 250-tick cycle.
				/// </summary>
				public override void BossFire()
				{ return; }

				bool _warmingUp;
				Vector2 _targ = Vector2.Zero;
				/// <summary>
				/// Aims a red guide line for 120 steps, turning it 1/15 of the way toward the
				/// target each step and casting it to the nearest wall. It then freezes briefly and
				/// fires two dummy beams and one real beam along the final line.
				/// </summary>
				public override IAnimation BossFireScript()
				{

					AStoryboard plan = new AStoryboard();
					plan.evAnimationCleanup += (a)=>{_warmingUp = false;};
					plan.BeginAfter(new AAction(() => 
					{
						_targ = Position + math.DirectionToVector(_boss.Rotation);
					}));
					plan.BeginAfter(new AFor(120, (i) =>
					{
						_warmingUp = true;
						float desiredRot;
						var target = _boss._target;
						if (target != null)
						{
							desiredRot = math.FacingDirection(target.Position - Position);
						}
						else
						{
							desiredRot = _boss.Rotation;
						}
						var rot = math.FaceTowards(math.FacingDirection(_targ - Position), desiredRot, 1, 15);

						_targ = _game.Room.RayCast(GetFireOrigin(rot), rot);
					}));
					plan.BeginAfter(new AAction(() => 
					{
						_warmingUp = false;
					}));
					plan.BeginAfter(new AAction(() => 
					{
						FreezeUntil(g.Tick + 13);
					}));
					plan.BeginAfter(new ATimer(20));
					plan.BeginAfter(new AAction(() => { Fire(true); }));
					plan.BeginAfter(new AAction(() => { Fire(true); }));
					plan.BeginAfter(new AAction(() => { Fire(false); }));
					return plan;
				}

				protected override void FireBullet()
				{
					if (!CanFire())
						return;

					Fire(false);

				}
				private void Fire(bool dummy)
				{
					var rotOld = math.FacingDirection(_targ - Position);
					_game.AddEnemyBullet(new Bullet.Laser(this, GetFireOrigin(rotOld), rotOld, 1, 9999f, false, TWeapon.eCritModifier.ExtraDamage,dummy));
				}
				private Vector2 GetFireOrigin(float rot)
				{
					return Position + math.DirectionToVector(rot) * BulletCollisionRadius;
				}

				public override void Draw(Camera cam)
				{
					base.Draw(cam);

					if (_warmingUp)
					{
						GScreen.DrawLine(Position, _targ, Color.Red*cycle.SawTooth(0.2f, 0.8f, g.Tick, 20), 1);
					}
				}
				
			}
			/// <summary>
			/// Fires only on boss command and only while idle, since GetNextState gives it no timer
			/// of its own.
			/// </summary>
			public class BigLaser : Weapon
			{
				public BigLaser(SGame game, MBoss parent, Vector2 offset, ImageAsset img)
					: base(game, parent, offset, img, 300)
				{ }
				Vector2 GetFireOrigin(float rot)
				{
					return Position + math.DirectionToVector(rot) * BulletCollisionRadius;
				}
				public override void BossFire()
				{
					if (IsIdle)
						base.BossFire();
				}
				protected override IAnimation GetNextState(MActor player, List<MActor> allies)
				{
					return null;
				}

				/// <summary>
				/// Pieces with a positive Y offset aim straight out along their offset, whatever
				/// the boss's chaff setting.
				/// </summary>
				public override float ChaffRotate()
				{
					if (_targetOffset.Y>0)
					{
						return _boss.Rotation+ math.FacingDirection(_targetOffset);
					}
					return base.ChaffRotate();
				}

				/// <summary>
				/// A 240-step beam that grows toward 128 units and turns 1/20 of the way toward the
				/// chaff direction each step. It cancels itself as soon as boss weapons go cold.
				/// </summary>
				public override IAnimation BossFireScript()
				{
					AStoryboard story = new AStoryboard();

					int dur = 240;

					float _rot = ChaffRotate();
					story.BeginAfter(new AFor(dur, (i) => 
					{
						if (!_boss._weaponsHot)
							story.Cancel();

						float len= ease.InQuad(0, 128, i, dur - 60);

						float target = ChaffRotate();
						

						_rot = math.FaceTowards(_rot, target, 1, 20);

						Vector2 pos = GetFireOrigin(_rot);
						bool dummy = i % 4 == 0;
						Bullet.Laser laser = new Bullet.Laser(this, pos, _rot, 1, len, false, TWeapon.eCritModifier.ExtraDamage, dummy);

						_game.AddEnemyBullet(laser);

					}));

					return story;
				}
			}

			public class MissleLauncher : Weapon
			{
				eMissleType _type;
				public MissleLauncher(SGame game, MBoss parent, Vector2 offset, ImageAsset img, eMissleType type)
					: base(game, parent, offset, img, 300)
				{
					_type = type;
				}

				public override IAnimation BossFireScript()
				{
					return new AAction(() => { FireBullet(); });
				}
				/// <summary>
				/// Tracker spawns a homing enemy aimed at the target. SteerToward and Accellerate
				/// launch rockets along the boss fire angle, and Accellerate adds ±0.25 radian of
				/// jitter.
				/// </summary>
				protected override void FireBullet()
				{
					if (!CanFire())
						return;

					switch (_type)
					{
						case eMissleType.Tracker:
							if (_boss._target == null)
								return;

							_game.AddEnemy(new MEnemy.HeatSeeker(_game, GetBulletSpawnPosition(), _target));
							break;
						case eMissleType.SteerToward:
							_game.AddEnemyBullet(new Bullet.SteerableRocket(this, Position, _boss.GetFireAngle(this), Delta, 3600, 1, 2.75f,
								false, TWeapon.eCritModifier.ExtraDamage));
							break;
						case eMissleType.Accellerate:
							float rot = _boss.GetFireAngle(this) + (float)(g.rand.NextDouble() / 2 - 0.25);

							_game.AddEnemyBullet(new Bullet.AcceleratingRocket(this, Position, rot, Delta, 3600, 1, 0.5f,
								false, TWeapon.eCritModifier.ExtraDamage));
							break;
					}

					
				}

				/// <summary>
				/// The homing Tracker is left out of spray attacks, while both rocket types can
				/// join them.
				/// </summary>
				public override bool CanSprayAndPray()
				{
					if (_type == eMissleType.Tracker)
						return false;
					return true;
				}
			}
		}
		#endregion
	}
}
