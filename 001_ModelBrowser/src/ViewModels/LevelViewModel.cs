/*
 * Backs a selectable list of LevelItem entries with no availability flag: it keeps the given
 * collection and selects the first item whose Id equals selectedId, falling back to the
 * collection's first item.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ModelBrowser.DataModels;

namespace ModelBrowser.ViewModels
{
    public class LevelViewModel : ViewModelBase
    {
        private ObservableCollection<LevelItem> _levelCollection;
        private LevelItem _selectedItem;

        public ObservableCollection<LevelItem> LevelCollection
        {
            get { return _levelCollection; }
            set { if (value != _levelCollection) { _levelCollection = value; OnPropertyChanged("LevelCollection"); } }
        }

        public LevelItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Notifies on every assignment, including repeats of the same item.
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public LevelViewModel(ObservableCollection<LevelItem> _data, int selectedId = -1)
        {
            _levelCollection = _data;
            // This is the same reference as the field just set, so no PropertyChanged is raised.
            LevelCollection = _levelCollection;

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
                // Throws InvalidOperationException when the collection is empty.
                SelectedItem = _data.First();
            }
        }
    }
}
