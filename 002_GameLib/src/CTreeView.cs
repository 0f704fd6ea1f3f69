/*
 * A scrollable tree control. It draws each visible node as one row, indented by its depth, into an
 * off-screen render target. Nodes hang under a hidden root, and the rows are produced by a
 * depth-first walk that skips the descendants of collapsed nodes. Adding or clearing nodes,
 * selecting, clicking, scrolling and layout all set _needToRedraw. onRender rebuilds the target
 * only while that flag is set, and onDraw blits the cached target every frame. Wheel, touch-drag
 * and scrollbar input all move the same scrollbar offset, and that offset is used both when
 * mapping clicks to rows and when rendering.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameLib
{
    public class CTreeView<T> : IInteractiveControl, IControlContainer, IThemed
    {
        /// <summary>
        /// Hidden sentinel whose depth of -1 makes Add give top-level nodes depth 0. It is never
        /// enumerated itself; only its children are.
        /// </summary>
        private TreeViewItem<T> Root = new TreeViewItem<T>() { Depth = -1 };

        public delegate void SelectionChangedHandler(T prev, T next);
        public delegate void SelectionSetHandler(T selected);

        /// <summary>
        /// Pixel width of one depth level. Each row also reserves one Indent-wide column for its
        /// expander, just left of the row content.
        /// </summary>
        public IMeasurement Indent = 16;

        /// <summary>
        /// Row height for every node; the constructor casts the measurement it is given to
        /// IDimension.
        /// </summary>
        public IDimension LineHeight;
        public enum eSelectionMode
        {
            None,
            Single,
        }
        /// <summary>
        /// With None, Select still raises evClick but leaves Selected unchanged.
        /// </summary>
        public eSelectionMode SelectionMode = eSelectionMode.Single;

        public ConfigColor clrBackground = new ConfigColor();
        public ConfigColor clrExpand = new ConfigColor();

        private CScrollBar _scrollbar;
        /// <summary>
        /// Dirty flag. onRender only repaints the render target while this is true, then clears it.
        /// </summary>
        public bool _needToRedraw;
        /// <summary>
        /// Divisor for wheel input. For example, a wheel delta of 120 at scale 1 scrolls by -60
        /// pixels.
        /// </summary>
        private const int SCROLL_FACTOR = 2;

        private TreeViewItem<T> _hovering = null;

        /// <summary>
        /// Cached picture of all visible rows, created or resized in onRender and disposed in
        /// _OnUnload.
        /// </summary>
        private RenderTarget2D _render;

        public CTreeView(IControlContainer iface, IMeasurement lineHeight)
            : base(iface)
        {
            LineHeight = (IDimension)lineHeight;


            // Any change to the row height invalidates the cached rows.
            LineHeight.evMeasureChanged += (int i) => { _needToRedraw = true; };
            Selected = null;

            // The scrollbar is the control's only child. It is docked to the right edge at full
            // height and is 20 wide, and its scroll event only marks a redraw.
            _scrollbar = new CScrollBar(this, false);
            layout.InsideControl(_scrollbar, this, IBaseControl.eDimension.Right, IBaseControl.eDimension.Height, null, null);
            _scrollbar.Width = 20;
            _scrollbar.evScroll += scrollbar_evScroll;
        }

        public override void _OnUnload()
        {
            _render?.Dispose();
        }
        /// <summary>
        /// Depth is computed from the parent's depth at the moment of the call, so a parent should
        /// be added before its children. A null parent means top level.
        /// </summary>
        public void Add(TreeViewItem<T> child, TreeViewItem<T> parent = null)
        {
            if (parent == null)
                parent = Root;

            parent.Children.Add(child);
            child.Parent = parent;
            child.Depth = parent.Depth + 1;
            _needToRedraw = true;
        }

        public void Clear()
        {
            Root.Children.Clear();
            _needToRedraw = true;
        }
        /// <summary>
        /// Data of every node, including nodes under collapsed parents, in the same pre-order as
        /// AllNodes.
        /// </summary>
        public IEnumerable<T> AllData()
        {
            foreach (var b in AllNodes())
                yield return b.Data;
        }
        /// <summary>
        /// Pre-order walk of the whole tree, ignoring collapse state; the hidden root is not
        /// included.
        /// </summary>
        public IEnumerable<TreeViewItem<T>> AllNodes()
        {
            foreach (var child in Root.Children)
                foreach (var b in child.NodeAndSubNodes())
                    yield return b;
        }
        /// <summary>
        /// Same order as the rows on screen, so the index in this sequence is the row number used
        /// by GetNodeAtLine and onRender.
        /// </summary>
        public IEnumerable<TreeViewItem<T>> VisibleNodes()
        {
            foreach (var child in Root.Children)
            {
                yield return child;
                if (child.Collapsed == false)
                {
                    foreach (var b in child.VisibleSubNodes())
                        yield return b;
                }
            }
        }

        /* Selection handling */

        public event SelectionChangedHandler evSelectionChanged;
        public event SelectionSetHandler evClick;

        public TreeViewItem<T> Selected { get; private set; }
        /// <summary>
        /// Looks up the node by Equals through GetNodeForItem, which throws when no node holds the
        /// item.
        /// </summary>
        public void Select(T item)
        {
            Select(GetNodeForItem(item));
            _needToRedraw = true;
        }
        /// <summary>
        /// Raises evClick with the node's data in every selection mode; only Single mode records
        /// the node as Selected.
        /// </summary>
        public void Select(TreeViewItem<T> node)
        {
            if (SelectionMode == eSelectionMode.Single)
                Selected = node;

            if (evClick != null)
                evClick(node.Data);
            _needToRedraw = true;
        }

        public bool Contains(T item)
        {
            foreach (T dataItem in AllData())
                if (dataItem.Equals(item))
                    return true;

            return false;
        }
        /// <summary>
        /// Returns the first match in pre-order, or throws a plain Exception when nothing matches;
        /// the overload below returns the fallback instead.
        /// </summary>
        public TreeViewItem<T> GetNodeForItem(T item)
        {
            foreach (var node in AllNodes())
                if (node.Data.Equals(item))
                    return node;

            throw new Exception();
        }
        public TreeViewItem<T> GetNodeForItem(T item, TreeViewItem<T> fallback)
        {
            foreach (var node in AllNodes())
                if (node.Data.Equals(item))
                    return node;

            return fallback;
        }


        /// <summary>
        /// Row index = (my - Y + scroll) / LineHeight. For example, Y=100, scroll 40, LineHeight 20
        /// and my=135 give (35+40)/20 = 3, the fourth visible row. At depth 1 with Indent 16, 16
        /// &lt; localX &lt; 32 toggles the expander and localX &gt; 32 selects; the exact
        /// boundaries do neither. The click is always passed on to the base.
        /// </summary>
        public override bool onLeftClick(int mx, int my)
        {
            int line = (my - this.Y + _scrollbar.CurrentScroll) / LineHeight.PixelValue;

            var obj = GetNodeAtLine(line);
            if (obj != null)
            {
                int localX = (mx - this.X);

                // Clicked on the expander?
                if (obj.Expandable &&
                    localX < Indent.PixelValue * (obj.Depth + 1) && localX > Indent.PixelValue * obj.Depth)
                {
                    // Runs before the toggle so that deferred nodes fill their children before
                    // they are first shown.
                    obj._preExpand(this);
                    obj.Collapsed = !obj.Collapsed;
                }
                // Global selected
                else if (localX > Indent.PixelValue * (obj.Depth + 1))
                {
                    Select(obj);
                }
                _needToRedraw = true;
            }



            return base.onLeftClick(mx, my);
        }

        /// <summary>
        /// Counts through the visible rows. It returns null past the last row, and also for a
        /// negative line, which never matches.
        /// </summary>
        private TreeViewItem<T> GetNodeAtLine(int line)
        {
            int i = 0;
            foreach (var item in VisibleNodes())
            {
                if (line == i)
                    return item;
                i++;
            }
            return null;
        }

        public override bool onHover(int mx, int my)
        {
            // The scrollbar appears only while the pointer is over the right third of the control;
            // for example, with X=0 and W=300 that means mx > 200.
            if (mx > X + W * 2 / 3)
            {
                _scrollbar.FadeIn();
            }
            else
            {
                _scrollbar.FadeOut();
            }

            return base.onHover(mx, my);
        }

        /* Scrolling */
        public override bool onMouseScroll(int mx, int my, int scroll)
        {
            // The sign is inverted so that wheel-up moves the content toward the top. The result
            // is scaled by the screen scale, and the event is always reported as handled.
            Scroll(-(int)(scroll * GScreen.Scale / SCROLL_FACTOR));
            return true;
        }

        private void Scroll(int value)
        {
            // Zero deltas return early so they don't force a repaint.
            if (value == 0)
                return;
            _scrollbar.ScrollRelative(value);
            _needToRedraw = true;
        }
        public override bool onFingerDragOver(FingerDrag drag)
        {
            // Mouse drags are not handled here, and returning false leaves them unconsumed.
            if (drag.InputType == GTouch.eDragInputSource.Mouse)
                return false;

            // Dragging a finger upward (negative Y) scrolls the content down. The drag counts as
            // handled only when it moved.
            var delta = (int)(-drag.FrameDelta.Y);
            Scroll(delta);

            return delta != 0;
        }

        void scrollbar_evScroll(CScrollBar scrollbar, int scroll, int prevScroll)
        {
            _needToRedraw = true;
        }



        private void CalculateListHeight()
        {
            int childCount = VisibleNodes().Count();

            // ScrollMax is the full content height: visible rows times line height. It is
            // recomputed during layout and before each redraw.
            _scrollbar.ScrollMax = LineHeight.PixelValue * childCount;
        }

        public override bool onUpdate()
        {
            // When the pointer leaves, the scrollbar fades out.
            if (_mouseover == false)
            {
                _scrollbar.FadeOut();

                if (_hovering != null) _needToRedraw = true;
            }

            _hovering = null;

            return base.onUpdate();
        }
        public override void onRender()
        {
            // Skipped when nothing changed or the control has no area, leaving the previous
            // picture in _render.
            if (_needToRedraw == false || W == 0 || H == 0)
                return;

            // The scroll range is refreshed first, so expansions made since the last frame are
            // reflected before drawing.
            CalculateListHeight();
            GScreen.MakeRenderTargetIfNeeded(ref _render, W, H);
            // Rows are drawn at content coordinates, with the current scroll passed as the buffer
            // offset.
            using (new ScreenBuffer(_render, new Position(0, _scrollbar.CurrentScroll)))
            {
                int y = 0;
                foreach (TreeViewItem<T> node in VisibleNodes())
                {
                    var xStart = Indent.PixelValue * node.Depth;
                    var xEnd = xStart + Indent.PixelValue;

                    // The expander is a horizontal bar, plus a vertical bar while collapsed, so it
                    // reads as "+" or "-". With LineHeight 20 the bar is 10x2 at (xStart+5, y+9)
                    // and the vertical one is 2x10 at (xStart+9, y+5); both are sized from
                    // LineHeight, not Indent.
                    if (node.Expandable)
                    {
                        var expanderSpacing = LineHeight.PixelValue / 2;
                        var expanderSize = LineHeight.PixelValue / 2;

                        GScreen.DrawRect(
                            xStart + expanderSpacing - expanderSize / 2,
                            y + expanderSpacing - 1,
                            expanderSize, 2, clrExpand);
                        if (node.Collapsed)
                            GScreen.DrawRect(xStart + expanderSpacing - 1,
                                y + expanderSpacing - expanderSize / 2, 2, expanderSize, clrExpand);
                    }


                    // Content starts after the expander column and gets the remaining width; the
                    // last argument tells the node whether it is the current selection.
                    node.Draw(xEnd, y, LineHeight.PixelValue, W - xEnd, node == Selected);
                    y += LineHeight.PixelValue;
                }
            }
            _needToRedraw = false;
            base.onRender();
        }
        public override void onDraw()
        {
            GScreen.DrawRect(X, Y, W, H, clrBackground);

            // Draws the cached target every frame, even on frames where onRender did nothing.
            GScreen.Draw(_render, X, Y);

            base.onDraw();
        }
        public override void onLayoutChildren()
        {
            CalculateListHeight();
            _needToRedraw = true;
            base.onLayoutChildren();
        }

        public IControlContainer GetParent()
        {
            return _parent;
        }
        /// <summary>
        /// Only the scrollbar is exposed as a child; the container's Add, Remove and ordering
        /// members below do nothing.
        /// </summary>
        public IEnumerable<IBaseControl> Children(bool highZFirst = false)
        {
            yield return _scrollbar;
        }
        /// <summary>
        /// Detaches from the current parent and stores the new one without adding itself to it.
        /// </summary>
        public void ChangeParent(IControlContainer parent)
        {
            _parent.Remove(this);
            _parent = parent;
        }
        public void Add(IBaseControl ctl) { }
        public void Remove(IBaseControl ctl) { }
        public void SortZ() { }
        public void MoveChildToFront(IBaseControl ctl) { }
        public void MoveChildToBack(IBaseControl ctl) { }
        public void ApplyTheme(ref OTheme theme)
        {
            clrBackground._Theme = theme.FieldBackground;
            clrExpand._Theme = theme.ButtonText;
        }
    }
}
