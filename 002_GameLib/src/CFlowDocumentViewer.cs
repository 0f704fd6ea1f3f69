/*
 * Shows a FlowDocument in a scrollable viewport. The document is rendered into an off-screen
 * target at a vertical offset of minus the scroll position, and each draw blits that target.
 * _needToRedraw gates the re-render and is set by scrolling, layout, document swaps and wheel
 * input. A document reporting Dirty also sets it and jumps the scroll back to the top. The
 * right-hand scrollbar fades in while the mouse is over the right third and out otherwise, and its
 * range is the document height.
 */
using Microsoft.Xna.Framework.Graphics;
using static GameLib.IBaseControl;

namespace GameLib
{
	public class CFlowDocumentViewer : IMultiControl
	{
		private FlowDocument _doc;
		private IMeasurement _padding;

		private int _pad;

		private CScrollBar _scrollbar;
		private ORenderTarget _render;

		public CFlowDocumentViewer(IControlContainer iface, FlowDocument doc) : base(iface)
		{
			_doc = doc;


			_scrollbar = new CScrollBar(this);
			layout.InsideControl(_scrollbar, this, eDimension.Right, eDimension.Height);
			_scrollbar.Width = 20;
			_scrollbar.evScroll += scrollbar_evScroll;

			_render = new ORenderTarget(iface);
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

		public void ScrollTo(int y)
		{
			_scrollbar.ScrollTo(y);
		}

		public void ScrollRelative(int dy)
		{
			_scrollbar.ScrollRelative(dy);
		}

		public int CurrentScrollTop
		{
			get => _scrollbar.CurrentScroll;
		}

		public int TopScrollMax
		{
			// Largest top offset: document 900 high in a 300-high view gives 600.
			get => _scrollbar.ScrollMax - H;
		}

		private bool _needToRedraw = true;

		private void scrollbar_evScroll(CScrollBar scrollbar, int scroll, int prevScroll)
		{
			_needToRedraw = true;
		}

		public void SetDocument(FlowDocument doc)
		{
			_doc = doc;
			// Before initialization the layout pass does this work; afterwards the new document is
			// measured at once.
			if (_initialized)
			{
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

				// Scroll range tracks the document height at the width just set.
				_scrollbar.ScrollMax = _doc.H;
			
			_needToRedraw = true;
		}

		public override bool onUpdate()
		{
			if (!_mouseover)
			{
				_scrollbar.FadeOut();
			}
			return base.onUpdate();
		}

		public override bool onHover(int mx, int my)
		{
			// With X 0 and W 300, the scrollbar fades in for mx above 200.
			if (mx > X + W * 2/3)
			{
				_scrollbar.FadeIn();
			}
			else
			{
				_scrollbar.FadeOut();
			}

			if (GMouse.scroll() != 0)
			{
				_needToRedraw = true;
				// The wheel delta is negated and divided by 10 before screen scaling: 120 at scale
				// 1 scrolls by -12.
				_scrollbar.ScrollRelative((int) ((-GMouse.scroll() / 10) * GScreen.Scale));
			}

			return base.onHover(mx, my);
		}

		public override void onRender()
		{
			if (_doc.Dirty)
			{
				_needToRedraw = true;
				// A changed document is redrawn from the top.
				_scrollbar.ScrollTo(0);
			}

			// Skips rendering when nothing changed, when hidden, or when the target would be
			// zero-sized.
			if (!_needToRedraw || !Visible || W == 0 || H == 0)
			{
				return;
			}

			_render.AssertSize(W, H);
			using (_render.DrawBlock())
			{
				int dy = -_scrollbar.CurrentScroll;
				_doc.Draw(0, dy);
			}

			// Range refreshed after drawing, so a height change caused by the draw is picked up.
			_scrollbar.ScrollMax = _doc.H;

			_needToRedraw = false;
		}

		public override void onDraw()
		{
			// Nothing to blit for a zero-sized control.
			if (_render == null || W == 0 || H == 0)
			{
				return;
			}
			GScreen.Draw(_render, X, Y);
		}
	}
}
