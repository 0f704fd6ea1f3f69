/*
 * Declares the contracts a control implements to take part in dragging and dropping, focus
 * changes, keyboard text input, and synchronous or asynchronous validation. It also declares
 * callback types that report a control's position or size before and after a change. Focus and
 * validation implementers are given the FormManager through SetFormManager.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Input;

namespace GameLib {
	public delegate void MoveHandler(IBaseControl control, int originalX, int originalY, int x, int y);
	public delegate void ResizeHandler(IBaseControl control, int originalW, int originalH, int w, int h);

	public interface IDraggable {
		void DragMove(FingerDrag drag, Vector2 delta);
		void DragRelease(Position final);

		bool DragUpdateHandled {
			get;
			set;
		}
	}

	public interface IDroppable {
		bool TryDrop(FingerDrag drag, IDraggable obj);
	}

	public interface IFocusable {
		void SetFormManager(FormManager manager);
		bool CanFocus();
		void OnSetFocus();
		bool CanLoseFocus();
		void OnLostFocus();
	}

	public delegate void HandleKeyPressHandler(Keys key);

	public interface IGetKeyboardEvents {
		bool PreemptTextInput();

		bool TryHandleTextInput(string text, bool ctl, bool alt, bool shift);
	}

	public interface IValidate {
		/// <summary>
		/// The status comes back as the result, and the errors found come back through the out
		/// list.
		/// </summary>
		FormManager.eValidStatus	IsValid(out List<ValidationError> errors);
		void						SetValidStatus(FormManager.eValidStatus status);
		void						SetFormManager(FormManager manager);
		event FormManager.ValidationChangedHandler evValidationChanged;
	}

	public interface IValidateAsync {
		Task<List<ValidationError>> IsValidAsync();
	}

}
