/*
 * Shows a FlowDocument as a control whose height follows the document. Each layout sets the
 * document width to the control width less padding on both sides, then sets the control height to
 * the document height plus that padding.
 */
using static GameLib.IBaseControl;

namespace GameLib
{
	public class CFlowDocument : IBaseControl
	{
		private FlowDocument _doc;
		private IMeasurement _padding;
		
		/// <summary>
		/// Cached pixel value of Padding; setting Padding to null keeps the last value.
		/// </summary>
		private int _pad;

		public CFlowDocument(IControlContainer iface, FlowDocument doc) : base(iface)
		{
			_doc = doc;
		}

		public IMeasurement Padding
		{
			get => _padding;

			set
			{
				_padding = value;
				onLayoutChildren();
			}
		}

		public override void onLayoutChildren()
		{
			if (Padding != null)
			{
				_pad = Padding.PixelValue;
			}

			_doc.Width = meas.RelativeControl(this, eDimension.Width) - (_pad * 2);
			Height = _doc.Height + (_pad * 2);
		}

		public override bool onUpdate()
		{
			if (Visible && IsUnderCursor())
			{
				Tooltip = _doc.GetTooltipUnder(GMouse.x - X, GMouse.y - Y);
			}

			return base.onUpdate();
		}

		public override void onDraw()
		{
			// Drawn at the padded origin.
			_doc.Draw(X + _pad, Y + _pad);
		}
	}
}
