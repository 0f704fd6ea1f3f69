/*
 * Pickups lying in a room that apply an effect to a player when used. Each step, ApplyPhysics
 * pushes a pickup out of room walls and away from overlapping pickups. Once Vacuum names a player,
 * it instead pulls the pickup toward that player until the player can no longer use it or is out
 * of range. Use checks _CouldUse before applying _Use and then marks the pickup Used, which Delete
 * also sets. Nested subclasses override these hooks and GetColor and Rotates, and Draw pulses the
 * tint from a per-instance counter.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using GameLib;
using System.Collections.Generic;

namespace BossRushWin32
{
	[AutoInitialize]
	class MPickup : IObject
	{
		public static ImageAsset imgHealth = new ImageAsset("pickups/health");
		public static ImageAsset imgWeapon = new ImageAsset("pickups/weapon");
		public static ImageAsset imgSecondary = new ImageAsset("pickups/secondary");
		public static ImageAsset imgItem = new ImageAsset("pickups/item");
		public static ImageAsset imgGold = new ImageAsset("pickups/gold");

		/// <summary>
		/// Once set, further Use calls do nothing; Delete sets it without applying any effect.
		/// </summary>
		public bool Used = false;
		public bool AutoPickup = false;
        /// <summary>
        /// While set, ApplyPhysics pulls toward this player instead of bouncing, and clears it once
        /// the player cannot use the pickup or leaves vacuum range.
        /// </summary>
        public MPlayer Vacuum = null;
		protected ImageAsset image;
		/// <summary>
		/// Frame counter for Draw's brightness cycle; the random start from 0 to 59 staggers the
		/// pulse between pickups.
		/// </summary>
		private int iter;
		public float Rotation = 0;
		/// <summary>
		/// Starts at int.MaxValue, so Gold's countdown stays far above its 180-tick flicker window
		/// until a real tick is assigned.
		/// </summary>
		public int CleanupAt = int.MaxValue;

		/// <summary>
		/// Circle radius for CollidesWith, GetBounce and the room tests; Gold shrinks it to 8.
		/// </summary>
		internal float Radius = 20;

		/// <summary>
		/// Makes a pick up at the given position.
		/// </summary>
		/// <param name="vec">Position in the world</param>
        public MPickup(Vector2 vec) : base(vec)
        {
        	iter = g.rand.Next(60);
        }

		public static void Load()
		{

		}

		/// <summary>
		/// Call when the player passes over this item.
		/// </summary>
		/// <param name="player"></param>
		public void Use(MPlayer player)
		{
			if (Used)
				return ;
			// If _CouldUse refuses, as Health does for a player at full HP, nothing changes and
			// the pickup stays usable for a later attempt.
			if (_CouldUse(player))
			{
				_Use(player);
				Used = true;
			}
		}

		public void Delete(){
			Used = true;
		}

		/// <summary>
		/// Applies the effect of this pickup to the player.
		/// </summary>
		/// <param name="player"></param>
		public virtual void _Use(MPlayer player)
		{
		}

		public bool CouldUse(MPlayer player)
		{
			return _CouldUse(player);
		}

		protected virtual bool _CouldUse(MPlayer player)
		{
			return true;
		}

		public void ApplyPhysics(MRoom room, List<MPickup> pickups)
		{
			Vector2 bounce = Vector2.Zero;	// Direction and intensity of bounce off of pickups and room.
			if (Vacuum == null)					// If Vacuum was not set, normal operation.
			{
				// Being pushed out of the wall first means the bounce below starts from a position
				// outside the room geometry.
				if (room.CircleBoxCollision(Position, (int)Radius, false))
				{
					Position += room.CollisionInvert(Position, (int)Radius);
				}
				foreach (var other in pickups)
				{
					if (other == this)
						continue;
					if (CollidesWith(other))
					{
						bounce += GetBounce(other);
					}
				}
			}
			else
			{
				Vector2 path = Vacuum.Position - Position;
				float dist = path.Length();
				// Pull strength falls off with distance: 80 units away gives 1, and 40 units gives
				// 2, along the unit path.
				float impulse = 80 / dist;
				path.Normalize();

				bounce = impulse * path;

				// The pull is dropped as soon as the player can't use the pickup or moves out of
				// range, so the pickup falls back to normal bouncing next step.
				if(!CouldUse(Vacuum) || !InVacuumRange(Vacuum))
				{
		            Vacuum = null;				
				}
			}
			// Turns toward the motion only when there is noticeable movement, so a near-zero
			// vector never sets the facing.
			if (Rotates && bounce.LengthSquared() > .0001f)
			{
				Rotation = math.FaceTowards(Rotation, math.FacingDirection(bounce), 1, 20);
			}
			// The room collision test is passed as the predicate for the physics step, so the move
			// is checked against walls with this pickup's radius.
			Position = g.PhysicsStep(Position, bounce, pos => room.CircleBoxCollision(pos, (int)Radius, false));
		}

		protected virtual bool Rotates { get { return true; } }

		public bool InVacuumRange(MPlayer p)
		{
			// The reach is the player's radius plus 50, and CollidesWith also adds this pickup's
			// own Radius.
			return CollidesWith(p.Position, p.Radius() + 50);
		}

		// Class of pickups that give player stuff.
		public class Health : MPickup
		{
			public Health(Vector2 vec) : base(vec)
			{
				this.image = MPickup.imgHealth;
				AutoPickup = true;
			}

			public override void _Use(MPlayer player)
			{
				player.Heal(1);
				GSound.PlayThrottled(GSound.Game.Health, .75f, 0, SGame.GetPan(Position), 2);
			}

			protected override bool _CouldUse(MPlayer player)
			{
				// Usable only below max HP, so a full-health player leaves it on the floor.
				return player.HP < player.MaxHP();
			}

			protected override bool Rotates { get { return false; } }
		}

		public class Shield : MPickup
		{
			public Shield(Vector2 vec) : base(vec)
			{
				this.image = MPickup.imgHealth;
				AutoPickup = true;
			}

			public override void _Use(MPlayer player)
			{
				player.Shield += 1;
				GSound.PlayThrottled(GSound.Game.Health, .6f, -.3f, SGame.GetPan(Position), 2);
			}

			protected override bool _CouldUse(MPlayer player)
			{
				// Shield is capped by the same MaxHP value as health.
				return player.Shield < player.MaxHP();
			}

			public override Color GetColor()
			{
				return Color.MediumPurple;
			}
		}

		public class Gold: MPickup
		{
			private bool Rare = false;
			public Gold(Vector2 vec, bool rare) : base(vec)
			{
				this.image = MPickup.imgGold;
				AutoPickup = true;
				Rare = rare;
				Radius = 8;
			}

			public override void _Use(MPlayer player)
			{
				// Rare gold adds 50 score and normal gold adds 10; rare gold also plays the coin
				// sound pitched up by .25.
				player.Config.Score += Rare ? 50 : 10;
				GSound.PlayThrottled(GSound.Game.Coin, .4f, Rare ? .25f : 0, SGame.GetPan(Position), 2);
			}

			public override Color GetColor()
			{
				// In the last 180 ticks before CleanupAt, flickIn eases from 0 to 100. Dividing by
				// 4 gives alternating bands: 0 to 3 is hidden and 4 to 7 is shown. InQuad makes
				// the value climb faster near the end, so the blinking speeds up as cleanup nears.
				var timer = CleanupAt - g.Tick;
				if(timer < 180)
				{
					int flickIn = (int)ease.InQuad(0, 100, 180-timer, 180);
					if(flickIn/4 % 2 == 0)
						return Color.Transparent;
				}
				if (Rare)   return Color.Gold;
				else        return Color.White;
			}


			protected override bool Rotates { get { return false; } }
		}

		public class Weapon : MPickup
		{
			public TWeapon WeaponPickup;

			public Weapon(Vector2 vec, TWeapon weapon) : base(vec)
			{
				this.WeaponPickup = weapon;
				// Primary-slot weapons use the weapon icon, and every other slot uses the
				// secondary icon.
				if (weapon.Slot == TWeapon.eSlot.Primary)
				{
					this.image = MPickup.imgWeapon;
				}
				else
				{
					this.image = MPickup.imgSecondary;
				}
			}

			public override Color GetColor()
			{
				return TWeapon.GetRarityColor(WeaponPickup.Rarity);
			}
		}

		public class Item : MPickup
		{
			public TAbility Ability;
			public int Charges;
			public Item(Vector2 vec, TAbility ability, int charges) : base(vec)
			{
				this.Ability = ability;
				this.image = MPickup.imgItem;
				this.Charges = charges;
			}

			public override Color GetColor()
			{
				return TAbility.GetRarityColor(Ability.Rarity);
			}
		}

		public void Draw()
		{
			++iter;
			// The brightness factor cycles between .25 and 1 over 60 frames and scales the
			// subclass colour.
			var intensity = math.Cycle(.25f, 1, iter, 60);
			GScreen.DrawCenterRotated(image, Position, Rotation, GetColor()*intensity);
		}

		public bool CollidesWith(MPickup p)
		{
			return CollidesWith(p.Position, p.Radius);
		}

		public bool CollidesWith(Vector2 pos, float radius)
		{
			// Getting very tired of using (radius * radius) for everything.
			var squareRad = radius + Radius;
			// Compares squared distance against the squared sum of radii, which avoids a square
			// root. Two 20-radius pickups collide when their centres are under 40 apart, that is,
			// under 1600 squared.
			return Vector2.DistanceSquared(pos, Position) < squareRad * squareRad;
		}

		public virtual Color GetColor()
		{
			return Color.White;
		}

		public Vector2 GetBounce(MPickup p)
		{
			var versus = Position - p.Position;
			var sumOfRadii = Radius + p.Radius;
			sumOfRadii *= sumOfRadii;
			var distance2 = versus.LengthSquared();
			// A zero distance leaves no direction to normalize, so a replacement offset is made
			// before continuing.
			if (distance2 == 0)
			{
				// They spawned on the exact same spot. Weird.
				versus = new Vector2(g.rand.Next(-5, 5), g.rand.Next(5, 5));
				distance2 = versus.LengthSquared();
			}
			if (distance2 > sumOfRadii)
				return Vector2.Zero;
			versus.Normalize();
			// The push points away from the other pickup and scales with the squared overlap. Two
			// 20-radius pickups 20 apart give 1 - 400/1600 = 0.75.
			return versus * (1 - distance2 / sumOfRadii);

		}
	}
}
