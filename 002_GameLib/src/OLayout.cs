using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameLib {
	/// <summary>
	/// Solves an absolute rectangle from up to six optional edge and size rules. Setters queue the
	/// layout, and FlushUpdates solves the queue.
	/// </summary>
	public class OLayout {
		private class LayoutException : Exception {
			public LayoutException(OLayout layout, string message) : base(message + " (" + layout.ToString() + ")") {
			}
		}

		/// <summary>
		/// Shared by all layouts; a set, so flagging many times queues once.
		/// </summary>
		private static HashSet<OLayout> _needUpdate = new HashSet<OLayout>();
		public WeakEventManager<Action> evRelayout = new WeakEventManager<Action>();
		private Rectangle				_absPos;

		private IDimension				_ovdLeft;
		private IDimension				_ovdTop;
		private IDimension				_ovdRight;
		private IDimension				_ovdBottom;
		private IDimension				_ovdHeight;
		private IDimension				_ovdWidth;

		private	Point					_offset = new Point(0,0);

		public IDimension				OvdLeft {
			set { Bind(ref _ovdLeft, value); }
		}
		public IDimension				OvdTop {
			set { Bind(ref _ovdTop, value); }
		}
		public IDimension				OvdRight {
			set { Bind(ref _ovdRight, value); }
		}
		public IDimension				OvdBottom {
			set { Bind(ref _ovdBottom, value); }
		}
		public IDimension				OvdHeight {
			set { Bind(ref _ovdHeight, value); }
		}
		public IDimension				OvdWidth {
			set { Bind(ref _ovdWidth, value); }
		}

		private void FlagDirty() {
			_needUpdate.Add(this);
		}

		/// <summary>
		/// The layout is flagged again whenever the rule's measurement changes, so a layout bound
		/// to another one follows it.
		/// </summary>
		private void Bind(ref IDimension rule, IDimension value) {
			if (rule != null)
				rule.evMeasureChanged -= rule_evMeasureChanged;
			rule = value;
			if (rule != null)
				rule.evMeasureChanged += rule_evMeasureChanged;
			FlagDirty();
		}

		private void rule_evMeasureChanged(int pixelValue) {
			FlagDirty();
		}

		public void SetOffset(int x, int y) {
			_offset = new Point(x, y);
			FlagDirty();
		}

		#region public getters
		public int X => _absPos.X;
		public int Y => _absPos.Y;
		public int W => _absPos.Width;
		public int H => _absPos.Height;
		public Rectangle Rect => _absPos;
		#endregion public getters

		#region internal getters
		private IMeasurement relLayout(OLayout rel, IBaseControl.eDimension dim) {
			return new meas.classes.RelativeLayout(rel, dim);
		}
		

		/// <summary>
		/// Without a rule, each getter returns a measurement bound to this layout's own value, for
		/// other layouts to use.
		/// </summary>
		public IMeasurement GetBottom() {
			return _ovdBottom ?? relLayout(this, IBaseControl.eDimension.Bottom);
		}

		public IMeasurement GetHeight() {
			return _ovdHeight ?? relLayout(this, IBaseControl.eDimension.Height);
		}

		public IMeasurement GetLeft() {
			return _ovdLeft ?? relLayout(this, IBaseControl.eDimension.Left);
		}

		public IMeasurement GetRight() {
			return _ovdRight ?? relLayout(this, IBaseControl.eDimension.Right);
		}

		public IMeasurement GetTop() {
			return _ovdTop ?? relLayout(this, IBaseControl.eDimension.Top);
		}

		public IMeasurement GetWidth() {
			return _ovdWidth ?? relLayout(this, IBaseControl.eDimension.Width);
		}

		#endregion internal getters

		#region Layout functions
		// this is a hack to center text in things easily
		public void CenterChildVertically(OLayout child) {
			// Parent height 100, child height 20: top = 50 - 10 = 40.
			child.OvdTop = GetHeight() / 2 - child.GetHeight() / 2;
		}

		public void CenterChildHorizontally(OLayout child) {
			child.OvdLeft = GetWidth() / 2 - child.GetWidth() / 2;
		}

		public void CenterOnVertically(OLayout parent) {
			this.OvdTop = parent.GetHeight() / 2 - GetHeight() / 2;
		}

		public void CenterOnHorizontally(OLayout parent) {
			this.OvdLeft = parent.GetWidth() / 2 - GetWidth() / 2;
		}

		/// <summary>
		/// Width and height then follow from right minus left.
		/// </summary>
		public void FillChild(OLayout child) {
			child.OvdLeft = 0;
			child.OvdTop = 0;
			child.OvdRight = GetWidth();
			child.OvdBottom = GetHeight();
		}
		#endregion Layout functions

		/// <summary>
		/// Each axis: the near edge wins, else far edge minus size, else 0. Size: explicit size,
		/// else far minus near edge, else 0. Right 300 and width 100 give x 200.
		/// </summary>
		public void Recalc() {
			int x;
			if (_ovdLeft != null) {
				x = _ovdLeft.PixelValue;
			} else if (_ovdRight != null && _ovdWidth != null) {
				x = _ovdRight.PixelValue - _ovdWidth.PixelValue;
			} else {
				x = 0;
			}

			int y;
			if (_ovdTop != null) {
				y = _ovdTop.PixelValue;
			} else if (_ovdBottom != null && _ovdHeight != null) {
				y = _ovdBottom.PixelValue - _ovdHeight.PixelValue;
			} else {
				y = 0;
			}

			int width;
			if (_ovdWidth != null) {
				width = _ovdWidth.PixelValue;
			} else if (_ovdLeft != null && _ovdRight != null) {
				width = _ovdRight.PixelValue - _ovdLeft.PixelValue;
			} else {
				width = 0;
			}

			int height;
			if (_ovdHeight != null) {
				height = _ovdHeight.PixelValue;
			} else if (_ovdTop != null && _ovdBottom != null) {
				height = _ovdBottom.PixelValue - _ovdTop.PixelValue;
			} else {
				height = 0;
			}

			// The offset moves the rectangle but never changes its size.
			this._absPos = new Rectangle(x + _offset.X, y + _offset.Y, width, height);
			evRelayout.Trigger(act => act());
		}

		public static void FlushUpdates() {
			// conceptually, we should be solving this graph like father scientist isaac newton did.
			// but in this independent universe, time is an illusion. we want to solve the stuff
			// in the correct direction. what the heck IS the correct direction? in space? up.
			// in 2d game design, the correct direction to layout controls is top->bottom.

			// this means the topmost parents FIRST. then their children. then the bottom-most.
			// this can be done by iteration, for a certain amount of iterations.
			// it would be better suited to be a directed graph distance computation, or DAG,
			// from the root to whatever the deepest child chain is.
			// but this is all unnecessarily complex.

			if (!_needUpdate.Any())
				return;

			HashSet<OLayout> validate = null;
			// Checks run only when Core.Debug is set: PreValidate once per layout per flush, Validate on
			// the final rectangles.
			if (Core.Debug) {
				validate = new HashSet<OLayout>();
			}

			using (SPerformance.UseBlock("OLayout proccess"))
			for (int i = 0; i < 100; ++i) {
				using (SPerformance.UseBlock("OLayout wave")) {
					var updateList = _needUpdate.ToList();
					_needUpdate.Clear();

					foreach (var bound in updateList) {
						if (validate != null && validate.Add(bound)) {
							bound.PreValidate();
						}

						bound.Recalc();

						using (SPerformance.UseBlock("OLayout broadcast"))
							bound.evRelayout.Trigger(t => t());
					}
				}
				
				// Runs before the empty check so layouts it flags get another wave.
				IMeasurement.ProcessLayoutEvents();

				if (!_needUpdate.Any()) {
					break;
				}
			}

			if (validate != null)
				foreach (var bound in validate) {
					bound.Validate();
				}
		}

		/// <summary>
		/// Each axis needs at least one edge, and an edge pair plus a size is over-determined;
		/// Recalc would ignore the right or bottom edge then.
		/// </summary>
		public void PreValidate() {
			if (_ovdLeft == null && _ovdRight == null) {
				throw new LayoutException(this, "left/right not set");
			}

			if (_ovdTop == null && _ovdBottom == null) {
				throw new LayoutException(this, "top/bottom not set");
			}

			if (_ovdLeft != null && _ovdRight != null && _ovdWidth != null) {
				throw new LayoutException(this, "conflicting horizontal overrides");
			}

			if (_ovdTop != null && _ovdBottom != null && _ovdHeight != null) {
				throw new LayoutException(this, "conflicting vertical overrides");
			}
		}

		public void Validate() {
			// Left 100 with right 50 gives width -50.
			if (_absPos.Width < 0) {
				throw new LayoutException(this, "OLayout width is less than 0");
			}

			if (_absPos.Height < 0) {
				throw new LayoutException(this, "OLayout height is less than 0");
			}
		}
	}
}
