/*
 * Extends the templated list so each row is composed of virtual controls (ITemplatedControl), laid
 * out once inside a shared virtual cell the size of one row. Drawing goes through the DrawCell
 * hook, which draws every control at the row's origin. Clicks and hovers are converted to
 * cell-relative coordinates, matched against each control's Rect in the order the controls were
 * added, and offered to them until one handles the event; otherwise they fall back to the base
 * list. The VC classes are ready-made controls: a selection and hover overlay, a custom
 * background, an image, a label, a text button and a tooltip source.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameLib
{
	public class CInteractiveListView<T> : CTemplatedListView<T>, ITemplateControls
	{
		List<ITemplatedControl<T>> _controls = new List<ITemplatedControl<T>>();
		OLayout _virtualCell = new OLayout();
		public OLayout VirtualCell { get { return _virtualCell; } }
		public CInteractiveListView(IControlContainer iface, List<T> elements, IMeasurement rowHeight) : base(iface, elements, rowHeight, null)
		{
			// Routes per-row drawing through DrawCell.
			_hookDraw = DrawCell;
			// The virtual cell sits at 0,0 with the row height and the list's width; controls read
			// its size in _onLayout to fill a row.
			VirtualCell.OvdLeft = 0;
			VirtualCell.OvdTop = 0;
			VirtualCell.OvdHeight = rowHeight;
			VirtualCell.OvdWidth = meas.RelativeControl(this, eDimension.Width);
		}

		public void AddVControl(ITemplatedControl<T> ctl)
		{
			_controls.Add(ctl);
		}

		public void AddSelectionOverlay()
		{
			_controls.Add(new VCDefaultHover<T>());
		}
		public void AddSelectionOverlay(Color selected, Color hover)
		{
			_controls.Add(new VCDefaultHover<T>(selected, hover));
		}

		public override void onLayoutChildren()
		{
			// Controls lay themselves out before the base layout runs.
			foreach (var ctl in _controls)
				ctl._onLayout(this);
			base.onLayoutChildren();
		}

		/// <summary>
		/// Returns the first control, in add order, whose Rect contains the point.
		/// </summary>
		ITemplatedControl<T> GetControlUnder(int ctlX, int ctlY)
		{
			foreach (var ctl in _controls)
				if (ctl.IsUnderMouse(ctlX, ctlY))
					return ctl;
			return null;
		}

		List<ITemplatedControl<T>> GetControlsUnder(int ctlX, int ctlY)
		{
			List<ITemplatedControl<T>> under = new List<ITemplatedControl<T>>();
			foreach (var ctl in _controls)
				if (ctl.IsUnderMouse(ctlX, ctlY))
					under.Add(ctl);
			return under;
		}

		public override bool onLeftClick(int mx, int my)
		{
			// A control that handles the click, such as VCTextButton, causes the base onLeftClick
			// to be skipped.
			if (ActOnFirstControlUnder(mx, my, (i, ctl, cx, cy) => { return ctl.onClick(i, cx, cy); }))
				return true;
			return base.onLeftClick(mx, my);
		}

		/// <summary>
		/// Returns true as soon as func does for a control under the point. Controls are tried in
		/// add order and later ones are skipped. Nothing is tried when the hit test finds no row
		/// (idx &lt; 0).
		/// </summary>
		bool ActOnFirstControlUnder(int mx, int my, Func<T, ITemplatedControl<T>, int, int, bool> func)
		{
			int cx = mx - X, cy = my - Y;

			int idx;
			GetMouseUnder(cx, cy, out idx);

			if (idx >= 0)
			{
				int cell_cx, cell_cy;
				GetCellRelativeCoords(cx, cy, out cell_cx, out cell_cy);

				var ctls_under = GetControlsUnder(cell_cx, cell_cy);
				var item = GetItem(idx);
				foreach (var ctl in ctls_under)
				{
					if (func(item, ctl, cell_cx, cell_cy))
						return true;
				}
			}
			return false;
		}

		public override bool onHover(int mx, int my)
		{
			string tip = "";
			// The first control giving a non-empty tooltip claims the hover: its text becomes
			// Tooltip and the base hover handling is skipped. Otherwise Tooltip is reset to empty
			// before the base runs.
			bool controlhover = ActOnFirstControlUnder(mx, my, (i, ctl, cx, cy) =>
			{
				tip = ctl.getTooltip(i, cx, cy);
				return tip != "";
			});

			if (tip != Tooltip)
				Tooltip = tip;
			if (controlhover)
				return true;
			return base.onHover(mx, my);
		}

		/// <summary>
		/// Mouse coordinates are made cell-relative by subtracting the list position and the cell
		/// origin. Only the first control under the mouse is drawn with hover set, so a full-cell
		/// control added earlier takes hover from controls added after it.
		/// </summary>
		void DrawCell(T element, int x, int y, int w, int h, bool selected, bool hover)
		{
			ITemplatedControl<T> moverCtl = null;
			if (hover)
				moverCtl = GetControlUnder(GMouse.x - X - x, GMouse.y - Y - y);

			foreach (var ctl in _controls)
			{
				ctl.DoDraw(element, x, y, selected, moverCtl == ctl);
			}
		}
	}

	/// <summary>
	/// Base for per-cell controls. Rect is in cell coordinates, and DoDraw shifts it by the cell
	/// origin before calling _onDraw.
	/// </summary>
	public class ITemplatedControl<T> : OLayout
	{
		public virtual void _onLayout(ITemplateControls parent) { }
		public bool IsUnderMouse(int cx, int cy)
		{
			return Rect.Contains(cx, cy);
		}
		internal void DoDraw(T item, int cellX, int cellY, bool selected, bool hover)
		{
			_onDraw(item, cellX + Rect.X, cellY + Rect.Y, Rect.Width, Rect.Height, selected, hover);
		}
		public virtual bool onClick(T item, int cellx, int celly) { return false; }
		public virtual string getTooltip(T item, int cellx, int celly) { return ""; }
		public virtual GMouse.eMouseIcon GetMouseIcon(int cx, int cy) { return GMouse.eMouseIcon.Default; }
		/// <summary>
		/// By default, an interaction counts as blocked whenever the control shows a non-default
		/// mouse icon.
		/// </summary>
		public virtual bool PreventInteractionPassthrough(int cx, int cy) { return GetMouseIcon(cx, cy) != GMouse.eMouseIcon.Default; }
		protected virtual void _onDraw(T item, int X, int Y, int W, int H, bool selected, bool hover) { }
	}

	/// <summary>
	/// Fills the whole cell on hover and draws a 1-pixel border when the row is selected.
	/// </summary>
	public class VCDefaultHover<T> : ITemplatedControl<T>
	{
		Color clrSelected;
		Color clrHover;

		public VCDefaultHover(Color selected, Color hover)
		{
			clrSelected = selected;
			clrHover = hover;
		}
		/// <summary>
		/// Takes its colors from the global theme.
		/// </summary>
		public VCDefaultHover() : this(GTheme.Global.SelectionOverlay, GTheme.Global.MouseoverOverlay) { }

		public override void _onLayout(ITemplateControls parent)
		{
			OvdLeft = 0;
			OvdTop = 0;
			OvdWidth = parent.VirtualCell.GetWidth();
			OvdHeight = parent.VirtualCell.GetHeight();
		}

		protected override void _onDraw(T item, int X, int Y, int W, int H, bool selected, bool hover)
		{
			if (hover)
				GScreen.DrawRect(X, Y, W, H, clrHover);
			if (selected)
				GScreen.DrawBorder(X, Y, W, H, clrSelected, 1);
		}
	}
	public class VCBackground<T> : ITemplatedControl<T>
	{
		Action<T, int, int, int, int, bool, bool> _func;
		public bool StretchToFill = false;

		/// <summary>
		/// This overload ignores position, size and state, and calls func with the item only.
		/// </summary>
		public VCBackground(Action<T> func)
		{
			_func = (T i, int x, int y, int w, int h, bool s, bool o) => { func(i); };
		}
		public VCBackground(Action<T, int, int, int, int, bool, bool> func)
		{
			_func = func;
		}
		/// <summary>
		/// Sizes itself to the whole cell.
		/// </summary>
		public override void _onLayout(ITemplateControls parent)
		{
			OvdLeft = 0;
			OvdTop = 0;
			OvdWidth = parent.VirtualCell.GetWidth();
			OvdHeight = parent.VirtualCell.GetHeight();
		}

		protected override void _onDraw(T item, int X, int Y, int W, int H, bool selected, bool hover)
		{
			_func(item, X, Y, W, H, selected, hover);
		}
	}
	public class VCImage<T> : ITemplatedControl<T>
	{
		Func<T, Texture2D> _func;

		bool StretchToFill = false;
		public VCImage(Func<T, Texture2D> func)
		{
			_func = func;
		}
		public VCImage(Texture2D constTex) :
			this((f) => { return constTex; })
		{
		}
		protected override void _onDraw(T item, int X, int Y, int W, int H, bool selected, bool hover)
		{
			var t = _func(item);
			// A null texture draws nothing for that row.
			if (t == null)
				return;

			if (StretchToFill)
			{
				GScreen.DrawStretched(t, Rect);
			}
			else
			{
				// The image is scaled to fit W by H and drawn from the control's top-left corner.
				float fscale = math.FindScaleToFitImage(t, W, H);
				GScreen.DrawScaled(t, X, Y, fscale);
			}
		}
	}
	public class VCLabel<T> : ITemplatedControl<T>
	{
		Func<T, string> _textFunc;
		ScaledFont _font;

		public Color clrText;
		public VCLabel(Func<T, string> textFunc, ScaledFont fnt = null)
		{
			_font = fnt ?? font.normal;
			_textFunc = textFunc;
			clrText = GTheme.Global.Label;
		}
		public override void _onLayout(ITemplateControls parent)
		{
			// Height is measured from a sample with tall and descending glyphs, so the label fits
			// a full line whatever its text.
			OvdHeight = _font.ScaledMeasureY("W|gqp");
		}

		public VCLabel(string constLabel, ScaledFont fnt) :
			this((i) => { return constLabel; }, fnt)
		{
		}
		protected override void _onDraw(T item, int X, int Y, int W, int H, bool selected, bool hover)
		{
			var text = _textFunc(item);
			// Text is shortened to the control's width before drawing.
			text = util.Elipsize(_font, text, Rect.Width);
			GScreen.DrawString(_font, text, X, Y, clrText);
		}
	}

	public class VCTextButton<T> : ITemplatedControl<T>
	{
		Func<T, string> _textFunc;
		ScaledFont _font;

		public Color clrText;
		public Color clrHoverText;
		public Color clrBorder;
		public Color clrFill;
		public Action<T> evClick = null;

		public VCTextButton(Func<T, string> textFunc, ScaledFont fnt = null)
		{
			_font = fnt ?? font.normal;
			_textFunc = textFunc;
			clrText = GTheme.Global.Label;
			clrBorder = GTheme.Global.ButtonBorder;
			clrFill = GTheme.Global.ButtonFill;
			clrHoverText = GTheme.Global.MouseoverText;
		}

		public VCTextButton(string constLabel, ScaledFont fnt) :
			this((i) => { return constLabel; }, fnt)
		{
		}

		/// <summary>
		/// Always reports the click as handled, even with no evClick set, so the click never
		/// reaches later controls or the base list.
		/// </summary>
		public override bool onClick(T item, int cellx, int celly)
		{
			evClick?.Invoke(item);
			return true;
		}
		public override GMouse.eMouseIcon GetMouseIcon(int cx, int cy) { return GMouse.eMouseIcon.Interactive; }

		protected override void _onDraw(T item, int X, int Y, int W, int H, bool selected, bool hover)
		{
			var text = _textFunc(item);
			text = util.Elipsize(_font, text, Rect.Width);
			// Draws a filled, bordered box with centered text, switching to the hover text color
			// when the mouse is over this control.
			GScreen.DrawRect(X, Y, W, H, clrFill, clrBorder, 1);
			var clrtext = (hover ? clrHoverText : clrText);
			GScreen.DrawStringCentered(_font, text, X + W / 2, Y + H / 2, clrtext);
		}
	}

	/// <summary>
	/// Draws nothing and only supplies tooltips. It receives cell-relative coordinates, so the text
	/// can depend on where in the cell the mouse is. Returning an empty string lets later controls
	/// and the base list handle the hover.
	/// </summary>
	public class VCTooltipGenerator<T> : ITemplatedControl<T>
	{
		Func<T, int, int, string> _textFunc;

		public Color clrText;
		public VCTooltipGenerator(Func<T, int, int, string> textFunc)
		{
			_textFunc = textFunc;
			clrText = GTheme.Global.Label;
		}
		public VCTooltipGenerator(Func<T, string> textFunc) :
			this((i, x, y) => { return textFunc(i); })
		{
		}

		public VCTooltipGenerator(string constLabel) :
			this((i) => { return constLabel; })
		{
		}
		public override string getTooltip(T item, int cellx, int celly)
		{
			return _textFunc(item, cellx, celly);
		}
	}


}
