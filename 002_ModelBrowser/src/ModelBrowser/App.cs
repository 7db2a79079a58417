/*
 * Builds and maintains, inside Revit, a per-document tree of category, family, type and element
 * nodes that a BrowserWindow displays and filters by phase, level, view filter, workset, design
 * option, creator and editor. OnStartup adds a ribbon button and an Idling handler; ShowBrowser
 * builds or reuses the DocTree cached for the active document in loadedTrees (keyed by document
 * title) and opens the window. BuildTree fills the filter lists first, then category nodes, then
 * elements, each element passing through AddElement, GetDisplayName, CreateNode and
 * AddParentNodes, which hash names into synthetic family and type ids. Revit events then patch or
 * flag the cached trees: DocumentChanged goes through docChangedCommon, ViewActivated switches the
 * current tree, and Idling mirrors the Revit selection into node check states. Most state lives in
 * static fields shared by all of these paths, including the category filter used for incremental
 * adds and the creator, editor and system-workset dictionaries.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ModelBrowser.DataModels;
using ModelBrowser.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ModelBrowser {
  /// <summary>
  /// Holds the add-in entry points together with a static hub of shared state; the handlers below,
  /// the browser window and BuildTree all read and write the same static fields, so a value set in
  /// one event (for example _docID) is what every later call sees.
  /// </summary>
  class App : IExternalApplication
  {
    /// <summary>
    /// Set in OnStartup; At_currentDoc_ViewActivated uses it to detach itself when no browser
    /// window is open.
    /// </summary>
    public static UIControlledApplication _uiCtrApp;
    /// <summary>
    /// _uiApp and _app stay null until the first Idling event, the first point where a
    /// UIApplication is available; RebuildCurrentTree, GetVisibleElementIds and ReloadWithSettings
    /// read _uiApp, and OnShutdown and DocumentClosed read _app.
    /// </summary>
    public static UIApplication _uiApp;
    public static Autodesk.Revit.ApplicationServices.Application _app;
    /// <summary>
    /// ShowBrowser sets both _doc and _currentDoc, but only _currentDoc follows later document
    /// switches in ViewActivated, so _doc keeps the document the window was opened on.
    /// </summary>
    public static Autodesk.Revit.DB.Document _doc;
    public static string _path;
    public static string _fileName;
    public static ElemNode _currentNode;
    public static string _filterConfigPath;
    public static string _layoutConfigPath;
    public static string _configPath;
    public static string _exeFolder;
    public static string _bundleLocation;
    /// <summary>
    /// The active document's title, used as the key into loadedTrees and dicHs_SelectedInView; two
    /// open documents with equal titles share one entry.
    /// </summary>
    public static string _docID = null;
    public static Autodesk.Revit.DB.Document _currentDoc;
    /// <summary>
    /// Captured by AddCategoryNode when it meets the views category.
    /// </summary>
    public static int _viewsCategoryId;
    public static bool _isReady;
    /// <summary>
    /// Revit's main window handle, set as the WPF owner of the browser and progress windows.
    /// </summary>
    public static IntPtr _hwnd;
    /// <summary>
    /// Kept by ShowBrowser so docChangedCommon can post the filters-added and filters-deleted
    /// messages.
    /// </summary>
    public static ExternalMessenger _notifier;

    // add-in start ------------------------------
    public Result OnStartup(UIControlledApplication a) {
      // Clears the window reference and keeps this instance in thisApp, next to the static fields
      // the rest of the class uses.
      RBrowser = null;
      thisApp = this;
      _uiCtrApp = a;

      // get current .dll path
      string exe_path = System.Reflection.Assembly.GetExecutingAssembly().Location;
      // The folder key is the dll file name without extension with "ModelBrowser" replaced by the
      // separator string; for ModelBrowser.dll it is just the separator, while a differently named
      // dll keeps the rest of its name in the key.
      _exeFolder = System.IO.Path.GetFileNameWithoutExtension(exe_path).Replace("ModelBrowser", Strings.Separator());
      _bundleLocation = _exeFolder + Strings.Separator() + verA;
      // The three config paths share one scheme, app-data folder + prefix + folder key + infix +
      // version + extension, and differ only by prefix, so each version and build key gets its own
      // config, filter and layout file; the folder itself is only created further down.
      _configPath = 컨피그파일경로_App데이터폴더 + Strings.ConfigPrefix() + _exeFolder + Strings.ConfigInfix() + verA + Strings.ConfigExtension();
      _filterConfigPath = 컨피그파일경로_App데이터폴더 + Strings.FilterConfigPrefix() + _exeFolder + Strings.ConfigInfix() + verA + Strings.ConfigExtension();
      _layoutConfigPath = 컨피그파일경로_App데이터폴더 + Strings.LayoutConfigPrefix() + _exeFolder + Strings.ConfigInfix() + verA + Strings.ConfigExtension();

      // title options
      string title = "BROWSER FOR REVIT";
      string tooltip = "BROWSER FOR REVIT";

      // The panel is found or created by CrtRibbonPanel, and the button data points at this
      // assembly through exe_path.
      RibbonPanel rbbn_pnl = CrtRibbonPanel(a);
      PushButtonData btn_data = new PushButtonData(title, title, exe_path, "ModelBrowser.App");
      PushButton pbtn = rbbn_pnl.AddItem(btn_data) as PushButton;
      pbtn.ToolTip = tooltip;

      // Set the large image shown on button
      Uri image_path = new Uri(Strings.LargeImageUri());
      pbtn.LargeImage = new BitmapImage(image_path);

      Uri img_path = new Uri(Strings.SmallImageUri());
      pbtn.Image = new BitmapImage(img_path);

      // Pressing F1 over the ribbon button opens this help URL.
      ContextualHelp context = new ContextualHelp(
        ContextualHelpType.Url, Strings.HelpUrl());
      pbtn.SetContextualHelp(context);
      // Stored before any window exists because ShowBrowser and ShowProgress set it as the owner
      // of the windows they create.
      _hwnd = a.MainWindowHandle;
      // Idling is the only event attached here; its first run also captures the UIApplication into
      // _uiApp and _app.
      a.Idling += At_uiApp_Idling;
      // When the XML settings store is enabled, its path is resolved for the version and written
      // once at startup; verA is normally already set by the static initializer, which runs before
      // OnStartup.
      if (systemController.IsXmlEnabled()) {
        if (verA == null)
        {
          verA = systemController.LoadXmlVersion();
        }
        xmlPath = systemController.GetXmlFilePath(verA);
        systemController.SaveXml(xmlPath);
      }

      // App 데이터 파일
      if (!System.IO.Directory.Exists(컨피그파일경로_App데이터폴더)) {
        System.IO.Directory.CreateDirectory(컨피그파일경로_App데이터폴더);
      }
      // 로컬 데이터 파일
      if (!System.IO.Directory.Exists(컨피그파일경로_로컬)) {
        System.IO.Directory.CreateDirectory(컨피그파일경로_로컬);
      }

      return Result.Succeeded;
    }
    // add-in end ----------------------------------

    public Result OnShutdown(UIControlledApplication a) {
      // Handlers are detached inside this block only, so shutdown removes them only when the
      // window is still open.
      if (RBrowser != null) {
        RBrowser.Close();
        RBrowser = null;
        a.Idling -= At_uiApp_Idling;
        a.ControlledApplication.DocumentChanged -= At_currentDoc_DocumentChanged;
        a.ControlledApplication.DocumentClosing -= At_currentDoc_DocumentClosing;
        a.ControlledApplication.DocumentClosed -= At_currentDoc_DocumentClosed;
        _app.DocumentWorksharingEnabled -= At_currentDoc_WorksharingEnabled;
        a.ViewActivated -= At_currentDoc_ViewActivated;
      }
      // xmlChanged is set by ReloadWithSettings, so the XML is written back at shutdown only after
      // a different settings file was loaded during the session.
      if (xmlChanged) {
        systemController.SaveXml(xmlPath);
      }
      return Result.Succeeded;
    }

    /// <summary>
    /// The order of steps matters: GetWorksets fills dic_Workset_system, which GetWorksetId reads
    /// for every element; category nodes must exist before AddElements builds its category filter
    /// from tree.CategoryIds; MoveSheetPlacedViews needs the sheet data that RegisterSheetItems
    /// gathered while elements were added; and creators and editors come last because
    /// GetCreatorEditorIds fills their dictionaries during element adds. Each view model receives
    /// the saved selection from settings.
    /// </summary>
    public static void BuildTree(DocTree tree, Autodesk.Revit.DB.Document doc, FilterSettings settings) {
      tree.Phases = GetPhases(doc);
      tree.PhaseViewModel = new PhaseViewModel(tree.Phases, settings.Phase);
      tree.Levels = GetLevels(doc);
      tree.LevelViewModel = new LevelViewModel(tree.Levels, settings.Level);
      tree.Filters = GetFilters(doc);
      tree.FilterViewModel = new FilterViewModel(tree.Filters, settings.Filter);
      tree.Worksets = GetWorksets(doc);
      tree.WorksetViewModel = new WorksetViewModel(tree.Worksets, settings.Workset);
      tree.Options = GetDesignOptions(doc);
      tree.OptionViewModel = new DesignOptionViewModel(tree.Options, settings.Option);
      // The workset table is cached on the tree for GetWorksetId and WorksetsChanged; it stays
      // null for non-workshared documents, which makes WorksetsChanged return false.
      if (doc.IsWorkshared) {
        tree.WorksetTable = doc.GetWorksetTable();
      }
      // Root, group and view-group nodes are added around AddCategoryNodes because category nodes
      // refer to tree.ViewsParentId and tree.GroupsNodeId.
      DocTree.AddRootNodes(doc, tree);
      AddCategoryNodes(doc, tree);
      DocTree.AddGroupNodes(tree);
      DocTree.AddViewGroupNodes(tree);
      AddElements(doc, tree);
      MoveSheetPlacedViews(tree);
      tree.Creators = GetCreators();
      tree.CreatorViewModel = new CreatorViewModel(tree.Creators, settings.Creator);
      tree.Editors = GetEditors();
      tree.EditorViewModel = new EditorViewModel(tree.Editors, settings.Editor);
    }

    /// <summary>
    /// Reparents legend and schedule view nodes into placed or unplaced groups using the ids
    /// RegisterSheetItems collected. Each target parent id must already be in NodesById or the
    /// indexer throws KeyNotFoundException. Example: legend 501 listed in LegendsOnSheets moves
    /// under PlacedLegendParentId, while legend 502, not listed, goes under LegendParentId.
    /// </summary>
    public static void MoveSheetPlacedViews(DocTree tree) {
      foreach (KeyValuePair<int, ElemNode> pair in tree.LegendNodes) {
        ElemNode node = pair.Value;
        ElemNode oldParent = node._parent;
        int parentId = tree.LegendParentId;
        if (tree.LegendsOnSheets.Contains(pair.Key)) {
          parentId = tree.PlacedLegendParentId;
        }
        ElemNode newParent = tree.NodesById[parentId];
        MoveNode(node, oldParent, newParent);
      }
      foreach (KeyValuePair<int, ElemNode> pair in tree.ScheduleNodes) {
        ElemNode node = pair.Value;
        ElemNode oldParent = node._parent;
        int parentId = tree.ScheduleParentId;
        if (tree.SchedulesOnSheets.Contains(pair.Key)) {
          parentId = tree.PlacedScheduleParentId;
        }
        ElemNode newParent = tree.NodesById[parentId];
        MoveNode(node, oldParent, newParent);
      }
    }

    /// <summary>
    /// Keeps the object link _parent and the numeric ParentId in step with the Children lists; with
    /// a null newParent the node is only detached and keeps its old parent fields.
    /// </summary>
    public static void MoveNode(ElemNode node, ElemNode oldParent, ElemNode newParent) {
      if (oldParent != null) {
        oldParent.Children.Remove(node);
      }
      if (newParent != null) {
        newParent.Children.Add(node);
        node._parent = newParent;
        node.ParentId = newParent.Id;
      }
    }

    /// <summary>
    /// Rebuilds the current document's tree from scratch with the window's live settings
    /// (ShowBrowser uses the static filterSettings instead), then replaces the cached tree and
    /// rebinds the window; RBrowser and _uiApp must be non-null.
    /// </summary>
    public static void RebuildCurrentTree() {
      DocTree tree = new DocTree();
      BuildTree(tree, _currentDoc, RBrowser.Settings);
      // Rebuilt nodes start unchecked, so the current Revit selection is reapplied; selected ids
      // without a node are ignored.
      List<int> selectedIds = _uiApp.ActiveUIDocument.Selection.GetElementIds()
        .Select(elemId => elemId.IntegerValue).ToList();
      foreach (int id in selectedIds) {
        if (tree.NodesById.ContainsKey(id)) {
          tree.NodesById[id].IsChecked = true;
        }
      }
      tree.UpdateNeeded = false;
      loadedTrees[_docID] = tree;
      UpdateXaml(tree);
    }

    public static void ShowBrowser(UIApplication uiApp, ExternalMessenger notifier, BrowserEventHandler handler) {
      // A second call while the window is open returns at once, without rebuilding or rebinding
      // anything.
      if (RBrowser != null) {
        return;
      }
      _notifier = notifier;
      Autodesk.Revit.DB.Document doc = uiApp.ActiveUIDocument.Document;
      _doc = doc;
      _docID = doc.Title;
      _currentDoc = doc;
      _path = doc.PathName;
      // _fileName is only set for a document that has never been saved (empty PathName); otherwise
      // it keeps whatever value it had.
      if (_path.Length == 0) {
        _fileName = doc.Title;
      }
      // The view count is collected once per document title and then reused from the cache.
      if (!viewCountByDoc.ContainsKey(_docID)) {
        viewCountByDoc[_docID] = new FilteredElementCollector(doc).OfClass(typeof(View))
          .WhereElementIsNotElementType().GetElementCount();
      }
      isWorkshared = doc.IsWorkshared;
      // Three cases: no cached tree, so build one; a cached tree flagged UpdateNeeded by events
      // that arrived while it was not shown, so clear and rebuild it in place; a current cached
      // tree, reused as it is.
      if (!loadedTrees.ContainsKey(_docID)) {
        DocTree tree = new DocTree();
        BuildTree(tree, doc, filterSettings);
        tree.UpdateNeeded = false;
        loadedTrees[_docID] = tree;
      }
      else {
        DocTree tree = loadedTrees[_docID];
        if (tree.UpdateNeeded) {
          DocTree.Clear(tree);
          BuildTree(tree, doc, filterSettings);
          tree.UpdateNeeded = false;
          loadedTrees[_docID] = tree;
        }
        else {
          tree.UpdateNeeded = false;
        }
      }
      // Re_Browse_Ckd is reset to false when the last document closes, so the first-open message
      // is sent again on the next open after that.
      if (!Re_Browse_Ckd) {
        notifier.Send(Strings.FirstOpenMessage());
      }
      RBrowser = new BrowserWindow(uiApp, notifier, handler);
      // Owning the modeless window by Revit's main window handle ties it to Revit's window.
      WindowInteropHelper helper = new WindowInteropHelper(RBrowser);
      helper.Owner = _hwnd;
      RBrowser.Show();
    }

    /// <summary>
    /// Turns one Revit element into a tree node, or returns null when it has no category, fails the
    /// category filter or fails IsValidElement. Imports, classes ending in the generic suffix and
    /// openings go to their own builders before the filter check, so the filter never rejects them.
    /// skipFilter is true during a full build, where the collector has already applied
    /// filter_Cllctr_OfClass, and false for elements added through DocumentChanged.
    /// </summary>
    public static ElemNode AddElement(Autodesk.Revit.DB.Document doc, Element elem, DocTree tree, bool skipFilter = false) {
      Category category = elem.Category;
      if (category == null) {
        return null;
      }
      string className = elem.GetType().Name;
      if (className == Strings.ImportInstanceClass()) {
        ImportInstance import = elem as ImportInstance;
        return AddImportInstance(import, doc, tree);
      }
      if (className.EndsWith(Strings.GenericClassSuffix())) {
        return AddGenericElement(elem, doc, tree);
      }
      if (className == Strings.OpeningClass()) {
        return AddOpening(elem, doc, tree);
      }
      // filter_Cllctr_OfClass is static and replaced by every AddElements call, so incremental
      // adds are checked against the categories of the most recently built tree.
      if (!skipFilter && !filter_Cllctr_OfClass.PassesFilter(elem)) {
        return null;
      }
      int id = elem.Id.IntegerValue;
      ElemInfo info = new ElemInfo {
        Element = elem,
        Id = id,
        Name = elem.Name,
        Category = category,
        CategoryName = category.Name,
        CategoryId = category.Id.IntegerValue,
        ClassName = className
      };
      if (!IsValidElement(elem, info.CategoryName, doc)) {
        return null;
      }
      // collectedCount counts only elements that pass validation, while elementCount counts what
      // the collector returned.
      collectedCount++;
      // Type data comes from the Revit type; for a family symbol the family's own name and id
      // replace the type's FamilyName. An element with no type leaves FamilyId and TypeId at 0,
      // and AddParentNodes then derives them from names.
      ElementType elemType = doc.GetElement(elem.GetTypeId()) as ElementType;
      if (elemType != null) {
        info.TypeName = elem.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).AsValueString();
        info.TypeId = elemType.Id.IntegerValue;
        info.FamilyName = elemType.FamilyName;
        FamilySymbol symbol = elemType as FamilySymbol;
        if (symbol != null) {
          Family family = symbol.Family;
          info.FamilyName = family.Name;
          info.FamilyId = family.Id.IntegerValue;
        }
      }
      bool isNumbered = false;
      // GetDisplayName may also overwrite the family and type names and ids (for analytical
      // elements) and reports rooms, spaces and areas through isNumbered.
      info.Name = GetDisplayName(info, doc, out isNumbered);
      ElemNode node = CreateNode(info, doc, tree);
      // The element's parent is its type node; AddParentNodes creates any missing category, family
      // and type nodes and returns the type id.
      node.ParentId = AddParentNodes(info, node, doc, tree, isNumbered);
      tree.AddNode(node);
      tree.ElementNodes[id] = node;
      // Runs after the node exists because it stores the node itself for MoveSheetPlacedViews.
      RegisterSheetItems(elem, className, info, node, doc, tree);
      return node;
    }

    public static void AddCategoryNodes(Autodesk.Revit.DB.Document doc, DocTree tree) {
      foreach (Category cat in doc.Settings.Categories) {
        // Names are compared in lower case, so the include and exclude lists must hold lowercase
        // names to match.
        string catName = cat.Name.ToLower();
        if (!IsCategoryIncluded(catName)) {
          continue;
        }
        AddCategoryNode(cat, tree, null, null);
        // Only parents named in cateWithSubs get their subcategories scanned; three of those
        // parents also get one synthetic child category each.
        if (!cateWithSubs.Contains(catName)) {
          continue;
        }
        foreach (Category subCat in cat.SubCategories) {
          if (IsSubCategoryIncluded(subCat.Name.ToLower(), catName)) {
            AddCategoryNode(subCat, tree, cat, null);
          }
        }
        if (catName == Strings.ParentCategory1()) {
          AddCategoryNode(null, tree, cat, Strings.ExtraCategory1());
        }
        else if (catName == Strings.ParentCategory2()) {
          AddCategoryNode(null, tree, cat, Strings.ExtraCategory2());
        }
        else if (catName == Strings.ParentCategory3()) {
          AddCategoryNode(null, tree, cat, Strings.ExtraCategory3());
        }
      }
      // These synthetic categories are added once per build after the loop; AddCategoryNode maps
      // each name to a fixed built-in category id.
      AddCategoryNode(null, tree, null, Strings.ThreeDViews());
      AddCategoryNode(null, tree, null, Strings.ExtraCategory4());
      AddCategoryNode(null, tree, null, Strings.DetailGroups());
      AddCategoryNode(null, tree, null, Strings.ModelGroups());
      AddCategoryNode(null, tree, null, Strings.ExtraCategory5());
      AddCategoryNode(null, tree, null, Strings.ExtraCategory6());
      AddCategoryNode(null, tree, null, Strings.ExtraCategory7());
      AddCategoryNode(null, tree, null, Strings.ExtraCategory8());
      AddCategoryNode(null, tree, null, Strings.RvtLinks());
      AddCategoryNode(null, tree, null, Strings.ExtraCategory9());
    }

    /// <summary>
    /// Creates one category node. A real Category supplies name, id and model flag; with cat null,
    /// extraName picks a fixed built-in category id instead. Nodes default to the root (ParentId
    /// -1); a parentCat makes the node a bracketed child of that category, and some synthetic names
    /// go under the views or groups node.
    /// </summary>
    public static void AddCategoryNode(Category cat, DocTree tree, Category parentCat = null, string extraName = null) {
      string catName = null;
      ElementId catId = ElementId.InvalidElementId;
      bool isModel = false;
      if (cat != null) {
        catName = cat.Name;
        catId = cat.Id;
        // A category counts as model unless it is an annotation category or carries the one name
        // given by NonModelCategory.
        isModel = cat.CategoryType != CategoryType.Annotation && catName != Strings.NonModelCategory();
        if (catName == Strings.ViewsCategory()) {
          _viewsCategoryId = catId.IntegerValue;
        }
      }
      else if (extraName == Strings.ExtraCategory1()) {
        catName = extraName;
        catId = new ElementId((BuiltInCategory)(-2000182));
        isModel = true;
      }
      else if (extraName == Strings.ThreeDViews()) {
        catName = extraName;
        catId = new ElementId(BuiltInCategory.OST_Cameras);
        isModel = false;
      }
      else if (extraName == Strings.ExtraCategory4()) {
        catName = extraName;
        catId = new ElementId((BuiltInCategory)(-2000278));
        isModel = false;
      }
      else if (extraName == Strings.DetailGroups()) {
        catName = extraName;
        catId = new ElementId(BuiltInCategory.OST_IOSDetailGroups);
        isModel = false;
      }
      else if (extraName == Strings.ModelGroups()) {
        catName = extraName;
        catId = new ElementId(BuiltInCategory.OST_IOSModelGroups);
        isModel = true;
      }
      else if (extraName == Strings.ExtraCategory5()) {
        catName = extraName;
        catId = new ElementId((BuiltInCategory)(-2000192));
        isModel = true;
      }
      else if (extraName == Strings.ExtraCategory2()) {
        catName = extraName;
        catId = new ElementId((BuiltInCategory)(-2000123));
        isModel = true;
      }
      else if (extraName == Strings.ExtraCategory6()) {
        catName = extraName;
        catId = new ElementId((BuiltInCategory)(-2008165));
        isModel = false;
      }
      else if (extraName == Strings.ExtraCategory3()) {
        catName = extraName;
        catId = new ElementId((BuiltInCategory)(-2001392));
        isModel = true;
      }
      else if (extraName == Strings.ExtraCategory7()) {
        catName = extraName;
        catId = new ElementId((BuiltInCategory)(-2000575));
        isModel = false;
      }
      else if (extraName == Strings.ExtraCategory8()) {
        catName = extraName;
        catId = new ElementId((BuiltInCategory)(-2000222));
        isModel = true;
      }
      else if (extraName == Strings.RvtLinks()) {
        catName = extraName;
        catId = new ElementId(BuiltInCategory.OST_RvtLinks);
        isModel = true;
      }
      else if (extraName == Strings.ExtraCategory9()) {
        catName = extraName;
        catId = new ElementId((BuiltInCategory)(-2000197));
        isModel = false;
      }
      // A null cat with an unrecognised or missing extraName leaves the id invalid, and nothing is
      // added.
      if (catId == ElementId.InvalidElementId) {
        return;
      }
      ElemNode node = new ElemNode {
        Id = catId.IntegerValue,
        Name = catName,
        Type = Strings.CategoryNodeType(),
        Count = 0,
        IsModel = isModel,
        ParentId = -1
      };
      if (parentCat != null) {
        node.ParentId = parentCat.Id.IntegerValue;
        // A name that already starts with the opening bracket is not wrapped a second time.
        if (!node.Name.StartsWith(Strings.BracketOpen())) {
          node.Name = Strings.BracketOpen() + node.Name + Strings.BracketClose();
        }
      }
      else if (extraName == Strings.ThreeDViews() || extraName == Strings.ExtraCategory4()) {
        node.ParentId = tree.ViewsParentId;
      }
      else if (extraName == Strings.DetailGroups()) {
        node.ParentId = tree.GroupsNodeId;
      }
      // CategoryIdsByName is keyed by name, so a later category with the same name replaces the
      // earlier id; CategoryIds feeds the OR filter built in AddElements.
      tree.AddNode(node);
      tree.CategoryNodes[node.Id] = node;
      tree.CategoryIdsByName[catName] = catId.IntegerValue;
      if (catId != ElementId.InvalidElementId) {
        tree.CategoryIds.Add(catId);
      }
    }

    /// <summary>
    /// Elements of one fixed built-in category are added as generic elements, bypassing both the
    /// category filter and IsValidElement.
    /// </summary>
    public static void AddSpecialElements(Autodesk.Revit.DB.Document doc, DocTree tree) {
      FilteredElementCollector collector = new FilteredElementCollector(doc)
        .OfCategory((BuiltInCategory)(-2000091));
      foreach (Element elem in collector) {
        AddGenericElement(elem, doc, tree);
      }
    }

    /// <summary>
    /// Generic elements get synthetic ids: all share one family id from the generic family name's
    /// hash times hashFactor, and each class gets its own type id from its bracketed class name.
    /// Example: if the family name hashes to 42 the family id is 42000, and two elements of the
    /// same class share one type node. In the default unchecked context a large hash times 1000
    /// wraps around instead of throwing.
    /// </summary>
    public static ElemNode AddGenericElement(Element elem, Autodesk.Revit.DB.Document doc, DocTree tree) {
      string className = elem.GetType().Name;
      string familyName = Strings.GenericFamilyName();
      int familyId = familyName.GetHashCode() * hashFactor;
      string typeName = Strings.BracketOpen() + className + Strings.BracketClose();
      int typeId = typeName.GetHashCode() * hashFactor;
      int id = elem.Id.IntegerValue;
      ElemInfo info = new ElemInfo {
        Element = elem,
        Id = id,
        Name = className,
        Category = elem.Category,
        CategoryName = tree.GenericCategoryName,
        CategoryId = tree.GenericCategoryId,
        FamilyName = familyName,
        FamilyId = familyId,
        TypeName = typeName,
        TypeId = typeId,
        ClassName = elem.GetType().Name
      };
      ElemNode node = CreateNode(info, doc, tree);
      node.ParentId = AddParentNodes(info, node, doc, tree, false);
      tree.AddNode(node);
      tree.ElementNodes[id] = node;
      return node;
    }

    /// <summary>
    /// Every import instance is added before the category collector runs, each through
    /// AddImportInstance.
    /// </summary>
    public static void AddImportInstances(Autodesk.Revit.DB.Document doc, DocTree tree) {
      IEnumerable<ImportInstance> imports = new FilteredElementCollector(doc)
        .OfClass(typeof(ImportInstance)).Cast<ImportInstance>();
      foreach (ImportInstance import in imports) {
        AddImportInstance(import, doc, tree);
      }
    }

    /// <summary>
    /// Import instances skip GetDisplayName; the label is the trimmed family-and-type value and the
    /// parent ids come from SetImportGroup.
    /// </summary>
    public static ElemNode AddImportInstance(ImportInstance import, Autodesk.Revit.DB.Document doc, DocTree tree) {
      ElemInfo info = new ElemInfo {
        Element = import,
        Id = import.Id.IntegerValue,
        Name = import.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).AsValueString().Trim(),
        Category = import.Category,
        ClassName = import.GetType().Name
      };
      info = SetImportGroup(import, info, tree);
      ElemNode node = CreateNode(info, doc, tree);
      node.ParentId = AddParentNodes(info, node, doc, tree, false);
      tree.AddNode(node);
      tree.ElementNodes[info.Id] = node;
      return node;
    }

    /// <summary>
    /// Sorts an import into one of four buckets by IsLinked and ViewSpecific; each bucket has a
    /// fixed type id held on the tree, linked ones share one family id and imported ones another.
    /// The four branches cover every combination, so exactly one applies.
    /// </summary>
    public static ElemInfo SetImportGroup(ImportInstance import, ElemInfo info, DocTree tree) {
      if (import.IsLinked && import.ViewSpecific) {
        info.ImportTypeId = info.TypeId = tree.LinkedViewTypeId;
        info.FamilyId = tree.LinkedFamilyId;
      }
      else if (import.IsLinked && !import.ViewSpecific) {
        info.ImportTypeId = info.TypeId = tree.LinkedModelTypeId;
        info.FamilyId = tree.LinkedFamilyId;
      }
      else if (!import.IsLinked && import.ViewSpecific) {
        info.ImportTypeId = info.TypeId = tree.ImportedViewTypeId;
        info.FamilyId = tree.ImportedFamilyId;
      }
      else if (!import.IsLinked && !import.ViewSpecific) {
        info.ImportTypeId = info.TypeId = tree.ImportedModelTypeId;
        info.FamilyId = tree.ImportedFamilyId;
      }
      return info;
    }

    /// <summary>
    /// Openings are collected by class and added during the full build; AddElement sends openings
    /// the same way for incremental adds.
    /// </summary>
    public static void AddOpenings(Autodesk.Revit.DB.Document doc, DocTree tree) {
      FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(Opening));
      foreach (Element elem in collector) {
        AddOpening(elem, doc, tree);
      }
    }

    /// <summary>
    /// Openings are grouped under the tree's opening category rather than their own Revit category;
    /// their label starts as the category name and GetDisplayName returns it unchanged for the
    /// opening class.
    /// </summary>
    public static ElemNode AddOpening(Element elem, Autodesk.Revit.DB.Document doc, DocTree tree) {
      Category category = elem.Category;
      int id = elem.Id.IntegerValue;
      ElemInfo info = new ElemInfo {
        Element = elem,
        Id = id,
        Name = category.Name,
        Category = category,
        CategoryName = tree.OpeningCategoryName,
        CategoryId = tree.OpeningCategoryId,
        ClassName = elem.GetType().Name
      };
      bool isNumbered = false;
      info.Name = GetDisplayName(info, doc, out isNumbered);
      ElemNode node = CreateNode(info, doc, tree);
      node.ParentId = AddParentNodes(info, node, doc, tree, isNumbered);
      tree.AddNode(node);
      tree.ElementNodes[id] = node;
      return node;
    }

    /// <summary>
    /// Per-category validity rules: the first matching category decides, and categories with no
    /// rule are valid. The name is compared exactly as passed in, without lowercasing.
    /// </summary>
    public static bool IsValidElement(Element elem, string catName, Autodesk.Revit.DB.Document doc) {
      bool isValid = true;
      // A section box element is valid only when exactly one dependent element from the views
      // category exists and that 3D view has its section box active.
      if (catName == Strings.SectionBoxCategory()) {
        isValid = false;
        IList<ElementId> dependentIds = elem.GetDependentElements(필터_뷰);
        if (dependentIds.Count == 1) {
          View3D view3D = doc.GetElement(dependentIds[0]) as View3D;
          if (view3D.IsSectionBoxActive) {
            isValid = true;
          }
        }
        return isValid;
      }
      if (catName == Strings.ExcludeClassCategory()) {
        return elem.GetType().Name != Strings.ExcludedClassName();
      }
      if (catName == Strings.ReferencePlanesCategory()) {
        if (elem.GetType().Name == Strings.ExcludedRefPlaneClass()) {
          return false;
        }
        ReferencePlane plane = elem as ReferencePlane;
        if (plane != null) {
          return IsValidReferencePlane(doc, plane);
        }
        return isValid;
      }
      if (catName == Strings.ExtraCategory7()) {
        // -1 is the integer value of the invalid element id, so only elements owned by a view pass
        // for this category.
        return elem.OwnerViewId.IntegerValue != -1;
      }
      if (catName == Strings.PhaseCheckCategory()) {
        return elem.CreatedPhaseId != ElementId.InvalidElementId;
      }
      if (catName == Strings.ReferencePointsCategory()) {
        return elem is ReferencePoint;
      }
      if (catName == Strings.ViewSpecificCategory()) {
        return elem.OwnerViewId.IntegerValue != -1;
      }
      if (catName == Strings.AreaCheckCategory1() || catName == Strings.AreaCheckCategory2() && elem.Location == null) {
        return elem.get_Parameter((BuiltInParameter)(-1012805)).AsDouble() > 0d;
      }
      if (catName == Strings.LengthCheckCategory()) {
        return elem.get_Parameter((BuiltInParameter)(-1004005)).AsDouble() > 0d;
      }
      // A part is kept only when every dependent part id found is its own id; any other dependent
      // part rejects it.
      if (catName == Strings.PartsCategory()) {
        ElementClassFilter partFilter = new ElementClassFilter(typeof(Part));
        IList<ElementId> partIds = elem.GetDependentElements(partFilter);
        foreach (ElementId partId in partIds) {
          if (partId.IntegerValue != elem.Id.IntegerValue) {
            return false;
          }
        }
      }
      else if (catName == Strings.ViewportsCategory()) {
        Viewport viewport = elem as Viewport;
        ViewSchedule schedule = doc.GetElement(viewport.ViewId) as ViewSchedule;
        if (schedule != null) {
          return !schedule.IsTitleblockRevisionSchedule;
        }
      }
      else if (catName == Strings.ScheduleGraphicsCategory()) {
        ScheduleSheetInstance instance = elem as ScheduleSheetInstance;
        if (instance != null) {
          ViewSchedule schedule = doc.GetElement(instance.ScheduleId) as ViewSchedule;
          return !schedule.IsTitleblockRevisionSchedule;
        }
      }
      else if (catName == Strings.SchedulesCategory()) {
        ViewSchedule schedule = elem as ViewSchedule;
        return !schedule.IsTitleblockRevisionSchedule && !schedule.IsTemplate;
      }
      else if (catName == Strings.ViewsCategory()) {
        string className = elem.GetType().Name;
        if (className == Strings.ViewScheduleClass()) {
          ViewSchedule schedule = elem as ViewSchedule;
          if (schedule != null) {
            return !schedule.IsTitleblockRevisionSchedule && !schedule.IsTemplate;
          }
        }
        else if (className == Strings.ViewSheetClass()) {
          return false;
        }
        else if (className == Strings.ViewTypeCheckClass()) {
          ElementId typeId = elem.GetTypeId();
          if (typeId != ElementId.InvalidElementId) {
            ViewFamilyType viewFamilyType = doc.GetElement(typeId) as ViewFamilyType;
            if (viewFamilyType != null) {
              return viewFamilyType.FamilyName != Strings.ExcludedViewFamilyName();
            }
          }
        }
        else {
          View view = elem as View;
          if (view != null) {
            return !view.IsTemplate;
          }
        }
      }
      return isValid;
    }

    public static int GetPhaseId(Element elem) {
      // -1 when CreatedPhaseId is null.
      return elem.CreatedPhaseId != null ? elem.CreatedPhaseId.IntegerValue : -1;
    }

    /// <summary>
    /// When LevelId is missing or invalid, the level is read from the named level parameter. It
    /// stays -2 when that parameter is absent too.
    /// </summary>
    public static int GetLevelId(Element elem) {
      int levelId = elem.LevelId != null && elem.LevelId != ElementId.InvalidElementId ? elem.LevelId.IntegerValue : -2;
      if (levelId == -2) {
        Parameter levelParam = elem.LookupParameter(Strings.LevelParameterName());
        if (levelParam != null) {
          levelId = levelParam.AsElementId().IntegerValue;
        }
      }
      return levelId;
    }

    public static int GetOptionId(Element elem) {
      // -2 for elements in no design option, the same id as the Main model item that
      // GetDesignOptions inserts, so choosing that item selects them.
      return elem.DesignOption != null ? elem.DesignOption.Id.IntegerValue : -2;
    }

    /// <summary>
    /// Maps an element to its workset filter id: -1 in a non-workshared document (the id of the Not
    /// available item), the workset's own id for user worksets, and the system ids stored in
    /// dic_Workset_system for standard and other kinds. That dictionary is filled by GetWorksets
    /// with -3 and -2, so GetWorksets must have run for a workshared document before this. The
    /// workset table is fetched lazily when the tree lacks it.
    /// </summary>
    public static int GetWorksetId(Element elem, Autodesk.Revit.DB.Document doc, DocTree tree) {
      int worksetId = -1;
      if (doc.IsWorkshared) {
        if (tree.WorksetTable == null) {
          tree.WorksetTable = doc.GetWorksetTable();
        }
        Workset workset = tree.WorksetTable.GetWorkset(elem.WorksetId);
        if (workset.Kind == WorksetKind.UserWorkset) {
          worksetId = elem.WorksetId.IntegerValue;
        }
        else if (workset.Kind == WorksetKind.StandardWorkset) {
          worksetId = dic_Workset_system[Strings.StandardWorksets()];
        }
        else {
          worksetId = dic_Workset_system[Strings.OtherWorksets()];
        }
      }
      return worksetId;
    }

    /// <summary>
    /// Returns exactly two ids, creator first and editor last, both -1 in a non-workshared
    /// document. Each user name gets one id per session: on first sight its hash times hashFactor,
    /// cached in dic_CreatorAll or dic_EditorAll, which GetCreators and GetEditors later turn into
    /// filter items. The dictionaries are static and shared across documents.
    /// </summary>
    public static List<int> GetCreatorEditorIds(Element elem, Autodesk.Revit.DB.Document doc) {
      int creatorId = -1;
      int editorId = -1;
      if (doc.IsWorkshared) {
        WorksharingTooltipInfo tooltipInfo = WorksharingUtils.GetWorksharingTooltipInfo(doc, elem.Id);
        string creator = tooltipInfo.Creator;
        if (dic_CreatorAll.ContainsKey(creator)) {
          creatorId = dic_CreatorAll[creator];
        }
        else {
          creatorId = creator.GetHashCode() * hashFactor;
          dic_CreatorAll[creator] = creatorId;
        }
        string editor = tooltipInfo.LastChangedBy;
        if (dic_EditorAll.ContainsKey(editor)) {
          editorId = dic_EditorAll[editor];
        }
        else {
          editorId = editor.GetHashCode() * hashFactor;
          dic_EditorAll[editor] = editorId;
        }
      }
      return new List<int> { creatorId, editorId };
    }

    /// <summary>
    /// Builds the element node with its six filter ids and IsView; AddParentNodes may clear IsView
    /// again for elements typed by a view family type.
    /// </summary>
    public static ElemNode CreateNode(ElemInfo info, Autodesk.Revit.DB.Document doc, DocTree tree) {
      Element elem = info.Element;
      int phaseId = GetPhaseId(elem);
      int levelId = GetLevelId(elem);
      int optionId = GetOptionId(elem);
      int worksetId = GetWorksetId(elem, doc, tree);
      List<int> userIds = GetCreatorEditorIds(elem, doc);
      int creatorId = userIds.First();
      int editorId = userIds.Last();
      bool isView = false;
      // && binds tighter than ||: a node is a view when its category is the views category, or
      // when its class name contains the view base name and the type really derives from a class
      // of that name.
      if (info.CategoryName == Strings.ViewsCategory() ||
          info.ClassName.Contains(Strings.ViewBaseClass()) && IsTypeOf(elem.GetType(), Strings.ViewBaseClass())) {
        isView = true;
      }
      return new ElemNode {
        Id = info.Id,
        Name = info.Name,
        Type = Strings.ElementNodeType(),
        PhaseId = phaseId,
        LevelId = levelId,
        WorksetId = worksetId,
        OptionId = optionId,
        CreatorId = creatorId,
        EditorId = editorId,
        IsView = isView
      };
    }

    /// <summary>
    /// Returns the label shown in the tree, chosen by class first and then by category; the first
    /// matching branch wins. isNumbered becomes true only for the room, space and area classes,
    /// whose label is their number, and makes AddParentNodes group them through SetRoomGroup.
    /// </summary>
    public static string GetDisplayName(ElemInfo info, Autodesk.Revit.DB.Document doc, out bool isNumbered) {
      isNumbered = false;
      Element elem = info.Element;
      string className = info.ClassName;
      string catName = info.CategoryName;
      string name = info.Name;
      if (className == Strings.OpeningClass()) {
        return name;
      }
      // Sheets show their number, the sheet separator and their name.
      if (className == Strings.ViewSheetClass()) {
        string sheetNumber = elem.get_Parameter(BuiltInParameter.SHEET_NUMBER).AsString();
        string sheetName = elem.get_Parameter(BuiltInParameter.SHEET_NAME).AsString();
        name = sheetNumber + Strings.SheetNameSeparator() + sheetName;
      }
      else if (className == Strings.RoomClass() || className == Strings.SpaceClass() || className == Strings.AreaClass()) {
        name = elem.get_Parameter(BuiltInParameter.ROOM_NUMBER).AsString().Trim();
        isNumbered = true;
      }
      else if (className == Strings.PlanViewClass()) {
        name = elem.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).AsValueString();
      }
      else if (className.StartsWith(Strings.AnalyticalClassPrefix())) {
        info.FamilyName = className;
        info.TypeName = className;
        Autodesk.Revit.DB.Structure.AnalyticalMember member = elem as Autodesk.Revit.DB.Structure.AnalyticalMember;
        if (member != null) {
          ElementType sectionType = doc.GetElement(member.SectionTypeId) as ElementType;
          if (sectionType != null) {
            info.TypeName = sectionType.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM).AsString().Trim();
            info.FamilyName = sectionType.FamilyName.Trim();
          }
        }
        else {
          Parameter shapeParam = elem.get_Parameter((BuiltInParameter)(-1013453));
          if (shapeParam != null) {
            string shape = shapeParam.AsValueString();
            info.TypeName = shape;
            info.FamilyName = shape;
          }
        }
        info.FamilyId = info.FamilyName.GetHashCode() * hashFactor;
        info.TypeId = info.TypeName.GetHashCode() * -1 * hashFactor;
        name = info.TypeName;
      }
      else if (className == Strings.RoomTagClass()) {
        // Room tags show the tagged room's name; a tag with no room keeps its incoming name.
        Autodesk.Revit.DB.Architecture.RoomTag roomTag = elem as Autodesk.Revit.DB.Architecture.RoomTag;
        if (roomTag.Room != null) {
          name = roomTag.Room.Name.Trim();
        }
      }
      else if (className == Strings.ParameterNameClass()) {
        name = elem.get_Parameter((BuiltInParameter)(-1114300)).AsString();
      }
      else if (className == Strings.FixedNameClass()) {
        name = Strings.FixedName();
      }
      else if (className == Strings.TextNoteClass()) {
        TextNote textNote = elem as TextNote;
        // Text notes are flattened to one line by replacing line breaks.
        name = textNote.Text.Replace(Strings.LineBreak(), Strings.Blank());
      }
      else if (className == Strings.ViewportClass()) {
        Viewport viewport = elem as Viewport;
        View view = doc.GetElement(viewport.ViewId) as View;
        // Viewports show the formatted view type, a separator and the view's name.
        name = systemController.FormatName(view.ViewType.ToString(), true) + Strings.ViewportSeparator() + view.Name.Trim();
      }
      else if (className == Strings.ScheduleSheetInstanceClass()) {
        name = elem.Name;
      }
      else if (className == Strings.PanelClass() && name == Strings.PanelName()) {
        Autodesk.Revit.DB.Panel panel = elem as Autodesk.Revit.DB.Panel;
        name = doc.GetElement(panel.FindHostPanel()).Name;
      }
      else if (className == Strings.PartClass()) {
        name = elem.get_Parameter((BuiltInParameter)(-1001127)).AsValueString();
      }
      else if (className == Strings.MarkClass()) {
        name = elem.get_Parameter((BuiltInParameter)(-1008000)).AsString();
        if (name.Length == 0) {
          name = Strings.EmptyMark();
        }
      }
      else if (catName != Strings.SectionBoxCategory()) {
        if (catName == Strings.ThreeDViews()) {
          name = elem.Name;
        }
        else if (catName == Strings.NamedCategory()) {
          name = elem.Name;
        }
        else if (catName == Strings.LinesCategory() && IsTypeOf(elem.GetType(), Strings.CurveElementClass())) {
          string lineStyle = Strings.Blank();
          Parameter styleParam = elem.get_Parameter((BuiltInParameter)(-1006210));
          if (styleParam != null) {
            lineStyle = styleParam.AsValueString().Trim();
          }
          else {
            CurveElement curve = elem as CurveElement;
            GraphicsStyle style = curve.LineStyle as GraphicsStyle;
            lineStyle = style.Name.Trim();
          }
          name = lineStyle;
        }
        else if (catName == Strings.SheetOwnedCategory()) {
          ViewSheet sheet = doc.GetElement(elem.OwnerViewId) as ViewSheet;
          string sheetNumber = sheet.get_Parameter(BuiltInParameter.SHEET_NUMBER).AsString();
          string sheetName = sheet.get_Parameter(BuiltInParameter.SHEET_NAME).AsString();
          name = sheetNumber + Strings.SheetNameSeparator() + sheetName;
        }
        else if (catName != Strings.ViewsCategory() && catName != Strings.ReferencePlanesCategory() &&
                 catName != Strings.ExcludedNameCategory() && className != Strings.ExcludedNameClass1() &&
                 className != Strings.TypeSuffix() && className != Strings.ExcludedNameClass2() &&
                 className != Strings.ViewScheduleClass()) {
          Parameter typeParam = elem.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);
          if (typeParam != null) {
            name = typeParam.AsValueString();
          }
          if (name.Length == 0) {
            if (catName.Length > name.Length) {
              name = catName;
            }
            else if (className.Length > name.Length) {
              name = className;
            }
          }
        }
      }
      return name;
    }

    /// <summary>
    /// Rooms, spaces and areas: an unplaced one (Location null) gets its own type node with id
    /// equal to minus its element id and a bracketed name under the unplaced family; placed ones
    /// are grouped per level and category under the placed family. Example: a placed room on level
    /// 311 whose category name hashes to 4 gets type id 1244. Only the three category names set a
    /// family; any other keeps the family chosen earlier.
    /// </summary>
    public static ElemInfo SetRoomGroup(ElemInfo info, Autodesk.Revit.DB.Document doc, DocTree tree) {
      Element elem = info.Element;
      string catName = info.CategoryName;
      if (elem.Location == null) {
        info.TypeName = Strings.BracketOpen() + info.TypeName + Strings.BracketClose();
        info.TypeId = info.Id * -1;
        if (catName == Strings.RoomCategory()) {
          info.FamilyName = tree.UnplacedRoomFamilyName;
          info.FamilyId = tree.UnplacedRoomFamilyId;
        }
        else if (catName == Strings.SpaceCategory()) {
          info.FamilyName = tree.UnplacedSpaceFamilyName;
          info.FamilyId = tree.UnplacedSpaceFamilyId;
        }
        else if (catName == Strings.AreaCategory()) {
          info.FamilyName = tree.UnplacedAreaFamilyName;
          info.FamilyId = tree.UnplacedAreaFamilyId;
        }
      }
      else {
        Level level = doc.GetElement(elem.LevelId) as Level;
        info.TypeName = level.Name + Strings.Separator() + catName;
        info.TypeId = level.Id.IntegerValue * catName.GetHashCode();
        if (catName == Strings.RoomCategory()) {
          info.FamilyName = tree.PlacedRoomFamilyName;
          info.FamilyId = tree.PlacedRoomFamilyId;
        }
        else if (catName == Strings.SpaceCategory()) {
          info.FamilyName = tree.PlacedSpaceFamilyName;
          info.FamilyId = tree.PlacedSpaceFamilyId;
        }
        else if (catName == Strings.AreaCategory()) {
          info.FamilyName = tree.PlacedAreaFamilyName;
          info.FamilyId = tree.PlacedAreaFamilyId;
        }
      }
      return info;
    }

    /// <summary>
    /// Groups move under the groups node, with one type per group name.
    /// </summary>
    public static ElemInfo SetGroupType(ElemInfo info, DocTree tree) {
      info.CategoryId = tree.GroupsNodeId;
      info.TypeName = info.Name;
      info.TypeId = (info.CategoryName + info.FamilyName + info.TypeName).GetHashCode() * hashFactor;
      return info;
    }

    /// <summary>
    /// A view counts as placed on a sheet when either of the two parameters read into sheetNumber
    /// and sheetName has a string value.
    /// </summary>
    public static bool IsOnSheet(View view, DocTree tree, ElemInfo info) {
      string sheetNumber = view.get_Parameter((BuiltInParameter)(-1005206)).AsString();
      string sheetName = view.get_Parameter((BuiltInParameter)(-1005207)).AsString();
      return sheetNumber != null || sheetName != null;
    }

    /// <summary>
    /// Views are split into placed and unplaced families, each with one type per ViewType; the type
    /// id hashes family name plus view type, so the same ViewType gets different type nodes in the
    /// two families.
    /// </summary>
    public static ElemInfo SetViewGroup(ElemInfo info, DocTree tree) {
      View view = info.Element as View;
      string familyName;
      if (IsOnSheet(view, tree, info)) {
        info.FamilyId = tree.PlacedViewsFamilyId;
        familyName = tree.PlacedViewsFamilyName;
      }
      else {
        info.FamilyId = tree.UnplacedViewsFamilyId;
        familyName = tree.UnplacedViewsFamilyName;
      }
      string viewType = view.ViewType.ToString();
      info.TypeName = viewType;
      info.TypeId = (familyName + viewType).GetHashCode() * hashFactor;
      info.FamilyName = familyName;
      return info;
    }

    /// <summary>
    /// Walks the type and its base classes comparing simple names, so ViewPlan matches "View"
    /// through its base class even though its own name differs.
    /// </summary>
    public static bool IsTypeOf(Type type, string typeName) {
      if (type.Name == typeName) {
        return true;
      }
      for (Type baseType = type.BaseType; baseType != null; baseType = baseType.BaseType) {
        if (baseType.Name == typeName) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Lines are grouped by class name within their category and by their label (the line style) as
    /// type.
    /// </summary>
    public static ElemInfo SetCurveGroup(ElemInfo info, DocTree tree) {
      info.FamilyName = info.ClassName;
      info.FamilyId = (info.CategoryName + info.FamilyName).GetHashCode() * hashFactor;
      info.TypeName = info.Name;
      info.TypeId = (info.CategoryName + info.FamilyName + info.TypeName).GetHashCode() * hashFactor;
      return info;
    }

    /// <summary>
    /// Only the type id is set here, from the negated name hash; the family id stays what
    /// AddParentNodes defaulted earlier.
    /// </summary>
    public static ElemInfo SetNamedType(ElemInfo info, DocTree tree) {
      info.TypeId = info.Name.GetHashCode() * hashFactor * -1;
      return info;
    }

    /// <summary>
    /// Follows the source chain through nested parts to the first element that is not a part, then
    /// groups by that element's family and type, each prefixed; the type id is negated as for
    /// analytical elements.
    /// </summary>
    public static ElemInfo SetPartGroup(ElemInfo info, DocTree tree, Autodesk.Revit.DB.Document doc) {
      Part part = info.Element as Part;
      Element source = doc.GetElement(part.GetSourceElementIds().First().HostElementId);
      Part sourcePart = source as Part;
      while (sourcePart != null) {
        source = doc.GetElement(sourcePart.GetSourceElementIds().First().HostElementId);
        sourcePart = source as Part;
      }
      info.FamilyName = Strings.PartPrefix() + source.get_Parameter(BuiltInParameter.ELEM_FAMILY_PARAM).AsValueString().Trim();
      info.FamilyId = info.FamilyName.GetHashCode() * hashFactor;
      info.TypeName = Strings.PartPrefix() + source.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).AsValueString().Trim();
      info.TypeId = (info.FamilyName + info.TypeName).GetHashCode() * -1 * hashFactor;
      return info;
    }

    public static ElemInfo SetMarkGroup(ElemInfo info, DocTree tree) {
      info.TypeName = info.Name == Strings.EmptyMark() ? Strings.MarkTypeEmpty() : Strings.MarkTypeFilled();
      info.TypeId = info.TypeName.GetHashCode() * hashFactor * -1;
      return info;
    }

    /// <summary>
    /// Sheets are grouped by title block family, or the no-title-block name, and typed by whether
    /// anything is placed on them. Title blocks are collected once per tree and cached. The count
    /// adds placed views to schedule instances already registered in ScheduleInstanceIds; example:
    /// no placed views and one registered instance on the sheet still gives SheetWithViews.
    /// </summary>
    public static ElemInfo SetSheetGroup(ElemInfo info, DocTree tree, Autodesk.Revit.DB.Document doc) {
      if (tree.TitleBlocks == null) {
        tree.TitleBlocks = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_TitleBlocks)
          .WhereElementIsNotElementType().Cast<FamilyInstance>();
      }
      int sheetId = info.Id;
      string familyName = Strings.NoTitleBlock();
      // The first title block owned by the sheet decides the family name.
      foreach (FamilyInstance titleBlock in tree.TitleBlocks) {
        if (titleBlock.OwnerViewId.IntegerValue == sheetId) {
          FamilySymbol symbol = doc.GetElement(titleBlock.GetTypeId()) as FamilySymbol;
          familyName = Strings.TitleBlockPrefix() + symbol.FamilyName;
          break;
        }
      }
      info.FamilyName = familyName;
      info.FamilyId = familyName.GetHashCode() * hashFactor;
      ViewSheet sheet = info.Element as ViewSheet;
      string typeName = Strings.EmptySheet();
      int viewCount = sheet.GetAllPlacedViews().Count;
      foreach (int instanceId in tree.ScheduleInstanceIds) {
        ScheduleSheetInstance instance = doc.GetElement(new ElementId(instanceId)) as ScheduleSheetInstance;
        if (instance.OwnerViewId.IntegerValue == sheetId) {
          viewCount++;
        }
      }
      if (viewCount > 0) {
        typeName = Strings.SheetWithViews();
      }
      info.TypeName = typeName;
      info.TypeId = (info.FamilyName + typeName).GetHashCode() * hashFactor;
      return info;
    }

    public static ElemInfo SetTextNoteGroup(ElemInfo info) {
      TextNote textNote = info.Element as TextNote;
      // Text notes are typed by their text type's name within the family set earlier.
      string typeName = textNote.Symbol.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM).AsString();
      info.TypeName = typeName;
      info.TypeId = (info.FamilyName + typeName).GetHashCode() * hashFactor;
      return info;
    }

    public static ElemInfo SetViewportGroup(ElemInfo info) {
      // Viewports are typed by the viewport element's trimmed name.
      info.TypeName = info.Element.Name.Trim();
      info.TypeId = (info.CategoryName + info.FamilyName + info.TypeName).GetHashCode() * hashFactor;
      return info;
    }

    /// <summary>
    /// Elements typed by a view family type move under the view-types category; area plan, floor
    /// plan, ceiling plan and 3D families get fixed names, any other family uses its enum name.
    /// </summary>
    public static ElemInfo SetViewFamilyGroup(ElemInfo info, ViewFamily viewFamily, DocTree tree) {
      info.CategoryName = tree.ViewTypesCategoryName;
      info.CategoryId = tree.ViewTypesCategoryId;
      info.FamilyName = info.CategoryName;
      info.FamilyId = (info.CategoryName + info.FamilyName).GetHashCode() * hashFactor;
      if (viewFamily == ViewFamily.AreaPlan) {
        info.TypeName = Strings.AreaPlanName();
      }
      else if (viewFamily == ViewFamily.FloorPlan) {
        info.TypeName = Strings.FloorPlanName();
      }
      else if (viewFamily == ViewFamily.CeilingPlan) {
        info.TypeName = Strings.CeilingPlanName();
      }
      else if (viewFamily == ViewFamily.ThreeDimensional) {
        info.TypeName = Strings.ThreeDViews();
      }
      else {
        info.TypeName = viewFamily.ToString();
      }
      // This type id hashes the Category object's ToString (empty when Category is null) rather
      // than the category name.
      info.TypeId = (info.Category?.ToString() + info.FamilyName + info.TypeName).GetHashCode() * hashFactor;
      return info;
    }

    public static ElemInfo SetFamilyGroup(ElemInfo info) {
      // Family grouping uses the element's family parameter value.
      info.FamilyName = info.Element.get_Parameter(BuiltInParameter.ELEM_FAMILY_PARAM).AsValueString();
      info.FamilyId = (info.CategoryName + info.FamilyName).GetHashCode() * hashFactor;
      info.TypeId = (info.FamilyName + info.TypeName).GetHashCode() * hashFactor;
      return info;
    }

    public static ElemInfo SetTypeGroup(ElemInfo info) {
      // Both ids are prefixed by the category name, so equal type or family names in different
      // categories get different ids.
      info.TypeId = (info.CategoryName + info.TypeName).GetHashCode() * hashFactor;
      info.FamilyId = (info.CategoryName + info.FamilyName).GetHashCode() * hashFactor;
      return info;
    }

    public static ElemInfo SetImportGroupById(ElemInfo info, DocTree tree, Autodesk.Revit.DB.Document doc) {
      // Re-reads the import instance by id and applies the same four-bucket grouping as
      // SetImportGroup.
      ImportInstance import = doc.GetElement(new ElementId(info.Id)) as ImportInstance;
      info = SetImportGroup(import, info, tree);
      return info;
    }

    /// <summary>
    /// Fills default family and type data, then picks one grouping branch (the first match wins),
    /// then makes sure the category, family and type nodes exist, creating each missing one with
    /// its parent id, and returns the type id that parents the element. Existing nodes are reused,
    /// so every element with the same type id shares one type node.
    /// </summary>
    public static int AddParentNodes(ElemInfo info, ElemNode node, Autodesk.Revit.DB.Document doc, DocTree tree, bool isNumbered = false) {
      string catName = info.CategoryName;
      string name = info.Name;
      int categoryId = info.CategoryId;
      string className = info.ClassName;
      // Defaults apply only where earlier steps left zero ids. Example: no Revit type and a
      // category hash of 5 give FamilyId 5000 and FamilyName equal to the category name; then
      // TypeId is the hash of category, family and name times 1000 and TypeName is the name, or
      // the category name when the name is empty.
      if (info.FamilyId == 0 && catName != null) {
        info.FamilyId = catName.GetHashCode() * hashFactor;
        if (info.FamilyName == null) {
          info.FamilyName = catName;
        }
      }
      if (info.TypeId == 0 && info.FamilyName != null) {
        info.TypeId = (catName + info.FamilyName + name).GetHashCode() * hashFactor;
        if (info.TypeName == null) {
          info.TypeName = name;
          if (info.TypeName.Length == 0) {
            info.TypeName = catName;
          }
        }
      }

      // isNumbered is checked before every class test, so rooms, spaces and areas always go
      // through SetRoomGroup.
      if (isNumbered) {
        info = SetRoomGroup(info, doc, tree);
      }
      else if (className == Strings.GroupClass()) {
        info = SetGroupType(info, tree);
      }
      else if (className == Strings.ViewportClass()) {
        info = SetViewportGroup(info);
      }
      else if (className == Strings.ImportInstanceClass()) {
        info = SetImportGroupById(info, tree, doc);
      }
      else if (className.EndsWith(Strings.TypeSuffix())) {
        info = SetTypeGroup(info);
      }
      else if (className == Strings.ViewSheetClass()) {
        info = SetSheetGroup(info, tree, doc);
      }
      else if (className.Contains(Strings.ViewBaseClass()) && IsTypeOf(info.Element.GetType(), Strings.ViewBaseClass())) {
        info = SetViewGroup(info, tree);
      }
      else if (className == Strings.PartClass()) {
        info = SetPartGroup(info, tree, doc);
      }
      else if (info.CategoryName == Strings.LinesCategory() && IsTypeOf(info.Element.GetType(), Strings.CurveElementClass())) {
        info = SetCurveGroup(info, tree);
      }
      else if (className == Strings.OpeningClass() || className == Strings.ScheduleSheetInstanceClass() ||
               className.EndsWith(Strings.TagSuffix()) || catName == Strings.SectionBoxCategory()) {
        info = SetNamedType(info, tree);
      }
      else if (className == Strings.MarkClass()) {
        info = SetMarkGroup(info, tree);
      }
      else if (className == Strings.TextNoteClass()) {
        info = SetTextNoteGroup(info);
      }
      else if (catName == Strings.FamilyCategory()) {
        info = SetFamilyGroup(info);
      }
      else {
        // View family types regroup under the view-types category, and the node is no longer
        // marked as a view.
        Element elemType = doc.GetElement(info.Element.GetTypeId());
        if (elemType != null && elemType.GetType().Name == Strings.ViewFamilyTypeClass() || className == Strings.PlanViewClass()) {
          ViewFamilyType viewFamilyType = elemType as ViewFamilyType;
          info = SetViewFamilyGroup(info, viewFamilyType.ViewFamily, tree);
          node.IsView = false;
        }
      }

      // A category node is created on demand, at the root with ParentId -1, when no node exists
      // yet for the category id captured before the branches.
      if (!tree.NodesById.ContainsKey(categoryId)) {
        ElemNode categoryNode = new ElemNode {
          Id = categoryId, Name = catName, Type = Strings.CategoryNodeType(), ParentId = -1
        };
        tree.AddNode(categoryNode);
        tree.CategoryNodes[categoryId] = categoryNode;
      }
      // The family node's parent is info.CategoryId as left by the branches, so changes made by
      // SetGroupType or SetViewFamilyGroup take effect here even though the check above used the
      // original id.
      if (!tree.NodesById.ContainsKey(info.FamilyId)) {
        ElemNode familyNode = new ElemNode {
          Id = info.FamilyId, Name = info.FamilyName, Type = Strings.FamilyNodeType(), ParentId = info.CategoryId
        };
        tree.AddNode(familyNode);
        tree.FamilyNodes[info.FamilyId] = familyNode;
      }
      if (!tree.NodesById.ContainsKey(info.TypeId)) {
        ElemNode typeNode = new ElemNode {
          Id = info.TypeId, Name = info.TypeName, Type = Strings.TypeNodeType(), ParentId = info.FamilyId
        };
        tree.AddNode(typeNode);
        tree.TypeNodes[info.TypeId] = typeNode;
      }
      return info.TypeId;
    }

    /// <summary>
    /// Records sheet relations: schedules on sheets and their instance ids (skipping titleblock
    /// revision schedules), legends placed on sheets, and the legend and schedule view nodes
    /// themselves. MoveSheetPlacedViews moves view nodes using these sets, and SetSheetGroup counts
    /// the registered instances.
    /// </summary>
    public static void RegisterSheetItems(Element elem, string className, ElemInfo info, ElemNode node, Autodesk.Revit.DB.Document doc, DocTree tree) {
      if (className == Strings.ScheduleSheetInstanceClass()) {
        ScheduleSheetInstance instance = elem as ScheduleSheetInstance;
        ViewSchedule schedule = doc.GetElement(instance.ScheduleId) as ViewSchedule;
        if (!schedule.IsTitleblockRevisionSchedule) {
          tree.SchedulesOnSheets.Add(instance.ScheduleId.IntegerValue);
          tree.ScheduleInstanceIds.Add(instance.Id.IntegerValue);
        }
      }
      else if (className == Strings.ViewSheetClass()) {
        ViewSheet sheet = elem as ViewSheet;
        foreach (ElementId viewId in sheet.GetAllPlacedViews()) {
          View view = doc.GetElement(viewId) as View;
          if (view.ViewType == ViewType.Legend) {
            tree.LegendsOnSheets.Add(viewId.IntegerValue);
          }
        }
      }
      else if (className.Contains(Strings.ViewBaseClass()) && IsTypeOf(info.Element.GetType(), Strings.ViewBaseClass())) {
        View view = elem as View;
        ViewType viewType = view.ViewType;
        if (viewType == ViewType.Legend) {
          tree.LegendNodes[info.Id] = node;
        }
        else if (viewType == ViewType.Schedule) {
          ViewSchedule schedule = view as ViewSchedule;
          if (!schedule.IsTitleblockRevisionSchedule) {
            tree.ScheduleNodes[info.Id] = node;
          }
        }
        else if (viewType == ViewType.ColumnSchedule || viewType == ViewType.PanelSchedule) {
          // Column and panel schedule views register without the revision-schedule check.
          tree.ScheduleNodes[info.Id] = node;
        }
      }
    }

    /// <summary>
    /// Special elements, imports, openings and the view types in viewTypesToCollect go in first;
    /// then one OR filter over all registered category ids collects the remaining non-type
    /// elements.
    /// </summary>
    public static void AddElements(Autodesk.Revit.DB.Document doc, DocTree tree) {
      AddSpecialElements(doc, tree);
      AddImportInstances(doc, tree);
      AddOpenings(doc, tree);
      AddViews(doc, tree);
      List<ElementFilter> categoryFilters = new List<ElementFilter>();
      foreach (ElementId catId in tree.CategoryIds) {
        categoryFilters.Add(new ElementCategoryFilter(catId));
      }
      // Stored statically so AddElement can recheck later incremental adds against the same
      // categories.
      filter_Cllctr_OfClass = new LogicalOrFilter(categoryFilters);
      FilteredElementCollector collector = new FilteredElementCollector(doc)
        .WhereElementIsNotElementType().WherePasses(filter_Cllctr_OfClass);
      elementCount = collector.GetElementCount();
      // Progress advances in about 20 steps: stepSize is elementCount / 20 and a step fires when
      // index - lastStep exceeds it. Example: 1000 elements give stepSize 50 and steps at index
      // 52, 103, 154 and so on; under 20 elements stepSize is 0 and every element from index 2 on
      // steps.
      int steps = 20;
      progressWindow = ShowProgress(Strings.ProgressTitle(), steps);
      int lastStep = 1;
      int stepSize = elementCount / steps;
      collectedCount = 0;
      int index = 0;
      // The progress window is closed even when an element throws while it is added.
      try {
        foreach (Element elem in collector) {
          index++;
          // skipFilter is true because the collector already applied the same filter.
          AddElement(doc, elem, tree, true);
          if (progressWindow != null && index - lastStep > stepSize) {
            progressWindow.Step();
            lastStep = index;
          }
        }
        // For versions below 2018, the schedules stashed by AddViews are added here by hand,
        // repeating AddElement's steps with a fixed schedules category id.
        if (verN < 2018) {
          foreach (ElementId scheduleId in scheduleIds_Legacy) {
            Element schedule = doc.GetElement(scheduleId);
            int id = schedule.Id.IntegerValue;
            string className = schedule.GetType().Name;
            ElemInfo info = new ElemInfo {
              Element = schedule,
              Id = id,
              Name = schedule.Name,
              CategoryName = Strings.SchedulesCategory(),
              CategoryId = -2000573,
              ClassName = className
            };
            if (!IsValidElement(schedule, info.CategoryName, doc)) {
              continue;
            }
            collectedCount++;
            ElementType scheduleType = doc.GetElement(schedule.GetTypeId()) as ElementType;
            if (scheduleType != null) {
              info.TypeName = schedule.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).AsValueString();
              info.TypeId = scheduleType.Id.IntegerValue;
              info.FamilyName = scheduleType.FamilyName;
              FamilySymbol symbol = scheduleType as FamilySymbol;
              if (symbol != null) {
                Family family = symbol.Family;
                info.FamilyName = family.Name;
                info.FamilyId = family.Id.IntegerValue;
              }
            }
            bool isNumbered = false;
            info.Name = GetDisplayName(info, doc, out isNumbered);
            ElemNode node = CreateNode(info, doc, tree);
            node.ParentId = AddParentNodes(info, node, doc, tree, isNumbered);
            tree.AddNode(node);
            tree.ElementNodes[id] = node;
            RegisterSheetItems(schedule, className, info, node, doc, tree);
          }
        }
      } finally {
        // Clearing the static reference means the next ShowProgress starts with a new window.
        if (progressWindow != null) {
          progressWindow.Close();
          progressWindow = null;
        }
      }
    }

    public static void AddViews(Autodesk.Revit.DB.Document doc, DocTree tree) {
      // For versions below 2018 the schedule list is emptied first, so each build stashes only the
      // current document's schedules.
      if (verN < 2018) {
        scheduleIds_Legacy.Clear();
      }
      IEnumerable<View> views = new FilteredElementCollector(doc).WhereElementIsNotElementType()
        .OfClass(typeof(View)).Cast<View>();
      foreach (View view in views) {
        ViewType viewType = view.ViewType;
        if (verN < 2018 && viewType == ViewType.Schedule) {
          scheduleIds_Legacy.Add(view.Id);
        }
        // Only view types in viewTypesToCollect become nodes here; other views arrive through the
        // category collector in AddElements.
        if (!viewTypesToCollect.Contains(viewType)) {
          continue;
        }
        int id = view.Id.IntegerValue;
        ElemInfo info = new ElemInfo {
          Element = view,
          Id = id,
          Name = view.Name,
          ClassName = view.GetType().Name
        };
        ElemNode node = CreateNode(info, doc, tree);
        node.ParentId = AddParentNodes(info, node, doc, tree, false);
        tree.AddNode(node);
        tree.ElementNodes[id] = node;
      }
    }

    /// <summary>
    /// Opens a modeless progress window owned by Revit's main window; the static reference is the
    /// one AddElements steps and closes.
    /// </summary>
    public static ProgressWindow ShowProgress(string title, int steps) {
      progressWindow = new ProgressWindow(title, steps);
      WindowInteropHelper helper = new WindowInteropHelper(progressWindow);
      helper.Owner = _hwnd;
      progressWindow.Show();
      return progressWindow;
    }

    /// <summary>
    /// Rules in order: a name ending with the included suffix is kept outright; otherwise a name
    /// containing ExcludedPart, an exact match in cateExactWlist or a name containing any part in
    /// cateContainWlist is dropped; everything else is kept.
    /// </summary>
    public static bool IsCategoryIncluded(string catName) {
      if (catName.EndsWith(Strings.IncludedSuffix())) {
        return true;
      }
      if (catName.Contains(Strings.ExcludedPart())) {
        return false;
      }
      if (cateExactWlist.Contains(catName)) {
        return false;
      }
      foreach (string part in cateContainWlist) {
        if (catName.Contains(part)) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Under ParentCategory4 subcategories are kept unless their name contains
    /// SubCategoryExclusion; under ParentCategory1 those containing SubCategoryRequirement are
    /// kept; any other must match an entry of subCateWlist exactly.
    /// </summary>
    public static bool IsSubCategoryIncluded(string subCatName, string catName) {
      if (catName == Strings.ParentCategory4() && !subCatName.Contains(Strings.SubCategoryExclusion())) {
        return true;
      }
      if (catName == Strings.ParentCategory1() && subCatName.Contains(Strings.SubCategoryRequirement())) {
        return true;
      }
      return subCateWlist.Contains(subCatName);
    }

    public static void AddToParent(Dictionary<int, List<ElemNode>> nodesByParent, ElemNode node) {
      // Appends the node to its parent's sibling list, creating the list on first use.
      int parentId = node.ParentId;
      if (nodesByParent.ContainsKey(parentId)) {
        List<ElemNode> siblings = nodesByParent[parentId];
        siblings.Add(node);
        nodesByParent[parentId] = siblings;
      }
      else {
        nodesByParent[parentId] = new List<ElemNode> { node };
      }
    }

    /// <summary>
    /// Works in two passes because assigning into the dictionary while enumerating it throws
    /// InvalidOperationException: first it collects each parent that lost a child with its filtered
    /// list, then writes those lists back. Example: {5: [1, 2]} with removed [2] becomes {5: [1]};
    /// parents with no removed child keep their lists.
    /// </summary>
    public static void RemoveChildren(Dictionary<int, List<ElemNode>> nodesByParent, List<int> removedIds) {
      List<int> changedParents = new List<int>();
      List<List<ElemNode>> remainingLists = new List<List<ElemNode>>();
      Debug.WriteLine(Strings.RemoveStartMessage());
      foreach (KeyValuePair<int, List<ElemNode>> pair in nodesByParent) {
        int parentId = pair.Key;
        List<ElemNode> children = pair.Value;
        List<int> childIds = children.Select(child => child.Id).ToList();
        bool hasRemoved = false;
        foreach (int childId in childIds) {
          if (removedIds.Contains(childId)) {
            hasRemoved = true;
            break;
          }
        }
        if (hasRemoved) {
          List<ElemNode> remaining = new List<ElemNode>();
          foreach (ElemNode child in children) {
            if (!removedIds.Contains(child.Id)) {
              remaining.Add(child);
            }
          }
          changedParents.Add(parentId);
          remainingLists.Add(remaining);
        }
      }
      Debug.WriteLine(Strings.RemoveEndMessage());
      for (int i = 0; i < changedParents.Count; i++) {
        nodesByParent[changedParents[i]] = remainingLists[i];
      }
    }

    public static bool IsValidReferencePlane(Autodesk.Revit.DB.Document doc, ReferencePlane plane) {
      return true;
    }

    public static List<int> GetLegendsOnSheets(Autodesk.Revit.DB.Document doc) {
      // A legend placed on two sheets appears twice in the result.
      List<int> legendIds = new List<int>();
      IEnumerable<ViewSheet> sheets = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>();
      foreach (ViewSheet sheet in sheets) {
        foreach (ElementId viewId in sheet.GetAllPlacedViews()) {
          View view = doc.GetElement(viewId) as View;
          if (view.ViewType == ViewType.Legend) {
            legendIds.Add(viewId.IntegerValue);
          }
        }
      }
      return legendIds;
    }

    public static bool HasDesignOptions(Autodesk.Revit.DB.Document doc) {
      IEnumerable<DesignOption> options = new FilteredElementCollector(doc).OfClass(typeof(DesignOption)).Cast<DesignOption>();
      return options.Count() > 0;
    }

    /// <summary>
    /// A non-workshared document gets a single selected Not available item; otherwise one item per
    /// user name collected by GetCreatorEditorIds, sorted by name, with All (-1) selected at the
    /// top. It must run after the elements are added.
    /// </summary>
    private static ObservableCollection<CreatorItem> GetCreators() {
      if (!isWorkshared) {
        CreatorItem notAvailable = new CreatorItem { Id = -1, Name = Strings.NotAvailable(), IsSelected = true };
        return new ObservableCollection<CreatorItem> { notAvailable };
      }
      List<CreatorItem> items = new List<CreatorItem>();
      foreach (KeyValuePair<string, int> pair in dic_CreatorAll) {
        items.Add(new CreatorItem { Id = pair.Value, Name = pair.Key });
      }
      List<CreatorItem> sorted = items.OrderBy(item => item.Name).ToList();
      CreatorItem all = new CreatorItem { Id = -1, Name = Strings.All(), IsSelected = true };
      sorted.Insert(0, all);
      return new ObservableCollection<CreatorItem>(sorted);
    }

    /// <summary>
    /// Same rules as GetCreators, reading dic_EditorAll instead.
    /// </summary>
    private static ObservableCollection<EditorItem> GetEditors() {
      if (!isWorkshared) {
        EditorItem notAvailable = new EditorItem { Id = -1, Name = Strings.NotAvailable(), IsSelected = true };
        return new ObservableCollection<EditorItem> { notAvailable };
      }
      List<EditorItem> items = new List<EditorItem>();
      foreach (KeyValuePair<string, int> pair in dic_EditorAll) {
        items.Add(new EditorItem { Id = pair.Value, Name = pair.Key });
      }
      List<EditorItem> sorted = items.OrderBy(item => item.Name).ToList();
      EditorItem all = new EditorItem { Id = -1, Name = Strings.All(), IsSelected = true };
      sorted.Insert(0, all);
      return new ObservableCollection<EditorItem>(sorted);
    }

    /// <summary>
    /// Also sets hasDesignOptions. Items show set name, separator and option name; after sorting,
    /// Main model (-2) and then All (-1) are inserted at index 0, giving All, Main model, then the
    /// options.
    /// </summary>
    private static ObservableCollection<DesignOptionItem> GetDesignOptions(Autodesk.Revit.DB.Document doc) {
      IEnumerable<DesignOption> options = new FilteredElementCollector(doc).OfClass(typeof(DesignOption)).Cast<DesignOption>();
      hasDesignOptions = options.Count() > 0;
      if (!hasDesignOptions) {
        DesignOptionItem none = new DesignOptionItem { Id = -1, Name = Strings.NoOptions(), IsSelected = true };
        return new ObservableCollection<DesignOptionItem> { none };
      }
      List<DesignOptionItem> items = new List<DesignOptionItem>();
      foreach (DesignOption option in options) {
        string optionName = option.get_Parameter((BuiltInParameter)(-1133602)).AsString();
        Element optionSet = doc.GetElement(option.get_Parameter((BuiltInParameter)(-1133603)).AsElementId());
        string setName = optionSet.Name;
        items.Add(new DesignOptionItem {
          Id = option.Id.IntegerValue,
          Name = setName + Strings.OptionSeparator() + optionName
        });
      }
      List<DesignOptionItem> sorted = items.OrderBy(item => item.Name).ToList();
      DesignOptionItem mainModel = new DesignOptionItem { Id = -2, Name = Strings.MainModel() };
      sorted.Insert(0, mainModel);
      DesignOptionItem all = new DesignOptionItem { Id = -1, Name = Strings.All(), IsSelected = true };
      sorted.Insert(0, all);
      return new ObservableCollection<DesignOptionItem>(sorted);
    }

    /// <summary>
    /// Inserting at index 0 reverses the order of the system names, so the list begins All (-1),
    /// Other (-2), Standard (-3), then the user worksets by name, with all three system items
    /// selected. The same ids go into dic_Workset_system for GetWorksetId.
    /// </summary>
    private static ObservableCollection<WorksetItem> GetWorksets(Autodesk.Revit.DB.Document doc) {
      if (!doc.IsWorkshared) {
        WorksetItem notAvailable = new WorksetItem { Id = -1, Name = Strings.NotAvailable(), IsSelected = true };
        return new ObservableCollection<WorksetItem> { notAvailable };
      }
      List<WorksetItem> items = new List<WorksetItem>();
      foreach (Workset workset in new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset)) {
        items.Add(new WorksetItem { Id = workset.Id.IntegerValue, Name = workset.Name, IsSelected = false });
      }
      List<WorksetItem> sorted = items.OrderBy(item => item.Name).ToList();
      List<string> systemNames = new List<string> { Strings.StandardWorksets(), Strings.OtherWorksets(), Strings.All() };
      List<int> systemIds = new List<int> { -3, -2, -1 };
      for (int i = 0; i < systemNames.Count; i++) {
        string systemName = systemNames[i];
        int systemId = systemIds[i];
        sorted.Insert(0, new WorksetItem { Id = systemId, Name = systemName, IsSelected = true });
        dic_Workset_system[systemName] = systemId;
      }
      return new ObservableCollection<WorksetItem>(sorted);
    }

    private static ObservableCollection<LevelItem> GetLevels(Autodesk.Revit.DB.Document doc) {
      List<LevelItem> items = new List<LevelItem>();
      foreach (Element elem in new FilteredElementCollector(doc).OfClass(typeof(Level))) {
        Level level = elem as Level;
        items.Add(new LevelItem {
          Id = level.Id.IntegerValue, Name = level.Name, Elevation = level.Elevation, IsSelected = false
        });
      }
      // Levels are sorted by elevation, lowest first, below the All item.
      List<LevelItem> sorted = items.OrderBy(item => item.Elevation).ToList();
      LevelItem all = new LevelItem { Id = -1, Name = Strings.All(), IsSelected = true };
      sorted.Insert(0, all);
      return new ObservableCollection<LevelItem>(sorted);
    }

    private static ObservableCollection<PhaseItem> GetPhases(Autodesk.Revit.DB.Document doc) {
      // Phases keep the document's phase order, below the All item.
      PhaseItem all = new PhaseItem { Id = -1, Name = Strings.All(), IsSelected = true };
      ObservableCollection<PhaseItem> items = new ObservableCollection<PhaseItem> { all };
      foreach (Phase phase in doc.Phases) {
        items.Add(new PhaseItem { Id = phase.Id.IntegerValue, Name = phase.Name, IsSelected = false });
      }
      return items;
    }

    private static ObservableCollection<FilterItem> GetFilters(Autodesk.Revit.DB.Document doc) {
      // The No filter item (-1) comes first, so UpdateXaml treats a Count above 1 as a document
      // with filters; each item carries its filter's category ids for PassesFilter.
      FilterItem none = new FilterItem { Id = -1, Name = Strings.NoFilter(), IsSelected = true };
      ObservableCollection<FilterItem> items = new ObservableCollection<FilterItem> { none };
      IEnumerable<ParameterFilterElement> filters = new FilteredElementCollector(doc)
        .OfClass(typeof(ParameterFilterElement)).Cast<ParameterFilterElement>();
      hasFilters = filters.Count() > 0;
      foreach (ParameterFilterElement filter in filters) {
        items.Add(new FilterItem {
          Id = filter.Id.IntegerValue,
          Name = filter.Name,
          CategoryIds = filter.GetCategories().Select(catId => catId.IntegerValue).ToList(),
          IsSelected = false
        });
      }
      return items;
    }

    public static ElementFilter GetEmptyFilter(ParameterFilterElement filter) {
      return null;
    }

    public static List<int> GetVisibleElementIds() {
      Autodesk.Revit.DB.Document doc = _uiApp.ActiveUIDocument.Document;
      // A collector scoped to the active view yields the elements visible in that view.
      ICollection<ElementId> ids = new FilteredElementCollector(doc, doc.ActiveView.Id).ToElementIds();
      return ids.Select(elemId => elemId.IntegerValue).ToList();
    }

    public static List<int> GetSelectedElementIds() {
      ICollection<ElementId> ids = _uiApp.ActiveUIDocument.Selection.GetElementIds();
      return ids.Select(elemId => elemId.IntegerValue).ToList();
    }

    public static ElementFilter GetElementFilter(ParameterFilterElement filter) {
      return filter.GetElementFilter();
    }

    /// <summary>
    /// Returns false when the element is gone, has no category or its category is not among the
    /// filter's; returns true when the category matches and the filter yields no element filter;
    /// otherwise the filter's rules decide.
    /// </summary>
    public static bool PassesFilter(int elemId, FilterItem item, ParameterFilterElement filter, Autodesk.Revit.DB.Document doc) {
      Element elem = doc.GetElement(new ElementId(elemId));
      if (elem != null) {
        Category category = elem.Category;
        if (category != null) {
          int catId = category.Id.IntegerValue;
          if (item.CategoryIds.Contains(catId)) {
            ElementFilter elementFilter = GetElementFilter(filter);
            if (elementFilter == null) {
              return true;
            }
            return elementFilter.PassesFilter(elem);
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Only element nodes are touched and nodes missing from the selection are unchecked;
    /// assignment happens only when the value differs. In ShowSelected mode a selected node that
    /// was hidden becomes visible together with its ancestors; nothing is hidden here. The current
    /// document's tree must be cached under _docID.
    /// </summary>
    public static void CheckSelected(List<int> selectedIds) {
      if (RBrowser == null) {
        return;
      }
      bool showSelected = RBrowser.Settings.Mode == DisplayMode.ShowSelected;
      Dictionary<int, ElemNode> nodes = loadedTrees[_docID].NodesById;
      foreach (KeyValuePair<int, ElemNode> pair in nodes) {
        ElemNode node = pair.Value;
        if (node.Type != Strings.ElementNodeType()) {
          continue;
        }
        bool? isSelected = selectedIds.Contains(node.Id);
        if (node.IsChecked != isSelected) {
          node.IsChecked = isSelected;
        }
        if (showSelected) {
          if (isSelected.GetValueOrDefault() && !node.Visible) {
            node.Visible = true;
            ElemNode.SetParentsVisible(node._parent, true);
          }
        }
      }
    }

    public static void CheckSelectedRecursive(ElemNode node, List<int> selectedIds) {
      // Applies the same check rule as CheckSelected to one subtree, recursing depth-first through
      // Children.
      if (node.Type == Strings.ElementNodeType()) {
        node.IsChecked = selectedIds.Contains(node.Id);
      }
      foreach (ElemNode child in node.Children) {
        CheckSelectedRecursive(child, selectedIds);
      }
    }

    /// <summary>
    /// Returns null when the view is not open in any UI view, which the Idling zoom treats as
    /// nothing to do.
    /// </summary>
    public static UIView GetUIView(View view, UIDocument uidoc) {
      int viewId = view.Id.IntegerValue;
      IList<UIView> openViews = uidoc.GetOpenUIViews();
      foreach (UIView uiView in openViews) {
        if (uiView.ViewId.IntegerValue == viewId) {
          return uiView;
        }
      }
      return null;
    }

    /// <summary>
    /// Returns null when a structural change needs an immediate rebuild (live mode on), true when
    /// the visible result may have changed, false otherwise; the DocumentChanged handler rebuilds
    /// on null and refreshes the window on true.
    /// </summary>
    public static bool? docChangedCommon(Autodesk.Revit.DB.Document doc, DocumentChangedEventArgs e) {
      bool changed = false;
      DocTree tree = loadedTrees[doc.Title];
      // In live mode each modified element already in the tree gets its six filter ids recomputed;
      // a change counts only when the old or new id equals the selected item in that filter.
      // Example: level filter set to 30; a move from 20 to 30 or 30 to 20 counts, 20 to 25 does
      // not, though the node is still updated.
      bool isLive = RBrowser != null && RBrowser.cb_Re_Browse.IsChecked.GetValueOrDefault();
      if (isLive) {
        foreach (ElementId modifiedId in e.GetModifiedElementIds()) {
          if (!tree.NodesById.ContainsKey(modifiedId.IntegerValue)) {
            continue;
          }
          ElemNode node = tree.NodesById[modifiedId.IntegerValue];
          Element elem = doc.GetElement(modifiedId);
          int phaseId = GetPhaseId(elem);
          if (phaseId != node.PhaseId) {
            int oldPhaseId = node.PhaseId;
            node.PhaseId = phaseId;
            int selected = tree.PhaseViewModel.SelectedItem.Id;
            if (selected == phaseId || selected == oldPhaseId) {
              changed = true;
            }
          }
          int levelId = GetLevelId(elem);
          if (levelId != node.LevelId) {
            int oldLevelId = node.LevelId;
            node.LevelId = levelId;
            int selected = tree.LevelViewModel.SelectedItem.Id;
            if (selected == levelId || selected == oldLevelId) {
              changed = true;
            }
          }
          int optionId = GetOptionId(elem);
          if (optionId != node.OptionId) {
            int oldOptionId = node.OptionId;
            node.OptionId = optionId;
            int selected = tree.OptionViewModel.SelectedItem.Id;
            if (selected == optionId || selected == oldOptionId) {
              changed = true;
            }
          }
          int worksetId = GetWorksetId(elem, doc, tree);
          if (worksetId != node.WorksetId) {
            int oldWorksetId = node.WorksetId;
            node.WorksetId = worksetId;
            int selected = tree.WorksetViewModel.SelectedItem.Id;
            if (selected == worksetId || selected == oldWorksetId) {
              changed = true;
            }
          }
          List<int> userIds = GetCreatorEditorIds(elem, doc);
          int creatorId = userIds.First();
          if (creatorId != node.CreatorId) {
            int oldCreatorId = node.CreatorId;
            node.CreatorId = creatorId;
            int selected = tree.CreatorViewModel.SelectedItem.Id;
            if (selected == creatorId || selected == oldCreatorId) {
              changed = true;
            }
          }
          int editorId = userIds.Last();
          if (editorId != node.EditorId) {
            int oldEditorId = node.EditorId;
            node.EditorId = editorId;
            int selected = tree.EditorViewModel.SelectedItem.Id;
            if (selected == editorId || selected == oldEditorId) {
              changed = true;
            }
          }
        }
      }

      // With preview on, a modification of the active view made under one of the
      // viewTransactionNames refreshes the window's view state once.
      bool followView = RBrowser != null && RBrowser.cb_Preview.IsChecked.GetValueOrDefault();
      if (followView) {
        int activeViewId = doc.ActiveView.Id.IntegerValue;
        foreach (ElementId modifiedId in e.GetModifiedElementIds()) {
          if (modifiedId.IntegerValue != activeViewId) {
            continue;
          }
          bool handled = false;
          foreach (string transactionName in e.GetTransactionNames()) {
            if (handled) {
              break;
            }
            foreach (string viewTransaction in viewTransactionNames) {
              if (transactionName == viewTransaction) {
                RBrowser.UpdateViewState();
                handled = true;
                break;
              }
            }
          }
        }
      }

      // Any addition counts as a change. New phases, levels or design options alter the filter
      // lists: in live mode the method returns null at once, otherwise the tree is flagged and a
      // pending refresh shown. Every added element is then tried through AddElement with the
      // category filter, and counted when a node results.
      ICollection<ElementId> addedIds = e.GetAddedElementIds();
      if (addedIds.Count > 0) {
        changed = true;
        foreach (ElementId addedId in addedIds) {
          Element elem = doc.GetElement(addedId);
          Type elemType = elem.GetType();
          if (elemType == typeof(Phase) || elemType == typeof(Level) || elemType == typeof(DesignOption)) {
            if (elemType == typeof(DesignOption)) {
              hasDesignOptions = true;
            }
            if (RBrowser != null && RBrowser.cb_Re_Browse.IsChecked.GetValueOrDefault()) {
              return null;
            }
            tree.UpdateNeeded = true;
            if (RBrowser != null) {
              RBrowser.ViewState.PendingRefresh = true;
            }
          }
          // Added filter ids accumulate in a static list, and a message is sent when it holds any.
          if (elemType == typeof(ParameterFilterElement)) {
            addedFilterIds.Add(addedId);
          }
          ElemNode node = AddElement(doc, elem, tree, false);
          if (node != null) {
            elementCount++;
            node.IsChecked = false;
            ElemNode.UpdateParentCounts(node._parent);
          }
        }
        if (addedFilterIds.Count > 0) {
          if (!hasFilters) {
            hasFilters = true;
            RBrowser.ViewState.DocHasFilters = true;
          }
          _notifier.Send(Strings.FiltersAddedMessage());
        }
      }

      // If any deleted id belongs to the tree's settings, the same rebuild rule as for additions
      // applies, checked once. Then each deleted id that has a node is unchecked, dropped from
      // NodesById and removed from the Roots hierarchy.
      ICollection<ElementId> deletedIds = e.GetDeletedElementIds();
      if (deletedIds.Count > 0) {
        changed = true;
        foreach (ElementId deletedId in deletedIds) {
          if (tree.ContainsSettingId(deletedId.IntegerValue)) {
            if (RBrowser != null && RBrowser.cb_Re_Browse.IsChecked.GetValueOrDefault()) {
              return null;
            }
            tree.UpdateNeeded = true;
            if (RBrowser != null) {
              RBrowser.ViewState.PendingRefresh = true;
            }
            break;
          }
        }
        foreach (ElementId deletedId in deletedIds) {
          int id = deletedId.IntegerValue;
          foreach (FilterItem filterItem in loadedTrees[doc.Title].Filters) {
            if (filterItem.Id == id) {
              deletedFilterIds.Add(deletedId.IntegerValue);
            }
          }
          if (tree.NodesById.ContainsKey(id)) {
            ElemNode node = tree.NodesById[id];
            node.IsChecked = false;
            tree.NodesById.Remove(id);
            RemoveNode(id, tree.Roots);
            elementCount--;
          }
        }
        if (deletedFilterIds.Count > 0) {
          // The No filter item sits at index 0, so filterCount excludes it: with 3 filters Count
          // is 4 and filterCount 3, and hasFilters turns false once deletedFilterIds holds 3 ids.
          int filterCount = tree.Filters.Count - 1;
          if (hasFilters && deletedFilterIds.Count == filterCount) {
            hasFilters = false;
            RBrowser.ViewState.DocHasFilters = false;
          }
          _notifier.Send(Strings.FiltersDeletedMessage());
        }
      }

      // Workset creation or renaming arrives as an ordinary change. It is detected by comparing
      // against the workset items that were stored when the tree was built.
      if (RBrowser != null && WorksetsChanged(doc, tree)) {
        if (RBrowser.cb_Re_Browse.IsChecked.GetValueOrDefault()) {
          return null;
        }
        tree.UpdateNeeded = true;
        RBrowser.ViewState.PendingRefresh = true;
      }
      return changed;
    }

    /// <summary>
    /// Returns true when a user workset is new or renamed compared with the tree's workset items
    /// (the cached table is the live one), or when their number differs from them.
    /// </summary>
    public static bool WorksetsChanged(Autodesk.Revit.DB.Document doc, DocTree tree) {
      if (tree.WorksetTable == null) {
        return false;
      }
      FilteredWorksetIterator iterator = new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset).GetWorksetIterator();
      int count = 0;
      while (iterator.MoveNext()) {
        count++;
        Workset workset = iterator.Current;
        string worksetName = workset.Name;
        WorksetItem known = tree.Worksets.FirstOrDefault(item => item.Id == workset.Id.IntegerValue);
        if (known == null) {
          return true;
        }
        if (known.Name != worksetName) {
          return true;
        }
      }
      int knownCount = tree.Worksets.Count(item => !item.Name.Contains(Strings.BracketOpen()));
      return count != knownCount;
    }

    /// <summary>
    /// Depth-first search; when a node matches it is removed and that level returns at once, so its
    /// foreach never continues over the changed collection; otherwise each node's children are
    /// searched in turn.
    /// </summary>
    public static void RemoveNode(int id, ObservableCollection<ElemNode> nodes) {
      foreach (ElemNode node in nodes) {
        if (node.Id == id) {
          nodes.Remove(node);
          return;
        }
        RemoveNode(id, node.Children);
      }
    }

    /// <summary>
    /// Rebinds the window to the given tree; the Count &gt; 1 tests skip the placeholder item at
    /// the top of the options and filter lists.
    /// </summary>
    public static void UpdateXaml(DocTree tree) {
      RBrowser.CurrentTree = tree;
      RBrowser.BindTree();
      RBrowser.cmb_Phase.DataContext = RBrowser.CurrentTree.PhaseViewModel;
      RBrowser.cmb_Level.DataContext = RBrowser.CurrentTree.LevelViewModel;
      RBrowser.cmb_Filter.DataContext = RBrowser.CurrentTree.FilterViewModel;
      RBrowser.cmb_Workset.DataContext = RBrowser.CurrentTree.WorksetViewModel;
      RBrowser.cmb_Option.DataContext = RBrowser.CurrentTree.OptionViewModel;
      RBrowser.cmb_Creator.DataContext = RBrowser.CurrentTree.CreatorViewModel;
      RBrowser.cmb_Editor.DataContext = RBrowser.CurrentTree.EditorViewModel;
      RBrowser.ViewState.DocIsWorkshared = RBrowser.CurrentTree.WorksetViewModel.DocIsWorkshared;
      RBrowser.ViewState.DocHasOptions = RBrowser.CurrentTree.Options.Count > 1;
      RBrowser.ViewState.DocHasFilters = RBrowser.CurrentTree.Filters.Count > 1;
    }

    /// <summary>
    /// Marks the XML as changed so OnShutdown writes it back; ShowBrowser does nothing when the
    /// window is already open, and load errors are shown in a message box instead of thrown.
    /// </summary>
    public static void ReloadWithSettings(string settingsPath, ExternalMessenger notifier, BrowserEventHandler handler) {
      xmlChanged = true;
      xmlPath = settingsPath;
      systemController.SetXmlPath(settingsPath);
      systemController.ReloadXml();
      try {
        ShowBrowser(_uiApp, notifier, handler);
      }
      catch (Exception ex) {
        System.Windows.MessageBox.Show(Strings.LoadErrorTitle() + Environment.NewLine + Environment.NewLine +
          Strings.LoadErrorDetail() + Environment.NewLine + ex.Message);
      }
    }

    /// <summary>
    /// Runs on every Idling event: the first run captures the UIApplication, then, while the window
    /// is open, the Revit selection is mirrored into the tree and any pending zoom request is
    /// served.
    /// </summary>
    public void At_uiApp_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e) {
      if (_uiApp == null || _app == null) {
        _uiApp = sender as UIApplication;
        _app = _uiApp.Application;
      }
      if (RBrowser == null) {
        return;
      }
      UIApplication currentUIApp = sender as UIApplication;
      UIDocument uidoc = currentUIApp.ActiveUIDocument;
      Autodesk.Revit.DB.Document doc = uidoc.Document;

      List<int> newIds = currentUIApp.ActiveUIDocument.Selection.GetElementIds()
        .Select(function_elmId=>function_elmId.IntegerValue).ToList();
      // The current selection is compared with the last set seen for this document title, and
      // CheckSelected runs only on a difference. Example: last {4, 7} and now {7, 4} are equal, so
      // nothing happens; now {} unchecks everything.
      HashSet<int> r_Indicator_Rvt = new HashSet<int>(newIds);
      HashSet<int> outputIds = new HashSet<int>();
      if (dicHs_SelectedInView.ContainsKey(doc.Title)) {
        outputIds = dicHs_SelectedInView[doc.Title];
      }
      if (newIds.Count == 0 && outputIds.Count != 0) {
        // No elements are selected
        isIdlingSelecting = true;
        CheckSelected(new List<int>());
        isIdlingSelecting = false;
        outputIds.Clear();
      }
      else if (!r_Indicator_Rvt.SetEquals(outputIds)) {
        // isIdlingSelecting is true only while CheckSelected runs from this handler.
        isIdlingSelecting = true;
        // Not equal, meaning new selection was made
        CheckSelected(newIds);
        isIdlingSelecting = false;
        outputIds = r_Indicator_Rvt;
      }
      // The stored set becomes the baseline for the next idle pass.
      dicHs_SelectedInView[doc.Title] = outputIds;

      // A pending zoom: elemId_sht names the element and elemId_lastFocus the view, the active
      // view when unset. The element's box in that view is grown by _offsetUnits on each axis and
      // the view zoomed to it; both ids are cleared afterwards, so the request is served once even
      // when the view is not open or has no box.
      if (elemId_sht != null) {

        if (elemId_lastFocus == null) {
          elemId_lastFocus = doc.ActiveView.Id;
        }
        View ac_View = doc.GetElement(elemId_lastFocus) as View;
        UIView UIViewTg = GetUIView(ac_View, uidoc);
        if (UIViewTg != null) {
          Element elemTg = doc.GetElement(elemId_sht);
          BoundingBoxXYZ bbx = elemTg.get_BoundingBox(ac_View);
          if (bbx != null) {
            XYZ min = bbx.Min - _offsetUnits;
            XYZ max = bbx.Max + _offsetUnits;
            UIViewTg.ZoomAndCenterRectangle(min, max);
          }
        }
        elemId_lastFocus = null;
        elemId_sht = null;
      }
    }

    //worksharing enabled event
    public static void At_currentDoc_WorksharingEnabled(object sender, DocumentWorksharingEnabledEventArgs e) {
      // Live mode rebuilds at once, otherwise the document's tree is flagged; the handler then
      // detaches itself, so only the first enabling per subscription reaches it.
      isWorkshared = true;
      if (RBrowser != null) {
        if (RBrowser.cb_Re_Browse.IsChecked.GetValueOrDefault()) {
          RebuildCurrentTree();
        }
        else {
          Autodesk.Revit.DB.Document doc = e.GetDocument();
          DocTree tree = loadedTrees[doc.Title];
          tree.UpdateNeeded = true;
          RBrowser.ViewState.PendingRefresh = true;
        }
      }
      _app.DocumentWorksharingEnabled -= At_currentDoc_WorksharingEnabled;
    }

    //document changed event
    public static void At_currentDoc_DocumentChanged(object sender, DocumentChangedEventArgs e)
    {
      Autodesk.Revit.DB.Document changedDoc = e.GetDocument();
      string docTitle = changedDoc.Title;
      // A document seen for the first time gets an empty tree flagged UpdateNeeded, built later
      // when it is activated.
      if (!loadedTrees.ContainsKey(docTitle)) {
        var xxx = new DocTree();
        xxx.UpdateNeeded = true;
        loadedTrees[docTitle] = xxx;
      }
      // A non-current document with a pending rebuild is skipped, since the rebuild replaces
      // whatever a patch would change; otherwise its tree is patched and the result ignored.
      if (docTitle != _docID) {
        if (loadedTrees[docTitle].UpdateNeeded) {
          return;
        }
        docChangedCommon(changedDoc, e);
      }
      else {
        bool? button1 = docChangedCommon(changedDoc, e);
        if (button1 == null)
        {
          RebuildCurrentTree();
        }
        else if (button1 == true && RBrowser != null)
        {
          RBrowser.UpdateFromRevit();
        }
      }
    }

    //document close event
    public static void At_currentDoc_DocumentClosing(object sender, DocumentClosingEventArgs e)
    {
      // The tree is cleared and flagged, so a document reopened under the same title is rebuilt.
      string key = e.Document.Title;

      if (loadedTrees.ContainsKey(key))
      {
        var xxx = loadedTrees[key];
        DocTree.Clear(xxx);
        xxx.UpdateNeeded = true;
      }
    }

    //document close event, if no doc is open, close the UI
    public static void At_currentDoc_DocumentClosed(object sender, DocumentClosedEventArgs e)
    {
      // When the last document closes, the window is closed and Re_Browse_Ckd reset.
      if (RBrowser != null && _app.Documents.Size == 0)
      {
        RBrowser.Close();
        RBrowser = null;
        Re_Browse_Ckd = false;
      }
    }

    //document activate(use the most recently activated model as current)
    public static void At_currentDoc_ViewActivated(
      object sender, ViewActivatedEventArgs e) {
      // Detaches itself when no window is open, so later activations cost nothing until it is
      // attached again.
      if (RBrowser == null) {
        _uiCtrApp.ViewActivated -= At_currentDoc_ViewActivated;
        return;
      }
      if ((e.PreviousActiveView == null) || (e.PreviousActiveView.Document == null)) {
        return;
      }
      Autodesk.Revit.DB.Document prevDoc = e.PreviousActiveView.Document;
      Autodesk.Revit.DB.Document currDoc = e.CurrentActiveView.Document;
      // Within one document only the window refresh matters; IsChecked == false is false for a
      // null state, so an indeterminate preview box still refreshes.
      if (prevDoc.Equals(currDoc)) {
        if (RBrowser.cb_Preview.IsChecked == false) {
          return;
        }
        RBrowser.UpdateFromRevit();
        return;
      }
      // A switch to another document moves the current-document globals, builds its tree if
      // flagged, and rebinds the window.
      _docID = currDoc.Title;
      _currentDoc = currDoc;
      isWorkshared = currDoc.IsWorkshared;
      if (!loadedTrees.ContainsKey(_docID)) {
        var xxx = new DocTree();
        xxx.UpdateNeeded = true;
        loadedTrees[_docID] = xxx;
      }
      DocTree tgTree = loadedTrees[_docID];
      if (tgTree.UpdateNeeded) {
        DocTree.Clear(tgTree);
        BuildTree(tgTree, currDoc, filterSettings);
        tgTree.UpdateNeeded = false;
      }
      //update xaml source from current _doc
      UpdateXaml(tgTree);
    }

    /// <summary>
    /// Returns the existing panel named "Visibility Tools" when present and creates it only
    /// otherwise.
    /// </summary>
    public RibbonPanel CrtRibbonPanel(UIControlledApplication a) {
      RibbonPanel rbbn_pnl = null;
      var ribbonPanels = a.GetRibbonPanels();
      //check if the panel is already there
      foreach (RibbonPanel r_Panel in ribbonPanels) {
        if (r_Panel.Name == "Visibility Tools") {
          rbbn_pnl = r_Panel;
          break;
        }
      }
      // if not there, create a new panel
      if (rbbn_pnl == null) {
        rbbn_pnl = a.CreateRibbonPanel("Visibility Tools");
      }
      return rbbn_pnl;
    }

    /// <summary>
    /// An instance field built from the static offsetDistance, which is initialized when the class
    /// is first used, before any instance exists.
    /// </summary>
    private XYZ _offsetUnits = new XYZ(offsetDistance, offsetDistance, offsetDistance);

    /// <summary>
    /// Static initializers run in textual order when the class is first used, before OnStartup;
    /// verN is parsed from verA, so a non-numeric version string throws during type initialization,
    /// and verN is what the 2018 checks compare.
    /// </summary>
    public static string verA = systemController.LoadXmlVersion();
    public static int verN = int.Parse(verA);
    public static string xmlPath = systemController.GetXmlFilePath(verA);
    public static bool xmlChanged = false;
    public static string _pendingText = null;
    public static App thisApp = null;
    public static BrowserWindow RBrowser = null;
    public static ProgressWindow progressWindow = null;

    /// <summary>
    /// Last selection seen per document title, used by the Idling handler to detect changes.
    /// </summary>
    public static Dictionary<string, HashSet<int>> dicHs_SelectedInView = new Dictionary<string, HashSet<int>>();

    public static System.Drawing.Color selectionColor = System.Drawing.Color.Orange;
    /// <summary>
    /// Depends on textual order: selectionColor is initialized above before its channels are read
    /// here.
    /// </summary>
    public static System.Windows.Media.Color mediaSelColor =
      System.Windows.Media.Color.FromArgb(
        selectionColor.A, selectionColor.R, selectionColor.G, selectionColor.B);
    public static System.Windows.Media.SolidColorBrush SB_selectionBox =
      new System.Windows.Media.SolidColorBrush(mediaSelColor);
    public static string path_exeFolder = null;
    public static string path_Model = null;
    public static string path_Model_ctr = null;
    public static string json_serverModel = null;
    public static string path_RevitModel = null;
    public static bool Re_Browse_Ckd = false;
    public static bool isExit = false;
    public static bool isWorkshared = false;
    public static bool hasDesignOptions = false;
    public static bool hasFilters = false;
    public static bool isNavList = false;

    public static List<int> list_Refresh = new List<int>();
    public static List<int> list_RefreshAll = new List<int>();
    public static int cllctr_Wait = 100;
    /// <summary>
    /// Together with elemId_sht, a pending zoom request served and cleared by the Idling handler.
    /// </summary>
    public static ElementId elemId_lastFocus = null;
    public static ElementId elemId_sht = null;
    public static int refreshDelay = 200;

    /// <summary>
    /// View counts cached per document title by ShowBrowser.
    /// </summary>
    public static Dictionary<string, int> viewCountByDoc = new Dictionary<string, int>();

    /// <summary>
    /// Roaming and local application data folders plus the add-in folder name; OnStartup creates
    /// both when missing.
    /// </summary>
    public static string 컨피그파일경로_App데이터폴더 = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Strings.AddinFolder();
    public static string 컨피그파일경로_로컬 = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Strings.AddinFolder(); // Local 계정폴더
    public static bool 컨피그파일_Loaded = false;

    public static string 권한언어 = Strings.DefaultLanguage();

    public static ElementClassFilter 필터_카테고리외부링크모델 = new ElementClassFilter(typeof(View3D));
    /// <summary>
    /// Used by IsValidElement to limit section box dependents to the views category.
    /// </summary>
    public static ElementCategoryFilter 필터_뷰 = new ElementCategoryFilter(BuiltInCategory.OST_Views);

    /// <summary>
    /// Replaced on every AddElements call; AddElement uses it for incremental adds.
    /// </summary>
    public static LogicalOrFilter filter_Cllctr_OfClass = null;
    public static bool isIdlingSelecting = false;
    public static bool isSuspended = false;
    public static bool isReloading = false;
    public static Dictionary<string, int> dic_CreatorAll = new Dictionary<string, int>();
    public static Dictionary<string, int> dic_EditorAll = new Dictionary<string, int>();

    /// <summary>
    /// System workset name to id (-3, -2, -1), filled by GetWorksets and read by GetWorksetId.
    /// </summary>
    public static Dictionary<string, int> dic_Workset_system = new Dictionary<string, int>();

    public static List<CategoryType> cate_Valid = new List<CategoryType>() 
    { 
      CategoryType.Invalid 
    };
    /// <summary>
    /// Despite the list names, IsCategoryIncluded uses cateContainWlist and cateExactWlist to
    /// exclude categories; entries are matched against lowercased names.
    /// </summary>
    public static List<string> cateContainWlist = new List<string>{
      Strings.ExcludedCategoryPart01(), Strings.ExcludedCategoryPart02(), Strings.ExcludedCategoryPart03(),
      Strings.ExcludedCategoryPart04(), Strings.ExcludedCategoryPart05(), Strings.ExcludedCategoryPart06(),
      Strings.ExcludedCategoryPart07(), Strings.ExcludedCategoryPart08(), Strings.ExcludedCategoryPart09(),
      Strings.ExcludedCategoryPart10(), Strings.ExcludedCategoryPart11(), Strings.ExcludedCategoryPart12(),
      Strings.ExcludedCategoryPart13(), Strings.ExcludedCategoryPart14(), Strings.ExcludedCategoryPart15(),
      Strings.ExcludedCategoryPart16(), Strings.ExcludedCategoryPart17(), Strings.ExcludedCategoryPart18(),
      Strings.SubCategoryExclusion()
    };
    public static List<string> cateExactWlist = new List<string>{
      Strings.ExcludedCategory01(), Strings.ExcludedCategory02(), Strings.ExcludedCategory03(),
      Strings.ExcludedCategory04(), Strings.ExcludedCategory05(), Strings.ExcludedCategory06(),
      Strings.ExcludedCategory07(), Strings.ExcludedCategory08(), Strings.ExcludedCategory09(),
      Strings.ExcludedCategory10(), Strings.ExcludedCategory11(), Strings.ExcludedCategory12(),
      Strings.ExcludedCategory13(), Strings.ExcludedCategory14()
    };
    /// <summary>
    /// Parent categories whose subcategories AddCategoryNodes scans.
    /// </summary>
    public static List<string> cateWithSubs = new List<string>{
      Strings.SubCategoryParent01(), Strings.ParentCategory4(), Strings.SubCategoryParent02(),
      Strings.SubCategoryParent03(), Strings.ParentCategory2(), Strings.ParentCategory1(),
      Strings.SubCategoryParent04(), Strings.SubCategoryParent05(), Strings.ParentCategory3(),
      Strings.SubCategoryRequirement()
    };
    /// <summary>
    /// Exact subcategory names IsSubCategoryIncluded keeps.
    /// </summary>
    public static List<string> subCateWlist = new List<string>{
      Strings.IncludedSubCategory01(), Strings.IncludedSubCategory02(), Strings.IncludedSubCategory03(),
      Strings.IncludedSubCategory04(), Strings.IncludedSubCategory05(), Strings.IncludedSubCategory06(),
      Strings.IncludedSubCategory07(), Strings.IncludedSubCategory08(), Strings.IncludedSubCategory09(),
      Strings.IncludedSubCategory10(), Strings.IncludedSubCategory11(), Strings.IncludedSubCategory12(),
      Strings.IncludedSubCategory13(), Strings.IncludedSubCategory14(), Strings.IncludedSubCategory15(),
      Strings.IncludedSubCategory16(), Strings.IncludedSubCategory17(), Strings.IncludedSubCategory18(),
      Strings.IncludedSubCategory13(), Strings.IncludedSubCategory19(), Strings.IncludedSubCategory20(),
      Strings.IncludedSubCategory21(), Strings.IncludedSubCategory22(), Strings.IncludedSubCategory23(),
      Strings.IncludedSubCategory24(), Strings.IncludedSubCategory25()
    };
    public static List<string> roomCateNames = new List<string>{
      Strings.RoomCategory(), Strings.SpaceCategory(), Strings.AreaCategory(),
      Strings.ViewsCategory(), Strings.ExtraRoomCategory()
    };
    /// <summary>
    /// Transaction names that make docChangedCommon refresh the view state when they modify the
    /// active view.
    /// </summary>
    public static List<string> viewTransactionNames = new List<string>{
      Strings.ViewTransaction01(), Strings.ViewTransaction02(), Strings.ViewTransaction03(),
      Strings.ViewTransaction04(), Strings.ViewTransaction05()
    };
    /// <summary>
    /// View types AddViews adds directly.
    /// </summary>
    public static List<ViewType> viewTypesToCollect = new List<ViewType>{
      ViewType.ColumnSchedule, ViewType.PanelSchedule, ViewType.Report,
      ViewType.CostReport, ViewType.LoadsReport, ViewType.PresureLossReport
    };
    public static List<ElementId> scheduleIds_Legacy = new List<ElementId>();
    /// <summary>
    /// Multiplies every name hash used as a synthetic family or type id.
    /// </summary>
    public static int hashFactor = 1000;
    public static Dictionary<string, bool> dic_Flags = new Dictionary<string, bool>();
    public static int flagCount = 0;
    public static bool flagA = false;
    public static bool flagB = false;
    public static bool flagC = false;
    public static bool flagD = false;
    public static bool flagE = false;
    /// <summary>
    /// Filter ids added and deleted, accumulated across DocumentChanged events.
    /// </summary>
    public static List<ElementId> addedFilterIds = new List<ElementId>();
    public static List<int> deletedFilterIds = new List<int>();
    /// <summary>
    /// 100 mm converted to Revit's internal feet, about 0.328, the margin added around zoom
    /// targets.
    /// </summary>
    public static double offsetDistance = UnitUtils.ConvertToInternalUnits(100d, UnitTypeId.Millimeters);
    /// <summary>
    /// Tree cache keyed by document title, shared by ShowBrowser and all document event handlers.
    /// </summary>
    public static Dictionary<string, DocTree> loadedTrees = new Dictionary<string, DocTree>();
    /// <summary>
    /// Filter selections ShowBrowser and ViewActivated pass to BuildTree.
    /// </summary>
    public static FilterSettings filterSettings = new FilterSettings();
    public static int maxElements = 30000;
    /// <summary>
    /// Set from the collector count in AddElements and adjusted by one for each incremental add or
    /// delete.
    /// </summary>
    public static int elementCount = 0;
    public static int collectedCount = 0;
    public static int lastCount = 0;
  }
}
