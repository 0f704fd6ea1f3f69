/*
 * Declares small shared contracts and value types. These are a control exposing a virtual layout
 * cell, listeners for measurement changes, pre-rendering and theming, a struct of named UI
 * colours, and enums for gamepad buttons, behaviour results, pad sides and pad menu directions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameLib {
	public interface ITemplateControls {
		OLayout VirtualCell { get; }
	}

	public interface IListenForMeasChange {
		void meas_evMeasureChanged(int pixelValue);
	}

	public interface IRenderable {
		void PreRender();
	}

	public interface IThemed {
		/// <summary>
		/// The theme is passed by ref, so an implementer reads and can change the caller's struct
		/// itself rather than a copy.
		/// </summary>
		void ApplyTheme(ref OTheme theme);
	}

	/// <summary>
	/// Being a struct, assigning a theme copies every colour, so changes to the copy leave the
	/// source unchanged.
	/// </summary>
	public struct OTheme {
		public Color
			ParagraphText,
			FormText,
			HeaderText,
			SubHeaderText,
			Fill,
			Label,
			ButtonFill,
			ButtonBorder,
			ButtonText,
			ControlElement,
			ControlGuide,
			PopupBorder,
			PopupFill,
			DisabledFill,
			DisabledText,
			MouseoverOverlay,
			MouseoverText,
			MouseoverObject,
			SelectionOverlay,
			ScrollBar,
			FocusBorder,
			FocusText,
			Cursor,
			SelectedTextHighlight,
			InsetFill,
			FieldBorder,
			FieldBackground;
	}

	public enum eButton {
		Up,
		Down,
		Left,
		Right,
		A,
		B,
		X,
		Y,
		Start,
		Back,
		LBumper,
		RBumper,
		BigButton,
		LStick,
		RStick
	}

	public enum eBehaviorStatus {
		Success,
		Failure,
		Running
	}

	public enum ePadSide
	{
		Left,
		Right
	}

	public enum ePadMenuDirection {
		Up,
		Down,
		Left,
		Right,
		/// <summary>
		/// None stands for the absence of a direction, alongside the four directions.
		/// </summary>
		None
	}
}
