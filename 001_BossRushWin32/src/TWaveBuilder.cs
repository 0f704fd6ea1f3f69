/*
 * Builds the animation that populates each floor. CreateWave returns a storyboard whose branch
 * depends on the config and the floor. Before setup completes it drops starting loot; where floor
 * % BOSS_EVERY is zero it spawns bosses; otherwise it spawns waves drawn from the weighted enemy
 * pool. Init must fill that pool before any wave is built, because the pool starts empty. Each
 * spawned unit or boss is wrapped in an ALoop that summons it and whose condition checks whether
 * it is dead.
 */
using GameLib;
using static GameLib.PEmitters;
using Microsoft.Xna.Framework;
using System;

namespace BossRushWin32
{
    static class TWaveBuilder
    {
        /// <summary>
        /// At this initial value of 1, floor % BOSS_EVERY is always 0, so every floor after setup
        /// takes the boss branch.
        /// </summary>
        public static int BOSS_EVERY = 1;

        public delegate MEnemy SpawnHandler(SGame game);

        private class EnemyWeighting
        {
            /// <summary>
            /// Cost subtracted from a wave's difficulty budget when this enemy is drawn.
            /// </summary>
            public int Difficulty;
            public SpawnHandler Spawner;

            public EnemyWeighting(int difficulty, SpawnHandler spawn)
            {
                Difficulty = difficulty;
                Spawner = spawn;
            }
        }

        static Distributor<EnemyWeighting> _weights = new Distributor<EnemyWeighting>(null);
        public static void Init()
        {
            // Difficulty is the first constructor argument; the trailing number goes to the
            // distributor with each node.
            _weights.AddNode(new EnemyWeighting(1, (g) => new MEnemy.Durdle(g, Vector2.Zero)), 4);
            _weights.AddNode(new EnemyWeighting(2, (g) => new MEnemy.Crab(g, Vector2.Zero)), 2);
            _weights.AddNode(new EnemyWeighting(4, (g) => new MEnemy.Arrow(g, Vector2.Zero)), 1);
            _weights.AddNode(new EnemyWeighting(3, (g) => new MEnemy.Lazer(g, Vector2.Zero)), 1);
        }

        public static IAnimation CreateWave(int floor, SGame game, GameConfig config)
        {
            AStoryboard wait = new AStoryboard();
            int floorMod = floor % BOSS_EVERY;
            int difficulty = floor;
            if (!config.SetupComplete)
            {

                int waitSpawn = 15;
                
                int i = 0;
                var room = game.Room;

                // waitSpawn * (i++) is evaluated when each action is scheduled, giving times 0,
                // 15, 30, 45, 60 and 75. room.NextSpawn() runs inside each lambda, only when its
                // action fires.
                wait.ActionAt(waitSpawn * (i++), () => SpawnWeapon(floor, game, room.NextSpawn(), TWeapon.eSlot.Primary));
                wait.ActionAt(waitSpawn * (i++), () => SpawnWeapon(floor, game, room.NextSpawn(), TWeapon.eSlot.Primary));
                wait.ActionAt(waitSpawn * (i++), () => SpawnWeapon(floor, game, room.NextSpawn(), TWeapon.eSlot.Secondary));
                wait.ActionAt(waitSpawn * (i++), () => SpawnWeapon(floor, game, room.NextSpawn(), TWeapon.eSlot.Secondary));
                wait.ActionAt(waitSpawn * (i++), () => SpawnItem(floor, room.NextSpawn(), game));
                wait.ActionAt(waitSpawn * (i++), () => SpawnItem(floor, room.NextSpawn(), game)); 
            }
            else if (floorMod == 0)
            {
                string faction = NameGenerator.GetFaction(config.Rand);
                // The boss count comes from the exponential-decay draw but is forced to 1 below
                // floor 10. The floor is split evenly among the bosses, so floor 12 with 2 bosses
                // gives each a difficulty of 6.
                int num = (int)distribution.ExponentialDecay(1, 3, config.Rand);
                if (floor < 10)
                    num = 1;
                // One time in three, every boss gets a Random seeded with the same value and so an
                // identical random sequence. Otherwise each boss gets its own seed from
                // config.Rand.
                bool same = config.Rand.Next(3) == 0;
                int sameNameSeed = config.Rand.Next();
                for (int i = 0; i < num; i++)
                {

                    MBoss boss;
                    Random rand;
                    if (same)
                    {
                        rand = new Random(sameNameSeed);
                    }
                    else
                    {
                        rand = new Random(config.Rand.Next());
                    }
                    // Bosses are constructed now, inside SpawnBoss, and their loops start 120
                    // ticks apart.
                    wait.BeginAt(120 * i, SpawnBoss(difficulty / num, game, out boss, faction, rand));
                }
            }
            else
            {
                // g.rand.Next(1) always returns 0, so num equals floorMod.
                int num = floorMod + g.rand.Next(1);
                bool same = false;
                if (floorMod > 2)
                {
                    if (g.rand.Next(3) == 0)
                        same = true;
                }
                for (int i = 0; i < num; i++)
                {
                    // Grouped waves start 512 ticks apart, with the budget dropping by 2 for each.
                    // Otherwise each wave is queued after the previous one at full difficulty.
                    if (same)
                        wait.BeginAt(i * 512, SpawnWave(difficulty - i * 2, game));
                    else
                        wait.BeginAfter(SpawnWave(difficulty, game));
                }
            }



            return wait;
        }

        static IAnimation SpawnBoss(int difficulty, SGame game, out MBoss boss, string faction, Random rand)
        {
            var newBoss = new MBoss(game, Vector2.Zero, difficulty, faction, rand);
            boss = newBoss;
            return new ALoop(
                (i) => !newBoss.IsDead(),
                () =>
                {
                    newBoss.Summon(game);
                });
        }

        static IAnimation KeepSpawningMinions(int difficulty, SGame game, MBoss boss)
        {
            // One enemy type is drawn when the loop is built and reused for every summon, on
            // iterations 0, 500, 1000 and so on, while the boss lives.
            var weight = _weights.GetRandomNode();
            difficulty -= weight.Difficulty;
            return new ALoop(
                (i) =>
                {
                    if (i % 500 == 0)
                    {
                        game.SummonEnemy(weight.Spawner(game));
                    }

                    return !boss.IsDead();
                });
        }

        static IAnimation SpawnWave(int difficulty, SGame game)
        {
            AStoryboard wait = new AStoryboard();
            // The do-while yields at least one enemy even for a budget of zero or less, and draws
            // can overshoot. A budget of 3 that draws an Arrow (4) ends at −1 with one unit, while
            // a Crab then a Durdle ends at 0 with two.
            do
            {
                var weight = _weights.GetRandomNode();
                difficulty -= weight.Difficulty;
                var unit = weight.Spawner(game);
                wait.BeginNow(UnitTracker(unit, game));
            } while (difficulty > 0);
            return wait;
        }

        static void SpawnWeapon(int floor, SGame game, Vector2 vec, TWeapon.eSlot slot)
        {
            // Each weapon gets a fresh seed drawn from config.Rand.
            var wep = new TWeapon(floor, game._config.Rand.Next(), slot);
            var pickup = new MPickup.Weapon(vec, wep);
            game.SpawnLoot(pickup);
        }

        static void SpawnItem(int floor, Vector2 vec, SGame game)
        {
            var item = TItemDrop.DropsForLevel(floor).GetRandomNode(game._config.Rand);
            var pickup = new MPickup.Item(vec, item.Ability, item.DefaultCount);
            game.SpawnLoot(pickup);

        }

        static IAnimation UnitTracker(MEnemy actor, SGame game)
        {
            return new ALoop(
                (i) => !actor.IsDead(),
                () => game.SummonEnemy(actor));
        }
    }
}
