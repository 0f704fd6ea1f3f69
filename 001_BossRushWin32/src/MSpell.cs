/*
 * Circular area effects placed in the world, each with a position, radius, optional owner and a
 * CleanupAt tick. They expose hooks for casting, a pre-update step and an update step that receive
 * the actors, player bullets and enemy bullets to act on, plus CreateAnimation for visuals and
 * Draw for the filled circle and border. The base class delegates to a TSpell template and fades
 * its circle in and out through a storyboard. Nested subclasses (a moving shock wave, a delayed
 * bomb, enemy fire and a poison cloud) supply their own movement, damage, lifetime and colours.
 */
using System.Collections.Generic;
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace BossRushWin32
{
	[AutoInitialize]
	class MSpell
	{
		public TSpell Spell;
		public static ScaledImageAsset imgFilled = new ScaledImageAsset("spells/circle");
		public static ScaledImageAsset imgBorder = new ScaledImageAsset("spells/circle border");

		public Vector2 Position;
		public int CleanupAt;
		public int Radius;
		public MActor Owner;

		/// <summary>
		/// Alpha multiplier for both circle draws; it is driven by the storyboard fades, or set to
		/// 1 by subclasses that have no fade.
		/// </summary>
		private float _fade;

		/// <summary>
		/// Constructor for subclasses: Spell stays null, so the base OnUpdate and CreateAnimation
		/// return early, and CleanupAt stays 0 unless the subclass sets it.
		/// </summary>
		public MSpell(Vector2 pos, int radius, MActor owner)
		{
			Position = pos;
			Radius = radius;
			Owner = owner;
		}

		public MSpell(SGame game, MActor owner, Vector2 pos, TSpell spell, int radius) : this(pos, radius, owner)
		{
			Spell = spell;
			CleanupAt = g.Tick + spell.Duration;
			var ab = new AStoryboard();
			// The fade-in lasts 10 ticks and the fade-out covers the last 20 ticks of Duration.
			// With a Duration of 120, the fade-out starts at tick 100 and reaches 0 at 120,
			// matching CleanupAt.
			int fadein = 10, fadeout = 20;
			ab.BeginNow(new AFor(fadein, i => _fade = ease.Linear(0, 1, i, fadein)));
			ab.BeginAt(spell.Duration - fadeout, new AFor(fadeout, i => _fade = ease.Linear(1, 0, i, fadeout)));
			game.WorldAnimator.AddAnimation(ab);
		}

		public virtual void OnCast(SGame game, IEnumerable<MActor> targets, List<Bullet> bullets, List<Bullet> enemyBullets)
		{
		}

		public virtual void PreUpdate(SGame game)
		{
		}

		public virtual void OnUpdate(SGame game, IEnumerable<MActor> targets, List<Bullet> bullets, List<Bullet> enemyBullets)
		{
			if (Spell == null)
				return;
			Spell.UpdateAffected(game, this, targets, bullets, enemyBullets);
		}

		public virtual IAnimation CreateAnimation(SGame game, MPlayer owner)
		{
			if (Spell == null)
				return null;
			return Spell._CreateAnimation(game, owner);
		}

		public virtual void Draw(Camera cam)
		{
			// The rectangle is the circle's bounding box centred on Position, and both images are
			// fetched scaled to its height.
			int size = Radius * 2;
			var rec = new Rectangle((int)Position.X - Radius, (int)Position.Y - Radius, size, size);
			// A colour of Color.Transparent skips the draw, but Color.Transparent still takes
			// this branch.
			if (clrFill() != Color.Transparent || clrFill() == Color.Transparent)
			{
				GScreen.DrawStretched(imgFilled.GetForTargetHeight(size), rec, -.1f, clrFill() * _fade);
			}
			if (clrEdge() != Color.Transparent || clrEdge() == Color.Transparent)
			{
				GScreen.DrawStretched(imgBorder.GetForTargetHeight(size), rec, -.1f, clrEdge() * _fade);
			}
		}

		/// <summary>
		/// Default colours come from the Spell template, so a subclass built without a Spell
		/// overrides both clrFill and clrEdge.
		/// </summary>
		protected virtual Color clrFill()
		{
			return Spell.clrFill();
		}

		protected virtual Color clrEdge()
		{
			return Spell.clrEdge();
		}

		public class ShockWave : MSpell
		{
			/// <summary>
			/// The wave moves 4 units per tick and lives 60 ticks from cast.
			/// </summary>
			private int Speed = 4, _duration = 60;
			private Vector2 _start, _prev;
			private float _prevRadius, _dir;
			private int _begin;
			public ShockWave(SGame game, MPlayer owner, Vector2 pos, float dir) : base(pos, 8, owner)
			{
				_start = pos;
				_dir = dir;
			}

			public override void OnCast(SGame game, IEnumerable<MActor> targets, List<Bullet> bullets, List<Bullet> enemyBullets)
			{
				// CleanupAt and the growth clock start at cast rather than construction, so
				// PreUpdate's radius depends on OnCast having run.
				_begin = g.Tick;
				CleanupAt = _begin + _duration;
			}

			public override void PreUpdate(SGame game)
			{
				// The previous centre and radius are saved before moving, so OnUpdate can compare
				// this tick's circle with last tick's.
				_prev = Position;
				_prevRadius = Radius;
				Position += math.DirectionToVector(_dir) * Speed;
				// Radius grows linearly from 8 to 75 over the 60-tick life; at 30 ticks it is
				// (int)41.5 = 41.
				Radius = (int)ease.Linear(8, 75, g.Tick - _begin, _duration);
			}

			public override void OnUpdate(SGame game, IEnumerable<MActor> targets, List<Bullet> bullets, List<Bullet> enemyBullets)
			{
				//Sounds
				GSound.PlayThrottled(GSound.Game.ShockWave, ease.Linear(.1f, 1, g.Tick - _begin, _duration), 0, SGame.GetPan(_prev), 10);

				//Clean up enemy bullets
				foreach (var b in enemyBullets)
				{
					// An enemy bullet is cleared by setting its CleanupAt to now. It must be
					// inside the current circle and outside half of last tick's radius around the
					// previous centre. The wave's step from _prev to Position must also point
					// within 90 degrees of its direction.
					if (!b.CollidesWith(Position, Radius))
						continue;
					if (b.CollidesWith(_prev, _prevRadius / 2))
						continue;
					if (RelativelyForwardFacing(_dir, _prev, Position))
					{
						b.CleanupAt = g.Tick;
					}
				}

				//Knockback enemies
				foreach (var e in targets)
				{
					// Each target passed in is skipped if it touches last tick's circle shrunk by
					// 20. Otherwise it is knocked away from the wave centre at Speed * 6 = 24 and
					// stunned for 120 ticks.
					if (e.CollidesWith(_prev, _prevRadius - 20))
						continue;
					if (!RelativelyForwardFacing(_dir, _prev, Position))
						continue;
					e.Kickback = math.DirectionToVector(math.FacingDirection(e.Position - Position)) * Speed * 6;
					e.StunUntil(g.Tick + 2 * 60);
				}
			}

			/// <summary>
			/// True when the direction from start to target lies within a quarter turn (π/2) of
			/// dir.
			/// </summary>
			bool RelativelyForwardFacing(float dir, Vector2 start, Vector2 target)
			{
				return math.DiffBetweenDirections(math.FacingDirection(target - start), dir) < math.fPI / 2;
			}

			public override IAnimation CreateAnimation(SGame game, MPlayer owner)
			{
				var ss = new AStoryboard();
				int life = 30;
				var t = new AParticles(200);
				// The emitter spawns particles on the circle edge in a 45-degree arc around _dir.
				// The AFor below copies Position and Radius into it for _duration ticks, so the
				// particles follow the moving, growing wave.
				var ce = new PEmitters.CircleEdgeEmmitter(Position, new IParticleEmitter.Frequncy.EachFrame(5, 1), Radius, _dir, math.DegreesToRadians(45));
				t.AddEmmitter(ce, 0, _duration);
				t.SetRenderer(new P3DRenderer(game.Cam, imgs.pixel));
				t.AddEffect(new PEffect.FloatSlideRange("Z", 0, 0, 2, 1.5f));
				t.AddEffect(new PEffect.ScaleSlide(1, 5));
				t.AddEffect(new PEffect.ColorCurve(Color.White, Color.White * .6f, Color.Transparent, 20));
				t.AddEffect(new PConstraints.Duration(life));

				ss.BeginNow(t);
				var u = new AFor(_duration, i =>
				{
					ce.Center = Position;
					ce.Radius = Radius;
				});
				ss.BeginNow(u);
				return ss;
			}

			public override void Draw(Camera cam)
			{
				if (Core.Debug)
				{
					int size = Radius * 2;
					var rec = new Rectangle((int)Position.X - Radius, (int)Position.Y - Radius, size, size);
					imgFilled.GetForTargetHeight(size);
				}
			}
		}

		public class TimeBomb : MSpell
		{
			/// <summary>
			/// The explosion is due 120 ticks after construction.
			/// </summary>
			private int _duration = 2 * 60, _begin;
			private AColorCycle _aEdge;
			private AColorCycle _aFill;
			private Bullet _bullet;
			public TimeBomb(SGame game, Bullet bullet, Vector2 pos, int radius) : base(pos, radius, null)
			{
				_begin = g.Tick;
				CleanupAt = _begin + _duration;
				_fade = 1;
				_bullet = bullet;
			}

			public override IAnimation CreateAnimation(SGame game, MPlayer owner)
			{
				var s = new AStoryboard();
				// unit * 3 is 120 here because 120 / 3 = 40. At that point the action stops both
				// colour cycles, ends the spell at once, and triggers an enemy explosion of Radius
				// with damage 1.
				int unit = _duration / 3;

				_aEdge = new AColorCycle(Color.White * .5f, Color.White * .2f, 45);
				s.BeginNow(_aEdge);
				_aFill = new AColorCycle(Color.Red * .2f, Color.Red * .1f, 45);
				s.BeginNow(_aFill);
				s.ActionAt(unit * 3, () =>
				{
					_aEdge.Cancel();
					_aFill.Cancel();
					CleanupAt = g.Tick;
					game.EnemyTriggerExplosion(Position, Radius, 1);
				});
				return s;
			}

			/// <summary>
			/// _aEdge and _aFill are created only in CreateAnimation, so the colour reads in Draw
			/// rely on that having run first.
			/// </summary>
			protected override Color clrEdge()
			{
				return _aEdge.Output;
			}

			protected override Color clrFill()
			{
				return _aFill.Output;
			}

			public override void Draw(Camera cam)
			{
				base.Draw(cam);
				// The bullet's image is drawn at the centre of the circle, using the bullet's
				// visual rotation.
				GScreen.Draw(_bullet.GetImage(), Position, Color.White, -.1f, 1, _bullet.GetVisualRotation());
			}
		}

		public class EnemyFlame : MSpell
		{
			private int _duration = 2 * 60, _begin;
			public EnemyFlame(SGame game, Vector2 pos, int radius) : base(pos, radius, null)
			{
				_begin = g.Tick;
				CleanupAt = _begin + _duration;
				_fade = 1;
			}

			/// <summary>
			/// Each target passed in takes 1 damage on every update, for the 120-tick life.
			/// </summary>
			public override void OnUpdate(SGame game, IEnumerable<MActor> targets, List<Bullet> bullets, List<Bullet> enemyBullets)
			{
				foreach (var t in targets)
				{
					t.Damage(1);
				}
			}

			public override IAnimation CreateAnimation(SGame game, MPlayer owner)
			{
				return TSpell.SmallFire.GenerateAnimation(game, Position, _duration);
			}

			/// <summary>
			/// Returning Transparent keeps the circle draw branches running, but with the fade
			/// at full and zero alpha nothing shows.
			/// </summary>
			protected override Color clrEdge()
			{
				return Color.Transparent;
			}

			protected override Color clrFill()
			{
				return Color.Transparent;
			}
		}

		public class PoisonCloud : MSpell
		{
			private int _duration = 3 * 60, _begin;
			public PoisonCloud(SGame game, MActor owner, Vector2 pos, int radius) : base(pos, radius, owner)
			{
				_begin = g.Tick;
				CleanupAt = _begin + _duration;
			}

			public override void OnUpdate(SGame game, IEnumerable<MActor> targets, List<Bullet> bullets, List<Bullet> enemyBullets)
			{
				// Damage lands only on ticks divisible by 20, 5 per hit, which gives about nine
				// hits over the 180-tick life.
				if (g.Tick % 20 != 0)
					return;
				foreach (MActor t in targets)
				{
					var dealt = t.Damage(5);
					// Damage feedback is sent only when there is an owner and some damage was
					// actually dealt, with the direction taken from the owner to the target.
					if (Owner != null && dealt > 0)
					{
						game.TriggerDamage(t, math.FacingDirection(t.Position - Owner.Position), dealt, Color.Green);
					}
				}
			}

			public override IAnimation CreateAnimation(SGame game, MPlayer owner)
			{
				var pat = new AParticles(20);
				pat.SetRenderer(new P3DRenderer(game.Cam, imgs.pixel));
				pat.AddEmmitter(new PEmitters.CircleEmmitter(Position, new IParticleEmitter.Frequncy.FrameDelay(10, 1), Radius / 2), 0, 120);
				pat.AddEffect(new PEffect.FloatSlideRange("Z", .2f, 0, 2.5f, .5f));
				pat.AddEffect(new PEffect.InitialFloat("Scale", 18, 6));
				pat.AddEffect(new PEffect.ColorCycle(Color.Green * .1f, Color.Green * .5f, 240));
				// Particles last 60 ticks past the cloud's 180-tick life, so the visual outlasts
				// the damage.
				pat.AddEffect(new PConstraints.Duration(_duration + 60));
				pat.Duration = _duration + 60;

				var s = new AStoryboard();
				s.BeginNow(pat);
				return s;
			}

			protected override Color clrEdge()
			{
				return Color.Transparent;
			}

			protected override Color clrFill()
			{
				return Color.Transparent;
			}
		}
	}
}
