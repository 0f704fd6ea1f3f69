/*
 * Holds the shared enemy logic and the concrete enemy kinds. Each tick, Update picks a new target
 * if the current one is null or dead. It then runs the actor update, fires any shot queued by a
 * state, and calls the AlwaysRun hook. Once the current state animation is no longer active, it
 * asks GetNextState for a new one and registers that state with the game's animation manager.
 * States are built from AFor, ATimer, ALoop and AStoryboard pieces. Firing states only raise a
 * flag, and a later Update turns that flag into a FireBullet call. Subclasses choose the image,
 * health (mostly scaled by the floor number), speed and behaviour, and the static death event
 * reports every enemy that dies.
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
	class MEnemy : MActor
	{
		/// <summary>
		/// These images are shared by the subclasses; Durdle and Dummy both draw imgO.
		/// </summary>
		public static ImageAsset imgM = new ImageAsset("enemy/M");
		public static ImageAsset imgA = new ImageAsset("enemy/A");
		public static ImageAsset imgO = new ImageAsset("enemy/O");
		public static ImageAsset imgPlus = new ImageAsset("enemy/plus");
		public static ImageAsset imgPoint = new ImageAsset("enemy/point");
        public static ImageAsset imgHeetseeker = new ImageAsset("enemy/heatseeker");

		public delegate void EnemeyDeathHandle(MEnemy enemy);
		/// <summary>
		/// This signature matches the StaticConstructor methods of the subclasses, so each kind can
		/// be spawned through one delegate type.
		/// </summary>
		public delegate MEnemy SpawnConstructorHandler(SGame parent, Vector2 pos);

		/// <summary>
		/// This is the running behaviour animation. When it is null or inactive, the enemy counts
		/// as idle and gets a new state on its next Update.
		/// </summary>
		IAnimation _state;
		/// <summary>
		/// State lambdas raise this flag and Update clears it after one FireBullet call, so at most
		/// one bullet comes from it per Update.
		/// </summary>
		bool _fireNext;
		protected MActor _target;

		public MEnemy(SGame parent, Vector2 pos, float collide, float bulletCollide)
			: base(parent, pos, collide, bulletCollide)
		{
			_game = parent;
			// This virtual call runs the subclass override before the subclass constructor body,
			// so an override must not depend on fields set in that body.
			Rotation = StartingRotation();
		}

		/// <summary>
		/// Every state is registered with this one manager from the game interface, and
		/// CancelAnimation replaces states through it.
		/// </summary>
		protected AnimationManager Anim { get { return _game.iface.AnimManager; } }

		public void Update(List<MActor> allies)
		{
			// A dead enemy runs no behaviour at all; it only goes through the death check.
			if (IsDead())
			{
				CheckForDeath();
				return;
			}
			if (_target == null || _target.IsDead())
			{
				// If allies is empty, PickTarget returns null, and the check below then keeps the
				// enemy idle.
				_target = PickTarget(allies);
			}
			// This calls the MActor overload that takes an AnimationManager, not this method
			// again.
			Update(Anim);
			// The shot is handled before a new state is chosen, so a flag raised by the last state
			// still fires once.
			if (_fireNext)
			{
				FireBullet();
				_fireNext = false;
			}
			// Runs on every living tick, whether a state is active or not; Spike and Durdle do
			// their movement and firing here.
			AlwaysRun(_state, allies);
			// The base GetNextState returns null. In that case nothing is added, the enemy stays
			// idle, and it asks again on the next tick.
			if (!IAnimation.IsActive(_state) && _target != null)
			{
				_state = GetNextState(_target, allies);
				if (_state != null)
				{
					Anim.AddAnimation(_state);
				}
			}
		}

		public void ClearTarget()
		{
			_target = null;
		}

		/// <summary>
		/// Decoys always win, and the closest decoy is chosen. With lineOfSite set, the closest
		/// visible ally is chosen next. Otherwise the closest of all allies is chosen, and the
		/// result is null when allies is empty.
		/// </summary>
		protected virtual MActor PickTarget(List<MActor> allies, bool lineOfSite = false)
		{
			IEnumerable<MActor> decoys = allies.Where((a) => a is MDecoy);
			if (decoys.Any())
			{
				return Closest(decoys);
			}
			if (lineOfSite)
			{
				IEnumerable<MActor> visible = allies.Where((a) => _game.Room.CanSee(Position, a.Position));
				if (visible.Any())
				{
					return Closest(visible);
				}
			}
			return Closest(allies);
		}

		/// <summary>
		/// Linear scan by straight-line distance. On a tie the ally seen first is kept, and an
		/// empty input gives null.
		/// </summary>
		protected MActor Closest(IEnumerable<MActor> allies)
		{
			MActor closest = null;
			float best = float.MaxValue;
			foreach (MActor ally in allies)
			{
				float dist = Vector2.Distance(ally.Position, Position);
				if (closest == null || dist < best)
				{
					closest = ally;
					best = dist;
				}
			}
			return closest;
		}

		public override int GetInvulnFrames()
		{
			return 3;
		}

		/// <summary>
		/// Adds a knockback along the bullet's direction and may drop a point pickup, then hands
		/// the hit to the base class.
		/// </summary>
		protected override void onBulletHit(Bullet b, int actDmg)
		{
			Vector2 norm = math.DirectionToVector(b.Direction);
			int max = 10;
			Anim.AddAnimation(new AFor(max, (i) =>
				{
					// One sine period spread over the 10 steps: i = 2 gives about +9.5 along the
					// bullet direction, i = 5 gives 0, and i = 7 gives about -9.5. The enemy is
					// pushed along the shot and then drawn back.
					float push = 10f * (float)Math.Sin(Math.PI * 2 * i / max);
					Delta += norm * push;
				}, null));
			// A crit tests g.rand.Next(4) against 0, while a plain hit tests g.rand.Next(20), a
			// window five times narrower.
			if ((b.Crit && g.rand.Next(4) == 0) || (!b.Crit && g.rand.Next(20) == 0))
			{
				_game.DropPointPickup(b.Position, b.Crit);
			}
			base.onBulletHit(b, actDmg);
		}

		protected override void onDamaged()
		{
		}

		public override int Damage(int amount)
		{
			// The amount is scaled before the base class applies it, and the value the base
			// returns is passed through.
			return base.Damage(amount * DamageMultiplier());
		}

		protected virtual int DamageMultiplier()
		{
			return 1;
		}

		protected virtual void AlwaysRun(IAnimation current, List<MActor> allies)
		{
		}

		/// <summary>
		/// Returning null means there is no state; Update then retries on each tick.
		/// </summary>
		protected virtual IAnimation GetNextState(MActor player, List<MActor> allies)
		{
			return null;
		}

		public override int GetCooldown()
		{
			return 3;
		}

		public virtual int GetScoreValue()
		{
			return 0;
		}

		public static event EnemeyDeathHandle evOnEnemyDied;

		/// <summary>
		/// Cancelling stops a running state's lambdas from moving or firing the dead enemy. The
		/// null check covers an enemy that never got a state.
		/// </summary>
		public override void OnDead()
		{
			base.OnDead();
			_state?.Cancel();
			evOnEnemyDied?.Invoke(this);
		}

		protected void CancelAnimation(IAnimation replace = null)
		{
			// Whatever the manager hands back becomes the tracked state, so IsIdle and Update
			// follow the replacement.
			_state = Anim.ReplaceAnimation(_state, replace);
		}

		public bool IsIdle { get { return !IAnimation.IsActive(_state); } }

		public virtual float StartingRotation()
		{
			// A random facing between 0 and twice math.fPI.
			return (float)(g.rand.NextDouble() * math.fPI * 2d);
		}

		public static void Load()
		{
			// Reading a static member forces the static image fields to initialise; this throws if
			// imgM is still null.
			if (imgM == null)
			{
				throw new Exception("arg");
			}
		}

		/// <summary>
		/// With no player, this returns a 30-tick wait instead of a turn. Otherwise the turn
		/// re-reads the player's position on every step, so it follows a moving target.
		/// </summary>
		public virtual IAnimation stateTurnToFacePlayer(MActor player, int ticks)
		{
			if (player == null)
			{
				return new ATimer(30);
			}
			float start = Rotation;
			return new AFor(ticks, (i) =>
				{
					Rotation = math.FaceTowards(start, math.FacingDirection(player.Position - Position), i, ticks);
				},
				() => {
					// Captures the facing at the moment this callback runs, rather than when the
					// state was built, so a queued turn starts from wherever the enemy is facing
					// by then.
					start = Rotation;
				});
		}

		public IAnimation stateTurnToFace(float dir, int ticks)
		{
			float start = Rotation;
			return new AFor(ticks, (i) =>
				{
					Rotation = math.FaceTowards(start, dir, i, ticks);
				},
				() => {
					start = Rotation;
				});
		}

		/// <summary>
		/// Raises the fire flag on steps where i % every == 0. For example, ticks 30 and every 10
		/// give steps 0, 10 and 20, and every 1 fires on each step. An every of 0 would divide by
		/// zero.
		/// </summary>
		public IAnimation stateFireEvery(int ticks, int every)
		{
			return new AFor(ticks, (i) =>
				{
					if (i % every == 0)
					{
						_fireNext = true;
					}
				}, null);
		}

		/// <summary>
		/// The heading and speed are taken once, when the callback runs. Each step then sets Delta
		/// to that vector rather than adding to it, so the enemy moves in a straight line at
		/// constant speed.
		/// </summary>
		public IAnimation stateAdvance(int ticks)
		{
			Vector2 delta = Vector2.Zero;
			return new AFor(ticks, (i) =>
				{
					Delta = delta;
				},
				() => {
					delta = math.DirectionToVector(Rotation) * GetMaxSpeed();
				});
		}

		public IAnimation stateRetreat(int ticks)
		{
			Vector2 delta = Vector2.Zero;
			return new AFor(ticks, (i) =>
				{
					Delta = delta;
				},
				() => {
					// The same as stateAdvance, but with the vector negated, so the enemy backs
					// away from where it faces.
					delta = -math.DirectionToVector(Rotation) * GetMaxSpeed();
				});
		}

		public IAnimation stateStrafe(int ticks, float rotOff)
		{
			Vector2 delta = Vector2.Zero;
			return new AFor(ticks, (i) =>
				{
					Delta = delta;
				},
				() => {
					// rotOff is added to the facing, so a quarter turn of offset slides the enemy
					// sideways.
					delta = math.DirectionToVector(Rotation + rotOff) * GetMaxSpeed();
				});
		}
    
        /// <summary>
        /// Turns toward its target while shooting three shots, then glides sideways past it.
        /// </summary>
        public class Crab : MEnemy
        {
            public Crab(SGame parent, Vector2 pos) : base(parent, pos, 16f, 16f)
            {
            }

            public static MEnemy StaticConstructor(SGame parent, Vector2 pos)
            {
                return new Crab(parent, pos);
            }

            /// <summary>
            /// Health grows with the floor: floor 2 gives 6.
            /// </summary>
            public override int MaxHP() { return 3 * _game._floor; }
            
            public override ImageAsset GetImage()
            {
                return imgM;
            }

            protected override IAnimation GetNextState(MActor player, List<MActor> allies)
            {
                // The turn follows this freshly picked _target, while the sideways dash below
                // measures from the player argument.
                _target = PickTarget(allies);
                AStoryboard board = new AStoryboard();
                // Firing starts 10 ticks into the storyboard and shoots on steps 0, 10 and 20 of
                // its 30.
                board.BeginAt(10, stateFireEvery(30, 10));
                board.BeginNow(stateTurnToFacePlayer(_target, 45));

                Vector2 start = Vector2.Zero, target = Vector2.Zero;
                board.BeginAfter(new AFor(60, (i) =>
                    {
                        // Eases from start to target. Delta is the gap between the eased point and
                        // the current position, so the enemy lands on the eased path on each step.
                        Vector2 next = ease.Ease2D(
                            ease.InOutQuad, start, target, i, 60);
                        Delta = next - Position;
                    },
                    () => {
                        // Takes the direction away from the player plus a quarter turn, flipped
                        // half the time. The target is 80 units along it, so the enemy slides
                        // across the player's line of fire.
                        float dir = math.FacingDirection(Position - player.Position) + math.fPI / 2f;
                        if (g.rand.Next(2) == 0) { dir += math.fPI; }
                        start = Position;
                        target = Position + math.DirectionToVector(dir) * 80;
                    }));
                return board;
                
            }

            protected override void FireBullet()
            {
                // The bullet spawns on the edge of the bullet collision radius in the facing
                // direction and carries the enemy's previous velocity.
                _game.AddEnemyBullet(new Bullet.WeakEnemy(
                    this,
                    Position + math.DirectionToVector(Rotation) * BulletCollisionRadius,
                    Rotation, PrevDelta, 9999, 1, 2f));
            }
        }

        /// <summary>
        /// Turns slowly toward the player, then charges straight at them while firing once.
        /// </summary>
        public class Arrow : MEnemy
        {
            public Arrow(SGame parent, Vector2 pos) : base(parent, pos, 16f, 12f)
            {
            }

            public static MEnemy StaticConstructor(SGame parent, Vector2 pos)
            {
                return new Arrow(parent, pos);
            }

            public override int MaxHP() { return _game._floor; }
            public override ImageAsset GetImage()
            {
                return imgA;
            }

            public override float GetMaxSpeed()
            {
                return 4f;
            }

            protected override IAnimation GetNextState(MActor player, List<MActor> allies)
            {
                _target = PickTarget(allies);
                AStoryboard board = new AStoryboard();
                // A long 90-tick turn comes first, and the charge is queued after it.
                board.BeginNow(stateTurnToFacePlayer(player, 90));
                Vector2 advance = Vector2.Zero;
                board.BeginAfter(new AFor(40, (i) =>
                {
                    // The charge is added to Delta on each step rather than replacing it.
                    Delta += advance;
                },
                () => {
                    // Aims at the player's position when the charge begins and queues one shot,
                    // which follows Rotation as left by the turn rather than this aim. Each step
                    // adds 7 units along the aim.
                    float dir = math.FacingDirection((-Position) + (player.Position));
                    _fireNext = true;
                    advance = math.DirectionToVector(dir) * 7f;
                }));
                return board;
            }

            protected override void FireBullet()
            {
                // Spawns 8 units beyond the bullet collision radius so the shot clears the enemy's
                // own body.
                _game.AddEnemyBullet(new Bullet.Arrow(
                    this,
                    Position + math.DirectionToVector(Rotation) * (BulletCollisionRadius + 8),
                    Rotation, PrevDelta, 9999, 1, 5f, false, TWeapon.eCritModifier.ExtraDamage));
            }
        }

        /// <summary>
        /// A homing projectile spawned with its target set directly; it has no StaticConstructor.
        /// </summary>
        public class HeatSeeker : MEnemy
        {
            /// <summary>
            /// The tiny body radius of 1 against a bullet radius of 10 makes it easy to shoot down
            /// but hard to bump into.
            /// </summary>
            public HeatSeeker(SGame parent, Vector2 pos, MActor target) : base(parent, pos, 1f, 10f)
            {
                _target = target;
            }


            public override ImageAsset GetImage()
            {
                return imgHeetseeker;
            }
            public override Color GetColor()
            {
                return Color.Red;
            }
            public override float GetMaxSpeed()
            {
                return 1.5f;
            }
            public override int MaxHP()
            {
                return _game._floor;
            }

            protected override IAnimation GetNextState(MActor player, List<MActor> allies)
            {
                // The loop keeps running for as long as the lambda returns true, which lasts until
                // the seeker dies.
                return new ALoop((i) =>
                {
                    Delta = PrevDelta;
                    if (_target != null && !_target.IsDead())
                    {
                        Vector2 steer = math.DirectionToVector(math.FacingDirection(_target.Position - Position));
                        steer *= GetMaxSpeed();
                        // Averages the last velocity with a full-speed pull toward the target. For
                        // example, PrevDelta (1.5, 0) with the target straight along negative Y
                        // gives a steer of (0, -1.5) and a new Delta of (0.75, -0.75), which bends
                        // the path gradually.
                        Delta = (Delta + steer) / 2f;
                    }
                    // The facing follows the actual velocity, so the sprite and the bullet
                    // direction track the curve.
                    Rotation = math.FacingDirection(Delta);
                    // Leaves a smoke puff on every fourth step as a trail.
                    if (i % 4 == 0)
                    {
                        _game.PuffOneSmoke(Position, 1f);
                    }
                    return !IsDead();
                });
            }

            public override void Draw(Camera cam)
            {
                base.Draw(cam);
            }

            protected override void onWallCollision(Vector2 orig, ref Vector2 diff)
            {
                // Touching a wall blows it up where it stands and removes it.
                _game.EnemyTriggerExplosion(Position, 8f, 1);
                Destroy();
            }

            protected override void onCollidesWith(MActor act)
            {
                // Only players get the impact animation, but any contact destroys the seeker.
                if (act is MPlayer)
                {
                    (act as MPlayer).AnimateImpact(Rotation);
                }
                Destroy();
            }

            public override bool CollidesWith(MActor act)
            {
                // Ignoring other enemies lets it fly through its allies on the way to its target.
                if (act is MEnemy) { return false; }
                return base.CollidesWith(act);
            }
        }

        /// <summary>
        /// Turns toward the player, sprays a stream of shots while still tracking, then turns to a
        /// random axis and drives along it.
        /// </summary>
        public class Lazer : MEnemy
        {
            public Lazer(SGame parent, Vector2 pos) : base(parent, pos, 20f, 20f)
            {
            }

            public static MEnemy StaticConstructor(SGame parent, Vector2 pos)
            {
                return new Lazer(parent, pos);
            }

            public override ImageAsset GetImage()
            {
                return imgPoint;
            }
            public override int MaxHP()
            {
                return 5 * _game._floor;
            }
            public override float GetMaxSpeed()
            {
                return 1.5f;
            }

            protected override IAnimation GetNextState(MActor player, List<MActor> allies)
            {
                _target = PickTarget(allies);
                AStoryboard board = new AStoryboard();
                // wind is the length of the opening turn, and both the firing and the second turn
                // start at that tick.
                int wind = 30;
                board.BeginNow(stateTurnToFacePlayer(player, wind));
                // With every set to 1, it fires on each of the 30 steps while turning.
                board.BeginAt(wind, stateFireEvery(30, 1));
                board.BeginAt(wind, stateTurnToFacePlayer(player, 30));
                // g.rand.Next(4) quarter turns snap the heading to one of four axis directions.
                board.BeginAfter(stateTurnToFace(g.rand.Next(4) * math.fPI / 2f, 30));
                //mostly, main movement
                board.BeginAfter(stateAdvance(80));
                return board;
            }

            protected override void FireBullet()
            {
                _game.AddEnemyBullet(new Bullet.EnemyShot(
                    this,
                    Position + math.DirectionToVector(Rotation) * (BulletCollisionRadius + 8),
                    Rotation, PrevDelta, 9999, 1, 2f, false, TWeapon.eCritModifier.ExtraDamage));
            }
        }

        /// <summary>
        /// A diagonal bouncer that moves on its own every tick and has no state animations.
        /// </summary>
        public class Spike : MEnemy
        {
            public Spike(SGame parent, Vector2 pos) : base(parent, pos, 8f, 8f)
            {
                // Each axis gets -1 or 1, so it always starts on one of four diagonals.
                dx = util.QuickPick(-1, 1);
                dy = util.QuickPick(-1, 1);
            }

            public static MEnemy StaticConstructor(SGame parent, Vector2 pos)
            {
                return new Spike(parent, pos);
            }

            public override ImageAsset GetImage()
            {
                return imgPlus;
            }

            public override int MaxHP()
            {
                return _game._floor;
            }
            public override float GetMaxSpeed()
            {
                return 2.5f;
            }

            public override float StartingRotation()
            {
                return 0f;
            }

            protected override void AlwaysRun(IAnimation current, List<MActor> allies)
            {
                // Delta is set on every tick, so the speed stays fixed at 2.5 per axis, about 3.54
                // along the diagonal.
                Delta = new Vector2(dx, dy) * GetMaxSpeed();
            }

            int dx;
            int dy;
            /// <summary>
            /// The axis that hit the wall flips, like a ball bouncing.
            /// </summary>
            protected override void onWallCollision(Vector2 orig, ref Vector2 diff)
            {
                // X is checked first, so a corner hit that moves both axes flips only dx.
                if (diff.X != 0)
                {
                    dx = -dx;
                }
                else if (diff.Y != 0)
                {
                    dy = -dy;
                }

            }
        }

        /// <summary>
        /// Steps toward its target along the grid axes and fires at the target's last known
        /// position whenever its cooldown allows.
        /// </summary>
        public class Durdle : MEnemy
        {
            /// <summary>
            /// Holds the target's position from the last time the target was known, so movement and
            /// aim continue after the target is lost.
            /// </summary>
            Vector2 _lastKnown = Vector2.Zero;
            public Durdle(SGame parent, Vector2 pos) : base(parent, pos, 16f, 16f)
            {
            }

            public static MEnemy StaticConstructor(SGame parent, Vector2 pos)
            {
                return new Durdle(parent, pos);
            }

            public override int MaxHP() { return 3 * _game._floor; }

            protected override IAnimation GetNextState(MActor player, List<MActor> allies)
            {
                _target = PickTarget(allies);
                AStoryboard board = new AStoryboard();
                if (_target != null)
                {
                    _lastKnown = _target.Position;
                }
                
                // The aim direction is normalised into the range 0 to twice math.fPI so that the
                // cast below rounds it to the nearest quarter.
                float face = math.FacingDirection(_lastKnown - Position);
                if (face < 0) { face += 2f * math.fPI; }
                // Rounds to the nearest quarter turn. For example, 0.6 of math.fPI gives (0.6 +
                // 0.25) / 0.5 = 1.7, which truncates to 1, a quarter turn. Likewise 1.9 of
                // math.fPI gives 4, a full turn, which is the same as 0.
                int got = (int)((face + math.fPI / 4) / (math.fPI / 2));
                
                face = math.fPI / 2 * got;
                Vector2 dirDelta = math.DirectionToVector(face) * GetMaxSpeed();
                
                // dirDelta is added to Delta on each of the 60 steps, not assigned; a 40-tick
                // pause follows before the next state.
                board.BeginAfter(new AFor(60, (i) =>
                    {
                        Delta += dirDelta;
                    }));
                board.BeginAfter(new ATimer(40));
                return board;

            }

            /// <summary>
            /// Runs on every tick, so the aim stays current even mid-move. TryFire is tried each
            /// time and gated by the 60-tick cooldown below.
            /// </summary>
            protected override void AlwaysRun(IAnimation current, List<MActor> allies)
            {
                if (_target != null)
                {
                    _lastKnown = _target.Position;
                }
                TryFire();
            }

            protected override void FireBullet()
            {
                // Aims at the last known position instead of Rotation, so the shots do not depend
                // on which way the sprite faces.
                float face = math.FacingDirection(_lastKnown - Position);
                _game.AddEnemyBullet(new Bullet.EnemyShot(
                    this,
                    Position + math.DirectionToVector(face) * BulletCollisionRadius,
                    face, PrevDelta, 9999, 1, 4f, false, TWeapon.eCritModifier.ExtraDamage));
            }
            public override int GetCooldown()
            {
                return 60;
            }

            public override float GetMaxSpeed()
            {
                return 1f;
            }

            public override ImageAsset GetImage()
            {
                return imgO;
            }
        }

        /// <summary>
        /// A passive target with fixed, very high health and no behaviour; the caller supplies both
        /// collision radii.
        /// </summary>
        public class Dummy : MEnemy
        {
            public Dummy(SGame parent, Vector2 pos, float collide, float bulletCollide) : base(parent, pos, collide, bulletCollide)
            {
            }

            public override ImageAsset GetImage()
            {
                return imgO;
            }
            public override Color GetColor()
            {
                return Color.Lime;
            }
            public override int MaxHP()
            {
                return 9999;
            }
        }

    }

}
