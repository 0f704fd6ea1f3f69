/*
 * Player-owned summoned actors with a lifespan counted in g.Tick. MSummon stores the owner and the
 * tick at which the summon expires, and draws it in the owner's colour at half strength, fading
 * out over the last 30 ticks. GetRightfulOwner maps a player or a summon back to its player. Each
 * subclass ignores damage and destroys itself in Update once its expiry tick has passed. MDecoy
 * mirrors the owner's movement and is the ally enemies choose first when picking a target.
 * MShieldWallPiece stays in place. MTurret holds copies of the owner's weapons and fires them
 * whenever the owner's weapons fire.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BossRushWin32
{
	class MSummon : MActor
	{
		protected MPlayer _owner;
		protected int _deathFrame;
		const int FadeOut = 30;

		public MPlayer Owner { get { return _owner; } }

		public MSummon(SGame game, MPlayer player, Vector2 pos, int lifespan)
			: base(game, pos, 16f, 16f)
		{
			_owner = player;
			// Stored as the absolute tick at which the summon expires, not as the remaining time.
			_deathFrame = g.Tick + lifespan;
		}

		public override Color GetColor()
		{
			if (g.Tick > _deathFrame - FadeOut)
			{
				// Fades from half strength to 0 over the last FadeOut ticks. With _deathFrame 1000
				// at tick 985, the elapsed fade is 30 - 15 = 15, halfway, which gives 0.25.
				return _owner.GetColor() * ease.Linear(0.5f, 0f, FadeOut - (_deathFrame - g.Tick), FadeOut);
			}
			else
			{
				return _owner.GetColor() * 0.5f;
			}
		}

		public static MPlayer GetRightfulOwner(MActor actor)
		{
			// Anything that is neither a player nor a summon, such as an enemy, has no owner and
			// returns null.
			if (actor is MPlayer) { return actor as MPlayer; }
			else if (actor is MSummon) { return (actor as MSummon).Owner; }
			return null;
		}
	}

	class MDecoy : MSummon
	{
		public MDecoy(SGame game, MPlayer player, Vector2 pos, int lifespan)
			: base(game, player, pos, lifespan)
		{
		}

		public override void Update(AnimationManager anim)
		{
			// Moves opposite to the owner at half its speed, so the decoy drifts away as the
			// player moves.
			Delta = -_owner.Delta / 2f;
			Rotation = _owner.Rotation;
			// Destroy is called past expiry, but the base update still runs for this tick.
			if (g.Tick > _deathFrame)
			{
				Destroy();
			}
			base.Update(anim);
		}

		public override int Damage(int amount)
		{
			return 0;
		}

		public override ImageAsset GetImage()
		{
			// Uses the owner's own sprite at three quarters of the owner's scale, so it reads as a
			// copy of the player.
			return _owner.GetImage();
		}

		public override float GetScale()
		{
			return 0.75f * _owner.GetScale();
		}

	}

	[AutoInitialize]
	class MShieldWallPiece : MSummon
	{
		public static ImageAsset imgCircle = new ImageAsset("player/shield wall");
		public MShieldWallPiece(SGame game, MPlayer player, Vector2 pos, int lifespan)
			: base(game, player, pos, lifespan)
		{
		}

		public override void Update(AnimationManager anim)
		{
			Delta = Vector2.Zero;
			if (g.Tick > _deathFrame)
			{
				Destroy();
			}
			base.Update(anim);
		}

		public override int Damage(int amount)
		{
			return 0;
		}

		public override ImageAsset GetImage()
		{
			return imgCircle;
		}

		/// <summary>
		/// Discards all movement, so the piece stays in place even if something changes its Delta.
		/// </summary>
		protected override Vector2 ApplyDelta(MRoom room, Vector2 delta, ref bool hit)
		{
			return Vector2.Zero;
		}
	}

	class MTurret : MSummon
	{
		/// <summary>
		/// These copies are built from the owner's weapon templates and bound to the turret. The
		/// owner's weapons are kept separately so their fire events can be unhooked.
		/// </summary>
		MWeapon _primary;
		MWeapon _secondary;
		MWeapon _ownerPrimary;
		MWeapon _ownerSecondary;

		public MTurret(SGame game, MPlayer player, Vector2 pos, int lifespan)
			: base(game, player, pos, lifespan)
		{
			if (player.Weapon != null)
			{
				_primary = new MWeapon(player.Weapon.Template, this);
				_ownerPrimary = player.Weapon;
				// Every shot from the owner's primary weapon makes the turret fire its copy.
				// OnDead removes this handler.
				player.Weapon.evFire += Weapon_evFire;
			}
			if (player.Secondary != null)
			{
				_secondary = new MWeapon(player.Secondary.Template, this);
				_ownerSecondary = player.Secondary;
				player.Secondary.evFire += Secondary_evFire;
			}
		}

		void Secondary_evFire(MWeapon weapon, SGame game)
		{
			_secondary.ForceFire(game);
		}

		void Weapon_evFire(MWeapon weapon, SGame game)
		{
			_primary.ForceFire(game);
		}

		public override int Damage(int amount)
		{
			return 0;
		}

		public override void Update(AnimationManager anim)
		{
			Delta = Vector2.Zero;
			Rotation = _owner.Rotation;
			if (g.Tick > _deathFrame)
			{
				Destroy();
			}
			// The null checks cover an owner who had no weapon in that slot at spawn.
			_primary?.Update(_game, anim, false, this);
			_secondary?.Update(_game, anim, false, this);
			base.Update(anim);
		}

		public override void OnDead()
		{
			// Unsubscribes from the weapons the owner held at spawn, even if the owner has
			// changed weapon since.
			if (_ownerSecondary != null)
			{
				_ownerSecondary.evFire -= Secondary_evFire;
			}
			if (_ownerPrimary != null)
			{
				_ownerPrimary.evFire -= Weapon_evFire;
			}
		}

		public override ImageAsset GetImage()
		{
			// Always drawn with TShip.imgSniper, whatever ship the owner flies.
			return TShip.imgSniper;
		}

		public override float GetScale()
		{
			return 0.75f * _owner.GetScale();
		}
	}
}
