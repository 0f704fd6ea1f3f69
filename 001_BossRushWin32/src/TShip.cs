/*
 * Defines the playable ship classes as static instances, each with its stats, class ability and
 * text. Every constructor call appends the new ship to _designs. Because static fields are
 * initialised in declaration order, the list order is Trident, Triangle, Square, Fire, Hourglass,
 * Sniper, Anvil, Circle, and the next, previous, index and random helpers all work on that list.
 * Load reads a static field, which forces the type initialiser to run and so builds every ship
 * before the list is used.
 */
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BossRushWin32
{
    [AutoInitialize(AutoInitialize.eLoadBy.Immediate)]
    internal class TShip
    {
        /// <summary>
        /// The image fields are declared before the ships because the ship initialisers read them;
        /// declared later, they would still be null when each ship is built.
        /// </summary>
        public static ImageAsset imgTriangle = new ImageAsset("player/triangle");
        public static ImageAsset imgTrident = new ImageAsset("player/trident");
        public static ImageAsset imgCircle = new ImageAsset("player/circle");
        public static ImageAsset imgSquare = new ImageAsset("player/square");
        public static ImageAsset imgFire = new ImageAsset("player/fire");
        public static ImageAsset imgGhost = new ImageAsset("player/ghost");
        public static ImageAsset imgSniper = new ImageAsset("player/sniper");
        public static ImageAsset imgAnvil = new ImageAsset("player/anvil");
        public static ImageAsset imgHourglass = new ImageAsset("player/hourglass");
        public static ImageAsset imgDecoy = new ImageAsset("player/decoy");
        /// <summary>
        /// Must be declared above the ships, because the constructor adds to it; declared later, it
        /// would still be null at that point and Add would throw.
        /// </summary>
        private static List<TShip> _designs = new List<TShip>();

        /// <summary>
        /// Fields left out of an initializer keep their defaults below. For example, Square keeps
        /// ClassCooldown 600 and WeaponCool 15, and only Trident sets Shield above 0.
        /// </summary>
        public static TShip Trident = new TShip(imgTrident, "Poseidon")
        {
            WeaponCool = 15, // Basic shooter
            Shield = 3,
            ClassCooldown = 360,
            Speed = 2.5f,
            ClassAbility = new TAbility.ShockWave(),
            Description = "Dynamic search and learning algorithm",
            AbilityDescription = "Can jam signals with shockwave",
            MaxHP = 5
        };
        public static TShip Triangle = new TShip(imgTriangle, "Ares")
        {
            WeaponCool = 10, // Frontloaded but can be lethal in extended firefights
            Speed = 2.75f,
            ClassAbility = new TAbility.UnloadWeapons(TAbility.eRarity.Common),
            Description = "Rogue AI that survives at the fringes",
            AbilityDescription = "Overclock offensive hack system",
            MaxHP = 4
        };
        public static TShip Square = new TShip(imgSquare, "Athena")
        {
            Speed = 2.5f,
            ClassAbility = new TAbility.ShieldWall(TAbility.eRarity.Common, 4),
            Description = "Repurposed antivirus equipped with custom heuristics",
            AbilityDescription = "Raise ad hoc firewall",
            MaxHP = 5
        };
        public static TShip Fire = new TShip(imgFire, "Hermes")
        {
            ClassCooldown = 180,
            Speed = 2.95f,
            ClassAbility = new TAbility.Sprint(),
            Description = "Cluster virus with hand-rolled assembly optimizations",
            AbilityDescription = "Overclock navigation system",
            MaxHP = 5
        };
        public static TShip Hourglass = new TShip(imgHourglass, "Demeter")
        {
            ClassCooldown = 480,
            Speed = 2.65f,
            ClassAbility = new TSpell.Freeze(TAbility.eRarity.Common, 180),
            Description = "Enables dynamic processor power consumption",
            AbilityDescription = "Freeze other processes for evaluation",
            MaxHP = 4
        };
        public static TShip Sniper = new TShip(imgSniper, "Artemis")
        {
            Speed = 2.45f,
            ClassCooldown = 420,
            ClassAbility = new TAbility.HealthArrow(),
            Description = "01000001 01110010 01110100 01100101 01101101 01101001 01110011",
            AbilityDescription = "Brute force hack can siphon memory when it hits",
            MaxHP = 4
        };
        public static TShip Anvil = new TShip(imgAnvil, "Hephaestus")
        {
            Speed = 2.45f,
            ClassCooldown = 700,
            ClassAbility = new TAbility.Decoy(TAbility.eRarity.Common, 300),
            Description = "Self modifying executable",
            AbilityDescription = "Spawn new process to act as distraction",
            MaxHP = 4
        };
        public static TShip Circle = new TShip(imgCircle, "Hera")
        {
            Speed = 2.75f,
            ClassCooldown = 700,
            ClassAbility = new TSpell.ShieldShpere(TAbility.eRarity.Common, 300, true),
            Description = "Heavily audited security module",
            AbilityDescription = "Prtoect a region in memory from tampering",
            MaxHP = 3
        };

        /// <summary>
        /// One ability instance per ship design; every ship here uses Common rarity.
        /// </summary>
        public TAbility ClassAbility;
        public int Shield;

        public ImageAsset Image;
        public string Name;
        public int ClassCooldown = 600;
        public float Speed = 1.5f;
        public int Duration = 500;
        public int ModeCooldown = 100;
        public int WeaponCool = 15;
        public float Fade = 1f; // Transparency during vulnerable mode
        public float BulletCollisionRadius = 16;
        public float CollisionRadius = 15;
        public int MaxHP = 5;
        public string Description = "";
        public string AbilityDescription = "";

        /// <summary>
        /// Registers the design in _designs in construction order, which fixes its index and its
        /// place in the cycle.
        /// </summary>
        public TShip(ImageAsset img, string name)
        {
            Image = img;
            Name = name;
            _designs.Add(this);
        }

        public static TShip GetNextShip(TShip ship)
        {
            return CycleShip(ship, 1);
        }
        public static TShip GetPrevShip(TShip ship)
        {
            return CycleShip(ship, -1);
        }
        /// <summary>
        /// Returns the live _designs list itself, so every design counts as unlocked.
        /// </summary>
        public static IEnumerable<TShip> Unlocked()
        {
            return _designs;
        }

        /// <summary>
        /// IndexOf gives the current position and the offset moves it; math.Mod must bring the
        /// result into 0..Count-1 before indexing. With 8 ships, Circle (7) plus 1 must give
        /// Trident (0). A ship missing from the list has index -1, so moving forward from it gives
        /// index 0.
        /// </summary>
        private static TShip CycleShip(TShip ship, int off)
        {
            var iShipIdx = _designs.IndexOf(ship);
            iShipIdx = math.Mod(iShipIdx + off, _designs.Count);
            return _designs[iShipIdx];
        }

        /// <summary>
        /// idx is not wrapped here, so it must be in 0..ShipCount-1 or the list indexer throws.
        /// </summary>
        public static TShip GetShipAtIndex(int idx)
        {
            return _designs[idx];
        }
        public static int GetShipIndex(TShip ship)
        {
            return _designs.IndexOf(ship);
        }
        public static int ShipCount => _designs.Count;




        public static TShip GetRandom(Random rand)
        {
            return util.Pick(rand, _designs);
        }

        /// <summary>
        /// Reading imgCircle forces the static initialisers to run, so after this call every ship
        /// exists in _designs. The exception is thrown only if that image field is null.
        /// </summary>
        public static void Load()
        {
            if (imgCircle == null)
                throw new Exception("hmm...");
        }
    }
}
