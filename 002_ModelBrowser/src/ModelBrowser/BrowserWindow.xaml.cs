/*
 * A WPF window that shows the active document's element tree and narrows it by scope, kind, phase,
 * level, parameter filter, workset, design option, creator, editor and a search text. When a
 * setting changes, the handler stores it in filter and, for the combo boxes, in a static id field,
 * then runs FilterTree. FilterTree sets each node's Visible flag through NodeIsRequired and
 * HasVisibleChildren, caches the results in visCache, and refreshes the tree's view.
 * Double-clicks, item check boxes and the apply button set action and pass the window to
 * _commandRunner.퐱. Mouse-move and layout handlers do the scrolling that follows a filter pass or
 * an expand.
 */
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
using TreeScope = ModelBrowser.ViewModels.TreeScope;

namespace ModelBrowser
{
    public partial class BrowserWindow : Window
    {
        /// <summary>
        /// The active document at construction time. It resolves the parameter filter element and
        /// is passed to App.퐱 for each element test.
        /// </summary>
        private readonly Document _document;
        private readonly UIApplication _uiApplication;
        private readonly UIDocument _uiDocument;
        /// <summary>
        /// Static and reset at the start of every FilterTree pass: it is null when filter.퐵() is
        /// -1, and NodeIsRequired applies it only when it is non-null.
        /// </summary>
        private static ParameterFilterElement _parameterFilter;

        /// <summary>
        /// Ids chosen in the combo boxes, where -1 means no restriction and NodeIsRequired skips
        /// that test. They are static, so NodeIsRequired reads them without going through filter,
        /// and each SelectionChanged handler writes its field in the same expression that passes
        /// the id to filter.
        /// </summary>
        public static int phaseId = -1;
        public static int levelId = -1;
        public static int filterId = -1;
        public static int worksetId = -1;
        public static int optionId = -1;
        public static int creatorId = -1;
        public static int editorId = -1;

        private 퐩 _handler;
        private 퐵 _commandRunner;

        /// <summary>
        /// Taken from App.폶 at key App.퐨 in the constructor and in RecreateTreeView. It supplies
        /// the node map, the root nodes and every combo box view model.
        /// </summary>
        public DocTree docTree;
        public ObservableCollection<ElemNode> elemNodes;
        public ElementTreeViewModel viewModel;
        /// <summary>
        /// Shown in the search box while it is empty. The focus handlers swap it out and back, and
        /// textCleared records which of the two is showing.
        /// </summary>
        public static string defaultSearchText = a.af.퐴퐺();
        public bool textCleared = false;
        /// <summary>
        /// Assigned just before each _commandRunner.퐱(this) call in this window, so it holds the
        /// value for the latest request.
        /// </summary>
        public string action = a.af.퐣();
        /// <summary>
        /// False until Window_Loaded runs. The combo box handlers and the sync-selection prompt do
        /// nothing while it is false.
        /// </summary>
        public bool formLoaded = false;

        public string 표 = a.af.퐴퐡();
        public List<ElemNode> selectedInstanceNodes = new List<ElemNode>();
        public List<ElemNode> selectedTypeNodes = new List<ElemNode>();
        public List<ElemNode> selectedFamNodes = new List<ElemNode>();
        public List<ElemNode> selectedCatNodes = new List<ElemNode>();
        public List<ElemNode> selectedProjectNodes = new List<ElemNode>();
        public List<ElemNode> topLevelCheckedNodes = new List<ElemNode>();

        /// <summary>
        /// Set to the Id of the double-clicked element node before the runner is called.
        /// </summary>
        public int selectedIdInt = -1;

        public static ElemNode selectedNode;
        public static ElemNode checkedNode;

        /// <summary>
        /// The last selected item that was visible; ElementTree_MouseMove brings it into view after
        /// a filter pass.
        /// </summary>
        public TreeViewItem selectedTreeItem;
        /// <summary>
        /// Non-null while an expansion's scroll is pending. While it is set, further expansions are
        /// not tracked and RequestBringIntoView events are let through.
        /// </summary>
        public TreeViewItem expandedTreeItem;
        /// <summary>
        /// ActualHeight captured before the item expanded, so it covers only the header row.
        /// </summary>
        public double expandedItemHeight;

        public ElemNode expandedPlaceholderNode;

        /// <summary>
        /// False from an expand until ExpandedItem_LayoutUpdated has scrolled to the last child;
        /// ElementTree_MouseMove waits for it before showing the header.
        /// </summary>
        private static bool _scrolledToLast = false;

        public ElemNode LastCheckedNode;

        public ElemNode LastUncheckedNode;
        public static TreeViewItem selectedItem;
        public 푂 filter;
        /// <summary>
        /// Recomputed at the start of every pass. A list stays null unless the current scope is
        /// View or Selection.
        /// </summary>
        public static List<int> visibleIdInts = null;
        public static List<int> selectedIdInts = null;

        /// <summary>
        /// Maps node Id to Visible for the current pass only; FilterTree clears it first.
        /// </summary>
        public static Dictionary<int, bool> visCache = new Dictionary<int, bool>();

        /// <summary>
        /// visIndex counts element nodes seen in the pass, visStep is the number of nodes per
        /// progress tick, and visLastStepIndex is visIndex at the last tick.
        /// </summary>
        public static int visIndex = 0;
        public static int visStep = 1;
        public static int visLastStepIndex = 1;
        /// <summary>
        /// Set at the end of every pass and cleared by ElementTree_MouseMove once the selected item
        /// has been scrolled to.
        /// </summary>
        public static bool justFilteredTree = false;

        public BrowserWindow(UIApplication uiApplication, 퐩 handler, 퐵 commandRunner)
        {
            // Default settings are project scope, all kinds and every id at -1, matching the
            // static id defaults.
            푂 settings = new 푂();
            settings.퐱(TreeScope.Project);
            settings.퐱(TreeType.All);
            settings.퐱(-1);
            settings.퐴(-1);
            settings.푝(-1);
            settings.퐩(-1);
            settings.퐵(-1);
            settings.푧(-1);
            settings.푔(-1);
            settings.퐱(a.af.퐣());
            filter = settings;
            _uiApplication = uiApplication;
            _uiDocument = uiApplication.ActiveUIDocument;
            _document = _uiDocument.Document;
            docTree = App.폶[App.퐨];
            // InitializeComponent must come before FilterTree, because the pass refreshes
            // ElementTree.Items. The view model is built from GetRootNodes only after the Visible
            // flags are set.
            InitializeComponent();
            FilterTree();
            viewModel = new ElementTreeViewModel(docTree.GetRootNodes());
            DataContext = viewModel;
            PhaseComboBox.DataContext = docTree.GetPhaseViewModel();
            LevelComboBox.DataContext = docTree.GetLevelViewModel();
            FilterComboBox.DataContext = docTree.GetFilterViewModel();
            WorksetComboBox.DataContext = docTree.GetWorksetViewModel();
            OptionComboBox.DataContext = docTree.GetDesignOptionViewModel();
            CreatorComboBox.DataContext = docTree.GetCreatorViewModel();
            EditorComboBox.DataContext = docTree.GetEditorViewModel();
            SearchTextBox.Text = defaultSearchText;
            // When 퐼 is above the 폲 threshold, the sync checkbox starts unchecked. Its Checked
            // handler asks the user only after formLoaded is set in Window_Loaded, so this change raises no
            // prompt.
            if (App.퐼 > App.폲) SyncSelectionCheckBox.IsChecked = false;
            _handler = handler;
            _commandRunner = commandRunner;
            Closed += Window_Closed;
        }

        public void FilterTree()
        {
            // App.폵 stays true through the node loop and the ElemNode.퐱 calls, and is set back to
            // false before the view is refreshed.
            App.폵 = true;
            // The scope lists are fetched once per pass. Null means "no restriction", so NodeIsRequired(node)
            // skips the membership test entirely.
            visibleIdInts = filter.퐱() == TreeScope.View ? App.퐩() : null;
            selectedIdInts = filter.퐱() == TreeScope.Selection ? App.퐵() : null;

            // Visible nodes are sorted by type into three id lists, and ElemNode.퐱 then runs on
            // them in a fixed order: 퐴퐓/퐔 nodes, then 퐴폸/퐟 nodes, then 푁 nodes, and last the node
            // at key -1.
            List<int> typeIds = new List<int>();
            List<int> groupIds = new List<int>();
            List<int> topIds = new List<int>();

            // A map keyed by node id. The nodes[-1] call below requires an entry with key -1.
            var nodes = docTree.GetAllNodes();
            퐘 progress = null;

            // A progress window is shown only when a parameter filter is chosen, since that path
            // checks every element in the document. visStep is the number of 푭-type nodes per tick,
            // e.g. 폷 = 2000 gives 2000 / 20 = 100 nodes per step.
            if (filter.퐵() != -1)
            {
                // If the id is not a ParameterFilterElement, the cast gives null, so the pass runs
                // without a parameter test while the progress window is still shown.
                _parameterFilter = _document.GetElement(new ElementId(filter.퐵())) as ParameterFilterElement;
                var step = 20;
                // The bar's maximum is step + 1, that is 21.
                progress = App.퐱(a.af.퐴퐬(), step + 1);
                // This is integer division. For example, 폷 = 10 gives visStep 0, so a tick is
                // counted at every element node from the second one on.
                visStep = App.폷 / step;
            }
            else
            {
                _parameterFilter = null;
            }

            // The visibility cache is cleared on every pass. Within a pass, HasVisibleChildren(node) may store true
            // for a child before the main loop reaches it, and the loop then reuses that value.
            visCache.Clear();
            // The counters are reset for each pass; visLastStepIndex starts at 1, so the first
            // tick comes once visIndex exceeds visStep + 1.
            visIndex = 0;
            visLastStepIndex = 1;
            foreach (var pair in nodes)
            {
                var node = pair.Value;
                if (node.Type == a.af.푭())
                {
                    visIndex++;
                    // One tick is counted once more than visStep nodes have passed since the last one,
                    // so the bar sees about 20 updates, matching the step + 1 maximum.
                    if (progress != null && visIndex - visLastStepIndex > visStep)
                    {
                        progress.퐱();
                        visLastStepIndex = visIndex;
                    }
                }

                // Uses a value that HasVisibleChildren stored earlier in this pass instead of
                // repeating NodeIsRequired.
                if (visCache.ContainsKey(node.Id))
                {
                    node.Visible = visCache[node.Id];
                }
                else
                {
                    node.Visible = NodeIsRequired(node);
                    visCache[node.Id] = node.Visible;
                }

                // Hidden nodes never reach the id lists, so ElemNode.퐱 runs only for visible
                // nodes.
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

            foreach (var id in typeIds) ElemNode.퐱(nodes[id], false);
            foreach (var id in groupIds) ElemNode.퐱(nodes[id], false);
            foreach (var id in topIds) ElemNode.퐱(nodes[id], false);

            ElemNode.퐱(nodes[-1], false);

            App.폵 = false;
            ((CollectionView) ElementTree.Items).Refresh();
            justFilteredTree = true;

            // The progress window is closed only after the refresh, so it stays up while the tree
            // redraws.
            if (progress != null)
            {
                progress.Close();
            }
        }

        /// <summary>
        /// Nodes of type 퐴퐍 always pass. The model/annotation kind test applies to every other
        /// node, before any descendant is looked at. An element node (푭) must pass each active test
        /// in turn. Any other node passes only if some descendant passes, so a category holding
        /// three elements, one of them on the chosen level, stays visible.
        /// </summary>
        public bool NodeIsRequired(ElemNode node)
        {
            var type = node.Type;
            if (type == a.af.퐴퐍())
                return true;

            if (filter.퐴() == TreeType.Model && !node.IsModel)
                return false;

            if (filter.퐴() == TreeType.Annotation && node.IsModel)
                return false;

            if (type == a.af.푭())
            {
                if (visibleIdInts != null)
                {
                    if (!visibleIdInts.Contains(node.Id)) return false;
                }

                if (selectedIdInts != null)
                {
                    if (!selectedIdInts.Contains(node.Id)) return false;
                }

                if (phaseId != -1)
                    if (node.PhaseId != phaseId)
                        return false;
                if (levelId != -1)
                    if (node.LevelId != levelId)
                        return false;

                if (worksetId != -1)
                    if (node.WorksetId != worksetId)
                        return false;

                if (optionId != -1)
                    if (node.OptionId != optionId)
                        return false;
                if (creatorId != -1)
                    if (node.CreatorId != creatorId)
                        return false;

                if (editorId != -1)
                    if (node.EditorId != editorId)
                        return false;

                // Names are lowercased before the test, and SearchButton_Click lowercases the text
                // it passes to filter.퐱. An element is kept if its own name or any ancestor's name
                // contains the text; for example, "door" keeps every element under a node named
                // "Doors". The element must have _parent set, because ParentsHasKeyword reads
                // node.Name at once.
                if (filter.푥() != a.af.퐣())
                {
                    var nameMismatch = !node.Name.ToLower().Contains(filter.푥());
                    var parentMismatch = !ParentsHasKeyword(node._parent, filter.푥());
                    if (nameMismatch && parentMismatch)
                        return false;
                }


                // Runs only for elements that passed every test above, passing the filter view
                // model's current SelectedItem along with the resolved element.
                if (_parameterFilter != null)
                {
                    var selectedFilter = docTree.GetFilterViewModel().SelectedItem;
                    if (!App.퐱(node.Id, selectedFilter, _parameterFilter, _document))
                    {
                        return false;
                    }
                }
            }
            else return HasVisibleChildren(node);

            return true;
        }

        /// <summary>
        /// Depth-first search that stops at the first child that passes. Only that child is cached
        /// as true. Children that fail are not cached, so the main loop computes them again when it
        /// reaches them.
        /// </summary>
        public bool HasVisibleChildren(ElemNode node)
        {
            foreach (var child in node.Children)
            {
                if (NodeIsRequired(child))
                {
                    visCache[child.Id] = true;
                    return true;
                }

                if (HasVisibleChildren(child))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Walks up through _parent, so _parent links must already be set by PostProcessNodes(nodes, parent). A
        /// root has a null parent and ends the recursion.
        /// </summary>
        public static bool ParentsHasKeyword(ElemNode node, string text)
        {
            // Ancestor names are lowercased too, so the check ignores case only when the text is
            // already lowercase.
            if (node.Name.ToLower().Contains(text)) return true;
            if (node._parent != null) return ParentsHasKeyword(node._parent, text);
            return false;
        }

        public static ObservableCollection<ElemNode> GetFilteredData(푂 settings)
        {
            // Reads the same App.폶[App.퐨] entry that the constructor and RecreateTreeView use, and
            // returns its 퐘() result.
            var model = App.폶[App.퐨];
            return model.퐘();
        }

        public void RecreateTreeView()
        {
            // docTree is fetched again and filtered before a new view model is made, as in the
            // constructor. The combo boxes' DataContext values are left as they were.
            docTree = App.폶[App.퐨];
            FilterTree();
            viewModel = new ElementTreeViewModel(docTree.GetRootNodes());
            DataContext = viewModel;
        }

        public void UpdateTreeView()
        {
            // Reruns the pass on the current docTree and view model without replacing either.
            FilterTree();
        }

        /// <summary>
        /// Recursive. A 퐔 or 퐴퐓 node whose Count is 0 takes its number of direct children; for
        /// example, a type with Count 0 and 4 children gets 4. Non-zero counts are kept.
        /// </summary>
        public void SetSystemTypeCount(ObservableCollection<ElemNode> nodes)
        {
            foreach (var node in nodes)
            {
                if (node.Count == 0 && (node.Type == a.af.퐔() || node.Type == a.af.퐴퐓()))
                    node.Count = node.Children.Count;

                SetSystemTypeCount(node.Children);
            }
        }

        /// <summary>
        /// Sets _parent for every node, with null at the top level, which ParentsHasKeyword relies
        /// on. For 퐟 or 퐴폸 nodes it also sums child counts, skipping 퐴푇 children. For example,
        /// children with counts 3 and 5 plus a 퐴푇 child with 2 give a total of 8. The sum is taken
        /// before the recursion, so it uses the children's Count values as they are on entry.
        /// </summary>
        public void PostProcessNodes(ObservableCollection<ElemNode> nodes, ElemNode parent = null)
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

                PostProcessNodes(node.Children, node);
            }
        }

        /// <summary>
        /// Scrolling is deferred to mouse movement: after a filter pass (justFilteredTree) the last selected item
        /// is brought into view. After an expand, the expanded item is shown from its header once
        /// the last child has been scrolled to.
        /// </summary>
        private void ElementTree_MouseMove(object sender, MouseEventArgs e)
        {
            // Both flags are cleared on every mouse move; TreeViewItem_MouseDoubleClick does
            // nothing while App.퐾 is true.
            App.퐾 = false;
            App.푏 = false;
            if (justFilteredTree)
                if (selectedTreeItem != null)
                {
                    selectedTreeItem.BringIntoView();
                    justFilteredTree = false;
                    // A pending expand scroll is dropped here so that it does not pull the view
                    // away from the selected item.
                    if (expandedTreeItem != null) expandedTreeItem.LayoutUpdated -= ExpandedItem_LayoutUpdated;
                    expandedTreeItem = null;
                }

            if (expandedTreeItem != null && _scrolledToLast)
            {
                // The x offset of -1000 pulls the horizontal scroll back to the left edge. The
                // height expandedItemHeight is the item's height before it expanded, so only its header row is
                // targeted.
                var area = new Rect(-1000, 0, expandedTreeItem.ActualWidth + 1000, expandedItemHeight);
                // Unhooking the handler and clearing expandedTreeItem makes this a one-time scroll
                // and lets the next expand be tracked.
                expandedTreeItem.BringIntoView(area);
                expandedTreeItem.LayoutUpdated -= ExpandedItem_LayoutUpdated;
                expandedTreeItem = null;
            }
        }

        private void TreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only element (푭) nodes start a request. action becomes 퐴푍 for view nodes and 퐴푨 for
            // the others.
            selectedItem = e.Source as TreeViewItem;
            App.퐯 = viewModel.SelectedTreeItem;

            if (selectedItem != null && App.퐯 != null && !App.퐾)
                if (App.퐯.Type == a.af.푭())
                {
                    selectedIdInt = App.퐯.Id;
                    action = a.af.퐴푍();
                    if (!App.퐯.IsView) action = a.af.퐴푨();
                    _commandRunner.퐱(this);
                }
        }

        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            // Only one expansion is tracked at a time; expands that happen while one is pending
            // get no scrolling.
            if (expandedTreeItem != null) return;

            expandedTreeItem = e.Source as TreeViewItem;
            if (expandedTreeItem == null) return;
            // Read before layout grows the item, so it is the header height that
            // ElementTree_MouseMove later targets.
            expandedItemHeight = expandedTreeItem.ActualHeight;
            _scrolledToLast = false;
            if (expandedTreeItem != null)
                expandedTreeItem.LayoutUpdated += ExpandedItem_LayoutUpdated;
            else
                _scrolledToLast = true;
        }

        /// <summary>
        /// Copies the node's IsChecked value into every descendant, depth-first, including a null
        /// value.
        /// </summary>
        public static void SyncChildrenCheckStates(ElemNode node)
        {
            foreach (var child in node.Children)
            {
                child.IsChecked = node.IsChecked;
                SyncChildrenCheckStates(child);
            }
        }

        private void ExpandedItem_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires often, and this flag limits the handler to a single run for each
            // expand.
            if (_scrolledToLast) return;
            var item = expandedTreeItem;

            if (item != null)
            {
                // ContainerFromIndex returns null if the last child's container has not been
                // generated yet. In that case the flag below is still set, so no scroll is tried
                // again.
                var lastChild = item.ItemContainerGenerator.ContainerFromIndex(item.Items.Count - 1) as TreeViewItem;

                if (lastChild != null)
                {
                    // Width adds the same 1000 as the x offset, so the rectangle's right edge
                    // still lines up with the child's.
                    var area = new Rect(-1000, 0, lastChild.ActualWidth + 1000, lastChild.ActualHeight);
                    lastChild.BringIntoView(area);
                }

                _scrolledToLast = true;
            }
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            var item = e.OriginalSource as TreeViewItem;
            // Hidden items are not remembered, so a filtered-out item never becomes the scroll
            // target.
            if (item.Visibility == Visibility.Visible) selectedTreeItem = item;
        }

        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Blocks the TreeView's own scrolling on focus and selection unless an expansion is
            // being tracked, leaving the rest to the mouse-move and layout handlers.
            if (expandedTreeItem == null) e.Handled = true;
        }

        private void CollapseAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Starts from the children of the first root, so that root keeps its own expanded
            // state. ElemCollection must not be empty.
            foreach (var node in viewModel.ElemCollection[0].Children) CollapseNode(node);
        }

        private void CollapseNode(ElemNode node)
        {
            node.IsExpanded = false;
            foreach (var child in node.Children) CollapseNode(child);
        }


        private void CheckAllButton_Click(object sender, RoutedEventArgs e)
        {
            // The count of the first root decides whether the user is asked. When it is above
            // App.폲, the message shows that number and choosing No leaves all check states as they
            // were.
            var count = viewModel.ElemCollection[0].Count;

            if (count > App.폲)
            {
                var message = string.Format(a.af.퐴퐸(), count.ToString());

                var result = MessageBox.Show(
                    message,
                    a.af.퐴퐶(),
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No) return;
            }

            viewModel.ElemCollection[0].IsChecked = true;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Sends an apply request with the current state of the window to the runner.
            action = a.af.퐴퐗();
            _commandRunner.퐱(this);
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // App.퐱() runs before the pass, and PendingRefresh is cleared only after the tree has
            // been filtered again.
            App.퐱();
            FilterTree();
            viewModel.PendingRefresh = false;
        }

        private void SearchTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Contains is used instead of equality, so a text that includes the default text is
            // also cleared on focus. textCleared keeps later focus changes from clearing it again.
            if (!textCleared)
                if (SearchTextBox.Text.Contains(defaultSearchText))
                {
                    SearchTextBox.Text = a.af.퐣();
                    textCleared = true;
                }
        }

        private void SearchTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only an empty box gets the default text back; whitespace-only text is kept.
            if (SearchTextBox.Text.Length == 0)
            {
                SearchTextBox.Text = defaultSearchText;
                textCleared = false;
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            formLoaded = true;
        }


        private void Window_Closed(object sender, EventArgs e)
        {
            // App.an is cleared first, then the result of 폵.퐴(App.ah) is passed to 폵.푝.
            App.an = null;

            var state = 폵.퐴(App.ah);
            폵.푝(state);

            Close();

            // An exception from 퐖.퐱 is caught and discarded, so it does not escape the closed
            // handler.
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
            // A pass runs only when the scope changes. View and Selection scopes make FilterTree
            // fetch id lists from App.퐩() or App.퐵().
            if (filter.퐱() != TreeScope.Project)
            {
                filter.퐱(TreeScope.Project);
                FilterTree();
            }
        }

        private void ViewScopeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (filter.퐱() != TreeScope.View)
            {
                filter.퐱(TreeScope.View);
                FilterTree();
            }
        }

        private void SelectionScopeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (filter.퐱() != TreeScope.Selection)
            {
                filter.퐱(TreeScope.Selection);
                FilterTree();
            }
        }


        private void AllKindsRadio_Checked(object sender, RoutedEventArgs e)
        {
            // The kind is read back through filter.퐴(), which NodeIsRequired also checks, so a
            // pass runs only when the kind changes.
            if (filter.퐴() != TreeType.All)
            {
                filter.퐱(TreeType.All);
                FilterTree();
            }
        }

        private void ModelKindRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (filter.퐴() != TreeType.Model)
            {
                filter.퐱(TreeType.Model);
                FilterTree();
            }
        }


        private void AnnotationKindRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (filter.퐴() != TreeType.Annotation)
            {
                filter.퐱(TreeType.Annotation);
                FilterTree();
            }
        }


        /// <summary>
        /// Handlers do nothing until Window_Loaded sets formLoaded, so selections made while binding do not
        /// start a filter pass. A pass runs only when the id actually changes.
        /// </summary>
        private void PhaseComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                // SelectedItem must not be null here, because its Id is read directly.
                var id = docTree.GetPhaseViewModel().SelectedItem.Id;

                if (id != phaseId)
                {
                    filter.퐱(phaseId = id);
                    FilterTree();
                }
            }
        }

        private void LevelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                var id = docTree.GetLevelViewModel().SelectedItem.Id;

                if (id != levelId)
                {
                    filter.퐴(levelId = id);
                    FilterTree();
                }
            }
        }

        private void FilterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                // This SelectedItem is also what NodeIsRequired passes to App.퐱 for every element
                // while a parameter filter is active.
                var id = docTree.GetFilterViewModel().SelectedItem.Id;

                if (id != filterId)
                {
                    filter.푝(filterId = id);
                    FilterTree();
                }
            }
        }

        private void WorksetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                var id = docTree.GetWorksetViewModel().SelectedItem.Id;

                if (id != worksetId)
                {
                    filter.퐩(worksetId = id);
                    FilterTree();
                }
            }
        }

        private void OptionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                var id = docTree.GetDesignOptionViewModel().SelectedItem.Id;

                if (id != optionId)
                {
                    filter.퐵(optionId = id);
                    FilterTree();
                }
            }
        }

        private void CreatorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                var id = docTree.GetCreatorViewModel().SelectedItem.Id;

                if (id != creatorId)
                {
                    filter.푧(creatorId = id);
                    FilterTree();
                }
            }
        }

        private void EditorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                var id = docTree.GetEditorViewModel().SelectedItem.Id;

                if (id != editorId)
                {
                    filter.푔(editorId = id);
                    FilterTree();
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
            // While App.퐀 is true, check changes send no request, so changes made by code on many
            // nodes do not each call the runner.
            if (!App.퐀)
            {
                action = a.af.퐴퐼();
                _commandRunner.퐱(this);
            }
        }

        private void ItemCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!App.퐀)
            {
                action = a.af.퐴폷();
                _commandRunner.퐱(this);
            }
        }
        
        /// <summary>
        /// Returns the highest checked nodes: a checked node is taken without looking inside it,
        /// and unchecked or null nodes are searched. For example, if category A is checked and
        /// category B holds one checked type, the result is A and that type.
        /// </summary>
        public static List<ElemNode> GetTopLevelCheckedNodes(ObservableCollection<ElemNode> nodes)
        {
            var result = new List<ElemNode>();

            foreach (var node in nodes)
                if (node.IsChecked == true)
                    result.Add(node);
                else
                    result.AddRange(GetTopLevelCheckedNodes(node.Children));

            return result;
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // The text is trimmed and lowercased to match the lowercased names in NodeIsRequired.
            var text = SearchTextBox.Text.Trim().ToLower();
            // A text equal to a.af.퐴푈() becomes a.af.퐣(), the value for which NodeIsRequired skips
            // the name test.
            if (text == a.af.퐴푈()) text = a.af.퐣();
            filter.퐱(text);
            FilterTree();
        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Invoking the button through its automation peer raises its Click event, so Enter
                // runs SearchButton_Click the same way a press does.
                var peer = new ButtonAutomationPeer(SearchButton);
                var invoker = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                invoker.Invoke();
            }
        }

        /// <summary>
        /// Each combo box is reset to its -1 entry, and formLoaded lets those handlers run their own passes;
        /// the final FilterTree() call covers the settings cleared by 퐑(). Each collection must contain a -1
        /// item, or First throws.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            filter.퐑();
            SearchTextBox.Text = a.af.퐴퐺();
            docTree.GetPhaseViewModel().SelectedItem = docTree.GetPhaseViewModel().PhaseCollection.First(f => f.Id == -1);
            docTree.GetLevelViewModel().SelectedItem = docTree.GetLevelViewModel().LevelCollection.First(f => f.Id == -1);
            docTree.GetFilterViewModel().SelectedItem = docTree.GetFilterViewModel().FilterCollection.First(f => f.Id == -1);

            docTree.GetWorksetViewModel().SelectedItem = docTree.GetWorksetViewModel().WorksetCollection.First(f => f.Id == -1);
            docTree.GetDesignOptionViewModel().SelectedItem = docTree.GetDesignOptionViewModel().OptionCollection.First(f => f.Id == -1);

            docTree.GetCreatorViewModel().SelectedItem = docTree.GetCreatorViewModel().CreatorCollection.First(f => f.Id == -1);
            docTree.GetEditorViewModel().SelectedItem = docTree.GetEditorViewModel().EditorCollection.First(f => f.Id == -1);

            FilterTree();
        }

        private void SyncSelectionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // No prompt is shown before Window_Loaded or when App.퐼 is not above App.폲. Choosing
            // No unchecks the box, which raises Unchecked rather than Checked, so the prompt does
            // not repeat.
            if (formLoaded && App.퐼 > App.폲)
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
