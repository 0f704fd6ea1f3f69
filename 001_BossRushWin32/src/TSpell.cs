/*
 * Defines area spells as abilities. Triggering one registers it with the game through CastSpell,
 * passing the current Radius, and then returns the animation built by _CreateAnimation. Five
 * nested variants set Duration and Radius in their constructors and override the fill and edge
 * colors and UpdateAffected. UpdateAffected receives the actors in range plus the friendly and
 * enemy bullet lists and applies the spell's effect to them. Freeze and Slow renew their effects
 * with an expiry a few ticks ahead, so the effect ends soon after the calls stop. The animations
 * are particle systems drawn with P3DRenderer, mostly wrapped in a storyboard that also plays a
 * sound.
 */
using GameLib;
using static GameLib.PEffect;
using static GameLib.PEmitters;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BossRushWin32
{
    [AutoInitialize(AutoInitialize.eLoadBy.OnContentLoad, "", 1)]
    class TSpell : TAbility
    {
        public enum eTarget { Crosshairs, Self }
       
        /// <summary>
        /// Length in ticks used by the variants' emitters and particle systems. Every variant sets
        /// it in its constructor; the base leaves it at 0.
        /// </summary>
        public int Duration;
        public eTarget TargetType;

        /// <summary>
        /// Area radius passed to CastSpell and used by the animations. Freeze keeps this default of
        /// 80; the other variants replace it in their constructors, before any trigger reads it.
        /// </summary>
        public int Radius = 80;

        public static ImageAsset imgFire = new ImageAsset("spells/fire");
        public TSpell(eRarity rarity) : base(rarity)
        {
        }

        public override string Description()
        {
            return "Cast a spell at a target";
        }

        public override string Name() => "Spell";

        public override ImageAsset Image() => imgRune;
        public virtual Color clrFill() => Color.Transparent;
        public virtual Color clrEdge() => Color.Transparent;

        /// <summary>
        /// Registers the spell with the game before building the animation. The base
        /// _CreateAnimation returns null, so a variant without an override yields no animation.
        /// </summary>
        protected override IAnimation onTrigger(SGame game, MPlayer player)
        {
            game.CastSpell(player, this, Radius);
            return _CreateAnimation(game, player);
        }

        public virtual IAnimation _CreateAnimation(SGame game, MPlayer player)
        {
            return null;
        }

        /// <summary>
        /// Empty in the base class; each variant overrides it to act on what lies inside the
        /// spell's area.
        /// </summary>
        public virtual void UpdateAffected(SGame game, MSpell spell, IEnumerable<MActor> actorsInRange, List<Bullet> bullets, List<Bullet> enemyBullets)
        {

        }


        public class Freeze : TSpell
        {
            public Freeze(eRarity rarity, int duration = 240) : base(rarity)
            {
                Duration = duration;
            }

            public override string Description()
            {
                return "Freeze everything in place";
            }

            public override string Name() => "CPU Spike";

            public override Color clrFill()
            {
                return Color.CornflowerBlue * 0.3f;
            }

            public override Color clrEdge()
            {
                return Color.White * 0.3f;
            }

            public override void UpdateAffected(SGame game, MSpell spell, IEnumerable<MActor> actorsInRange, List<Bullet> bullets, List<Bullet> enemyBullets)
            {
                foreach(var actor in actorsInRange)
                {
                    // Each call pushes the freeze to five ticks past now. The freeze stays
                    // continuous while calls repeat and lapses within five ticks once an actor is
                    // no longer passed in.
                    actor.FreezeUntil(g.Tick + 5);
                }
            }


            public override IAnimation _CreateAnimation(SGame game, MPlayer player)
            {
                AStoryboard board = new AStoryboard();

                AParticles p = new AParticles(60);

                p.SetRenderer(new P3DRenderer(game.Cam, imgs.pixel));

                // Emits a particle every two frames across a disc of the spell radius for the
                // whole Duration. The system itself runs 40 ticks past the emitter's end.
                p.AddEmmitter(new CircleEmmitter(player.CrossHairs, new IParticleEmitter.Frequncy.FrameDelay(2), Radius), 0, Duration);

                p.AddEffect(new FloatSlide("Z", 1, 0));
                p.AddEffect(new InitialFloat("Scale", 1f, 0f));
                p.AddEffect(new ColorCurve(Color.Transparent, Color.White, Color.White * 0.5f, 8));
                p.AddEffect(new PConstraints.Duration(90, 100));

                p.Duration = Duration + 40;
                board.BeginNow(p);

                // The sound is panned by the crosshair position, which is also where the particles
                // are emitted.
                board.ActionAt(0, () => GSound.Play(GSound.Game.Freeze, 0.5f, 0.0f, SGame.GetPan(player.CrossHairs)));
                return board;
            }
        }



        public class Slow : TSpell
        {
            public Slow(eRarity rarity, int duration = 300) : base(rarity)
            {
                Duration = duration;
                Radius = 120;
            }

            public override string Description()
            {
                return "Slow everything down";
            }

            public override string Name() => "DDOS";

            public override ImageAsset Image() => imgFreeze;

            public override Color clrFill()
            {
                return Color.GreenYellow * 0.3f;
            }

            public override Color clrEdge()
            {
                return Color.Transparent;
            }

            public override void UpdateAffected(SGame game, MSpell spell, IEnumerable<MActor> actorsInRange, List<Bullet> bullets, List<Bullet> enemyBullets)
            {
                foreach (var actor in actorsInRange)
                {
                    actor.SlowUntil(g.Tick + 5);
                }
                // Enemy bullets are only refreshed on even ticks, and the five-tick expiry bridges
                // the gap. A refresh at tick 100 lasts until 105, and the next refresh at 102
                // extends it to 107.
                if (g.Tick % 2 == 0)
                    foreach (var bullet in enemyBullets.Where(b => b.CollidesWith(spell.Position, spell.Radius)))
                    {
                        bullet.SlowUntil(g.Tick + 5);
                    }

            }


            public override IAnimation _CreateAnimation(SGame game, MPlayer player)
            {
                AStoryboard board = new AStoryboard();

                AParticles p = new AParticles(90);
                p.SetRenderer(new P3DRenderer(game.Cam, imgs.pixel));
                // A single burst of 90 particles, matching the system's capacity of 90, fills the
                // disc once.
                p.AddEmmitter(new CircleEmmitter(player.CrossHairs, new IParticleEmitter.Frequncy.OneTime(90), Radius), 0, -1);


                p.AddEffect(new InitialFloat("Z", 0.5f, 0.5f));
                p.AddEffect(new InitialFloat("Scale", 1f, 0f));
                p.AddEffect(new ColorCycle(Color.White * 0.3f, Color.White * 0.8f, 90));
                // Particle lifetimes bracket the spell length. With the default Duration of 300
                // they live 240 to 330 ticks, and the system's Duration + 30 is also 330.
                p.AddEffect(new PConstraints.Duration(Duration - 60, Duration + 30));


                p.Duration = Duration + 30;
                board.BeginNow(p);
                board.ActionAt(0, () => GSound.Play(GSound.Game.Slow, 0.5f, 0.0f, SGame.GetPan(player.CrossHairs)));

                return board;
            }
        }





        public class ShieldShpere : TSpell
        {
            public ShieldShpere(eRarity rarity, int duration = 300, bool selfTarget = false) : base(rarity)
            {
                Duration = duration;
                Radius = 65;
                // The flag decides where _CreateAnimation centres the ring: the player's position
                // for Self, the crosshairs otherwise.
                TargetType = selfTarget ? eTarget.Self : eTarget.Crosshairs;
            }

            public override string Description()
            {
                return "Create a safe space";
            }

            public override string Name() => "Anti-Malware";

            public override ImageAsset Image() => imgShield;

            public override Color clrFill()
            {
                return Color.MediumPurple * 0.2f;
            }

            public override Color clrEdge()
            {
                return Color.Transparent;
            }

            public override void UpdateAffected(SGame game, MSpell spell, IEnumerable<MActor> actorsInRange, List<Bullet> bullets, List<Bullet> enemyBullets)
            {

                // Overlapping enemy bullets and enemy spells get CleanupAt set to the current
                // tick, which marks them instead of deleting them here. Removing items from
                // enemyBullets during this Where enumeration would throw.
                foreach (var bullet in enemyBullets.Where(b => b.CollidesWith(spell.Position, spell.Radius)))
                {
                    bullet.CleanupAt = g.Tick;
                }
                foreach (var enemySpell in game.EnemySpellsInRange(spell.Position, spell.Radius))
                {
                    enemySpell.CleanupAt = g.Tick;
                }

            }


            public override IAnimation _CreateAnimation(SGame game, MPlayer player)
            {
                Vector2 vec = TargetType == eTarget.Self ? player.Position : player.CrossHairs;
                AParticles p = new AParticles(150);
                p.SetRenderer(new P3DRenderer(game.Cam, imgs.pixel));

                // Particles spawn only on the rim of the circle, outlining the sphere, and stop 30
                // ticks before the end.
                p.AddEmmitter(new CircleEdgeEmmitter(vec, new IParticleEmitter.Frequncy.EachFrame(3, 2), Radius), 0, Duration - 30);
                p.AddEffect(new FloatSlideRange("Z", 0f, 0.0f, 2, 1.5f));
                p.AddEffect(new InitialFloat("Scale", 1f, 0f));

                p.AddEffect(new PConstraints.Duration(45, 60));

                p.Duration = Duration;
                // Returned without a storyboard, so this variant plays no sound when cast.
                return p;
            }
        }





        public class BlackHole : TSpell
        {
            public BlackHole(eRarity rarity, int duration = 240) : base(rarity)
            {
                Duration = duration;
                Radius = 90;
            }

            public override string Description()
            {
                return "Pull the enemy towards a point";
            }

            public override string Name() => "Circular Logic";

            public override ImageAsset Image() => imgRune;

            public override Color clrFill()
            {
                return Color.Transparent;
            }

            public override Color clrEdge()
            {
                return Color.White;
            }


            public override void UpdateAffected(SGame game, MSpell spell, IEnumerable<MActor> actorsInRange, List<Bullet> bullets, List<Bullet> enemyBullets)
            {
                foreach (var enemy in actorsInRange)
                {
                    // An actor's movement Delta is replaced, not added to. The pull strength is
                    // the actor's own max speed plus 0.5, so faster enemies are pulled harder.
                    // Bullets of both sides are moved directly, with the default strength of 3.
                    enemy.Delta = PullTowards(spell.Position, enemy.Position, enemy.GetMaxSpeed() + 0.5f);
                }
                foreach (var bullet in bullets.Where(b => b.CollidesWith(spell.Position, spell.Radius)))
                {
                    bullet.Position += PullTowards(spell.Position, bullet.Position);
                }

                foreach (var bullet in enemyBullets.Where(b => b.CollidesWith(spell.Position, spell.Radius)))
                {
                    bullet.Position += PullTowards(spell.Position, bullet.Position);
                }
            }

            /// <summary>
            /// Returns a step toward center whose length falls off with squared distance, measured
            /// against the squared Radius field. With Radius 90 (8100), a point 45 away gives (8100
            /// − 2025) / 8100 × 3 = 2.25. The centre would give the full 3 and the rim 0; beyond
            /// the radius the factor turns negative and pushes outward.
            /// </summary>
            private Vector2 PullTowards(Vector2 center, Vector2 pos, float mag = 3)
            {
                var d = pos - center;
                // A point exactly on the centre has no direction. Returning zero avoids
                // normalizing a zero vector, which would give NaN components.
                if (d.X == 0 && d.Y == 0)
                    return Vector2.Zero;

                var dist = d.LengthSquared();

                var rad = Radius * Radius;

                var diff = (rad - dist) / rad * mag;
                d.Normalize();
                return (-d) * diff;
            }

            public override IAnimation _CreateAnimation(SGame game, MPlayer player)
            {
                AStoryboard board = new AStoryboard();

                AParticles p = new AParticles(120);

                p.SetRenderer(new P3DRenderer(game.Cam, imgs.pixel));

                // Particles are born every frame just inside the rim and drawn to the crosshairs
                // with quadratic ease-in. They fade out over a fixed 60-tick life, so they appear
                // to stream inward.
                p.AddEmmitter(new CircleEdgeEmmitter(player.CrossHairs, new IParticleEmitter.Frequncy.EachFrame(1), Radius - 1), 0, Duration - 20);

                p.AddEffect(new InitialFloat("Scale", 1f, 0f));
                p.AddEffect(new ColorFade(Color.White, Color.Transparent));
                p.AddEffect(new MoveTowards(player.CrossHairs, ease.InQuad));
                p.AddEffect(new PConstraints.Duration(60));

                p.Duration = Duration;

                board.BeginNow(p);

                board.ActionAt(0, () => GSound.Play(GSound.Game.BlackHole, 0.5f, 0.0f, SGame.GetPan(player.CrossHairs)));

                return board;
            }
        }

        public class SmallFire : TSpell
        {
            private int _damageTick;
            private Vector2 _spawn;

            /// <summary>
            /// The spawn point is fixed here, and the animation uses it instead of the player's
            /// crosshairs.
            /// </summary>
            public SmallFire(Vector2 spawn, int duration, int damageTick) : base(eRarity.Common)
            {
                Duration = duration;
                Radius = 20;
                _damageTick = damageTick;
                _spawn = spawn;
            }


            public override Color clrFill()
            {
                return Color.OrangeRed * 0.1f;
            }

            public override Color clrEdge()
            {
                return Color.Transparent;
            }

            public override void UpdateAffected(SGame game, MSpell spell, IEnumerable<MActor> actorsInRange, List<Bullet> bullets, List<Bullet> enemyBullets)
            {
                // Damage lands only on ticks divisible by 5. If this is called every tick over a
                // Duration of 60, each actor takes about 12 hits.
                if (g.Tick % 5 == 0)
                {
                    foreach (var unit in actorsInRange)
                    {
                        var dmg = unit.Damage(_damageTick);
                        // Hit feedback needs an owner to face away from and a positive damage
                        // amount. Without an owner, the damage still applies but TriggerDamage is
                        // skipped.
                        if (spell.Owner != null && dmg > 0)
                        {
                            game.TriggerDamage(unit, math.FacingDirection(unit.Position - spell.Owner.Position), dmg, Color.Crimson);
                        }
                    }
                }
            }

            public override IAnimation _CreateAnimation(SGame game, MPlayer player)
            {
                return GenerateAnimation(game, _spawn, Duration);
            }

            /// <summary>
            /// Static, so the fire visuals can be built from just a point and a duration without a
            /// SmallFire instance. It layers flame particles lasting the full duration with a smoke
            /// system. The smoke emitter runs only in the first 60 ticks, but the smoke system
            /// lasts 25 ticks longer than the flames.
            /// </summary>
            public static IAnimation GenerateAnimation(SGame game, Vector2 spawn, int duration)
            {
                AParticles p = new AParticles(20);

                p.SetRenderer(new P3DRenderer(game.Cam, imgFire));

                p.AddEmmitter(new CircleEmmitter(spawn, new IParticleEmitter.Frequncy.FrameDelay(3), 4), 0, -1);

                p.AddEffect(new FloatSlideRange("Z", 0f, 0.0f, 1, 0.5f));
                p.AddEffect(new InitialVelocity(0.2f, 0f, 180));
                p.AddEffect(new InitialRotation());
                p.AddEffect(new Rotate(0, 1));
                p.AddEffect(new ScaleSlide(0.2f, 0.6f));
                p.AddEffect(new ColorCurve(Color.White * 0.2f, Color.Orange * 0.5f, Color.Brown * 0.2f, 20));

                p.AddEffect(new PConstraints.Duration(40, 60));

                p.Duration = duration;


                AParticles p2 = new AParticles(10);

                p2.SetRenderer(new P3DRenderer(game.Cam, imgs.pixel));

                p2.AddEmmitter(new CircleEmmitter(spawn, new IParticleEmitter.Frequncy.FrameDelay(15), 15), 0, 60);

                p2.AddEffect(new FloatSlideRange("Z", 0.2f, 0.0f, 2.5f, 0.5f));
                p2.AddEffect(new ScaleSlide(12f, 30f));
                p2.AddEffect(new ColorCurve(Color.Transparent, Color.DarkGray * 0.6f, Color.Transparent, 30));
                p2.AddEffect(new PConstraints.Duration(120));

                p2.Duration = duration + 25;
                AStoryboard board = new AStoryboard();
                board.BeginNow(p);

                board.ActionAt(0, () => GSound.PlayThrottled(GSound.Game.FireEffect, 0.5f, 0f, SGame.GetPan(spawn), 20));

                board.BeginNow(p2);

                return board;
            }
        }
    }
}
