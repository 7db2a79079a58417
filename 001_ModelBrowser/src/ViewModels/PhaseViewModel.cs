/*
 * Backs a selectable list of PhaseItem entries: it exposes the given collection and, at
 * construction, selects the item whose Id equals selectedId or, failing that, the first item.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ModelBrowser.DataModels;

namespace ModelBrowser.ViewModels
{
    public class PhaseViewModel : ViewModelBase
    {
        private ObservableCollection<PhaseItem> _phaseCollection;
        private PhaseItem _selectedItem;

        public ObservableCollection<PhaseItem> PhaseCollection
        {
            get { return _phaseCollection; }
            set { if (value != _phaseCollection) { _phaseCollection = value; OnPropertyChanged("PhaseCollection"); } }
        }

        public PhaseItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                // Unguarded, so assigning the current item again still notifies.
                OnPropertyChanged("SelectedItem");
            }
        }

        public PhaseViewModel(ObservableCollection<PhaseItem> _data, int selectedId = -1)
        {
            _phaseCollection = _data;
            PhaseCollection = _phaseCollection;

            foreach (var item in _data)
            {
                if (item.Id == selectedId)
                {
                    // First match wins; later items with the same Id are ignored.
                    SelectedItem = item;
                    break;
                }
            }
            if (SelectedItem == null)
            {
                // Covers the default selectedId of -1 when no item carries that Id; an empty
                // collection throws here.
                SelectedItem = _data.First();
            }
        }
    }
}
