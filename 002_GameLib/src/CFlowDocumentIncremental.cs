/*
 * Draws a FlowDocument step by step, with only steps up to the cap in _maxIdx drawn.
 * RevealAnimation raises the cap one step every framesPerBlock frames. Tooltips are looked up only
 * while the cap equals MaxLength, which ShowWholeDoc sets.
 */
using System;

namespace GameLib
{
	public class CFlowDocumentIncremental : IBaseControl
	{
		private FlowDocument _doc;
		private IMeasurement _padding;

		private int _pad;

		private int _maxIdx;

		public CFlowDocumentIncremental(IControlContainer iface, FlowDocument doc) : base(iface)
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

		public int CapIndex
		{
			get => _maxIdx;
			// Clamped above only: with 10 steps, setting 12 stores 9, so this setter never reaches
			// MaxLength; negative values pass through.
			set => _maxIdx = Math.Min(value, MaxLength - 1);
		}

		public int MaxLength
		{
			get => _doc.IncrementalDrawSteps();
		}

		public void ShowWholeDoc()
		{
			// Bypasses the CapIndex clamp, so this makes IsFullyRevealed true.
			this._maxIdx = MaxLength;
		}

		public bool IsFullyRevealed
		{
			get => _maxIdx == MaxLength;
		}

		public override void onLayoutChildren()
		{

			if (Padding != null)
			{
				_pad = Padding.PixelValue;
			}

			_doc.Width = meas.RelativeControl(this, IBaseControl.eDimension.Width) - (_pad * 2);
		}

		public override bool onUpdate()
		{
			if (Visible && IsFullyRevealed && IsUnderCursor())
			{
				Tooltip = _doc.GetTooltipUnder(GMouse.x - X, GMouse.y - Y);
			}

			return base.onUpdate();
		}

		public IAnimation RevealAnimation(int framesPerBlock)
		{
			// Each frame sets the cap to i / framesPerBlock, so it moves one step every
			// framesPerBlock frames; the second callback resets it to 0.
			return new AFor(((MaxLength + 1) * framesPerBlock) - 1, (i) =>
			{
				CapIndex = i / framesPerBlock;
			}, () =>
			{
				CapIndex = 0;
			});

		}

		public override void onDraw()
		{
			_doc.DrawIncremental(X + _pad, Y + _pad, _maxIdx);
		}
	}
}
