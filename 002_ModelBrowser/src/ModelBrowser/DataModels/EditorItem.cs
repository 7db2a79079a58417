/*
 * Holds an integer id and name together with a selection flag for an editor entry. PropertyChanged
 * is raised only from IsSelected; Id and Name are plain stored values that notify no one when they
 * are set.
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
            set
            {
                _id = value;
            }
            get
            {
                return _id;
            }
        }
        public string Name
        {
            set
            {
                _name = value;
            }
            get
            {
                return _name;
            }
        }

        public bool IsSelected
        {
            set
            {
                // Repeating the current value raises nothing, so a selection toggle reaches
                // subscribers once per actual change.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
            get
            {
                return _isSelected;
            }

        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when at least one handler is attached. With no argument, the
        /// compiler supplies the caller's member name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberNameAttribute] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
