using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace GameLib
{
	/// <summary>
	/// FlipView is a collection of pages that can be looked through like a collection of trading cards. When you swipe to a new page, a new page slides into view.
	/// </summary>
	public abstract class CVirtualFlipView : IFrameControl
	{
		public CVirtualFlipView(IControlContainer iface) : base(iface)
		{
		}

		public int NumPages;
		public bool Loop = true;

		public int _page;
		public int _scrollingPage;

		public Action<int> evPageIndexChanged;

		private IBaseControl _currentControl;
		private IBaseControl _prevControl;
		private ORenderTarget _buffCurr;
		private ORenderTarget _buffPrev;
		private ORenderTarget _view;
		private ASlidePage _anim;

		public override void Initialize()
		{
			base.Initialize();
			// SwitchToPage runs before the render targets exist, so the first switch must not
			// animate; with no previous control it does not.
			SwitchToPage(_page);
			_buffCurr = new ORenderTarget(_parent);
			_buffPrev = new ORenderTarget(_parent);
			_view = new ORenderTarget(_parent);
		}

		/// <summary>
		/// Slide to the next page
		/// </summary>
		public void NextPage()
		{
			SwitchPage(1);
		}

		/// <summary>
		/// Slide to the previous page
		/// </summary>
		public void PrevPage()
		{
			SwitchPage(-1);
		}

		/// <summary>
		/// Go to the specified page.
		/// </summary>
		/// <param name="page">Zero-indexed page number to change to</param>
		public void SwitchToPage(int page)
		{
			SwitchPage(page - _page);
		}

		public int PageIdx => _page;

		public void SetPageIdx(int idx)
		{
			_page = idx;
		}

		private void SwitchPage(int offset)
		{
			// let the subclass make any changes BEFORE the page is switched, and prepare for the new page.
			_SwitchAwayFromPage(_page);
			var oldPage = _page;
			_page += offset;
			if (Loop)
			{
				// With looping, the page wraps, but _scrollingPage keeps counting for single steps
				// so the X offset keeps moving the same way; larger jumps reset it to the page.
				_page = math.Mod(_page, NumPages);
				// Example: with 3 pages, a step from page 2 goes to page 0 while _scrollingPage
				// becomes 3.
				if (Math.Abs(offset) < 2)
				{
					_scrollingPage += offset;
				}
				else
				{
					_scrollingPage = _page;
				}
			}
			else
			{
				// Without looping, the page is clamped to the range 0 to NumPages - 1, and
				// _scrollingPage follows it.
				if (_page < 0)
				{
					_page = 0;
				}
				else if (_page >= NumPages)
				{
					_page = NumPages - 1;
				}
				offset = _page - oldPage;
				_scrollingPage = _page;
			}

			_prevControl = _currentControl;
			var newPageNumber = _page;
			_currentControl = _GetPage(newPageNumber);
			_SwitchToPageBegin(newPageNumber);

			// if this is a new page, animate into that new page
			if (_prevControl != null && offset != 0) // offset == 0 can happen when there's only one page.
			{
				var newAnim = new ASlidePage(this, offset);
				newAnim.evAnimationCleanup += (a) =>
				{
					// only make it visible once no animation is active, otherwise the state is out-of-sync.
					if (!IAnimation.IsActive(_anim))
						_currentControl.Visible = true;

					// The end hook only runs for the slide whose page is still current, but the
					// index event fires for every finished slide.
					if (newPageNumber == _page)
						_SwitchToPageEnd(newPageNumber);

					evPageIndexChanged?.Invoke(newPageNumber);
				};
				// A slide in progress is replaced, not queued.
				_anim = GetBaseIFace().AnimManager.ReplaceAnimation(_anim, newAnim) as ASlidePage;
			}
			else
			{
				_currentControl.Visible = true;
				_SwitchToPageEnd(newPageNumber);
			}
		}

		public bool CurrentlySliding => _anim != null && !_anim.Complete;

		public void CompleteAnimation()
		{
			if (CurrentlySliding)
				_anim.Complete = true;
		}

		public int GetXCoordinateOffset()
		{
			if (CurrentlySliding)
			{
				// While sliding, the animation offset is taken from the resting offset of the
				// scroll page.
				return _scrollingPage * W - _anim.XOffset;
			}
			else
			{
				return _scrollingPage * W;
			}
		}

		protected abstract IBaseControl _GetPage(int page);

		/// <summary>
		/// Called on the current page BEFORE it leaves so that last minute changes can be made. page is equal to current page index.
		/// </summary>
		protected abstract void _SwitchAwayFromPage(int page);

		/// <summary>
		/// Called after _SwitchAway from that page and by the time SwitchTo is called on the next for preparation. page is equal to next page index.
		/// </summary>
		protected abstract void _SwitchToPageBegin(int page);

		/// <summary>
		/// Animation has completed, page is equal to new page
		/// </summary>
		protected abstract void _SwitchToPageEnd(int page);

		public override void onDraw()
		{
			base.onDraw();
			// The composite view is only drawn once the page buffers hold their snapshots.
			if (_anim != null && !_anim.Complete && _anim._rendered)
			{
				GScreen.Draw(_view, X, Y);
			}
		}

		/// <summary>
		/// This AnimationObject is responsible for sliding the pages offscreen.
		/// </summary>
		private class ASlidePage : IAnimation
		{
			public bool _rendered; // indicates to outside draw that the offscreen page controls have already been rendered.
			private CVirtualFlipView _parent;
			private int _initFrame;
			private int _end; // offset from start, eg 0 to X
			private int _currOff; // current offset of animation
			const int _duration = 20;
			public int XOffset; // add this to proper page offset to take into account the animation

			public ASlidePage(CVirtualFlipView parent, int offset)
			{
				_parent = parent;
				// at which X position is the new page located at?
				if (offset < 0)
				{
					// previous page 
					_end = _parent.W;
					// The new page starts one width off to the side it comes from and eases to
					// zero while the old page moves one width the other way.
					_currOff = -_parent.W;
				}
				else
				{
					// next page
					_end = -_parent.W;
					_currOff = _parent.W;
				}
			}

			public override void Initialize(AnimationManager manager)
			{
				_initFrame = manager.Tick;
			}

			public override bool Advance(int tick)
			{
				// The slide lasts 20 ticks from the tick it started on.
				return tick < _initFrame + _duration;
			}

			public override void Render(int tick)
			{
				// Both pages are snapshotted once, being made visible just for the capture, so
				// later frames only move the bitmaps.
				if (!_rendered)
				{
					// make both visible
					_parent._currentControl.Visible = true;
					_parent._prevControl.Visible = true;

					// render viewable contexts into buffers
					_parent._buffCurr.RenderControlInto(_parent._currentControl);
					_parent._buffPrev.RenderControlInto(_parent._prevControl);

					// make both invisible
					_parent._currentControl.Visible = false;
					_parent._prevControl.Visible = false;

					// buffers hold onto data now, no more rendering needed.
					_rendered = true;
				}

				// Example: with W 400 going forward, at tick 10 the old page is near -200 and the
				// new page near 200.
				var off = (int)ease.InOutQuad(0, _end, tick - _initFrame, _duration);
				XOffset = off + _currOff;
				// The view target is made to match the current size before each frame is drawn.
				_parent._view.AssertSize(_parent.W, _parent.H);
				using (_parent._view.DrawBlock())
				{
					GScreen.Draw(_parent._buffPrev, off, 0);
					GScreen.Draw(_parent._buffCurr, XOffset, 0);
				}
			}
		}
	}


}
