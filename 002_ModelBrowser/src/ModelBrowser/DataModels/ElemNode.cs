/*
 * Holds one node of a checkable tree and raises PropertyChanged so bound views follow its name,
 * expansion, selection, visibility, count and tri-state check. Count is recomputed from the
 * subtree on every read: visible nodes whose Type equals Constants.F() count as one, and other
 * nodes sum their visible children. Checking a node pushes the value down to children that still
 * count something, then climbs the _parent links so each ancestor becomes true, false, or null
 * when its counted children disagree. While App.showAll is true, check changes are stored without
 * this propagation and visibility changes are not announced.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace ModelBrowser.DataModels
{
    public class ElemNode : INotifyPropertyChanged
    {

        public int Id { get; set; }   
        public int PhaseId { get; set; } = -1;
        public int LevelId { get; set; } = -1;
        public int WorksetId { get; set; } = -1;
        public int OptionId { get; set; } = -1;
        public int CreatorId { get; set; } = -1;
        public int EditorId { get; set; } = -1;
        
        public string Type { get; set; }
        public int ParentId { get; set; }
        /// <summary>
        /// This class never assigns it, so whoever builds the tree must set it for counts and check
        /// states to reach ancestors.
        /// </summary>
        public ElemNode _parent { get; set; }


        public bool IsView { get; set; } = false;
        public bool IsModel { get; set; }

        /// <summary>
        /// Name of the element
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged();
                }
            }
        }

        public int Count
        {
            // The getter ignores _count and walks the whole subtree on each read, so _count only
            // decides whether a set raises PropertyChanged.
            get { return LoadCount(this, 0); }
            set
            {
                if (value != _count)
                {
                    _count = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Children collection of the element
        /// </summary>
        public ObservableCollection<ElemNode> Children
        {
            get { return _children; }
            set
            {
                if (value != _children)
                {
                    _children = value;
                }
            }
        }


        /// <summary>
        /// Is the element expanded?
        /// </summary>
        public bool IsExpanded
        {
            get { return _expanded; }
            set
            {
                if (value != _expanded)
                {
                    _expanded = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Is the element selected?
        /// </summary>
        public bool IsSelected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged();
                    // Selecting a node clears App.DataManager.IsSelected when a manager exists;
                    // deselecting leaves it alone.
                    if (_selected && App.DataManager != null)
                    {
                        App.DataManager.IsSelected = false;
                    }

                }
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible != value)
                {
                    // The value is always stored, but the change is announced only while
                    // App.showAll is false.
                    _visible = value;
                    if (!App.showAll)
                    {
                        OnPropertyChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Is the element checked?
        /// </summary>
        public bool? IsChecked
        {
            get { return _checked; }
            set
            {
                if (value == _checked)
                    return;

                if (App.showAll)
                {
                    _checked = value;
                    OnPropertyChanged();
                }
                else
                {
                    // Children and ancestors are updated first, then App.Control learns of this
                    // node; a null result reports to neither OnChecked nor OnUnchecked, and
                    // ancestors changed along the way are not reported.
                    SetIsChecked(value, true, true);
                    if (App.Control != null)
                    {
                        if (IsChecked == true)
                        {
                            App.Control.OnChecked = this;
                        }
                        if (IsChecked == false)
                        {
                            App.Control.OnUnchecked = this;
                        }
                    }
                }
            }
        }

        public static void LoadCount()
        {
        }

        /// <summary>
        /// Update count of children
        /// </summary>
        /// <param name="node"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int LoadCount(ElemNode node, int count = 0)
        {
            // A node of this type counts only itself, 1 when visible and 0 when hidden.
            if (node.Type == Constants.F())
            {
                return node.Visible ? 1 : 0;
            }
            // Example: a visible F-type child, a hidden F-type child and a visible other child
            // holding two visible F-type nodes give 1 + 0 + 2 = 3; the count argument is only the
            // starting total.
            foreach (var child in node.Children)
            {
                if (!child.Visible)
                {
                    continue;
                }
                if (child.Type == Constants.F())
                {
                    count++;
                }
                else
                {
                    count += LoadCount(child, 0);
                }
            }
            return count;
        }

        /// <summary>
        /// Load count and check the children of parents
        /// </summary>
        /// <param name="node"></param>
        public static void LoadCount(ElemNode node)
        {
            // Setting Count raises PropertyChanged only when the total differs from _count; the
            // call then repeats for each ancestor up to the root.
            node.Count = LoadCount(node, 0);

            if (node._parent != null)
            {
                LoadCount(node._parent);
            }
        }

        /// <summary>
        /// Set all check boxes when user click the parent check box
        /// </summary>
        /// <param name="isChecked"></param>
        /// <param name="recurseChildren"></param>
        /// <param name="recurseParent"></param>
        private void SetIsChecked(bool? isChecked, bool recurseChildren, bool recurseParent)
        {
            _checked = isChecked;

            // A null value is never pushed down, so choosing the mixed state leaves children as
            // they are.
            if (recurseChildren && IsChecked.HasValue)
            {
                foreach (ElemNode child in Children)
                {
                    // Children that count nothing, such as hidden F-type nodes or branches with no
                    // visible F-type descendants, keep their state.
                    if (child.Count == 0) { continue; }

                    // recurseParent is false here so ancestors are recomputed once, from the top
                    // call, after the whole subtree is set.
                    child.SetIsChecked(IsChecked, true, false);
                }
            }

            // The one-argument call resolves to the overload without findCount, since C# prefers
            // the candidate needing no default arguments; it climbs through SetIsChecked until a
            // node has no _parent.
            if (recurseParent && _parent != null)
                CheckParentIsChecked(_parent);

            // The name is passed because CallerMemberName would otherwise give SetIsChecked; it
            // fires after children and ancestors are updated.
            OnPropertyChanged(nameof(IsChecked));
        }

        /// <summary>
        /// Check parent checkboxes when user select the checkbox of child
        /// </summary>
        /// <param name="parent"></param>
        public static void CheckParentIsChecked(ElemNode parent)
        {
            bool? b = null;
            bool isFirstItem = false;

            // The first counted child seeds the result; any later one that differs makes it null
            // and stops the loop, so true, true, false gives null and true, true gives true.
            for (int i = 0; i < parent.Children.Count; i++)
            {
                ElemNode child = parent.Children[i];

                if (child.Count == 0 || !child.Visible) { continue; }

                var childIsChecked = child.IsChecked;

                if (!isFirstItem)
                {
                    b = childIsChecked;
                    isFirstItem = true;
                    continue;
                }

                if (b != childIsChecked)
                {
                    b = null;
                    break;
                }
            }

            // With no visible child counted, the parent is unchecked, as in the other overload.
            parent.SetIsChecked(isFirstItem ? b : false, false, true);
        }

        /// <summary>
        /// Choose the parent checkbox by checking its children
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="findCount"></param>
        public static void CheckParentIsChecked(ElemNode parent, bool findCount = false)
        {
            bool? b = null;
            bool isFirstItem = false;

            foreach (ElemNode child in parent.Children)
            {
                if (child.Count == 0 || !child.Visible) { continue; }
                // Children whose Type equals Constants.C() get their own state rebuilt first, so
                // results form bottom-up; that inner call climbs no further because findCount is
                // false.
                if (child.Type == Constants.C()) CheckParentIsChecked(child, false);

                var childIsChecked = child.IsChecked;

                if (!isFirstItem)
                {
                    b = childIsChecked;
                    isFirstItem = true;
                    continue;
                }

                if (b != childIsChecked)
                {
                    b = null;
                    break;
                }
            }

            if (isFirstItem)
            {
                // Assigning through the IsChecked setter, unlike the other overload, pushes a
                // non-null value back into the children, recomputes ancestors and reports to
                // App.Control unless App.showAll is set.
                parent.IsChecked = b;
            }
            else
            {
                parent.IsChecked = false;
            }

            parent.Count = LoadCount(parent, 0);

            if (findCount)
            {
                // A hidden node becomes visible again when any direct child is visible; the call
                // then repeats for each ancestor, stopping at the root.
                if (!parent.Visible)
                {
                    foreach (ElemNode c in parent.Children)
                    {
                        if (c.Visible)
                        {
                            parent.Visible = true;
                            break;
                        }
                    }
                }

                if (parent._parent != null)
                {
                    CheckParentIsChecked(parent._parent, true);
                }
            }
        }



        #region Some variables
        private string _name;
        private int _count;
        /// <summary>
        /// Starts empty, so Children is non-null unless the setter is given null.
        /// </summary>
        public ObservableCollection<ElemNode> _children = new ObservableCollection<ElemNode>();
        public bool _expanded;
        public bool _visible = true;
        public bool? _checked = false;
        public bool _selected;
        #endregion

        public ElemNode() { }

        #region ElementProperty
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise PropertyChanged
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name when none is passed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
