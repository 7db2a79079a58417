/*
 * Holds the level list and the level currently chosen, and raises notifications for both. The
 * constructor stores the list, then selects the level whose Id equals selectedId. If no Id
 * matches, it takes the first level instead.
 */
namespace ModelBrowser.ViewModels
{
    using ModelBrowser.DataModels;
    using System.Collections.ObjectModel;
    using System.Linq;
    using static a.af;

    public class LevelViewModel : NotifyPropertyChangedBase
    {
        private ObservableCollection<LevelItem> _levelCollection;
        private LevelItem _selectedItem;

        public ObservableCollection<LevelItem> LevelCollection
        {
            set
            {
                if (value == _levelCollection) return;
                _levelCollection = value;
                this.OnPropertyChanged(퐩푞());
            }
            get
            {
                return _levelCollection;
            }
        }

        public LevelItem SelectedItem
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

        public LevelViewModel(ObservableCollection<LevelItem> _data, int selectedId = -1)
        {
            _levelCollection = _data;
            // Assigning the same reference that the field already holds returns early, so no
            // notification is raised here.
            LevelCollection = _levelCollection;

            foreach (LevelItem level in _data)
            {
                // The first level with a matching Id wins, and the loop stops there; later
                // duplicates are ignored.
                if (level.Id != selectedId) continue;
                SelectedItem = level;
                break;
            }

            // An empty collection makes First throw InvalidOperationException.
            if (SelectedItem is null)
                SelectedItem = _data.First();
        }
    }
}
