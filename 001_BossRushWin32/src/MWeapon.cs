/*
 * Weapon state for one owner, driven by a TWeapon template: it tracks cooldown, volley shots,
 * trigger hold time and overheat, and creates bullets. Update runs each tick with the trigger
 * state and returns the energy spent. It first counts down pending volley shots, then the
 * cooldown, then handles the held trigger types (charge, laser and stream). OnTriggerPull fires
 * the other types once per pull. Fire spawns the first bullet, arms the cooldown and volley,
 * applies recoil, raises evFire and plays the sound. _makeBulet picks the bullet class from the
 * template and rolls spread and crit.
 */
using System;
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace BossRushWin32
{
	class MWeapon
	{
		#region Events

		public event BulletCreatedHandler evBulletCreated;
		public delegate void BulletCreatedHandler(Bullet b);

		public event ExplosionCausedHandler evExplosionTriggered;
		public delegate void ExplosionCausedHandler(Vector2 pos, float radius, int damage);

		public event FireHandler evFire;
		public delegate void FireHandler(MWeapon weapon, SGame game);

		#endregion

		/// <summary>
		/// While positive, Update handles only volley shots and returns 0, and OnTriggerPull
		/// refuses to fire.
		/// </summary>
		protected int CoolDown;
		/// <summary>
		/// _pulse counts the extra volley shots still due, and _pulseDelay counts the ticks until
		/// the next one.
		/// </summary>
		private int _pulse, _pulseDelay;
		public TWeapon Template;
		public MActor Owner;
		/// <summary>
		/// Ticks the trigger has been held, reset on release; it sets the charge cost, the
		/// charge-shot damage and the laser length.
		/// </summary>
		private int _holdTimer;
		public Boolean _overheated;
		public bool Charging = false;

		public MWeapon(TWeapon template, MActor owner)
		{
			Template = template;
			Owner = owner;
		}

		public int Update(SGame game, AnimationManager manager, bool triggerDown, MActor actor)
		{
			int energyUsed = 0;
			// Volley shots run before the cooldown check, so they continue during cooldown. Fire
			// sets _pulse to Volley - 1 and _pulseDelay to VolleyDelay. With Volley 3 and
			// VolleyDelay 5, the extra bullets come 6 ticks apart: five ticks count the delay down
			// and the sixth spawns.
			if(_pulseDelay > 0)
			{
				_pulseDelay--;
			}
			else if(_pulse > 0)				// Handle multi-fire
			{
				_pulse--;
				SpawnBullet(game);
				_pulseDelay = Template.VolleyDelay;
			}
			if (CoolDown > 0)
			{
				--CoolDown;
				return 0;
			}

			Charging = false;
			if (triggerDown && !Overheated)
			{
				_holdTimer += 1;
				if (Template.TriggerType == TWeapon.eTriggerType.Charge)
				{
					// Charge energy is billed each tick as the step of a linear ramp from 2 to
					// EnergyCost over 45 ticks. The steps add up to the ramp value at the current
					// hold minus 2, so within the ramp a 45-tick hold costs EnergyCost - 2.
					int previous = (int)ease.Linear(2, Template.EnergyCost, _holdTimer-1, 45);
					int current = (int)ease.Linear(2, Template.EnergyCost, _holdTimer, 45);
					energyUsed += current - previous;
					Charging = true;
				}
				if (Template.TriggerType == TWeapon.eTriggerType.Laser)
				{
					energyUsed = Template.EnergyCost;
					Fire(game);
				}
			}
			// Releasing a charge weapon after more than 4 held ticks fires it. GetFiringCost adds
			// 0 for charge weapons, because the energy was billed while charging; shorter taps
			// fire nothing.
			if (!triggerDown && _holdTimer > 4 && Template.TriggerType == TWeapon.eTriggerType.Charge)
			{
				energyUsed += GetFiringCost(_holdTimer);
				Fire(game);
			}
			else
			{
				// A held stream weapon fires on each tick that is out of cooldown, paying
				// EnergyCost each time, and the cooldown set by Fire spaces the shots.
				if(triggerDown && Template.TriggerType == TWeapon.eTriggerType.Stream && !Overheated)
				{
					energyUsed += GetFiringCost(_holdTimer);
					Fire(game);
				}
			}
			if (!triggerDown)
				_holdTimer = 0;
			return energyUsed;
		}

		void Fire(SGame game, bool forceCrit = false)
		{
			SpawnBullet(game, forceCrit);
			CoolDown = Template.Cooldown;
			_pulse = Template.Volley - 1;
			_pulseDelay = Template.VolleyDelay;
			if(Template.Kickback > 0)
			{
				// Recoil pushes the owner opposite its facing by half the template's Kickback.
				Owner.Kickback -= math.DirectionToVector(Owner.Rotation) * (float)Template.Kickback / 2;
			}
			if (evFire != null)
				evFire(this, game);
			var pan = SGame.GetPan(Owner.Position);
			// Pitch varies randomly within plus or minus 0.2, and forced crits add 0.2 more.
			GSound.Play(Template.FireEffect, 1, (float)(g.rand.NextDouble() * .4 - .2) + (forceCrit ? .2f : 0), pan);
		}

		/// <summary>
		/// Makes the weapon fire no matter what, for use in end of level auto-firing.
		/// </summary>
		/// <param name="game">The game that the "Fire" is happening in.</param>
		public void ForceFire(SGame game)
		{
			Fire(game);
		}

		private int GetFiringCost(int holdTime)
		{
			int energyCost = 0;
			if (Template.TriggerType == TWeapon.eTriggerType.Charge)
			{
				energyCost = 0;
			}
			else
			{
				energyCost = Template.EnergyCost;
			}
			return energyCost;
		}

		public void Unload(SGame game, bool allRares)
		{
			// Fires only when less than half the cooldown remains, forcing crits when allRares is
			// set.
			if (CoolDown < Template.Cooldown/2)
			{
				Fire(game, allRares);
			}
		}

		public virtual int OnTriggerPull(AnimationManager manager, SGame game, MActor actor)
		{
			// Held trigger types return 0 here because Update fires them.
			if (Template.TriggerType == TWeapon.eTriggerType.Stream
				|| Template.TriggerType == TWeapon.eTriggerType.Charge
				|| Template.TriggerType == TWeapon.eTriggerType.Laser)
				return 0;
			// A pull is ignored during cooldown, an unfinished volley or overheat, and then costs
			// no energy.
			if (CoolDown > 0 || _pulse > 0 || _pulseDelay > 0 || Overheated)
				return 0;
			Fire(game);
			return GetFiringCost(_holdTimer);
		}

		protected void SpawnBullet(SGame game, bool forceCrit = false)
		{
			var b = _makeBulet(forceCrit);
			if (b == null)
				return;
			game.AddHumanBullet(b);
			if (evBulletCreated != null)
				evBulletCreated(b);
		}

		/// <summary>
		/// While true, held-trigger firing in Update and single shots in OnTriggerPull are both
		/// blocked.
		/// </summary>
		public Boolean Overheated
		{
			get { return _overheated; }
			set { _overheated = value; }
		}

		private Bullet _makeBulet(bool forceCrit = false)
		{
			var pos = Owner.GetBulletSpawnPosition();
			var spread = Template.Spread;
			var pwner = Owner as MPlayer;
			// For a player owner whose two spreads differ, spread goes linearly from MaxSpread at
			// zero mana to Spread at full mana.
			if (Template.Spread != Template.MaxSpread && pwner != null)
			{
				spread = ease.Linear(Template.MaxSpread, spread, pwner.Mana, pwner.MaxMana());
			}
			// The direction is drawn uniformly from the range Rotation - spread to Rotation +
			// spread.
			var dir = (float)(Owner.Rotation + g.rand.NextDouble() * 2 * spread - spread);
			var crit = forceCrit;
			if (!forceCrit)
			{
				// CritChance works as a percentage: a value of 25 crits when the roll from 0 to 99
				// is below 25, which is 25 of the 100 values.
				crit = Template.CritChance > g.rand.Next(100);
			}
			switch (Template.BulletType)
			{
				case TWeapon.eBulletType.Pellet:
					return new Bullet.WeakPlayer(Owner, pos, dir, Owner.PrevDelta, Template.Range, Template.Damage, Template.BulletSpeed, crit, Template.CritModifier);
				case TWeapon.eBulletType.Shot:
					return new Bullet.Sniper(Owner, pos, dir, Owner.PrevDelta, Template.Range, Template.Damage, Template.BulletSpeed, crit, Template.CritModifier);
				case TWeapon.eBulletType.Ball:
					return new Bullet.WeakPlayer(Owner, pos, dir, Owner.PrevDelta, Template.Range, Template.Damage, Template.BulletSpeed, crit, Template.CritModifier);
				case TWeapon.eBulletType.Bouncy:
					return new Bullet.Bouncy(Owner, pos, dir, Owner.PrevDelta, Template.Range, Template.Damage, Template.BulletSpeed, crit, Template.CritModifier);
				case TWeapon.eBulletType.Fire:
					return new Bullet.Fire(Owner, pos, dir, Owner.PrevDelta, Template.Range, Template.Damage, Template.BulletSpeed, crit, Template.CritModifier);
				case TWeapon.eBulletType.Arrow:
					return new Bullet.Arrow(Owner, pos, dir, Owner.PrevDelta, Template.Range, Template.Damage, Template.BulletSpeed, crit, Template.CritModifier);
				case TWeapon.eBulletType.ChargeShot:
					// Charge-shot damage follows an accelerating curve from 1 to Damage over 45
					// held ticks, and below a third of Damage it fires a weak pellet instead. For
					// example, with Damage 30 and a 20-tick hold, 1 + 29 * (20/45)^2 ≈ 6.7
					// truncates to 6, which is under 10, so a pellet is fired.
					var hp = (int)ease.InQuad(1, Template.Damage, _holdTimer, 45);
					if (hp < Template.Damage / 3)
					{
						return new Bullet.WeakPlayer(Owner, pos, dir, Owner.PrevDelta, Template.Range, hp, Template.BulletSpeed, crit, Template.CritModifier);
					}
					return new Bullet.ChargeShot(Owner, pos, dir, Owner.PrevDelta, Template.Range, hp, Template.BulletSpeed, crit, Template.CritModifier);
				case TWeapon.eBulletType.Grenade:
					return new Bullet.Grenade(Owner, pos, dir, Owner.PrevDelta, Template.Range, Template.Damage, Template.BulletSpeed*2, Template.ExplosionRadius, crit, Template.CritModifier);
				case TWeapon.eBulletType.ProxyMine:
					return new Bullet.ProxyMine(Owner, pos, dir, Vector2.Zero, Template.Damage, Template.ExplosionRadius, crit, Template.CritModifier);
				case TWeapon.eBulletType.Railgun:
					return new Bullet.RailGun(Owner, pos, dir, Template.Damage, crit, Template.CritModifier);
				case TWeapon.eBulletType.Laser:
					// Laser length grows with hold time up to Range over 40 / BulletSpeed ticks; a
					// BulletSpeed of 2 reaches full length in 20 ticks.
					var range = ease.InQuad(0, Template.Range, _holdTimer, (int)(40 / Template.BulletSpeed));
					return new Bullet.Laser(Owner, pos, dir, Template.Damage, range, crit, Template.CritModifier, g.Tick % 4 != 0);
				case TWeapon.eBulletType.Curve:
					// Curve bullets aim at a point eight ranges ahead of the owner along its
					// facing.
					var target = math.DirectionToVector(Owner.Rotation) * Template.Range * 8 + Owner.Position;
					return new Bullet.Curve(Owner, pos, dir, Owner.PrevDelta, Template.Range, Template.Damage, Template.BulletSpeed, target, crit, Template.CritModifier);
				case TWeapon.eBulletType.MicroRocket:
					return new Bullet.MicroRocket(Owner, pos, dir, Owner.PrevDelta, Template.Range, Template.Damage, Template.BulletSpeed, Template.ExplosionRadius, crit, Template.CritModifier);
				default:
					// An unlisted bullet type yields null, and SpawnBullet then returns without
					// adding a bullet or raising evBulletCreated.
					return null;
			}
		}

		/// <summary>
		/// Forwards a grenade explosion as evExplosionTriggered, using the grenade's position and
		/// the template's explosion radius and damage.
		/// </summary>
		void bullet_evOnExplode(Bullet.Grenade g, MRoom room)
		{
			if (evExplosionTriggered != null)
				evExplosionTriggered(g.Position, Template.ExplosionRadius, Template.Damage);
		}
	}
}
