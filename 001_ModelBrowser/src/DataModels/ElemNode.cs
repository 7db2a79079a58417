using Autodesk.Revit.DB;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ModelBrowser.DataModels
{
    /// <summary>
    /// Tree node for the browser. A node whose Type is "Instance" counts as one element, and every
    /// other node counts the visible instances below it.
    /// </summary>
    public class ElemNode : INotifyPropertyChanged
    {
        public ElemNode() { }
        #region Properties
        public int Id { get; set; }
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged();
                }
            }
        }
        public string Type { get; set; }
        private int _count;
        public int Count
        {
            // The getter always recomputes from the children, so _count and the value passed to
            // the setter are never read back. Assigning Count only raises the change notice that
            // makes bindings re-read the getter.
            get => RecursiveCount(this);

            set
            {
                if (value != _count)
                {
                    _count = value;
                    OnPropertyChanged();
                }
            }
        }
        public int ParentId { get; set; }
        public int PhaseId { get; set; } = -1;
        public int LevelId { get; set; } = -1;
        public int WorksetId { get; set; } = -1;
        public int OptionId { get; set; } = -1;
        public int CreatorId { get; set; } = -1;
        public int EditorId { get; set; } = -1;
        public bool IsView { get; set; } = false;
        public ElemNode _parent { get; set; }
        
        public ObservableCollection<ElemNode> _children = new ObservableCollection<ElemNode>();
        public ObservableCollection<ElemNode> Children { 
        get => _children;
            
            set
            {
                if (value != _children)
                {
                    _children = value;
                }
            }
        }

        public bool IsModel { get; set; }

        public bool _isExpanded;
        public bool IsExpanded { get => _isExpanded; set { if (value != _isExpanded) { _isExpanded = value; OnPropertyChanged(); } } }
        public bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {                    
                    _isSelected = value;                    
                    OnPropertyChanged();

                    //deselect all other we save time from searching all
                    if (_isSelected && App.selectedNode != null && App.selectedNode != this)
                    {
                        App.selectedNode.IsSelected = false;
                    }
                }
            }
        }
        public bool _visible = true;
        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible = value;                    
                    // While App.filtering is set, the change notice is held back so bulk
                    // visibility changes do not refresh the view node by node.
                    if (App.filtering)
                        _visible = value;
                    else
                        OnPropertyChanged();
                }
            }
        }

        public bool? _isChecked = false;
        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                if (value == _isChecked)
                    return;

                // While App.filtering is set, only this node changes, with no cascade down or
                // roll-up and no LastChecked/LastUnchecked tracking.
                if (App.filtering)
                {
                    // Cascading not needed, since change is internal
                    _isChecked = value;
                    OnPropertyChanged();
                }

                else
                {
                    // A user change cascades down and rolls up before the last checked or
                    // unchecked node is recorded. A null value is recorded as neither.
                    SetIsChecked(value, true, true);

                    if (App.m_MyForm != null)
                    {
                        //UI operation is to check
                        if (IsChecked == true)
                        {
                            App.m_MyForm.LastCheckedNode = this;
                        }
                        //UI operaiton is to uncheck
                        if (IsChecked == false)
                        {
                            App.m_MyForm.LastUncheckedNode = this;
                        }
                    }                    
                } 
            }
        }

        public static void DeselectOthers()
        {
        }

        /// <summary>
        /// The result parameter is only an accumulator start. For example, a category with
        /// instances A (visible), B (hidden) and a visible subgroup holding two visible instances
        /// returns 1 + 2 = 3.
        /// </summary>
        public static int RecursiveCount(ElemNode node, int result = 0)
        {
            if (node.Type == "Instance") 
                return node.Visible ? 1 : 0;

            foreach (ElemNode child in node.Children)
            {
                if (!child.Visible) continue;

                if (child.Type == "Instance") result += 1;

                else result += RecursiveCount(child);
            }

            return result;
        }

        public static void VerifyCount(ElemNode parent)
        {
            // Walks up to the root, so every ancestor refreshes its count after a change below it.
            parent.Count = RecursiveCount(parent);
            if (parent._parent != null)
            {
                VerifyCount(parent._parent);
            }
        }
        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            _isChecked = value;

            //Cascade to children
            if (updateChildren && _isChecked.HasValue)
            {
                foreach (ElemNode child in Children)
                {
                    //We aren't too worried about visibility of children, since user would see the check boxes set correctly, 
                    //but don't want a null count elem set to the result.

                    if (child.Count == 0) continue;

                    // updateParent is false here because the parent rolls itself up once after the
                    // loop, not once per child.
                    child.SetIsChecked(_isChecked, true, false);
                }
            }

            //Cascade to parent
            if (updateParent && _parent != null) 
                VerifyCheckState(_parent);            

            OnPropertyChanged("IsChecked");
        }

        /// <summary>
        /// Loops through node children and sets the node IsChecked based on children state.
        /// Only visible children with a non-zero count are considered.
        /// If all considered children are checked, node is set to true
        /// If no considered children are checked, or none are considered, node is set to false
        /// Otherwise set to null
        /// </summary>
        /// <param name="node"></param>
        public static void VerifyCheckState(ElemNode node)
        {            
            // Children with a zero count or hidden are skipped. When none remain, the node becomes
            // unchecked.
            bool? standard = null;
            bool first = false;
            for (int i = 0; i < node.Children.Count; i++)
            {
                ElemNode child = node.Children[i];
                if (child.Count == 0 || !child.Visible) continue;

                bool? state = child.IsChecked;
                if (!first)
                {
                    standard = state;
                    first = true;
                    continue;
                }

                if (standard != state)
                {
                    standard = null;
                    break;
                }
            }
            // Calling with updateChildren false keeps the roll-up from pushing the new state back
            // down. updateParent true continues the roll-up to the root.
            node.SetIsChecked(first ? standard : false, false, true);
        }

        /// <summary>
        /// Rebuilds the IsChecked state and count of a node from its children,
        /// reparsing category children first.
        /// When verifyParent is set, makes the node visible if any child is visible
        /// and repeats the check for all ancestor nodes.
        /// </summary>
        public static void VerifyContainerState(ElemNode node, bool verifyParent = false)
        {
            bool? standard = null;
            bool first = false;

            foreach (ElemNode child in node.Children)
            {
                if (child.Count == 0 || !child.Visible) continue;

                //Reparse grandchildren
                if (child.Type == "Category") VerifyContainerState(child, false);

                bool? state = child.IsChecked;
                if (!first)
                {
                    standard = state;
                    first = true;
                    continue;
                }

                if (standard != state)
                {
                    standard = null;
                    break;
                }
            }

            // As in VerifyCheckState, a node with no counted children becomes false. Setting
            // IsChecked outside filtering runs the full cascade.
            node.IsChecked = first? standard : false;
            node.Count = RecursiveCount(node);

            if (verifyParent)
            {
                //Switch to visible if included and currently not visible
                if (!node.Visible)
                {
                    foreach (ElemNode child in node.Children)
                    {
                        if (child.Visible)
                        {
                            node.Visible = true;
                            break;
                        }
                    }
                }

                if (node._parent != null)
                {
                    // Recurses with verifyParent true, so each ancestor is rebuilt up to the root.
                    VerifyContainerState(node._parent, true);
                }
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
