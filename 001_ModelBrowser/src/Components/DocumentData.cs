/*
 * Builds and holds the tree of browser nodes for one Revit document, indexed by integer Id in
 * nodeByIdDict. AddProjectAndCustomCatNodes creates the root project node and synthetic category
 * nodes. AddCustomFamilyNodes then hangs synthetic family nodes under categories, and
 * AddCustomTypeNodes hangs synthetic type nodes under those families. Each step finds its parents
 * by name in catIdByNameDict or customFamDict, so the three must run in that order. ClearCache
 * empties the name and Id lookups so the next build starts fresh.
 */
using ModelBrowser.DataModels;
using ModelBrowser.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using System;
using Autodesk.Revit.DB;

namespace ModelBrowser.Components
{
    public class DocumentData
    {
        public bool NeedRescan;
        /// <summary>
        /// Top-level collection. In this class only the project root is added here, while every
        /// node, root included, goes into nodeByIdDict.
        /// </summary>
        public ObservableCollection<ElemNode> allNodes { get; set; } = new ObservableCollection<ElemNode>();
        /// <summary>
        /// Master index. AddNode refuses Ids already present and resolves every parent through it,
        /// so a parent must be added before its children.
        /// </summary>
        public Dictionary<int, ElemNode> nodeByIdDict { get; set; } = new Dictionary<int, ElemNode>();
        /// <summary>
        /// Of the node dictionaries, this class fills only catNodeDict, famNodeDict and
        /// typeNodeDict, through the Add*Node helpers.
        /// </summary>
        public Dictionary<int, ElemNode> instanceNodeDict { get; set; } = new Dictionary<int, ElemNode>();
        public Dictionary<int, ElemNode> typeNodeDict { get; set; } = new Dictionary<int, ElemNode>();
        public Dictionary<int, ElemNode> famNodeDict { get; set; } = new Dictionary<int, ElemNode>();
        public Dictionary<int, ElemNode> catNodeDict { get; set; } = new Dictionary<int, ElemNode>();
        public Dictionary<int, ElemNode> legendNodeByIdDict { get; set; } = new Dictionary<int, ElemNode>();
        public Dictionary<int, ElemNode> scheduleNodeByIdDict { get; set; } = new Dictionary<int, ElemNode>();
        public List<ElementId> builtInCatIds = new List<ElementId>();
        /// <summary>
        /// Maps a category name to its Id. Revit categories use their ElementId integer value, and
        /// synthetic categories use a hashed Id. Setting a name again overwrites the earlier entry.
        /// </summary>
        public Dictionary<string, int> catIdByNameDict { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// Keyed by family name alone, so two custom families with the same label share one entry
        /// and the later one wins.
        /// </summary>
        public Dictionary<string, int> customFamDict { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// "Legend" and "Schedule" are each added twice, once under on-sheet and once under
        /// not-on-sheet. Both keys therefore end up holding the not-on-sheet Id, and the separate
        /// *NodeId fields keep the two Ids apart.
        /// </summary>
        public Dictionary<string, int> customTypeDict { get; set; } = new Dictionary<string, int>();
        public List<int> onSheetLegendViewIdInts { get; set; } = new List<int>();
        public List<int> onSheetScheduleIdInts { get; set; } = new List<int>();
        public List<int> scheduleViewportIdInts { get; set; } = new List<int>();

        /// <summary>
        /// IsFilterElemId reads PhaseData, LevelData and DesignOptionData, so those must be
        /// assigned before it is called.
        /// </summary>
        public ObservableCollection<PhaseItem> PhaseData { get; set; } = null;
        public PhaseViewModel PhaseModel { get; set; } = null;
        public ObservableCollection<LevelItem> LevelData { get; set; } = null;
        public LevelViewModel LevelModel { get; set; } = null;
        public ObservableCollection<FilterItem> FilterData { get; set; } = null;
        public FilterViewModel FilterModel { get; set; } = null;
        public ObservableCollection<WorksetItem> WorksetData { get; set; } = null;
        public WorksetViewModel WorksetModel { get; set; } = null;
        public ObservableCollection<DesignOptionItem> DesignOptionData { get; set; } = null;
        public DesignOptionViewModel DesignOptionModel { get; set; } = null;
        public ObservableCollection<CreatorItem> CreatorData { get; set; } = null;
        public CreatorViewModel CreatorModel { get; set; } = null;
        public ObservableCollection<EditorItem> EditorData { get; set; } = null;
        public EditorViewModel EditorModel { get; set; } = null;

        //custom family nodes
        public string unplacedRoomFamName { get; set; }
        /// <summary>
        /// Each Name/Id pair stores the label given to a synthetic node and the Id returned when
        /// that node was created. Callers can attach elements to the node without recomputing the
        /// hash.
        /// </summary>
        public int unplacedRoomFamId { get; set; }
        public string unplacedAreaFamName { get; set; }
        public int unplacedAreaFamId { get; set; }
        public string unplacedSpaceFamName { get; set; }
        public int unplacedSpaceFamId { get; set; }
        public string placedRoomFamName { get; set; }
        public int placedRoomFamId { get; set; }
        public string placedAreaFamName { get; set; }
        public int placedAreaFamId { get; set; }
        public string placedSpaceFamName { get; set; }
        public int placedSpaceFamId { get; set; }
        public string cadNodeName { get; set; }
        public int cadNodeId { get; set; }
        public string cadLinksNodeName { get; set; }
        public int cadLinksNodeId { get; set; }
        public string cadImportsNodeName { get; set; }
        public int cadImportsNodeId { get; set; }
        public string inViewCadLinksNodeName { get; set; }
        public int inViewCadLinksNodeId { get; set; }
        public string inViewCadImportsNodeName { get; set; }
        public int inViewCadImportsNodeId { get; set; }
        public string nonViewCadLinksNodeName { get; set; }
        public int nonViewCadLinksNodeId { get; set; }
        public string nonViewCadImportsNodeName { get; set; }
        public int nonViewCadImportsNodeId { get; set; }
        public string groupNodeName { get; set; }
        public int groupNodeId { get; set; }
        public string arrayNodeName { get; set; }
        public int arrayNodeId { get; set; }
        public string openingNodeName { get; set; }
        public int openingNodeId { get; set; }
        public string splitFaceNodeName { get; set; }
        public int splitFaceNodeId { get; set; }
        public string onSheetViewsNodeName { get; set; }
        public int onSheetViewsNodeId { get; set; }
        public string onSheetLegendsNodeName { get; set; }
        public int onSheetLegendsNodeId { get; set; }
        public string onSheetSchedulesNodeName { get; set; }
        public int onSheetSchedulesNodeId { get; set; }
        public string wipViewsNodeName { get; set; }
        public int wipViewsNodeId { get; set; }
        public string wipLegendsNodeName { get; set; }
        public int wipLegendsNodeId { get; set; }
        public string wipSchedulesNodeName { get; set; }
        public int wipSchedulesNodeId { get; set; }

        /// <summary>
        /// The category node and the family node share the same label. Their Ids still differ
        /// because the family Id hashes the category Id together with the name.
        /// </summary>
        public string viewRefNodeName { get; set; }
        public int viewRefNodeId { get; set; }
        public string viewRefFamNodeName { get; set; }
        public int viewRefFamNodeId { get; set; }

        /// <summary>
        /// Both are set to null by ClearCache and are not assigned anywhere in this class.
        /// </summary>
        public IEnumerable<FamilyInstance> titleblocks { get; set; }
        public WorksetTable wTable { get; set; }

        /// <summary>
        /// Links the node to its parent and indexes it by Id. A node whose Id is already indexed is
        /// ignored, so the first node with a given Id wins.
        /// </summary>
        public void AddNode(ElemNode node)
        {
            if (!nodeByIdDict.ContainsKey(node.Id))
            {
                // A ParentId of -2 marks the root, which has no parent to link.
                if (!(node.ParentId == -2))
                {
                    // Throws KeyNotFoundException if the parent has not been added yet.
                    ElemNode parent = nodeByIdDict[node.ParentId];
                    node._parent = parent;
                    // Category nodes sit directly under the project and keep their own IsModel
                    // flag. Every deeper node copies the flag from its parent, so a whole branch
                    // follows its category.
                    if (parent.Type != "Project")
                    {
                        node.IsModel = parent.IsModel;
                    }
                    parent.Children.Add(node);
                }
                nodeByIdDict[node.Id] = node;
            }
        }

        /// <summary>
        /// Creates the root node (Id -1) first, because every custom category node uses ParentId
        /// -1. For a project document, the building name from ProjectInfo replaces the title when
        /// it is not empty. First() throws if the document has no ProjectInfo element.
        /// </summary>
        public static void AddProjectAndCustomCatNodes(Document doc, DocumentData docData)
        {
            string projName = doc.Title;
            if (!doc.IsFamilyDocument)
            {
                ProjectInfo pInfo = new FilteredElementCollector(doc).OfClass(typeof(ProjectInfo)).Cast<ProjectInfo>().First();
                string building = pInfo.BuildingName;
                if (building.Length > 0)
                {
                    projName = building;
                }
            }

            ElemNode projNode = new ElemNode()
            {
                Id = -1,
                Name = projName,
                Type = "Project",
                ParentId = -2,
                IsExpanded = true,
                Count = 1,
                Children = new ObservableCollection<ElemNode>()
            };
            docData.allNodes.Add(projNode);
            docData.AddNode(projNode);

            // cat name/Id by cat name dict
            if (docData.catIdByNameDict.Count == 0)
            {
                // Filled only when the dictionary is empty, so it is reloaded after ClearCache.
                // Add throws if two categories share a name.
                foreach (Category cat in doc.Settings.Categories)
                {
                    docData.catIdByNameDict.Add(cat.Name, cat.Id.IntegerValue);
                }
            }

            docData.cadNodeName = "CAD Files";
            // The bool sets IsModel. CAD Files, Groups, Openings and Split Faces are model
            // categories; Arrays and View Reference Elements are not.
            docData.cadNodeId = AddCustomCatNode(docData.cadNodeName, docData, true).Id;

            docData.groupNodeName = "Groups";
            docData.groupNodeId = AddCustomCatNode(docData.groupNodeName, docData, true).Id;

            docData.arrayNodeName = "Arrays";
            docData.arrayNodeId = AddCustomCatNode(docData.arrayNodeName, docData, false).Id; 

            docData.openingNodeName = "Openings";
            docData.openingNodeId = AddCustomCatNode(docData.openingNodeName, docData, true).Id;

            docData.splitFaceNodeName = "Split Faces";
            docData.splitFaceNodeId = AddCustomCatNode(docData.splitFaceNodeName, docData, true).Id;

            docData.viewRefNodeName = "View Reference Elements";
            docData.viewRefNodeId = AddCustomCatNode(docData.viewRefNodeName, docData, false).Id;
            docData.viewRefFamNodeName = "View Reference Elements";
            // Looks the category up by the name just registered, so it must follow the category
            // call above.
            docData.viewRefFamNodeId = AddFamNode(docData.viewRefNodeName, docData.viewRefFamNodeName, docData);

        }

        /// <summary>
        /// The Id is the hash of the name wrapped in angle brackets, times App.idMultiplier. For
        /// example, "Groups" hashes "&lt;Groups&gt;". Multiplication wraps on overflow in an
        /// unchecked context, and string hash codes are not guaranteed to match across processes,
        /// so these Ids are only meaningful within one run.
        /// </summary>
        private static ElemNode AddCustomCatNode(string catName, DocumentData docData, bool catIsModel)
        {
            int catId = (("<" + catName + ">").GetHashCode() * App.idMultiplier);
            ElemNode cNode = new ElemNode()
            {
                Id = catId,
                Name = catName,
                Type = "Category",
                ParentId = -1,
                IsModel = catIsModel,
            };
            docData.AddNode(cNode);
            docData.catNodeDict[catId] = cNode;
            // Overwrites any Revit category entry with the same name, so later family lookups by
            // this name get the synthetic Id.
            docData.catIdByNameDict[catName] = catId;
            return cNode;
        }

        public static void AddCustomFamilyNodes(DocumentData docData)
        {
            docData.onSheetViewsNodeName = "<On sheets>";
            docData.onSheetViewsNodeId = AddFamNode("Views", docData.onSheetViewsNodeName, docData);
            docData.wipViewsNodeName = "<Not on sheets>";
            docData.wipViewsNodeId = AddFamNode("Views", docData.wipViewsNodeName, docData);
            docData.cadLinksNodeName = "<CAD Links>";
            docData.cadLinksNodeId = AddFamNode(docData.cadNodeName, docData.cadLinksNodeName, docData);
            docData.cadImportsNodeName = "<CAD Imports>";
            docData.cadImportsNodeId = AddFamNode(docData.cadNodeName, docData.cadImportsNodeName, docData);
            docData.placedRoomFamName = "<Placed Rooms>";
            docData.placedRoomFamId = AddFamNode("Rooms", docData.placedRoomFamName, docData);
            docData.unplacedRoomFamName = "<Unplaced Rooms>";
            docData.unplacedRoomFamId = AddFamNode("Rooms", docData.unplacedRoomFamName, docData);
            docData.placedAreaFamName = "<Placed Areas>";
            docData.placedAreaFamId = AddFamNode("Areas", docData.placedAreaFamName, docData);
            docData.unplacedAreaFamName = "<Unplaced Areas>";
            docData.unplacedAreaFamId = AddFamNode("Areas", docData.unplacedAreaFamName, docData);
            docData.placedSpaceFamName = "<Placed Spaces>";
            docData.placedSpaceFamId = AddFamNode("Spaces", docData.placedSpaceFamName, docData);
            docData.unplacedSpaceFamName = "<Unplaced Spaces>";
            docData.unplacedSpaceFamId = AddFamNode("Spaces", docData.unplacedSpaceFamName, docData);
        }

        /// <summary>
        /// Hashes the category Id as text followed by the family name. For example, a category Id
        /// of 42 with "&lt;Placed Rooms&gt;" hashes "42&lt;Placed Rooms&gt;". Throws
        /// KeyNotFoundException if catName is not in catIdByNameDict.
        /// </summary>
        private static int AddFamNode(string catName, string famName, DocumentData docData)
        {
            int catId = docData.catIdByNameDict[catName];
            int famId = ((catId.ToString() + famName).GetHashCode() * App.idMultiplier);
            ElemNode fNode = new ElemNode()
            {
                Id = famId,
                Name = famName,
                Type = "SystemFamily",
                ParentId = catId,
            };
            ElemNode catNode = null;
            docData.nodeByIdDict.TryGetValue(catId, out catNode);
            // The category name is known but has no node in the tree yet, so a synthetic category
            // node is created and the family is re-parented to it. famId stays derived from the
            // original category Id.
            if (catNode == null) { catNode = AddCustomCatNode(catName, docData, false); fNode.ParentId = catNode.Id; }
            docData.AddNode(fNode);
            docData.famNodeDict[famId] = fNode;
            docData.customFamDict[famName] = famId;
            return famId;
        }

        /// <summary>
        /// Needs the family entries in customFamDict that AddCustomFamilyNodes creates. The parent
        /// family is found by its name.
        /// </summary>
        public static void AddCustomTypeNodes(DocumentData docData)
        {
            docData.onSheetLegendsNodeName = "Legend";
            docData.onSheetLegendsNodeId = AddTypeNode(docData.onSheetViewsNodeName, docData.onSheetLegendsNodeName, docData);
            docData.wipLegendsNodeName = "Legend";
            docData.wipLegendsNodeId = AddTypeNode(docData.wipViewsNodeName, docData.wipLegendsNodeName, docData);
            docData.onSheetSchedulesNodeName = "Schedule";
            docData.onSheetSchedulesNodeId = AddTypeNode(docData.onSheetViewsNodeName, docData.onSheetSchedulesNodeName, docData);
            docData.wipSchedulesNodeName = "Schedule";
            docData.wipSchedulesNodeId = AddTypeNode(docData.wipViewsNodeName, docData.wipSchedulesNodeName, docData);
            docData.inViewCadLinksNodeName = "<View-specific Links>";
            docData.inViewCadLinksNodeId = AddTypeNode(docData.cadLinksNodeName, docData.inViewCadLinksNodeName, docData);
            docData.nonViewCadLinksNodeName = "<Independent Links>";
            docData.nonViewCadLinksNodeId = AddTypeNode(docData.cadLinksNodeName, docData.nonViewCadLinksNodeName, docData);
            docData.inViewCadImportsNodeName = "<View-specific Imports>";
            docData.inViewCadImportsNodeId = AddTypeNode(docData.cadImportsNodeName, docData.inViewCadImportsNodeName, docData);
            docData.nonViewCadImportsNodeName = "<Independent Imports>";
            docData.nonViewCadImportsNodeId = AddTypeNode(docData.cadImportsNodeName, docData.nonViewCadImportsNodeName, docData);
        }

        /// <summary>
        /// Same hashing as AddFamNode, using the family Id. Throws if famName is not in
        /// customFamDict.
        /// </summary>
        private static int AddTypeNode(string famName, string typeName, DocumentData docData)
        {
            int famId = docData.customFamDict[famName];
            int typeId = ((famId.ToString() + typeName).GetHashCode() * App.idMultiplier);
            ElemNode tNode = new ElemNode()
            {
                Id = typeId,
                Name = typeName,
                Type = "SystemType",
                ParentId = famId,
            };
            docData.AddNode(tNode);
            docData.typeNodeDict[typeId] = tNode;
            docData.customTypeDict[typeName] = typeId;
            return typeId;
        }

        /// <summary>
        /// Entries in catNodeDict, famNodeDict, typeNodeDict and the other node dictionaries are
        /// not removed here. They are overwritten by key when the same Ids are built again.
        /// </summary>
        public static void ClearCache(DocumentData docData)
        {
            docData.allNodes.Clear();
            docData.nodeByIdDict.Clear();
            // Emptying this makes the next AddProjectAndCustomCatNodes reload the Revit
            // categories.
            docData.catIdByNameDict.Clear();
            docData.customFamDict.Clear();
            docData.customTypeDict.Clear();
            docData.onSheetLegendViewIdInts.Clear();
            docData.onSheetLegendViewIdInts.Clear();
            docData.onSheetScheduleIdInts.Clear();
            docData.scheduleViewportIdInts.Clear();
            docData.titleblocks = null;
            docData.wTable = null;
        }

        /// <summary>
        /// Returns true when the Id matches a phase, level or design option item, checked in that
        /// order with linear scans. A later collection is only read if the earlier ones miss.
        /// Filter, workset, creator and editor data are not consulted.
        /// </summary>
        public bool IsFilterElemId(int id)
        {
            if (PhaseData.Select(x => x.Id).Contains(id))
                return true;
            else if (LevelData.Select(x => x.Id).Contains(id))
                return true;
            else if (DesignOptionData.Select(x => x.Id).Contains(id))
                return true;
            else
                return false;
        }
    }
}
