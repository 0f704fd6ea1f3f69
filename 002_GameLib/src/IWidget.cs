using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Threading.Tasks;

namespace GameLib
{
	/// <summary>
	/// widgets in your game are very handy to transition in prefab'd control interfaces that you've created, where you will want to often have bunches
	/// of buttons and labels in the same predetermined place. instead of creating the combination of controls all the time, you can have
	/// an IWidget subclass that will have control over creating/destroying its children when you want, where you want it.
	/// call ShowWidget, and the widget will go forth and create its controls. call HideWidget to de-create them.
	/// </summary>
	public class IWidget : IMultiControl
	{
		/// <summary>
		/// Starts hidden; children exist only after a show call creates them.
		/// </summary>
		public IWidget(IControlContainer parent) : base(parent) {
			this.Visible = false;
		}

		/// <summary>
		/// try to call this *AS SELDOM AS POSSIBLE*. considering you either have a list of all the widgets you care about OR
		/// you're going to have the responsibility to be showing/hiding widgets all over the gamecode,
		/// calling this everytime you want to show the widget is MORE LIKELY to fuck shit up.
		/// </summary>
		/// <param name="cancelPendingClose"></param>
		public void ShowWidget(bool cancelPendingClose = true) {
			this.ShowWidget(cancelPendingClose, eWidgetState.Open);
		}

		private void ShowWidget(bool cancelPendingClose ,eWidgetState targetState = eWidgetState.Open) {
			/* The theory of this is:
				- often times, people call ShowWidget multiple times on accident. 
				- all widgets live under the illusion that there is only a single multicontrol for the PC, 
				    so you can only have a single widget being present/shown at a time.
				- if the widget is somehow in the middle of a closing sequence, and someone calls ShowWidget,
					we should just cancel the hide sequence, and keep the widget alive.
			*/
			this.Visible = true;
			// A close is pending, so cancel the postponed NukeControls and keep the children. With
			// cancelPendingClose false the pending clear still runs.
			if (cancelPendingClose && _widgetMade == eWidgetState.Closing) {
				_nuke.Cancel();
				_widgetMade = eWidgetState.Open;
			} else if (_widgetMade == eWidgetState.Idle) {
				_createWidget();
				_widgetMade = eWidgetState.Open;
			}

			// Runs on every show, even when nothing new was created.
			GetBaseIFace().InitializeControls(this.Children);
		}

		protected virtual void _createWidget() {

		}

		protected virtual void _destroyWidget() {

		}

		/// <summary>
		/// Both are false for the whole of any animation.
		/// </summary>
		public bool IsLive =>  _widgetMade == eWidgetState.Open && !CurrentlyAnimating;
		public bool FullyClosed => _widgetMade == eWidgetState.Idle && !CurrentlyAnimating;

		public void RebuildWidget() {
			NukeControls();
			_createWidget();
			_widgetMade = eWidgetState.Open;
		}
		
		public void HideWidget() {
			Visible = false;
			if (_widgetMade == eWidgetState.Open || _widgetMade == eWidgetState.Opening) {
				_widgetMade = eWidgetState.Closing;
				// Children are cleared later through the animator, so a ShowWidget before then can
				// still keep them. From Idle or Closing only Visible changes.
				_nuke = BaseAnimator.Postpone(0,NukeControls);
			} else {
				return;
			}
		}

		/// <summary>
		/// Bindings are dropped while the children are still reachable from here.
		/// </summary>
		private void NukeControls() {
			foreach (var child in this.Children) {
				child.ClearLayoutBindings();
			}
			this.Children.Clear();
			_widgetMade = eWidgetState.Idle;
			
		}

		#region Animated Widget functions
		private enum eWidgetState {
			Idle,
			Opening,
			Open,
			Closing,
		}

		/// <summary>
		/// No-op unless fully idle and not animating.
		/// </summary>
		public async Task AsyncShowWidget(IAnimWidget anim) {
			if (_widgetMade != eWidgetState.Idle)
				return;
			if (CurrentlyAnimating)
				return;

			this.ShowWidget(true, eWidgetState.Opening);

			await AsyncRunAnim(anim);
			_widgetMade = eWidgetState.Open;
		}

		/// <summary>
		/// Children stay until the animation ends, then Visible is cleared and they are removed.
		/// </summary>
		public async Task AsyncHideWidget(IAnimWidget anim) {
			if (_widgetMade != eWidgetState.Open && _widgetMade != eWidgetState.Opening)
				return;
			if (CurrentlyAnimating)
				return;

			_widgetMade = eWidgetState.Closing;
			await AsyncRunAnim(anim);
			this.Visible = false;
			NukeControls();
		}

		public async Task AsyncWaitForClose() {
			await BaseAnimator.AsyncWaitPollCondition(() => !IsLive);
		}

		/// <summary>
		/// Snapshots the widget into a temporary target, then waits until the animation is done or
		/// replaced. The target is disposed after the wait.
		/// </summary>
		private async Task AsyncRunAnim(IAnimWidget anim) {
			ORenderTarget rend;
			_activeAnim = anim;
			using (ORenderTarget.CreateTemporary(out rend)) {
				await GRenderQueue.AsyncRunRenderJob(() => {
					rend.AssertSize(W, H);
					rend.RenderControlInto(this);
				});
				anim.Render = rend;
				anim.Widget = this;

				// Frames count from after the snapshot exists, not from the call.
				anim.InitFrame = GameEngine.Tick;
				// We have to be the ONLY thing rendering controls. so we have to run our animation here.
				await BaseAnimator.AsyncWaitPollCondition(() => anim.Done || anim != _activeAnim);
			}
		}

		// The goal here is to make an animated widget, that has a set duration.
		// The idea to make it just an overlay of absolutely render +onDraw'd child controls.

		public class IAnimWidget {
			public IWidget Widget;
			public ORenderTarget Render;
			public int InitFrame;
			public int Duration;

			public int CurrFrame => (GameEngine.Tick - InitFrame);
			/// <summary>
			/// With InitFrame 100 and Duration 30, Done first holds at tick 131.
			/// </summary>
			public bool Done => Ready && CurrFrame > Duration;
			public bool Ready => Render != null;

			public IAnimWidget(int duration) {
				Duration = duration;
			}

			public virtual void onUpdate() {
			}

			public virtual void onRender() {
			}

			public virtual void onDraw() {
			}
		}

		public class FadeAndSlide : IAnimWidget {
			private Vector2 _relativeStart;
			private Vector2 _relativeEnd;
			private Color _fadeStart;
			private Color _fadeEnd;
			private ease.funcEasing _easePos;

			public FadeAndSlide(
				int duration, 
				Vector2 relativeStart, 
				Vector2 relativeEnd,
				Color fadeStart,
				Color fadeEnd,
				ease.funcEasing easePos = null)
				: base(duration)
			{
				_relativeStart = relativeStart;
				_relativeEnd = relativeEnd;
				_fadeStart = fadeStart;
				_fadeEnd = fadeEnd;
				// Defaults to InOutQuad when no easing is given.
				_easePos = easePos ?? ease.InOutQuad;
			}

			public override void onDraw() {
				var cFr = this.CurrFrame;
				var tFr = this.Duration;

				// Moves between the widget's position plus each relative offset; with X 200, start
				// -50 and end 0, X runs from 150 to 200.
				var cur = new Vector2(
					_easePos(
						Widget.X + _relativeStart.X,
						Widget.X + _relativeEnd.X,
						cFr, 
						tFr),
					_easePos(
						Widget.Y + _relativeStart.Y,
						Widget.Y + _relativeEnd.Y,
						cFr,
						tFr));

				var fade = GameLib.math.Fade(_fadeStart, _fadeEnd, cFr, tFr);

				GScreen.Draw(Render, (int)cur.X, (int)cur.Y, fade);
			}
		}

		/// <summary>
		/// A White tint draws the snapshot unchanged, so this ends fully shown.
		/// </summary>
		public class FadeInAndSlide : FadeAndSlide {
			public FadeInAndSlide(
				int duration, 
				Vector2 relativeStart,
				Vector2 relativeEnd,
				ease.funcEasing easePos = null) 
				: base(
					duration, 
					relativeStart, 
					relativeEnd, 
					Color.Transparent,
					Color.White,
					easePos)
			{ 
			}
		}

		public class FadeOutAndSlide : FadeAndSlide {
			public FadeOutAndSlide(
				int duration,
				Vector2 relativeStart,
				Vector2 relativeEnd,
				ease.funcEasing easePos = null)
				: base(
					duration,
					relativeStart,
					relativeEnd,
					Color.White,
					Color.Transparent,
					easePos)
			{
			}
		}
		#endregion Animated Widget functions

		#region Async Widget operations
		public bool CurrentlyAnimating { get {
				return _activeAnim != null;
		} }
		private eWidgetState _widgetMade = eWidgetState.Idle;
		private IAnimation _nuke;
		
		#endregion Async Widget operations

		#region Widget Joystick Stuff
		IAnimWidget _activeAnim;
		public override bool onUpdate() {
			if (CurrentlyAnimating && _activeAnim.Ready) {
				_activeAnim.onUpdate();
			}
			// Clearing the animation here ends the poll in AsyncRunAnim and makes
			// CurrentlyAnimating false.
			if (_activeAnim != null && _activeAnim.Done)
				_activeAnim = null;

			return base.onUpdate();
		}

		public override void onRender() {
			base.onRender();

			if (CurrentlyAnimating && _activeAnim.Ready)
				_activeAnim.onRender();
		}

		public override void onDraw() {
			base.onDraw(); 
			
			if (CurrentlyAnimating && _activeAnim.Ready) {
				_activeAnim.onDraw();
			}	

			// While animating, _onDraw runs only into the snapshot, so it is not drawn twice on
			// screen.
			if (!CurrentlyAnimating || ControlRenderer.IsRenderingToTarget)
				_onDraw();
		}

		public virtual void _onDraw() {
		}

		public override bool DrawChildren() {
			// The snapshot must contain the children even while the widget is not live.
			if (ControlRenderer.IsRenderingToTarget)
				return true;

			// Outside snapshots, children are hidden during animation; the snapshot stands in for
			// them.
			if (CurrentlyAnimating || !IsLive)
				return false;

			return base.DrawChildren();
		}

		public override bool IsUnderCursor() {
			// Not hit-tested while animating.
			if (CurrentlyAnimating)
				return false;

			return base.IsUnderCursor();
		}
		#endregion Widget Joystick Stuff
	}
}
