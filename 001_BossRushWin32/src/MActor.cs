/*
 * Runs per-frame combat and movement for game actors, along with a small wrapper that gates a
 * player ability by cooldown and charges. MActor holds hit points, invincibility frames and timed
 * freeze, slow and stun states, each compared against g.Tick. Each frame, PreUpdate clears the
 * movement delta, subclasses fill Delta, and ApplyPhysics caps the speed, pushes the actor away
 * from actors it overlaps, and resolves wall hits one axis at a time. ApplyPhysics then applies
 * damage from overlapping threat bullets. Damage, CheckForDeath and OnDead share the HP field,
 * where -1 marks an actor that has died and can be removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GameLib;
using Microsoft.Xna.Framework.Graphics;

namespace BossRushWin32
{
    /// <summary>
    /// Wraps a TAbility for one player, adding a cooldown counted in ticks and an optional limited
    /// number of charges.
    /// </summary>
    class MAbility
    {
        public TAbility Ability;
        MPlayer _player;
        public int Charges;
        public bool Unlimited;
        int _availableOnFrame;
        public int Cooldown;
        public MAbility(MPlayer player, TAbility ability, bool unlimited, int cooldown, int uses = 0)
        {
            _player = player;
            Cooldown = cooldown;
            Unlimited = unlimited;
            Ability = ability;
            Charges = uses;
        }

        /// <summary>
        /// Does nothing unless CanTriggerNow passes; a successful trigger starts the cooldown and
        /// spends one charge when the ability is limited.
        /// </summary>
        public void Trigger(SGame game, List<Bullet> enemyBullets)
        {
            if (!CanTriggerNow()) return;
            Ability.Trigger(game, _player);
            _availableOnFrame = g.Tick + Cooldown;
            if (!Unlimited)
                Charges--;
        }

        public bool CanTriggerNow()
        {
            // The comparison is strict, so an ability triggered at tick 100 with cooldown 60 can
            // fire again from tick 161. A limited ability with no charges left stays blocked.
            return _availableOnFrame < g.Tick && Ability.CanTrigger(_player) && (Unlimited || Charges > 0);
        }

        public float PercentToCooldown()
        {
            // Fraction of the cooldown still to run, e.g. available on 130 at tick 100 with
            // cooldown 60 gives 0.5. Past the cooldown the value goes negative, and a zero
            // Cooldown divides by zero as a float.
            return 1.0f * (_availableOnFrame - g.Tick) / Cooldown;
        }
    }

    /// <summary>
    /// Base for moving, damageable game objects. Position and CollisionRadius come from the base
    /// constructor, while BulletCollisionRadius is a separate radius used only for bullet hits.
    /// </summary>
    class MActor:ICollidable, IDamageable
    {
        /// <summary>
        /// 0 means just killed and -1 means dead and handled; IsDead treats both as dead, while
        /// ReadyForCleanup accepts only -1.
        /// </summary>
        public int HP;
        float _rotation;
        public float BulletCollisionRadius;
        int _cooldown;
        int _invincFrames;
        int _slowedUntil;
        int _frozenUntil;
        int _stunnedUntil;
        protected SGame _game;
        public float Z;
        public event Action<MActor> evOnDead;

        protected MRoom _room { get { return _game.Room; } }
        public Vector2 Delta = Vector2.Zero;
        public Vector2 PrevDelta = Vector2.Zero;
        /// <summary>
        /// Extra velocity added on top of Delta in ApplyPhysics; it is not speed-capped and decays
        /// by 10% each call.
        /// </summary>
        public Vector2 Kickback = Vector2.Zero;

        public MActor(SGame game, Vector2 pos, float collide, float bulletCollide):base(pos,collide)
        {
            _game = game;
            BulletCollisionRadius = bulletCollide;
            // MaxHP is virtual, so a subclass override runs here before the subclass constructor
            // body.
            HP = MaxHP();
        }

        public bool IsDead()
        {
            return HP <= 0;
        }

        public virtual bool ReadyForCleanup()
        {
            return HP < 0;
        }

        /// <summary>
        /// A negative amount heals, capped at MaxHP. Any call that gets past the first check, even
        /// one that does not kill, starts fresh invincibility frames, so further hits in the next
        /// frames return 0.
        /// </summary>
        public virtual int Damage(int amount)
        {
            if (IsInvincible() || IsDead()) return 0;
            int ret = HP;
            if (!IsDead())
            {
                HP -= amount;
                if (HP < 0) HP = 0;
                if (HP > MaxHP()) HP = MaxHP();
                onDamaged();
            }
            
            CheckForDeath();
            GiveIFrames();
            // Returns the HP removed; a killing blow counts one more, as death sets HP to -1, e.g.
            // 3 HP hit for 5 returns 4.
            return ret - HP;
        }

        protected void CheckForDeath()
        {
            // Only an HP of exactly 0 triggers this, and HP is set to -1 first, so OnDead and
            // evOnDead run once per death.
            if (HP == 0)
            {
                HP = -1;
                OnDead();
                evOnDead?.Invoke(this);
            }
        }



        public void GiveIFrames()
        {
            _invincFrames = GetInvulnFrames();
        }

        public virtual bool IsInvincible()
        {
            return _invincFrames > 0;
        }


        public virtual void OnDead()
        {
            HP = -1;
        }



        int IDamageable.HP()
        {
            return HP;
        }

        public virtual int MaxHP()
        {
            return 5;
        }


        public Vector2 GetPosition()
        {
            return Position;
        }

        public float Radius()
        {
            return CollisionRadius;
        }

        /// <summary>
        /// Unlike a killing blow, this does not raise evOnDead.
        /// </summary>
        public void Destroy()
        {
            HP = -1;
            OnDead();
        }

        public float Rotation
        {
            get => _rotation;
            // While frozen, new rotations are silently dropped.
            set
            {
                if (Frozen) return;
                _rotation = value;
            }
        }

        public static void Load()
        {
            TShip.Load();
            MEnemy.Load();
        }

        public virtual void PreUpdate()
        {
            // Keeps last frame's movement and clears Delta, so subclasses build movement from zero
            // each frame.
            PrevDelta = Delta;
            Delta = Vector2.Zero;
            if (_invincFrames > 0)
                _invincFrames--;

        }

        public virtual void Update(AnimationManager anim)
        {
            _cooldown--;
        }

        public virtual void CheckEnemyCollision(MActor enemy)
        {

        }

        protected virtual bool CollidesWithFriends {get {return true;}}
        /// <summary>
        /// Speed is capped before the push from overlapping actors is added, so a push can take the
        /// actor past its maximum speed. X and Y are moved separately so that blocked motion on one
        /// axis still lets the actor slide along a wall on the other.
        /// </summary>
        public void ApplyPhysics(MRoom room, List<Bullet> threats, List<MActor> friendlies, List<MActor> enemies)
        {
            NormalizeDelta();

            if (CollidesWithFriends)
                BounceOff(friendlies);
            BounceOff(enemies);
            Vector2 dx = new Vector2(Delta.X + Kickback.X, 0);
            Vector2 dy = new Vector2(0, Delta.Y + Kickback.Y);

            bool hit = false;
            dx = ApplyDelta(room, dx, ref hit);
            dy = ApplyDelta(room, dy, ref hit);

            Vector2 prev = Delta;
            Delta = new Vector2(dx.X, dy.Y);
            // The hook receives the requested delta and may rewrite the delta that was cut by
            // walls before it is applied.
            if (hit)
                onWallCollision(prev, ref Delta);
            Position += Delta;


            Kickback *= 0.9f;

            // Every overlapping bullet is processed, but after the first one lands the
            // invincibility frames make later bullets in the same frame report 0 damage. They
            // still reach onBulletHit and bullet.Hit.
            foreach (var bullet in threats.Where(bb=>bb.CollidesWithActors()))
            {
                if (bullet.CollidesWith(Position, BulletCollisionRadius))
                {
                    
                        int actDmg = Damage(bullet.GetDamage());
                        
                        onBulletHit(bullet, actDmg);
                        bullet.Hit(_game, this, actDmg);
                    
                    
                }
            }

        }

        protected virtual void onDamaged()
        {
        }

        protected virtual void onBulletHit(Bullet b, int actDmg)
        {
            // A critical hit applies its modifier's effect: freeze for 180 ticks, stun for 360, or
            // a fire or poison spell at the bullet position credited to the owner
            // MSummon.GetRightfulOwner returns. The damage display uses the bullet's color only
            // for crits.
            Color c;
            if (b.Crit)
            {
                var owner = MSummon.GetRightfulOwner(b._owner);
                if (b.CritModifier == TWeapon.eCritModifier.Freeze)
                {
                   FreezeUntil(g.Tick + 180);
                }
                else if (b.CritModifier == TWeapon.eCritModifier.Stun)
                {
                    StunUntil(g.Tick + 360);
                }
                else if (b.CritModifier == TWeapon.eCritModifier.Fire)
                {
                    
                    var sp = new TSpell.SmallFire(b.Position, 90, _game._floor/10+1);
                    _game.GenerateSpellEffect(owner,b.Position, sp);
                }
                else if (b.CritModifier == TWeapon.eCritModifier.Poison)
                {
                    var sp = new MSpell.PoisonCloud(_game,b._owner, b.Position, 32);
                    _game.GenerateSpellEffect(sp, owner);
                }
            }
            if (b.Crit)
                c = b.GetColor();
            else
                c = Color.White;
            _game.TriggerDamage(this, b.Direction, actDmg, c);
        }

        protected virtual void onWallCollision(Vector2 orig, ref Vector2 diff)
        {
        }

        protected virtual void onCollidesWith(MActor act)
        {
        }

        private void BounceOff(List<MActor> friendlies)
        {
            if (friendlies == null) return;
            foreach (var friend in friendlies)
            {
                if (friend != this && CollidesWith(friend))
                {
                    var diff = Position - friend.Position;
                    // Two actors at the same spot would give a zero vector, which cannot be
                    // normalized, so a fixed diagonal is used instead.
                    if (diff == Vector2.Zero) diff = Vector2.One;
                    diff.Normalize();
                    // The push grows with the other actor's radius, e.g. radius 20 adds 4 units
                    // away from it.
                    Delta += diff * friend.CollisionRadius / 5;
                    onCollidesWith(friend);
                }
            }
        }

        public virtual bool CollidesWith(MActor act)
        {
            return Vector2.DistanceSquared(act.Position, Position) < (act.CollisionRadius + CollisionRadius) * (act.CollisionRadius + CollisionRadius);
        }
        public bool CollidesWith(MPickup pick)
        {
            return Vector2.DistanceSquared(pick.Position, Position) < (pick.Radius + CollisionRadius) * (pick.Radius + CollisionRadius);
        }

        public bool CollidesWith(Vector2 pos, float radius)
        {
            float cr = radius + CollisionRadius;
            return Vector2.DistanceSquared(pos, Position) < cr * cr;
        }

        protected void NormalizeDelta()
        {
            float base_speed = GetMaxSpeed();
            // Frozen stops movement entirely; otherwise being slowed divides the speed by
            // SlowAmount, e.g. 2.5 / 8 = 0.3125.
            if (_frozenUntil > g.Tick) base_speed = 0;
            else if (_slowedUntil > g.Tick) base_speed /= SlowAmount();
            _NormalizeDelta(base_speed);
        }

        protected virtual void _NormalizeDelta(float baseSpeed)
        {
            if (Delta.LengthSquared() > baseSpeed * baseSpeed)
            {
                Delta.Normalize();
                Delta *= baseSpeed;
            }
        }

        protected virtual float SlowAmount()
        {
            return 8f;
        }

        protected virtual Vector2 ApplyDelta(MRoom room, Vector2 delta, ref bool hit)
        {
            var d = delta;
            // Length 3 gives 4 attempts. Each blocked attempt shrinks d along an ease from the
            // full delta toward zero and records the hit.
            int stepCount = (int)delta.Length()+1;
            for (int i = 0; i < stepCount; i++)
            {
                var newpos = Position + d;
                if (!room.CircleBoxCollision(newpos, (int)CollisionRadius, UseDetailedCollision)) break;
                hit = true;
                d = ease.Ease2D(ease.Linear, delta, Vector2.Zero, i + 1, stepCount);
            }
            return d;
        }

        protected virtual bool UseDetailedCollision => false;

        public void FreezeUntil(int tick)
        {
            _frozenUntil = tick;
        }

        public bool Frozen => _frozenUntil > g.Tick;
        

        public void SlowUntil(int tick)
        {
            _slowedUntil = tick;
        }


        public void StunUntil(int tick)
        {
            _stunnedUntil = tick;
        }

        public bool Stunned => _stunnedUntil > g.Tick;

        public void TryFire()
        {
            if (_cooldown > 0 || Stunned) return;
            FireBullet();
            _cooldown = GetCooldown();
            // Slowing doubles the next wait, e.g. the default 15 becomes 30. _cooldown counts down
            // in Update.
            if (_slowedUntil > g.Tick) _cooldown *= 2;
        }

        
       


        protected virtual void FireBullet()
        {
        }

        public Vector2 GetBulletSpawnPosition()
        {
            return Position + math.DirectionToVector(Rotation) * CollisionRadius;
        }

        public virtual float GetMaxSpeed()
        {
            return 2.5f;
        }

        public virtual int GetCooldown()
        {
            return 15;
        }

        public virtual int GetInvulnFrames()
        {
            return 10;
        }
        public virtual ImageAsset GetImage()
        {
            return null;
        }

        public virtual Color GetColor()
        {
            if (Stunned) return Color.Purple;
            else if (Frozen) return Color.Blue;
            return Color.White;
        }

        public virtual float GetScale()
        {
            return 1.0f;
        }

        public virtual void Draw(Camera cam)
        {
            
            // Blinks while invincible: the actor is drawn on 2 of every 4 frame counts and always
            // once the count is 0.
            if (_invincFrames % 4 < 2)
                GScreen.Draw(GetImage(), cam.Fake3DVector(Position, Z), GetColor(), -0.15f, GetScale() * 0.25f,Rotation);
        }
    }
}
