/*
 * Holds the editor list and the editor currently chosen, and raises notifications for the
 * workshared flag and the selection. The constructor treats more than one editor as a workshared
 * document. It selects the editor whose Id equals selectedId, or the first editor if none matches.
 */
namespace ModelBrowser.ViewModels
{
    using ModelBrowser.DataModels;
    using System.Collections.ObjectModel;
    using System.Linq;
    using static a.af;

    public class EditorViewModel : NotifyPropertyChangedBase
    {
        private bool _docIsWorkshared;
        private ObservableCollection<EditorItem> _editorCollection;
        private EditorItem _selectedItem;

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

        public ObservableCollection<EditorItem> EditorCollection
        {
            set
            {
                if (value == _editorCollection) return;
                _editorCollection = value;
            }
            get
            {
                return _editorCollection;
            }
        }

        public EditorItem SelectedItem
        {
            set
            {
                _selectedItem = value;
                // Raises a notification on every assignment, including a repeat of the current
                // item.
                this.OnPropertyChanged(퐩퐄());
            }
            get
            {
                return _selectedItem;
            }
        }

        public EditorViewModel(ObservableCollection<EditorItem> _data, int selectedId = -1)
        {
            // Two or more editors give true and one editor gives false; the setter notifies only
            // when the value changes from the default false.
            DocIsWorkshared = _data.Count > 1;
            _editorCollection = _data;
            // The field already equals _data, so this call returns early without effect.
            EditorCollection = _editorCollection;

            foreach(EditorItem editor in _data)
            {
                if (editor.Id != selectedId) continue;
                SelectedItem = editor;
                break;
            }

            // Falls back to the first editor, for example when selectedId keeps its default of -1;
            // an empty collection makes First throw.
            if (SelectedItem is null)
                SelectedItem = _data.First();
        }
    }
}
