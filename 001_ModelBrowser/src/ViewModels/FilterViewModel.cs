/*
 * Backs a Name-sorted selectable list of FilterItem entries, flagging when there is more than one
 * entry and choosing the initial selection from the unsorted input.
 */
using ModelBrowser.DataModels;
using System.Collections.ObjectModel;
using System.Linq;

namespace ModelBrowser.ViewModels
{
    public class FilterViewModel : ViewModelBase
    {
        private bool _docHasFilters;
        private ObservableCollection<FilterItem> _filterCollection;
        private FilterItem _selectedItem;

        public bool DocHasFilters
        {
            get { return _docHasFilters; }
            set
            {
                if (value != _docHasFilters)
                {
                    _docHasFilters = value; OnPropertyChanged("DocHasFilters");
                }
            }
        }
        public ObservableCollection<FilterItem> FilterCollection
        {
            get { return _filterCollection; }
            set { if (value != _filterCollection) { _filterCollection = value; OnPropertyChanged("FilterCollection"); } }
        }

        public FilterItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public FilterViewModel(ObservableCollection<FilterItem> _data, int selectedId = -1)
        {
            DocHasFilters = _data.Count > 1;

            // OrderBy is stable, so items with equal names keep their input order; the input
            // collection itself stays unsorted.
            _filterCollection = new ObservableCollection<FilterItem>(_data.OrderBy(o => o.Name).ToList());
            FilterCollection = _filterCollection;

            // The lookup walks the input order, so with duplicate Ids the first in input order
            // wins, not the first by Name.
            foreach (var item in _data)
            {
                if (item.Id == selectedId) 
                    {
                        SelectedItem = item; 
                        break; 
                    }
            }
            if (SelectedItem == null)
            {
                // The fallback is the input's first item, which need not be the alphabetically
                // first one shown; an empty input throws.
                SelectedItem = _data.First();
            }
        }
    }
}
