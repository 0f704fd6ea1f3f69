/*
 * Builds the table of ability pickups with the level each is registered under, then serves the
 * pick list for a level. Initialize fills the static _drops distributor through AddChance, which
 * wraps each ability in a TItemDrop together with its default count. DropsForLevel asks the
 * distributor for the Distributor of a given level.
 */
using GameLib;

namespace BossRushWin32
{
    [AutoInitialize(AutoInitialize.eLoadBy.InitializeMethod)]
    internal class TItemDrop
    {
        /// <summary>
        /// Each TItemDrop holds one ability instance created in Initialize, so every draw of that
        /// entry returns the same object.
        /// </summary>
        public TAbility Ability;
        public int DefaultCount;

        public static LeveledDistributor<TItemDrop> _drops = new LeveledDistributor<TItemDrop>(null);
        [AutoInitialize(AutoInitialize.eLoadBy.InitializeMethod)]
        public static void Initialize()
        {
            AddChance(1, new TAbility.HealParty(TAbility.eRarity.Common), 1, 3);
            AddChance(1, new TAbility.HealParty(TAbility.eRarity.Uncommon), 1, 2);

            AddChance(1, new TAbility.UnloadWeapons(TAbility.eRarity.Common), 5, 3);
            AddChance(1, new TAbility.UnloadWeapons(TAbility.eRarity.Uncommon), 2, 2);


            AddChance(3, new TAbility.ShieldAll(TAbility.eRarity.Common), 1, 3);
            AddChance(3, new TAbility.ShieldAll(TAbility.eRarity.Uncommon), 1, 2);

            AddChance(1, new TAbility.ClearBullets(TAbility.eRarity.Common), 2, 1);
            AddChance(1, new TAbility.ClearBullets(TAbility.eRarity.Common), 3, 1);


            AddChance(4, new TAbility.Decoy(TAbility.eRarity.Uncommon, 600), 4, 2);
            AddChance(4, new TAbility.Turret(TAbility.eRarity.Uncommon), 4, 2);
            AddChance(4, new TAbility.ShieldWall(TAbility.eRarity.Uncommon, 4), 4, 2);


            AddChance(6, new TSpell.Freeze(TAbility.eRarity.Uncommon, 240), 5, 1);
            AddChance(6, new TSpell.Slow(TAbility.eRarity.Uncommon, 300), 5, 1);
            AddChance(6, new TSpell.ShieldShpere(TAbility.eRarity.Uncommon, 300, false), 5, 1);

            AddChance(6, new TSpell.BlackHole(TAbility.eRarity.Rare, 240), 5, 1);
        }
        /// <summary>
        /// level and frequency go to _drops.AddChanceAfter, and count becomes the drop's
        /// DefaultCount. For example, Common UnloadWeapons has count 5 and frequency 3.
        /// </summary>
        static void AddChance(int level, TAbility ability, int count, int frequency)
        {
            _drops.AddChanceAfter(level, new TItemDrop()
            {
                Ability = ability,
                DefaultCount = count
            }, frequency);
        }
        public static Distributor<TItemDrop> DropsForLevel(int level)
        {
            return _drops.GetDistributorForLevel(level);
        }
    }
}
