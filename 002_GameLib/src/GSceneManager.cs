/*
 * Keeps two scene stacks, with the top scene last: _pendingView is what the API asks for, and
 * _lockedView is what Update runs and the draw methods render. API calls edit the pending stack,
 * call BeginLoad on each added scene and may queue a transition built from the difference between
 * the stacks. Each Update moves pending scenes through initialisation. Once all are ready and no
 * transition runs, it copies pending into locked. Awaiting callers hold breadcrumbs that complete
 * when a scene becomes the locked top or raises evClosing; ClearBreadcrumbs cancels them all. A
 * panic swaps both stacks for an error scene.
 */
using Microsoft.Xna.Framework.Design;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GameLib
{
    public static class GSceneManager
    {
        /// <summary>
        /// Reverse buffers the locked list when it is enumerated, so the topmost scene comes first.
        /// </summary>
        public static IEnumerable<IScene> LoopScenesFrontToBack() { return _lockedView.AsEnumerable().Reverse(); }

        /// <summary>
        /// Rebuilt on every Update. It holds the locked top scene only on ticks when that scene may
        /// take a full Update; Draw passes each scene whether it equals this.
        /// </summary>
        private static IScene _activeState;

        /// <summary>
        /// Scenes requested by API calls. This stack can run ahead of what is shown until every one
        /// is ready.
        /// </summary>
        private static List<IScene> _pendingView = new List<IScene>();
        /// <summary>
        /// Scenes actually updated and drawn, bottom first. Update overwrites it with pending on
        /// promotion, and the loading logic and panic overwrite it directly.
        /// </summary>
        private static List<IScene> _lockedView = new List<IScene>();
        /// <summary>
        /// Set by prepTransition and moved to _lockedTransistion by Update once pending is ready.
        /// While locked, the transition replaces the locked stack in every draw step.
        /// </summary>
        private static ITransition _pendingTransistion = null;
        private static ITransition _lockedTransistion = null;

        /// <summary>
        /// Counts consecutive Update ticks in which some pending scene was not ready, and resets to
        /// 0 once all are. Both thresholds are tick counts compared against it.
        /// </summary>
        private static int _loadingTicks = 0;
        private static int _showSpinnerAfter = 15;
        private static int _showLoadAfter = 15;

        public static SLoading LoadingScene = new SLoading();
        public static SLoadBuffer LoadSpinnerScene = new SLoadBuffer();

        #region BreadCrumbs
        /// <summary>
        /// Pairs a waiter's completion source with its scene, so the waiter lists can be searched
        /// by scene and cancelled in bulk.
        /// </summary>
        private struct BreadCrumb
        {
            public TaskCompletionSource<eSceneRunResult> Task;
            public IScene Scene;
        }

        private static List<BreadCrumb> _waitForActive = new List<BreadCrumb>();
        private static List<BreadCrumb> _waitForComplete = new List<BreadCrumb>();
        #endregion

        #region PanicState

        /// <summary>
        /// A second panic while one is active is ignored, so the saved lists keep the stacks from
        /// before the first panic.
        /// </summary>
        private static bool _panicing = false;

        /// <summary>
        /// Copies of both stacks taken at panic time and reused by clearPanic.
        /// </summary>
        private static List<IScene> _panicRestoreLock = null;
        private static List<IScene> _panicRestorePend = null;
        #endregion

        /// <summary>
        /// A closing scene also counts as ready, so it never holds up promotion of the pending
        /// stack.
        /// </summary>
        internal static bool IsSceneReady(IScene scene) { return (scene.IsLoaded && scene.iface.IsLoaded && scene._initState == IScene.eInitState.Running) || scene.IsClosing; }

        /// <summary>
        /// A function that produces a Scene for shielding modals from input when blocking dialogs are open.
        /// Can be a game-specific subclass of SShieldOfJustice to retain a custom look across an entire game.
        /// </summary>
        public static Func<SShieldOfJustice> ShieldGenerator = null;
        private static SShieldOfJustice MakeShield() { if (ShieldGenerator != null) return ShieldGenerator(); else return new SShieldOfJustice(); }

        #region API

        //CHANGE SCENES
        public static async Task<eSceneRunResult> Launch(IScene state, ITransition there = null)
        {
            // The old locked stack is closed only if the new scene actually becomes active, so a
            // cancelled launch leaves those scenes open.
            var old = _lockedView.CopyList();
            // Every earlier RunScene or RunModal waiter resumes with Cancelled instead of waiting
            // on scenes that are being replaced.
            ClearBreadcrumbs();
            var ret = await BeginRunScene(state, there);
            if (ret == eSceneRunResult.Completed)
            {
                old.ForEach((a) => { a.Close(); });
            }
            return ret;
        }
        public static async Task<eSceneRunResult> RunScene(IScene state, ITransition there = null, ITransition back = null)
        {
            return await runSceneHelper(async () => { return await WaitForSceneCompletion(state); }, state, there, back);
        }

        public static async Task<T> RunSceneResult<T>(ISceneResult<T> state, ITransition there = null, ITransition back = null)
        {
            // The caller receives this default unless the scene delivers a result; a cancelled
            // wait keeps the default.
            T output = state.DefaultReturn();
            // Waits for the scene to reach the locked stack before asking for its result, then
            // closes the scene itself.
            await runSceneHelper(async () => { if (await WaitForSceneToBecomeActive(state) == eSceneRunResult.Cancelled) return eSceneRunResult.Cancelled; var result = await state._AsyncRunGetResult(); output = result.Item2; state.Close(); return result.Item1; }, state, there, back);
            return output;
        }

        private static async Task<eSceneRunResult> runSceneHelper(Func<Task<eSceneRunResult>> helper, IScene state, ITransition there = null, ITransition back = null)
        {
            // The saved stack comes back through restoreView only after both waits succeed. On
            // cancellation nothing is restored.
            var prev = _pendingView.CopyList();
            _pendingView.Clear();

            if (await BeginRunScene(state, there) == eSceneRunResult.Cancelled)
                return eSceneRunResult.Cancelled;

            if (await helper() == eSceneRunResult.Cancelled) return eSceneRunResult.Cancelled;

            restoreView(prev, back);

            return eSceneRunResult.Completed;
        }


        // CRAETE NEW MODALS
        public static async Task<eSceneRunResult> RunModal(IScene state, ITransition there = null, ITransition back = null, bool showShield = true)
        {
            return await modalHelper(async () => { return await WaitForSceneCompletion(state); }, state, there, back, showShield);
        }

        public static async Task<T> RunModalResult<T>(ISceneResult<T> state, ITransition there = null, ITransition back = null, bool showShield = true)
        {
            T output = state.DefaultReturn();
            await modalHelper(async () => { if (await WaitForSceneToBecomeActive(state) == eSceneRunResult.Cancelled) return eSceneRunResult.Cancelled; var result = await state._AsyncRunGetResult(); output = result.Item2; state.Close(); return result.Item1; }
            , state, there, back, showShield);
            return output;
        }

        private static async Task<eSceneRunResult> modalHelper(Func<Task<eSceneRunResult>> helper, IScene state, ITransition there = null, ITransition back = null, bool showShield = true)
        {
            // orig is taken before the shield is pushed and prev after it. The first restoreView
            // therefore removes only the modal and leaves the shield fading out; the second
            // removes the shield too.
            var orig = _pendingView.CopyList();

            SShieldOfJustice shield = null;

            if (showShield)
            {
                shield = MakeShield();

                // The shield goes below the modal with no transition of its own, and pushModal
                // starts its load.
                pushModal(shield);
                shield.BeginFadeIn();
            }

            var prev = _pendingView.CopyList();
            pushModal(state, there);

            if (await helper() == eSceneRunResult.Cancelled) return eSceneRunResult.Cancelled;

            if (shield != null) shield.BeginFadeOut();

            restoreView(prev, back);

            List<Task> waitList = new List<Task>();
            var closeResults = new Dictionary<IScene, eSceneRunResult>();
            // Results are recorded per scene so that the outcome of back can be checked after both
            // waits finish.
            async Task waitAndRecord(IScene scene) { closeResults.Add(scene, await GSceneManager.WaitForSceneCompletion(scene)); }

            if (back != null) waitList.Add(waitAndRecord(back));
            if (shield != null) waitList.Add(waitAndRecord(shield));

            // The shield stays in the pending stack until its fade-out closes it and the back
            // transition has finished.
            await Task.WhenAll(waitList);

            restoreView(orig);

            // Only the back transition's outcome decides the result; a cancelled shield wait is
            // ignored.
            if (back != null && closeResults[back] == eSceneRunResult.Cancelled) return eSceneRunResult.Cancelled;
            return eSceneRunResult.Completed;
        }

        /// <summary>
        /// The pending stack must not be empty. The result is Completed when state reaches the
        /// locked stack, or Cancelled if state leaves the pending stack first.
        /// </summary>
        public static async Task<eSceneRunResult> BeginReplaceModal(IScene state, ITransition trans = null)
        {
            var prev = _pendingView.Last();

            replaceTopModal(state, trans);

            return await WaitForSceneToBecomeActive(state);
        }

        public static async Task<eSceneRunResult> ReplaceRunModal(IScene state, ITransition there = null, ITransition back = null)
        {
            // prev is taken before the replacement, so restoreView puts the replaced scene back on
            // top once state closes.
            var prev = _pendingView.CopyList();
            replaceTopModal(state, there);
            if (await WaitForSceneCompletion(state) == eSceneRunResult.Cancelled) return eSceneRunResult.Cancelled;
            restoreView(prev, back);
            if (back != null && await WaitForSceneCompletion(back) == eSceneRunResult.Cancelled) return eSceneRunResult.Cancelled;
            return eSceneRunResult.Completed;
        }

        //Start a new scene
        public static async Task<eSceneRunResult> BeginRunScene(IScene state, ITransition trans = null)
        {
            return await BeginRunScene(new List<IScene>() { state }, trans);
        }
        internal static async Task<eSceneRunResult> BeginRunScene(List<IScene> states, ITransition trans = null)
        {
            // Clearing first makes states the whole pending stack. The wait is on the last entry,
            // which is the top.
            _pendingView.Clear();
            _pendingView.AddRange(states);
            states.ForEach((s) => { prepFreshScene(s); });

            prepTransition(trans);

            return await WaitForSceneToBecomeActive(states.Last());
        }

        //Create a new, flat modal layer
        public static async Task<eSceneRunResult> BeginRunModal(IScene state, ITransition trans = null)
        {
            return await BeginRunModal(new List<IScene>() { state }, trans);
        }
        internal static async Task<eSceneRunResult> BeginRunModal(List<IScene> states, ITransition trans = null)
        {
            // Unlike BeginRunScene, the new scenes are added on top of the current pending stack
            // rather than replacing it.
            _pendingView.AddRange(states);
            states.ForEach((s) => { prepFreshScene(s); });

            prepTransition(trans);

            return await WaitForSceneToBecomeActive(states.Last());
        }


        //WAIT FOR CHANGES
        public static async Task<eSceneRunResult> WaitForSceneCompletion(IScene scene)
        {
            // An already closed scene completes at once. Otherwise the evClosing event completes
            // the wait, or ClearBreadcrumbs cancels it. The breadcrumb is removed here only on
            // Completed, because ClearBreadcrumbs empties the list itself.
            if (scene._closeRequest == IScene.eCloseState.Closed) return eSceneRunResult.Completed;
            var waitFor = new TaskCompletionSource<eSceneRunResult>();
            scene.evClosing += () => { waitFor.TrySetResult(eSceneRunResult.Completed); };
            BreadCrumb bc = new BreadCrumb { Task = waitFor, Scene = scene };
            _waitForComplete.Add(bc);

            var result = await waitFor.Task;
            if (result == eSceneRunResult.Completed)
                _waitForComplete.Remove(bc);
            return result;
        }

        public static async Task BeginCloseModal(IScene scene, ITransition trans = null)
        {
            // At least one scene must remain, because Last on an empty list throws. The wait is
            // for the new pending top to become locked.
            _pendingView.Remove(scene);

            prepTransition(trans);

            await WaitForSceneToBecomeActive(_pendingView.Last());
        }

        public static async Task<eSceneRunResult> WaitForSceneToBecomeActive(IScene scene)
        {
            // A scene anywhere in the locked stack counts as already active. A scene missing from
            // pending can never arrive, so the result is Cancelled.
            if (_lockedView.Contains(scene))
                return eSceneRunResult.Completed;

            else if (!_pendingView.Contains(scene))
                return eSceneRunResult.Cancelled;

            else
            {
                BreadCrumb bc = new BreadCrumb { Task = new TaskCompletionSource<eSceneRunResult>(), Scene = scene };
                // checkWaitForActive completes this breadcrumb only when the scene becomes the
                // locked top after a promotion.
                _waitForActive.Add(bc);
                return await bc.Task.Task;
            }
        }

        public static void ClearBreadcrumbs()
        {
            // TrySetResult leaves tasks that already finished unchanged, so scenes that closed
            // earlier keep their Completed result.
            foreach (var b in _waitForActive.ToArray())
                b.Task.TrySetResult(eSceneRunResult.Cancelled);
            _waitForActive.Clear();

            foreach (var b in _waitForComplete.ToArray())
                b.Task.TrySetResult(eSceneRunResult.Cancelled);
            _waitForComplete.Clear();
        }

        private static void checkWaitForActive(IScene scene)
        {
            // ToList copies the matches so they can be removed from _waitForActive inside the
            // loop.
            foreach (var b in _waitForActive.Where((p) => { return p.Scene == scene; }).ToList())
            {
                b.Task.TrySetResult(eSceneRunResult.Completed);
                _waitForActive.Remove(b);
            }
        }
        #endregion

        #region Updates/Draws
        /// <summary>
        /// True while any pending scene is not ready. Update recomputes it before and after
        /// initialising pending scenes.
        /// </summary>
        public static bool WaitingForNextSceneToLoad { get; private set; }

        /// <summary>
        /// With _showLoadAfter at 15, this becomes true after 16 consecutive waiting ticks.
        /// </summary>
        public static bool ShowingLoadState { get { return _loadingTicks > _showLoadAfter; } }

        public static bool ShowingLoadingSpinner { get { return !ShowingLoadState && _loadingTicks > _showSpinnerAfter; } }


        //View is "transitioning" when the state stack is different depending on who you ask
        public static bool InTransition { get { return _lockedTransistion != null; } }

        /// <summary>
        /// Runs once per tick in three phases. First it advances loading of pending scenes. Next,
        /// once none is waiting, it closes scenes and transitions that asked to close and either
        /// starts the queued transition or promotes pending into locked. Last, it updates the
        /// transition or the locked scenes.
        /// </summary>
        internal static void Update()
        {
            bool canUpdateActiveState = false;
            SPerformance.BeginBlock("GSceneManager update");


            // This snapshot is used for the whole tick, so changes made to _pendingView during the
            // tick are handled on the next one.
            var pending = _pendingView.CopyList();
            ITransition newTrans = _pendingTransistion;

            WaitingForNextSceneToLoad = pending.Any((s) => { return !IsSceneReady(s); });

            if (!WaitingForNextSceneToLoad)
            {
                // Throttling drops back to Background only on the first ready tick after a wait.
                if (_loadingTicks > 0)
                {
                    load.Throttling = load.eThrottle.Background;
                    SPerformance.MarkKeyFrame("Scene loads complete");
                }
                _loadingTicks = 0;
            }
            else
            {
                load.Throttling = load.eThrottle.Prioritized;

                if (_loadingTicks == 0)
                    SPerformance.MarkKeyFrame("Begin waiting for scene load");

                //After a few ticks, insert a load spinner
                else if (_loadingTicks == _showSpinnerAfter)
                {
                    // The spinner is appended straight to the locked stack, on top of the scenes
                    // still being drawn.
                    _lockedView.Add(LoadSpinnerScene);
                }

                //After more ticks, swith to the load state
                else if (_loadingTicks == _showLoadAfter)
                {
                    // Only the loading scene remains locked, and any queued transition is dropped.
                    // The pending stack stays as it is and is promoted once it is ready.
                    _lockedView.Clear();
                    _lockedView.Add(LoadingScene);
                    newTrans = null; _pendingTransistion = null;
                    SPerformance.MarkKeyFrame("Switch to load state");
                }
                _loadingTicks++;

                SPerformance.BeginBlock("GSceneManager update initialize");
                foreach (var state in pending)
                {
                    if (!state.IsClosing && state.IsLoaded)
                    {
                        // Each scene moves through its steps over one or more ticks.
                        // NotInitialized scenes run Initialize and start their iface load. When
                        // both loads have finished, controls are initialised, and Initialized
                        // scenes then begin running. Running scenes are skipped.
                        if (state._initState == IScene.eInitState.Running) continue;

                        if (state._initState == IScene.eInitState.NotInitialized)
                        {
                            state.Initialize();
                            state.iface.BeginLoad();
                        }

                        if (state.iface.IsLoaded && state.IsLoaded)
                        {
                            state.iface.InitializeControls();
                        }

                        if (state.IsLoaded && state.iface.IsLoaded && state._initState == IScene.eInitState.Initialized)
                        {
                            if (state.iface.IsLoaded)
                                state.BeginRun();
                        }
                    }
                }

                // Rechecked so that scenes reaching Running on this tick let the rest of Update go
                // ahead on the same tick.
                WaitingForNextSceneToLoad = pending.Any((s) => { return !IsSceneReady(s); });
                SPerformance.EndBlock();
            }

            if (!WaitingForNextSceneToLoad)
            {
                foreach (var state in _lockedView.AsEnumerable().Reverse())
                {
                    // Scenes are closed from the top down only while each one has asked to close.
                    // The first scene that has not asked stops the sweep, so a closing scene
                    // beneath it stays open.
                    if (state._closeRequest != IScene.eCloseState.RequestClose) break;
                    state.Close();
                }
                // A transition finishes by setting RequestClose; clearing it allows promotion
                // below on the same tick.
                if (_lockedTransistion != null && _lockedTransistion._closeRequest == IScene.eCloseState.RequestClose)
                {
                    _lockedTransistion.Close();
                    _lockedTransistion = null;
                }

                // A queued transition is locked only once all pending scenes are ready, so it
                // starts with its target scenes loaded.
                if (newTrans != null)
                {
                    _lockedTransistion = newTrans;
                    _pendingTransistion = null;
                    _lockedTransistion.Initialize();
                }

                // Promotion happens only when no transition runs and the stacks differ by
                // position. Waiters on the new top are released.
                if (_lockedTransistion == null && !ViewsEqual(pending, _lockedView))
                {
                    _lockedView.Clear();
                    _lockedView.AddRange(pending);
                    if (_lockedView.Count > 0) checkWaitForActive(_lockedView.Last());
                }
                else
                {
                    // The top gets a full Update only on ticks without a promotion, so a newly
                    // promoted top first receives Update on the following tick.
                    canUpdateActiveState = true;
                }
            }

            _activeState = null;
            SPerformance.BeginBlock("GSceneManager update state");
            if (_lockedTransistion != null)
            {
                _lockedTransistion.Update();
            }
            else
            {
                if ((!WaitingForNextSceneToLoad && _lockedView.Count > 0 && _lockedView.Last()._closeRequest == IScene.eCloseState.Active) && canUpdateActiveState) _activeState = _lockedView.Last();
            }
            // This loop also runs during a transition. In that case _activeState is null, so every
            // Active locked scene gets InactiveUpdate, and scenes that asked to close get neither
            // call.
            for (int i = 0; i < _lockedView.Count; i++)
            {
                var state = _lockedView[i];
                if (state._closeRequest == IScene.eCloseState.Active)
                {
                    if (state == _activeState) state.Update();
                    else state.InactiveUpdate();
                }
            }
            SPerformance.EndBlock();
            SPerformance.EndBlock();
        }
        internal static void Render()
        {
            StackDrawHelper((s) => { s.Render(); }, "Render");
        }

        internal static void PreDraw()
        {
            StackDrawHelper((s) => { s.PreDraw(); }, "PreDraw");
        }
        internal static void Draw()
        {
            StackDrawHelper((s) => { s.Draw(s == _activeState); }, "Draw");
        }

        /// <summary>
        /// While a transition is locked, only the transition receives the call. Otherwise the
        /// locked scenes receive it in list order, bottom first.
        /// </summary>
        private static void StackDrawHelper(Action<IScene> func, string step)
        {
            SPerformance.BeginBlock("GStateStack " + step);
            if (_lockedTransistion != null)
            {
                func(_lockedTransistion);
            }
            else if (_lockedView.Count > 0)
            {
                foreach (var state in _lockedView)
                {
                    SPerformance.BeginBlock("GStateStack " + step + ": " + state.ToString());
                    func(state);
                    SPerformance.EndBlock();
                }
            }
            SPerformance.EndBlock();
        }
        #endregion

        #region StateManagement
        /// <summary>
        /// Splits two lists into three different lists, to makes transition. The list has all shared elements at the start of the list, from the "left" list.
        /// From is the list of elements to fade out, indicating they are in "left" and not in "right".
        /// To is the list of elements to fade in, indicating they are in "right" and not "left".
        /// </summary>
        private static void splitDifferences(List<IScene> prev, List<IScene> next,
            out List<IScene> shared, out List<IScene> from, out List<IScene> to)
        {
            from = new List<IScene>();
            to = new List<IScene>();
            shared = new List<IScene>();

            // Positions are compared one by one and the loop does not stop at the first
            // difference. For example, prev [A,B,C] and next [A,D,C] give shared [A,C], from [B]
            // and to [D].
            for (int i = 0; i < Math.Max(prev.Count, next.Count); i++)
            {
                if (i >= prev.Count || i >= next.Count || prev[i] != next[i])
                {
                    if (i < prev.Count)
                        from.Add(prev[i]);
                    if (i < next.Count)
                        to.Add(next[i]);
                }
                else
                {
                    shared.Add(prev[i]);
                }
            }
        }

        /// <summary>
        /// Pops the top scene on the stack.
        /// Stack should always have at least 1 element.
        /// </summary>
        private static IScene popModal(ITransition trans)
        {
            // Throws on an empty pending stack. The scene is removed before prepTransition so the
            // transition sees the stack without it.
            var state = _pendingView[_pendingView.Count - 1];
            _pendingView.RemoveAt(_pendingView.Count - 1);
            if (trans != null) prepTransition(trans);
            return state;
        }

        /// <summary>
        /// Appends the new state to the end of the stack, and executes a transition
        /// to show the new state.
        /// </summary>
        internal static void pushModal(IScene state, ITransition trans = null)
        {
            // The scene is added before prepTransition, so the transition's split lists it among
            // the scenes to bring in.
            _pendingView.Add(state);
            prepFreshScene(state);

            if (trans != null) prepTransition(trans);
        }

        private static void restoreView(List<IScene> list, ITransition trans = null)
        {
            // Every restored scene goes through prepFreshScene, so scenes that had closed are made
            // Active again and reloaded.
            _pendingView.Clear();
            _pendingView.AddRange(list);
            list.ForEach((s) => { prepFreshScene(s); });
            if (trans != null) prepTransition(trans);
        }


        private static void replaceTopModal(IScene state, ITransition trans)
        {
            // The replaced scene is only dropped from the pending list; it is not closed here.
            _pendingView[_pendingView.Count - 1] = state;
            prepFreshScene(state);

            if (trans != null) prepTransition(trans);
        }
        #endregion

        #region Utils
        private static bool ViewsEqual(List<IScene> a, List<IScene> b)
        {
            // Order matters: the same scenes at different positions count as different views.
            if (a.Count != b.Count) return false;

            for (int i = 0; i < a.Count; i++)
            {
                if (a[i] != b[i])
                    return false;
            }

            return true;
        }

        internal static bool sceneTypeInStack(Type type)
        {
            // Exact type match only, so subclasses of type are not found. Only the pending stack
            // is searched.
            return _pendingView.Any((s) => { return s.GetType() == type; });
        }

        #endregion

        #region Panics

        internal static void panic(SError err)
        {
            if (_panicing) return;

            // The stacks are saved, and then both are set to the error scene alone, skipping the
            // usual promotion and dropping any queued transition.
            _panicRestoreLock = _lockedView.CopyList();
            _panicRestorePend = _pendingView.CopyList();

            _panicing = true;

            _pendingView.Clear();
            _pendingView.Add(err);

            _lockedView.Clear();
            _lockedView.AddRange(_pendingView);
            prepFreshScene(err);
            _pendingTransistion = null;
        }

        internal static void clearPanic()
        {
            if (!_panicing) return;
            _panicing = false;

            // Restoring happens only if an SError is still pending. Copies keep the saved lists
            // unchanged, and SError scenes are stripped from the restored pending stack, which the
            // next promotion then copies into locked.
            if (sceneTypeInStack(typeof(SError)))
            {
                _lockedView = _panicRestoreLock.CopyList();
                _pendingView = _panicRestorePend.CopyList();
                _pendingView.RemoveAll((s) => { return s is SError; });
            }
        }

        private static void prepFreshScene(IScene state)
        {
            // Only Closed scenes are reset to Active; scenes in other close states keep theirs.
            // BeginLoad is called unconditionally.
            if (state._closeRequest == IScene.eCloseState.Closed)
                state._closeRequest = IScene.eCloseState.Active;
            state.BeginLoad();
        }
        #endregion

        private static void prepTransition(ITransition trans)
        {
            if (trans == null) return;

            // A later call replaces any earlier queued transition. The split uses the stacks as
            // they are at call time, so callers change _pendingView before calling this.
            _pendingTransistion = trans;
            List<IScene> shared, from, to;
            splitDifferences(_lockedView, _pendingView, out shared, out from, out to);

            trans.SetStates(from, to, shared);
        }
    }
}
