/*
 * Serves a tree of ElemNode items along with document flags, a window width and a pending-refresh
 * flag. Each of these setters notifies listeners only when the value changes. The tree collection
 * is fixed at construction, but its nodes can change. The selected node is not stored anywhere; it
 * is found on each read by a recursive depth-first search over the tree.
 */
namespace ModelBrowser.ViewModels
{
    using ModelBrowser.DataModels;
    using System.Collections.ObjectModel;
    using static a.af;

    public class ElementTreeViewModel : NotifyPropertyChangedBase
    {
        private int _windowWidth;
        private bool _docIsWorkshared;
        private bool _docHasOptions;
        private bool _docHasFilters;
        private bool _pendingRefresh;

        /// <summary>
        /// Readonly with no setter, so the collection instance given to the constructor stays the
        /// one bound for the lifetime of the view model.
        /// </summary>
        private readonly ObservableCollection<ElemNode> _elemCollection;

        public int WindowWidth
        {
            get
            {
                return _windowWidth;
            }

            set
            {
                if (value == _windowWidth) return;
                _windowWidth = value;
                this.OnPropertyChanged(퐩폵());
            }
        }

        public bool DocIsWorkshared
        {
            get
            {
                return _docIsWorkshared;
            }

            set
            {
                if (value == _docIsWorkshared) return;
                _docIsWorkshared = value;
                this.OnPropertyChanged(퐩퐯());
            }
        }

        public bool DocHasOptions
        {
            get
            {
                return _docHasOptions;
            }

            set
            {
                if (value == _docHasOptions) return;
                _docHasOptions = value;
                this.OnPropertyChanged(퐩푊());
            }
        }

        public bool DocHasFilters
        {
            get
            {
                return _docHasFilters;
            }

            set
            {
                if (value == _docHasFilters) return;
                _docHasFilters = value;
                this.OnPropertyChanged(퐩퐹());
            }
        }

        public bool PendingRefresh
        {
            get
            {
                return _pendingRefresh;
            }

            set
            {
                if (value == _pendingRefresh) return;
                _pendingRefresh = value;
                this.OnPropertyChanged(퐩푀());
            }
        }

        public ElemNode SelectedTreeItem
        {
            get
            {
                // Each read walks the tree again and raises no notification of its own. A bound
                // view therefore sees a new selection only when it reads this property again.
                return FindSelectedElemNode(ElemCollection);
            }
        }

        public ObservableCollection<ElemNode> ElemCollection
        {
            get
            {
                return _elemCollection;
            }
        }

        public ElementTreeViewModel(ObservableCollection<ElemNode> _elemData)
        {
            _elemCollection = _elemData;
            // The three flags are copied from App.퐄, App.푆 and App.푗 once, at construction.
            DocIsWorkshared = App.퐄;
            DocHasOptions = App.푆;
            DocHasFilters = App.푗;
            // Starts at 420; a later assignment of 420 raises no notification.
            WindowWidth = 420;
        }

        /// <summary>
        /// Searches depth first, checking a node before its children. For roots A (children B and
        /// C) and D, the order is A, B, C, D, so a selected C is returned ahead of a selected D.
        /// Returns null when nothing is selected or the collection is empty.
        /// </summary>
        public static ElemNode FindSelectedElemNode(ObservableCollection<ElemNode> items)
        {
            foreach (ElemNode item in items)
            {
                if (item.IsSelected) return item;
                // Only nodes with children are searched further. A null result from a subtree lets
                // the loop go on to the next sibling instead of ending the search.
                if (item.Children.Count > 0)
                {
                    ElemNode result = FindSelectedElemNode(item.Children);
                    if (result != null) return result;
                }
            }
            return null;
        }
    }
}
