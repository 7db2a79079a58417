/*
 * Holds the creator list and the creator currently chosen, and raises change notifications for the
 * workshared flag and the selection. The constructor sets the flag from the list size and stores
 * the list. It then picks the creator whose Id equals selectedId, or the first creator if none
 * matches.
 */
namespace ModelBrowser.ViewModels
{
    using ModelBrowser.DataModels;
    using System.Collections.ObjectModel;
    using System.Linq;
    using static a.af;

    public class CreatorViewModel : NotifyPropertyChangedBase
    {
        private bool _docIsWorkshared;
        private ObservableCollection<CreatorItem> _creatorCollection;
        private CreatorItem _selectedItem;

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

        public ObservableCollection<CreatorItem> CreatorCollection
        {
            set
            {
                if (value == _creatorCollection) return;
                _creatorCollection = value;
            }
            get
            {
                return _creatorCollection;
            }
        }

        public CreatorItem SelectedItem
        {
            set
            {
                // Unlike the flag, this setter raises a notification every time, even when the
                // same item is assigned again.
                _selectedItem = value;
                this.OnPropertyChanged(퐩퐄());
            }
            get
            {
                return _selectedItem;
            }
        }

        public CreatorViewModel(ObservableCollection<CreatorItem> _data, int selectedId = -1)
        {
            // More than one creator counts as workshared, so three items give true and a single
            // item gives false.
            DocIsWorkshared = _data.Count > 1;
            _creatorCollection = _data;
            // The field already holds _data, so the setter finds the same reference and returns
            // without doing anything.
            CreatorCollection = _creatorCollection;

            foreach (CreatorItem creator in _data)
            {
                if (creator.Id != selectedId) continue;
                SelectedItem = creator;
                break;
            }

            // No match happens with the default selectedId of -1 unless some item has that Id. In
            // that case the first item is selected, and an empty collection makes First throw
            // InvalidOperationException.
            if (SelectedItem is null)
                SelectedItem = _data.First();
        }
    }
}
