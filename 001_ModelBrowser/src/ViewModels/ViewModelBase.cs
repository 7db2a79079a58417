/*
 * Base for the view models: OnPropertyChanged raises PropertyChanged for bindings, taking the
 * caller's member name when no name is passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ModelBrowser.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
