/*
 * Holds the state behind an element tree view: the ElemNode collection passed in, flags copied
 * from App at construction for worksharing, design options and filters, a width and a
 * pending-refresh flag. The collection reference is fixed, so the tree changes only through edits
 * to that same ObservableCollection. Each flag setter raises PropertyChanged only when the value
 * actually changes.
 */
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using ModelBrowser.DataModels;

namespace ModelBrowser.ViewModels
{
    public class ElementTreeViewModel : ViewModelBase
    {
        private int _windowWidth;
        private bool _docIsWorkshared;
        private bool _docHasOptions;
        private bool _docHasFilters;
        private bool _pendingRefresh;
        private readonly ObservableCollection<ElemNode> _elemCollection;

        public int WindowWidth
        {
            get { return _windowWidth; }
            set
            {
                if (value != _windowWidth)
                {
                    _windowWidth = value; OnPropertyChanged("WindowWidth");
                }
            }
        }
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
        public bool DocHasOptions
        {
            get { return _docHasOptions; }
            set
            {
                if (value != _docHasOptions)
                {
                    _docHasOptions = value; OnPropertyChanged("DocHasOptions");
                }
            }
        }
        public bool DocHasFilters
        {
            get { return _docHasFilters; }
            set
            {
                if (value != _docHasFilters)
                {
                    _docHasFilters = value; OnPropertyChanged("DocHasFilters");
                }
            }
        }
        public bool PendingRefresh
        {
            get { return _pendingRefresh; }
            set
            {
                if (value != _pendingRefresh)
                {
                    _pendingRefresh = value; OnPropertyChanged("PendingRefresh");
                }
            }
        }
        /// <summary>
        /// This value is computed on every read by searching the tree. The class never raises
        /// PropertyChanged for it, so bindings are not told of selection changes through this
        /// property.
        /// </summary>
        public ElemNode SelectedTreeItem
        {
            get
            {
                return FindSelectedElemNode(ElemCollection);
            }
        }
        public ObservableCollection<ElemNode> ElemCollection 
        { 
            get { return _elemCollection; }
        }
        public ElementTreeViewModel(ObservableCollection<ElemNode> _elemData)
        {
            _elemCollection = _elemData;

            DocIsWorkshared = App.ActiveDocIsWorkshared;
            DocHasOptions = App.ActiveDocHasOptions;
            DocHasFilters = App.ActiveDocHasFilters;
            
            WindowWidth = 420;
        }

        /// <summary>
        /// A pre-order, depth-first search that returns the first node with IsSelected set. A node
        /// is checked before its children, so if a parent and its child are both selected the
        /// parent wins. It returns null for an empty tree or when nothing is selected.
        /// </summary>
        public static ElemNode FindSelectedElemNode(ObservableCollection<ElemNode> items)
        {
            foreach (ElemNode item in items)
            {
                if (item.IsSelected)
                {
                    return item;
                }
                // Every node reached must have non-null Children, since Count is read before any
                // recursion.
                if (item.Children.Count > 0)
                {
                    var result = FindSelectedElemNode(item.Children);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }
    }
}
