/*
 * Holds the phase list and the phase currently chosen, and raises notifications for both. The
 * constructor stores the list, then selects the phase whose Id equals selectedId. If no Id
 * matches, it selects the first phase instead.
 */
namespace ModelBrowser.ViewModels
{
    using ModelBrowser.DataModels;
    using System.Collections.ObjectModel;
    using System.Linq;
    using static a.af;

    public class PhaseViewModel : NotifyPropertyChangedBase
    {
        private ObservableCollection<PhaseItem> _phaseCollection;
        private PhaseItem _selectedItem;

        public ObservableCollection<PhaseItem> PhaseCollection
        {
            set
            {
                if (value == _phaseCollection) return;
                _phaseCollection = value;
                this.OnPropertyChanged(퐩푄());
            }
            get
            {
                return _phaseCollection;
            }
        }

        public PhaseItem SelectedItem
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

        public PhaseViewModel(ObservableCollection<PhaseItem> _data, int selectedId = -1)
        {
            _phaseCollection = _data;
            // The setter sees the reference already stored in the field and returns without
            // notifying.
            PhaseCollection = _phaseCollection;

            foreach (PhaseItem phase in _data)
            {
                // Only the first phase with a matching Id is selected; the break skips any later
                // duplicate.
                if (phase.Id != selectedId) continue;
                SelectedItem = phase;
                break;
            }

            // With the default selectedId of -1 and no phase of that Id, the first phase is
            // chosen; empty input makes First throw.
            if (SelectedItem is null)
                SelectedItem = _data.First();
        }
    }
}
