using Microsoft.Xna.Framework;

namespace GameLib {
	/// <summary>
	/// One drag gesture, from a finger or the left mouse button, tracked by GTouch.
	/// </summary>
	public class FingerDrag {
		public Vector2 Position;
		public Vector2 OriginalPosition;
		public Vector2 FrameDelta;
		public GTouch.eDragInputSource InputType;
		public IDraggable Attached;

		internal FingerDrag(Vector2 position, GTouch.eDragInputSource inputType) {
			Position = position;
			OriginalPosition = position;
			InputType = inputType;
		}

		/// <summary>
		/// The object gets DragMove while the drag moves and DragRelease when it ends.
		/// </summary>
		public void AttachToObject(IDraggable obj) {
			Attached = obj;
		}

		internal void MoveTo(Vector2 position) {
			FrameDelta = position - Position;
			Position = position;
			if (Attached != null && FrameDelta != Vector2.Zero)
				Attached.DragMove(this, FrameDelta);
		}

		internal void Release() {
			if (Attached != null)
				Attached.DragRelease(new Position((int)Position.X, (int)Position.Y));
		}

		/// <summary>
		/// Ends the drop once the interface has offered it to its controls.
		/// </summary>
		public void Close() {
			Attached = null;
		}
	}
}
