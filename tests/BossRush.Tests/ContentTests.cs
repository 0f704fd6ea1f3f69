/*
 * Checks shipped content through the running game. Every IAsset held in a static field of an
 * AutoInitialize type must load once the Launch, Menu, Game and SMenuUnlock groups are all
 * requested; the name and weapon word lists must leave no bracketed placeholder; and each shipped
 * map must have its player start on a marker pixel, spawns, and some open floor. Errors are caught
 * through Core.hookInterceptErrors, so a failing load ends the wait early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BossRushWin32;
using GameLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BossRush.Tests
{
    /// <summary>
    /// The content and word lists that the code names are shipped, and the shipped maps are usable.
    /// </summary>
    public class ContentTests
    {
        [Fact]
        public void EveryAutoInitializedAssetLoadsOnceAllGroupsAreRequested()
        {
            GameHarness.Start();
            const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // Scans both the game assembly and the library, skipping open generic types, whose
            // static fields cannot be read; DeclaredOnly keeps inherited static fields from being
            // counted twice, and only fields holding an IAsset are kept.
            var assets = new[] { typeof(Main).Assembly, typeof(IAsset).Assembly }
                .SelectMany(a => a.GetTypes())
                .Where(t => t.GetCustomAttribute<AutoInitialize>(false) != null && !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(statics))
                .Select(f => f.GetValue(null) as IAsset)
                .Where(a => a != null)
                .ToList();
            Assert.NotEmpty(assets);

            var errors = new List<string>();
            Func<Exception, bool> hook = null;
            Task all = null;
            GameHarness.Run(() =>
            {
                hook = Core.hookInterceptErrors;
                Core.hookInterceptErrors = e => { errors.Add(e.Message); return true; };
                all = Task.WhenAll(new[] { load.Launch, load.Menu, load.Game, load.GetKeyedLoad("SMenuUnlock") }
                    .Select(g => g.AsyncLoad(load.eThrottle.Fast)));
            });
            try
            {
                // Stops at the first recorded error instead of waiting out all 600 steps; the old
                // hook is restored even if stepping throws.
                GameHarness.StepUntil(() => all.IsCompleted || errors.Count > 0, 600);
            }
            finally
            {
                GameHarness.Run(() => Core.hookInterceptErrors = hook);
            }
            Assert.Empty(errors);
            // Lists the paths of the assets still not loaded, so a failure names them.
            GameHarness.Run(() => Assert.Empty(assets.Where(a => !a.IsLoaded).Select(a => a.Path)));
        }

        [Fact]
        public void WordListsFillEveryPlaceholderOfNamesAndWeapons()
        {
            GameHarness.Run(() =>
            {
                NameGenerator.Init();
                // A fixed seed makes the 20 draws repeat between runs.
                var rand = new Random(1);
                for (int i = 0; i < 20; i++)
                {
                    Assert.DoesNotContain("[", NameGenerator.GetRandomName(rand));
                    Assert.DoesNotContain("[", NameGenerator.GetRandomWeapon(rand, TWeapon.eTriggerType.Stream, TWeapon.eRarity.Epic));
                }
            });
        }

        [Fact]
        public void ShippedMapsHaveAPlayerStartSpawnsAndFloor()
        {
            GameHarness.Run(() =>
            {
                var rooms = TRoom._bossRooms.Bag.Concat(new[] { TRoom.GetArmory() }).ToList();
                Assert.True(rooms.Count >= 2);
                foreach (var room in rooms)
                {
                    Assert.True(room.IsLoaded, room.Path);
                    var pixels = _IImageAsset.MakeTextureColorMatrix(Core.Content.Load<Texture2D>(room.Path));
                    // The player start must lie on a pixel of exactly (255, 216, 0) in the map
                    // image.
                    Assert.Equal(new Color(255, 216, 0), pixels[room.PlayerStart.X, room.PlayerStart.Y]);
                    Assert.NotEmpty(room.Spawns);
                    // At least one cell must be open; index i maps to x = i % Width and y = i /
                    // Width, so with Width 10, index 23 is (3, 2).
                    Assert.Contains(Enumerable.Range(0, room.Width * room.Height),
                        i => room.Collisions.Get(i % room.Width, i / room.Width) == MRoom.eCollision.None);
                }
            });
        }
    }
}
