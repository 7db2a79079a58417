/*
 * Holds the workset list and the workset currently chosen, and raises notifications for the
 * workshared flag and the selection. The constructor sets the flag from the list size and stores
 * the list. It then selects the workset whose Id equals selectedId, or the first workset if none
 * matches.
 */
namespace ModelBrowser.ViewModels
{
    using ModelBrowser.DataModels;
    using System.Collections.ObjectModel;
    using System.Linq;
    using static a.af;

    public class WorksetViewModel : NotifyPropertyChangedBase
    {
        private bool _docIsWorkshared;
        private ObservableCollection<WorksetItem> _worksetCollection;
        private WorksetItem _selectedItem;

        public bool DocIsWorkshared
        {
            set
            {
                if (value == _docIsWorkshared) return;
                _docIsWorkshared = value;
                this.OnPropertyChanged(퐩퐯());
            }
            get
            {
                return _docIsWorkshared;
            }
        }

        public ObservableCollection<WorksetItem> WorksetCollection
        {
            set
            {
                if (value == _worksetCollection) return;
                _worksetCollection = value;
            }
            get
            {
                return _worksetCollection;
            }
        }

        public WorksetItem SelectedItem
        {
            set
            {
                _selectedItem = value;
                // Notifies on every assignment, even when the same workset is set again.
                this.OnPropertyChanged(퐩퐄());
            }
            get
            {
                return _selectedItem;
            }
        }

        public WorksetViewModel(ObservableCollection<WorksetItem> _data, int selectedId = -1)
        {
            // This writes the field directly, so no notification is raised for the flag during
            // construction. Two or more worksets give true.
            _docIsWorkshared = _data.Count > 1;
            _worksetCollection = _data;
            // The field already holds _data, so the setter returns at its equality check.
            WorksetCollection = _worksetCollection;

            foreach (WorksetItem workset in _data)
            {
                if (workset.Id != selectedId) continue;
                SelectedItem = workset;
                break;
            }

            // When no Id matches, the first workset is selected; an empty collection makes First
            // throw InvalidOperationException.
            if (SelectedItem is null)
                SelectedItem = _data.First();
        }
    }
}
