/*
 * Defines the player abilities that pickups and ship classes grant. Each nested subclass overrides
 * onTrigger to apply its effect to the game or player, and may return an animation for parts that
 * run over time or must be undone later. Callers go through Trigger, which runs onTrigger and
 * hands any returned animation to the game's WorldAnimator, so temporary states such as
 * invincibility are cleared in that animation's cleanup. Rarity is fixed at construction, and
 * several subclasses read it in their constructor to scale an amount or a duration.
 */
using GameLib;
using Microsoft.Xna.Framework;
using System;

namespace BossRushWin32
{
    [AutoInitialize(AutoInitialize.eLoadBy.InitializeMethod)]
    internal partial class TAbility
    {
        /// <summary>
        /// Icon images shared by the ability classes; more than one ability can return the same
        /// icon, for example both FullHealSingle and HealParty show imgHealth.
        /// </summary>
        public static ImageAsset imgHealth = new ImageAsset("pickups/icons/health");
        public static ImageAsset imgFlame = new ImageAsset("pickups/icons/flame");
        public static ImageAsset imgShield = new ImageAsset("pickups/icons/shield");
        public static ImageAsset imgClear = new ImageAsset("pickups/icons/clear");
        public static ImageAsset imgRune = new ImageAsset("pickups/icons/rune");
        public static ImageAsset imgFreeze = new ImageAsset("pickups/icons/freeze");
        /// <summary>
        /// Tier of an ability. HealParty, UnloadWeapons and ShieldAll scale their strength by it,
        /// and GetRarityColor gives each tier a display colour.
        /// </summary>
        public enum eRarity
        {
            Common,
            Uncommon,
            Rare,
        }
        public class FullHealSingle : TAbility
        {
            public FullHealSingle(eRarity rarity) : base(rarity)
            {
            }

            public override string Description()
            {
                return "Restore a previous state to restore corruption";
            }
            public override string Name()
            {
                return "Rollback";
            }

            public override ImageAsset Image()
            {
                return imgHealth;
            }
            /// <summary>
            /// Adds an HP check on top of the base rule, so at full health this ability reports
            /// that it cannot trigger.
            /// </summary>
            public override bool CanTrigger(MPlayer player)
            {
                return base.CanTrigger(player) && player.HP < player.MaxHP();
            }
            protected override IAnimation onTrigger(SGame game, MPlayer player)
            {
                GSound.Play(GSound.Game.Health, 0.5f, 0, SGame.GetPan(player.Position));
                player.Heal(100);
                return null;
            }
        }
        public class HealParty : TAbility
        {
            /// <summary>
            /// Heal given to each player: 1 by default, raised to 2 for Uncommon and 3 for Rare by
            /// the constructor.
            /// </summary>
            int _amount = 1;
            public HealParty(eRarity rarity) : base(rarity)
            {
                if (rarity == eRarity.Uncommon)
                    _amount = 2;
                else if (rarity == eRarity.Rare)
                    _amount = 3;
            }
            public override string Description()
            {
                return "Cancel some corruption for all processes";
            }
            public override string Name()
            {
                return "System Restore";
            }
            public override ImageAsset Image()
            {
                return imgHealth;
            }
            protected override IAnimation onTrigger(SGame game, MPlayer player)
            {
                GSound.Play(GSound.Game.Health, .7f);
                // Heals every player in game._players by the same _amount, not just the one who
                // triggered it.
                foreach(var p in game._players)
                {
                    p.Heal(_amount);

                }
                return null;
            }
        }
        public class UnloadWeapons : TAbility
        {
            /// <summary>
            /// Length of both the firing loop and the slow: Common 45, Uncommon 90, Rare 180.
            /// </summary>
            int _duration = 45;
            public UnloadWeapons(eRarity rarity) : base(rarity)
            {
                if (rarity == eRarity.Uncommon)
                    _duration = 90;
                else if (rarity == eRarity.Rare)
                    _duration = 180;
            }

            public override string Description()
            {
                return "Increase output dramatically for a short period";
            }
            public override string Name()
            {
                return "Overclock";
            }
            public override ImageAsset Image()
            {
                return imgFlame;
            }
            protected override IAnimation onTrigger(SGame game, MPlayer player)
            {
                // Invincibility is cleared only in the animation's cleanup handler below, so it
                // lasts for the whole AFor run.
                player.Invincible = true;
                // The slow uses the same _duration offset as the firing loop, so the player stays
                // slowed while the weapons fire.
                player.SlowUntil(g.Tick + _duration);
                var a = new AFor(_duration, (i) =>
                {
                    // Each step fires again and then cuts Kickback to 40%, so recoil does not
                    // build up over the burst.
                    player.UnloadWeapons(game, true);
                    player.Kickback *= .4f;
                });
                a.evAnimationCleanup += (an) =>
                {
                    player.Invincible = false;
                };
                // Returned so that Trigger adds it to WorldAnimator; the loop and the cleanup that
                // clears Invincible only run from there.
                return a;
            }

        }
        public class HealthArrow : TAbility
        {
            public HealthArrow() : base(eRarity.Common)
            {
            }
            public override string Description()
            {
                return "Slow brute force hack causes target to drop information packets";
            }
            public override string Name()
            {
                return "Overclock";
            }
            protected override IAnimation onTrigger(SGame game, MPlayer player)
            {
                // Fires one Bullet.HealthArrow from the player's bullet spawn point along their
                // rotation, with zero added velocity. The last argument grows with the floor:
                // floor 3 gives 3 * 2 + 5 = 11.
                game.AddHumanBullet(new Bullet.HealthArrow(player, player.GetBulletSpawnPosition(), player.Rotation, Vector2.Zero, 99999, game._floor * 2 + 5));
                return null;
            }

        }
        public class ShieldAll : TAbility
        {
            /// <summary>
            /// Shield points added to each player: 1, 2 or 3 by rarity, matching HealParty's
            /// amounts.
            /// </summary>
            int _amount = 1;
            public ShieldAll(eRarity rarity) : base(rarity)
            {
                if (rarity == eRarity.Uncommon)
                    _amount = 2;
                else if (rarity == eRarity.Rare)
                    _amount = 3;
            }

            public override string Description()
            {
                return "Proactively prevent corruption before it happens";
            }
            public override string Name()
            {
                return "Anti-Virus";
            }
            public override ImageAsset Image()
            {
                return imgShield;
            }
            protected override IAnimation onTrigger(SGame game, MPlayer player)
            {
                foreach (var p in game._players)
                {
                    // Adds to the existing Shield instead of setting it, so repeated uses stack.
                    p.Shield += _amount;
                }
                GSound.Play(GSound.Game.Health, .6f);
                return null;
            }
        }

        public class ClearBullets : TAbility
        {
            public ClearBullets(eRarity rarity) : base(rarity)
            {

            }
            public override string Description()
            {
                return "Reset malicious processes";
            }
            public override string Name()
            {
                return "Power Cycle";
            }
            public override ImageAsset Image()
            {
                return imgClear;
            }
            protected override IAnimation onTrigger(SGame game, MPlayer player)
            {
                game.ClearEnemyBullets();
                GSound.Play(GSound.Game.ClearScreen, .5f);
                // The flicker is only feedback; the bullets were already cleared above.
                return new AScreenFlicker(Color.White);
            }
            /// <summary>
            /// Ignores rarity, so any two ClearBullets abilities count as equivalent, while the
            /// base rule also requires equal Rarity.
            /// </summary>
            public override bool BasicallyEquivilent(TAbility compare)
            {
                return compare is TAbility.ClearBullets;
            }

        }
        public class Decoy : TAbility
        {
            int _durration;
            /// <summary>
            /// durration is passed to MDecoy unchanged; the pickup table passes 600 and the Anvil
            /// ship passes 300.
            /// </summary>
            public Decoy(eRarity rarity, int durration = 600) : base(rarity)
            {
                _durration = durration;
            }
            public override string Description()
            {
                return "Fork the current process as a false target";
            }
            public override string Name()
            {
                return "Fork";
            }
            public override ImageAsset Image()
            {
                return TShip.imgDecoy;
            }
            protected override IAnimation onTrigger(SGame game, MPlayer player)
            {
                game.AddSummon(new MDecoy(game, player, player.Position, _durration));
                GSound.Play(GSound.Game.Summon, .5f, 0, SGame.GetPan(player.Position));
                // Builds a one-time burst of 6 particles at the player's position that fade from
                // faint white to transparent, with a Duration of 40. Returning the burst lets
                // Trigger run it on WorldAnimator.
                var particle = new AParticles(6);
                particle.AddEmmitter(new PEmitters.PointEmitter(player.Position, new IParticleEmitter.Frequncy.OneTime(6)));
                particle.AddEffect(new PEffect.InitialVelocity(.25f, 0, 180));
                particle.AddEffect(new PEffect.WiggleInitialVelocity(.2f, 1.5f));
                particle.AddEffect(new PEffect.ColorFade(Color.White * .2f, Color.Transparent));
                particle.AddEffect(new PEffect.ScaleSlide(1, 2));
                particle.AddEffect(new PEffect.EaseVelocity(ease.InQuad));
                particle.AddEffect(new PConstraints.Duration(40));
                particle.SetRenderer(new PRenderer.TextureAdvanced(SGame.imgSquare, -.01f));
                return particle;
            }
        }
        public class Turret : TAbility
        {
            public Turret(eRarity rarity) : base(rarity)
            {
            }

            public override string Description()
            {
                return "Launch an agressive process that mirrors current output";
            }
            public override string Name()
            {
                return "Launch Botnet";
            }
            public override ImageAsset Image()
            {
                return imgFlame;
            }
            protected override IAnimation onTrigger(SGame game, MPlayer player)
            {
                // Unlike Decoy, the last MTurret argument is fixed at 600 and does not depend on
                // rarity. The particle burst below is built the same way as Decoy's.
                game.AddSummon(new MTurret(game, player, player.Position, 600));
                GSound.Play(GSound.Game.Summon, .5f, 0, SGame.GetPan(player.Position));
                var particle = new AParticles(6);
                particle.AddEmmitter(new PEmitters.PointEmitter(player.Position, new IParticleEmitter.Frequncy.OneTime(6)));
                particle.AddEffect(new PEffect.InitialVelocity(.25f, 0, 180));
                particle.AddEffect(new PEffect.WiggleInitialVelocity(.2f, 1.5f));
                particle.AddEffect(new PEffect.ColorFade(Color.White * .2f, Color.Transparent));
                particle.AddEffect(new PEffect.ScaleSlide(1, 2));
                particle.AddEffect(new PEffect.EaseVelocity(ease.InQuad));
                particle.AddEffect(new PConstraints.Duration(40));
                particle.SetRenderer(new PRenderer.TextureAdvanced(SGame.imgSquare, -.01f));
                return particle;
            }
        }
        public class ShieldWall : TAbility
        {
            int _length;
            /// <summary>
            /// pieces sets how many wall segments are placed; both the pickup table and the Athena
            /// ship pass 4.
            /// </summary>
            public ShieldWall(eRarity rarity, int pieces = 4) : base(rarity)
            {
                _length = pieces;
            }
            public override string Description()
            {
                return "Raise a firewall to prevent digital attacks";
            }
            public override string Name()
            {
                return "Firewall";
            }
            public override ImageAsset Image()
            {
                return imgShield;
            }
            protected override IAnimation onTrigger(SGame game, MPlayer player)
            {
                // Pieces are spaced 15 degrees apart, starting half the total arc before the
                // facing angle. With 4 pieces the arc is 60 degrees, so the pieces sit at -30,
                // -15, 0 and +15 degrees from player.Rotation.
                float seperationAngle = math.DegreesToRadians(15);
                float arc = seperationAngle * _length;
                for (int i = 0; i < _length; i++)
                {
                    float a = player.Rotation - (arc / 2) + (seperationAngle * i);
                    // Each piece is placed 100 units out along its angle and turned half a turn
                    // (fPI) from that angle.
                    var point = player.Position + math.DirectionToVector(a) * 100;
                    var piece = new MShieldWallPiece(game, player, point, 360);
                    piece.Rotation = a + math.fPI;
                    game.AddSummon(piece);
                }
                GSound.Play(GSound.Game.Summon, .5f, 0, SGame.GetPan(player.Position));
                return null;
            }
        }
        public class Sprint : TAbility
        {
            public Sprint() : base(eRarity.Common)
            {
            }
            protected override IAnimation onTrigger(SGame game, MPlayer player)
            {
                // Dashes along the current movement. If the player is nearly still (squared length
                // under 0.05), it uses the facing direction instead, so Normalize gets a usable
                // vector.
                var forward = player.Delta;
                if (forward.LengthSquared() < .05)
                    forward = math.DirectionToVector(player.Rotation);
                forward.Normalize();
                forward *= 12;
                // Ghosting ends with the dash in the AAction below. Invincible stays on through
                // the ATimer(30) that follows and is cleared only in the storyboard cleanup.
                player.Ghosting = true;
                player.Invincible = true;
                var storyboard = new AStoryboard();
                storyboard.BeginNow(new AFor(15, (i) =>
                {
                    // On each of the 15 steps the dash speed of 12 is written to Kickback again,
                    // and a SmallFire is created at the player's position. The SmallFire's last
                    // argument grows with the floor: floor 10 gives 1 + 10 / 5 = 3.
                    player.Kickback = forward;
                    game.GenerateSpellEffect(player, player.Position, new TSpell.SmallFire(player.Position, 45, 1 + game._floor / 5));
                }));
                // Dividing Kickback by 10 stops the player from sliding on at dash speed once the
                // dash ends.
                storyboard.Then(new AAction(() => { player.Kickback /= 10; player.Ghosting = false; }));
                storyboard.Then(new ATimer(30));
                storyboard.evAnimationCleanup += (a) =>
                {
                    player.Invincible = false;
                };
                return storyboard;
            }
        }
        public class ShockWave : TAbility
        {
            public ShockWave() : base(eRarity.Common)
            {
            }
            protected override IAnimation onTrigger(SGame game, MPlayer player)
            {
                // Hands an MSpell.ShockWave at the player's position and facing to the game.
                // Nothing needs animating here, so null is returned.
                game.GenerateSpellEffect(new MSpell.ShockWave(game, player, player.Position, player.Rotation), player);
                return null;
            }
        }


        /// <summary>
        /// Set once by the constructor and compared in BasicallyEquivilent.
        /// </summary>
        public eRarity Rarity;
        /// <summary>
        /// The default effect does nothing. Overrides return an animation only when something must
        /// run over time or be undone later.
        /// </summary>
        protected virtual IAnimation onTrigger(SGame game, MPlayer player)
        {
            return null;
        }
        public TAbility(eRarity rarity)
        {
            Rarity = rarity;
        }
        /// <summary>
        /// Entry point for using an ability. It does not call CanTrigger, so callers that need the
        /// check must make it themselves first.
        /// </summary>
        public void Trigger(SGame game, MPlayer player)
        {
            var a = onTrigger(game, player);
            if (a != null)
                game.WorldAnimator.AddAnimation(a);
        }
        public virtual bool CanTrigger(MPlayer player)
        {
            return true;
        }
        public virtual ImageAsset Image()
        {
            return null;
        }
        public virtual string Name()
        {
            return "";
        }
        public virtual string Description()
        {
            return "";
        }
        /// <summary>
        /// The same instance is always equivalent. Otherwise Rarity must match and the runtime
        /// types must be equal, so a Common and an Uncommon HealParty differ. compare must not be
        /// null, since its Rarity is read.
        /// </summary>
        public virtual bool BasicallyEquivilent(TAbility compare)
        {
            if (compare == this)
                return true;
            else if (compare.Rarity != this.Rarity)
                return false;
            return GetType() == compare.GetType();
        }
        /// <summary>
        /// Rare maps to gold, Uncommon to green, and Common or any other value to white.
        /// </summary>
        internal static Color GetRarityColor(eRarity rarity)
        {
            if (rarity == eRarity.Rare)
                return Color.Gold;
            else if (rarity == eRarity.Uncommon)
                return Color.Green;
            return Color.White;
        }
    }
}
