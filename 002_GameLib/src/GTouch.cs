using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameLib {
	/// <summary>
	/// Touch and drag state for the current update. There is no touch device here, so the touch
	/// fields stay at rest and only the mouse drag moves; GMouse.Update drives it.
	/// </summary>
	public static class GTouch {
		public enum eDragInputSource {
			Mouse,
			Touch
		}

		public static bool UserIsTouching;
		public static bool tapped, doubleTapped;
		public static Vector2 tappedPos;
		/// <summary>
		/// Exactly 1 means no pinch this update.
		/// </summary>
		public static float pinchScale = 1f;
		public static Vector2 pinchCenter, translation;

		static FingerDrag _mouseDrag;
		static List<FingerDrag> _newDrags = new List<FingerDrag>();
		static List<FingerDrag> _drops = new List<FingerDrag>();

		internal static void Update() {
			_newDrags.Clear();
			_drops.Clear();

			// A mouse drag begins when the left button goes down, moves while it is held and
			// drops on release.
			Vector2 pos = new Vector2(GMouse.x, GMouse.y);
			if (_mouseDrag != null) {
				_mouseDrag.MoveTo(pos);
				if (!GMouse.pressed()) {
					_mouseDrag.Release();
					_drops.Add(_mouseDrag);
					_mouseDrag = null;
				}
			}
			if (GMouse.down()) {
				_mouseDrag = new FingerDrag(pos, eDragInputSource.Mouse);
				_newDrags.Add(_mouseDrag);
			}
		}

		public static IEnumerable<FingerDrag> GetNewDrags() {
			return _newDrags;
		}

		public static IEnumerable<FingerDrag> Touches() {
			if (_mouseDrag != null)
				yield return _mouseDrag;
		}

		public static IEnumerable<FingerDrag> GetDrops() {
			return _drops;
		}
	}
}
