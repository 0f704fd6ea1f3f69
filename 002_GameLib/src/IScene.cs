using System;
using System.Threading.Tasks;

namespace GameLib {
	/// <summary>
	/// Base of every scene, modal and transition run by GSceneManager. Setup goes
	/// NotInitialized -> Initialized -> Running; closing goes Active -> RequestClose -> Closed.
	/// </summary>
	public class IScene {
		public enum eInitState {
			NotInitialized,
			Initialized,
			Running,
		}

		public enum eCloseState {
			Active,
			RequestClose,
			Closed,
		}

		internal eInitState _initState = eInitState.NotInitialized;
		internal eCloseState _closeRequest = eCloseState.Active;

		// Made with the scene, since subclass constructors already add controls to it.
		public InterfaceManager iface = new InterfaceManager();

		public event Action evClosing;
		public event Action evOnUpdate;

		bool _loadStarted = false;
		bool _loadDone = false;

		/// <summary>
		/// True once _OnLoadAsync has finished and the _StaticContent group (if any) is loaded.
		/// </summary>
		public bool IsLoaded {
			get {
				return _loadDone && (_StaticContent == null || _StaticContent.IsLoaded);
			}
		}

		public bool IsClosing {
			get { return _closeRequest != eCloseState.Active; }
		}

		public AnimationManager Animator {
			get { return iface.AnimManager; }
		}

		/// <summary>
		/// The load group that must be loaded before the scene counts as loaded; null for none.
		/// </summary>
		public virtual OLoad _StaticContent {
			get { return null; }
		}

		public virtual Task _OnLoadAsync() {
			return Task.CompletedTask;
		}

		/// <summary>
		/// Called on every push; the loading itself starts only on the first one.
		/// </summary>
		public virtual void BeginLoad() {
			if (_loadStarted) return;
			_loadStarted = true;

			_StaticContent?.Preload();
			_RunLoad();
		}

		async void _RunLoad() {
			try {
				await _OnLoadAsync();
				_loadDone = true;
			} catch (Exception e) {
				Core.RaiseError(e);
			}
		}

		public virtual void Initialize() {
			_OnInitialize();
			_initState = eInitState.Initialized;
		}

		public virtual void _OnInitialize() {
		}

		public virtual void BeginRun() {
			_initState = eInitState.Running;
		}

		public virtual void RequestClose() {
			if (_closeRequest == eCloseState.Active)
				_closeRequest = eCloseState.RequestClose;
		}

		internal virtual void Close() {
			_closeRequest = eCloseState.Closed;
			evClosing?.Invoke();
		}

		public virtual void Update() {
			iface.Update();
			evOnUpdate?.Invoke();
		}

		/// <summary>
		/// Shown but not on top, or under a running transition.
		/// </summary>
		public virtual void InactiveUpdate() {
		}

		public virtual void Render() {
			iface.Render();
		}

		public virtual void PreDraw() {
			iface.PreDraw();
		}

		public virtual void Draw(bool active) {
			iface.Draw(active);
		}

		/// <summary>
		/// Lets the scene add its own debug controls to SDebug's third column.
		/// </summary>
		public virtual void GenerateDebugPanel(SDebug debugScene, InterfaceManager iface, LStackPanel pane) {
		}
	}
}
