/*
 * Drives the scene manager through the running program. Each test first launches a TestScene,
 * whose content group, initialization flag, update count and optional throw it controls, and then
 * checks start-up from the splash to the title, waiting for a scene's content, return from a
 * modal, and recovery from an error. Gate stays loading until Open calls CompleteLoad.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BossRushWin32;
using GameLib;
using Xunit;

namespace BossRush.Tests
{
    /// <summary>
    /// The engine's start and scene stack (issue 7), driven through the running program.
    /// </summary>
    public class EngineTests
    {
        class TestScene : IScene
        {
            public OLoad Group;
            public bool Initialized, Throw;
            public int Updates;

            public override OLoad _StaticContent { get { return Group; } }

            public override void _OnInitialize() { Initialized = true; }

            /// <summary>
            /// Throws after base.Update and the count, so Updates shows that the scene ran before
            /// each error.
            /// </summary>
            public override void Update()
            {
                base.Update();
                Updates++;
                if (Throw) throw new InvalidOperationException("thrown by a test scene");
            }
        }

        /// <summary>
        /// An asset that stays loading until the test opens it.
        /// </summary>
        class Gate : IAsset
        {
            public override bool _Load(OLoad load) { return false; }
            public void Open() { CompleteLoad(); }
        }

        /// <summary>
        /// The two extra frames give the settled scene updates of its own before the test goes on.
        /// </summary>
        static void Settle(IScene scene)
        {
            GameHarness.StepUntil(() => GameHarness.Top == scene && !GSceneManager.InTransition, 900);
            GameHarness.Step(2);
        }

        static TestScene LaunchTestScene()
        {
            GameHarness.Start();
            var scene = new TestScene();
            // Launching a test scene first leaves one known scene on the stack, whatever an
            // earlier test left behind.
            GameHarness.Run(() => GSceneManager.Launch(scene));
            Settle(scene);
            return scene;
        }

        [Fact]
        public void FirstScreenIsActiveAfterTheSplashOnceTheMenuIsLoaded()
        {
            LaunchTestScene();
            // _AsyncMain runs the normal start-up on top of the test scene: the splash appears
            // within 60 steps and the title once the Menu group has loaded.
            GameHarness.Run(() => GameHarness.Game._AsyncMain());
            GameHarness.StepUntil(() => GameHarness.Top is SSplash, 60);
            GameHarness.StepUntil(() => GameHarness.Top is SMenuWaitForInput, 900);
            Assert.True(load.Menu.IsLoaded);
            var title = GameHarness.Top;
            int updates = 0;
            // Counting Updates over 60 frames shows that the title stays on top and keeps running,
            // not just that it is present.
            GameHarness.Run(() => title.evOnUpdate += () => updates++);
            GameHarness.Step(60);
            Assert.Same(title, GameHarness.Top);
            Assert.True(updates > 0);
        }

        [Fact]
        public void SceneInitializesOnlyOnceItsStaticContentIsLoaded()
        {
            LaunchTestScene();
            var gate = new Gate();
            // A new keyed group for each run, so the Gate is the only thing it waits for and no
            // earlier test has loaded it.
            var scene = new TestScene { Group = load.GetKeyedLoad("EngineTests " + Guid.NewGuid()) };
            scene.Group.Queue(gate);
            GameHarness.Run(() => GSceneManager.Launch(scene));
            GameHarness.Step(30);
            Assert.False(scene.Initialized);
            GameHarness.Run(gate.Open);
            Settle(scene);
            Assert.True(scene.Initialized);
        }

        [Fact]
        public void RequestCloseOnAModalReturnsToTheSceneBeneath()
        {
            var beneath = LaunchTestScene();
            var modal = new TestScene();
            Task<eSceneRunResult> run = null;
            // RunModal's task finishes only when the modal closes, and its result then reads
            // Completed.
            GameHarness.Run(() => run = GSceneManager.RunModal(modal));
            Settle(modal);
            GameHarness.Run(modal.RequestClose);
            GameHarness.StepUntil(() => run.IsCompleted && GameHarness.Top == beneath && !GSceneManager.InTransition, 300);
            Assert.Equal(eSceneRunResult.Completed, run.Result);
            Assert.Same(beneath, GSceneManager.LoopScenesFrontToBack().Single());
            int before = beneath.Updates;
            GameHarness.Step(2);
            // A rising count shows the scene beneath is updated again once the modal is gone.
            Assert.True(beneath.Updates > before);
        }

        [Fact]
        public void ExceptionInUpdateShowsSErrorAndClearingThePanicRestoresTheScene()
        {
            var scene = LaunchTestScene();
            scene.Throw = true;
            // The exception shows SError within 10 steps; with Throw cleared, clearPanic must
            // bring the test scene back to the top, which Settle waits for.
            GameHarness.StepUntil(() => GameHarness.Top is SError, 10);
            GameHarness.Run(() => { scene.Throw = false; GSceneManager.clearPanic(); });
            Settle(scene);
        }
    }
}
