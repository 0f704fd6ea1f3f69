/*
 * Acts as the root container for a tree of UI controls: it holds the top-level controls sorted by
 * ascending Z, initializes newly added controls, routes input to them each frame, and draws them.
 * Update first initializes pending controls and advances animations. It then turns mouse, touch,
 * drag, drop and pinch state into Interaction objects and resolves hover, cursor icon and tooltip.
 * Next it applies any scale change, calls onUpdate across the tree, and only then dispatches the
 * interactions front to back to the controls under each point, applying focus last. A scale change
 * is only recorded when the event fires and is applied lazily by UpdateScale at the start of
 * Update, Render, PreDraw and Draw. After BeginLoad, controls passed to Add also register their
 * assets.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using System.Threading.Tasks;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace GameLib {
	/// <summary>
	/// GetParent returns null and ChangeParent throws, so this object always sits at the top of the
	/// control tree.
	/// </summary>
	public class InterfaceManager : IControlContainer, IThemed, IListenForScaleEvents {
		/// <summary>
		/// When true, Draw outlines each top-level control (yellow for ILayoutControl, pink
		/// otherwise) and prints the control under the mouse near the bottom of the screen.
		/// </summary>
		public static bool debug = false;

		public static Color clrTooltipBack = Color.PaleGoldenrod;
		public static Color clrTooltipBorder = Color.Gray;
		public static Color clrTooltipText = Color.Black;
		/// <summary>
		/// Margin and padding are in unscaled units and are multiplied by GScreen.Scale when drawn,
		/// so at scale 2 each becomes 8 pixels.
		/// </summary>
		public static int TooltipMargin = 4;
		public static int TooltipPadding = 4;

		public delegate void ControlEventHandler(IBaseControl ctl);
		public event ControlEventHandler evControlAdded;

		public delegate bool ControlFilterHandler(IBaseControl ctl);
		public delegate FlowDocument TooltipGenerationHandler(IBaseControl from, string text);


		/// <summary>
		/// An interaction holds a screen point and a handler; HandleInteraction offers it to the
		/// enabled interactive controls under X,Y, front to back, until one returns true. SetsFocus
		/// decides whether the control that accepts it may become the new focus.
		/// </summary>
		public abstract class Interaction {
			public int X;
			public int Y;

			public abstract bool HandleIntraction(IInteractiveControl ctl);
			public abstract void AdjustRelative(int offx, int offy);

			public bool SetsFocus = true;

			public class MouseInteraction : Interaction {
				public delegate bool InteractionHandler(IInteractiveControl ctl, int x, int y);
				InteractionHandler _handle;

				public MouseInteraction(int x, int y, InteractionHandler handle, bool setsFocus = true) {
					_handle = handle;
					X = x;
					Y = y;
					this.SetsFocus = setsFocus;
				}

				public override bool HandleIntraction(IInteractiveControl ctl) {
					return _handle(ctl, X, Y);
				}

				/// <summary>
				/// Shifts the stored point into a space offset by (offx, offy); for example, (100,
				/// 50) with offset (20, 10) becomes (80, 40).
				/// </summary>
				public override void AdjustRelative(int offx, int offy) {
					X -= offx;
					Y -= offy;
				}
			}

			public class DragInteraction : Interaction {
				public delegate bool DragInteractionHandler(IInteractiveControl ctl, FingerDrag drag);
				DragInteractionHandler _handle;
				FingerDrag _drag;
				public DragInteraction(FingerDrag drag, DragInteractionHandler handle) {
					// The hit point is the drag position truncated to whole pixels; AdjustRelative
					// leaves it unchanged for drags.
					X = (int)drag.Position.X;
					Y = (int)drag.Position.Y;
					_handle = handle;
					_drag = drag;
				}

				public override bool HandleIntraction(IInteractiveControl ctl) {
					return _handle(ctl, _drag);
				}

				public override void AdjustRelative(int offx, int offy) {
				}
			}

			public class DropInteraction : Interaction {
				public delegate bool DropInteractionHandler(IDroppable ctl, FingerDrag drag);
				DropInteractionHandler _handle;
				FingerDrag _drag;
				public DropInteraction(FingerDrag drag, DropInteractionHandler handle) {
					X = (int)drag.Position.X;
					Y = (int)drag.Position.Y;
					_handle = handle;
					_drag = drag;
				}

				public override bool HandleIntraction(IInteractiveControl ctl) {
					// Only IDroppable controls can accept a drop; any other control reports false,
					// so the search continues beneath it unless that control blocks pass-through.
					if (ctl is IDroppable) {
						return _handle(ctl as IDroppable, _drag);
					}
					return false;
				}

				public override void AdjustRelative(int offx, int offy) {
				}
			}

			public class PinchZoomInteraction : Interaction {
				public delegate bool ZoomInteractionHandler(IInteractiveControl ctl, int x, int y, float scale, Vector2 translation);
				ZoomInteractionHandler _handle;
				float _scale;
				Vector2 _translation;

				public PinchZoomInteraction(int x, int y, float scale, Vector2 translation, ZoomInteractionHandler handle) {
					_handle = handle;

					_scale = scale;
					_translation = translation;

					X = x;
					Y = y;
				}

				public override bool HandleIntraction(IInteractiveControl ctl) {
					return (_handle(ctl, X, Y, _scale, _translation));
				}

				public override void AdjustRelative(int offx, int offy) {
					X -= offx;
					Y -= offy;
				}
			}
		}

		/// <summary>
		/// Offset added to each control's X and Y once, when it is initialized; Position later
		/// moves the top-level controls by the change in offset.
		/// </summary>
		int _offx = 0;
		int _offy = 0;
		/// <summary>
		/// The scale event only sets _latestScale; UpdateScale compares it with _oldScale, which
		/// starts at 0, so the first UpdateScale call reports 0 as the previous scale.
		/// </summary>
		float _latestScale = GScreen.Scale;

		IInteractiveControl _container = null;

		/// <summary>
		/// Top-level controls only, kept sorted by ascending Z, so index 0 is the rearmost and the
		/// last entry is drawn on top.
		/// </summary>
		List<IBaseControl> _allControls = new List<IBaseControl>();
		/// <summary>
		/// Maps each hibernated control to the container it was removed from, so Unhibernate can
		/// return it there.
		/// </summary>
		Dictionary<IBaseControl, IControlContainer> _hibernating = new Dictionary<IBaseControl, IControlContainer>();


		IInteractiveControl _currentFocus;
		FingerDrag _mouseDrag;

		public AnimationManager AnimManager = new AnimationManager();
		public TooltipGenerationHandler hookMakeTooltip = InterfaceManager.GenerateTextTooltip;
		string _tooltip = "";
		IBaseControl _tooltipControl = null;
		FlowDocument _docTooltip = null;
		/// <summary>
		/// Frames still to count down before the tooltip is drawn; DrawTooltip draws only when this
		/// is 0.
		/// </summary>
		int _tooltipDelay = 0;

		/// <summary>
		/// Static, so every InterfaceManager shares whether the last input came from touch.
		/// </summary>
		static bool _lastInteractionWasTouch;
		float _oldScale = 0f;

		/// <summary>
		/// Set while this class changes Z values or sorts, so Z-change events raised meanwhile do
		/// not trigger another sort.
		/// </summary>
		bool _postponeZChange = false;

		OTheme _theme = GTheme.Global;


		public InterfaceManager() {
			GScreen.evScale.Subscribe(this);
		}
		public InterfaceManager(IInteractiveControl container)
			: this() {
			this._container = container;
		}
		public InterfaceManager(int x, int y)
			: this() {
			this._offx = x;
			this._offy = y;
		}

		#region IControlContainer
		/// <summary>
		/// The control is brought to the front by giving it a Z one above the current highest. It
		/// is not initialized here; that happens on the next InitializeControls, which is also when
		/// it is subscribed to Z changes.
		/// </summary>
		public void Add(IBaseControl control) {
			_allControls.Add(control);
			MoveControlToFront(control);
			if (evControlAdded != null) evControlAdded(control);
			if (control is IThemed) {
				(control as IThemed).ApplyTheme(ref _theme);
			}

			if (_assets != null) {
				LoadControlAssets(control);
			}
		}
		/// <summary>
		/// Order matters: the control leaves its old parent, is reparented, is added here (which
		/// brings it to the front), and only then gets onSwitchInterface with both containers.
		/// </summary>
		public void StealControl(IBaseControl control) {
			IControlContainer prev = control._parent;
			if (prev == this) return;
			prev.Remove(control);
			control._parent = this;
			if (control is IControlContainer) {
				(control as IControlContainer).ChangeParent(this);
			}
			this.Add(control);
			control.onSwitchInterface(prev, this);
		}
		#endregion

		/// <summary>
		/// Depth-first pre-order walk in which each container's children are copied to an array
		/// first, so the tree may change during iteration. An uninitialized control is skipped
		/// along with its whole subtree unless includeUninitialized is set. A control for which
		/// shortcutChildren returns true is yielded, but its descendants are not.
		/// </summary>
		public static IEnumerable<IBaseControl> IterateControlTree(IControlContainer root, ControlFilterHandler shortcutChildren = null, bool includeUninitialized = false) {
			foreach (IBaseControl child in root.Children().ToArray()) {
				if (child._initialized || includeUninitialized) {
					yield return child;

					IControlContainer cont = child as IControlContainer;
					if (cont != null) {
						if (shortcutChildren == null || !shortcutChildren(child)) {
							foreach (IBaseControl iterated in IterateControlTree(cont, shortcutChildren, includeUninitialized)) {
								yield return iterated;
							}
						}
					}
				}
			}
		}

		/*
		 * Each time new controls are initialized, it's assumed that they could affect
		 * the size of their parent controls. This could trigger a parent layout update,
		 * so we keep looping until the controls are stable.
		 */
		public void InitializeControls() {
			// Pending layout is flushed before the first pass; the loop ends once a pass finds no
			// uninitialized controls.
			ProcessLayout();
			while (InitializeControls(AllControlsRecursive(true))) {
				ProcessLayout();
			}
		}
		internal bool InitializeControls(IEnumerable<IBaseControl> controls) {
			// Returning false when every control is already initialized is what ends the loop in
			// InitializeControls().
			if (!controls.Any(c => !c._initialized)) return false;
			//Get only controls that haven't been initialized yet
			List<IBaseControl> allcontrols = controls.Where(c => { return !c._initialized; }).ToList();

			SPerformance.BeginBlock("InterfaceManager Init Controls");
			//First, add a z change event and mark controls as initialized
			foreach (IBaseControl control in allcontrols) {
				// The Z-change subscription starts here rather than in Add, so only initialized
				// controls trigger re-sorting.
				control.evControlChangeZ += control_evControlChangeZ;

				// Each control is marked initialized and its bounds updated, and layout is
				// flushed, before its own Initialize runs.
				control._initialized = true;
				control.UpdateBounds();
				ProcessLayout();
				control.Initialize();
			}

			SPerformance.BeginBlock("InterfaceManager init scale");
			foreach (IBaseControl control in allcontrols) {
				// Each new control receives onScaleChange with the current scale as both old and
				// new value, so it picks up the scale in effect at initialization.
				control.onScaleChange(GScreen.Scale, GScreen.Scale);
			}
			SPerformance.EndBlock();
			foreach (IBaseControl control in allcontrols) {
				SPerformance.BeginBlock("InterfaceManager init single control");
				//Account for our offset values
				control.X = control.X + _offx;
				control.Y = control.Y + _offy;

				control.onLayoutChildren();
				SPerformance.EndBlock();
			}

			// The newly initialized controls may have changed Z during Initialize, so the
			// top-level list and its containers are re-sorted.
			SortZ();
			SPerformance.EndBlock();

			return true;
		}

		public static void ProcessLayout() {
			IMeasurement.ProcessLayoutEvents();
			OLayout.FlushUpdates();
		}

		/// <summary>
		/// Moves each top-level control by the difference between the new and old offsets. For
		/// example, going from (0, 0) to (50, 20) moves a control at (10, 10) to (60, 30).
		/// </summary>
		public void Position(int newx, int newy) {
			foreach (IBaseControl control in _allControls) {
				control.X = control.X + (newx - _offx);
				control.Y = control.Y + (newy - _offy);
			}
			_offx = newx;
			_offy = newy;
		}

		#region Interface Functions - Management

		/// <summary>
		/// The control's _parent and _initialized flag are left as they are; RemoveAll only clears
		/// the list.
		/// </summary>
		public void Remove(IBaseControl control) {
			control.evControlChangeZ -= control_evControlChangeZ;
			_allControls.Remove(control);
		}
		public void RemoveAll() {
			_allControls.Clear();
		}

		/// <summary>
		/// onHibernate runs before removal, and the control's current parent is recorded.
		/// Hibernating the same control twice throws, because Dictionary.Add rejects a duplicate
		/// key.
		/// </summary>
		public void Hibernate(IBaseControl ctl) {
			ctl.onHibernate();
			_hibernating.Add(ctl, ctl._parent);
			ctl._parent.Remove(ctl);
		}
		public void Unhibernate(IBaseControl ctl) {
			// Controls that are not hibernating are ignored. Others are re-added through their old
			// container's Add (here, that brings them to the front) before onUnhibernate runs.
			if (!_hibernating.ContainsKey(ctl)) return;
			IControlContainer cont = _hibernating[ctl];
			_hibernating.Remove(ctl);
			cont.Add(ctl);
			ctl.onUnhibernate();
		}
		#endregion

		#region Interface Functions - Retrieval

		public IEnumerable<IInteractiveControl> InteractiveControls() {
			foreach (IBaseControl ctl in IterateControlTree(this, null)) {
				if (ctl is IInteractiveControl) yield return ctl as IInteractiveControl;
			}
		}

		public IEnumerable<IBaseControl> AllControlsRecursive(bool includeUninitialized = false) {
			foreach (IBaseControl ctl in IterateControlTree(this, null, includeUninitialized)) {
				yield return ctl;
			}
		}

		/// <summary>
		/// Searches children front to back and recurses into a hit container first, so the deepest
		/// visible control under the point wins. A hit container with no hit child returns itself
		/// if it is visible.
		/// </summary>
		public IBaseControl ControlUnder(int x, int y, IControlContainer cont = null) {
			if (cont == null) cont = this;
			foreach (IBaseControl control in cont.Children(true)) {
				if (control.IsUnderCursor(x, y)) {
					IControlContainer subcontrol = control as IControlContainer;
					if (subcontrol != null) {
						IBaseControl ctl2 = ControlUnder(x, y, subcontrol);
						if (ctl2 != null) return ctl2;
					}
					if (control != null && control.Visible) return control;
				}
			}

			return null;
		}

		//returns front to back (so the 0 index is foremost)
		public IEnumerable<IInteractiveControl> InteractiveControlsUnder(int x, int y, IControlContainer cont = null) {
			List<IBaseControl> controls = new List<IBaseControl>();
			WalkControlsUnder(controls, x, y, cont);
			foreach (IBaseControl ctl in controls) {
				if (ctl is IInteractiveControl) yield return ctl as IInteractiveControl;
			}
		}
		public IEnumerable<IBaseControl> ControlsUnder(int x, int y, IControlContainer cont = null) {
			List<IBaseControl> controls = new List<IBaseControl>();
			WalkControlsUnder(controls, x, y, cont);
			foreach (IBaseControl ctl in controls) {
				yield return ctl;
			}
		}

		/// <summary>
		/// Collects visible controls containing the point, listing descendants before their parent
		/// and siblings from front to back. For example, a front control A containing hit child B,
		/// with C behind, gives B, A, C.
		/// </summary>
		void WalkControlsUnder(List<IBaseControl> controls, int x, int y, IControlContainer cont = null) {
			if (cont == null) cont = this;
			foreach (IBaseControl subcontrol in cont.Children(true)) {
				if (subcontrol.Visible && subcontrol.IsUnderCursor(x, y)) {
					IControlContainer container = subcontrol as IControlContainer;
					if (container != null) {
						WalkControlsUnder(controls, x, y, container);
					}
					controls.Add(subcontrol);
				}
			}
		}
		#endregion

		#region Drawing
		/// <summary>
		/// Clearing _tooltip makes the next Update see a text mismatch and rebuild the tooltip at
		/// the new scale.
		/// </summary>
		public void GScreen_OnScale(float prev, float next) {
			_latestScale = next;
			_tooltip = "";
		}

		/// <summary>
		/// Every initialized control gets onScaleChange exactly once, interactive ones first and
		/// then the rest (tracked in alreadyUpdated). Layout then runs on all of them, and
		/// _oldScale is updated last so the work is skipped until the scale changes again.
		/// </summary>
		void UpdateScale() {
			if (_oldScale == _latestScale) return;

			//Update initialized controls (including all interactive ones)
			List<IBaseControl> alreadyUpdated = new List<IBaseControl>();
			foreach (IInteractiveControl control in InteractiveControls()) {
				if (control._initialized) {
					control.onScaleChange(_oldScale, _latestScale);
					alreadyUpdated.Add(control);
				}
			}

			//layout controls
			foreach (IBaseControl ibc in AllControlsRecursive()) {
				if (ibc._initialized && !alreadyUpdated.Contains(ibc)) {
					ibc.onScaleChange(_oldScale, _latestScale);
				}
			}
			foreach (IBaseControl ibc in AllControlsRecursive()) {
				if (ibc._initialized) {
					ibc.onLayoutChildren();
				}
			}

			_oldScale = _latestScale;
		}

		#endregion
		#region Update

		public void Update() {
			SPerformance.BeginBlock("InterfaceManager Update");

			//Gather up a list of user interactions to be handled later.
			List<Interaction> interactions = new List<Interaction>();
			IInteractiveControl newfocus = null;

			InitializeControls();
			SPerformance.BeginBlock("InterfaceManager Animation Update");
			AnimManager.Update();
			SPerformance.EndBlock();

			#region Pointer Update
			SPerformance.BeginBlock("InterfaceManager build interactions");
			if (!GMouse.Disabled) {
				// Hover is only sent while the mouse, not touch, is the active input, and it
				// passes false for SetsFocus, so hovering never moves focus.
				if (!_lastInteractionWasTouch) {
					interactions.Add(new InterfaceManager.Interaction.MouseInteraction(GMouse.x, GMouse.y,
						delegate(IInteractiveControl ctl, int x, int y) {
							return ctl.onHover(x, y);
						}, false));
				}
				// Double click, click and held are mutually exclusive in that priority each frame,
				// while release is checked independently.
				if (GMouse.doubleClick()) {
					interactions.Add(new InterfaceManager.Interaction.MouseInteraction(GMouse.x, GMouse.y,
						delegate(IInteractiveControl ctl, int x, int y) {
							return ctl.onDoubleClick(x, y);
						}));
				} else if (GMouse.click()) {
					interactions.Add(new InterfaceManager.Interaction.MouseInteraction(GMouse.x, GMouse.y,
						delegate(IInteractiveControl ctl, int x, int y) {
							return ctl.onLeftClick(x, y);
						}));
				} else if (GMouse.pressed()) {
					interactions.Add(new InterfaceManager.Interaction.MouseInteraction(GMouse.x, GMouse.y,
						delegate(IInteractiveControl ctl, int x, int y) {
							return ctl.onLeftHeld(x, y);
						}));
				}
				if (GMouse.release()) {
					interactions.Add(new InterfaceManager.Interaction.MouseInteraction(GMouse.x, GMouse.y,
						delegate(IInteractiveControl ctl, int x, int y) {
							return ctl.onLeftReleased(x, y);
						}));
				}

				// Scrolling produces two separate non-focusing interactions: onMouseScroll with
				// the position here, and onScrollY further below.
				if (GMouse.scroll() != 0) {
					interactions.Add(new InterfaceManager.Interaction.MouseInteraction(GMouse.x, GMouse.y,
						delegate(IInteractiveControl ctl, int x, int y) {
							return ctl.onMouseScroll(x, y, GMouse.scroll());
						}, false));
				}
			}

			// A touch double tap is delivered as a right click; a single tap tries onTap first and
			// falls back to onLeftClick if that is not handled.
			if (GTouch.doubleTapped) {
				interactions.Add(new InterfaceManager.Interaction.MouseInteraction((int)GTouch.tappedPos.X, (int)GTouch.tappedPos.Y,
					delegate(IInteractiveControl ctl, int x, int y) {
						return ctl.onRightClick(x, y);
					}));
			} else if (GTouch.tapped) {
				interactions.Add(new InterfaceManager.Interaction.MouseInteraction((int)GTouch.tappedPos.X, (int)GTouch.tappedPos.Y,
					delegate(IInteractiveControl ctl, int x, int y) {
						return (ctl.onTap(new Position(x, y)) || ctl.onLeftClick(x, y));
					}));
			}


			if (!GMouse.Disabled) {
				if (GMouse.rClick()) {
					interactions.Add(new InterfaceManager.Interaction.MouseInteraction(GMouse.x, GMouse.y,
						delegate(IInteractiveControl ctl, int x, int y) {
							return ctl.onRightClick(x, y);
						}));
				} else if (GMouse.rPressed()) {
					interactions.Add(new InterfaceManager.Interaction.MouseInteraction(GMouse.x, GMouse.y,
						delegate(IInteractiveControl ctl, int x, int y) {
							return ctl.onRightHeld(x, y);
						}));
				}
				if (GMouse.scroll() != 0) {
					interactions.Add(new InterfaceManager.Interaction.MouseInteraction(GMouse.x, GMouse.y,
						delegate(IInteractiveControl ctl, int x, int y) {
							return ctl.onScrollY(GMouse.scroll());
						}, false));
				}
			}


			#endregion
			// Newly started drags get onDragBegin, and every current touch gets onFingerDragOver,
			// both hit-tested at the finger position.
			List<FingerDrag> recdrags = new List<FingerDrag>();
			List<FingerDrag> heldtouches = new List<FingerDrag>();
			recdrags.AddRange(GTouch.GetNewDrags());
			heldtouches.AddRange(GTouch.Touches());

			//Gather a collection of area-of-effect interactions that need to be executed
			foreach (FingerDrag nd in recdrags) {
				interactions.Add(new Interaction.DragInteraction(nd,
					delegate(IInteractiveControl ctl, FingerDrag touch) {
						return ctl.onDragBegin(touch);
					}));
			}
			foreach (FingerDrag nd in heldtouches) {
				interactions.Add(new Interaction.DragInteraction(nd,
					delegate(IInteractiveControl ctl, FingerDrag touch) {
						return ctl.onFingerDragOver(touch);
					}));
			}

			// Drops are held in a list because every one is closed after dispatch, even when the
			// engine is inactive and no interaction runs.
			List<FingerDrag> drops = GTouch.GetDrops().ToList();
			//build interactions
			foreach (FingerDrag drop in drops) {
				interactions.Add(new Interaction.DropInteraction(drop,
					delegate(IDroppable ctl, FingerDrag touch) {
						return ctl.TryDrop(touch, touch.Attached);
					}));
			}

			// A pinch interaction is only added when the pinch scale differs from exactly 1.
			if (GTouch.pinchScale != 1f) {
				interactions.Add(new InterfaceManager.Interaction.PinchZoomInteraction((int)GTouch.pinchCenter.X, (int)GTouch.pinchCenter.Y,
					GTouch.pinchScale, GTouch.translation, 
					delegate(IInteractiveControl ctl, int x, int y, float scale, Vector2 trans) {
						return ctl.onPinchZoom(x, y, scale, trans);
					}));
			}

			//Let all interactive controls know that we're currently NOT hovering them,
			//after that, they may mark themselves as hovered.
			//some controls can be multiply interactive (text area scroll bar for instance)
			//and we don't want two controls saying they're both hovered at the same time
			//that means they'll highlight two controls at once.
			foreach (IInteractiveControl control in InteractiveControls()) {
				control._mouseover = false;
			}
			SPerformance.EndBlock();

			#region Affordance

			SPerformance.BeginBlock("InterfaceManager affordance");
			IBaseControl tooltipControl = null;
			GMouse.eMouseIcon icon = GMouse.eMouseIcon.Default;

			// Any touch switches to touch mode, and any mouse movement switches back; the cursor
			// is hidden while in touch mode.
			if (GTouch.UserIsTouching) {
				_lastInteractionWasTouch = true;
			}

			if (_lastInteractionWasTouch) {
				if (GMouse.dx != 0 || GMouse.dy != 0) {
					_lastInteractionWasTouch = false;
				}
			}


			GMouse.CursorHidden = _lastInteractionWasTouch;
			bool foundfirst = false;
			if (!_lastInteractionWasTouch && !GMouse.Disabled) {
				SPerformance.BeginBlock("InterfaceManager find hover");
				// Controls are visited from the front and deepest first. The first gets
				// _mouseover, the first with a tooltip supplies it, and the first non-default icon
				// is used. The walk stops at a control that prevents affordance pass-through.
				foreach (IBaseControl subinteractive in ControlsUnder(GMouse.x, GMouse.y, null)) {
					SPerformance.BeginBlock("InterfaceManager check control for hover");
					if (!foundfirst) {
						subinteractive._mouseover = true;
						foundfirst = true;
					}

					if (tooltipControl == null) {
						if (!String.IsNullOrEmpty(subinteractive.Tooltip) || subinteractive is IHaveFancyTooltip) {
							tooltipControl = subinteractive;
						}
					}

					if (icon == GMouse.eMouseIcon.Default) {
						if (subinteractive.MouseIcon != GMouse.eMouseIcon.Default) {
							icon = subinteractive.MouseIcon;
							if (icon == GMouse.eMouseIcon.Texture) {
								// A control that reports the Texture icon must implement
								// IHaveCustomMouseIcon, since the cast result is used directly.
								GMouse.currentPointer = (subinteractive as IHaveCustomMouseIcon).ControlGetMouseIcon();
							}
						}
					}

					SPerformance.EndBlock();

					if (subinteractive.PreventAffordancePassThrough(GMouse.x, GMouse.y)) {
						break;
					}
				}
				SPerformance.EndBlock();
			}


			// The delay counts down only while the same control stays under the mouse and the
			// mouse has been idle for more than 10 frames. With a reset value of 30, the tooltip
			// shows after 30 such frames.
			if (tooltipControl == null) {
				ClearTooltip();
			} else if (tooltipControl == _tooltipControl) {
				if (GMouse.MouseIdleFrameCount > 10 && _tooltipDelay > 0) {
					_tooltipDelay--;
				}
			}

			IHaveFancyTooltip hasFancy = tooltipControl as IHaveFancyTooltip;
			if (tooltipControl != null) {
				// The tooltip is rebuilt when the target changes, its text changes, or a fancy
				// tooltip requests regeneration or has no document yet. The delay resets only when
				// the target changes, so a text change keeps a visible tooltip showing.
				if (_tooltipControl != tooltipControl
					|| tooltipControl.Tooltip != _tooltip
					|| (hasFancy != null && (hasFancy.TooltipNeedsRegen ||  _docTooltip == null))
				){
					SPerformance.BeginBlock("InterfaceManager generate tooltip");
					_tooltip = tooltipControl.Tooltip;
					if (hasFancy != null) {
						_docTooltip = hasFancy.GenerateTooltip();
						hasFancy.TooltipNeedsRegen = false;
					} else {
						_docTooltip = hookMakeTooltip(tooltipControl, _tooltip);
					}
					if (_tooltipControl != tooltipControl) {
						_tooltipDelay = 30;
					}
					_tooltipControl = tooltipControl;
					SPerformance.EndBlock();
				}
			}

			GMouse.UpdatePointer(icon);
			#endregion
			SPerformance.EndBlock();

			//Update control scaling
			UpdateScale();


			SPerformance.BeginBlock("InterfaceManager control updates");
			foreach (IBaseControl ctl in IterateControlTree(this)) {
				ctl.onUpdate();
			}
			SPerformance.EndBlock();

			//Handle accumulated interactions with controls
			SPerformance.BeginBlock("InterfaceManager handle interactions");
			// Interactions are dropped entirely while the game window is not active.
			if (GameEngine.Current.IsActive) {
				foreach (Interaction interaction in interactions) {
					HandleInteraction(interaction, ref newfocus);
				}
			}
			foreach (FingerDrag drop in drops) {
				drop.Close();
			}
			SPerformance.EndBlock();

			// Focus moves only after all interactions are handled, to the first control that
			// accepted a focus-setting interaction.
			if (newfocus != null) {
				SetFocus(newfocus);
			}

			SPerformance.EndBlock();
		}

		public void ClearTooltip() {
			_tooltip = "";
			_docTooltip = null;
			_tooltipControl = null;
		}

		/// <summary>
		/// Enabled controls under the point are tried front to back. The first that accepts ends
		/// the search and may take focus; one that rejects still ends the search if it blocks
		/// pass-through.
		/// </summary>
		bool HandleInteraction(Interaction action, ref IInteractiveControl focus) {


			foreach (IInteractiveControl ctl in InteractiveControlsUnder(action.X, action.Y, null)) {
				if (ctl.Enabled) {
					if (action.HandleIntraction(ctl)) {
						if (action.SetsFocus && focus == null) {
							focus = ctl;
						}

						return true;
					} else {
						if (ctl.PreventInteractionPassThrough(action.X, action.Y, action)) {
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Nothing happens if the control already has focus. Otherwise the old focus gets
		/// onLostFocus before the new one gets onGotFocus, and null simply clears focus.
		/// </summary>
		public void SetFocus(IInteractiveControl control) {
			if (control != _currentFocus) {
				if (_currentFocus != null) {
					_currentFocus.onLostFocus();
				}
				_currentFocus = control;
				if (control != null) {
					control.onGotFocus();
				}
			}
		}

		#endregion

		#region Draw

		/// <summary>
		/// Render and PreDraw call their hook on every initialized control in tree pre-order after
		/// applying any pending scale change.
		/// </summary>
		public void Render() {
			SPerformance.BeginBlock("InterfaceManager Render");
			UpdateScale();
			IEnumerable<IBaseControl> all = AllControlsRecursive();
			SPerformance.BeginBlock("InterfaceManager Render controls");
			foreach (IBaseControl ctl in all) {
				ctl.onRender();
			}
			SPerformance.EndBlock();
			AnimManager.Render();
			SPerformance.EndBlock();
		}

		public void PreDraw() {
			SPerformance.BeginBlock("InterfaceManager PreDraw");
			UpdateScale();
			IEnumerable<IBaseControl> all = AllControlsRecursive();
			SPerformance.BeginBlock("InterfaceManager PreDraw controls");
			foreach (IBaseControl ctl in all) {
				ctl.onPreDraw();
			}
			SPerformance.EndBlock();
			SPerformance.EndBlock();
		}

		/// <summary>
		/// An invisible or uninitialized control hides its whole subtree. When a renderer's TryDraw
		/// succeeds, onDraw is skipped for this control and all its descendants because the flag is
		/// passed down, yet DrawInteractive still runs.
		/// </summary>
		void DrawControlAndChildren(IBaseControl ctl, bool skipBaseDraw = false) {
			if (!ctl.Visible || !ctl._initialized) return;

			ControlRenderer renderer = null;

			IRenderableControl renderctl = ctl as IRenderableControl;
			if (renderctl != null) {
				renderer = renderctl.GetRenderer();
				if (renderer.TryDraw()) skipBaseDraw = true;
			}

			if (!skipBaseDraw) ctl.onDraw();
			if (renderer != null) renderer.DrawInteractive();

			IControlContainer cont = ctl as IControlContainer;
			if (cont != null && ctl.DrawChildren()) {
				foreach (IBaseControl subctl in cont.Children()) {
					DrawControlAndChildren(subctl, skipBaseDraw);
				}
			}
		}

		/// <summary>
		/// Pre-order over visible controls only, where an invisible control hides its subtree;
		/// unlike IterateControlTree, this does not check _initialized.
		/// </summary>
		public IEnumerable<IBaseControl> VisibleControlsRecursive() {
			foreach (IBaseControl ctl in _allControls) {
				foreach (IBaseControl ctl2 in _VisibleControlsRecursive(ctl)) {
					yield return ctl2;
				}
			}
		}
		IEnumerable<IBaseControl> _VisibleControlsRecursive(IBaseControl control) {
			if (control.Visible) {
				yield return control;
				IControlContainer cc = control as IControlContainer;
				if (cc != null) {
					foreach (IBaseControl subc in cc.Children()) {
						foreach (IBaseControl subc2 in _VisibleControlsRecursive(subc)) {
							yield return subc2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Top-level controls are drawn in ascending Z, so front controls paint last; the list is
		/// copied first so drawing may change it. Animations and then the tooltip are drawn on top.
		/// </summary>
		public void Draw(bool ActiveState) {
			SPerformance.BeginBlock("InterfaceManager Draw");
			UpdateScale();
			SPerformance.BeginBlock("InterfaceManager Draw controls");
			foreach (IBaseControl control in _allControls.ToArray()) {
				DrawControlAndChildren(control);
			}
			SPerformance.EndBlock();

			SPerformance.BeginBlock("InterfaceManager Draw animations");
			AnimManager.Draw();
			SPerformance.EndBlock();

			SPerformance.BeginBlock("InterfaceManager Draw tooltip");
			DrawTooltip(ActiveState);
			SPerformance.EndBlock();

			if (debug) {
				IBaseControl undermouse = null;
				undermouse = ControlUnder(GMouse.x, GMouse.y, null);

				foreach (IBaseControl control in this._allControls) {
					Color cl;
					if (control is ILayoutControl) {
						cl = Color.Yellow;
					} else {
						cl = Color.Pink;
					}

					GScreen.DrawBorder(control.X - 1, control.Y, control.W + 2, control.H + 2, cl, 2);
				}

				if (undermouse != null) {
					GScreen.DrawString((SpriteFont)font.normal, undermouse.ToString(), 10, GScreen.height - font.normal.Measure("|").Y - 20, Color.Gray);
					GScreen.DrawBorder(undermouse.X - 1, undermouse.Y, undermouse.W + 2, undermouse.H + 2, Color.DarkGoldenrod, 2);
				}
			}
			SPerformance.EndBlock();
		}

		public void DrawTooltip(bool ActiveState) {
			// The tooltip is drawn only when a document exists, the delay has reached 0 and
			// ActiveState is true.
			if (_docTooltip != null && _tooltipDelay == 0 & ActiveState) {
				_docTooltip.LayoutIfDirty();

				//Position the tooltip

				int tx = GMouse.x;
				int ty = GMouse.y;
				int padding = (int)(TooltipPadding * GScreen.Scale);
				int mx = (int)(TooltipMargin * GScreen.Scale);
				int my = (int)(TooltipMargin * GScreen.Scale);
				// The tooltip flips to the left of or above the cursor in the right or bottom half
				// of the screen. At scale 1, with the mouse at (100, 100), the document is drawn
				// at (112, 112) inside a box starting at (108, 108). With the mouse at x 700 on an
				// 800-wide screen and a document width of 200, the document is at x 492 and the
				// box spans 488 to 696.
				if (tx > GScreen.halfWidth) {
					tx = tx - _docTooltip.W - padding;
					mx = -mx;
				} else {
					tx = tx + padding * 2;
				}
				if (ty > GScreen.halfHeight) {
					ty = ty - _docTooltip.H - padding;
					my = -my;
				} else {
					ty = ty + padding * 2;
				}

				//Draw the tooltip
				GScreen.DrawRect(tx - padding + mx, ty - padding + my, _docTooltip.W + padding * 2, _docTooltip.H + padding * 2, clrTooltipBack, clrTooltipBorder);
				_docTooltip.Draw(tx + mx, ty + my);


			}
		}

		/// <summary>
		/// The default hookMakeTooltip builds a FlowDocument at the current scale with one
		/// left-aligned text block in the tooltip font and text color.
		/// </summary>
		public static FlowDocument GenerateTextTooltip(IBaseControl from, string text) {
			FlowDocument doc = new FlowDocument(350, GScreen.Scale);

			TextStyleClass style = new TextStyleClass() {
				Font = font.tooltip,
				TextColor = clrTooltipText,
			};
			doc.Add(new doc.TextBlock(style, text, TextStyleClass.eAlign.Left), FlowDocument.eHFloat.None);
			doc.DoneAdding();

			return doc;
		}

		#endregion

		/// <summary>
		/// Returns the largest bottom edge (Y+H) among initialized interactive controls anywhere in
		/// the tree, in screen coordinates including the offset. It returns 0 when there are none,
		/// and never goes below 0.
		/// </summary>
		public int GetControlsHeight() {
			int maxHeight = 0;
			foreach (IInteractiveControl ctl in InteractiveControls()) {
				int bottom = ctl.H + ctl.Y;
				if (bottom > maxHeight) {
					maxHeight = bottom;
				}
			}
			return maxHeight;
		}
		/// <summary>
		/// Same as GetControlsHeight, but using the right edge X+W.
		/// </summary>
		public int GetControlsWidth() {
			int maxWidth = 0;
			foreach (IInteractiveControl ctl in InteractiveControls()) {
				int right = ctl.W + ctl.X;
				if (right > maxWidth) {
					maxWidth = right;
				}
			}
			return maxWidth;
		}

		/// <summary>
		/// Both overloads delegate to AnimManager; the overload without a frame count passes 0
		/// frames.
		/// </summary>
		public ATimer Postpone(int frames, Action callback) {
			return AnimManager.Postpone(frames, callback);
		}
		public ATimer Postpone(Action callback) {
			return Postpone(0, callback);
		}

		public async Task AsyncDelay(int frames) {
			await AnimManager.AsyncDelay(frames);
		}

		#region IControlContainer
		public IControlContainer GetParent() {
			return null;
		}

		/// <summary>
		/// Returns a snapshot of the top-level list; highZFirst reverses it so the front-most
		/// control comes first.
		/// </summary>
		public IEnumerable<IBaseControl> Children(bool highZFirst = false) {
			IBaseControl[] allcontrols = _allControls.ToArray();
			if (highZFirst) {
				Array.Reverse(allcontrols);
			}
			foreach (IBaseControl ctl in allcontrols) { yield return ctl; }
		}

		public void ChangeParent(IControlContainer parent) {
			throw new NotSupportedException();
		}

		public InterfaceManager GetBaseIFace() {
			return this;
		}
		#endregion

		#region Sorting

		/// <summary>
		/// Ignored while this class is itself sorting or moving controls, which avoids re-entrant
		/// sorts.
		/// </summary>
		void control_evControlChangeZ(IBaseControl ctl, int prev, int next) {
			if (_postponeZChange) return;
			SortZ();
		}

		public void MoveChildToFront(IBaseControl ctl) {
			MoveControlToFront(ctl);
		}

		/// <summary>
		/// The previous flag value is saved and restored so a sort nested inside MoveControlToFront
		/// leaves the flag set. After the ascending Z sort, each top-level container is asked to
		/// sort its own children.
		/// </summary>
		public void SortZ() {
			bool state = _postponeZChange;
			_postponeZChange = true;
			_allControls.Sort(delegate(IBaseControl one, IBaseControl two) {
				return one.Z.CompareTo(two.Z);
			});

			for (int i = 0; i < _allControls.Count; ++i) {
				if (_allControls[i] is IControlContainer) {
					((IControlContainer)_allControls[i]).SortZ();
				}
			}
			_postponeZChange = state;
		}
		/// <summary>
		/// The control's new Z is one above the highest Z in the list, which already includes it
		/// when called from Add. For example, Z values 3, 7 and 5 give the control a Z of 8.
		/// </summary>
		public void MoveControlToFront(IBaseControl ctl) {
			_postponeZChange = true;
			int highest = int.MinValue;
			foreach (IBaseControl c in this._allControls) {
				if (c.Z > highest) highest = c.Z;
			}
			ctl.Z = highest + 1;
			SortZ();
			_postponeZChange = false;
		}
		/// <summary>
		/// Mirror of MoveControlToFront: Z becomes one below the lowest, so Z values 3, 7 and 5
		/// give 2.
		/// </summary>
		public void MoveChildToBack(IBaseControl ctl) {
			_postponeZChange = true;
			int lowest = int.MaxValue;
			foreach (IBaseControl c in this._allControls) {
				if (c.Z < lowest) lowest = c.Z;
			}
			ctl.Z = lowest - 1;
			SortZ();
			_postponeZChange = false;
		}
		#endregion




		/// <summary>
		/// False until BeginLoad has created the bundle.
		/// </summary>
		public bool IsLoaded {
			get {
				return _assets != null && _assets.CheckIsLoaded();
			}
		}


		IAssetBundle _assets = null;
		/// <summary>
		/// Each call starts a new bundle and loads assets for every control in the tree, including
		/// uninitialized ones. Afterwards, Add loads assets for each newly added control itself but
		/// not for its children.
		/// </summary>
		public void BeginLoad() {
			_assets = new IAssetBundle();

			List<IBaseControl> allcontrols = AllControlsRecursive(true).ToList();
			foreach (IBaseControl ctl in allcontrols) {
				LoadControlAssets(ctl);
			}
		}
		/// <summary>
		/// Per-instance dynamic data is registered on every call. The per-type bundle is requested
		/// only when IAssetBundle.IsBundleRegistered does not report the type. It is then
		/// registered for the type even when null, and added to this manager's bundle only if
		/// non-null.
		/// </summary>
		void LoadControlAssets(IBaseControl ctl) {
			Type type = ctl.GetType();

			IAssetBundle data = ctl._OnLoadDynamicData();
			if (data != null) _assets.Register(data);

			if (IAssetBundle.IsBundleRegistered(type)) return;
			IAssetBundle bundle = ctl._OnLoadData();
			IAssetBundle.RegisterBundle(type, bundle);
			if (bundle != null) _assets.Register(bundle);
		}

		public event Action evUnload;
		/// <summary>
		/// Each initialized control in the tree gets _OnUnload before evUnload listeners are told.
		/// </summary>
		public void Unload() {
			foreach (IBaseControl ctl in AllControlsRecursive()) {
				ctl._OnUnload();
			}
			if (evUnload != null) evUnload();
		}


		/// <summary>
		/// The theme is stored for controls added later and pushed now to every initialized themed
		/// control in the tree.
		/// </summary>
		public void ApplyTheme(ref OTheme theme) {
			_theme = theme;

			foreach (IBaseControl ctl in AllControlsRecursive()) {
				IThemed themed = ctl as IThemed;
				if (themed != null) {
					themed.ApplyTheme(ref theme);
				}
			}
		}
	}
}
