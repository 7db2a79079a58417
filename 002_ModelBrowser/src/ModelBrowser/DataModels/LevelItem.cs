/*
 * Holds one selectable level with an id, a name and an elevation for binding; IsSelected alone
 * raises PropertyChanged, and only when its value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ModelBrowser.DataModels
{
    public class LevelItem : INotifyPropertyChanged
    {
        private int _id;
        private string _name;
        private double _elevation;
        public bool _isSelected;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Stored as given, with no unit conversion or change notification.
        /// </summary>
        public double Elevation
        {
            get { return _elevation; }
            set { _elevation = value; }
        }

        /// <summary>
        /// Setting the current value again raises nothing, so listeners see each real toggle once;
        /// writing the public _isSelected directly skips notification.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged();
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
