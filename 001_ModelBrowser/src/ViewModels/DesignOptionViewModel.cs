/*
 * Backs a selectable list of DesignOptionItem entries; the availability flag comes from
 * App.ActiveDocHasOptions rather than from the list size, and the initial selection is the first
 * item whose Id equals selectedId, or else the list's first item.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ModelBrowser.DataModels;

namespace ModelBrowser.ViewModels
{
    public class DesignOptionViewModel : ViewModelBase
    {
        private bool _docHasDesignOptions;
        private ObservableCollection<DesignOptionItem> _optionCollection;
        private DesignOptionItem _selectedItem;

        public bool DocHasDesignOptions
        {
            get { return _docHasDesignOptions; }
            set
            {
                if (value != _docHasDesignOptions)
                {
                    _docHasDesignOptions = value; OnPropertyChanged("DocHasDesignOptions");
                }
            }
        }
        public ObservableCollection<DesignOptionItem> OptionCollection
        {
            get { return _optionCollection; }
            set { if (value != _optionCollection) { _optionCollection = value; OnPropertyChanged("OptionCollection"); } }
        }

        public DesignOptionItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public DesignOptionViewModel(ObservableCollection<DesignOptionItem> _data, int selectedId = -1)
        {
            // Read once at construction; this class never re-reads App.ActiveDocHasOptions
            // afterwards.
            DocHasDesignOptions = App.ActiveDocHasOptions;

            _optionCollection = _data;
            // Because the field is set first, this setter finds the same reference and raises no
            // PropertyChanged.
            OptionCollection = _optionCollection;

            foreach (var item in _data)
            {
                if (item.Id == selectedId)
                {
                    // The break keeps the first match when several items share the Id.
                    SelectedItem = item;
                    break;
                }
            }
            if (SelectedItem == null)
            {
                // Fallback for the default or an unmatched selectedId; it throws
                // InvalidOperationException if the list is empty.
                SelectedItem = _data.First();
            }
        }
    }
}
