/*
 * Combines a dropdown of named filters with a list placed below it. Choosing a name looks up its
 * match predicate and applies it to the list. A name with no registered filter passes null to the
 * list instead. Items, selection and the selection event all pass straight through to the list.
 */
namespace GameLib
{
	public class CFilterList : IInteractiveControl
	{
		CDropdown _dropdown;
		CListView _list;
		System.Collections.Generic.SortedDictionary<string, IListItem.ItemMatch> _filters = new System.Collections.Generic.SortedDictionary<string, IListItem.ItemMatch>();

		public CFilterList(IControlContainer iface) : base(iface)
		{
			_list = new CListView(iface);
			layout.InsideControl(_list, this, eDimension.Width, eDimension.Bottom);

			_dropdown = new CDropdown(iface);
			_dropdown.clrFill = Microsoft.Xna.Framework.Color.DimGray;
			layout.InsideControl(_dropdown, this, eDimension.Width, eDimension.Top);

			_list.Top = meas.RelativeControl(_dropdown, eDimension.Bottom);

			_dropdown.evSelectionChanged += dropdown_evSelectionChanged;
		}

		public void AddItem(IListItem item)
		{
			_list.Add(item);
		}

		public void AddFilter(string choice, IListItem.ItemMatch filter, bool selected = false)
		{
			// SortedDictionary.Add throws on a duplicate name, so each choice can be registered
			// only once. The filter is stored before the dropdown entry, so the handler's lookup
			// can find it even if marking the entry selected raises the change at once.
			_filters.Add(choice, filter);
			_dropdown.Add(choice, selected);
		}

		void dropdown_evSelectionChanged(string prev, string next)
		{
			IListItem.ItemMatch f = null;
			if (!_filters.TryGetValue(next, out f))
			{
				f = null;
			}

			_list.SetFilter(f);
		}

		public void SelectFilter(string choice)
		{
			_dropdown.SetSelected(choice);
		}

		public void ClearItems()
		{
			_list.Clear();
		}

		public int SelectedIdx
		{
			get => _list.SelectedIdx;
			set => _list.SelectedIdx = value;
		}

		public void SetSelectedItem(IListItem item)
		{
			_list.SetSelected(item);
		}

		public void ClearSelection()
		{
			_list.ClearSelection();
		}

		public void RefreshFilters()
		{
			_list.RefreshFilter();
		}

		public event SelectionChangedHandler evSelectionChanged
		{
			add => _list.evSelectionChanged += value;
			remove => _list.evSelectionChanged -= value;
		}

		public IListItem Selected => _list.Selected;
	}
}
