/*
 * A tree node that holds its data, its parent link, an ordered child list and a collapsed flag,
 * which starts as collapsed. Depth is assigned by the tree view when the node is added. Two
 * pre-order walks are offered: one over everything, and one that stops below collapsed nodes. The
 * deferred subclass creates its children lazily, on the first expand request.
 */
using System.Collections.Generic;

namespace GameLib
{
    public class TreeViewItem<T>
    {
        public T Data;
        public TreeViewItem<T> Parent;


        internal int Depth;
        public List<TreeViewItem<T>> Children = new List<TreeViewItem<T>>();
        public bool Collapsed = true;

        /// <summary>
        /// Used for the tree view's hidden root, which carries no data.
        /// </summary>
        internal TreeViewItem() {}

        public TreeViewItem(T data)
        {
            Data = data;
        }

        /// <summary>
        /// By default a node is expandable exactly when it currently has children.
        /// </summary>
        public virtual bool Expandable
        {
            get { return Children.Count > 0; }
        }

        public IEnumerable<TreeViewItem<T>> NodeAndSubNodes()
        {
            yield return this;

            foreach (var child in Children)
                foreach (var b in child.NodeAndSubNodes())
                    yield return b;
        }
        public IEnumerable<TreeViewItem<T>> VisibleSubNodes()
        {
            foreach (var child in Children)
            {
                yield return child;
                if (child.Collapsed == false)
                {
                    foreach (var b in child.VisibleSubNodes())
                        yield return b;
                }
            }
        }
        /// <summary>
        /// Uses the data's ToString, so it requires non-null Data.
        /// </summary>
        public virtual string GetToolTip()
        {
            return Data.ToString();
        }
        /// <summary>
        /// Draws nothing; subclasses render the row at (x, y) with height h and remW pixels of
        /// width.
        /// </summary>
        public virtual void Draw(int x, int y, int h, int remW, bool selected)
        {

        }
        public virtual void _preExpand(CTreeView<T> tree)
        {

        }
    }
    public abstract class TreeViewItemDeferred<T> : TreeViewItem<T>
    {
        private enum eState
        {
            Leaf,
            CanExpand,
            Expanded
        }
        /// <summary>
        /// Starts as Leaf or CanExpand depending on _HasChildren at construction, and moves to
        /// Expanded once.
        /// </summary>
        private eState _state;
        public TreeViewItemDeferred(T data)
            : base(data)
        {
            _state = _HasChildren ? eState.CanExpand : eState.Leaf;
        }


        public override bool Expandable
        {
            get { return _state != eState.Leaf; }
        }

        public abstract bool _HasChildren { get; }

        public abstract IEnumerable<T> _GetChildren();

        public abstract TreeViewItemDeferred<T> _MakeChild(T data);

        /// <summary>
        /// Only the first call from CanExpand fetches and wraps the children; later calls return
        /// early, so collapsing and expanding again never adds duplicates.
        /// </summary>
        public override void _preExpand(CTreeView<T> tree)
        {
            if (_state != eState.CanExpand)
                return;

            foreach (T child in _GetChildren())
                Children.Add(_MakeChild(child));

            _state = eState.Expanded;
        }
    }
}
