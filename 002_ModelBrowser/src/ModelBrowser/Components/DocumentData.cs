/*
 * Builds and indexes the element tree the browser shows for one Revit document.
 * AddProjectAndCustomCatNodes must run first, then AddCustomFamilyNodes, then AddCustomTypeNodes,
 * because each step looks up names and ids recorded by the one before. All nodes go through
 * AddNode, which links each child to its parent and registers it in nodeByIdDict. Synthetic nodes
 * get ids made by hashing a name and multiplying by App.idMultiplier, and their names and ids are
 * kept in the public properties so other code can find them. ClearCache empties the indexes so the
 * next build starts over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Exceptions;
using System.Collections;
using ModelBrowser.DataModels;
using ModelBrowser.ViewModels;
using ModelBrowser.Views;

namespace ModelBrowser.Components
{
  public class DocumentData
  {

    /// <summary>
    /// Public flag the class itself never reads or sets, so only outside code decides what it
    /// means.
    /// </summary>
    public bool NeedRescan;

    /// <summary>
    /// Holds only top-level nodes; the project node is the one item added here, and everything else
    /// hangs off its Children.
    /// </summary>
    public ObservableCollection<ElemNode> allNodes { get; set; } = new ObservableCollection<ElemNode>();
    /// <summary>
    /// Master index of every node in the tree by id; AddNode uses it to find parents and to skip
    /// duplicates.
    /// </summary>
    public Dictionary<int, ElemNode> nodeByIdDict { get; set; } = new Dictionary<int, ElemNode>();

    public Dictionary<int, ElemNode> instanceNodeDict { get; set; } = new Dictionary<int, ElemNode>();
    public Dictionary<int, ElemNode> typeNodeDict { get; set; } = new Dictionary<int, ElemNode>();
    public Dictionary<int, ElemNode> famNodeDict { get; set; } = new Dictionary<int, ElemNode>();
    public Dictionary<int, ElemNode> catNodeDict { get; set; } = new Dictionary<int, ElemNode>();
    public Dictionary<int, ElemNode> legendNodeByIdDict { get; set; } = new Dictionary<int, ElemNode>();
    public Dictionary<int, ElemNode> scheduleNodeByIdDict { get; set; } = new Dictionary<int, ElemNode>();
    public List<ElementId> builtInCatIds = new List<ElementId>();
    /// <summary>
    /// Maps category names to ids; it holds document category ids and, after AddCustomCatNode, the
    /// hashed ids of synthetic categories.
    /// </summary>
    public Dictionary<string, int> catIdByNameDict { get; set; } = new Dictionary<string, int>();
    public Dictionary<string, int> customFamDict { get; set; } = new Dictionary<string, int>();
    public Dictionary<string, int> customTypeDict { get; set; } = new Dictionary<string, int>();
    public List<int> onSheetLegendViewIdInts { get; set; } = new List<int>();
    public List<int> onSheetScheduleIdInts { get; set; } = new List<int>();
    public List<int> scheduleViewportIdInts { get; set; } = new List<int>();

    public ObservableCollection<PhaseItem> PhaseData { get; set; }
    public PhaseViewModel PhaseModel { get; set; }
    public ObservableCollection<LevelItem> LevelData { get; set; }
    public LevelViewModel LevelModel { get; set; }
    public ObservableCollection<FilterItem> FilterData { get; set; }
    public FilterViewModel FilterModel { get; set; }
    public ObservableCollection<WorksetItem> WorksetData { get; set; }
    public WorksetViewModel WorksetModel { get; set; }
    public ObservableCollection<DesignOptionItem> DesignOptionData { get; set; }
    public DesignOptionViewModel DesignOptionModel { get; set; }
    public ObservableCollection<CreatorItem> CreatorData { get; set; }
    public CreatorViewModel CreatorModel { get; set; }
    public ObservableCollection<EditorItem> EditorData { get; set; }
    public EditorViewModel EditorModel { get; set; }

    public string unplacedRoomFamName { get; set; }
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

    public string viewRefNodeName { get; set; }
    public int viewRefNodeId { get; set; }
    public string viewRefFamNodeName { get; set; }
    public int viewRefFamNodeId { get; set; }

    public IEnumerable<FamilyInstance> titleblocks { get; set; }
    public WorksetTable wTable { get; set; }

    /// <summary>
    /// Registers a node once; a second node with an id already present is ignored. ParentId -2
    /// marks the root. Any other ParentId must already be in nodeByIdDict, or the indexer throws
    /// KeyNotFoundException, so parents have to be added before children. A child copies IsModel
    /// from its parent unless the parent is the "Project" node, so direct children of the root keep
    /// their own flag.
    /// </summary>
    public void AddNode (ElemNode node)
    {
      if (!nodeByIdDict.ContainsKey(node.Id))
      {
        if (node.ParentId != -2)
        {
          var parentNode = nodeByIdDict[node.ParentId];
          node._parent = parentNode;
          if (parentNode.Type != "Project")
          {
            node.IsModel = parentNode.IsModel;
          }
          parentNode.Children.Add(node);
        }
        nodeByIdDict[node.Id] = node;
      }
    }

    /// <summary>
    /// Starts the tree with the project root, with Id -1 and ParentId -2, and then the synthetic
    /// categories under it. For project documents, a non-empty BuildingName replaces the document
    /// title as the root's name.
    /// </summary>
    public static void AddProjectAndCustomCatNodes (Document doc, DocumentData docData)
    {
      var docTitle = doc.Title;
      if (!doc.IsFamilyDocument)
      {
        var projInfo = Enumerable.First<ProjectInfo>(Enumerable.Cast<ProjectInfo>(new FilteredElementCollector(doc).OfClass(typeof(ProjectInfo))));
        if (projInfo.BuildingName.Length > 0)
        {
            docTitle = projInfo.BuildingName;
        }
      }

      var projNode = new ElemNode()
      {
        Id = -1,
        Name = docTitle,
        Type = "Project",
        ParentId = -2,
        IsExpanded = true,
        Count = 1,
        Children = new ObservableCollection<ElemNode>()
      };
      docData.allNodes.Add(projNode);
      docData.AddNode(projNode);

      // The category map is filled only when empty, so after ClearCache it is read again from the
      // document.
      if (docData.catIdByNameDict.Count == 0)
      {
        foreach (Category cat in doc.Settings.Categories)
        {
          docData.catIdByNameDict.Add(cat.Name, cat.Id.IntegerValue);
        }
      }

      docData.cadNodeName = "CAD Files";
      docData.cadNodeId = AddCustomCatNode(docData.cadNodeName, docData,true).Id;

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
      // The family node has the same name as its category. AddFamNode is passed viewRefNodeName as
      // the category, which resolves to the hashed id just stored for it.
      docData.viewRefFamNodeName = "View Reference Elements";
      docData.viewRefFamNodeId = AddFamNode(docData.viewRefNodeName,docData.viewRefFamNodeName, docData);
    }

    /// <summary>
    /// Makes a category node under the root (ParentId -1) with id hash("&lt;" + catName + "&gt;") *
    /// App.idMultiplier. For "Groups" the hashed string is "&lt;Groups&gt;". The ids only stay the
    /// same while string.GetHashCode returns the same value. It overwrites
    /// catIdByNameDict[catName], so later lookups by this name get the synthetic id.
    /// </summary>
    private static ElemNode AddCustomCatNode(string catName, DocumentData docData, bool catIsModel)
    {
      int catNodeId = (("<" + catName + ">").GetHashCode()) * App.idMultiplier;
      var catNode = new ElemNode()
      {
        Id = catNodeId,
        Name = catName,
        Type = "Category",
        ParentId = -1,
        IsModel = catIsModel
      };
      docData.AddNode(catNode);
      docData.catNodeDict[catNodeId] = catNode;
      docData.catIdByNameDict[catName] = catNodeId;
      return catNode;
    }

    /// <summary>
    /// Adds the fixed family buckets only for categories whose names are in catIdByNameDict. "CAD
    /// Files" is always there once AddProjectAndCustomCatNodes has run. Views, Rooms, Areas and
    /// Spaces depend on what the document reports.
    /// </summary>
    public static void AddCustomFamilyNodes(DocumentData docData)
    {
      if (docData.catIdByNameDict.ContainsKey("Views"))
      {
        docData.onSheetViewsNodeName = "<On sheets>";
        docData.onSheetViewsNodeId = AddFamNode("Views", docData.onSheetViewsNodeName, docData);
        docData.wipViewsNodeName = "<Not on sheets>";
        docData.wipViewsNodeId = AddFamNode("Views", docData.wipViewsNodeName,docData);
      }

      if (docData.catIdByNameDict.ContainsKey("CAD Files"))
      {
        docData.cadLinksNodeName = "<CAD Links>";
        docData.cadLinksNodeId = AddFamNode(docData.cadNodeName, docData.cadLinksNodeName, docData);
        docData.cadImportsNodeName = "<CAD Imports>";
        docData.cadImportsNodeId = AddFamNode(docData.cadNodeName, docData.cadImportsNodeName, docData);  
      }

      if (docData.catIdByNameDict.ContainsKey("Rooms"))
      {
        docData.placedRoomFamName = "<Placed Rooms>";
        docData.placedRoomFamId = AddFamNode("Rooms", docData.placedRoomFamName, docData);
        docData.unplacedRoomFamName = "<Unplaced Rooms>";
        docData.unplacedRoomFamId = AddFamNode("Rooms", docData.unplacedRoomFamName, docData);
      }

      if (docData.catIdByNameDict.ContainsKey("Areas"))
      {
        docData.placedAreaFamName = "<Placed Areas>";
        docData.placedAreaFamId = AddFamNode("Areas", docData.placedAreaFamName, docData);
        docData.unplacedAreaFamName = "<Unplaced Areas>";
        docData.unplacedAreaFamId = AddFamNode("Areas", docData.unplacedAreaFamName, docData);
      }

      if (docData.catIdByNameDict.ContainsKey("Spaces"))
      {
        docData.placedSpaceFamName = "<Placed Spaces>";
        docData.placedSpaceFamId = AddFamNode("Spaces", docData.placedSpaceFamName, docData);
        docData.unplacedSpaceFamName = "<Unplaced Spaces>";
        docData.unplacedSpaceFamId = AddFamNode("Spaces", docData.unplacedSpaceFamName, docData);
      }
    }

    /// <summary>
    /// Family id = hash(catId.ToString() + famName) * App.idMultiplier. For example, catId 42 and
    /// "&lt;On sheets&gt;" hash the string "42&lt;On sheets&gt;". The catName must be a key in
    /// catIdByNameDict, or the lookup throws.
    /// </summary>
    private static int AddFamNode(string catName, string famName, DocumentData docData)
    {
      var catId = docData.catIdByNameDict[catName];
      int famNodeId = ((catId.ToString()+ famName).GetHashCode()) * App.idMultiplier;
      var famNode = new ElemNode()
      {
        Id = famNodeId,
        Name = famName,
        Type = "SystemFamily",
        ParentId = catId
      };

      // Ensure catNode exists before adding it as the parent for famNode
      ElemNode catNode = null;
      // A category can be in catIdByNameDict without having a tree node yet. In that case a
      // non-model category node is made and the family is re-parented to it. The family id still
      // comes from the original catId.
      docData.nodeByIdDict.TryGetValue(catId, out catNode);
      if (catNode == null)
      {
        catNode = AddCustomCatNode(catName, docData, false);
        famNode.ParentId = catNode.Id;
      }
      docData.AddNode(famNode);
      docData.famNodeDict[famNodeId] = famNode;
      // Keyed by family name only, so a later family with the same name replaces the earlier entry
      // here. The node stays in nodeByIdDict.
      docData.customFamDict[famName] = famNodeId;
      return famNodeId;
    }

    /// <summary>
    /// Runs on the family names set by AddCustomFamilyNodes. A null name means that family was
    /// never created, so its types are skipped.
    /// </summary>
    public static void AddCustomTypeNodes (DocumentData docData)
    {
      if (docData.onSheetViewsNodeName != null)
      {
        docData.onSheetLegendsNodeName = "Legend";
        docData.onSheetLegendsNodeId = AddTypeNode(docData.onSheetViewsNodeName, docData.onSheetLegendsNodeName, docData);
        docData.onSheetSchedulesNodeName = "Schedule";
        docData.onSheetSchedulesNodeId = AddTypeNode(docData.onSheetViewsNodeName, docData.onSheetSchedulesNodeName, docData);
      }
      if (docData.wipViewsNodeName != null)
      {
        // "Legend" and "Schedule" are used again under the not-on-sheets family. They get
        // different ids because famId is part of the hash, but customTypeDict keeps the last one
        // written, this one.
        docData.wipLegendsNodeName = "Legend";
        docData.wipLegendsNodeId = AddTypeNode(docData.wipViewsNodeName, docData.wipLegendsNodeName, docData);
        docData.wipSchedulesNodeName = "Schedule";
        docData.wipSchedulesNodeId = AddTypeNode(docData.wipViewsNodeName, docData.wipSchedulesNodeName, docData);
      }

      if (docData.cadLinksNodeName != null)
      {
        docData.inViewCadLinksNodeName = "<View-specific Links>";
        docData.inViewCadLinksNodeId = AddTypeNode(docData.cadLinksNodeName, docData.inViewCadLinksNodeName, docData);
        docData.nonViewCadLinksNodeName = "<Independent Links>";
        docData.nonViewCadLinksNodeId = AddTypeNode(docData.cadLinksNodeName, docData.nonViewCadLinksNodeName, docData);
      }

      if (docData.cadImportsNodeName != null)
      {
        docData.inViewCadImportsNodeName = "<View-specific Imports>";
        docData.inViewCadImportsNodeId = AddTypeNode(docData.cadImportsNodeName, docData.inViewCadImportsNodeName, docData);
        docData.nonViewCadImportsNodeName = "<Independent Imports>";
        docData.nonViewCadImportsNodeId = AddTypeNode(docData.cadImportsNodeName, docData.nonViewCadImportsNodeName, docData);
      }
    }

    /// <summary>
    /// Type id = hash(famId.ToString() + typeName) * App.idMultiplier. The famName must already be
    /// in customFamDict.
    /// </summary>
    private static int AddTypeNode(string famName, string typeName, DocumentData docData)
    {
      var famId = docData.customFamDict[famName];
      int typeNodeId = ((famId.ToString() + typeName).GetHashCode()) * App.idMultiplier;
      var typeNode = new ElemNode()
      {
        Id = typeNodeId,
        Name = typeName,
        Type = "SystemType",
        ParentId = famId
      };
      docData.AddNode(typeNode);
      docData.typeNodeDict[typeNodeId] = typeNode;
      docData.customTypeDict[typeName] = typeNodeId;
      return typeNodeId;
    }
	/// <summary>
	/// Empties the node tree, the name maps and the on-sheet id lists, and drops the cached
	/// titleblocks and WorksetTable, so the next build reads them again.
	/// </summary>
	public static void ClearCache(DocumentData docData)
	{
		docData.allNodes.Clear();
		docData.nodeByIdDict.Clear();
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
    /// Reports whether an id belongs to a phase, level or design option item. PhaseData, LevelData
    /// and DesignOptionData must be set before calling, since Select on a null collection throws.
    /// </summary>
    public bool IsFilterElemId (int id)
    {
      if (PhaseData.Select(x => x.Id).Contains(id)) return true;
      else if (LevelData.Select(x => x.Id).Contains(id)) return true;
      else if (DesignOptionData.Select(x => x.Id).Contains(id)) return true;
      else return false;
    }
  }
}
