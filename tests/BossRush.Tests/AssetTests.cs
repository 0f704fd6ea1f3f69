/*
 * Loads real assets from the built Content folder through keyed OLoad groups, doing all game work
 * inside GameHarness.Run and advancing frames with StepUntil. The tests check that every queued
 * asset, including the members that folder assets create and a parsed map, ends up loaded; that
 * scaled assets pick their file by scale and report a folder lacking its scale-1 file; that
 * MakeTextureColorMatrix indexes [x, y]; and that a scene's static asset is queued only in its own
 * keyed group.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
    /// Load groups and the asset types, with the running game's device and the built content.
    /// </summary>
    public class AssetTests
    {
        static readonly string ContentDir = Path.Combine(AppContext.BaseDirectory, "Content");

        /// <summary>
        /// Queues the assets and starts the load inside Run, then steps frames from the test until
        /// the task completes, with a limit of 300 steps; callers check the results afterwards,
        /// again inside Run.
        /// </summary>
        static void LoadGroup(string key, params IAsset[] assets)
        {
            Task task = null;
            GameHarness.Run(() =>
            {
                var group = load.GetKeyedLoad(key);
                foreach (var a in assets)
                    group.Queue(a);
                task = group.AsyncLoad(load.eThrottle.Background);
            });
            GameHarness.StepUntil(() => task.IsCompleted, 300);
        }

        static IEnumerable<string> Files(string folder)
        {
            // File names without the .xnb extension, sorted, so they compare in order with the
            // paths the folder containers build.
            return Directory.GetFiles(Path.Combine(ContentDir, folder), "*.xnb").Select(Path.GetFileNameWithoutExtension).OrderBy(s => s);
        }

        [Fact]
        public void AGroupLoadsEveryAssetAndFolderAssetsHoldEveryFileOfTheirFolder()
        {
            var image = new ImageAsset("UI/pip");
            var font = new ScaledFont("font/small");
            var sheet = new SpriteSheet("UI/cross", 12, 12, true, true);
            var sounds = new FolderIdAssets<SoundAsset>("sound/light", SoundAsset.StaticConstructor);
            var songs = new FolderAssetBag<MusicAsset>("music/Boss", MusicAsset.StaticConstructor);
            // a parsed image counts as loaded only once it is parsed
            var room = (TRoom)Activator.CreateInstance(typeof(TRoom), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "maps/armory" }, null);
            int spawnsWhenLoaded = -1;
            // Registered before loading, so the callback has to wait for the parse; the -1 start
            // tells a callback that never ran apart from one that saw no spawns.
            room.doRunNowOrWhenLoaded(() => spawnsWhenLoaded = room.Spawns.Count);
            LoadGroup("AssetTests.group", image, font, sheet, sounds, songs, room);

            GameHarness.Run(() =>
            {
                Assert.True(spawnsWhenLoaded > 0);
                // The assets the folder containers created are checked as well as the containers
                // themselves.
                var all = new IAsset[] { image, font, sheet, sounds, songs, room }.Concat(sounds.Assets).Concat(songs.Assets);
                Assert.All(all, a => Assert.True(a.IsLoaded, a.Path));
                Assert.NotNull(sheet.GetFrame(3)); // SGame draws the cursor from frames 0..3
                Assert.Equal(Files("sound/light").Count(), sounds.Assets.Count());
                // FolderIdAssets is indexed by the number in each file name: a file named n is
                // reached as sounds[n], with path sound/light/n.
                Assert.All(Files("sound/light"), f => Assert.Equal("sound/light/" + f, sounds[int.Parse(f)].Path));
                Assert.Equal(Files("music/Boss"), songs.Bag.Select(a => Path.GetFileName(a.Path)).OrderBy(s => s));
            });
        }

        [Fact]
        public void AScaledAssetTakesTheLargestScaleNotAboveAndNeedsItsScaleOneFile()
        {
            var circle = new ScaledImageAsset("spells/circle");
            var font = new ScaledFont("font/small");
            // a folder the test ships at run time, with only a scale-2 file
            var dir = Path.Combine(ContentDir, "test no scale 1");
            Directory.CreateDirectory(dir);
            // Passing true overwrites a copy left by an earlier run; the folder is deleted in
            // finally either way.
            File.Copy(Path.Combine(ContentDir, "spells/circle/2.xnb"), Path.Combine(dir, "2.xnb"), true);
            var noDefault = new ScaledImageAsset("test no scale 1");
            var errors = new List<Exception>();
            Func<Exception, bool> hook = null;
            // The error hook is swapped inside Run so that errors are recorded and the hook
            // returns true; the old hook is restored in finally.
            GameHarness.Run(() => { hook = Core.hookInterceptErrors; Core.hookInterceptErrors = e => { errors.Add(e); return true; }; });
            try
            {
                LoadGroup("AssetTests.scaled", circle, font, noDefault);
            }
            finally
            {
                GameHarness.Run(() => Core.hookInterceptErrors = hook);
                Directory.Delete(dir, true);
            }

            GameHarness.Run(() =>
            {
                // Files exist at scales 1, 1.5 and 2: 0.5 has no file at or below it and falls
                // back to 1, 1.25 takes 1, 1.75 takes 1.5, and 3 takes 2.
                Assert.Equal("spells/circle/1", circle.GetForScale(0.5f).Path);
                Assert.Equal("spells/circle/1", circle.GetForScale(1.25f).Path);
                Assert.Equal("spells/circle/1.5", circle.GetForScale(1.75f).Path);
                Assert.Equal("spells/circle/2", circle.GetForScale(3f).Path);
                Assert.Equal("font/small/1.5", font.GetForScale(1.5f).Path);
                // The folder holding only 2.xnb produces an error that names its path, which the
                // hook caught.
                Assert.Contains(errors, e => e.Message.Contains("test no scale 1"));
            });
        }

        [Fact]
        public void TextureColorMatrixIsIndexedXThenY()
        {
            GameHarness.Run(() =>
            {
                var tex = new Texture2D(GScreen.device, 3, 2);
                // Six pixels in row order, each with a different red value, so every index can be
                // told apart; data[1 * 3 + 2] is the pixel at x 2, y 1.
                var data = Enumerable.Range(0, 6).Select(i => new Color(i * 40, 0, 0)).ToArray();
                tex.SetData(data);
                var m = _IImageAsset.MakeTextureColorMatrix(tex);
                // The matrix is a new array of Color values, so the texture can be disposed before
                // the matrix is read.
                tex.Dispose();
                Assert.Equal(3, m.GetLength(0));
                Assert.Equal(2, m.GetLength(1));
                Assert.Equal(data[1 * 3 + 2], m[2, 1]);
            });
        }

        [Fact]
        public void RunTypeAssetsAreQueuedOnlyInTheirKeyedGroup()
        {
            // _queued is private, so reflection reads each group's set of queued assets.
            var queued = typeof(OLoad).GetField("_queued", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<OLoad, HashSet<IAsset>> of = group => (HashSet<IAsset>)queued.GetValue(group);
            GameHarness.Run(() =>
            {
                // SMenuUnlock.imgCircle must be in the SMenuUnlock keyed group and in none of the
                // Launch, Menu or Game groups.
                Assert.Contains(SMenuUnlock.imgCircle, of(load.GetKeyedLoad("SMenuUnlock")));
                foreach (var group in new[] { load.Launch, load.Menu, load.Game })
                    Assert.DoesNotContain(SMenuUnlock.imgCircle, of(group));
            });
        }
    }
}
