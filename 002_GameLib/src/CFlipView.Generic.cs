/*
 * Gives the virtual flip view a typed list of page controls, and the base class reaches pages
 * through _GetPage and three switch hooks. Each page goes in through AddPage, which lays it inside
 * the view, hides it and keeps NumPages equal to the list length. If ShowArrowButtons is true at
 * Initialize, two translucent "<" and ">" buttons call PrevPage and NextPage. Each update shows
 * them only while the view is enabled, under the cursor and holding more than one page. Pages
 * implementing IFlipViewPage are told when a switch starts, when it ends and when they are left,
 * and evPageChanged fires at the end of each switch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using static GameLib.IBaseControl;

namespace GameLib
{
    public class CFlipView<T> : CVirtualFlipView where T : IBaseControl
    {
        private List<T> _pages = new List<T>();
        private CTextOnlyButton _btLeft;
        private CTextOnlyButton _btRight;
        /// <summary>
        /// Read in Initialize to decide whether the buttons are created; turning it off later hides
        /// them in onUpdate, but turning it on after Initialize creates nothing because the button
        /// fields stay null.
        /// </summary>
        public bool ShowArrowButtons = true; 
        public CFlipView(IControlContainer iface) : base(iface)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            if (ShowArrowButtons)
            {
                _btLeft = new CTextOnlyButton(this, "<", font.mediumBold);
                layout.CenterOnControlVertically(_btLeft, this);
                _btLeft.Left = meas.RelativeControl(this, eDimension.Left);

                // Starts hidden because onUpdate recomputes visibility every frame.
                _btLeft.Visible = false;
                _btLeft.evClick += () => { PrevPage(); };
                _btLeft.clrButtonFill = Color.White * 0.3f;
                _btLeft.padHoriz = 20;

                _btRight = new CTextOnlyButton(this, ">", font.mediumBold);
                layout.CenterOnControlVertically(_btRight, this);
                _btRight.Right = meas.RelativeControl(this, eDimension.Right);

                _btRight.Visible = false;
                _btRight.evClick += () => { NextPage(); };

                _btRight.clrButtonFill = Color.White * 0.3f;
                _btRight.padHoriz = 20;
            }
        }

        /// <summary>
        /// Invoked from _SwitchToPageEnd with the page that finished switching in, after its
        /// OnSlidIntoView.
        /// </summary>
        public Action<T> evPageChanged;

        public override bool onUpdate()
        {
            // Null when ShowArrowButtons was false at Initialize.
            if (_btLeft != null)
            {
                _btLeft.Visible = Enabled && ShowArrowButtons && IsUnderCursor(GMouse.x, GMouse.y) && NumPages > 1;
            }
            if (_btRight != null)
            {
                _btRight.Visible = Enabled && ShowArrowButtons && IsUnderCursor(GMouse.x, GMouse.y) && NumPages > 1;
            }
            return base.onUpdate();
        }

        public void AddPage(T control)
        {
            _pages.Add(control);
            layout.InsideControl(control, this);
            control.Visible = false;
            // NumPages is base-class state counted apart from _pages; this increment keeps the two
            // equal, which the index-based hooks below depend on.
            NumPages++;
            // Moving the buttons to the front after each new page keeps them in front of that
            // page.
            if (_btLeft != null)
            {
                MoveChildToFront(_btLeft);
            }
            if (_btRight != null)
            {
                MoveChildToFront(_btRight);
            }
        }

        public int GetPageIdx(T page)
        {
            // List.IndexOf gives -1 when the page was never added.
            return this._pages.IndexOf(page);
        }

        public T GetPage(int page)
        {
            // Throws ArgumentOutOfRangeException outside 0 to NumPages - 1.
            return this._pages[page];
        }

        /// <summary>
        /// Exposes the live list, so later AddPage calls show up in it.
        /// </summary>
        public IEnumerable<T> Pages() { return _pages; }

        public T CurrentPage()
        {
            // _page is the base class's current index; with no pages this indexer throws.
            return _pages[_page];
        }

        protected override IBaseControl _GetPage(int page)
        {
            return _pages[page];
        }

        /// <summary>
        /// Runs as a switch to the page begins, before OnSlidIntoView in _SwitchToPageEnd.
        /// </summary>
        protected override void _SwitchToPageBegin(int page)
        {
            T pg = _pages[page];
            if (pg is IFlipViewPage fp)
            {
                fp.OnSwitchedTo();
            }


        }

        protected override void _SwitchToPageEnd(int page)
        {
            T pg = _pages[page];
            if (pg is IFlipViewPage fp)
            {
                fp.OnSlidIntoView();
            }
            evPageChanged?.Invoke(pg);
        }

        /// <summary>
        /// Runs for the page being left, not the one being shown.
        /// </summary>
        protected override void _SwitchAwayFromPage(int page)
        {
            T pg = _pages[page];
            if (pg is IFlipViewPage fp)
            {
                fp.OnSwitchedAway();
            }
        }
    }
}
