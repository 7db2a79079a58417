/*
 * Holds a name-sorted copy of the filter list and the filter currently chosen, and raises
 * notifications for the filters flag, the list and the selection. The flag is true when more than
 * one filter is passed in. The selection is looked up by Id in the unsorted input, which holds the
 * same instances as the sorted copy.
 */
namespace ModelBrowser.ViewModels
{
    using ModelBrowser.DataModels;
    using System.Collections.ObjectModel;
    using System.Linq;
    using static a.af;

    public class FilterViewModel : NotifyPropertyChangedBase
    {
        private bool _docHasFilters;  
        private ObservableCollection<FilterItem> _filterCollection;
        private FilterItem _selectedItem;

        public bool DocHasFilters
        {
            set
            {
                if (value == _docHasFilters) return;
                _docHasFilters = value;
                this.OnPropertyChanged(퐩퐹());
            }
            get
            {
                return _docHasFilters;
            }
        }

        public ObservableCollection<FilterItem> FilterCollection
        {
            set
            {
                if (value == _filterCollection) return;
                _filterCollection = value;
                this.OnPropertyChanged(퐩퐦());
            }
            get
            {
                return _filterCollection;
            }
        }

        public FilterItem SelectedItem
        {
            set
            {
                _selectedItem = value;
                this.OnPropertyChanged(퐩퐄());
            }
            get
            {
                return _selectedItem;
            }
        }

        public FilterViewModel(ObservableCollection<FilterItem> _data, int selectedId = -1)
        {
            DocHasFilters = _data.Count > 1;
            // This builds a new collection sorted by Name, so later changes to _data do not show
            // up in FilterCollection. For example, inputs "Walls" and "Doors" appear as "Doors",
            // "Walls".
            _filterCollection = new ObservableCollection<FilterItem>(_data.OrderBy(o => o.Name).ToList());
            // The field already holds the sorted copy, so the setter returns before notifying.
            FilterCollection = _filterCollection;

            // The search runs over _data in its original order; since FilterItem is compared with
            // null, it is a reference type and the found item is also an element of the sorted
            // copy.
            foreach (FilterItem filter in _data)
            {
                if (filter.Id != selectedId) continue;
                SelectedItem = filter;
                break;
            }

            // The fallback is the first item in the original order of _data, which need not be the
            // first by name. An empty input makes First throw.
            if (SelectedItem is null)
                SelectedItem = _data.First();
        }
    }
}
