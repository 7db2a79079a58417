/*
 * Holds an id, a name and a selection flag for one list item that UI elements can bind to. Only
 * IsSelected raises PropertyChanged, so bound controls track selection changes but not later edits
 * to Id or Name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ModelBrowser.DataModels
{
    public class EditorItem : INotifyPropertyChanged
    {
        private int _id;
        private string _name;
        public bool _isSelected;

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Equal values are skipped so no redundant event fires; for example, setting true
                // on an item that is already selected raises nothing.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
