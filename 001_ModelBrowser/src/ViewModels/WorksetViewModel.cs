/*
 * Backs a selectable list of WorksetItem entries: it keeps the given collection, flags whether it
 * has more than one entry, and selects the item matching selectedId or else the first item.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ModelBrowser.DataModels;

namespace ModelBrowser.ViewModels
{
    public class WorksetViewModel : ViewModelBase
    {
        private bool _docIsWorkshared;
        private ObservableCollection<WorksetItem> _worksetCollection;
        private WorksetItem _selectedItem;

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
        public ObservableCollection<WorksetItem> WorksetCollection
        {
            get { return _worksetCollection; }
            set { if (value != _worksetCollection) { _worksetCollection = value; OnPropertyChanged("WorksetCollection"); } }
        }
        public WorksetItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public WorksetViewModel(ObservableCollection<WorksetItem> _data, int selectedId = -1)
        {
            // Writes the field directly, so no PropertyChanged is raised; no handler can be
            // attached during construction anyway. Two or more entries give true.
            _docIsWorkshared = _data.Count > 1;

            _worksetCollection = _data;
            // The field already holds this reference, so the setter raises nothing.
            WorksetCollection = _worksetCollection;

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
                // Reached when selectedId matches no Id; an empty collection makes First throw
                // InvalidOperationException.
                SelectedItem = _data.First();
            }
        }
    }
}
