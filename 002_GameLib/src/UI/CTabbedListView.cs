/*
 * A tab strip stacked above a list view, both created on the same InterfaceManager, with layout
 * putting the tabs on top and the list in the space below.
 */
using Microsoft.Xna.Framework;

namespace GameLib.UI
{
    public class CTabbedListView : IInteractiveControl
    {
        public delegate void PopulateListPaneHandler(int index, CListView listview);
        public event PopulateListPaneHandler evPopulatePane;

        CListView _list;
        CTablist _tabs;

        public CTabbedListView(InterfaceManager iface):base(iface)
        {
            _list = new CListView(iface);
            _tabs = new CTablist(iface);
            _tabs.evTabSelected += tabs_evTabSelected;
        }

        private void tabs_evTabSelected(CTablist.Tab current, CTablist.Tab prev)
        {

        }

        /// <summary>
        /// Example: with H 300 and tabs 30 high, the list starts 30 below Y and gets height 270.
        /// </summary>
        public override void onLayoutChildren()
        {
            _tabs.PositionAt(X, Y);
            _tabs.W = W;

            _list.PositionAt(X, Y + _tabs.H);
            _list.W = W;
            _list.H = H - _tabs.H;
        }
     }
}
