using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModelBrowser.DataModels;
using ModelBrowser.ViewModels;
using Document = Autodesk.Revit.DB.Document;
using TextBox = System.Windows.Controls.TextBox;

namespace ModelBrowser
{
    public partial class BrowserWindow : Window
    {
        private readonly Document _document;
        private readonly UIApplication _uiApplication;
        private readonly UIDocument _uiDocument;
        private static ParameterFilterElement _parameterFilter;

        public static int 퐅 = -1;
        public static int 폳 = -1;
        public static int 푛 = -1;
        public static int 퐊 = -1;
        public static int 폺 = -1;
        public static int 푘 = -1;
        public static int 퐎 = -1;

        private 퐩 _handler;
        private 퐵 _commandRunner;

        public DocTree 퐺;
        public ObservableCollection<ElemNode> 퐥;
        public ElementTreeViewModel 푠;
        public static string 퐟 = a.af.퐴퐺();
        public bool 퐔 = false;
        public string 폱 = a.af.퐣();
        public bool 퐃 = false;

        public string 표 = a.af.퐴퐡();
        public List<ElemNode> 폼 = new List<ElemNode>();
        public List<ElemNode> 퐪 = new List<ElemNode>();
        public List<ElemNode> 퐷 = new List<ElemNode>();
        public List<ElemNode> 퐮 = new List<ElemNode>();
        public List<ElemNode> 푋 = new List<ElemNode>();
        public List<ElemNode> 퐏 = new List<ElemNode>();

        public int 푣 = -1;

        public static ElemNode 퐝;
        public static ElemNode 퐛;

        public TreeViewItem 퐰;
        public TreeViewItem 퐤;
        public double 폮;

        public ElemNode 퐿;

        private static bool _scrolledToLast = false;

        public ElemNode 퐴퐱;

        public ElemNode 퐴퐴;
        public static TreeViewItem 퐴푝;
        public 푂 퐴푙;
        public static List<int> 퐴퐵 = null;
        public static List<int> 퐴푧 = null;

        public static Dictionary<int, bool> 퐴푔 = new Dictionary<int, bool>();

        public static int 퐴푂 = 0;
        public static int 퐴퐕 = 1;
        public static int 퐴푥 = 1;
        public static bool 퐴퐑 = false;

        /// <summary>
        /// Builds the window against the active document: filter settings begin at their "no
        /// filter" defaults, the tree filter runs once before the view model is built, and only
        /// then are the combo boxes bound.
        /// </summary>
        public BrowserWindow(UIApplication uiApplication, 퐩 handler, 퐵 commandRunner)
        {
            푂 settings = new 푂();
            settings.퐱(퐕.퐴퐇);
            settings.퐱(푥.퐴퐜);
            settings.퐱(-1);
            settings.퐴(-1);
            settings.푝(-1);
            settings.퐩(-1);
            settings.퐵(-1);
            settings.푧(-1);
            settings.푔(-1);
            settings.퐱(a.af.퐣());
            퐴푙 = settings;
            _uiApplication = uiApplication;
            _uiDocument = uiApplication.ActiveUIDocument;
            _document = _uiDocument.Document;
            퐺 = App.폶[App.퐨];
            InitializeComponent();
            // The first filter pass runs here, before the view model and DataContext exist, so it
            // sets node visibility on the raw node set.
            퐱();
            푠 = new ElementTreeViewModel(퐺.GetRootNodes());
            DataContext = 푠;
            PhaseComboBox.DataContext = 퐺.GetPhaseViewModel();
            LevelComboBox.DataContext = 퐺.GetLevelViewModel();
            FilterComboBox.DataContext = 퐺.GetFilterViewModel();
            WorksetComboBox.DataContext = 퐺.GetWorksetViewModel();
            OptionComboBox.DataContext = 퐺.GetDesignOptionViewModel();
            CreatorComboBox.DataContext = 퐺.GetCreatorViewModel();
            EditorComboBox.DataContext = 퐺.GetEditorViewModel();
            SearchTextBox.Text = 퐟;
            // When 퐼 is above the 폲 threshold, the sync checkbox starts unchecked. Its Checked
            // handler asks the user only after 퐃 is set in Window_Loaded, so this change raises no
            // prompt.
            if (App.퐼 > App.폲) SyncSelectionCheckBox.IsChecked = false;
            _handler = handler;
            _commandRunner = commandRunner;
            Closed += Window_Closed;
        }

        /// <summary>
        /// Recomputes Visible for every node against the current settings and static filter fields.
        /// Afterwards it recounts type, group and top-level nodes, then the root at key -1. That
        /// root must exist in the node dictionary.
        /// </summary>
        public void 퐱()
        {
            // App.폵 is raised for the duration of the pass and cleared before the tree view
            // refresh.
            App.폵 = true;
            // The scope lists are fetched once per pass. Null means "no restriction", so 퐱(node)
            // skips the membership test entirely.
            퐴퐵 = 퐴푙.퐱() == 퐕.퐴퐚 ? App.퐩() : null;
            퐴푧 = 퐴푙.퐱() == 퐕.퐴퐂 ? App.퐵() : null;

            List<int> typeIds = new List<int>();
            List<int> groupIds = new List<int>();
            List<int> topIds = new List<int>();

            var nodes = 퐺.GetAllNodes();
            퐘 progress = null;

            // A progress window is shown only when a parameter filter is chosen, since that path
            // checks every element in the document. 퐴퐕 is the number of 푭-type nodes per tick,
            // e.g. 폷 = 2000 gives 2000 / 20 = 100 nodes per step.
            if (퐴푙.퐵() != -1)
            {
                _parameterFilter = _document.GetElement(new ElementId(퐴푙.퐵())) as ParameterFilterElement;
                var step = 20;
                progress = App.퐱(a.af.퐴퐬(), step + 1);
                퐴퐕 = App.폷 / step;
            }
            else
            {
                _parameterFilter = null;
            }

            // The visibility cache is cleared on every pass. Within a pass, 퐴(node) may store true
            // for a child before the main loop reaches it, and the loop then reuses that value.
            퐴푔.Clear();
            퐴푂 = 0;
            퐴푥 = 1;
            foreach (var pair in nodes)
            {
                var node = pair.Value;
                if (node.Type == a.af.푭())
                {
                    퐴푂++;
                    // One tick is counted once more than 퐴퐕 nodes have passed since the last one,
                    // so the bar sees about 20 updates, matching the step + 1 maximum.
                    if (progress != null && 퐴푂 - 퐴푥 > 퐴퐕)
                    {
                        progress.퐱();
                        퐴푥 = 퐴푂;
                    }
                }

                if (퐴푔.ContainsKey(node.Id))
                {
                    node.Visible = 퐴푔[node.Id];
                }
                else
                {
                    node.Visible = 퐱(node);
                    퐴푔[node.Id] = node.Visible;
                }

                // Only visible nodes are queued for recounting. Hidden aggregate nodes keep their
                // previous counts.
                if (!node.Visible) continue;
                var type = node.Type;
                if (type == a.af.퐴퐓() ||
                    type == a.af.퐔())
                    typeIds.Add(node.Id);
                else if (type == a.af.퐴폸() ||
                         type == a.af.퐟())
                    groupIds.Add(node.Id);
                else if (type == a.af.푁()) topIds.Add(node.Id);
            }

            // The recount runs from type nodes up to groups, then top-level nodes, then the root,
            // so each level totals children that are already updated.
            foreach (var id in typeIds) ElemNode.퐱(nodes[id], false);
            foreach (var id in groupIds) ElemNode.퐱(nodes[id], false);
            foreach (var id in topIds) ElemNode.퐱(nodes[id], false);

            ElemNode.퐱(nodes[-1], false);

            App.폵 = false;
            ((CollectionView) ElementTree.Items).Refresh();
            퐴퐑 = true;

            if (progress != null)
            {
                progress.Close();
            }
        }

        /// <summary>
        /// An 푭-type node must pass every active filter; -1 on a static filter field means "any".
        /// Every other type, except the always-visible 퐴퐍 type, is visible only if some descendant
        /// is visible.
        /// </summary>
        public bool 퐱(ElemNode node)
        {
            var type = node.Type;
            if (type == a.af.퐴퐍())
                return true;

            if (퐴푙.퐴() == 푥.퐴퐭 && !node.IsModel)
                return false;

            if (퐴푙.퐴() == 푥.퐴퐞 && node.IsModel)
                return false;

            if (type == a.af.푭())
            {
                if (퐴퐵 != null)
                {
                    if (!퐴퐵.Contains(node.Id)) return false;
                }

                if (퐴푧 != null)
                {
                    if (!퐴푧.Contains(node.Id)) return false;
                }

                if (퐅 != -1)
                    if (node.PhaseId != 퐅)
                        return false;
                if (폳 != -1)
                    if (node.LevelId != 폳)
                        return false;

                if (퐊 != -1)
                    if (node.WorksetId != 퐊)
                        return false;

                if (폺 != -1)
                    if (node.OptionId != 폺)
                        return false;
                if (푘 != -1)
                    if (node.CreatorId != 푘)
                        return false;

                if (퐎 != -1)
                    if (node.EditorId != 퐎)
                        return false;

                // Search text is compared in lowercase; SearchButton_Click stores it lowercased. A
                // node also matches when any ancestor's name contains the text, so searching a
                // group name keeps all of its elements.
                if (퐴푙.푥() != a.af.퐣())
                {
                    var nameMismatch = !node.Name.ToLower().Contains(퐴푙.푥());
                    var parentMismatch = !퐱(node._parent, 퐴푙.푥());
                    if (nameMismatch && parentMismatch)
                        return false;
                }


                // The parameter filter runs last because it calls into the document for each
                // element; the cheaper id comparisons reject most nodes first.
                if (_parameterFilter != null)
                {
                    var selectedFilter = 퐺.GetFilterViewModel().SelectedItem;
                    if (!App.퐱(node.Id, selectedFilter, _parameterFilter, _document))
                    {
                        return false;
                    }
                }
            }
            else return 퐴(node);

            return true;
        }

        /// <summary>
        /// Depth-first search for any visible descendant; it stops at the first match. Only that
        /// matching child is written to the cache, so siblings that were not visited are still
        /// evaluated later in the main loop.
        /// </summary>
        public bool 퐴(ElemNode node)
        {
            foreach (var child in node.Children)
            {
                if (퐱(child))
                {
                    퐴푔[child.Id] = true;
                    return true;
                }

                if (퐴(child))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Walks up through _parent, so _parent links must already be set by 퐱(nodes, parent). A
        /// root has a null parent and ends the recursion.
        /// </summary>
        public static bool 퐱(ElemNode node, string text)
        {
            if (node.Name.ToLower().Contains(text)) return true;
            if (node._parent != null) return 퐱(node._parent, text);
            return false;
        }

        /// <summary>
        /// The settings argument is not read; the node set always comes from the current model
        /// entry in App.폶.
        /// </summary>
        public static ObservableCollection<ElemNode> 퐱(푂 settings)
        {
            var model = App.폶[App.퐨];
            return model.퐘();
        }

        /// <summary>
        /// Switches to the model currently selected in App and rebuilds the view model. The filter
        /// pass comes first here as well, so visibility is already set when the tree binds.
        /// </summary>
        public void 퐴()
        {
            퐺 = App.폶[App.퐨];
            퐱();
            푠 = new ElementTreeViewModel(퐺.GetRootNodes());
            DataContext = 푠;
        }

        public void 푝()
        {
            퐱();
        }

        /// <summary>
        /// Fills Count only for type nodes that still have zero, so a count that is already set is
        /// never overwritten.
        /// </summary>
        public void 퐱(ObservableCollection<ElemNode> nodes)
        {
            foreach (var node in nodes)
            {
                if (node.Count == 0 && (node.Type == a.af.퐔() || node.Type == a.af.퐴퐓()))
                    node.Count = node.Children.Count;

                퐱(node.Children);
            }
        }

        /// <summary>
        /// Sets a group's count to the sum of its children's counts, leaving out 퐴푇-type children.
        /// Children are summed before the recursion updates them, so their counts must already be
        /// current. This same walk also sets the _parent links that the search uses.
        /// </summary>
        public void 퐱(ObservableCollection<ElemNode> nodes, ElemNode parent = null)
        {
            foreach (var node in nodes)
            {
                if (node.Type == a.af.퐟() || node.Type == a.af.퐴폸())
                {
                    var total = 0;

                    foreach (var child in node.Children)
                        if (child.Type != a.af.퐴푇())
                            total += child.Count;
                    node.Count = total;
                }

                node._parent = parent;

                퐱(node.Children, node);
            }
        }

        /// <summary>
        /// Scrolling is deferred to mouse movement: after a filter pass (퐴퐑) the last selected item
        /// is brought into view. After an expand, the expanded item is shown from its header once
        /// the last child has been scrolled to.
        /// </summary>
        private void ElementTree_MouseMove(object sender, MouseEventArgs e)
        {
            App.퐾 = false;
            App.푏 = false;
            if (퐴퐑)
                if (퐰 != null)
                {
                    퐰.BringIntoView();
                    퐴퐑 = false;
                    if (퐤 != null) 퐤.LayoutUpdated -= ExpandedItem_LayoutUpdated;
                    퐤 = null;
                }

            if (퐤 != null && _scrolledToLast)
            {
                // The x offset of -1000 pulls the horizontal scroll back to the left edge. The
                // height 폮 is the item's height before it expanded, so only its header row is
                // targeted.
                var area = new Rect(-1000, 0, 퐤.ActualWidth + 1000, 폮);
                퐤.BringIntoView(area);
                퐤.LayoutUpdated -= ExpandedItem_LayoutUpdated;
                퐤 = null;
            }
        }

        private void TreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            퐴푝 = e.Source as TreeViewItem;
            App.퐯 = 푠.SelectedTreeItem;

            // Double-clicks act only on 푭-type nodes. The command string chosen depends on whether
            // the node is a view.
            if (퐴푝 != null && App.퐯 != null && !App.퐾)
                if (App.퐯.Type == a.af.푭())
                {
                    푣 = App.퐯.Id;
                    폱 = a.af.퐴푍();
                    if (!App.퐯.IsView) 폱 = a.af.퐴푨();
                    _commandRunner.퐱(this);
                }
        }

        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            // Only one expand is tracked at a time; nested Expanded events that bubble up from
            // children are ignored until tracking clears.
            if (퐤 != null) return;

            퐤 = e.Source as TreeViewItem;
            if (퐤 == null) return;
            폮 = 퐤.ActualHeight;
            _scrolledToLast = false;
            if (퐤 != null)
                퐤.LayoutUpdated += ExpandedItem_LayoutUpdated;
            else
                _scrolledToLast = true;
        }

        /// <summary>
        /// Pushes the parent's check state down to every descendant, including a null state.
        /// </summary>
        public static void 푝(ElemNode node)
        {
            foreach (var child in node.Children)
            {
                child.IsChecked = node.IsChecked;
                푝(child);
            }
        }

        private void ExpandedItem_LayoutUpdated(object sender, EventArgs e)
        {
            if (_scrolledToLast) return;
            var item = 퐤;

            if (item != null)
            {
                // When the last child's container has not yet been generated, ContainerFromIndex
                // returns null. Tracking still ends here, so no second try is made.
                var lastChild = item.ItemContainerGenerator.ContainerFromIndex(item.Items.Count - 1) as TreeViewItem;

                if (lastChild != null)
                {
                    var area = new Rect(-1000, 0, lastChild.ActualWidth + 1000, lastChild.ActualHeight);
                    lastChild.BringIntoView(area);
                }

                _scrolledToLast = true;
            }
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            var item = e.OriginalSource as TreeViewItem;
            if (item.Visibility == Visibility.Visible) 퐰 = item;
        }

        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Automatic bring-into-view on selection or focus is suppressed unless an expand is
            // being tracked, so the tree does not jump.
            if (퐤 == null) e.Handled = true;
        }

        private void CollapseAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var node in 푠.ElemCollection[0].Children) CollapseNode(node);
        }

        private void CollapseNode(ElemNode node)
        {
            node.IsExpanded = false;
            foreach (var child in node.Children) CollapseNode(child);
        }


        private void CheckAllButton_Click(object sender, RoutedEventArgs e)
        {
            var count = 푠.ElemCollection[0].Count;

            // Checking more than the 폲 threshold of elements needs the user to confirm first.
            if (count > App.폲)
            {
                var message = string.Format(a.af.퐴퐸(), count.ToString());

                var result = MessageBox.Show(
                    message,
                    a.af.퐴퐶(),
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No) return;
            }

            푠.ElemCollection[0].IsChecked = true;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            폱 = a.af.퐴퐗();
            _commandRunner.퐱(this);
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            App.퐱();
            퐱();
            푠.PendingRefresh = false;
        }

        private void SearchTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!퐔)
                if (SearchTextBox.Text.Contains(퐟))
                {
                    SearchTextBox.Text = a.af.퐣();
                    퐔 = true;
                }
        }

        private void SearchTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (SearchTextBox.Text.Length == 0)
            {
                SearchTextBox.Text = 퐟;
                퐔 = false;
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            퐃 = true;
        }


        /// <summary>
        /// Window_Closed calls Close() again. Exceptions from the final 퐖.퐱 call are swallowed, so
        /// closing always completes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            App.an = null;

            var state = 폵.퐴(App.ah);
            폵.푝(state);

            Close();

            try
            {
                퐖.퐱(App.퐠);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void AllScopeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (퐴푙.퐱() != 퐕.퐴퐇)
            {
                퐴푙.퐱(퐕.퐴퐇);
                퐱();
            }
        }

        private void ViewScopeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (퐴푙.퐱() != 퐕.퐴퐚)
            {
                퐴푙.퐱(퐕.퐴퐚);
                퐱();
            }
        }

        private void SelectionScopeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (퐴푙.퐱() != 퐕.퐴퐂)
            {
                퐴푙.퐱(퐕.퐴퐂);
                퐱();
            }
        }


        private void AllKindsRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (퐴푙.퐴() != 푥.퐴퐜)
            {
                퐴푙.퐱(푥.퐴퐜);
                퐱();
            }
        }

        private void ModelKindRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (퐴푙.퐴() != 푥.퐴퐭)
            {
                퐴푙.퐱(푥.퐴퐭);
                퐱();
            }
        }


        private void AnnotationKindRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (퐴푙.퐴() != 푥.퐴퐞)
            {
                퐴푙.퐱(푥.퐴퐞);
                퐱();
            }
        }


        /// <summary>
        /// Handlers do nothing until Window_Loaded sets 퐃, so selections made while binding do not
        /// start a filter pass. A pass runs only when the id actually changes.
        /// </summary>
        private void PhaseComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (퐃)
            {
                var id = 퐺.GetPhaseViewModel().SelectedItem.Id;

                if (id != 퐅)
                {
                    퐴푙.퐱(퐅 = id);
                    퐱();
                }
            }
        }

        private void LevelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (퐃)
            {
                var id = 퐺.GetLevelViewModel().SelectedItem.Id;

                if (id != 폳)
                {
                    퐴푙.퐴(폳 = id);
                    퐱();
                }
            }
        }

        private void FilterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (퐃)
            {
                var id = 퐺.GetFilterViewModel().SelectedItem.Id;

                if (id != 푛)
                {
                    퐴푙.푝(푛 = id);
                    퐱();
                }
            }
        }

        private void WorksetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (퐃)
            {
                var id = 퐺.GetWorksetViewModel().SelectedItem.Id;

                if (id != 퐊)
                {
                    퐴푙.퐩(퐊 = id);
                    퐱();
                }
            }
        }

        private void OptionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (퐃)
            {
                var id = 퐺.GetDesignOptionViewModel().SelectedItem.Id;

                if (id != 폺)
                {
                    퐴푙.퐵(폺 = id);
                    퐱();
                }
            }
        }

        private void CreatorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (퐃)
            {
                var id = 퐺.GetCreatorViewModel().SelectedItem.Id;

                if (id != 푘)
                {
                    퐴푙.푧(푘 = id);
                    퐱();
                }
            }
        }

        private void EditorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (퐃)
            {
                var id = 퐺.GetEditorViewModel().SelectedItem.Id;

                if (id != 퐎)
                {
                    퐴푙.푔(퐎 = id);
                    퐱();
                }
            }
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }


        private void InfoIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            푩 dialog = new 푩();
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        private void HelpIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            폵.푂(a.af.퐴푒());
        }

        private void ItemCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!App.퐀)
            {
                폱 = a.af.퐴퐼();
                _commandRunner.퐱(this);
            }
        }

        private void ItemCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!App.퐀)
            {
                폱 = a.af.퐴폷();
                _commandRunner.퐱(this);
            }
        }
        
        /// <summary>
        /// Returns the highest checked nodes: once a node is checked, its descendants are not
        /// visited.
        /// </summary>
        public static List<ElemNode> 퐴(ObservableCollection<ElemNode> nodes)
        {
            var result = new List<ElemNode>();

            foreach (var node in nodes)
                if (node.IsChecked == true)
                    result.Add(node);
                else
                    result.AddRange(퐴(node.Children));

            return result;
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            var text = SearchTextBox.Text.Trim().ToLower();
            // The placeholder text counts as an empty search.
            if (text == a.af.퐴푈()) text = a.af.퐣();
            퐴푙.퐱(text);
            퐱();
        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter invokes the Search button through its automation peer, so the same click
                // handler runs.
                var peer = new ButtonAutomationPeer(SearchButton);
                var invoker = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                invoker.Invoke();
            }
        }

        /// <summary>
        /// Each combo box is reset to its -1 entry, and 퐃 lets those handlers run their own passes;
        /// the final 퐱() call covers the settings cleared by 퐑(). Each collection must contain a -1
        /// item, or First throws.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            퐴푙.퐑();
            SearchTextBox.Text = a.af.퐴퐺();
            퐺.GetPhaseViewModel().SelectedItem = 퐺.GetPhaseViewModel().PhaseCollection.First(f => f.Id == -1);
            퐺.GetLevelViewModel().SelectedItem = 퐺.GetLevelViewModel().LevelCollection.First(f => f.Id == -1);
            퐺.GetFilterViewModel().SelectedItem = 퐺.GetFilterViewModel().FilterCollection.First(f => f.Id == -1);

            퐺.GetWorksetViewModel().SelectedItem = 퐺.GetWorksetViewModel().WorksetCollection.First(f => f.Id == -1);
            퐺.GetDesignOptionViewModel().SelectedItem = 퐺.GetDesignOptionViewModel().OptionCollection.First(f => f.Id == -1);

            퐺.GetCreatorViewModel().SelectedItem = 퐺.GetCreatorViewModel().CreatorCollection.First(f => f.Id == -1);
            퐺.GetEditorViewModel().SelectedItem = 퐺.GetEditorViewModel().EditorCollection.First(f => f.Id == -1);

            퐱();
        }

        private void SyncSelectionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (퐃 && App.퐼 > App.폲)
            {
                var message = string.Format(a.af.퐴퐥(), App.퐼.ToString());

                var result = MessageBox.Show(
                    message,
                    a.af.퐴퐶(),
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.No) SyncSelectionCheckBox.IsChecked = false;
            }
        }

        private void LinkIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            폵.푂(a.af.퐴푠());
        }
    }
}
