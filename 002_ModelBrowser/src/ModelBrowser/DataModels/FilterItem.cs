/*
 * Holds one selectable filter entry with an id, a name and a list of category ids; only IsSelected
 * raises PropertyChanged, so bound views see later changes to the other properties only when they
 * read them again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ModelBrowser.DataModels
{
    public class FilterItem: INotifyPropertyChanged
    {
        private int _id;
        private string _name;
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

        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public List<int> CategoryIds {  get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

}
