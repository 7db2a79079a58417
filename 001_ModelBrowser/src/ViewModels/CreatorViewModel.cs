/*
 * Backs a selectable list of CreatorItem entries: it keeps the supplied collection, notes whether
 * it holds more than one entry, and picks an initial selection. The constructor takes the first
 * item whose Id equals selectedId, or else the collection's first item, and setters raise
 * PropertyChanged so bound controls update.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ModelBrowser.DataModels;

namespace ModelBrowser.ViewModels
{
    public class CreatorViewModel : ViewModelBase
    {
        private bool _docIsWorkshared;
        private ObservableCollection<CreatorItem> _creatorCollection;
        private CreatorItem _selectedItem;

        public bool DocIsWorkshared
        {
            get { return _docIsWorkshared; }
            set
            {
                if (value != _docIsWorkshared)
                {
                    _docIsWorkshared = value; OnPropertyChanged("DocIsWorkshared");
                }
            }
        }
        public ObservableCollection<CreatorItem> CreatorCollection
        {
            get { return _creatorCollection; }
            set { if (value != _creatorCollection) { _creatorCollection = value; OnPropertyChanged("CreatorCollection"); } }
        }
        public CreatorItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Raises PropertyChanged on every assignment, even when the same item is set
                // again, unlike the guarded setters above.
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public CreatorViewModel(ObservableCollection<CreatorItem> _data, int selectedId = -1)
        {
            // True only for two or more entries; a single entry gives false.
            DocIsWorkshared = _data.Count > 1;

            _creatorCollection = _data;
            // The field already holds this reference, so the setter sees no change and raises
            // nothing.
            CreatorCollection = _creatorCollection;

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
                // First throws InvalidOperationException on an empty collection.
                SelectedItem = _data.First();
            }
        }
    }
}
