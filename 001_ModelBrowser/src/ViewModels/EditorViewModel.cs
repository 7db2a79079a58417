/*
 * Backs a selectable list of EditorItem entries with the same pattern as the other selection view
 * models: it keeps the given collection, flags whether it holds more than one entry, and selects
 * the item matching selectedId or else the first one.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ModelBrowser.DataModels;

namespace ModelBrowser.ViewModels
{
    public class EditorViewModel : ViewModelBase
    {
        private bool _docIsWorkshared;
        private ObservableCollection<EditorItem> _editorCollection;
        private EditorItem _selectedItem;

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
        public ObservableCollection<EditorItem> EditorCollection
        {
            get { return _editorCollection; }
            set { if (value != _editorCollection) { _editorCollection = value; OnPropertyChanged("EditorCollection"); } }
        }
        public EditorItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Raises PropertyChanged on every assignment, even when the same item is set
                // again.
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public EditorViewModel(ObservableCollection<EditorItem> _data, int selectedId = -1)
        {
            // Two or more entries make this true.
            DocIsWorkshared = _data.Count > 1;

            _editorCollection = _data;
            EditorCollection = _editorCollection;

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
                // An empty collection makes First throw InvalidOperationException.
                SelectedItem = _data.First();
            }
        }
    }
}
