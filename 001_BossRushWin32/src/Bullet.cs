/*
 * Models every projectile in the game as a Bullet or one of its nested subclasses. Each one is
 * moved step by step by Update and tested against actors through CollidesWith, CollidesWithActors
 * and Hit. Reset fills the shared state: position, direction, the movement vector Delta, damage
 * (doubled on a crit) and CleanupAt. Hits and wall contact in the base class set CleanupAt to the
 * current g.Tick, and Draw fades the image over the last ten ticks before it. Subclasses change
 * behaviour by overriding Setup, Update, the collision tests, wall handling and the visual
 * getters. Several subclasses repeat the same friction and axis-flip bounce routine rather than
 * sharing it.
 */
namespace BossRushWin32
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using GameLib;

    [AutoInitialize(AutoInitialize.eLoadBy.Ready, "", 1)]
    internal class Bullet
    {
        #region Resources
        /// <summary>
        /// Static images shared by every bullet; the base GetImage returns imgBullet, and each
        /// subclass that overrides it picks one of the others.
        /// </summary>
        public static ImageAsset imgBullet = new ImageAsset("bullet/pew");
        public static ImageAsset imgSquare = new ImageAsset("bullet/square");
        public static ImageAsset imgCircle = new ImageAsset("bullet/circle");
        public static ImageAsset imgArrow = new ImageAsset("bullet/arrow");
        public static ImageAsset imgGrenade = new ImageAsset("bullet/grenade");
        public static ImageAsset imgMine = new ImageAsset("bullet/mine");
        public static ImageAsset imgHealthArrow = new ImageAsset("bullet/health arrow");
        public static ImageAsset imgRocket = new ImageAsset("bullet/rocket");
        public static ImageAsset imgX = new ImageAsset("bullet/x");
        #endregion
        #region Member Variables
        /// <summary>
        /// Centre of the bullet, used for drawing, the default collision tests and wall checks.
        /// </summary>
        public Vector2 Position;
        /// <summary>
        /// Heading in radians, as taken by math.DirectionToVector; the default visual rotation also
        /// uses it.
        /// </summary>
        public float Direction;
        /// <summary>
        /// Movement per update before DeltaForTurn scales it; several subclasses apply friction or
        /// steering to it.
        /// </summary>
        Vector2 Delta;
        /// <summary>
        /// Tick at which the bullet's life ends; Hit and OnCollidesWithWall pull it forward to the
        /// current g.Tick.
        /// </summary>
        public int CleanupAt;
        public bool DidHit;
        public bool Crit;
        public TWeapon.eCritModifier CritModifier;
        /// <summary>
        /// Base damage, already doubled by Reset when the shot is a crit.
        /// </summary>
        int _damage;
        /// <summary>
        /// While g.Tick is below this value, DeltaForTurn moves the bullet at a quarter of its
        /// speed; the field starts at 0.
        /// </summary>
        int _slowUntil;
        public MActor _owner;
        #endregion
        #region Constructors
        /// <summary>
        /// All setup goes through Reset. Subclass constructor bodies run after it, so any field
        /// they assign overrides what Reset set.
        /// </summary>
        public Bullet(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed, bool crit, TWeapon.eCritModifier mod)
        {
            Reset(owner, pos, direction, momentum, duration, baseDamage, speed, crit, mod);
        }
        /// <summary>
        /// Identical to the base bullet, drawn with imgBullet and rotated to its heading.
        /// </summary>
        public class WeakPlayer : Bullet
        {
            public WeakPlayer(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, crit, mod)
            { }
        }
        /// <summary>
        /// An enemy shot that never crits and is drawn as an unrotated square.
        /// </summary>
        public class WeakEnemy : Bullet
        {
            public WeakEnemy(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, false, TWeapon.eCritModifier.ExtraDamage)
            { }
            public override float GetVisualRotation() { return 0; }
            public override ImageAsset GetImage() { return imgSquare; }
        }
        /// <summary>
        /// A round enemy shot whose Radius grows after spawning; the same Radius drives its scale,
        /// its actor collision and its wall checks.
        /// </summary>
        public class BigEnemy : Bullet
        {
            /// <summary>
            /// Collision and wall-probe radius; it starts at 1 until Setup's animation enlarges it.
            /// </summary>
            private float Radius;
            public BigEnemy(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, false, TWeapon.eCritModifier.ExtraDamage)
            {
                Radius = 1;
            }
            /// <summary>
            /// Grows Radius from 1 to half the circle image width over 60 animation steps with an
            /// ease-out curve, truncated to whole units. GetScale divides by the same half-width,
            /// so the scale reaches 1 when the growth ends.
            /// </summary>
            public override void Setup(SGame game, MRoom room)
            {
                int dur = 60;
                game.WorldAnimator.AddAnimation(new AFor(dur, i =>
                {
                    Radius = (int)ease.OutQuad(1, imgCircle.Width / 2, i, dur);
                }));
            }
            public override float GetScale()
            {
                return 1.0f * Radius / (imgCircle.Width / 2);
            }
            /// <summary>
            /// Two-circle overlap on squared distances: true when the centres are closer than the
            /// sum of both radii.
            /// </summary>
            public override bool CollidesWith(Vector2 pos, float radius)
            {
                return (pos - Position).LengthSquared() < (radius + Radius) * (radius + Radius);
            }
            /// <summary>
            /// Probes only the four points one Radius away along the axes; the bullet counts as
            /// hitting a wall if any of them reports a bullet collision.
            /// </summary>
            protected override bool CheckForWallCollisions(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
                if (room.BulletCollision(Position + new Vector2(Radius, 0))) return true;
                if (room.BulletCollision(Position + new Vector2(-Radius, 0))) return true;
                if (room.BulletCollision(Position + new Vector2(0, Radius))) return true;
                if (room.BulletCollision(Position + new Vector2(0, -Radius))) return true;
                return false;
            }
            public override float GetVisualRotation() { return 0; }
            public override ImageAsset GetImage() { return imgCircle; }
        }
        public class EnemyShot : Bullet
        {
            public EnemyShot(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, crit, mod)
            { }
            public override ImageAsset GetImage() { return imgSquare; }
        }
        /// <summary>
        /// Adds g.rand.Next(10) ticks to the lifetime, so flames fired together expire at slightly
        /// different times.
        /// </summary>
        public class Fire : Bullet
        {
            public Fire(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, duration + g.rand.Next(10), baseDamage, speed, crit, mod)
            { }
            public override ImageAsset GetImage() { return imgSquare; }
            /// <summary>
            /// Scales the inherited crit or white colour by 0.75.
            /// </summary>
            public override Color GetColor() { return base.GetColor() * 0.75f; }
        }
        public class Arrow : Bullet
        {
            public Arrow(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, crit, mod)
            {
                CleanupAt = g.Tick + duration;
            }
            public override ImageAsset GetImage() { return imgArrow; }
        }
        public class Sniper : Bullet
        {
            public Sniper(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, crit, mod)
            { }
            public override ImageAsset GetImage() { return imgSquare; }
        }
        public class ChargeShot : Bullet
        {
            public ChargeShot(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, crit, mod)
            { }
            public override ImageAsset GetImage() { return imgSquare; }
        }
        /// <summary>
        /// Instant hit-scan beam. Speed 0 and an empty Update keep it in place, and it lives for 20
        /// ticks only so that it can be drawn fading out.
        /// </summary>
        public class RailGun : Bullet
        {
            /// <summary>
            /// Far end of the beam, fixed once by Setup's ray cast.
            /// </summary>
            Vector2 _target;
            /// <summary>
            /// The single tick on which the beam may damage actors.
            /// </summary>
            int _hitTick;
            public RailGun(MActor owner, Vector2 pos, float direction, int baseDamage, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, Vector2.Zero, 20, baseDamage, 0, crit, mod)
            {
            }

            public override void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
            }
            /// <summary>
            /// Ray casts up to 9999 units along Direction and always explodes breakables within 16
            /// of the end point, wall or not. It then kicks up dust turned 90 degrees from the
            /// beam's facing and leaves residue along the whole line.
            /// </summary>
            public override void Setup(SGame game, MRoom room)
            {
                _hitTick = g.Tick + 1;
                _target = room.RayCast(Position, Direction, 9999);
                room.ExplodeBreakables(_target, 16);
                game.KickupDust(_target, math.RadiansToDegrees(math.FacingDirection(Position, _target)) + 90);
                game.KickupLasrResidue(Position, _target);
            }
            /// <summary>
            /// The beam is tested as a segment one unit wide, not as a point.
            /// </summary>
            public override bool CollidesWith(Vector2 pos, float radius)
            {
                return LineCircleCollsion(Position, _target, 1, pos, radius);
            }
            /// <summary>
            /// Compares against g.Tick + 1 as set by Setup, so actors can be hit on that one tick
            /// only, even though the beam stays drawn for 20.
            /// </summary>
            public override bool CollidesWithActors() { return _hitTick == g.Tick; }
            /// <summary>
            /// Marks the hit but leaves CleanupAt alone, so the beam keeps drawing after it
            /// connects.
            /// </summary>
            public override void Hit(SGame game, MActor act, int actDmg)
            {
                DidHit = true;
            }

            /// <summary>
            /// Inflates the target radius by the line width and works in squared distances. It
            /// returns true if either endpoint lies inside the inflated circle. Otherwise it
            /// rotates the target into the segment's frame, where Y must lie between minus the
            /// segment length and 0 and X is the perpendicular distance. Example: a segment of
            /// length 10, a target 5 along and 2 aside, radius 3 and width 1 give 16 as the limit
            /// and dif (2,-5). Y ≤ 0, 25 ≤ 100 and 4 ≤ 16, so the result is true.
            /// </summary>
            public static bool LineCircleCollsion(Vector2 start, Vector2 end, float lineWidth, Vector2 target, float targetRadius)
            {
                float tar_raid = targetRadius + lineWidth;
                tar_raid *= tar_raid;
                if ((start - target).LengthSquared() < tar_raid) return true;
                if ((end - target).LengthSquared() < tar_raid) return true;
                float dir = math.FacingDirection(start, end);
                Vector2 dif = math.RotateAroundPoint(Vector2.Zero, target - start, -dir);
                if (dif.Y > 0) return false;
                if (dif.Y * dif.Y > (end - start).LengthSquared()) return false;
                if (dif.X * dif.X > tar_raid) return false;
                return true;
            }
            /// <summary>
            /// The beam reports itself as being in every region, whatever its start position.
            /// </summary>
            public override bool InRegion(Vector2 topLeft, Vector2 bottomRight) { return true; }
            public override void Draw()
            {
                // The fade amount comes from ease.InQuad over the ticks left out of the 20-tick
                // lifetime.
                Color c = util.FadeToBlack(GetColor(), ease.InQuad(0, 1, CleanupAt - g.Tick, 20));
                GScreen.DrawSimpleLine(Position, _target, c);
            }
        }
        /// <summary>
        /// Range-limited beam that lives 10 ticks. A dummy beam still raises dust and breaks
        /// breakables, but it never collides and leaves no residue.
        /// </summary>
        public class Laser : Bullet
        {
            Vector2 _target;
            float _range;
            bool _dummy;
            public Laser(MActor owner, Vector2 pos, float direction, int baseDamage, float range, bool crit, TWeapon.eCritModifier mod, bool dummy)
                : base(owner, pos, direction, Vector2.Zero, 10, baseDamage, 0, crit, mod)
            {
                _dummy = dummy;
                _range = range;
            }

            public override void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
            }
            public override void Setup(SGame game, MRoom room)
            {
                bool hitWall;
                // RayCast stops at the first wall within _range. Breakables explode only when a
                // wall was hit, unlike RailGun, which always explodes them.
                _target = room.RayCast(Position, Direction, _range, out hitWall);
                if(hitWall)
                    room.ExplodeBreakables(_target, 16);
                game.KickupDust(_target, math.RadiansToDegrees(math.FacingDirection(Position, _target)) + 90);
                if (!_dummy)
                    game.KickupLasrResidue(Position, _target);
            }
            /// <summary>
            /// Unlike RailGun there is no single-tick limit, so a non-dummy laser can collide on
            /// every tick of its life.
            /// </summary>
            public override bool CollidesWith(Vector2 pos, float radius)
            {
                if (_dummy) return false;
                return RailGun.LineCircleCollsion(Position, _target, 1, pos, radius);
            }
            public override void Hit(SGame game, MActor act, int actDmg)
            {
                DidHit = true;
            }

            public override bool InRegion(Vector2 topLeft, Vector2 bottomRight) { return true; }
            public override void Draw()
            {
                // Always light yellow, whatever the crit state, drawn 5 wide and fading over the
                // 10-tick lifetime.
                Color c = util.FadeToBlack(Color.LightYellow, ease.InQuad(0, 1, CleanupAt - g.Tick, 10));
                GScreen.DrawLine(Position, _target, c, 5);
            }
        }
        /// <summary>
        /// A zero-damage arrow that speeds up over time. It spawns a shield pickup from an enemy it
        /// hits, but only once it has existed for more than _delay ticks.
        /// </summary>
        public class HealthArrow : Bullet
        {
            /// <summary>
            /// Tick of construction, the base for the fade-in, the speed ramp and the pickup delay.
            /// </summary>
            int _start;
            const int _delay = 60;
            public HealthArrow(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed = 0.2f, bool crit = false, TWeapon.eCritModifier mod = TWeapon.eCritModifier.ExtraDamage)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, crit, mod)
            {
                _start = g.Tick;
            }
            public override ImageAsset GetImage() { return imgHealthArrow; }
            public override Color GetColor()
            {
                // Fades in from transparent to yellow over the first 60 ticks, then stays yellow.
                int diff = g.Tick - _start;
                if (diff > _delay) return Color.Yellow;
                return math.Fade(Color.Transparent, Color.Yellow, diff, _delay);
            }
            public override void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
                // Rebuilds Delta each update from Direction, with a speed ramped linearly from 0.2
                // to 6 across 140 ticks since _start. Because of this rebuild the constructor's
                // speed argument only sets the first Delta.
                Delta = math.DirectionToVector(Direction);
                Delta *= ease.Linear(.2f, 6, g.Tick - _start, 140);
                // On wall contact it ends its life but still moves this step, and it makes no base
                // wall check.
                if (room.PointCollision(Position)) CleanupAt = g.Tick;
                Position += DeltaForTurn();
            }
            public override int GetDamage()
            {
                return 0;
            }
            public override void Hit(SGame game, MActor act, int actDmg)
            {
                // Before the delay has passed, or for a non-enemy, the hit just ends the arrow
                // with no smoke or pickup.
                if (g.Tick - _start > _delay)
                    if (act is MEnemy)
                    {
                        game.PuffSmoke(act.Position, 20);
                        game.DropShieldPickup(act.Position);
                    }
                base.Hit(game, act, actDmg);
            }
        }
        /// <summary>
        /// Homes on a fixed point by turning one degree per update until it is within one degree of
        /// the target bearing.
        /// </summary>
        public class Curve : Bullet
        {
            Vector2 _target;
            float _speed;
            public Curve(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed, Vector2 target, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, crit, mod)
            {
                _speed = speed;
                _target = target;
            }

            public override void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
                float dir = math.FacingDirection(_target - Position);
                // Delta is rebuilt at _speed only while turning; once aligned, the last Delta is
                // kept. A target 90 degrees off takes about 89 updates to line up.
                float diff = math.DiffBetweenDirections(dir, Direction);
                if (System.Math.Abs(diff) > math.DegreesToRadians(1))
                {
                    Direction += math.DegreesToRadians(System.Math.Sign(diff));
                    Delta = math.DirectionToVector(Direction) * _speed;
                }
                // The base then moves the bullet and runs the usual wall check.
                base.Update(game, room, targets);
            }
        }
        public class EnemySplitOnHit : Bullet
        {
            /// <summary>
            /// Spin angle for drawing and for aiming the split, advanced 5 degrees per update and
            /// unrelated to the flight direction.
            /// </summary>
            float _rot;
            public EnemySplitOnHit(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, false, TWeapon.eCritModifier.ExtraDamage)
            {
                _rot = Direction;
            }

            public override void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
                _rot += math.DegreesToRadians(5);
                base.Update(game, room, targets);
            }
            public override void OnCollidesWithWall(SGame game, MRoom room)
            {
                // Spawns four WeakEnemy shots at _rot plus 45, 135, 225 and 315 degrees, each with
                // damage 1, speed 2 and duration 9999, before the base ends this bullet.
                for (int i = 0; i < 4; i++)
                {
                    WeakEnemy wp = new WeakEnemy(_owner, Position, _rot + math.fPI / 2 * i + math.fPI / 4, Vector2.Zero, 9999, 1, 2);
                    game.AddEnemyBullet(wp);
                }
                base.OnCollidesWithWall(game, room);
            }
            public override float GetVisualRotation()
            {
                return _rot;
            }
            public override ImageAsset GetImage()
            {
                return imgX;
            }
        }
        /// <summary>
        /// Player grenade with friction that bounces off walls and explodes on a timer rather than
        /// on contact with actors.
        /// </summary>
        public class Grenade : Bullet
        {
            float Radius;
            /// <summary>
            /// Explosion tick, duration ticks after spawn; the bullet's own lifetime is ten times
            /// duration, so the timer normally comes first.
            /// </summary>
            int Timer;
            public delegate void ExplosionHandler(Grenade g, MRoom room);
            public Grenade(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage,
                            float speed, float radius, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, duration * 10, baseDamage, speed, crit, mod)
            {
                Radius = radius;
                Timer = g.Tick + duration;
            }

            public override ImageAsset GetImage() { return imgSquare; }
            public override bool CollidesWithActors() { return false; }
            public override void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
                // 5% friction per update: a speed of 4 falls to about 2.4 after 10 updates.
                Delta *= 0.95f;
                // Strict comparison, so the explosion happens one tick after Timer. The grenade
                // still moves this step after CleanupAt is set.
                if (g.Tick > Timer)
                {
                    game.BulletExplosion(_owner, Position, Radius, GetDamage());
                    CleanupAt = g.Tick;
                }

                // Bounce: it first tries mirroring X, then Y, keeping the first flip whose next
                // position is clear. If both flips are blocked the grenade is removed without
                // exploding.
                if (room.PointCollision(Position))
                {
                    Vector2 alt = new Vector2(-Delta.X, Delta.Y);
                    if (!room.PointCollision(Position + alt))
                    {
                        Delta = alt;
                    }
                    else
                    {
                        alt = new Vector2(Delta.X, -Delta.Y);
                        if (!room.PointCollision(Position + alt))
                        {
                            Delta = alt;
                        }
                        else
                        {
                            CleanupAt = g.Tick;
                        }
                    }
                    // Keeps the heading in line with the bounced motion; it is skipped for a zero
                    // vector, which has no facing.
                    if (Delta.LengthSquared() > 0)
                        Direction = math.FacingDirection(Delta);
                }

                Position += DeltaForTurn();
            }
        }
        /// <summary>
        /// A rocket that causes an area explosion of _radius both on an actor hit and on wall
        /// contact, then ends through the base handlers.
        /// </summary>
        public class MicroRocket : Bullet
        {
            float _radius;
            public MicroRocket(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage,
                            float speed, float radius, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, crit, mod)
            {
                _radius = radius;
            }
            public override void Hit(SGame game, MActor act, int actDmg)
            {
                game.BulletExplosion(act, Position, _radius, GetDamage());
                base.Hit(game, act, actDmg);
            }
            public override void OnCollidesWithWall(SGame game, MRoom room)
            {
                game.BulletExplosion(_owner, Position, _radius, GetDamage());
                base.OnCollidesWithWall(game, room);
            }
        }
        /// <summary>
        /// Stationary mine with speed 0 and a 3600-tick lifetime. It locks onto the nearest enemy
        /// in range, drifts toward it and explodes when close, on wall contact or when hit.
        /// </summary>
        public class ProxyMine : Bullet
        {
            float Radius;
            /// <summary>
            /// Current target; it is cleared when the target dies, and a new one is searched for
            /// only while it is null.
            /// </summary>
            MActor _target;
            public ProxyMine(MActor owner, Vector2 pos, float direction, Vector2 momentum, int baseDamage,
                            float radius, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, 60 * 60, baseDamage, 0, crit, mod)
            {
                Radius = radius;
            }

            public override ImageAsset GetImage() { return imgMine; }

            public override void Hit(SGame game, MActor act, int actDmg)
            {
                Explode(game);
            }
            public override void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
                // Decays any drift by 5% per update before moving.
                Delta *= 0.95f;
                Position += DeltaForTurn();

                if (room.PointCollision(Position))
                {
                    Explode(game);
                }
                if (_target != null)
                {
                    if (_target.IsDead())
                        _target = null;
                    else
                    {
                        Vector2 diff = _target.Position - Position;
                        // Triggers at half of Radius, since Radius²/4 is (Radius/2)².
                        if (diff.LengthSquared() < (Radius * Radius / 4))
                        {
                            Explode(game);
                        }
                        else
                        {
                            // Normalize on a zero vector would produce NaN components, so that
                            // case is skipped.
                            if (diff.X != 0 || diff.Y != 0)
                                diff.Normalize();
                            diff *= 4;
                            // Blends a 4-unit step toward the target into Delta with a 10-sample
                            // rolling average, so the mine turns gradually.
                            Delta = math.RollingAverage(Delta, diff, 10);
                        }
                    }
                }
                // Retargets only on ticks divisible by 10. It scans game.Enemies within Radius,
                // weights each by squared distance times 100 as an int, and takes the node
                // GetLowestNode returns.
                if (_target == null && g.Tick % 10 == 0)
                {
                    float rad = Radius * Radius;
                    Distributor<MActor> dist = new Distributor<MActor>(null);
                    foreach (MActor act in game.Enemies)
                    {
                        float dis = Vector2.DistanceSquared(Position, act.Position);
                        if (dis < rad)
                        {
                            dist.AddNode(act, (int)(dis * 100));
                        }
                    }
                    _target = dist.GetLowestNode();
                }
            }

            void Explode(SGame game)
            {
                // Explodes for _damage, which already includes the crit doubling from Reset.
                game.BulletExplosion(_owner, Position, Radius, _damage);
                CleanupAt = g.Tick;
            }
        }
        /// <summary>
        /// Rocket that steers toward the nearest actor in a 20-degree cone ahead and leaves a smoke
        /// puff every 8th GameEngine.Tick.
        /// </summary>
        public class SteerableRocket : Bullet
        {
            float _speed;
            public SteerableRocket(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, crit, mod)
            {
                _speed = speed;
            }
            public override ImageAsset GetImage() { return imgRocket; }
            public override Color GetColor() { return new Color(000, 148, 255); }
            public override void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
                MActor target = null;
                float targBestDist = float.MaxValue;
                // Among actors whose bearing is within 20 degrees of Direction, keeps the smallest
                // squared distance. On a tie the later actor wins, because only strictly larger
                // distances are skipped.
                foreach (MActor act in targets)
                {
                    Vector2 diff = act.Position - Position;
                    float lenSq = diff.LengthSquared();
                    if (lenSq > targBestDist) continue;
                    if (System.Math.Abs(math.DiffBetweenDirections(math.FacingDirection(diff), Direction)) > math.DegreesToRadians(20)) continue;
                    targBestDist = lenSq;
                    target = act;
                }
                if (target != null)
                {

                    float dir = math.FacingDirection(target.Position - Position);
                    float diff = math.DiffBetweenDirections(dir, Direction);
                    if (System.Math.Abs(diff) > math.DegreesToRadians(1))
                    {
                        // Turns one degree per update at most and rebuilds Delta at the launch
                        // speed, as Curve does.
                        Direction += math.DegreesToRadians(System.Math.Sign(diff));
                        Delta = math.DirectionToVector(Direction) * _speed;
                    }
                }
                if (GameEngine.Tick % 8 == 0)
                {
                    game.PuffOneSmoke(Position, 1f);
                }

                base.Update(game, room, targets);
            }
        }
        public class AcceleratingRocket : Bullet
        {
            public AcceleratingRocket(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float initSpeed, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, duration, baseDamage, initSpeed, crit, mod)
            {
            }
            public override ImageAsset GetImage() { return imgRocket; }
            public override void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
                // Keeps the current speed and adds 0.05 each update along Direction: an initial
                // speed of 2 reaches 3 after 20 updates. Slow effects do not change Delta, so the
                // ramp continues while slowed.
                float speed = Delta.Length();
                Delta = math.DirectionToVector(Direction) * (speed + 0.05f);
                if (GameEngine.Tick % 8 == 0)
                {
                    game.PuffOneSmoke(Position, 1f);
                }

                base.Update(game, room, targets);
            }
        }
        /// <summary>
        /// Enemy grenade that slides with 3% friction, bounces like Grenade and, once slow enough,
        /// turns into a TimeBomb spell effect of size 40.
        /// </summary>
        public class EnemyGrenade : Bullet
        {

            float Radius;
            public delegate void ExplosionHandler(EnemyGrenade g, MRoom room);
            public EnemyGrenade(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage,
                            float speed, float radius = 40, bool crit = false, TWeapon.eCritModifier mod = TWeapon.eCritModifier.ExtraDamage)
                : base(owner, pos, direction, momentum, duration * 10, baseDamage, speed, crit, mod)
            {
                Radius = radius;
            }

            public override ImageAsset GetImage() { return imgGrenade; }
            public override bool CollidesWithActors() { return false; }
            public override Color GetColor() { return Color.White * 0.5f; }
            public override void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
                Delta *= 0.97f;
                // Squared speed below 0.2 means a speed under about 0.447. A launch speed of 3
                // gets there after 63 updates.
                if (Delta.LengthSquared() < 0.2f)
                {
                    game.GenerateEnemySpellEffect(new MSpell.TimeBomb(game, this, Position, 40));
                    CleanupAt = g.Tick;
                }

                if (room.PointCollision(Position))
                {
                    Vector2 alt = new Vector2(-Delta.X, Delta.Y);
                    if (!room.PointCollision(Position + alt))
                    {
                        Delta = alt;
                    }
                    else
                    {
                        alt = new Vector2(Delta.X, -Delta.Y);
                        if (!room.PointCollision(Position + alt))
                        {
                            Delta = alt;
                        }
                        else
                        {
                            CleanupAt = g.Tick;
                        }
                    }
                    if (Delta.LengthSquared() > 0)
                        Direction = math.FacingDirection(Delta);
                }

                Position += DeltaForTurn();
            }
        }
        public class EnemyFlame : Bullet
        {

            float Radius;
            public EnemyFlame(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage,
                            float speed, float radius = 16, bool crit = false, TWeapon.eCritModifier mod = TWeapon.eCritModifier.ExtraDamage)
                : base(owner, pos, direction, momentum, duration * 10, baseDamage, speed, crit, mod)
            {
                Radius = radius;
            }

            public override ImageAsset GetImage() { return imgSquare; }
            public override bool CollidesWithActors() { return false; }
            public override Color GetColor() { return Color.Orange; }
            /// <summary>
            /// Enemy flame projectile: 4% friction per update. When it slows below a squared speed
            /// of 0.2 or touches a wall, it leaves an EnemyFlame spell effect of size 16 and ends.
            /// It never collides with actors.
            /// </summary>
            public override void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
                Delta *= 0.96f;
                if (Delta.LengthSquared() < 0.2f || room.PointCollision(Position))
                {
                    game.GenerateEnemySpellEffect(new MSpell.EnemyFlame(game, Position, 16));
                    CleanupAt = g.Tick;
                }

                Position += DeltaForTurn();
            }
        }
        /// <summary>
        /// Bullet that bounces off walls indefinitely. It skips the base wall check and ends early
        /// only when neither axis flip clears the wall.
        /// </summary>
        public class Bouncy : Bullet
        {
            public Bouncy(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed, bool crit, TWeapon.eCritModifier mod)
                : base(owner, pos, direction, momentum, duration, baseDamage, speed, crit, mod)
            { }
            public override ImageAsset GetImage() { return imgSquare; }
            public override void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
            {
                // Moves before testing, so the wall test sees the new position; the same flip
                // order as Grenade follows.
                Position += DeltaForTurn();
                if (room.PointCollision(Position))
                {
                    Vector2 alt = new Vector2(-Delta.X, Delta.Y);
                    if (!room.PointCollision(Position + alt))
                    {
                        Delta = alt;
                    }
                    else
                    {
                        alt = new Vector2(Delta.X, -Delta.Y);
                        if (!room.PointCollision(Position + alt))
                        {
                            Delta = alt;
                        }
                        else
                        {
                            CleanupAt = g.Tick;
                        }
                    }
                    if (Delta.LengthSquared() > 0)
                        Direction = math.FacingDirection(Delta);
                }
            }
        }
        #endregion

        #region Misc
        /// <summary>
        /// Delta is the unit heading times speed, and CleanupAt is duration ticks after the current
        /// g.Tick. A crit doubles the damage: base 7 becomes 14.
        /// </summary>
        public virtual void Reset(MActor owner, Vector2 pos, float direction, Vector2 momentum, int duration, int baseDamage, float speed, bool crit, TWeapon.eCritModifier mod)
        {
            _owner = owner;
            DidHit = false;
            Position = pos;
            Direction = direction;
            Delta = math.DirectionToVector(direction) * speed;
            CleanupAt = g.Tick + duration;
            Crit = crit;
            _damage = baseDamage;
            CritModifier = mod;
            if (Crit)
            {
                _damage *= 2;
            }
        }
        /// <summary>
        /// Hook run once the bullet is placed in a room; BigEnemy, RailGun and Laser override it.
        /// </summary>
        public virtual void Setup(SGame game, MRoom room) { }
        /// <summary>
        /// Default motion: one scaled step, then a wall check. Overriding CheckForWallCollisions or
        /// OnCollidesWithWall changes what a wall contact means.
        /// </summary>
        public virtual void Update(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
        {
            Position += DeltaForTurn();
            if (CheckForWallCollisions(game, room, targets))
                OnCollidesWithWall(game, room);
        }
        protected virtual bool CheckForWallCollisions(SGame game, MRoom room, System.Collections.Generic.List<MActor> targets)
        {
            return room.BulletCollision(Position);
        }
        /// <summary>
        /// While slowed, each step is a quarter of Delta, so (4,0) becomes (1,0). Delta itself is
        /// unchanged, so full speed returns when the slow ends.
        /// </summary>
        public virtual Vector2 DeltaForTurn()
        {
            if (g.Tick < _slowUntil)
                return Delta * 0.25f;
            else
                return Delta;
        }
        public virtual int GetDamage()
        {
            return _damage;
        }
        #endregion
        #region Visuals
        public virtual ImageAsset GetImage() { return imgBullet; }
        public virtual float GetScale() { return 1; }
        public virtual float GetVisualRotation() { return Direction; }
        /// <summary>
        /// A crit is coloured by its modifier; any other modifier falls through to gold. Non-crits
        /// are white.
        /// </summary>
        public virtual Color GetColor()
        {
            if (Crit)
            {
                if (CritModifier == TWeapon.eCritModifier.Fire)
                    return Color.Red;
                if (CritModifier == TWeapon.eCritModifier.Poison)
                    return Color.Green;
                if (CritModifier == TWeapon.eCritModifier.Freeze)
                    return Color.Blue;
                if (CritModifier == TWeapon.eCritModifier.Stun)
                    return Color.Purple;
                else
                    return Color.Gold;
            }
            else
                return Color.White;
        }
        #endregion

        #region Actions
        /// <summary>
        /// Overwrites any earlier slow, even one that would end later.
        /// </summary>
        public void SlowUntil(int frame)
        {
            _slowUntil = frame;
        }
        /// <summary>
        /// Treats the bullet as a point; strict less-than, so touching exactly at the radius is not
        /// a hit.
        /// </summary>
        public virtual bool CollidesWith(Vector2 pos, float radius)
        {
            return Vector2.DistanceSquared(pos, Position) < (radius * radius);
        }
        public virtual void OnCollidesWithWall(SGame game, MRoom room)
        {
            CleanupAt = g.Tick;
            DidHit = true;
        }
        public virtual bool CollidesWithActors() { return true; }
        /// <summary>
        /// Strict bounds, so a bullet exactly on the region edge counts as outside.
        /// </summary>
        public virtual bool InRegion(Vector2 topLeft, Vector2 bottomRight)
        {
            return Position.X > topLeft.X && Position.X < bottomRight.X &&
                    Position.Y > topLeft.Y && Position.Y < bottomRight.Y;
        }
        /// <summary>
        /// Default hit: mark it and end the bullet's life on this tick.
        /// </summary>
        public virtual void Hit(SGame game, MActor act, int actDmg)
        {
            DidHit = true;
            CleanupAt = g.Tick;
        }
        #endregion
        #region Draw
        public virtual void Draw()
        {
            // Fades during the last 10 ticks: with 4 ticks left, mod is 0.4. After CleanupAt has
            // passed, mod goes negative.
            if (g.Tick + 10 > CleanupAt)
            {
                float mod = (CleanupAt - g.Tick) * 1f / 10;
                GScreen.Draw(GetImage(), Position, util.FadeToBlack(GetColor(), mod), 0, GetScale(), GetVisualRotation());
            }
            else
                GScreen.Draw(GetImage(), Position, GetColor(), 0, GetScale(), GetVisualRotation());
        }
        #endregion
        
        public static void Load()
        {
            // Reading imgArrow makes sure the static image fields have been initialized.
            if (imgArrow == null) throw new System.Exception("nope");
        }
    }

}
