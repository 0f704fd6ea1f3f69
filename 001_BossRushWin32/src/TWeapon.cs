/*
 * Builds procedural weapons from a level and a seed. Static Init fills level-keyed weighted
 * tables, and the seeded constructor draws slot, trigger type, rarity and stats from one Random in
 * a fixed order. Each trigger type sets a base energy cost, cooldown, speed and range. Random
 * drawbacks such as extra energy cost, extra cooldown or lost speed add points to a pool
 * (randMetric), while explosion radius and crit chance take points away, and the pool is finally
 * turned into damage for each trigger type. Init must run before the seeded constructor, because
 * the static distributors stay null until then.
 */
using System;
using System.Linq;
using GameLib;

namespace BossRushWin32
{
    class TWeapon
    {

        public enum eSlot
        {
            Primary,
            Secondary
        }

        public enum eTriggerType
        {
            Stream,
            Burst,
            Pulse,
            Ping,
            Charge,
            Throw,
            Drop,
            Laser
        }

        public enum eBulletType
        {
            Pellet,
            Shot,
            Ball,
            Bouncy,
            Fire,
            Arrow,
            Grenade,
            ChargeShot,
            ProxyMine,
            Railgun,
            Laser,
            Curve,
            MicroRocket,
            Rocket,
        }

        public enum eRarity
        {
            Common,
            Uncommon,
            Rare,
            Epic
        }

        public enum eCritModifier
        {
            ExtraDamage,
            Fire,
            Freeze,
            Poison,
            Stun,
        }

        /// <summary>
        /// Final level, which can exceed the level passed to the constructor; stays 0 with the
        /// parameterless constructor.
        /// </summary>
        public int Level = 0;
        public eRarity Rarity;
        /// <summary>
        /// Level-keyed tables of weighted pickers, filled by Init and queried with Lookback using
        /// the requested level, not the rolled Level.
        /// </summary>
        static LookbackList<int, Distributor<eSlot>> distSlot;
        static LookbackList<int, Distributor<eRarity>> distRarity;
        static LookbackList<int, Distributor<eTriggerType>> distSecondaryTrigger;
        static LookbackList<int, Distributor<eTriggerType>> distPrimaryTrigger;
        /// <summary>
        /// Cap for the energy-cost boost draw; built with 2, and Init adds 4, 10, 20 and 50 at keys
        /// 3, 5, 8 and 12.
        /// </summary>
        static LookbackList<int, int> llMaxCooldownBoost = new LookbackList<int, int>(2);
        /// <summary>
        /// Exclusive upper bound for Burst volley size passed to Random.Next; built with 5, and
        /// Init adds 8, 16 and 20 at keys 4, 8 and 12.
        /// </summary>
        static LookbackList<int, int> llMaxPellets = new LookbackList<int, int>(5);

        public eSlot Slot;
        public eTriggerType TriggerType;
        public eBulletType BulletType;
        public string Name; //Name randomly generated based on trigger type and rarity
        public float Spread;
        public float MaxSpread;
        public int VolleyDelay = 0; //used only in volley
        public int ExplosionRadius = 0;
        public int CritChance = 0;
        public float Kickback = 0.0f;
        public eCritModifier CritModifier;
        public SoundAsset FireEffect;

        public int _levelSeed;
        /// <summary>
        /// _levelSeed keeps the requested level; _seed stays -1 when the parameterless constructor
        /// is used.
        /// </summary>
        public int _seed = -1;
        public int Damage = 1;
        public int EnergyCost = 3;
        public int Range = 80;
        public int Cooldown = 8;
        public int Volley = 1;
        public float BulletSpeed = 3f;

        /// <summary>
        /// Keeps the field defaults (damage 1, energy 3, range 80, cooldown 8, speed 3) with a
        /// placeholder name and the default fire sound.
        /// </summary>
        public TWeapon()
        {
            Name = "Default";
            FireEffect = GSound.Weapon.Default;
        }

        public static void Init()
        {
            //Distribution system to add difficulty progression to procedural weapons
            //Rarer weapons appear more, secondary slots appear more
            Distributor<eSlot> d = new Distributor<eSlot>(eSlot.Primary);
            // Before key 6, Primary is weighted 5 against 1 for Secondary; from key 6 the weights
            // are 3 to 1, so secondary weapons come up more often.
            d.SetDefaultChance(5);
            d.AddNode(eSlot.Secondary, 1);
            distSlot = new LookbackList<int, Distributor<eSlot>>(d);

            d = new Distributor<eSlot>(eSlot.Primary);
            d.SetDefaultChance(3);
            d.AddNode(eSlot.Secondary, 1);
            distSlot.Add(6, d);

            var rd = new Distributor<eRarity>(eRarity.Common);
            // The early rarity table holds only Common (75) and Uncommon (25), so Rare and Epic
            // first appear at key 5 with weights 57/30/10/3.
            rd.SetDefaultChance(75);
            rd.AddNode(eRarity.Uncommon, 25);
            distRarity = new LookbackList<int, Distributor<eRarity>>(rd);

            rd = new Distributor<eRarity>(eRarity.Common);
            rd.SetDefaultChance(57);
            rd.AddNode(eRarity.Uncommon, 30);
            rd.AddNode(eRarity.Rare, 10);
            rd.AddNode(eRarity.Epic, 3);
            distRarity.Add(5, rd);

            //has distribution for each slots
            distSecondaryTrigger = new LookbackList<int, Distributor<eTriggerType>>(new Distributor<eTriggerType>(eTriggerType.Burst));
            // The starting secondary table holds only Burst; keys 4, 6 and 8 add Ping, then Pulse,
            // Charge and Drop, then Throw and Laser, while Burst's weight drops from 5 to 2.
            var dis = new Distributor<eTriggerType>(eTriggerType.Burst);
            dis.SetDefaultChance(5);
            dis.AddNode(eTriggerType.Ping, 2);
            distSecondaryTrigger.Add(4, dis);

            dis = new Distributor<eTriggerType>(eTriggerType.Burst);
            dis.SetDefaultChance(3);
            dis.AddNode(eTriggerType.Pulse, 1);
            dis.AddNode(eTriggerType.Ping, 1);
            dis.AddNode(eTriggerType.Charge, 1);
            dis.AddNode(eTriggerType.Drop, 1);
            distSecondaryTrigger.Add(6, dis);

            dis = new Distributor<eTriggerType>(eTriggerType.Burst);
            dis.SetDefaultChance(2);
            dis.AddNode(eTriggerType.Pulse, 1);
            dis.AddNode(eTriggerType.Ping, 1);
            dis.AddNode(eTriggerType.Throw, 1);
            dis.AddNode(eTriggerType.Charge, 1);
            dis.AddNode(eTriggerType.Drop, 1);
            dis.AddNode(eTriggerType.Laser, 1);
            distSecondaryTrigger.Add(8, dis);

            // Primary weights are Stream 9, Burst 6 and Pulse 1; from key 4, Pulse rises to 3 and
            // Ping and Laser join with 1 each. Throw, Charge and Drop exist only in the secondary
            // tables.
            var dp = new Distributor<eTriggerType>(eTriggerType.Stream);
            dp.SetDefaultChance(9);
            dp.AddNode(eTriggerType.Pulse, 1);
            dp.AddNode(eTriggerType.Burst, 6);
            distPrimaryTrigger = new LookbackList<int, Distributor<eTriggerType>>(dp);

            dp = new Distributor<eTriggerType>(eTriggerType.Stream);
            dp.SetDefaultChance(9);
            dp.AddNode(eTriggerType.Pulse, 3);
            dp.AddNode(eTriggerType.Burst, 6);
            dp.AddNode(eTriggerType.Ping, 1);
            dp.AddNode(eTriggerType.Laser, 1);
            distPrimaryTrigger.Add(4, dp);

            llMaxCooldownBoost.Add(3, 4);
            llMaxCooldownBoost.Add(5, 10);
            llMaxCooldownBoost.Add(8, 20);
            llMaxCooldownBoost.Add(12, 50);

            llMaxPellets.Add(4, 8);
            llMaxPellets.Add(8, 16);
            llMaxPellets.Add(12, 20);
        }

        /// <summary>
        /// The same level, seed and slot always rebuild the same weapon, because every random value
        /// comes from this one seeded Random in a fixed order. Adding, removing or reordering any
        /// draw changes every weapon for a given seed.
        /// </summary>
        public TWeapon(int level, int seed, eSlot? slot = null)
        {

            //randomize are all calculated based on level

            _levelSeed = level;
            _seed = seed;
            Random rand = new Random(seed);

            // The slot is drawn even when one is passed in, so the later draws stay in step with
            // the unforced case.
            eSlot tempSlot = distSlot.Lookback(level).GetRandomNode(rand);

            if (slot != null)
                Slot = (eSlot)slot;
            else
                Slot = tempSlot;

                if (Slot == eSlot.Secondary)
                TriggerType = distSecondaryTrigger.Lookback(level).GetRandomNode(rand);
            else
                TriggerType = distPrimaryTrigger.Lookback(level).GetRandomNode(rand);

            // Level can rise above the requested level by up to 1 + level / 8; at level 16 the
            // bonus is 0 to 3. Table lookups below still use the unmodified level.
            Level = level + rand.Next(2 + level / 8);
            // Rarity uses the requested level, so a weapon whose Level rolled above 5 can still
            // come from the early, Common/Uncommon-only table.
            Rarity = distRarity.Lookback(level).GetRandomNode(rand);


            eRarity rarity = Rarity;
            int randMetric = Level + rand.Next(2 + level / 8);   //used to pick things that are uproportionally stronger with higher levels

            //value that gets divided by DPS and EnergyCost to determine it's final value
            //each triggertype has a different base of points, applied later
            if (rarity == eRarity.Uncommon)
                randMetric += 5;
            else if (rarity == eRarity.Rare)
                randMetric += 10;
            else if (rarity == eRarity.Epic)
                randMetric += 25;

            /////////////////////////////////////////////////////////////////
            //determine Cooldown and EnergyCost
            /////////////////////////////////////////////////////////////////

            eTriggerType trigType = this.TriggerType;

            // Base energy cost by trigger type, from 1 for Laser up to 30 for Throw.
            if (trigType == eTriggerType.Stream)
            {
                EnergyCost = 3;
            }
            else if (trigType == eTriggerType.Pulse)
            {
                EnergyCost = 15;
            }
            else if (trigType == eTriggerType.Burst)
            {
                EnergyCost = 20;
            }
            else if (trigType == eTriggerType.Drop)
            {
                EnergyCost = 20;
            }
            else if (trigType == eTriggerType.Ping)
            {
                EnergyCost = 25;
            }
            else if (trigType == eTriggerType.Throw)
            {
                EnergyCost = 30;
            }
            else if (trigType == eTriggerType.Charge)
            {
                EnergyCost = 25;
            }
            else if (trigType == eTriggerType.Laser)
            {
                EnergyCost = 1;
            }

            // Each boost point adds 5% of the cost, truncated: Burst 20 with boost 10 gives 20 +
            // 200/20 = 30, but Stream 3 with boost 4 gives 3 + 12/20 = 3. The boost also adds
            // points to randMetric later.
            int energyCostBoost = (int)distribution.Geometric(0, llMaxCooldownBoost.Lookback(level), rand);
            EnergyCost += EnergyCost * energyCostBoost / 20;

            //determine final cooldown
            Cooldown = 6;

            // Cooldown is 6 plus an amount per trigger type. Laser is set to 0 here but still
            // receives extraCooldown, and is set to 0 again when its damage is decided.
            if (trigType == eTriggerType.Burst)
            {
                Cooldown += 8;
            }
            else if (trigType == eTriggerType.Pulse)
            {
                Cooldown += 4;
            }
            else if (trigType == eTriggerType.Ping)
            {
                Cooldown += 12;
            }
            else if (trigType == eTriggerType.Drop)
            {
                Cooldown += 30;
            }
            else if (trigType == eTriggerType.Throw)
            {
                Cooldown += 40;
            }
            else if (trigType == eTriggerType.Laser)
            {
                Cooldown = 0;
            }

            int extraCooldown = (int)distribution.Geometric(0, 10, rand);   //up to 10 extra cooldown
            // extraCooldown is paid back later as randMetric points, scaled by level / 8 + 1.
            Cooldown += extraCooldown;

            //////////////////////////////////////////
            //determine bullet speed, range, spread
            /////////////////bullet speed///////////////

            BulletSpeed = 5;    //base

            // Base speed 5 becomes 8 for Ping, 6 for Burst, 7 for Pulse and 9 for Charge before
            // the random loss.
            if (trigType == eTriggerType.Ping)
                BulletSpeed += 3;
            else if (trigType == eTriggerType.Burst)
                BulletSpeed += 1;
            else if (trigType == eTriggerType.Pulse)
                BulletSpeed += 2;

            if (trigType == eTriggerType.Charge)
                BulletSpeed += 4;

            // The speed loss counts twice: range below comes from the reduced speed, and
            // bonusLostBulletSpeed adds points, e.g. a loss of 2 at level 12 gives 2 * 3 * 2 = 12.
            float lostBulletSpeed = distribution.Geometric(0, 2, rand);
            BulletSpeed -= lostBulletSpeed;

            int bonusLostBulletSpeed = (int)(lostBulletSpeed * 3 * (level / 10 + 1));   //if bullet speed decreases, range increases even more
            // Range is set so that Range * BulletSpeed (see EffectiveRange) starts near 360: Ping
            // at speed 8 gets 45.
            Range = (int)(360 / BulletSpeed);

            /////////////////range///////////////
            float randRange = (float)rand.NextDouble();
            // One random fraction both cuts range by up to half and sizes bonusRange, so shorter
            // range earns more points: with 0.5, Range 45 drops by 11 to 34, and at level 16
            // bonusRange is (int)(0.5 * 3 * 4) = 6.
            Range -= (int)(randRange * Range / 2);

            int bonusRange = (int)(randRange * (level / 8f + 1f) * 4);

            // These trigger adjustments come after the random cut, so Ping's doubling also doubles
            // the reduction.
            if (trigType == eTriggerType.Ping)
                Range *= 2;
            else if (trigType == eTriggerType.Pulse)
                Range += 10;
            else if (trigType == eTriggerType.Charge)
                Range += 20;
            else if (trigType == eTriggerType.Throw)
                Range += 10;
            else if (trigType == eTriggerType.Laser)
                Range = (int)(Range * 2.5f);

            Range += level / 8;     //gives some variability


            //determine bullet type
            BulletType = eBulletType.Pellet;

            // Only Burst, Stream and Pulse weapons above level 15 and rarer than Common can roll
            // Curve or MicroRocket, each weighted 1 against 10 for Pellet.
            if ((trigType == eTriggerType.Burst || trigType == eTriggerType.Stream || trigType == eTriggerType.Pulse))
            {
                if (level > 15)   //can get curve rocket 
                {
                    if (rarity > eRarity.Common)    //remove this if Curve is improved
                    {
                        // The picker is given the shared rand, so its draw is part of the seeded
                        // sequence.
                        var bt = new Distributor<eBulletType>(eBulletType.Pellet, rand);
                        bt.SetDefaultChance(10);
                        bt.AddMultiple(1, eBulletType.Curve, eBulletType.MicroRocket);
                        BulletType = bt.GetRandomNode();
                    }
                }
            }


            //determine damage and volley
            int bonusAOE = 0;
            // Area weapons get a base radius plus a Geometric bonus; each 16 units of radius later
            // costs one randMetric point, so a Throw radius of 80 costs 5.
            if (trigType == eTriggerType.Throw)
            {
                bonusAOE = (int)distribution.Geometric(0, 64, rand);
                ExplosionRadius = 64 + bonusAOE;
            }
            else if (trigType == eTriggerType.Drop)
            {
                bonusAOE = (int)distribution.Geometric(0, 32, rand);
                ExplosionRadius = 32 + bonusAOE;
            }
            else if (BulletType == eBulletType.MicroRocket)
            {
                bonusAOE = (int)distribution.Geometric(0, 16, rand);
                ExplosionRadius = 16 + bonusAOE;
                // MicroRocket gives up a third of the pool for its blast: 30 becomes 20.
                randMetric = randMetric * 2 / 3;
            }



            //determine critchane, kickback, critmod
            if (rarity == eRarity.Common)
                CritChance = rand.Next(5);
            else if (rarity == eRarity.Uncommon)
                CritChance = rand.Next(8);
            else if (rarity == eRarity.Rare)
                CritChance = rand.Next(5) + 5;
            else if (rarity == eRarity.Epic)
                CritChance = rand.Next(10) + 10;


            // Kickback is a Geometric draw with bounds set by trigger type; Drop gets none here
            // and is set to 0 later anyway.
            if (trigType == eTriggerType.Stream)
                Kickback = distribution.Geometric(0, 5, rand);
            else if (trigType == eTriggerType.Pulse)
                Kickback = distribution.Geometric(0, 10, rand);
            else if (trigType == eTriggerType.Burst)
                Kickback = distribution.Geometric(3, 15, rand);
            else if (trigType == eTriggerType.Ping)
                Kickback = distribution.Geometric(2, 15, rand);
            else if (trigType == eTriggerType.Throw)
                Kickback = distribution.Geometric(3, 10, rand);
            else if (trigType == eTriggerType.Charge)
                Kickback = distribution.Geometric(2, 15, rand);
            else if (trigType == eTriggerType.Laser)
                Kickback = distribution.Geometric(0, 1, rand);

            bool chance;

            // A crit modifier is rolled only with nonzero crit chance and a trigger other than
            // Throw: 20% for Uncommon, 75% for Rare, always for Epic, never for Common. Otherwise
            // CritModifier keeps its default value, ExtraDamage.
            if (CritChance > 0 && trigType != eTriggerType.Throw)
            {
                if (rarity == eRarity.Uncommon)
                    chance = rand.Next(100) < 20;
                else if (rarity == eRarity.Rare)
                    chance = rand.Next(100) < 75;
                else if (rarity == eRarity.Epic)
                    chance = true;
                else
                    chance = false;

                if (chance)
                    CritModifier = GameLib.util.QuickPickEnum<TWeapon.eCritModifier>(rand);
            }

            ////////////////////////////////////////////
            //Balance out bonuses with penalties from randMetric

            randMetric += energyCostBoost * (level / 10 + 1);
            // Extra cooldown pays back points: 4 extra at level 8 adds 4 * 2 = 8.
            randMetric += extraCooldown * (level / 8 + 1);
            randMetric += bonusRange;
            randMetric += bonusLostBulletSpeed;

            //penalties
            randMetric -= ExplosionRadius / 16;
            // Each point of crit chance costs two points, so an Epic with 15 loses 30.
            randMetric -= CritChance * 2;
            randMetric += (int)(Kickback * (level / 8 + 1) / 5f);

            // A modifier other than ExtraDamage costs 2 * (level / 10 + 1) points, 4 at level 15;
            // Epic weapons don't pay it.
            if (CritModifier != eCritModifier.ExtraDamage && rarity != eRarity.Epic)
                randMetric -= 2 * (level / 10 + 1);


            //final damage determination
            if (trigType == eTriggerType.Stream)
            {
                // The pool is divided by 60 / Cooldown: with Cooldown 10 that is 6, so a pool of
                // 30 gives 30 / 6 + 1 = 6 damage.
                Damage = (randMetric / (60 / Cooldown) + 1);
            }
            else if (trigType == eTriggerType.Pulse)
            {
                // Pulse fires 3 or 4 shots 3 to 5 frames apart, and the pool is split across them.
                Volley = rand.Next(3, 5);  //3-4 times
                VolleyDelay = rand.Next(3, 6);  //3-5 frames
                Damage = randMetric / Volley + 1;
            }
            else if (trigType == eTriggerType.Burst)
            {
                // Random.Next excludes the cap, so below key 4 the cap of 5 gives exactly 5
                // pellets. The pool is scaled by 3/2 and then split: a pool of 20 with 6 pellets
                // gives 20 / 2 * 3 / 6 + 1 = 6.
                Volley = rand.Next(5, llMaxPellets.Lookback(level));
                Damage = randMetric / 2 * 3 / Volley + 1;
            }
            else if (trigType == eTriggerType.Ping)
            {
                // Ping replaces any earlier bullet type with Shot or Railgun; Railgun gets a far
                // smaller share of the pool (/8 against /3).
                BulletType = GameLib.util.Pick<TWeapon.eBulletType>(rand, eBulletType.Shot, eBulletType.Railgun);

                if (BulletType == eBulletType.Shot)
                {
                    Damage = randMetric / 3 + 2;
                }
                else if (BulletType == eBulletType.Railgun)
                {
                    Damage = randMetric / 8 + 2;
                }
            }
            else if (trigType == eTriggerType.Charge)
            {
                // Charge gets the whole pool plus a flat 15.
                Damage = randMetric + 15;
                BulletType = eBulletType.ChargeShot;
            }
            else if (trigType == eTriggerType.Laser)
            {
                // Laser gets a twentieth of the pool, and its cooldown goes back to 0, dropping
                // the extraCooldown added earlier while the points it earned stay in the pool.
                Damage = randMetric / 20 + 1;
                BulletType = eBulletType.Laser;
                Cooldown = 0;
            }
            else if (trigType == eTriggerType.Throw)
            {
                BulletType = eBulletType.Grenade;
                Damage = randMetric;
            }
            else if (trigType == eTriggerType.Drop)
            {
                // Drop weapons don't move: no kickback, range or speed, so EffectiveRange is 0.
                Kickback = 0;
                Range = 0;
                BulletSpeed = 0;
                Damage = randMetric + 5;
                BulletType = eBulletType.ProxyMine;
            }


            // Penalties can push randMetric, and so damage, to zero or below; damage is raised to
            // at least 1.
            if (Damage < 1)
                Damage = 1;

            // Spread ranges are about 0.5–0.83 for Curve, 0.3–0.63 for Burst, 0–0.25 for Stream
            // and 0–0.125 for Pulse; other triggers keep 0.
            if (BulletType == eBulletType.Curve)
            {
                Spread = (float)(rand.NextDouble() / 3 + 0.5);
            }
            else if (trigType == eTriggerType.Burst)
            {
                Spread = (float)(rand.NextDouble() / 3 + 0.3);
            }
            else if (trigType == eTriggerType.Stream)
            {

                Spread = (float)(rand.NextDouble() / 4);
                // Only Stream gets a wider MaxSpread, raised above Spread by a Geometric amount
                // with bounds 0.1 and 30 degrees in radians.
                MaxSpread = Spread + distribution.Geometric(0.1f, math.DegreesToRadians(30), rand);
            }
            else if (trigType == eTriggerType.Pulse)
            {
                Spread = (float)(rand.NextDouble() / 8);
            }


            // Every other weapon gets MaxSpread equal to Spread.
            if (MaxSpread == 0)
                MaxSpread = Spread;



            ////////////////////////////////
            // determine FireEffect
            ////////////////////////////////

            FireEffect = GetRandomFireSound(rand);

            /// METADATA ACQUISTION ///
            Name = NameGenerator.GetRandomWeapon(rand, trigType, rarity);


        }

        /// <summary>
        /// Picks a sound from the light, medium or heavy pool by trigger type; Drop uses a fixed
        /// sound and unknown types get null. The constructor calls this before the name is
        /// generated, so any change to its draws also changes the name.
        /// </summary>
        public SoundAsset GetRandomFireSound(Random rand)
        {
            switch (TriggerType)
            {
                case eTriggerType.Stream:
                    return GameLib.util.Pick<SoundAsset>(rand, GSound.Weapon.Light.Assets);
                case eTriggerType.Burst:
                    return GameLib.util.Pick<SoundAsset>(rand, GSound.Weapon.Heavy.Assets);
                case eTriggerType.Pulse:
                    return GameLib.util.Pick<SoundAsset>(rand, GSound.Weapon.Light.Assets);
                case eTriggerType.Ping:
                    return GameLib.util.Pick<SoundAsset>(rand, GSound.Weapon.Heavy.Assets);
                case eTriggerType.Charge:
                    return GameLib.util.Pick<SoundAsset>(rand, GSound.Weapon.Medium.Assets);
                case eTriggerType.Throw:
                    return GameLib.util.Pick<SoundAsset>(rand, GSound.Weapon.Medium.Assets);
                case eTriggerType.Drop:
                    return GSound.Weapon.Drop;
                case eTriggerType.Laser:
                    return GameLib.util.Pick<SoundAsset>(rand, GSound.Weapon.Medium.Assets);
                default:
                    return null;
            }
        }


        /// <summary>
        /// Display label for the trigger type; Laser is shown as "Overflow", and unknown values as
        /// an empty string.
        /// </summary>
        public string WeaponTriggerToString()
        {
            switch (TriggerType)
            {
                case eTriggerType.Stream:
                    return "Stream";
                case eTriggerType.Burst:
                    return "Burst";
                case eTriggerType.Pulse:
                    return "Pulse";
                case eTriggerType.Ping:
                    return "Ping";
                case eTriggerType.Charge:
                    return "Charge";
                case eTriggerType.Throw:
                    return "Throw";
                case eTriggerType.Drop:
                    return "Drop";
                case eTriggerType.Laser:
                    return "Overflow";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Display color for a rarity; unknown values fall back to white like Common.
        /// </summary>
        static public Microsoft.Xna.Framework.Color GetRarityColor(eRarity rarity)
        {
            switch (rarity)
            {
                case eRarity.Common:
                    return Microsoft.Xna.Framework.Color.White;
                case eRarity.Uncommon:
                    return Microsoft.Xna.Framework.Color.Teal;
                case eRarity.Rare:
                    return Microsoft.Xna.Framework.Color.Gold;
                case eRarity.Epic:
                    return Microsoft.Xna.Framework.Color.Purple;
                default:
                    return Microsoft.Xna.Framework.Color.White;
            }
        }

        /// <summary>
        /// Distance a bullet covers over its range: Range 45 at speed 8 gives 360.
        /// </summary>
        public int EffectiveRange()
        {
            return (int)(Range * BulletSpeed);
        }
    }
}
