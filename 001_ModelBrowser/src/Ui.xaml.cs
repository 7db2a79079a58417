/*
 * Shows the active document's elements as a checkable tree and narrows it with scope, element
 * kind, combo-box and keyword filters. FilterTree walks every node in docData.nodeByIdDict,
 * decides each node's Visible flag through NodeIsRequired, memoizes answers in visCache, then
 * re-verifies the container nodes and refreshes the tree. Changes to the document are never made
 * directly: handlers set action (and selectedIdInt where needed) and raise the WPF-argument
 * external event with this window, so the work runs in the host API context. Expand, selection and
 * mouse-move handlers share expandedTreeItem, nodeLayoutUpdated and justFilteredTree to decide
 * what gets scrolled into view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModelBrowser;
using ModelBrowser.Components;
using ModelBrowser.DataModels;
using ModelBrowser.ViewModels;

namespace ModelBrowser
{
    public partial class Ui : Window
    {

        readonly Document _doc;
        readonly UIApplication _uiApp;
        readonly UIDocument _uiDoc;
        /// <summary>
        /// Parameter filter element resolved from filter.FilterId at the start of each FilterTree
        /// pass, or null when no filter is chosen; NodeIsRequired tests instances against it only
        /// when it is set.
        /// </summary>
        static ParameterFilterElement pFilter;
        /// <summary>
        /// Raised with a string argument; the handlers in this window only raise the WPF-argument
        /// handler below.
        /// </summary>
        EventHandlerWithStringArg _mExternalMethodStringArg;
        /// <summary>
        /// Raised with this window, so the handler can read action and selectedIdInt to decide what
        /// to do.
        /// </summary>
        EventHandlerWithWpfArg _mExternalMethodWpfArg;
        public DocumentData docData;
        public ObservableCollection<ElemNode> elemNodes;
        public ElementTreeViewModel _dataContext;
        public static ElemNode selectedNode;
        public static ElemNode checkedNode;
        public TreeViewItem selectedTreeItem;
        public TreeViewItem expandedTreeItem;
        public double expandedItemHeight;
        public ElemNode expandedPlaceholderNode;
        public ElemNode LastCheckedNode;
        public ElemNode LastUncheckedNode;
        public bool textCleared = false;
        /// <summary>
        /// Command name set just before raising _mExternalMethodWpfArg; values used here are
        /// OpenView, ShowInstance, SelectElems, DeselectElems and SelectNone.
        /// </summary>
        public string action = "";
        /// <summary>
        /// Combo-box filter ids mirrored as statics, with -1 meaning no restriction; NodeIsRequired
        /// reads these rather than the matching FilterConfig fields, so the selection handlers
        /// write both.
        /// </summary>
        public static int phaseId = -1;
        public static int levelId = -1;
        public static int filterId = -1;
        public static int worksetId = -1;
        public static int optionId = -1;
        public static int creatorId = -1;
        public static int editorId = -1;
        /// <summary>
        /// Placeholder shown while the search box is empty and unfocused; the search ignores it.
        /// </summary>
        public static string defaultSearchText = "<Type here to search>";
        /// <summary>
        /// Set in Window_Loaded; until then combo selection changes and the live-update prompt are
        /// ignored, so initial binding does not trigger filter passes or dialogs.
        /// </summary>
        public bool formLoaded = false;
        public List<ElemNode> selectedInstanceNodes = new List<ElemNode>();
        public List<ElemNode> selectedTypeNodes = new List<ElemNode>();
        public List<ElemNode> selectedFamNodes = new List<ElemNode>();
        public List<ElemNode> selectedCatNodes = new List<ElemNode>();
        public List<ElemNode> selectedProjectNodes = new List<ElemNode>();
        public List<ElemNode> topLevelCheckedNodes = new List<ElemNode>();
        public static TreeViewItem selectedItem;
        /// <summary>
        /// Id of the instance double-clicked last, read together with action by the external
        /// handler.
        /// </summary>
        public int selectedIdInt = -1;
        private static bool nodeLayoutUpdated = false;
        /// <summary>
        /// Ids visible in the active view or selected in the document; null means the View or
        /// Selection scope is not active and the check is skipped.
        /// </summary>
        public static List<int> visibleIdInts = null;
        public static List<int> selectedIdInts = null;
        /// <summary>
        /// Per-pass memo of node id to visibility, cleared at the start of every FilterTree so
        /// results from an earlier filter are not reused.
        /// </summary>
        public static Dictionary<int, bool> visCache = new Dictionary<int, bool>();
        /// <summary>
        /// Progress counters for the slow parameter-filter pass: visStep is the number of instances
        /// between progress ticks, and visLastStepIndex is where the last tick happened.
        /// </summary>
        public static int visIndex = 0;
        public static int visStep = 1;
        public static int visLastStepIndex = 1;
        /// <summary>
        /// Set after each filter pass so the next mouse move over the tree scrolls the last
        /// selected item back into view once.
        /// </summary>
        public static bool justFilteredTree = false;

        // ================
        // Filter Variables
        // ================

        public FilterConfig filter = new FilterConfig
        {
            Scope = TreeScope.Project,
            Type = TreeType.All,
            PhaseId = -1,
            LevelId = -1,
            FilterId = -1,
            WorksetId = -1,
            OptionId = -1,
            CreatorId = -1,
            EditorId = -1,
            KeyWords = ""
        };






        // =====================
        // Main Window Functions
        // =====================

        public Ui(
            UIApplication uiApp,
            EventHandlerWithStringArg evExternalMethodStringArg,
            EventHandlerWithWpfArg eExternalMethodWpfArg
        )
        {
            _uiApp = uiApp;
            // The document and its prebuilt node data come from the active document; App.docDict
            // must already hold an entry for App.activeDocTitle or the lookup throws
            // KeyNotFoundException.
            _uiDoc = uiApp.ActiveUIDocument;
            _doc = _uiDoc.Document;
            docData = App.docDict[App.activeDocTitle];

            InitializeComponent();
            // Runs after InitializeComponent because it refreshes elementTree.Items, and before
            // the view model is bound so the first display already carries filtered visibility.
            FilterTree();
            _dataContext = new ElementTreeViewModel(docData.allNodes);
            DataContext = _dataContext;
            phaseComboBox.DataContext = docData.PhaseModel;
            levelComboBox.DataContext = docData.LevelModel;
            filterComboBox.DataContext = docData.FilterModel;
            worksetComboBox.DataContext = docData.WorksetModel;
            designOptionComboBox.DataContext = docData.DesignOptionModel;
            creatorComboBox.DataContext = docData.CreatorModel;
            editorComboBox.DataContext = docData.EditorModel;
            searchTextBox.Text = defaultSearchText;

            // On large models live update starts unchecked; formLoaded is still false here, so no
            // warning dialog is shown.
            if (App.allElemsCount > App.highElemCountThreshold)
            {
                liveUpdateCheckBox.IsChecked = false;
            }

            _mExternalMethodStringArg = evExternalMethodStringArg;
            _mExternalMethodWpfArg = eExternalMethodWpfArg;

            // Handles cleanup and focus return to the main window when this window closes.
            Closed += MainWindow_Closed;

        }


        /// <summary>
        /// Recomputes visibility for the whole tree from the current filter. Instance nodes are
        /// tested directly; container nodes are visible when some descendant passes. App.filtering
        /// is true for the duration of the pass, and justFilteredTree is set at the end.
        /// </summary>
        public void FilterTree()
        {
            App.filtering = true;

            // Get View & Selection Filter
            visibleIdInts = filter.Scope == TreeScope.View
                ? App.GetVisibleIdsInActiveView()
                : null;

            selectedIdInts = filter.Scope == TreeScope.Selection
                ? App.GetSelectedIds()
                : null;

            List<int> typeIds = new List<int>();
            List<int> famIds = new List<int>();
            List<int> catIds = new List<int>();
            Dictionary<int, ElemNode> nodeByIdDict = docData.nodeByIdDict;

            // Get Filter
            ModelBrowser.Forms.FormProgress progForm = null;
            // A parameter filter is evaluated per instance through App.ElemPassesFilter, so only
            // this case shows a progress form, split into 20 steps plus one.
            if (filter.FilterId != -1)
            {
                pFilter = App.activeDocument.GetElement(new ElementId(filter.FilterId)) as ParameterFilterElement;
                int count = 20;
                progForm = App.ShowProgressForm("Filtering Elements - Can be slow in big models", count + 1);
                // Integer division: with 10,000 required elements visStep is 500, so the form
                // ticks after more than 500 instances since the last tick; fewer than 20 gives 0
                // and a tick on nearly every instance.
                visStep = App.requiredElemsCount / count;
            }
            else
                pFilter = null;

            // Set Visibility
            visCache.Clear();
            visIndex = 0;
            visLastStepIndex = 1;
            foreach (var kvp in nodeByIdDict)
            {
                ElemNode node = kvp.Value;
                if (node.Type == "Instance")
                {
                    visIndex++;
                    if (progForm != null && (visIndex - visLastStepIndex) > visStep)
                    {
                        progForm.Increment();
                        visLastStepIndex = visIndex;
                    }
                }
                // HasVisibleChildren may already have stored true for a node while checking one of
                // its ancestors, so the cached answer is reused instead of recomputing; dictionary
                // order is not tree order, so either can come first.
                if (visCache.ContainsKey(node.Id))
                    node.Visible = visCache[node.Id];
                else
                {
                    node.Visible = NodeIsRequired(node);
                    visCache[node.Id] = node.Visible;
                }

                // Only visible containers are collected; their stored state is re-verified after
                // every node has its final Visible flag.
                if (node.Visible)
                {
                    switch (node.Type)
                    {
                        case "Type":
                        case "SystemType":
                            typeIds.Add(node.Id);
                            break;
                        case "Family":
                        case "SystemFamily":
                            famIds.Add(node.Id);
                            break;
                        case "Category":
                            catIds.Add(node.Id);
                            break;
                    }
                }
            }

            // Verify Container State
            foreach (int id in typeIds)
            {
                ElemNode.VerifyContainerState(nodeByIdDict[id], false);
            }

            foreach (int id in famIds)
            {
                ElemNode.VerifyContainerState(nodeByIdDict[id], false);
            }

            foreach (int id in catIds)
            {
                ElemNode.VerifyContainerState(nodeByIdDict[id], false);
            }

            // Verify Project Container
            ElemNode.VerifyContainerState(nodeByIdDict[-1], false);

            App.filtering = false;
            // Items.Refresh makes the tree re-read the Visible flags set on the nodes above.
            elementTree.Items.Refresh();
            justFilteredTree = true;
            if (progForm != null)
                progForm.Close();
        }

        /// <summary>
        /// Decides whether one node passes the current filter. Instances must pass every active
        /// test; any failure returns false at once. Containers pass only through a passing
        /// descendant, so their own names and ids are not tested here.
        /// </summary>
        public bool NodeIsRequired(ElemNode node)
        {
            // The root is always shown, even when nothing below it passes.
            if (node.Type == "Project")
                return true;

            // Type Filter
            if (filter.Type == TreeType.Model && !node.IsModel)
                return false;
            if (filter.Type == TreeType.Annotation && node.IsModel)
                return false;

            if (node.Type == "Instance")
            {
                // View Filter - Element is visible in view
                if (visibleIdInts != null)
                {
                    if (!visibleIdInts.Contains(node.Id))
                        return false;
                }

                // Selection Filter - Element is selected
                if (selectedIdInts != null)
                {
                    if (!selectedIdInts.Contains(node.Id))
                        return false;
                }

                // Other Filters
                if (phaseId != -1 && !(node.PhaseId == phaseId))
                    return false;
                if (levelId != -1 && !(node.LevelId == levelId))
                    return false;
                if (worksetId != -1 && !(node.WorksetId == worksetId))
                    return false;
                if (optionId != -1 && !(node.OptionId == optionId))
                    return false;
                if (creatorId != -1 && !(node.CreatorId == creatorId))
                    return false;
                if (editorId != -1 && !(node.EditorId == editorId))
                    return false;
                // KeyWords is already trimmed and lowercased by searchButton_Click, so only the
                // node name is lowered here.
                if (filter.KeyWords != "")
                {
                    bool nameContains = node.Name.ToLower().Contains(filter.KeyWords);
                    // A match on any ancestor keeps the instance: searching "door" shows every
                    // instance under a family or category whose name contains "door", even when
                    // the instance name does not.
                    bool parentContains = ParentsHasKeyword(node._parent, filter.KeyWords);
                    if (!nameContains && !parentContains)
                        return false;
                }

                // Filter
                if (pFilter != null)
                {
                    FilterItem currentFilter = docData.FilterModel.SelectedItem;
                    if (!App.ElemPassesFilter(
                            node.Id,
                            currentFilter,
                            pFilter,
                            App.activeDocument
                    ))
                    {
                        return false;
                    }
                }
            }
            else
            {
                return HasVisibleChildren(node);
            }
            return true;
        }


        /// <summary>
        /// Depth-first search that stops at the first descendant which passes NodeIsRequired and
        /// returns false only when none does. A passing child is also recorded in visCache so
        /// FilterTree need not test it again.
        /// </summary>
        public bool HasVisibleChildren(ElemNode parent)
        {
            foreach (var child in parent.Children)
            {
                if (NodeIsRequired(child))
                {
                    visCache[child.Id] = true;
                    return true;
                }
                else if (HasVisibleChildren(child))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the _parent chain upward comparing lowercased names with the keyword; the links
        /// come from PostProcessNodes, and the walk ends at a node whose parent is null.
        /// </summary>
        public static bool ParentsHasKeyword(ElemNode parent, string keyword)
        {
            if (parent.Name.ToLower().Contains(keyword))
                return true;
            else if (parent._parent != null)
                return ParentsHasKeyword(parent._parent, keyword);
            else
                return false;
        }

        /// <summary>
        /// Visibility is carried on the nodes themselves, so this returns the active document's
        /// full node collection whatever filter is passed.
        /// </summary>
        public static ObservableCollection<ElemNode> GetFilteredData(FilterConfig filter)
        {
            DocumentData docData = App.docDict[App.activeDocTitle];
            return docData.allNodes;
        }

        /// <summary>
        /// Reloads the node data for the current active document, refilters it and binds a fresh
        /// view model, so the tree follows a document switch.
        /// </summary>
        public void RecreateTreeView()
        {
            docData = App.docDict[App.activeDocTitle];
            FilterTree();
            _dataContext = new ElementTreeViewModel(docData.allNodes);
            DataContext = _dataContext;
        }

        public void UpdateTreeView()
        {
            FilterTree();
        }





        /// <summary>
        /// Gives each type node that still has a zero count the number of its direct children, for
        /// example 3 instance children give 3, and recurses through the whole tree.
        /// </summary>
        public void SetSystemTypeCount(ObservableCollection<ElemNode> nodes)
        {
            foreach (var node in nodes)
            {
                if (node.Count == 0 && (node.Type == "SystemType" || node.Type == "Type"))
                {
                    node.Count = node.Children.Count;
                }
                SetSystemTypeCount(node.Children);
            }
        }

        /// <summary>
        /// Sets family counts and _parent links in one pass. A family's count is read from its
        /// children before the recursion reaches them, so type counts must already be set, for
        /// example by SetSystemTypeCount; types with 4 and 2 give the family 6. Loading
        /// placeholders are left out of the sum.
        /// </summary>
        public void PostProcessNodes(ObservableCollection<ElemNode> nodes, ElemNode parentNode = null)
        {
            foreach (var node in nodes)
            {
                if (node.Type == "SystemFamily" || node.Type == "Family")
                {
                    int totalCount = 0;
                    foreach (var child in node.Children)
                    {
                        if (child.Type != "LoadingNode")
                            totalCount += child.Count;
                    }
                    node.Count = totalCount;
                }
                // The root nodes get the default null parent, which is what ends the upward
                // keyword walk.
                node._parent = parentNode;
                PostProcessNodes(node.Children, node);
            }
        }

        private void elementTree_MouseMove(object sender, MouseEventArgs e)
        {
            // A mouse move means any expand or load gesture has finished, so a double-click after
            // it is treated as a real double-click.
            App.expandingNode = false;
            App.loadingNode = false;

            // After a filter pass, the first mouse move scrolls back to the last selected item,
            // because the refresh may have collapsed or moved it. Any pending scroll for an
            // expanded item is then dropped, with its layout handler.
            if ((justFilteredTree) && (selectedTreeItem != null))
            {
                selectedTreeItem.BringIntoView();
                justFilteredTree = false;
                if (expandedTreeItem != null) expandedTreeItem.LayoutUpdated -= TreeItem_LayoutUpdated;
                expandedTreeItem = null;

            }

            // After the expanded item's children have been laid out and the last child revealed,
            // scroll back to the expanded item using its height before expansion, then stop
            // tracking it. The rectangle reaches 1000 units left of the item so the area to its
            // left is revealed too.
            if ((expandedTreeItem != null) && (nodeLayoutUpdated == true))
            {
                Rect bounds = new Rect(
                    -1000,
                    0,
                    expandedTreeItem.ActualWidth + 1000,
                    expandedItemHeight
                );
                expandedTreeItem.BringIntoView(bounds);
                expandedTreeItem.LayoutUpdated -= TreeItem_LayoutUpdated;
                expandedTreeItem = null;
            }
        }
        /// <summary>
        /// Double-clicking an instance either opens it as a view or shows it in the model;
        /// containers are ignored, as are double-clicks that were really part of expanding a node.
        /// </summary>
        private void TreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            selectedItem = e.Source as TreeViewItem;

            App.selectedNode = _dataContext.SelectedTreeItem;

            if (selectedItem != null && App.selectedNode != null)
            {
                if (!App.expandingNode)
                {
                    if (App.selectedNode.Type == "Instance")
                    {
                        selectedIdInt = App.selectedNode.Id;
                        action = "OpenView";
                        if (!App.selectedNode.IsView)
                        {
                            action = "ShowInstance";
                        }
                        _mExternalMethodWpfArg.Raise(this);
                    }
                }
            }

        }
        /// <summary>
        /// Tracks one expansion at a time: later Expanded events, including ones bubbling up from
        /// nested items, are ignored until MouseMove or a filter pass clears expandedTreeItem.
        /// </summary>
        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            if (expandedTreeItem != null)
                return;
            expandedTreeItem = e.Source as TreeViewItem;

            if (expandedTreeItem == null)
                return;

            // The height is recorded before the children appear so the later scroll-back targets
            // only the item's own row.
            expandedItemHeight = expandedTreeItem.ActualHeight;
            nodeLayoutUpdated = false;

            if (expandedTreeItem != null)
                expandedTreeItem.LayoutUpdated += TreeItem_LayoutUpdated;
            else
                nodeLayoutUpdated = true;
        }

        /// <summary>
        /// App.updatingSelection is true while check states are being set from code; without this
        /// guard those changes would be sent back to the document as new selection requests.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!App.updatingSelection)
            {
                action = "SelectElems";
                _mExternalMethodWpfArg.Raise(this);
            }
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!App.updatingSelection)
            {
                action = "DeselectElems";
                _mExternalMethodWpfArg.Raise(this);
            }
        }

        /// <summary>
        /// Copies a node's check state, including the indeterminate null, to every descendant.
        /// </summary>
        public static void SyncChildrenCheckStates(ElemNode node)
        {
            foreach (var child in node.Children)
            {
                child.IsChecked = node.IsChecked;
                SyncChildrenCheckStates(child);
            }
        }

        /// <summary>
        /// Returns the highest nodes whose state is fully checked. A node that is unchecked or
        /// partly checked is searched further, so a checked family yields only the family and not
        /// its types or instances.
        /// </summary>
        public static List<ElemNode> GetTopLevelCheckedNodes(ObservableCollection<ElemNode> allNodes)
        {
            List<ElemNode> checkedNodes = new List<ElemNode>();
            foreach (var node in allNodes)
            {
                if (node.IsChecked == true)
                {
                    checkedNodes.Add(node);
                }
                else
                {
                    checkedNodes.AddRange(GetTopLevelCheckedNodes(node.Children));
                }
            }

            return checkedNodes;
        }

        /// <summary>
        /// Runs once per expansion: on the first layout pass it reveals the last child so the new
        /// content comes into view, then sets nodeLayoutUpdated so MouseMove can scroll back to the
        /// expanded item. If the last child has no container yet, nothing is scrolled but the flag
        /// is still set.
        /// </summary>
        private void TreeItem_LayoutUpdated(object sender, EventArgs e)
        {
            if (nodeLayoutUpdated)
                return;

            TreeViewItem treeItem = expandedTreeItem;
            if (treeItem != null)
            {
                TreeViewItem childTreeItem = treeItem.ItemContainerGenerator.ContainerFromIndex(treeItem.Items.Count - 1) as TreeViewItem;

                if (childTreeItem != null)
                {
                    Rect bounds = new Rect(
                        -1000,
                        0,
                        childTreeItem.ActualWidth + 1000,
                        childTreeItem.ActualHeight
                    );
                    childTreeItem.BringIntoView(bounds);
                }
                nodeLayoutUpdated = true;
            }
        }


        /// <summary>
        /// OriginalSource is the nested item actually selected; only visible items are remembered,
        /// because hidden items cannot be brought into view after filtering.
        /// </summary>
        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem selectedItem = e.OriginalSource as TreeViewItem;

            if (selectedItem.Visibility == Visibility.Visible)
            { 
                selectedTreeItem = selectedItem;
            }
        }

        /// <summary>
        /// Automatic scroll requests from tree items are cancelled unless an expansion is being
        /// tracked, so focus and selection do not move the view on their own.
        /// </summary>
        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (expandedTreeItem == null)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Collapses everything below the root; the root node itself stays expanded.
        /// </summary>
        private void collapseAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var node in _dataContext.ElemCollection[0].Children)
            {
                CollapseAll(node);
            }
        }

        private void searchButton_Click(object sender, RoutedEventArgs e)
        {
            // The text is lowercased before the placeholder check, which is why the comparison
            // uses the lowercase form of defaultSearchText; an empty result turns the keyword
            // filter off.
            var keyWords = searchTextBox.Text.Trim().ToLower();
            if (keyWords == "<type here to search>")
                keyWords = "";
            filter.KeyWords = keyWords;
            FilterTree();
        }
        private void CollapseAll(ElemNode parentNode)
        {
            parentNode.IsExpanded = false;
            foreach (var node in parentNode.Children)
            {
                CollapseAll(node);
            }
        }

        private void selectAllButton_Click(object sender, RoutedEventArgs e)
        {
            // The root's count gives the number of elements a select-all would check; above
            // App.highElemCountThreshold the user must confirm first.
            int selectionCount = _dataContext.ElemCollection[0].Count;
            if (selectionCount > App.highElemCountThreshold)
            {
                string message = $"Selecting {selectionCount.ToString()} elements at once can be slow. Do you want to proceed?";
                MessageBoxResult res = MessageBox.Show(
                    message,
                    "Warning",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question
                );
                if (res == MessageBoxResult.No)
                    return;
            }
            // Only the root is checked here; spreading the state to its descendants is left to
            // ElemNode and the Checked handler.
            _dataContext.ElemCollection[0].IsChecked = true;
        }

        private void SelectAll(ElemNode parentNode)
        {
            parentNode.IsChecked = true;
            foreach (var node in parentNode.Children)
            {
                SelectAll(node);
            }
        }

        /// <summary>
        /// Clearing the selection is done by the external handler, which has the API context needed
        /// to change the document selection.
        /// </summary>
        private void selectNoneButton_Click(object sender, RoutedEventArgs e)
        {
            action = "SelectNone";
            _mExternalMethodWpfArg.Raise(this);
        }

        private void DeselectAll(ElemNode parentNode)
        {
            parentNode.IsChecked = false;
            foreach (var node in parentNode.Children)
            {
                DeselectAll(node);
            }
        }

        private void refreshButton_Click(object sender, RoutedEventArgs e)
        {
            // The node data is rebuilt first so the filter pass works on current element data;
            // PendingRefresh is then cleared on the view model.
            App.ForceRefresh();
            FilterTree();
            _dataContext.PendingRefresh = false;
        }

        private void searchTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // textCleared makes the placeholder clear only once, until focus loss restores it on
            // an empty box.
            if (!textCleared && searchTextBox.Text.Contains(defaultSearchText))
            {
                searchTextBox.Text = "";
                textCleared = true;
            }
        }

        private void searchTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (searchTextBox.Text.Length == 0)
            {
                searchTextBox.Text = defaultSearchText;
                textCleared = false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            formLoaded = true;
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the App reference lets a new window be created next time; focus then goes
            // back to the main application window, and any failure there is ignored.
            App.m_MyForm = null;
            this.Close();
            try
            {
                ModelBrowser.Components.LibUser32.SetForegroundWindow(App.revit_window.Handle);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each scope and kind handler only refilters when the value actually changes, because
        /// Checked also fires when buttons are set from code, such as in clearFiltersButton_Click.
        /// </summary>
        private void projectRadioButton_Checked(object sender, RoutedEventArgs e)
        {

            if (filter.Scope != TreeScope.Project)
            {
                filter.Scope = TreeScope.Project;
                FilterTree();
            }

        }
        private void viewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (filter.Scope != TreeScope.View)
            {
                filter.Scope = TreeScope.View;
                FilterTree();
            }
        }
        private void selectionRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (filter.Scope != TreeScope.Selection)
            {
                filter.Scope = TreeScope.Selection;
                FilterTree();
            }
        }
        private void allTypesRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (filter.Type != TreeType.All)
            {
                filter.Type = TreeType.All;
                FilterTree();
            }
        }
        private void modelRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (filter.Type != TreeType.Model)
            {
                filter.Type = TreeType.Model;
                FilterTree();
            }
        }
        private void annotationRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (filter.Type != TreeType.Annotation)
            {
                filter.Type = TreeType.Annotation;
                FilterTree();
            }
        }
        private void phaseComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until the window has loaded. The new id is written to both the FilterConfig
            // and the static field that NodeIsRequired reads, and a filter pass runs only when the
            // id differs.
            if (formLoaded)
            {
                int newPhaseId = docData.PhaseModel.SelectedItem.Id;
                if (newPhaseId != phaseId)
                {
                    filter.PhaseId = phaseId = newPhaseId;
                    FilterTree();
                }
            }
        }
        private void levelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                int newLevelId = docData.LevelModel.SelectedItem.Id;
                if (newLevelId != levelId)
                {
                    filter.LevelId = levelId = newLevelId;
                    FilterTree();
                }
            }
        }
        private void filterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                int newFilterId = docData.FilterModel.SelectedItem.Id;
                if (newFilterId != filterId)
                {
                    filter.FilterId = filterId = newFilterId;
                    FilterTree();
                }
            }
        }
        private void worksetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                int newWorksetId = docData.WorksetModel.SelectedItem.Id;
                if (newWorksetId != worksetId)
                {
                    filter.WorksetId = worksetId = newWorksetId;
                    FilterTree();
                }
            }
        }
        private void designOptionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                int newOptionId = docData.DesignOptionModel.SelectedItem.Id;
                if (newOptionId != optionId)
                {
                    filter.OptionId = optionId = newOptionId;
                    FilterTree();
                }
            }
        }
        private void creatorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                int newCreatorId = docData.CreatorModel.SelectedItem.Id;
                if (newCreatorId != creatorId)
                {
                    filter.CreatorId = creatorId = newCreatorId;
                    FilterTree();
                }
            }
        }
        private void editorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formLoaded)
            {
                int newEditorId = docData.EditorModel.SelectedItem.Id;
                if (newEditorId != editorId)
                {
                    filter.EditorId = editorId = newEditorId;
                    FilterTree();
                }
            }
        }
        /// <summary>
        /// Typing does not filter; the search runs from the search button or the Enter key.
        /// </summary>
        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Shows a modal About dialog owned by this window, so it stays above it.
        /// </summary>
        private void aboutImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var window = new ModelBrowser.Forms.FormAbout();
            window.Owner = this;
            window.ShowDialog();
        }

        private void youtubeImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens a fixed web page with the system's default handler for web addresses.
            Process.Start("https://videos.example/channel/tutorials");
        }
        private void clearFiltersButton_Click(object sender, RoutedEventArgs e)
        {
            // Reset clears the FilterConfig, while the static ids are cleared through the combo
            // handlers as each selection goes back to the -1 item.
            filter.Reset();
            projectRadioButton.IsChecked = true;
            allTypesRadioButton.IsChecked = true;
            searchTextBox.Text = "<Type here to search>";
            textCleared = false;

            // Each combo collection must contain an item with id -1, or First throws
            // InvalidOperationException. Every combo whose selection changes here raises its
            // handler and may run its own filter pass.
            docData.PhaseModel.SelectedItem = docData.PhaseModel.PhaseCollection.First(x => x.Id == -1);
            docData.LevelModel.SelectedItem = docData.LevelModel.LevelCollection.First(x => x.Id == -1);
            docData.FilterModel.SelectedItem = docData.FilterModel.FilterCollection.First(x => x.Id == -1);
            docData.WorksetModel.SelectedItem = docData.WorksetModel.WorksetCollection.First(x => x.Id == -1);
            docData.DesignOptionModel.SelectedItem = docData.DesignOptionModel.OptionCollection.First(x => x.Id == -1);
            docData.CreatorModel.SelectedItem = docData.CreatorModel.CreatorCollection.First(x => x.Id == -1);
            docData.EditorModel.SelectedItem = docData.EditorModel.EditorCollection.First(x => x.Id == -1);

            // A final pass makes sure the tree is refiltered even when no combo or radio button
            // actually changed.
            FilterTree();
        }

        private void liveUpdateCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Only prompts after load and on large models; answering No unchecks the box again.
            if (formLoaded && App.allElemsCount > App.highElemCountThreshold)
            {
                string message = $"Full live update can be slow on this model which has {App.allElemsCount.ToString()} elements. Do you still want to proceed?";
                MessageBoxResult res = MessageBox.Show(
                    message,
                    "Warning",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question
                );
                if (res == MessageBoxResult.No)
                    liveUpdateCheckBox.IsChecked = false;
            }
        }

        private void elementTree_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The tree tooltip is suppressed once it has closed three times; the count lives on
            // App, so it is shared beyond this window.
            if (App.treeTooltipShowCount >= 3)
                e.Handled = true;
        }

        private void elementTree_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
            App.treeTooltipShowCount++;
        }

        private void searchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter triggers the search button through its automation peer, so its Click
                // handler runs exactly as if the button had been pressed.
                var button = new System.Windows.Automation.Peers.ButtonAutomationPeer(searchButton);
                var invokeProv = button.GetPattern(System.Windows.Automation.Peers.PatternInterface.Invoke) as System.Windows.Automation.Provider.IInvokeProvider;
                invokeProv.Invoke();
            }
        }
    }
}
