/*
 * Builds and maintains an in-memory tree of a Revit document's elements, grouped as category,
 * family, type and instance nodes. It also builds the lists behind the phase, level, filter,
 * workset, design option, creator and editor combo boxes of a modeless browser window. OnStartup
 * adds the ribbon button and subscribes to Idling; ShowForm scans a document once through
 * PopulateDocData, caches the result in docDict by document title and opens the window. Afterwards
 * the document-changed, view-activated, closing and closed handlers patch or rescan the cached
 * data, and the Idling handler mirrors Revit's selection into the tree's check boxes and performs
 * pending zoom requests. Nearly all state lives in static fields shared by every document, so the
 * scan order inside PopulateDocData matters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using ModelBrowser.Forms;
using ModelBrowser.Components;
using ModelBrowser.DataModels;
using ModelBrowser.ViewModels;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Drawing;

namespace ModelBrowser
{
    /// <summary>
    /// External application that Revit creates once per session. Apart from OnStartup, OnShutdown,
    /// IdlingHandler and GetRibbonPanel every method is static, so the single instance stored in
    /// ThisApp mainly serves as the Idling subscriber and holder of nudgeVect.
    /// </summary>
    class App : IExternalApplication
    {
        /// <summary>
        /// View used when zooming to elemIdToShow. When it is null at that moment the Idling
        /// handler falls back to the active view, and it is reset to null after each zoom attempt.
        /// </summary>
        public static Autodesk.Revit.DB.ElementId parentViewId = null;
        public static UIControlledApplication _uiControlledApp;
        public static UIApplication _uiApp;
        public static Autodesk.Revit.ApplicationServices.Application _app;
        public static Document hostDocument;
        public static string hostDocPathName;
        public static string hostDocTitle;
        public static ElemNode selectedNode;
        /// <summary>
        /// Static initializers run in textual order, so intendedVersion must stay above
        /// versionNumber and subscrId, which read it. versionNumber is the numeric form that
        /// selects the pre-2018 schedule handling in GetElemData and LoadReportData.
        /// </summary>
        public static string intendedVersion = Utils.GetIntendedRevitVersion();
        public static int versionNumber = int.Parse(intendedVersion);
        public static string subscrId = Utils.GetSubscrId(intendedVersion);
        public static string licBorrowedFilePath;
        public static string licFilePath;
        public static bool licBorrowed = false;
        public static string productFamily;
        public static string newHardwareId = null;
        public static string fullAppName;

        public static App ThisApp = null;
        public static Ui m_MyForm = null;
        public static FormProgress m_ProgressForm = null;

        public static string activeDocTitle;
        public static Autodesk.Revit.DB.Document activeDocument;

        /// <summary>
        /// Last selection seen by the Idling handler, keyed by document title, so a change in
        /// Revit's selection is detected by comparing sets on each idle call.
        /// </summary>
        public static Dictionary<string, HashSet<int>> selectedIdDict = new Dictionary<string, HashSet<int>>();

        /// <summary>
        /// Element the window asked to show. The next Idling call zooms the parent view onto its
        /// bounding box and then clears it, so each request is served once.
        /// </summary>
        public static Autodesk.Revit.DB.ElementId elemIdToShow = null;

        public static int viewCatId;
        public static System.Drawing.Color backgroundColor = System.Drawing.Color.Orange;
        /// <summary>
        /// Derived from backgroundColor, which is why it must be declared after it; the WPF color
        /// copies the same alpha, red, green and blue bytes, and buttonBrush below wraps it.
        /// </summary>
        public static System.Windows.Media.Color buttonColor = System.Windows.Media.Color.FromArgb(backgroundColor.A, backgroundColor.R, backgroundColor.G, backgroundColor.B);
        public static SolidColorBrush buttonBrush = new SolidColorBrush(buttonColor);
        public static string biosId = null;
        public static string boardId = null;
        public static string cpuId = null;
        public static string diskId = null;
        public static string vidId = null;
        public static bool abortNow;
        public static bool SubscribedToStartUpEvents = false;
        public static bool NoGoodViewFound = false;
        public static bool ActiveDocIsWorkshared = false;
        public static bool ActiveDocHasOptions = false;
        public static bool ActiveDocHasFilters = false;
        public static bool filtering = false;
        public static List<int> parentViewIdInts = new List<int>();
        public static List<int> pastSelectedIdInts = new List<int>();
        public static int bigCatElemCount = 100;
        public static int maxViewCount = 200;
        public static Dictionary<string, int> viewCounts = new Dictionary<string, int>();
        /// <summary>
        /// External event handler captured by ShowForm; UpdateDocData raises "AddFilter" and
        /// "RemoveFilter" through it when parameter filters appear or disappear.
        /// </summary>
        public static EventHandlerWithStringArg stringEventHandler;

        /// <summary>
        /// Per-user folders for this add-in's files, created in OnStartup when absent; the license
        /// file paths built there point into the roaming one.
        /// </summary>
        public static string roamingAppDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LorlaTo";
        public static string localAppDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\LorlaTo";

        public static bool licConnectFailed = false;
        public static string loadingText = "Loading.....";

        /// <summary>
        /// Reusable filters: v3dFilter finds the 3D view that depends on a section box in
        /// GetBestElemName, and vFilter finds the dependent views checked by ElemIsRequired.
        /// </summary>
        public static ElementClassFilter v3dFilter = new ElementClassFilter(typeof(View3D));
        public static ElementCategoryFilter vFilter = new ElementCategoryFilter(BuiltInCategory.OST_Views);
        /// <summary>
        /// Built by GetElemData from every category id recorded during the category scan.
        /// AddNewElem reuses it for elements added later, so it reflects the document scanned last.
        /// </summary>
        public static LogicalOrFilter catFilter = null;
        public static bool updatingSelection = false;
        public static bool expandingNode = false;
        public static bool loadingNode = false;
        /// <summary>
        /// Map worksharing user names to synthetic ids (name hash times idMultiplier). They are
        /// static, so names from every scanned document share them, and GetCreatorData and
        /// GetEditorData turn their whole contents into combo lists.
        /// </summary>
        public static Dictionary<string, int> creatorDict = new Dictionary<string, int>();
        public static Dictionary<string, int> editorDict = new Dictionary<string, int>();
        /// <summary>
        /// Filled by GetWorksetData with the three synthetic entries. GetWorksetIdInt reads
        /// "&lt;View Worksets&gt;" and "&lt;System Worksets&gt;" from it, so worksets must be
        /// loaded before any element of a workshared document is scanned.
        /// </summary>
        public static Dictionary<string, int> worksetIdDict = new Dictionary<string, int>();

        public static List<CategoryType> invalidCatTypes = new List<CategoryType>()
        {
             CategoryType.Invalid
        };
        /// <summary>
        /// Substrings that disqualify a lower-cased category name in ValidCatName. Matching uses
        /// Contains, so "sketch" rejects any name that merely includes that word, unless the name
        /// ends in "tags".
        /// </summary>
        public static List<string> invalidCatWords = new List<string>()
        {
             "sketch",
             "scheme",
             "setting",
             "schema",
             "definition",
             "parameter",
             "classification",
             "material",
             "phase",
             "segment",
             "information",
             "sun path",
             "work plane",
             "railing rail path",
             "panel schedule templates",
             "hvac load schedule",
             "structural load cases",
             "divisions",
             "<sketch"
        };
        /// <summary>
        /// Exact lower-cased category names rejected by ValidCatName; they are compared after the
        /// "tags" and dot checks.
        /// </summary>
        public static List<string> invalidCatNames = new List<string>()
        {
            "revision",
            "shared site",
            "center line",
            "annotation crop boundary",
            "panel schedule graphics",
            "crop boundaries",
            "imports in families",
            "analysis display style",
            "wall sweeps",
            "internal origin",
            "adaptive points",
            "local coordinate system",
            "shaft openings",
            "conduit runs"
        };
        /// <summary>
        /// Lower-cased parent categories whose subcategories GetCategoryData inspects; only
        /// subcategories passing ValidSubCatName become nodes.
        /// </summary>
        public static List<string> subCatParentNames = new List<string>()
        {
            "curtain systems",
            "lines",
            "roofs",
            "site",
            "stairs",
            "walls",
            "railings",
            "structural loads",
            "floors",
            "grids"
        };
        /// <summary>
        /// Lower-cased subcategory names accepted under the parents above; entries are matched
        /// whole, so only these exact names qualify.
        /// </summary>
        public static List<string> requiredSubCatNames = new List<string>()
        {
            "curtain system grids",
            "pads",
            "survey point",
            "property lines",
            "project base point",
            "curtain wall grids",
            "curtain roof grids",
            "fascias",
            "gutters",
            "roof soffits",
            "handrails",
            "rails",
            "supports",
            "terminations",
            "top rails",
            "balusters",
            "landings",
            "runs",
            "supports",
            "treads/risers",
            "reveals",
            "wall sweeps",
            "area loads",
            "line loads",
            "point loads",
            "multi-segmented grid"
        };
        public static List<string> requiredCatNames = new List<string>()
        {
            "Rooms",
            "Areas",
            "Spaces",
            "Views",
            "Groups"
        };

        /// <summary>
        /// Transaction names that change what the active view shows. When one of them modifies the
        /// active view while the view scope is selected, UpdateDocData refilters the tree.
        /// </summary>
        public static List<string> vgTransactionNames = new List<string>
        {
            "Visibility/Graphics",
            "Hide/Isolate",
            "Reset Hide/Isolate",
            "Temporary Hide/Isolate",
            "Temporary View Properties"
        };
        /// <summary>
        /// View types kept by LoadReportData; every other view type is skipped there and can reach
        /// the tree only through the category scan.
        /// </summary>
        public static List<ViewType> nonCatViewTypes = new List<ViewType>
        {
            ViewType.ColumnSchedule,
            ViewType.PanelSchedule,
            ViewType.Report,
            ViewType.CostReport,
            ViewType.LoadsReport,
            ViewType.PresureLossReport
        };

        /// <summary>
        /// Schedule view ids gathered by LoadReportData for versions below 2018 and added
        /// afterwards by GetElemData under the "Schedules" category.
        /// </summary>
        public static List<ElementId> scheduleIds = new List<ElementId>();

        /// <summary>
        /// Multiplier for ids of synthetic family and type nodes made from string hashes. Integer
        /// arithmetic here is unchecked, so large hashes wrap around instead of throwing. Example:
        /// a hash of 12345 gives 12345000, and with the extra -1 factor some type ids use,
        /// -12345000.
        /// </summary>
        public static int idMultiplier = 1000;

        public static Dictionary<string, bool> needReScan = new Dictionary<string, bool>();


        public static int selectedTabIndex = 0;

        /// <summary>
        /// Handle of Revit's main window, set as the owner of the browser and progress windows so
        /// they stay in front of it.
        /// </summary>
        public static IWin32Window revit_window = new JtWindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
        public static bool scanningFamilies = false;
        public static bool allFamiliesScanned = false;
        public static bool expandingChildren = false;
        public static bool selectionByCode = false;
        public static bool allViewsScanned = false;
        public static List<ElementId> addedFilterIds = new List<ElementId>();
        public static List<int> removedFilterIdInts = new List<int>();

        /// <summary>
        /// 100 mm in Revit's internal length unit (feet), about 0.328. nudgeVect adds it on each
        /// axis around a bounding box before zooming, so the element does not touch the view edge.
        /// </summary>
        public static double nudgeDist = UnitUtils.ConvertToInternalUnits(100, DisplayUnitType.DUT_MILLIMETERS);
        private XYZ nudgeVect = new XYZ(nudgeDist, nudgeDist, nudgeDist);

        /// <summary>
        /// Scanned data per document title. ShowForm, ForceRefresh and the event handlers read and
        /// replace entries here, and NeedRescan on an entry tells them to repopulate it before use.
        /// </summary>
        public static Dictionary<string, ModelBrowser.Components.DocumentData> docDict = new Dictionary<string, ModelBrowser.Components.DocumentData>();
        /// <summary>
        /// Filter selections used for every scan except ForceRefresh, which passes the form's
        /// current filter instead.
        /// </summary>
        public static FilterConfig defaultFilter = new FilterConfig();
        public static int highElemCountThreshold = 30000;
        public static int allElemsCount = 0;
        public static int requiredElemsCount = 0;
        public static int treeTooltipShowCount = 0;


        /// <summary>
        /// Called once when Revit loads the add-in. Only UIControlledApplication is available here,
        /// so _uiApp and _app are filled later by the first Idling call.
        /// </summary>
        public Result OnStartup(UIControlledApplication uiControlledApp)
        {
            #region Initialize Stuff

            m_MyForm = null;
            ThisApp = this;
            _uiControlledApp = uiControlledApp;
            string fullPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The product name comes from the assembly file name with hyphens turned into spaces,
            // e.g. a file named A-B.dll gives "A B". It also feeds the license file names built
            // next.
            productFamily = Path.GetFileNameWithoutExtension(fullPath).Replace("-", " ");
            fullAppName = productFamily + " " + intendedVersion;
            licFilePath = roamingAppDataFolderPath + "\\subscr_id_" + productFamily + "_" + intendedVersion + ".txt";
            licBorrowedFilePath = roamingAppDataFolderPath + "\\lic_borrowed_" + productFamily + "_" + intendedVersion + ".txt";


            RibbonPanel ribbonPanel = GetRibbonPanel(uiControlledApp);

            // The button runs the command class named by its full type name in this same assembly,
            // so that string must match the class.
            PushButtonData b1 = new PushButtonData("RV Browser", "RV Browser", fullPath, "ModelBrowser.EntryCommand");

            PushButton pushButton = ribbonPanel.AddItem(b1) as PushButton;
            pushButton.ToolTip = "Review all CAD link types & instances in the model to easily find & delete redundant ones.";
            // Pack URIs load icons embedded as resources in the assembly named inside the URI, so
            // that name must match the built assembly.
            Uri uriImage1 = new Uri("pack://application:,,,/Model-Browser;component/Logos/modelBrowser32.png");
            pushButton.LargeImage = new BitmapImage(uriImage1);
            Uri uriImage2 = new Uri("pack://application:,,,/Model-Browser;component/Logos/modelBrowser16.png");
            pushButton.Image = new BitmapImage(uriImage2);
            ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.Url, "https://vendor.example/revit-plugins/dwg-explorer/");
            pushButton.SetContextualHelp(contextHelp);

            #endregion

            // Idling drives selection sync and zooming and also captures UIApplication, so it is
            // subscribed for the whole session rather than when the window opens.
            _uiControlledApp.Idling += IdlingHandler;

            // handle borrowed license
            if (Utils.HasBorrowedLicense())
            {
                // intendedVersion is set by its static initializer, so this branch only runs if
                // that call returned null.
                if (intendedVersion == null)
                {
                    intendedVersion = Utils.GetIntendedRevitVersion();
                }
                subscrId = Utils.GetSubscrId(intendedVersion);
                Utils.ReturnLicense(subscrId);
            }
            // Both folders are created when missing, before anything writes to them.
            if (!Directory.Exists(roamingAppDataFolderPath))
            {
                Directory.CreateDirectory(roamingAppDataFolderPath);
            }
            if (!Directory.Exists(localAppDataFolderPath))
            {
                Directory.CreateDirectory(localAppDataFolderPath);
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Event handlers are removed only while the window is open. A license borrowed during the
        /// session (licBorrowed set by GrantAccess) is returned.
        /// </summary>
        public Result OnShutdown(UIControlledApplication uiControlledApp)
        {
            if (m_MyForm != null)
            {
                m_MyForm.Close();
                m_MyForm = null;
                uiControlledApp.Idling -= IdlingHandler;
                uiControlledApp.ControlledApplication.DocumentChanged -= DocChangedHandler;
                uiControlledApp.ControlledApplication.DocumentClosing -= DocClosingHandler;
                uiControlledApp.ControlledApplication.DocumentClosed -= DocClosedHandler;
                _app.DocumentWorksharingEnabled -= WorksharingEnabledHandler;
                uiControlledApp.ViewActivated -= ViewActivatedHandler;
            }
            if (licBorrowed)
            {
                Utils.ReturnLicense(subscrId);
            }


            return Result.Succeeded;
        }

        /// <summary>
        /// Fills docData in a fixed order: filter lists, then category nodes, family and type
        /// placeholders, element nodes, the on-sheet regrouping and finally the creator and editor
        /// lists. Worksets precede elements because GetWorksetIdInt reads worksetIdDict. Categories
        /// precede elements because GetElemData builds catFilter from the ids they record. Creators
        /// and editors come last because element scanning fills creatorDict and editorDict. Each
        /// view model receives the id from filter to preselect.
        /// </summary>
        public static void PopulateDocData(ModelBrowser.Components.DocumentData docData, Document doc, FilterConfig filter)
        {
            docData.PhaseData = GetPhaseData(doc);
            docData.PhaseModel = new PhaseViewModel(docData.PhaseData, filter.PhaseId);

            docData.LevelData = GetLevelData(doc);
            docData.LevelModel = new LevelViewModel(docData.LevelData, filter.LevelId);

            docData.FilterData = GetFilterData(doc);
            docData.FilterModel = new FilterViewModel(docData.FilterData, filter.FilterId);

            docData.WorksetData = GetWorksetData(doc);
            docData.WorksetModel = new WorksetViewModel(docData.WorksetData, filter.WorksetId);

            docData.DesignOptionData = GetDesignOptionData(doc);
            docData.DesignOptionModel = new DesignOptionViewModel(docData.DesignOptionData, filter.OptionId);

            // The workset table is cached on docData so GetWorksetIdInt does not fetch it for
            // every element. It stays null for non-workshared files, which WorksetsChanged treats
            // as nothing to compare.
            if (doc.IsWorkshared)
                docData.wTable = doc.GetWorksetTable();

            ModelBrowser.Components.DocumentData.AddProjectAndCustomCatNodes(doc, docData);
            GetCategoryData(doc, docData);
            ModelBrowser.Components.DocumentData.AddCustomFamilyNodes(docData);
            ModelBrowser.Components.DocumentData.AddCustomTypeNodes(docData);
            GetElemData(doc, docData);

            // Runs after GetElemData because LogOnSheetInfo fills the legend and schedule
            // dictionaries and the on-sheet id lists read here.
            GroupViewNodesByOnSheet(docData);

            docData.CreatorData = GetCreatorData();
            docData.CreatorModel = new CreatorViewModel(docData.CreatorData, filter.CreatorId);

            docData.EditorData = GetEditorData();
            docData.EditorModel = new EditorViewModel(docData.EditorData, filter.EditorId);
        }

        /// <summary>
        /// Moves each legend and schedule node under either the on-sheet or the work-in-progress
        /// grouping node, depending on whether its id was seen placed on a sheet. Example: a legend
        /// with id 501 listed in onSheetLegendViewIdInts goes under onSheetLegendsNodeId, and any
        /// other legend goes under wipLegendsNodeId. The grouping node ids must already exist in
        /// nodeByIdDict.
        /// </summary>
        public static void GroupViewNodesByOnSheet(ModelBrowser.Components.DocumentData docData)
        {

            foreach (KeyValuePair<int, ElemNode> kvp in docData.legendNodeByIdDict)
            {
                ElemNode eNode = kvp.Value;
                ElemNode oldParent = eNode._parent;
                int newParentId = docData.wipLegendsNodeId;
                if (docData.onSheetLegendViewIdInts.Contains(kvp.Key))
                {
                    newParentId = docData.onSheetLegendsNodeId;
                }
                ElemNode newParent = docData.nodeByIdDict[newParentId];
                MoveNode(eNode, oldParent, newParent);
            }
            foreach (KeyValuePair<int, ElemNode> kvp in docData.scheduleNodeByIdDict)
            {
                ElemNode eNode = kvp.Value;
                ElemNode oldParent = eNode._parent;
                int newParentId = docData.wipSchedulesNodeId;
                if (docData.onSheetScheduleIdInts.Contains(kvp.Key))
                {
                    newParentId = docData.onSheetSchedulesNodeId;
                }
                ElemNode newParent = docData.nodeByIdDict[newParentId];
                MoveNode(eNode, oldParent, newParent);
            }
        }

        /// <summary>
        /// Detaches node from oldParent's children and attaches it to newParent, updating both
        /// _parent and ParentId. A null oldParent skips the removal, and a null newParent leaves
        /// the node detached with its old parent fields.
        /// </summary>
        public static void MoveNode(ElemNode node, ElemNode oldParent, ElemNode newParent)
        {
            if (oldParent != null)
            {
                oldParent.Children.Remove(node);
            }
            if (newParent != null)
            {
                newParent.Children.Add(node);
                node._parent = newParent;
                node.ParentId = newParent.Id;
            }
        }


        /// <summary>
        /// Rebuilds the active document's data from scratch with the form's current filter choices,
        /// checks the currently selected elements, replaces the cached entry and rebinds the
        /// window. It needs the window open because it reads m_MyForm.filter and RefreshUi uses the
        /// form.
        /// </summary>
        public static void ForceRefresh()
        {
            ModelBrowser.Components.DocumentData docData = new ModelBrowser.Components.DocumentData();
            ModelBrowser.App.PopulateDocData(docData, ModelBrowser.App.activeDocument, m_MyForm.filter);
            List<int> selectedInts = ModelBrowser.App._uiApp.ActiveUIDocument.Selection.GetElementIds().Select(elementId => elementId.IntegerValue).ToList();

            foreach (int eidInt in selectedInts)
            {
                if (docData.nodeByIdDict.ContainsKey(eidInt))
                {
                    docData.nodeByIdDict[eidInt].IsChecked = true;
                }
            }

            // Freshly scanned data is current, so the rescan flag is cleared before the entry is
            // stored.
            docData.NeedRescan = false;

            ModelBrowser.App.docDict[ModelBrowser.App.activeDocTitle] = docData;
            ModelBrowser.App.RefreshUi(docData);
        }

        /// <summary>
        /// Opens the browser window for the active document, scanning it first when it has no
        /// cached data or its data is flagged for rescan. A second call while the window is open
        /// returns at once, so only one window exists.
        /// </summary>
        public static void ShowForm(UIApplication uiapp, EventHandlerWithStringArg evStr, EventHandlerWithWpfArg evWpf)
        {
            if (m_MyForm != null) return;

            stringEventHandler = evStr;

            Document doc = uiapp.ActiveUIDocument.Document;
            hostDocument = doc;
            activeDocTitle = doc.Title;
            activeDocument = doc;
            hostDocPathName = doc.PathName;


            // hostDocTitle is only assigned for documents never saved, whose PathName is empty.
            if (hostDocPathName.Length == 0)
            {
                hostDocTitle = doc.Title;
            }

            // The view count per document title is taken on the first call and kept for later
            // ones.
            if (!viewCounts.ContainsKey(activeDocTitle))
            {
                viewCounts[activeDocTitle] = new FilteredElementCollector(doc).OfClass(typeof(View)).WhereElementIsNotElementType().GetElementCount();
            }

            ActiveDocIsWorkshared = doc.IsWorkshared;
            if (!docDict.ContainsKey(activeDocTitle))
            {
                DocumentData newDocData = new DocumentData();
                PopulateDocData(newDocData, doc, defaultFilter);
                newDocData.NeedRescan = false;

                docDict[activeDocTitle] = newDocData;
            }
            else
            {
                DocumentData docData = docDict[activeDocTitle];

                if (docData.NeedRescan)
                {
                    DocumentData.ClearCache(docData);

                    PopulateDocData(docData, doc, defaultFilter);

                    docData.NeedRescan = false;

                    docDict[activeDocTitle] = docData;
                }
                else
                {
                    // On reuse, the option and filter flags come from the cached lists, whose
                    // first entries are placeholders, so more than one entry means real options or
                    // filters exist.
                    docData.NeedRescan = false;
                    ActiveDocHasOptions = docData.DesignOptionData.Count > 1;
                    ActiveDocHasFilters = docData.FilterData.Count > 1;
                }
            }

            // Document events are subscribed through the external event, whose handler must
            // recognise this exact string. DocClosedHandler resets SubscribedToStartUpEvents so a
            // later ShowForm subscribes again.
            if(!SubscribedToStartUpEvents)
            {
                evStr.Raise("SubcribeToStartUpEvents");
            }

            m_MyForm = new Ui(uiapp, evStr, evWpf);
            // Setting the WPF window's owner to Revit's main window handle keeps the modeless
            // window in front of Revit.
            WindowInteropHelper helper = new WindowInteropHelper(m_MyForm)
            {
                Owner = revit_window.Handle
            };


            m_MyForm.Show();
        }

        /// <summary>
        /// Adds one element to the tree and returns its node, or null when it has no category,
        /// fails the category filter or is rejected by ElemIsRequired. CAD imports, arrays and
        /// openings go to their own builders before those checks. catChecked is true during the
        /// full scan, where the collector already applied catFilter. Later calls from UpdateDocData
        /// pass false, so the check runs here.
        /// </summary>
        public static ElemNode AddNewElem(Document doc, Element elem, DocumentData docData, bool catChecked = false)
        {

            var cat = elem.Category;
            if (cat == null) return null;

            // Class names are simple type names; a name ending in "Array" matches every array
            // class, e.g. LinearArray or RadialArray.
            string className = elem.GetType().Name;
            if (className == "ImportInstance")
            {
                ImportInstance cad = elem as ImportInstance;
                return AddCadElem(cad, doc, docData);
            }
            if (className.EndsWith("Array"))
            {
                return AddArrayElem(elem, doc, docData);
            }
            if(className == "Opening")
            {
                return AddOpeningElem(elem, doc, docData);
            }

            if (!catChecked)
            {
                if (!catFilter.PassesFilter(elem)) return null;
            }

            int elemId = elem.Id.IntegerValue;
            ElemInfo eInfo = new ElemInfo { 
                Elem = elem, 
                Id = elemId, 
                Name = elem.Name, 
                Cat = cat, 
                CatName = cat.Name, 
                CatId = cat.Id.IntegerValue, 
                ClassName = className 
            };

            // Filter certain node types out
            if (ElemIsRequired(elem, eInfo.CatName, doc))
            {
                requiredElemsCount++;

                // The real type, family and their ids come from the element's type when it has
                // one, and a FamilySymbol type replaces the family with its Family's name and id.
                // Elements without a type keep zero ids here, which GetParentIdsFromCat replaces
                // with synthetic ones.
                ElementType elemType = doc.GetElement(elem.GetTypeId()) as ElementType;
                if (elemType != null)
                {
                    eInfo.TypeName = elem.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM).AsValueString();
                    eInfo.TypeId = elemType.Id.IntegerValue;
                    eInfo.FamName = elemType.FamilyName;

                    FamilySymbol familySymbol = elemType as FamilySymbol;
                    if (familySymbol != null)
                    {
                        Family fam = familySymbol.Family;
                        eInfo.FamName = fam.Name;
                        eInfo.FamId = fam.Id.IntegerValue;
                    }
                }

                bool isSpatialElem = false;
                // GetBestElemName may also overwrite family and type fields on eInfo for
                // analytical elements. Through isSpatialElem it reports whether the element is a
                // room, area or space, which selects the level-based grouping in
                // GetParentIdsFromCat.
                eInfo.Name = GetBestElemName(eInfo, doc, out isSpatialElem);
                ElemNode eNode = ElemNodeWithFilterProperties(eInfo, doc, docData);
                // The instance's parent is the type node id GetParentIdsFromCat returns, after it
                // has made sure the category, family and type nodes exist.
                eNode.ParentId = GetParentIdsFromCat(eInfo, eNode, doc, docData, isSpatialElem);

                docData.AddNode(eNode);
                docData.instanceNodeDict[elemId] = eNode;

                // Records sheet placement data that GroupViewNodesByOnSheet and GetSheetParentIds
                // use later.
                LogOnSheetInfo(elem, className, eInfo, eNode, doc, docData);

                return eNode;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds a node for each document category whose lower-cased name passes ValidCatName, plus
        /// chosen subcategories of the listed parents. It then adds a fixed set of custom
        /// categories built from built-in category ids. Every id added here also goes into
        /// builtInCatIds, which decides what GetElemData scans.
        /// </summary>
        public static void GetCategoryData(Document doc, DocumentData docData)
        {
            ElemNode rootNode = docData.allNodes[0];
            foreach (Autodesk.Revit.DB.Category cat in doc.Settings.Categories)
            {
                string lowerCaseCatName = cat.Name.ToLower();
                if (ValidCatName(lowerCaseCatName))
                {
                    AddCategoryNode(cat, docData);

                    // Subcategories are only inspected for parents in subCatParentNames; each one
                    // kept becomes a child node with its name in angle brackets.
                    if (subCatParentNames.Contains(lowerCaseCatName))
                    {
                        //Add required subcategories
                        foreach (Category subCat in cat.SubCategories)
                        {
                            if (ValidSubCatName(subCat.Name.ToLower(), lowerCaseCatName))
                            {
                                AddCategoryNode(subCat, docData, cat);

                            }
                        }

                        //Special cases with subcategories that don't exist in the lists
                        if (lowerCaseCatName == "walls")
                        {
                            // These subcategories are added by built-in category id rather than
                            // from the parent's SubCategories.
                            AddCategoryNode(null, docData, cat, "Reveals");
                        }
                        else if (lowerCaseCatName == "stairs")
                        {
                            AddCategoryNode(null, docData, cat, "Stringer Carriage");
                        }
                        else if (lowerCaseCatName == "floors")
                        {
                            AddCategoryNode(null, docData, cat, "Slab Edges");
                        }
                    }
                }
            }
            //Add required custom categories
            AddCategoryNode(null, docData, null, "Cameras");
            // Top-level custom categories follow. AddCategoryNode places Cameras and Viewers under
            // the view reference family node and Detail Groups under the group node.
            AddCategoryNode(null, docData, null, "Viewers");
            AddCategoryNode(null, docData, null, "Detail Groups");
            AddCategoryNode(null, docData, null, "Model Groups");

            AddCategoryNode(null, docData, null, "Split Face");
            AddCategoryNode(null, docData, null, "Division Profiles");
            AddCategoryNode(null, docData, null, "Legend Components");
            AddCategoryNode(null, docData, null, "Displacement Set");
            AddCategoryNode(null, docData, null, "RVT Links");
            AddCategoryNode(null, docData, null, "View Reference Symbols");
        }

        /// <summary>
        /// Creates a category node either from a real Category or, when cat is null, from one of
        /// the known custom names mapped to a built-in category id. A null cat with an unknown
        /// custom name leaves the id invalid and adds nothing. Subcategory nodes take the parent
        /// category's id as ParentId and get angle brackets around the name; other nodes default to
        /// -1.
        /// </summary>
        public static void AddCategoryNode(Category cat, DocumentData docData, Category parentCat=null, string customCatName=null)
        {
            string name = null;
            ElementId id = ElementId.InvalidElementId;
            bool isModelCat = false;
            if (cat != null)
            {
                name = cat.Name;
                id = cat.Id;
                // A category counts as model when it is not an annotation category, with Detail
                // Items treated as non-model as well.
                isModelCat = cat.CategoryType != CategoryType.Annotation && name != "Detail Items";
                // The Views category id is kept in viewCatId.
                if (name == "Views")
                {
                    viewCatId = id.IntegerValue;
                }
            }
            else
            {
                if (customCatName == "Reveals")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_Reveals);
                    isModelCat = true;
                }
                else if (customCatName == "Cameras")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_Cameras);
                    isModelCat = false;
                }
                else if (customCatName == "Viewers")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_Viewers);
                    isModelCat = false;
                }
                else if (customCatName == "Detail Groups")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_IOSDetailGroups);
                    isModelCat = false;
                }
                else if (customCatName == "Model Groups")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_IOSModelGroups);
                    isModelCat = true;
                }
                else if (customCatName == "Split Face")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_IOSSplitFaces);
                    isModelCat = true;
                }
                else if (customCatName == "Stringer Carriage")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_StairsStringerCarriage);
                    isModelCat = true;
                }
                else if (customCatName == "Division Profiles")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_DPart_TextDefiningFace);
                    isModelCat = false;
                }
                else if (customCatName == "Slab Edges")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_EdgeSlab);
                    isModelCat = true;
                }
                else if (customCatName == "Legend Components")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_LegendComponents);
                    isModelCat = false;
                }
                else if (customCatName == "Displacement Set")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_DisplacementElements);
                    isModelCat = true;
                }
                else if (customCatName == "RVT Links")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_RvtLinks);
                    isModelCat = true;
                }

                else if (customCatName == "View Reference Symbols")
                {
                    name = customCatName;
                    id = new ElementId(BuiltInCategory.OST_ReferenceViewerSymbol);
                    isModelCat = false;
                }
            }


            ///Shouldn't get to here
            if (id == ElementId.InvalidElementId) return;


            ElemNode catNode = new ElemNode
            {
                Id = id.IntegerValue,
                Name = name,
                Type = "Category",
                Count = 0,
                IsModel = isModelCat,
                ParentId = -1
            };
            if (parentCat != null)
            {
                catNode.ParentId = parentCat.Id.IntegerValue;
                if (!catNode.Name.StartsWith("<"))
                {
                    catNode.Name = "<" + catNode.Name + ">";
                }
            }
            else if (customCatName == "Cameras" || customCatName == "Viewers")
            {
                catNode.ParentId = docData.viewRefFamNodeId;
            }
            else if (customCatName == "Detail Groups")
            {
                catNode.ParentId = docData.groupNodeId;
            }
            // The node is registered by id, its name is mapped back to the id, and the id is added
            // to builtInCatIds, which becomes one branch of the OR filter in GetElemData. A
            // category name seen twice overwrites the earlier id in catIdByNameDict.
            docData.AddNode(catNode);

            docData.catNodeDict[catNode.Id] = catNode;
            docData.catIdByNameDict[name] = id.IntegerValue;
            if (id != ElementId.InvalidElementId) docData.builtInCatIds.Add(id);
        }

        /// <summary>
        /// Adds every element of the built-in arrays category through AddArrayElem.
        /// </summary>
        public static void LoadArrayData(Document doc, DocumentData docData)
        {
            FilteredElementCollector arraysCollector = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_IOSArrays);
            foreach (Element arrayElem in arraysCollector)
            {
                AddArrayElem(arrayElem, doc, docData);
            }
        }


        /// <summary>
        /// Puts every array under the array category node with a shared "&lt;Array&gt;" family and
        /// one type per array class, e.g. "&lt;LinearArray&gt;". Their ids come from string hashes
        /// times idMultiplier, so every array of one class lands on the same type node.
        /// </summary>
        public static ElemNode AddArrayElem(Element elem, Document doc, DocumentData docData)
        {
            string famName = "<Array>";
            int famId = famName.GetHashCode() * idMultiplier;
            string typeName = "<" + elem.GetType().Name + ">";
            int typeId = typeName.GetHashCode() * idMultiplier;
            int elemId = elem.Id.IntegerValue;
            ElemInfo eInfo = new ElemInfo
            {
                Elem = elem,
                Id = elemId,
                Name = elem.GetType().Name,
                Cat = elem.Category,
                CatName = docData.arrayNodeName,
                CatId = docData.arrayNodeId,
                FamName = famName,
                FamId = famId,
                TypeName = typeName,
                TypeId = typeId,
                ClassName = elem.GetType().Name
            };
            ElemNode eNode = ElemNodeWithFilterProperties(eInfo, doc, docData);
            eNode.ParentId = GetParentIdsFromCat(eInfo, eNode, doc, docData);
            docData.AddNode(eNode);
            docData.instanceNodeDict[elemId] = eNode;
            return eNode;
        }

        /// <summary>
        /// Adds every ImportInstance; AddNewElem also routes imports here when they are added
        /// later.
        /// </summary>
        public static void LoadCadData(Document doc, DocumentData docData)
        {
            IEnumerable<ImportInstance> imports = new FilteredElementCollector(doc).OfClass(typeof(ImportInstance)).Cast<ImportInstance>();
            foreach (ImportInstance cad in imports)
            {
                AddCadElem(cad, doc, docData);
            }
        }

        /// <summary>
        /// The display name is the type parameter's value string, trimmed; grouping comes from
        /// SetCadParentIds.
        /// </summary>
        public static ElemNode AddCadElem(ImportInstance elem, Document doc, DocumentData docData)
        {
            ElemInfo eInfo = new ElemInfo
            {
                Elem = elem,
                Id = elem.Id.IntegerValue,
                Name = elem.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM).AsValueString().Trim(),
                Cat = elem.Category,
                ClassName = elem.GetType().Name
            };

            eInfo = SetCadParentIds(elem, eInfo, docData);

            ElemNode eNode = ElemNodeWithFilterProperties(eInfo, doc, docData);
            eNode.ParentId = GetParentIdsFromCat(eInfo, eNode, doc, docData);
            docData.AddNode(eNode);
            docData.instanceNodeDict[eInfo.Id] = eNode;
            return eNode;
        }

        /// <summary>
        /// Sorts a CAD instance into one of four buckets: linked or imported, and view-specific or
        /// model-wide. Type id and parent id both become the bucket node's id and the family id
        /// becomes the links or imports node, so the instance hangs directly under a predefined
        /// node. Example: a linked, view-specific file goes under inViewCadLinksNodeId inside
        /// cadLinksNodeId.
        /// </summary>
        public static ElemInfo SetCadParentIds(ImportInstance elem, ElemInfo eInfo, DocumentData docData)
        {
            int parentId;
            if (elem.IsLinked && elem.ViewSpecific)
            {
                eInfo.TypeId = eInfo.ParentId = parentId = docData.inViewCadLinksNodeId;
                eInfo.FamId = docData.cadLinksNodeId;
            }
            else if (elem.IsLinked && !elem.ViewSpecific)
            {
                eInfo.TypeId = eInfo.ParentId = parentId = docData.nonViewCadLinksNodeId;
                eInfo.FamId = docData.cadLinksNodeId;
            }
            else if (!elem.IsLinked && elem.ViewSpecific)
            {
                eInfo.TypeId = eInfo.ParentId = parentId = docData.inViewCadImportsNodeId;
                eInfo.FamId = docData.cadImportsNodeId;
            }
            else if (!elem.IsLinked && !elem.ViewSpecific)
            {
                eInfo.TypeId = eInfo.ParentId = parentId = docData.nonViewCadImportsNodeId;
                eInfo.FamId = docData.cadImportsNodeId;
            }
            return eInfo;
        }

        /// <summary>
        /// Adds every Opening element; AddNewElem routes openings added later here too.
        /// </summary>
        public static void LoadOpeningData(Document doc, DocumentData docData)
        {
            FilteredElementCollector openingsCollector = new FilteredElementCollector(doc).OfClass(typeof(Opening));
            foreach (Element openingElem in openingsCollector)
            {
                AddOpeningElem(openingElem, doc, docData);
            }
        }

        /// <summary>
        /// Openings are grouped under the opening node and named by their own category name, which
        /// GetBestElemName returns unchanged for this class. GetParentIdsFromCat then gives them
        /// one type per name.
        /// </summary>
        public static ElemNode AddOpeningElem(Element elem, Document doc, DocumentData docData)
        {
            var cat = elem.Category;
            int elemId = elem.Id.IntegerValue;
            ElemInfo eInfo = new ElemInfo
            {
                Elem = elem,
                Id = elemId,
                Name = cat.Name,
                Cat = cat,
                CatName = docData.openingNodeName,
                CatId = docData.openingNodeId,
                ClassName = elem.GetType().Name
            };

            bool isSpatialElem = false;
            eInfo.Name = GetBestElemName(eInfo, doc, out isSpatialElem);
            ElemNode eNode = ElemNodeWithFilterProperties(eInfo, doc, docData);
            eNode.ParentId = GetParentIdsFromCat(eInfo, eNode, doc, docData, isSpatialElem);
            docData.AddNode(eNode);
            docData.instanceNodeDict[elemId] = eNode;
            return eNode;
        }

        /// <summary>
        /// Ensures we don't see elements we don't want to see such as the many revision clouds in the project etc.
        /// </summary>
        /// <returns></returns>
        public static bool ElemIsRequired(Element elem, string catName, Document doc)
        {
            // Elements in categories not listed below are kept; each listed category applies its
            // own test, and several return at once.
            bool isRequired = true;

            // A section box is kept only when exactly one view depends on it and that 3D view has
            // its section box turned on.
            if (catName == "Section Boxes")
            {
                isRequired = false;
                IList<ElementId> dependentElemIds = elem.GetDependentElements(vFilter);
                if (dependentElemIds.Count == 1)
                {
                    View3D view3d = doc.GetElement(dependentElemIds[0]) as View3D;
                    if (view3d.IsSectionBoxActive)
                    {
                        isRequired = true;
                    }
                }
                return isRequired;
            }

            // Rebar of class RebarInSystem is left out; all other rebar is kept.
            if (catName == "Structural Rebar")
            {
                return elem.GetType().Name != "RebarInSystem";
            }

            // DatumPlane objects are dropped. Reference planes are kept only when IsUserRefPlane
            // finds no dimension depending on them. Other objects in this category fall through to
            // the checks below.
            if (catName == "Reference Planes")
            {
                string className = elem.GetType().Name;
                if (className == "DatumPlane")
                {
                    return false;
                }

                ReferencePlane rPlane = elem as ReferencePlane;
                if (rPlane != null)
                {
                    return IsUserRefPlane(doc, rPlane);
                }
            }

            // Only view-owned elements are kept; an invalid OwnerViewId has IntegerValue -1.
            if(catName == "Legend Components")
            {
                return elem.OwnerViewId.IntegerValue != -1;
            }

            // Trusses are kept only when they have a created phase.
            if (catName == "Structural Trusses")
            {
                return elem.CreatedPhaseId != ElementId.InvalidElementId;
            }

            // In this category only ReferencePoint elements are kept.
            if (catName == "Analytical Nodes")
            {
                ReferencePoint refPt = elem as ReferencePoint;
                return refPt != null;
            }

            if (catName == "Dimensions")
            {
                return elem.OwnerViewId.IntegerValue != -1;
            }

            // && binds tighter than ||, so this covers every curtain panel and only those doors
            // that have no Location. Either kind is kept only when its computed host area is above
            // zero.
            if(catName == "Curtain Panels" || catName =="Doors" && elem.Location == null)
            {
                return elem.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble() > 0;
            }

            // Mullions of zero length are dropped.
            if(catName == "Curtain Wall Mullions")
            {
                return elem.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble() > 0;
            }

            // A part is dropped when another Part depends on it, i.e. when it has been divided
            // further. A part with no dependent parts, or only itself, falls through as required.
            if(catName == "Parts")
            {
                ElementClassFilter classFilter = new ElementClassFilter(typeof(Part));
                IList<ElementId> partIds = elem.GetDependentElements(classFilter);

                foreach(ElementId pId in partIds)
                {
                    if(pId.IntegerValue != elem.Id.IntegerValue)
                    {
                        return false;
                    }
                }
            }

            // Viewports showing a titleblock revision schedule are dropped; other viewports fall
            // through to the later checks.
            if(catName == "Viewports")
            {
                Viewport vp = (elem as Viewport);
                ViewSchedule vSched = (doc.GetElement(vp.ViewId) as ViewSchedule);
                if (vSched != null)
                {
                    return !vSched.IsTitleblockRevisionSchedule;
                }
            }

            // Schedule instances on sheets are dropped when they show a titleblock revision
            // schedule.
            if (catName == "Schedule Graphics")
            {
                ScheduleSheetInstance ssInstance = elem as ScheduleSheetInstance;
                if (ssInstance != null)
                {
                    ViewSchedule vSched = (doc.GetElement(ssInstance.ScheduleId) as ViewSchedule);
                    return !vSched.IsTitleblockRevisionSchedule;
                }
            }

            // Schedules are kept unless they are titleblock revision schedules or templates.
            if(catName == "Schedules")
            {
                ViewSchedule vSched = (elem as ViewSchedule);
                return !vSched.IsTitleblockRevisionSchedule && !vSched.IsTemplate;
            }

            // In the Views category sheets are excluded, and schedules follow the rule above.
            // Plain Element objects whose view family type is named "Graphical Column Schedule"
            // are excluded. Any other view is kept unless it is a template.
            if(catName == "Views")
            {
                string cName = elem.GetType().Name;
                if(cName == "ViewSchedule")
                {
                    ViewSchedule vSched = (elem as ViewSchedule);
                    if (vSched != null)
                    {
                        return !vSched.IsTitleblockRevisionSchedule && !vSched.IsTemplate;
                    }
                }

                if(cName == "ViewSheet")
                {
                    return false;
                }

                if(cName == "Element")
                {
                    ElementId typeId = elem.GetTypeId();
                    if (typeId != ElementId.InvalidElementId)
                    {
                        ViewFamilyType vft = (doc.GetElement(typeId) as ViewFamilyType);
                        if (vft != null)
                        {
                            return vft.FamilyName != "Graphical Column Schedule";
                        }
                    }
                }

                View v = (elem as View);
                if(v != null)
                {
                    return !v.IsTemplate;
                }
            }
             return isRequired ;
        }

        /// <summary>
        /// Created phase id as an int, or -1 when CreatedPhaseId is null.
        /// </summary>
        public static int GetPhaseIdInt(Element elem)
        {
            return elem.CreatedPhaseId != null ? elem.CreatedPhaseId.IntegerValue : -1;
        }

        public static int GetLevelIdInt(Element elem)
        {
            // When LevelId is null or invalid, the "Base Level" parameter is used if the element
            // has one. Otherwise the result stays -2.
            int levelId = elem.LevelId != null && elem.LevelId != ElementId.InvalidElementId ? elem.LevelId.IntegerValue : -2;
            if (levelId == -2)
            {
                Parameter baseLevelParam = elem.LookupParameter("Base Level");
                if (baseLevelParam != null)
                {
                    levelId = baseLevelParam.AsElementId().IntegerValue;
                }
            }
            return levelId;
        }

        /// <summary>
        /// Design option id, or -2 for elements in the main model, the same id as the "&lt;Main
        /// Model&gt;" item built by GetDesignOptionData.
        /// </summary>
        public static int GetOptionIdInt(Element elem)
        {
            return elem.DesignOption != null ? elem.DesignOption.Id.IntegerValue : -2;
        }

        /// <summary>
        /// Maps an element's workset to the id used by the workset combo. A user workset keeps its
        /// own id, a view workset becomes the "&lt;View Worksets&gt;" id, and any other kind
        /// becomes the "&lt;System Worksets&gt;" id, all as stored in worksetIdDict by
        /// GetWorksetData. Non-workshared documents give -1, the "&lt;Any&gt;" id.
        /// </summary>
        public static int GetWorksetIdInt(Element elem, Document doc, ModelBrowser.Components.DocumentData docData)
        {
            int worksetId = -1;
            if (doc.IsWorkshared)
            {
                // The workset table is fetched on first use when PopulateDocData did not store
                // one.
                if (docData.wTable == null) docData.wTable = doc.GetWorksetTable();
                Workset workset = docData.wTable.GetWorkset(elem.WorksetId);
                if (workset.Kind == WorksetKind.UserWorkset)
                {
                    worksetId = elem.WorksetId.IntegerValue;
                }
                else if (workset.Kind == WorksetKind.ViewWorkset)
                {
                    worksetId = worksetIdDict["<View Worksets>"];
                }
                else
                {
                    worksetId = worksetIdDict["<System Worksets>"];
                }
            }
            return worksetId;
        }

        /// <summary>
        /// Returns a two-entry list: the creator id first and the last editor id second, both -1
        /// when the document is not workshared. Each name becomes an id once (hash times
        /// idMultiplier) and is stored in creatorDict or editorDict, so a name maps to the same id
        /// for the rest of the session. Example: a name whose hash is 42 gets 42000.
        /// </summary>
        public static List<int> GetWorksharingIdInts(Element elem, Document doc)
        {
            int creatorId = -1;
            int editorId = -1;

            if (doc.IsWorkshared)
            {
                WorksharingTooltipInfo info = WorksharingUtils.GetWorksharingTooltipInfo(doc, elem.Id);
                string creatorName = info.Creator;
                if (creatorDict.ContainsKey(creatorName))
                {
                    creatorId = creatorDict[creatorName];
                }
                else
                {
                    creatorId = creatorName.GetHashCode() * idMultiplier;
                    creatorDict[creatorName] = creatorId;
                }

                string editorName = info.LastChangedBy;
                if (editorDict.ContainsKey(editorName))
                {
                    editorId = editorDict[editorName];
                }
                else
                {
                    editorId = editorName.GetHashCode() * idMultiplier;
                    editorDict[editorName] = editorId;
                }
            }

            return new List<int> { creatorId, editorId };
        }

        /// <summary>
        /// Builds an instance node carrying every value the filter combos test: phase, level,
        /// design option, workset, creator and editor ids, plus whether it is a view. ParentId is
        /// not set here; callers assign it from GetParentIdsFromCat.
        /// </summary>
        public static ElemNode ElemNodeWithFilterProperties(ElemInfo eInfo, Document doc, DocumentData docData)
        {
            Category cat = eInfo.Cat;
            Element elem = eInfo.Elem;
            int elemId = eInfo.Id;
            string name = eInfo.Name;

            // Needed for filtering
            int phaseId = GetPhaseIdInt(elem);
            int levelId = GetLevelIdInt(elem);
            int optionId = GetOptionIdInt(elem);
            int worksetId = GetWorksetIdInt(elem, doc, docData);
            List<int> worksharingIds = GetWorksharingIdInts(elem, doc);
            int creatorId = worksharingIds.First();
            int editorId = worksharingIds.Last();


            // A node counts as a view when its category is Views or its class derives from View.
            // GetParentIdsFromCat resets this for view reference markers.
            bool isView = false;
            if(eInfo.CatName == "Views" || 
                (eInfo.ClassName.Contains("View") && IsSubClassOf(elem.GetType(), "View")))
            {
                isView = true;
            }

            ElemNode eNode = new ElemNode
            {
                Id = elemId,
                Name = name,
                Type = "Instance",
                PhaseId = phaseId,
                LevelId = levelId,
                WorksetId = worksetId,
                OptionId = optionId,
                CreatorId = creatorId,
                EditorId = editorId,
                IsView = isView
            };

            return eNode;
        }
        
        /// <summary>
        /// Chooses the label shown for an element from its class and category, falling back to the
        /// incoming name. isSpatialElem is set only for rooms, areas and spaces. For analytical
        /// classes it also fills family and type names and ids on eInfo as a side effect.
        /// </summary>
        public static string GetBestElemName(ElemInfo eInfo, Document doc, out bool isSpatialElem)
        {
            isSpatialElem = false;
            Element elem = eInfo.Elem;
            string className = eInfo.ClassName;
            string catName = eInfo.CatName;
            string uglyName = eInfo.Name;
            if (className == "Opening")
            {
                return uglyName;
            }

            // Sheets are labelled "number - name", e.g. "A101 - Ground Floor".
            if (className == "ViewSheet")
            {
                string sheetNum = elem.get_Parameter(BuiltInParameter.SHEET_NUMBER).AsString();
                string sheetName = elem.get_Parameter(BuiltInParameter.SHEET_NAME).AsString();
                uglyName = sheetNum + " - " + sheetName;
                return uglyName;
            }

            // Rooms, areas and spaces are labelled by their trimmed number.
            if (className == "Room" || className == "Area" || className == "Space")
            {
                uglyName = elem.get_Parameter(BuiltInParameter.ROOM_NUMBER).AsString().Trim();
                isSpatialElem = true;
                return uglyName;
            }
            if (className == "ElevationMarker")
            {
                uglyName = elem.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM).AsValueString();
                return uglyName;
            }

            #region Analytical Stuff
            // Analytical elements are grouped by class name, or, for AnalyticalModel objects, by
            // the physical element's family and type. The type id gets an extra -1 factor, so a
            // type and family with the same name still get different ids: with hash h, the family
            // gets h*1000 and the type -h*1000.
            if (className.StartsWith("Analytical"))
            {
                eInfo.FamName = className;
                eInfo.TypeName = className;

                AnalyticalModel aModel = elem as AnalyticalModel;
                if(aModel != null)
                {
                    Element physElem = doc.GetElement(aModel.GetElementId());

                    ElementType elemType = (doc.GetElement(physElem.GetTypeId()) as ElementType);

                    eInfo.TypeName = elemType.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME).AsString().Trim();
                    eInfo.FamName = elemType.FamilyName.Trim();
                }


                eInfo.FamId = eInfo.FamName.GetHashCode() * idMultiplier;
                eInfo.TypeId = eInfo.TypeName.GetHashCode() * -1 * idMultiplier;
                uglyName = eInfo.TypeName;

                return uglyName;
            }
            #endregion

            // A room tag shows its room's name when it has a room; otherwise the incoming name
            // stays.
            if (className == "RoomTag")
            {
                RoomTag rTag = elem as RoomTag;
                if (rTag.Room != null)
                {
                    uglyName = rTag.Room.Name.Trim();
                }
            }
            else if (className == "Zone")
            {
                uglyName = elem.get_Parameter(BuiltInParameter.SPACE_ASSOC_LEVEL_BUILDING_NAME).AsString();
            }
            else if (className == "TopRail")
            {
                uglyName = "Top Rail";
            }
            else if (className == "TextNote")
            {
                TextNote tn = elem as TextNote;
                uglyName = tn.Text.Replace("\r", "");
            }
            else if (className == "Viewport")
            {
                // A viewport is labelled with its view's type passed through
                // Utils.AddSpacesToSentence, a colon, and the view's trimmed name.
                Viewport vp = elem as Viewport;
                View v = doc.GetElement(vp.ViewId) as View;
                uglyName = Utils.AddSpacesToSentence(v.ViewType.ToString(), true) + ": " + v.Name.Trim();
            }
            else if(className == "ScheduleSheetInstance")
            {
                uglyName = elem.Name;
            }



            else if (className == "Panel" && uglyName == "Wall")
            {
                // A curtain panel named "Wall" takes the name of the host wall found through
                // FindHostPanel.
                Panel panel = elem as Panel;
                Wall hostWall = doc.GetElement(panel.FindHostPanel()) as Wall;
                uglyName = hostWall.Name;
            }
            else if (className == "Part")
            {
                uglyName = elem.get_Parameter(BuiltInParameter.PART_MASS_ID).AsValueString();
            }
            else if (className == "ReferencePlane")
            {
                // Reference planes are labelled by their name parameter, with "<Unnamed>" for an
                // empty one; GetRefPlaneParentIds tests for that exact value.
                uglyName = elem.get_Parameter(BuiltInParameter.DATUM_TEXT).AsString();
                if (uglyName.Length == 0) uglyName = "<Unnamed>";
            }
            else if (catName == "Section Boxes")
            {
                // A section box takes the name of its single dependent 3D view when that view's
                // box is active.
                IList<ElementId> v3ds = elem.GetDependentElements(v3dFilter);
                if (v3ds.Count == 1)
                {
                    View3D view3d = doc.GetElement(v3ds[0]) as View3D;
                    if (view3d.IsSectionBoxActive)
                    {
                        uglyName = view3d.Name;
                    }
                }
            }
            else if (catName == "Cameras")
            {
                uglyName = elem.Name;
            }
            else if (catName == "Scope Boxes")
            {
                uglyName = elem.Name;
            }
            else if(catName == "Lines" && IsSubClassOf(elem.GetType(), "CurveElement"))
            {
                // Lines are labelled by line style, read from the curve's style parameter when
                // present and otherwise from its LineStyle.
                string lineStyleName = "";
                Parameter lineStyleParam = elem.get_Parameter(BuiltInParameter.BUILDING_CURVE_GSTYLE);
                if(lineStyleParam != null)
                {
                    lineStyleName = lineStyleParam.AsValueString().Trim();
                }
                else
                {
                    CurveElement cElem = elem as CurveElement;
                    GraphicsStyle gStyle = cElem.LineStyle as GraphicsStyle;
                    lineStyleName = gStyle.Name.Trim();
                }
                uglyName = lineStyleName;

            }
            else if (catName == "Title Blocks")
            {
                // A title block is labelled by the sheet that owns it, as sheet number and name.
                ViewSheet sheet = doc.GetElement(elem.OwnerViewId) as ViewSheet;
                string sheetNum = sheet.get_Parameter(BuiltInParameter.SHEET_NUMBER).AsString();
                string sheetName = sheet.get_Parameter(BuiltInParameter.SHEET_NAME).AsString();
                uglyName = sheetNum + " - " + sheetName;
            }
            else if (
            catName != "Views" && 
            catName != "Reference Planes" && 
            catName != "Design Option Sets" && 
            className != "DesignOption" && 
            className != "Grid" && 
            className != "Level" && 
            className != "ViewSchedule")
            {
                // Other elements, outside the excluded categories and classes, take the type
                // parameter's value string. When that is empty, the category name is preferred,
                // then the class name. Example: a Generic Models element with an empty type string
                // is labelled "Generic Models".
                Parameter familyNameParam = elem.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM);
                if(familyNameParam != null)
                {
                    uglyName = familyNameParam.AsValueString();
                }

                if(uglyName.Length == 0)
                {
                    if (catName.Length > uglyName.Length)
                    {
                        uglyName = catName;
                    }
                    else if (className.Length > uglyName.Length)
                    {
                        uglyName = className;
                    }
                }
            }

            return uglyName;
        }

        /// <summary>
        /// Groups rooms, areas and spaces as placed or unplaced. Each unplaced one (no Location)
        /// gets its own type whose id is the negated element id, e.g. element 2045 gives -2045,
        /// under the unplaced family for its category. Placed ones share one type per level and
        /// category, e.g. "Level 1 Rooms", whose id is the level id times the category name's hash,
        /// under the placed family.
        /// </summary>
        public static ElemInfo GetSpatialElemParentIds(ElemInfo eInfo, Document doc, DocumentData docData)
        {
            Element elem = eInfo.Elem;
            string catName = eInfo.CatName;
            if(elem.Location == null)
            {
                eInfo.TypeName = "<" + eInfo.TypeName + ">";
                eInfo.TypeId = eInfo.Id * -1;
                if (catName == "Rooms")
                {
                    eInfo.FamName = docData.unplacedRoomFamName;
                    eInfo.FamId = docData.unplacedRoomFamId;
                }
                else if (catName == "Areas")
                {
                    eInfo.FamName = docData.unplacedAreaFamName;
                    eInfo.FamId = docData.unplacedAreaFamId;
                }
                else if (catName == "Spaces")
                {
                    eInfo.FamName = docData.unplacedSpaceFamName;
                    eInfo.FamId = docData.unplacedSpaceFamId;
                }


            }
            else
            {
                Level level = doc.GetElement(elem.LevelId) as Level;
                eInfo.TypeName = level.Name + " " + catName;
                eInfo.TypeId = level.Id.IntegerValue * catName.GetHashCode();
                if (catName == "Rooms")
                {
                    eInfo.FamName = docData.placedRoomFamName;
                    eInfo.FamId = docData.placedRoomFamId;
                }
                else if (catName == "Areas")
                {
                    eInfo.FamName = docData.placedAreaFamName;
                    eInfo.FamId = docData.placedAreaFamId;
                }
                else if (catName == "Spaces")
                {
                    eInfo.FamName = docData.placedSpaceFamName;
                    eInfo.FamId = docData.placedSpaceFamId;
                }

            }
            return eInfo;
        }

        /// <summary>
        /// Groups move under the groups node and get one type per name, its id hashed from
        /// category, family and type name.
        /// </summary>
        public static ElemInfo GetGroupParentIds(ElemInfo eInfo, DocumentData docData)
        {
            eInfo.CatId = docData.groupNodeId;
            eInfo.TypeName = eInfo.Name;
            eInfo.TypeId = (eInfo.CatName + eInfo.FamName + eInfo.TypeName).GetHashCode() * idMultiplier;

            return eInfo;
        }

        /// <summary>
        /// A view counts as on a sheet when both its sheet name and sheet number parameters return
        /// non-null strings.
        /// </summary>
        public static bool ViewIsOnSheet(View view, DocumentData docData, ElemInfo eInfo)
        {
            string sheetName = view.get_Parameter(BuiltInParameter.VIEWPORT_SHEET_NAME).AsString();
            string sheetNum = view.get_Parameter(BuiltInParameter.VIEWPORT_SHEET_NUMBER).AsString();
            return !(sheetName == null || sheetNum == null);
        }

        /// <summary>
        /// Views go under the on-sheet or work-in-progress family, with one type per view type
        /// inside it. The type id is hashed from family name plus view type, so all on-sheet
        /// FloorPlan views share one type node.
        /// </summary>
        public static ElemInfo GetViewParentIds(ElemInfo eInfo, DocumentData docData)
        {
            View view = eInfo.Elem as View;
            string famName;
            if(ViewIsOnSheet(view, docData, eInfo))
            {
                eInfo.FamId = docData.onSheetViewsNodeId;
                famName = docData.onSheetViewsNodeName;
            }
            else
            {
                eInfo.FamId = docData.wipViewsNodeId;
                famName = docData.wipViewsNodeName;
            }

            string typeName = view.ViewType.ToString();
            eInfo.TypeName = typeName;

            eInfo.TypeId = (famName + typeName).GetHashCode() * idMultiplier;
            eInfo.FamName = famName;
            return eInfo;
        }

        /// <summary>
        /// Compares simple type names only, walking from t up through its base types; e.g. ViewPlan
        /// with target "View" returns true. Namespaces are ignored, so any class with the same
        /// short name matches.
        /// </summary>
        public static bool IsSubClassOf(Type t, string targetClassName)
        {
            // Check if the current type is the desired type
            if (t.Name == targetClassName)
                return true;

            // Recursively check base types
            for (Type currentType = t.BaseType; currentType != null; currentType = currentType.BaseType)
            {
                if (currentType.Name == targetClassName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lines get one family per class (e.g. ModelLine versus DetailLine) and one type per
        /// label, which GetBestElemName set to the line style name; both ids hash the joined
        /// strings.
        /// </summary>
        public static ElemInfo GetLineParentIds(ElemInfo eInfo, DocumentData docData)
        {
            eInfo.FamName = eInfo.ClassName;
            eInfo.FamId = (eInfo.CatName + eInfo.FamName).GetHashCode() * idMultiplier;
            eInfo.TypeName = eInfo.Name;
            eInfo.TypeId = (eInfo.CatName + eInfo.FamName + eInfo.TypeName).GetHashCode() * idMultiplier;
            return eInfo;
        }

        /// <summary>
        /// Only the type id is set, from the element's label with a -1 factor; the family stays the
        /// one derived from the category in GetParentIdsFromCat.
        /// </summary>
        public static ElemInfo GetOpeningParentIds(ElemInfo eInfo, DocumentData docData)
        {
            eInfo.TypeId = eInfo.Name.GetHashCode() * idMultiplier * -1;
            return eInfo;
        }

        /// <summary>
        /// Groups a part by the element it was made from. When the source host is itself a Part,
        /// the loop follows hosts upward until it reaches a non-Part element. Family and type names
        /// come from that element's type parameters, prefixed "&lt;Host&gt; ", and the type id
        /// carries a -1 factor.
        /// </summary>
        public static ElemInfo GetPartParentIds(ElemInfo eInfo, DocumentData docData, Document doc)
        {
            Part part = eInfo.Elem as Part;
            Element host = doc.GetElement(part.GetSourceElementIds().First().HostElementId);

            Part hostPart = host as Part;
            while(hostPart != null)
            {
                host = doc.GetElement(hostPart.GetSourceElementIds().First().HostElementId);
                hostPart = host as Part;
            }

            eInfo.FamName = "<Host> " + host.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME).AsValueString().Trim();
            eInfo.FamId = eInfo.FamName.GetHashCode() * idMultiplier;

            eInfo.TypeName = "<Host> " + host.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM).AsValueString().Trim();
            eInfo.TypeId = (eInfo.FamName + eInfo.TypeName).GetHashCode() * -1 * idMultiplier;
            return eInfo;
        }

        /// <summary>
        /// Splits reference planes into just two types: "&lt;Unnamed or Internal&gt;" for planes
        /// labelled "&lt;Unnamed&gt;" and "&lt;Named&gt;" for all others.
        /// </summary>
        public static ElemInfo GetRefPlaneParentIds(ElemInfo eInfo, DocumentData docData)
        {
            eInfo.TypeName = eInfo.Name == "<Unnamed>" ? "<Unnamed or Internal>" : "<Named>";
            eInfo.TypeId = eInfo.TypeName.GetHashCode() * idMultiplier * -1;
            return eInfo;
        }

        /// <summary>
        /// Groups sheets by title block family, or "&lt;No TitleBlock&gt;" when the sheet owns no
        /// title block instance. The type is "&lt;Has Views&gt;" when placed views plus owned
        /// schedule instances listed in scheduleViewportIdInts number at least one, and
        /// "&lt;Empty&gt;" otherwise. The title block collector is stored on docData the first
        /// time.
        /// </summary>
        public static ElemInfo GetSheetParentIds(ElemInfo eInfo, DocumentData docData, Document doc)
        {
            if(docData.titleblocks == null)
            {
                docData.titleblocks = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_TitleBlocks).WhereElementIsNotElementType().Cast<FamilyInstance>();
            }
            int sheetIdInt = eInfo.Id;

            string famName = "<No TitleBlock>";
            foreach (FamilyInstance tb in docData.titleblocks)
            {
                if (tb.OwnerViewId.IntegerValue == sheetIdInt)
                {
                    FamilySymbol tbFam = doc.GetElement(tb.GetTypeId()) as FamilySymbol;
                    famName = "<TitleBlock> " + tbFam.FamilyName;
                    break;
                }
            }
            eInfo.FamName = famName;
            eInfo.FamId = famName.GetHashCode() * idMultiplier;

            ViewSheet vs = eInfo.Elem as ViewSheet;
            string typeName = "<Empty>";
            int viewCount = vs.GetAllPlacedViews().Count;
            foreach (int svpId in docData.scheduleViewportIdInts)
            {
                ScheduleSheetInstance ssInstance = doc.GetElement(new ElementId(svpId)) as ScheduleSheetInstance;
                if(ssInstance.OwnerViewId.IntegerValue == sheetIdInt)
                {
                    viewCount++;
                }
            }
            if (viewCount > 0) typeName = "<Has Views>";
            eInfo.TypeName = typeName;
            eInfo.TypeId = (eInfo.FamName + typeName).GetHashCode() * idMultiplier;

            return eInfo;
        }

        /// <summary>
        /// Text notes get one type per text type name, under the family derived from the category.
        /// </summary>
        public static ElemInfo GetTextNoteParentIds(ElemInfo eInfo)
        {
            TextNote tn = eInfo.Elem as TextNote;
            string typeName = tn.Symbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME).AsString();
            eInfo.TypeName = typeName;
            eInfo.TypeId = (eInfo.FamName + typeName).GetHashCode() * idMultiplier;
            return eInfo;
        }

        /// <summary>
        /// Viewports get one type per viewport type name.
        /// </summary>
        public static ElemInfo GetViewPortParentIds(ElemInfo eInfo)
        {
            eInfo.TypeName = eInfo.Elem.Name.Trim();
            eInfo.TypeId = (eInfo.CatName + eInfo.FamName + eInfo.TypeName).GetHashCode() * idMultiplier;
            return eInfo;
        }

        /// <summary>
        /// Puts view markers under the view reference category and family, with one type per view
        /// family. For example, ViewFamily.Section becomes "Section Lines", and families not named
        /// here use the enum name.
        /// </summary>
        public static ElemInfo GetViewRefParentIds(ElemInfo eInfo, ViewFamily vFamily, DocumentData docData)
        {
            eInfo.CatName = docData.viewRefNodeName;
            eInfo.CatId = docData.viewRefNodeId;
            eInfo.FamName = eInfo.CatName;
            eInfo.FamId = docData.viewRefFamNodeId;
            if(vFamily == ViewFamily.Elevation)
            {
                eInfo.TypeName = "Elevation Markers";
            }
            else if(vFamily == ViewFamily.Section)
            {
                eInfo.TypeName = "Section Lines";
            }
            else if(vFamily == ViewFamily.Detail)
            {
                eInfo.TypeName = "Detail Callouts";
            }
            else if(vFamily == ViewFamily.ThreeDimensional)
            {
                eInfo.TypeName = "Cameras";
            }
            else
            {
                eInfo.TypeName = vFamily.ToString();
            }
            eInfo.TypeId = (eInfo.Cat?.ToString() + eInfo.FamName + eInfo.TypeName).GetHashCode() * idMultiplier;
            return eInfo;
        }

        /// <summary>
        /// Stair supports take the family from the element's type name parameter; the type id
        /// combines that name with the existing type name.
        /// </summary>
        public static ElemInfo GetStairSupportParentIds(ElemInfo eInfo)
        {
            eInfo.FamName = eInfo.Elem.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME).AsValueString();
            eInfo.FamId = (eInfo.CatName + eInfo.FamName).GetHashCode() * idMultiplier;
            eInfo.TypeId = (eInfo.FamName + eInfo.TypeName).GetHashCode() * idMultiplier;

            return eInfo;
        }

        /// <summary>
        /// Grids get family and type ids hashed with the category name.
        /// </summary>
        public static ElemInfo GetGridParentIds(ElemInfo eInfo)
        {
            eInfo.TypeId = (eInfo.CatName + eInfo.TypeName).GetHashCode() * idMultiplier;
            eInfo.FamId = (eInfo.CatName + eInfo.FamName).GetHashCode() * idMultiplier;
            return eInfo;
        }

        public static ElemInfo GetCadParentIds(ElemInfo eInfo, DocumentData docData, Document doc)
        {
            ImportInstance cad = doc.GetElement(new ElementId(eInfo.Id)) as ImportInstance;
            eInfo = SetCadParentIds(cad, eInfo, docData);
            return eInfo;
        }

        /// <summary>
        /// Assigns family and type ids, creates any missing category, family and type nodes, and
        /// returns the type id that becomes the instance's ParentId. Zero ids are first filled from
        /// hashes of the category and label. At most one class- or category-specific rule then
        /// overrides them. Branch order matters: spatial elements are tested before groups, and
        /// grid classes before views.
        /// </summary>
        public static int GetParentIdsFromCat(ElemInfo eInfo, ElemNode eNode, Document doc, DocumentData docData, bool isSpatialElem = false)
        {
            Element elem = eInfo.Elem;
            string catName = eInfo.CatName;
            string uglyName = eInfo.Name;
            int catId = eInfo.CatId;
            string className = eInfo.ClassName;


            #region Generic filter spacers
            // Default family: one per category, named after it, with id equal to the category
            // name's hash times idMultiplier.
            if (eInfo.FamId == 0)
            {
                if(catName != null)
                {
                    eInfo.FamId = catName.GetHashCode() * idMultiplier;
                    if (eInfo.FamName == null)
                    {
                        eInfo.FamName = catName;
                    }
                }
            }

            // Default type: one per category, family and label; its name falls back to the
            // category name when the label is empty.
            if (eInfo.TypeId == 0)
            {
                if (eInfo.FamName != null)
                {
                    eInfo.TypeId = (catName + eInfo.FamName + uglyName).GetHashCode() * idMultiplier;
                    if (eInfo.TypeName == null)
                    {
                        eInfo.TypeName = uglyName;
                        if (eInfo.TypeName.Length == 0)
                        {
                            eInfo.TypeName = catName;
                        }
                    }
                }
            }
            #endregion

            if (isSpatialElem)
                eInfo = GetSpatialElemParentIds(eInfo, doc, docData);
            else if (className == "Group")
                eInfo = GetGroupParentIds(eInfo, docData);
            else if (className == "Viewport")
                eInfo = GetViewPortParentIds(eInfo);
            else if (className == "ImportInstance")
                eInfo = GetCadParentIds(eInfo, docData, doc);
            else if (className.EndsWith("Grid"))
            {
                eInfo = GetGridParentIds(eInfo);
            }
            else if (className == "ViewSheet")
                eInfo = GetSheetParentIds(eInfo, docData, doc);
            else if (className.Contains("View") && IsSubClassOf(elem.GetType(), "View"))
                eInfo = GetViewParentIds(eInfo, docData);
            else if (className == "Part")
                eInfo = GetPartParentIds(eInfo, docData, doc);
            else if (eInfo.CatName == "Lines" && IsSubClassOf(elem.GetType(), "CurveElement"))
                eInfo = GetLineParentIds(eInfo, docData);
            else if (className == "Opening" ||
                className == "ScheduleSheetInstance" ||
                className.EndsWith("Dimension") ||
                catName == "Section Boxes")
                eInfo = GetOpeningParentIds(eInfo, docData);
            else if (className == "ReferencePlane")
                eInfo = GetRefPlaneParentIds(eInfo, docData);
            else if (className == "TextNote")
                eInfo = GetTextNoteParentIds(eInfo);
            else if (catName == "Supports")
                eInfo = GetStairSupportParentIds(eInfo);
            else
            {
                // Remaining elements whose type is a view family type, and elevation markers, are
                // treated as view reference markers rather than views.
                Element elemType = doc.GetElement(eInfo.Elem.GetTypeId());
                if ((elemType != null && elemType.GetType().Name == "ViewFamilyType") || className == "ElevationMarker")
                {
                    ViewFamilyType viewFamilyType = elemType as ViewFamilyType;
                    eInfo = GetViewRefParentIds(eInfo, viewFamilyType.ViewFamily, docData);
                    eNode.IsView = false;
                }
            }
            #region Create missing category, family and type nodes
            // Missing parents are created on demand, so every id produced above gets a node: the
            // category at the top level, the family under the category and the type under the
            // family.
            if (!docData.nodeByIdDict.ContainsKey(catId))
            {
                ElemNode catNode = new ElemNode
                {
                    Id = catId,
                    Name = catName,
                    Type = "Category",
                    ParentId = -1
                };
                docData.AddNode(catNode);
                docData.catNodeDict[catId] = catNode;
            }

            if (!docData.nodeByIdDict.ContainsKey(eInfo.FamId))
            {
                ElemNode famNode = new ElemNode
                {
                    Id = eInfo.FamId,
                    Name = eInfo.FamName,
                    Type = "SystemFamily",
                    ParentId = eInfo.CatId
                };
                docData.AddNode(famNode);
                docData.famNodeDict[eInfo.FamId] = famNode;
            }

            if (!docData.nodeByIdDict.ContainsKey(eInfo.TypeId))
            {
                ElemNode typeNode = new ElemNode
                {
                    Id = eInfo.TypeId,
                    Name = eInfo.TypeName,
                    Type = "SystemType",
                    ParentId = eInfo.FamId
                };
                docData.AddNode(typeNode);
                docData.typeNodeDict[eInfo.TypeId] = typeNode;
            }
            #endregion

            return eInfo.TypeId;
        }

        /// <summary>
        /// Collects placement data for later grouping. A schedule instance adds its schedule id to
        /// the on-sheet list and its own id to scheduleViewportIdInts. A sheet adds the ids of its
        /// placed legends. Legend and schedule views register their nodes for
        /// GroupViewNodesByOnSheet, and titleblock revision schedules are skipped.
        /// </summary>
        public static void LogOnSheetInfo(Element elem, string className, ElemInfo eInfo, ElemNode elemNode, Document doc, DocumentData docData)
        {
            if (className == "ScheduleSheetInstance")
            {
                ScheduleSheetInstance ssInstance = elem as ScheduleSheetInstance;
                ViewSchedule vSched = (doc.GetElement(ssInstance.ScheduleId) as ViewSchedule);
                if(!vSched.IsTitleblockRevisionSchedule)
                {
                    docData.onSheetScheduleIdInts.Add(ssInstance.ScheduleId.IntegerValue);
                    docData.scheduleViewportIdInts.Add(ssInstance.Id.IntegerValue);
                }
            }
            else if(className == "ViewSheet")
            {
                ViewSheet vSheet = elem as ViewSheet;
                foreach (ElementId viewId in vSheet.GetAllPlacedViews())
                {
                    View view = doc.GetElement(viewId) as View;
                    if (view.ViewType == ViewType.Legend)
                    {
                        docData.onSheetLegendViewIdInts.Add(viewId.IntegerValue);
                    }
                }
            }
            else if(className.Contains("View") && IsSubClassOf(eInfo.Elem.GetType(), "View"))
            {
                View view = elem as View;
                ViewType vType = view.ViewType;
                if (vType == ViewType.Legend)
                {
                    docData.legendNodeByIdDict[eInfo.Id] = elemNode;
                }
                else if(vType == ViewType.Schedule)
                {
                    ViewSchedule vSched = (view as ViewSchedule);
                    if (!vSched.IsTitleblockRevisionSchedule)
                    {
                        docData.scheduleNodeByIdDict[eInfo.Id] = elemNode;
                    }
                }
                else if (vType == ViewType.ColumnSchedule || vType == ViewType.PanelSchedule)
                {
                    docData.scheduleNodeByIdDict[eInfo.Id] = elemNode;
                }
            }
        }

        /// <summary>
        /// Scans the document's elements once. Arrays, CAD, openings and report views go first,
        /// then all non-type elements in the recorded categories, with a progress window stepped in
        /// 20 stages. For versions below 2018 the schedules collected by LoadReportData are added
        /// afterwards, with the same steps AddNewElem uses.
        /// </summary>
        public static void GetElemData(Document doc, DocumentData docData)
        {
            LoadArrayData(doc, docData);
            LoadCadData(doc, docData);
            LoadOpeningData(doc, docData);
            LoadReportData(doc, docData);

            // One category filter per id recorded by AddCategoryNode, joined by OR and kept in
            // catFilter for later single-element checks.
            List<ElementFilter> catFilterList = new List<ElementFilter>();
            foreach (ElementId bicId in docData.builtInCatIds)
            {
                catFilterList.Add(new ElementCategoryFilter(bicId));
            }
            catFilter = new LogicalOrFilter(catFilterList);

            FilteredElementCollector collector = new FilteredElementCollector(doc)
                                .WhereElementIsNotElementType()
                                .WherePasses(catFilter);

            allElemsCount = collector.GetElementCount();
            int majorSteps = 20;
            m_ProgressForm = ShowProgressForm("Scanning Elements - This only runs once unless 'Full Live-update' is on", majorSteps);

            int subStep = 1;
            // The window steps whenever more than stepSize elements have passed since the last
            // step. Example: 1000 elements give stepSize 50, so steps happen at elements 52, 103
            // and so on. With fewer than 20 elements stepSize is 0, and every element after the
            // first steps it.
            int stepSize = allElemsCount / majorSteps;
            requiredElemsCount = 0;
            int counter = 0;

            // The progress window is closed even when an element throws while it is added.
            try
            {
                foreach (var elem in collector)
                {
                    counter++;
                    // catChecked is true because the collector already applied catFilter.
                    AddNewElem(doc, elem, docData, true);
                    if (m_ProgressForm != null && counter - subStep > stepSize)
                    {
                        m_ProgressForm.Increment();
                        subStep = counter;
                    }
                }

                //if version, scheduleIds (earlier than 2018)
                if (versionNumber < 2018)
                {
                    // Each collected schedule is labelled, grouped and logged like a regular
                    // element, under the Schedules category id.
                    foreach (ElementId eid in scheduleIds)
                    {
                        Element elem = doc.GetElement(eid);
                        int elemId = elem.Id.IntegerValue;
                        string className = elem.GetType().Name;
                        ElemInfo eInfo = new ElemInfo
                        {
                            Elem = elem,
                            Id = elemId,
                            Name = elem.Name,
                            CatName = "Schedules",
                            CatId = (int)BuiltInCategory.OST_Schedules,
                            ClassName = className
                        };
                        if (ElemIsRequired(elem, eInfo.CatName, doc))
                        {
                            requiredElemsCount++;
                            ElementType elemType = doc.GetElement(elem.GetTypeId()) as ElementType;
                            if (elemType != null)
                            {
                                eInfo.TypeName = elem.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM).AsValueString();
                                eInfo.TypeId = elemType.Id.IntegerValue;
                                eInfo.FamName = elemType.FamilyName;

                                FamilySymbol familySymbol = elemType as FamilySymbol;
                                if (familySymbol != null)
                                {
                                    Family fam = familySymbol.Family;
                                    eInfo.FamName = fam.Name;
                                    eInfo.FamId = fam.Id.IntegerValue;
                                }
                            }

                            bool isSpatialElem = false;
                            eInfo.Name = GetBestElemName(eInfo, doc, out isSpatialElem);
                            ElemNode eNode = ElemNodeWithFilterProperties(eInfo, doc, docData);
                            eNode.ParentId = GetParentIdsFromCat(eInfo, eNode, doc, docData, isSpatialElem);

                            docData.AddNode(eNode);
                            docData.instanceNodeDict[elemId] = eNode;

                            LogOnSheetInfo(elem, className, eInfo, eNode, doc, docData);
                        }

                    }
                }
            }
            finally
            {
                // The reference is cleared along with closing, so no later code steps a closed
                // window.
                if (m_ProgressForm != null)
                {
                    m_ProgressForm.Close();
                    m_ProgressForm = null;
                }
            }
        }

        /// <summary>
        /// Adds views of the types in nonCatViewTypes directly, with no category set. For versions
        /// below 2018 it also records every schedule view id for GetElemData, clearing scheduleIds
        /// first so repeated scans do not add duplicates.
        /// </summary>
        public static void LoadReportData(Document doc, DocumentData docData)
        {
            if (versionNumber < 2018) scheduleIds.Clear();

            IEnumerable<View> reports = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(View))
                .Cast<View>();

            foreach (View report in reports)
            {
                ViewType reportType = report.ViewType;
                if (versionNumber < 2018 && reportType == ViewType.Schedule) scheduleIds.Add(report.Id);
                if (!nonCatViewTypes.Contains(reportType))
                {
                    continue;
                }
                string name = report.Name;
                int reportId = report.Id.IntegerValue;
                ElemInfo eInfo = new ElemInfo
                {
                    Elem = report,
                    Id = reportId,
                    Name = name,
                    ClassName = report.GetType().Name
                };

                ElemNode eNode = ElemNodeWithFilterProperties(eInfo, doc, docData);
                eNode.ParentId = GetParentIdsFromCat(eInfo, eNode, doc, docData);

                docData.AddNode(eNode);
                docData.instanceNodeDict[reportId] = eNode;
            }
        }

        /// <summary>
        /// Creates the progress window owned by Revit's main window, shows it modelessly, and both
        /// stores it in m_ProgressForm and returns it.
        /// </summary>
        public static FormProgress ShowProgressForm(string title, int stepCount)
        {
            m_ProgressForm = new FormProgress(title, stepCount);

            WindowInteropHelper helper = new WindowInteropHelper(m_ProgressForm)
            {
                Owner = revit_window.Handle
            };

            m_ProgressForm.Show();
            return m_ProgressForm;
        }

        //Fast method that doesn't ignore subcategories
        public static bool ValidCatName(string lowerCaseCatName)
        {
            // Names ending in "tags" pass before any other check, and names containing a dot fail
            // next. Example: "door tags" passes, while "sketch lines" fails on the word "sketch".
            if (lowerCaseCatName.EndsWith("tags"))
            {
                return true;
            }
            if (lowerCaseCatName.Contains("."))
            {
                return false;
            }
            if (invalidCatNames.Contains(lowerCaseCatName))
            {
                return false;
            }
            foreach (string invalidWord in invalidCatWords)
            {
                if (lowerCaseCatName.Contains(invalidWord))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Under Lines every subcategory except sketch styles is kept, and under Walls any name
        /// containing "grids". Under other parents only the exact names in requiredSubCatNames
        /// pass.
        /// </summary>
        public static bool ValidSubCatName(string lowerSubCatName, string lowerParentCatName)
        {
            if (lowerParentCatName == "lines" && 
                !lowerSubCatName.Contains("<sketch"))
                return true;
            else if (lowerParentCatName == "walls" &&
                lowerSubCatName.Contains("grids"))
                return true;
            else if (requiredSubCatNames.Contains(lowerSubCatName))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Appends a node to the list stored under its ParentId, starting a new list for a parent
        /// seen for the first time.
        /// </summary>
        public static void AddItemToNodeDict(Dictionary<int, List<ElemNode>> dict, ElemNode val)
        {
            int parentId = val.ParentId;
            if (dict.ContainsKey(parentId))
            {
                List<ElemNode> elemNodes = dict[parentId];
                elemNodes.Add(val);
                dict[parentId] = elemNodes;
            }
            else
            {
                dict[parentId] = new List<ElemNode> { val };
            }
        }

        /// <summary>
        /// Removes the given ids from every list in dict. Changed lists are collected first and
        /// written back after the loop, so the dictionary is never modified while it is being
        /// enumerated.
        /// </summary>
        public static void RemoveItemFromNodeDict(Dictionary<int, List<ElemNode>> dict, List<int> removedIds)
        {
            List<int> keysToUpdate = new List<int>();
            List<List<ElemNode>> updatedVals = new List<List<ElemNode>>();
            Debug.WriteLine("Finding changed keys");
            foreach (KeyValuePair<int, List<ElemNode>> kvp in dict)
            {
                int key = kvp.Key;
                List<ElemNode> vals = kvp.Value;
                List<int> valIds = vals.Select(i => i.Id).ToList();
                bool containsId = false;
                foreach(int valId in valIds)
                {
                    if (removedIds.Contains(valId))
                    { 
                        containsId = true;
                        break;
                    }
                }
                if (containsId)
                {
                    List<ElemNode> updatedNodes = new List<ElemNode>();
                    foreach(ElemNode node in vals)
                    {
                        if (!removedIds.Contains(node.Id))
                        {
                            updatedNodes.Add(node);
                        }
                    }
                    keysToUpdate.Add(key);
                    updatedVals.Add(updatedNodes);
                }
            }
            Debug.WriteLine("Updating keys");
            for(int i = 0; i < keysToUpdate.Count; i++)
            {
                dict[keysToUpdate[i]] = updatedVals[i];
            }
        }

        /// <summary>
        /// A reference plane counts as user-made when no Dimension depends on it; the inverted
        /// category filter excludes dependents in the plane's own category.
        /// </summary>
        public static bool IsUserRefPlane(Document doc, ReferencePlane rPlane)
        {
            ElementCategoryFilter catFilter = new ElementCategoryFilter(rPlane.Category.Id, true);

            foreach (ElementId dependantEId in rPlane.GetDependentElements(catFilter))
            {
                Element dependentElem = doc.GetElement(dependantEId);
                if (dependentElem.GetType() == typeof(Dimension))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the ids of legend views placed on sheets; a legend placed on several sheets
        /// appears once per sheet.
        /// </summary>
        public static List<int> GetOnSheetLegendIds(Document doc)
        {
            List<int> onSheetLegendIds = new List<int>();
            IEnumerable<ViewSheet> viewSheets = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewSheet))
                .Cast<ViewSheet>();

            foreach (ViewSheet viewSheet in viewSheets)
            {
                foreach (ElementId viewId in viewSheet.GetAllPlacedViews())
                {
                    View view = doc.GetElement(viewId) as View;
                    if (view.ViewType == ViewType.Legend)
                    {
                        onSheetLegendIds.Add(viewId.IntegerValue);
                    }
                }
            }
            return onSheetLegendIds;
        }

        /// <summary>
        /// True when the document contains at least one DesignOption.
        /// </summary>
        public static bool HasDesignOptions(Document doc)
        {
            IEnumerable<DesignOption> designOptionCollector = new FilteredElementCollector(doc)
                .OfClass(typeof(DesignOption))
                .Cast<DesignOption>();

            return designOptionCollector.Count() > 0;
        }

        /// <summary>
        /// Builds the creator combo list. Non-workshared documents get a single "&lt;File isn't
        /// workshared&gt;" entry; otherwise every name in creatorDict is listed, sorted, with
        /// "&lt;Any&gt;" (-1, preselected) on top. It reads ActiveDocIsWorkshared rather than the
        /// document, so that flag and creatorDict must be set before this runs.
        /// </summary>
        private static ObservableCollection<CreatorItem> GetCreatorData()
        {
            if (!ActiveDocIsWorkshared)
            {
                CreatorItem placeholder = new CreatorItem
                {
                    Id = -1,
                    Name = "<File isn't workshared>",
                    IsSelected = true
                };
                return new ObservableCollection<CreatorItem> { placeholder };
            }

            var creatorList = new List<CreatorItem>();
            foreach (KeyValuePair<string, int> kvp in creatorDict)
            {
                CreatorItem newItem = new CreatorItem
                {
                    Id = kvp.Value,
                    Name = kvp.Key,
                };
                creatorList.Add(newItem);
            }
            var sortedCreatorList = creatorList.OrderBy(o => o.Name).ToList();
            CreatorItem anyCreator = new CreatorItem
            {
                Id = -1,
                Name = "<Any>",
                IsSelected = true
            };
            sortedCreatorList.Insert(0, anyCreator);
            return new ObservableCollection<CreatorItem>(sortedCreatorList);
        }

        /// <summary>
        /// Same construction as GetCreatorData, built from editorDict, which holds last-changed-by
        /// names.
        /// </summary>
        private static ObservableCollection<EditorItem> GetEditorData()
        {
            if (!ActiveDocIsWorkshared)
            {
                EditorItem placeholder = new EditorItem
                {
                    Id = -1,
                    Name = "<File isn't workshared>",
                    IsSelected = true
                };
                return new ObservableCollection<EditorItem> { placeholder };
            }

            var editorList = new List<EditorItem>();
            foreach (KeyValuePair<string, int> kvp in editorDict)
            {
                EditorItem newItem = new EditorItem
                {
                    Id = kvp.Value,
                    Name = kvp.Key,
                };
                editorList.Add(newItem);
            }
            var sortedEditorList = editorList.OrderBy(o => o.Name).ToList();
            EditorItem anyEditor = new EditorItem
            {
                Id = -1,
                Name = "<Any>",
                IsSelected = true
            };
            sortedEditorList.Insert(0, anyEditor);
            return new ObservableCollection<EditorItem>(sortedEditorList);
        }

        /// <summary>
        /// Lists design options labelled "set : option" and sorted, then inserts "&lt;Main
        /// Model&gt;" (-2) and "&lt;Any&gt;" (-1) at the top, so the list reads &lt;Any&gt;,
        /// &lt;Main Model&gt;, then the options. Without options it returns only "&lt;No Design
        /// Option&gt;", and ActiveDocHasOptions is false.
        /// </summary>
        private static ObservableCollection<DesignOptionItem> GetDesignOptionData(Document doc)
        {
            var designOptions  = new FilteredElementCollector(doc)
                .OfClass(typeof(DesignOption))
                .Cast<DesignOption>();

            ActiveDocHasOptions = designOptions.Count() > 0;
            if (!ActiveDocHasOptions)
            {
                DesignOptionItem noOption = new DesignOptionItem
                {
                    Id = -1,
                    Name = "<No Design Option>",
                    IsSelected = true
                };
                return new ObservableCollection<DesignOptionItem> { noOption };
            }
            List<DesignOptionItem> doItems = new List<DesignOptionItem>();
            foreach (DesignOption dOption in designOptions)
            {
                string optionName = dOption.get_Parameter(BuiltInParameter.OPTION_NAME).AsString();
                Element setElem = doc.GetElement(dOption.get_Parameter(BuiltInParameter.OPTION_SET_ID).AsElementId());
                string setName = setElem.Name;
                var newII = new DesignOptionItem
                {
                    Id = dOption.Id.IntegerValue,
                    Name = setName + " : " + optionName,
                };
                doItems.Add(newII);
            }
            var sortedItems = doItems.OrderBy(o => o.Name).ToList();
            var mainModel = new DesignOptionItem
            {
                Id = -2,
                Name = "<Main Model>",
            };
            sortedItems.Insert(0, mainModel);
            var anyOption = new DesignOptionItem
            {
                Id = -1,
                Name = "<Any>",
                IsSelected = true
            };
            sortedItems.Insert(0, anyOption);
            return new ObservableCollection<DesignOptionItem>(sortedItems);
        }

/// <summary>
/// Lists user worksets sorted by name, then inserts "&lt;View Worksets&gt;" (-3), "&lt;System
/// Worksets&gt;" (-2) and "&lt;Any&gt;" (-1) one at a time at index 0. The final order is
/// &lt;Any&gt;, &lt;System Worksets&gt;, &lt;View Worksets&gt;, then the worksets. Each synthetic
/// name goes into worksetIdDict for GetWorksetIdInt. Non-workshared documents get only a
/// placeholder and leave worksetIdDict untouched.
/// </summary>
private static ObservableCollection<WorksetItem> GetWorksetData(Document doc)
{
    if (!doc.IsWorkshared)
    {
        WorksetItem placeholder = new WorksetItem
        {
            Id = -1,
            Name = "<File isn't workshared>",
            IsSelected = true
        };
        return new ObservableCollection<WorksetItem> { placeholder };
    }

    var worksetList = new List<WorksetItem>();
    var worksets = new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset);

    foreach (Workset ws in worksets)
    {
        var newWSI = new WorksetItem
        {
            Id = ws.Id.IntegerValue,
            Name = ws.Name,
            IsSelected = false
        };
        worksetList.Add(newWSI);
    }

    var sortedList = worksetList.OrderBy(o => o.Name).ToList();

    List<string> wsNameList = new List<string> { "<View Worksets>", "<System Worksets>", "<Any>" };
    List<int> wsIdList = new List<int> { -3, -2, -1 };
    for(int i = 0; i < wsNameList.Count; i++)
    {
        string name = wsNameList[i];
        int id = wsIdList[i];
        var newWSI = new WorksetItem
        {
            Id = id,
            Name = name,
            IsSelected = true
        };

        sortedList.Insert(0, newWSI);

        worksetIdDict[name] = id;
    }

    return new ObservableCollection<WorksetItem>(sortedList);
}

        /// <summary>
        /// Levels are sorted by elevation, lowest first, after an "&lt;Any&gt;" entry.
        /// </summary>
        private static ObservableCollection<LevelItem> GetLevelData(Document doc)
        {
            List<LevelItem> levelItemList = new List<LevelItem>();

            foreach (Element levelElem in new FilteredElementCollector(doc).OfClass(typeof(Level)))
            {
                Level level = levelElem as Level;
                var newPI = new LevelItem
                {
                    Id = level.Id.IntegerValue,
                    Name = level.Name,
                    Elevation = level.Elevation,
                    IsSelected = false
                };
                levelItemList.Add(newPI);
            }

            var sortedlevelList = levelItemList.OrderBy(o => o.Elevation).ToList();

            var anyLevel = new LevelItem()
            {
                Id = -1,
                Name = "<Any>",
                IsSelected = true
            };
            sortedlevelList.Insert(0, anyLevel);

            return new ObservableCollection<LevelItem>(sortedlevelList);
        }

        /// <summary>
        /// "&lt;Any&gt;" comes first, then phases in the order the document lists them.
        /// </summary>
        private static ObservableCollection<PhaseItem> GetPhaseData(Document doc)
        {
            var anyPhase = new PhaseItem()
            {
                Id = -1,
                Name = "<Any>",
                IsSelected = true
            };
            ObservableCollection<PhaseItem> phaseItems = new ObservableCollection<PhaseItem>
            {
                anyPhase
            };

            foreach (Phase phase in doc.Phases)
            {
                var newPI = new PhaseItem
                {
                    Id = phase.Id.IntegerValue,
                    Name = phase.Name,
                    IsSelected = false
                };
                phaseItems.Add(newPI);
            }
            return phaseItems;
        }

        /// <summary>
        /// "&lt;None&gt;" (-1) comes first, then each parameter filter with the category ids it
        /// applies to, which ElemPassesFilter checks. ActiveDocHasFilters is set from the filter
        /// count.
        /// </summary>
        private static ObservableCollection<FilterItem> GetFilterData(Document doc)
        {
            FilterItem nullFilter = new FilterItem()
            {
                Id = -1,
                Name = "<None>",
                IsSelected = true
            };
            ObservableCollection<FilterItem> filterItems = new ObservableCollection<FilterItem>
            {
                nullFilter
            };

            IEnumerable<ParameterFilterElement> pFilterElems = new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).Cast<ParameterFilterElement>();
            ActiveDocHasFilters = pFilterElems.Count() > 0;
            foreach (ParameterFilterElement pFilterElem in pFilterElems)
            {
                FilterItem newFI = new FilterItem
                {
                    Id = pFilterElem.Id.IntegerValue,
                    Name = pFilterElem.Name,
                    CategoryIds = pFilterElem.GetCategories().Select(x => x.IntegerValue).ToList(),
                    IsSelected = false,
                };
                filterItems.Add(newFI);
            }
            return filterItems;
        }

        public static ElementFilter ElemFilterFromParamFilter(ParameterFilterElement pFilterElem)
        {
            return null;
        }

        /// <summary>
        /// Ids of every element the active view's collector returns.
        /// </summary>
        public static List<int> GetVisibleIdsInActiveView()
        {
            // Get active document
            Document doc = _uiApp.ActiveUIDocument.Document;
            // Get the ids of all elements in the active view.
            ICollection<ElementId> ids = new FilteredElementCollector(doc, doc.ActiveView.Id).ToElementIds();


            return ids.Select(o => o.IntegerValue).ToList();
        }

        /// <summary>
        /// Ids of the elements currently selected in the active UI document.
        /// </summary>
        public static List<int> GetSelectedIds()
        {
            ICollection<ElementId> ids = _uiApp.ActiveUIDocument.Selection.GetElementIds();


            return ids.Select(o => o.IntegerValue).ToList();
        }

      

        /// <summary>
        /// Returns the filter element's rule filter; ElemPassesFilter treats a null result as a
        /// match.
        /// </summary>
        public static ElementFilter GetElemFilter(ParameterFilterElement pFilter)
        {
            return pFilter.GetElementFilter();
        }

        /// <summary>
        /// An element passes when it exists, its category is listed in the filter item, and it
        /// passes the filter element's rules; a filter with no rule filter matches on category
        /// alone. Missing elements and elements without a category fail.
        /// </summary>
        public static bool ElemPassesFilter(int eIdInt, FilterItem filter, ParameterFilterElement pFilter, Document doc)
        {
            Element elem = doc.GetElement(new ElementId(eIdInt));
            if (elem != null)
            {
                Category cat = elem.Category;
                if (cat != null)
                {
                    int catId = cat.Id.IntegerValue;
                    if (filter.CategoryIds.Contains(catId))
                    {
                        ElementFilter eFilter = GetElemFilter(pFilter);

                        if (eFilter == null) return true;

                        return eFilter.PassesFilter(elem);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets each instance node's check box to match selectedInts, assigning only when the state
        /// differs. When the tree is scoped to the selection, hidden selected nodes are made
        /// visible and their containers updated through VerifyContainerState.
        /// </summary>
        public static void UpdateSelectionTree(List<int> selectedInts)
        {
            if (m_MyForm != null)
            {
                bool filtering = m_MyForm.filter.Scope == TreeScope.Selection;

                Dictionary<int, ElemNode> nodeDict = ModelBrowser.App.docDict[ModelBrowser.App.activeDocTitle].nodeByIdDict;
                foreach (KeyValuePair<int, ElemNode> kvp in nodeDict)
                {
                    ElemNode eNode = kvp.Value;
                    if (eNode.Type == "Instance")
                    {
                        bool? selected = selectedInts.Contains(eNode.Id);
                        if (eNode.IsChecked != selected)
                        {
                            eNode.IsChecked = selected;
                        }
                        if (filtering && selected == true && !eNode.Visible)
                        {
                            eNode.Visible = true;
                            ElemNode.VerifyContainerState(eNode._parent, true);
                        }

                    }
                }

            }

        }

        /// <summary>
        /// Recursively sets the check box of every instance node under node to whether its id is in
        /// the list; other nodes are visited but keep their state.
        /// </summary>
        public static void UpdateNodeBoxes(ElemNode node, List<int> selectedInstanceIdInts)
        {
            string type = node.Type;
            if (node.Type == "Instance")
            {
                node.IsChecked = selectedInstanceIdInts.Contains(node.Id);
            }
            foreach (ElemNode child in node.Children)
            {
                UpdateNodeBoxes(child, selectedInstanceIdInts);
            }

        }

        /// <summary>
        /// Finds the open UI view showing v, or returns null when that view is not open in a
        /// window.
        /// </summary>
        public static Autodesk.Revit.UI.UIView GetUIView(Autodesk.Revit.DB.View v, Autodesk.Revit.UI.UIDocument uidoc)
        {
            int viewId = v.Id.IntegerValue;

            IList<UIView> uiViews = uidoc.GetOpenUIViews();
            foreach (UIView uiv in uiViews)
            {
                if (uiv.ViewId.IntegerValue == viewId)
                {
                    return uiv;
                }
            }
            return null;
        }

        //Update database, select item for form if cat etc 
        public static bool? UpdateDocData(Document doc, DocumentChangedEventArgs args)

        {
            // Applies one DocumentChanged event to the cached data of doc. Returns true when the
            // tree should be redrawn and false when nothing visible changed. Returns null when
            // live update is on and the change needs an immediate full rescan; without live update
            // the same changes only set NeedRescan and PendingRefresh.
            bool reselectForm = false;

            DocumentData docData = docDict[doc.Title];

            // With live update on, each modified element that has a node gets its filter ids
            // recomputed. A change causes a redraw only when the selected combo item equals the
            // old or new value. Example: with phase 5 selected, an element moving from 5 to 7
            // leaves the filtered set and causes a redraw; with "<Any>" (-1) selected it does not.
            if (m_MyForm != null && m_MyForm.liveUpdateCheckBox.IsChecked == true)
            {
                var modIds = args.GetModifiedElementIds();
                foreach (ElementId eId in modIds)
                {
                    int eIdInt = eId.IntegerValue;
                    if (docData.nodeByIdDict.ContainsKey(eIdInt))
                    {
                        ElemNode eNode = docData.nodeByIdDict[eIdInt];

                        Element elem = doc.GetElement(eId);

                        int newPhaseId = GetPhaseIdInt(elem);
                        if (newPhaseId != eNode.PhaseId)
                        {
                            int oldPhaseId = eNode.PhaseId;
                            eNode.PhaseId = newPhaseId;

                            int listPhaseId = docData.PhaseModel.SelectedItem.Id;
                            if (listPhaseId == newPhaseId || listPhaseId == oldPhaseId)
                            {
                                reselectForm = true;
                            }
                        }

                        int newLevelId = GetLevelIdInt(elem);
                        if (newLevelId != eNode.LevelId)
                        {
                            int oldLevelId = eNode.LevelId;
                            eNode.LevelId = newLevelId;

                            int listLevelId = docData.LevelModel.SelectedItem.Id;
                            if (listLevelId == newLevelId || listLevelId == oldLevelId)
                            {
                                reselectForm = true;
                            }
                        }

                        int newOptionId = GetOptionIdInt(elem);
                        if (newOptionId != eNode.OptionId)
                        {
                            int oldOptionId = eNode.OptionId;
                            eNode.OptionId = newOptionId;

                            int listOptionId = docData.DesignOptionModel.SelectedItem.Id;
                            if (listOptionId == newOptionId || listOptionId == oldOptionId)
                            {
                                reselectForm = true;
                            }
                        }

                        int newWorksetId = GetWorksetIdInt(elem, doc, docData);
                        if (newWorksetId != eNode.WorksetId)
                        {
                            int oldWorksetId = eNode.WorksetId;
                            eNode.WorksetId = newWorksetId;

                            int listWorksetId = docData.WorksetModel.SelectedItem.Id;
                            if (listWorksetId == newWorksetId || listWorksetId == oldWorksetId)
                            {
                                reselectForm = true;
                            }
                        }


                        List<int> worksharingIds = GetWorksharingIdInts(elem, doc);

                        int newCreatorId = worksharingIds.First();
                        if (newCreatorId != eNode.CreatorId)
                        {
                            int oldCreatorId = eNode.CreatorId;
                            eNode.CreatorId = newCreatorId;

                            int listCreatorId = docData.CreatorModel.SelectedItem.Id;
                            if (listCreatorId == newCreatorId || listCreatorId == oldCreatorId)
                            {
                                reselectForm = true;
                            }
                        }

                        int newEditorId = worksharingIds.Last();
                        if (newEditorId != eNode.EditorId)
                        {
                            int oldEditorId = eNode.EditorId;
                            eNode.EditorId = newEditorId;

                            int listEditorId = docData.EditorModel.SelectedItem.Id;
                            if (listEditorId == newEditorId || listEditorId == oldEditorId)
                            {
                                reselectForm = true;
                            }
                        }
                    }
                }
            }

            // In view scope, a visibility or hide/isolate transaction that modifies the active
            // view refilters the tree once, even when several such names are listed.
            if (m_MyForm != null && m_MyForm.viewRadioButton.IsChecked == true)
            {
                int viewIdInt = doc.ActiveView.Id.IntegerValue;
                var modIds = args.GetModifiedElementIds();
                foreach (ElementId eId in modIds)
                {
                    int eIdInt = eId.IntegerValue;
                    if (eIdInt == viewIdInt)
                    {
                        bool filtered = false;
                        var transactionNames = args.GetTransactionNames();
                        foreach (string name in transactionNames)
                        {
                            if (filtered)
                            {
                                break;
                            }
                            foreach(string vgName in vgTransactionNames)
                            {
                                if(name == vgName)
                                {
                                    m_MyForm.FilterTree();
                                    filtered = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Any added element causes a redraw. New phases, levels and design options change the
            // combo lists and need a rescan, returned as null at once under live update. New
            // parameter filters are queued in addedFilterIds and announced with "AddFilter". Each
            // added element is also offered to AddNewElem, which applies the category filter.
            var addedIds = args.GetAddedElementIds();
            if (addedIds.Count > 0)
            {
                reselectForm = true;
                foreach (ElementId eId in addedIds)
                {
                    Element elem = doc.GetElement(eId);

                    Type t = elem.GetType();

                    if (t == typeof(Phase) || t == typeof(Level) || t == typeof(DesignOption))
                    {
                        if (t == typeof(DesignOption)) ActiveDocHasOptions = true;

                        if (m_MyForm != null && m_MyForm.liveUpdateCheckBox.IsChecked == true)
                        {
                            return null;
                        }

                        docData.NeedRescan = true;
                        if (m_MyForm != null)
                        {
                            m_MyForm._dataContext.PendingRefresh = true;
                        }
                    }

                    if (t == typeof(ParameterFilterElement))
                    {
                        addedFilterIds.Add(eId);
                    }


                    ElemNode newChildNode = AddNewElem(doc, elem, docData);
                    if (newChildNode != null)
                    {
                        allElemsCount++;
                        // New nodes start unchecked and their parent's check state is recomputed.
                        newChildNode.IsChecked = false;
                        ElemNode.VerifyCheckState(newChildNode._parent);
                    }
                };
                if (addedFilterIds.Count > 0)
                {
                    if (!ActiveDocHasFilters)
                    {
                        ActiveDocHasFilters = true;
                        if (m_MyForm != null) m_MyForm._dataContext.DocHasFilters = true;
                    }
                    stringEventHandler.Raise("AddFilter");
                }
            }

            // Deletions cause a redraw; deleting a parameter filter needs a rescan, under the same
            // live-update rule as additions.
            var deletedIds = args.GetDeletedElementIds();
            if (deletedIds.Count > 0)
            {
                reselectForm = true;

                foreach (ElementId eId in deletedIds)
                {
                    if (docData.IsFilterElemId(eId.IntegerValue))
                    {
                        if (m_MyForm != null && m_MyForm.liveUpdateCheckBox.IsChecked == true)
                        {
                            return null;
                        }

                        docData.NeedRescan = true;
                        if (m_MyForm != null)
                        {
                            m_MyForm._dataContext.PendingRefresh = true;
                        }
                        break;
                    }
                }
                // Deleted filter ids are collected, and deleted elements that have nodes are
                // unchecked and removed from both the id map and the tree.
                foreach (ElementId eId in deletedIds)
                {
                    int eIdInt = eId.IntegerValue;
                    foreach (FilterItem item in docDict[doc.Title].FilterData)
                    {
                        if (item.Id == eIdInt)
                        {
                            removedFilterIdInts.Add(eId.IntegerValue);

                        }
                    }
                    if (docData.nodeByIdDict.ContainsKey(eIdInt))
                    {
                        ElemNode eNode = docData.nodeByIdDict[eIdInt];
                        eNode.IsChecked = false;
                        docData.nodeByIdDict.Remove(eIdInt);
                        RemoveNodeById(eIdInt, docData.allNodes);
                        allElemsCount--;
                    }

                };
                // The filter flag is cleared when the collected count equals the number of real
                // filters, the list size minus the "<None>" entry. Example: <None> plus 2 filters
                // gives 2, so collecting both deleted ids clears it.
                if (removedFilterIdInts.Count > 0)
                {
                    int listSize = docData.FilterData.Count - 1;
                    if (ActiveDocHasFilters && removedFilterIdInts.Count == listSize)
                    {
                        ActiveDocHasFilters = false;
                        if (m_MyForm != null) m_MyForm._dataContext.DocHasFilters = false;
                    }
                    stringEventHandler.Raise("RemoveFilter");
                }
            }

            // Renamed, added or removed user worksets change the workset combo, so they need a
            // rescan under the same live-update rule.
            if (m_MyForm != null && WorksetsChanged(doc, docData))
            {
                if (m_MyForm.liveUpdateCheckBox.IsChecked == true)
                {
                    return null;
                }

                docData.NeedRescan = true;

                m_MyForm._dataContext.PendingRefresh = true;
            }

            return reselectForm;
        }

        /// <summary>
        /// True when the current user worksets differ from the list stored at the last scan: an id
        /// missing from that list, a different name for the same id, or a different count.
        /// </summary>
        public static bool WorksetsChanged(Document doc, DocumentData docData)
        {
            // Without a cached workset table, the document was not workshared when it was scanned,
            // so there is nothing to compare against. Names are compared with the workset list
            // stored at the scan, because the cached table is the live one.
            if (docData.wTable == null) return false;
            var currentWorksets = new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset).GetWorksetIterator();
            int worksetCount = 0;
            while (currentWorksets.MoveNext())
            {
                worksetCount++;
                var currentWset = currentWorksets.Current;
                string oldName = currentWset.Name;
                var oldWset = docData.WorksetData.FirstOrDefault(x => x.Id == currentWset.Id.IntegerValue);
                if (oldWset == null) return true;
                if (oldWset.Name != oldName) return true;
            }
            // Only real worksets are counted; the placeholder and synthetic entries all contain
            // "<".
            int knownWorksetCount = docData.WorksetData.Count(x => !x.Name.Contains("<"));
            if (worksetCount != knownWorksetCount) return true;

            return false;
        }

        /// <summary>
        /// Removes nodes with the given id, searching depth first through children. Each loop
        /// returns right after removing from its collection, so no collection is enumerated further
        /// after it changes.
        /// </summary>
        public static void RemoveNodeById(int unwantedId, ObservableCollection<ElemNode> allNodes)
        {
            foreach (ElemNode node in allNodes)
            {
                if (node.Id == unwantedId)
                {
                    allNodes.Remove(node);
                    return;
                }
                // recurse through all children
                RemoveNodeById(unwantedId, node.Children);
            }
        }

        /// <summary>
        /// Points the window at newDocData, rebuilds the tree and rebinds each combo box to its new
        /// view model. It then copies the workshared, options and filters flags, where more than
        /// one list entry means real items exist.
        /// </summary>
        public static void RefreshUi(DocumentData newDocData)
        {
            m_MyForm.docData = newDocData;
            m_MyForm.RecreateTreeView();

            m_MyForm.phaseComboBox.DataContext = m_MyForm.docData.PhaseModel;
            m_MyForm.levelComboBox.DataContext = m_MyForm.docData.LevelModel;
            m_MyForm.filterComboBox.DataContext = m_MyForm.docData.FilterModel;
            m_MyForm.worksetComboBox.DataContext = m_MyForm.docData.WorksetModel;
            m_MyForm.designOptionComboBox.DataContext = m_MyForm.docData.DesignOptionModel;
            m_MyForm.creatorComboBox.DataContext = m_MyForm.docData.CreatorModel;
            m_MyForm.editorComboBox.DataContext = m_MyForm.docData.EditorModel;
            m_MyForm._dataContext.DocIsWorkshared = m_MyForm.docData.WorksetModel.DocIsWorkshared;
            m_MyForm._dataContext.DocHasOptions = m_MyForm.docData.DesignOptionData.Count > 1;
            m_MyForm._dataContext.DocHasFilters = m_MyForm.docData.FilterData.Count > 1;
        }

        /// <summary>
        /// Marks the license as borrowed, logs it and opens the window; any exception from ShowForm
        /// is shown in a message box instead of propagating into Revit.
        /// </summary>
        public static void GrantAccess(string subscr_id, EventHandlerWithStringArg _mExternalMethodStringArg, EventHandlerWithWpfArg _mExternalMethodWpfArg)
        {
            licBorrowed = true;
            subscrId = subscr_id;
            Utils.LogSubscrId(subscr_id);
            Utils.LogBorrowedLicense();

            try
            {
                ShowForm(_uiApp, _mExternalMethodStringArg, _mExternalMethodWpfArg);
            }
            catch (Exception f)
            {
                MessageBox.Show("An error occurred. Please try again now. If the problem persists,  please contact support@vendor.example" + Environment.NewLine + Environment.NewLine + "Error Detail:" + Environment.NewLine + f.Message);
            }
        }

        public void IdlingHandler(object sender, IdlingEventArgs args)
        {
            // UIApplication is only reachable through event senders, so the first Idling call
            // stores it and its Application.
            if (_uiApp == null || _app == null)
            {
                _uiApp = sender as UIApplication;
                _app = _uiApp.Application;
            }
            
            if (m_MyForm == null)
            {
                
                return;
            }
            
            UIApplication uiApp = sender as UIApplication;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;


            // The current selection is compared with the last one stored for this document title.
            // An emptied selection clears every check box, and any other difference reapplies the
            // selection. updatingSelection is true only while the tree is changed here.
            List<int> selectedInts = uiApp.ActiveUIDocument.Selection.GetElementIds().Select(elementId => elementId.IntegerValue).ToList();
            HashSet<int> selectedIdSet = new HashSet<int>(selectedInts);
            HashSet<int> pastSelectedIdSet = new HashSet<int>();
            if (selectedIdDict.ContainsKey(doc.Title))
            {
                pastSelectedIdSet = (selectedIdDict[doc.Title]);
            }
            if (selectedInts.Count == 0 && pastSelectedIdSet.Count != 0)
            {
                updatingSelection = true;
                UpdateSelectionTree(new List<int>());

                updatingSelection = false;

                pastSelectedIdSet.Clear();
            }
            else if (!selectedIdSet.SetEquals(pastSelectedIdSet))
            {
                updatingSelection = true;

                UpdateSelectionTree(selectedInts);

                updatingSelection = false;

                pastSelectedIdSet = selectedIdSet;
            }
            // The stored set is written back under the title on every call, changed or not.
            selectedIdDict[doc.Title] = pastSelectedIdSet;

            // Serves one pending zoom request. The element's bounding box in the parent view, or
            // in the active view when none was given, is grown by nudgeVect and zoomed to. Both
            // request fields are cleared afterwards, even when the view is not open or the element
            // has no box there.
            if (elemIdToShow != null)
            {
                if (parentViewId == null)
                {
                    parentViewId = doc.ActiveView.Id;
                }
                View activeView = doc.GetElement(parentViewId) as View;
                UIView _argUiView = GetUIView(activeView, uiDoc);
                if (_argUiView != null)
                {
                    Element elem = doc.GetElement(elemIdToShow);
                    BoundingBoxXYZ bb = elem.get_BoundingBox(activeView);
                    if (bb != null)
                    {
                        XYZ rectMin = bb.Min - nudgeVect;
                        XYZ rectMax = bb.Max + nudgeVect;
                        _argUiView.ZoomAndCenterRectangle(rectMin, rectMax);
                    }
                }
                parentViewId = null;
                elemIdToShow = null;
            }
        }

        /// <summary>
        /// Marks the session as workshared, then refreshes at once under live update or flags a
        /// rescan otherwise. The handler then unsubscribes itself, so it runs at most once per
        /// subscription.
        /// </summary>
        public static void WorksharingEnabledHandler(object sender, DocumentWorksharingEnabledEventArgs args)
        {
            ActiveDocIsWorkshared = true;
            if (m_MyForm != null){

                if (m_MyForm.liveUpdateCheckBox.IsChecked == true)
                {
                        ForceRefresh();
                }
                else
                {
                    var doc = args.GetDocument();
                    var docData = docDict[doc.Title];
                    docData.NeedRescan = true;
                    m_MyForm._dataContext.PendingRefresh = true;
                }
            }
            _app.DocumentWorksharingEnabled -= WorksharingEnabledHandler;

        }

        /// <summary>
        /// Routes each DocumentChanged event. Unknown documents get an empty entry flagged for
        /// rescan. A document that is not active has its cache updated silently unless it already
        /// waits for a rescan. For the active one, a null result from UpdateDocData triggers
        /// ForceRefresh and true redraws the tree.
        /// </summary>
        public static void DocChangedHandler(object sender, DocumentChangedEventArgs args)
        {
            bool? NeedUiRefresh = false;

            Document doc = args.GetDocument();
            string docTitle = doc.Title;
            if (!docDict.ContainsKey(docTitle))
            {
                DocumentData newDocData = new DocumentData
                {
                    NeedRescan = true
                };
                docDict[docTitle] = newDocData;
            }
            if (docTitle != activeDocTitle)
            {
                if (docDict[docTitle].NeedRescan)
                {
                    return;
                }
                NeedUiRefresh = UpdateDocData(doc, args);
                return;
            }
            else
            {
                NeedUiRefresh = UpdateDocData(doc, args);
                if (NeedUiRefresh == null)
                {
                    ForceRefresh();
                }
                else if (NeedUiRefresh == true && m_MyForm != null)
                {
                    m_MyForm.UpdateTreeView();
                }
            }
        }

        /// <summary>
        /// Drops a closing document's cached data and flags it, so a document later opened under
        /// the same title is scanned afresh.
        /// </summary>
        public static void DocClosingHandler(object sender, DocumentClosingEventArgs args)
        {
            string title = args.Document.Title;
            if(docDict.ContainsKey(title))
            {
                DocumentData docData = docDict[title];
                DocumentData.ClearCache(docData);
                docData.NeedRescan = true;
            }
        }

        /// <summary>
        /// Closes the window once the last document is closed and resets SubscribedToStartUpEvents,
        /// so ShowForm subscribes to document events again.
        /// </summary>
        public static void DocClosedHandler(object sender, DocumentClosedEventArgs args)
        {
            if (m_MyForm != null && _app.Documents.Size == 0)
            {
                m_MyForm.Close();
                m_MyForm = null;

                SubscribedToStartUpEvents = false;
            }
        }

        /// <summary>
        /// With no window open the handler unsubscribes itself. A view switch inside one document
        /// only redraws in view scope. A switch between documents updates the active document
        /// fields, rescans when needed and rebinds the window.
        /// </summary>
        public static void ViewActivatedHandler(object sender, ViewActivatedEventArgs args)
        {
            if (m_MyForm == null)
            {
                _uiControlledApp.ViewActivated -= ViewActivatedHandler;
                return;
            }
            // Without a previous view, as on the first activation, there is nothing to compare.
            if (args.PreviousActiveView == null || args.PreviousActiveView.Document == null)
            {
                return;
            }
            Document doc1 = args.PreviousActiveView.Document;
            Document doc2 = args.CurrentActiveView.Document;

            if (doc1.Equals(doc2))
            {
                if (m_MyForm.viewRadioButton.IsChecked == false)
                {
                    return;
                }
                m_MyForm.UpdateTreeView();
            }
            else
            {
                activeDocTitle = doc2.Title;
                activeDocument = doc2;
                ActiveDocIsWorkshared = doc2.IsWorkshared;
                if (!docDict.ContainsKey(activeDocTitle))
                {
                    DocumentData newDocData = new DocumentData();
                    newDocData.NeedRescan = true;
                    docDict[activeDocTitle] = newDocData;
                }

                DocumentData docData = docDict[activeDocTitle];
                if (docData.NeedRescan)
                {
                    DocumentData.ClearCache(docData);
                    PopulateDocData(docData, doc2, defaultFilter);
                    docData.NeedRescan = false;
                }

                RefreshUi(docData);
            }
        }

        /// <summary>
        /// Returns the ribbon panel with the fixed name when one already exists and creates it
        /// otherwise, so repeated calls reuse a single panel.
        /// </summary>
        public RibbonPanel GetRibbonPanel(UIControlledApplication uiControlledApp)
        {
            RibbonPanel ribbonPanel = null;

            IList<RibbonPanel> ribbonPanels = uiControlledApp.GetRibbonPanels();
            foreach (RibbonPanel p in ribbonPanels)
            {
                if (p.Name == "LorlaTo")
                {
                    ribbonPanel = p;
                    break;
                }
            }

            if (ribbonPanel == null)
            {
                ribbonPanel = uiControlledApp.CreateRibbonPanel("LorlaTo");
                
            }
            return ribbonPanel;
        }
    }
}
