/*
 * Builds random character names and weapon names by filling placeholders such as [name], [rank]
 * and [faction] in template lines with entries taken from word lists by util.Pick. Init loads each
 * list from a text file, one entry per line, into static arrays. The arrays stay null until Init
 * runs, so Init must come before any generator method. Weapon names also take a quality word from
 * a band of the quality list that the rarity selects.
 */
using GameLib;
using System;
using System.IO;

namespace BossRushWin32
{
    class NameGenerator
    {
        static string[] Names;
        static string[] Ranks;
        static string[] Factions;
        static string[] Jobs;
        static string[] Titles;

        static string[] Weapons;
        static string[] WeaponNouns;
        static string[] Adjectives;
        static string[] Quality;

        public static void Init()
        {
            // These paths are relative, so File.ReadAllLines resolves them against the current
            // working directory, and a missing file throws.
            string path = "Resources/{0}.txt";
            Names = System.IO.File.ReadAllLines(string.Format(path, "Names"));
            Ranks = System.IO.File.ReadAllLines(string.Format(path, "Ranks"));
            Factions = System.IO.File.ReadAllLines(string.Format(path, "Factions"));
            Jobs = System.IO.File.ReadAllLines(string.Format(path, "Jobs"));
            Titles = System.IO.File.ReadAllLines(string.Format(path, "Titles"));

            string weaponPath = "Resources/Weapons/{0}.txt";
            Weapons = System.IO.File.ReadAllLines(string.Format(weaponPath, "Weapons"));
            Adjectives = System.IO.File.ReadAllLines(string.Format(weaponPath, "Adjectives"));
            Quality = System.IO.File.ReadAllLines(string.Format(weaponPath, "Quality"));
            WeaponNouns = System.IO.File.ReadAllLines(string.Format(weaponPath, "Nouns"));
        }

        /// <summary>
        /// The default empty faction means a faction is picked here; a caller can pass one, such as
        /// a GetFaction result, to give several names the same group. Each Replace inserts a single
        /// pick, so every repeat of a placeholder in a template gets the same word.
        /// </summary>
        public static string GetRandomName(Random rand, string faction = "")
        {
            var s = util.Pick(rand, Titles).Replace("[name]", util.Pick(rand, Names))
                .Replace("[rank]", util.Pick(rand, Ranks));

            if (faction == "")
            {
                faction = util.Pick(rand, Factions);
            }

            return s.Replace("[faction]", faction).Replace("[job]", util.Pick(rand, Jobs));
        }

        public static string GetFaction(Random rand)
        {
            return util.Pick(rand, Factions);
        }

        public static string GetRandomWeapon(Random rand, TWeapon.eTriggerType type, TWeapon.eRarity rarity)
        {
            var weapon = util.Pick(rand, Weapons).Replace("[faction]", util.Pick(rand, Factions));

            string quality;
            // Any rarity other than Uncommon, Rare or Epic keeps band 0.
            int idx = 0;
            if (rarity == TWeapon.eRarity.Uncommon)
            {
                idx = 1;
            }
            else if (rarity == TWeapon.eRarity.Rare)
            {
                idx = 2;
            }
            else if (rarity == TWeapon.eRarity.Epic)
            {
                idx = 3;
            }

            // The quality list is split into four equal bands in file order, and one index is
            // drawn from the rarity's band. With 10 lines the band size is 2, so Uncommon draws
            // index 2 or 3 and Epic draws 6 or 7.
            int qualityIdx = rand.Next((Quality.Length / 4) * idx, (Quality.Length / 4) * (idx + 1));
            if (qualityIdx >= Quality.Length) qualityIdx = Quality.Length - 1;
            quality = Quality[qualityIdx];

            return weapon.Replace("[quality]", quality).Replace("[adjective]", util.Pick(rand, Adjectives))
                .Replace("[noun]", util.Pick(rand, WeaponNouns)).Replace("[type]", type.ToString())
                .Replace("[rank]", util.Pick(rand, Ranks))
                ;
        }

        public string[] GenerateFounders(int count)
        {
            var r = new string[count];
            for (var i = 0; i < count; i++) r[i] = SpawnRandomName();
            return r;
        }
        private string SpawnRandomName()
        {
            return "";
        }

        public delegate string BreedHandler(string name);
        public delegate bool HaltHandler(string name);
        public delegate int FitnessScoreHandler(string name);
    }
}
