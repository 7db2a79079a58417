/*
 * Holds the design option list and the option currently chosen, and raises notifications for the
 * options flag, the list and the selection. Unlike the creator and editor view models, the flag
 * does not come from the list size. The constructor stores the list, then selects the option whose
 * Id equals selectedId, or the first option when no Id matches.
 */
namespace ModelBrowser.ViewModels
{
    using ModelBrowser.DataModels;
    using System.Collections.ObjectModel;
    using System.Linq;
    using static a.af;

    public class DesignOptionViewModel : NotifyPropertyChangedBase
    {
        private bool _docHasDesignOptions;
        private ObservableCollection<DesignOptionItem> _optionCollection;
        private DesignOptionItem _selectedItem;

        public bool DocHasDesignOptions
        {
            set
            {
                if (value == _docHasDesignOptions) return;
                _docHasDesignOptions = value;
                this.OnPropertyChanged(퐩푆());
            }
            get
            {
                return _docHasDesignOptions;
            }
        }

        public ObservableCollection<DesignOptionItem> OptionCollection
        {
            set
            {
                if (value == _optionCollection) return;
                _optionCollection = value;
                // This setter notifies listeners when a different collection is assigned, which
                // the creator, editor and workset collection setters do not do.
                this.OnPropertyChanged(퐩푗());
            }
            get
            {
                return _optionCollection;
            }
        }

        public DesignOptionItem SelectedItem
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

        public DesignOptionViewModel(ObservableCollection<DesignOptionItem> _data, int selectedId = -1)
        {
            // The flag is copied from App.푆, so a one-item list can still report that design
            // options exist.
            DocHasDesignOptions = App.푆;
            _optionCollection = _data;
            // Because the field was just set to _data, this assignment returns at the equality
            // check and raises no notification.
            OptionCollection = _optionCollection;

            foreach (DesignOptionItem option in _data)
            {
                if (option.Id != selectedId) continue;
                SelectedItem = option;
                break;
            }

            // An empty _data makes First throw InvalidOperationException.
            if (SelectedItem is null)
                SelectedItem = _data.First();
        }
    }
}
