/*
 * Builds and holds a tree of element nodes for a Revit document: one root, a fixed set of category
 * nodes, group nodes under categories and sub-group nodes under groups, along with lookup tables
 * keyed by id and by name. It also holds settings item collections and view models that are
 * supplied from outside through setters. The tree is built in a fixed order: AddRootNodes, then
 * AddGroupNodes, then AddViewGroupNodes, because each step reads names and ids stored by the step
 * before it. Every node goes through AddNode, which finds its parent in the shared allNodes table,
 * so a parent must be added before its children. The table categoryIds starts out holding the
 * document's own category ids, and an entry is replaced by a hashed node id once a category node
 * is made for that name; Clear empties the tables so the tree can be rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModelBrowser.DataModels;
using ModelBrowser.ViewModels;
using System.Collections.ObjectModel;

namespace ModelBrowser
{
    /// <summary>
    /// State holder and static builder for the node tree; the static methods take the instance as
    /// an argument and work only through its getters and setters, so all state lives in the fields
    /// at the end of the class.
    /// </summary>
    public class DocTree
    {
        /// <summary>
        /// The accessors below are plain pass-throughs: getters return the live collection or
        /// dictionary held in the field, not a copy made here, so callers that change a returned
        /// collection change the tree's own state.
        /// </summary>
        public ObservableCollection<PhaseItem> GetPhaseItems()
        {
            return phaseItems;
        }
        public void SetPhaseItems(ObservableCollection<PhaseItem> value)
        {
            phaseItems = value;
        }
        /// <summary>
        /// View models and item collections have no initializer and stay null until a setter is
        /// called.
        /// </summary>
        public PhaseViewModel GetPhaseViewModel()
        {
            return phaseViewModel;
        }
        public void SetPhaseViewModel(PhaseViewModel value)
        {
            phaseViewModel = value;
        }
        public ObservableCollection<LevelItem> GetLevelItems()
        {
            return levelItems;
        }
        public void SetLevelItems(ObservableCollection<LevelItem> value)
        {
            levelItems = value;
        }
        public LevelViewModel GetLevelViewModel()
        {
            return levelViewModel;
        }
        public void SetLevelViewModel(LevelViewModel value)
        {
            levelViewModel = value;
        }
        public ObservableCollection<FilterItem> GetFilterItems()
        {
            return filterItems;
        }
        public void SetFilterItems(ObservableCollection<FilterItem> value)
        {
            filterItems = value;
        }
        public FilterViewModel GetFilterViewModel()
        {
            return filterViewModel;
        }
        public void SetFilterViewModel(FilterViewModel value)
        {
            filterViewModel = value;
        }
        public ObservableCollection<WorksetItem> GetWorksetItems()
        {
            return worksetItems;
        }
        public void SetWorksetItems(ObservableCollection<WorksetItem> value)
        {
            worksetItems = value;
        }
        public WorksetViewModel GetWorksetViewModel()
        {
            return worksetViewModel;
        }
        public void SetWorksetViewModel(WorksetViewModel value)
        {
            worksetViewModel = value;
        }
        public ObservableCollection<DesignOptionItem> GetDesignOptionItems()
        {
            return designOptionItems;
        }
        public void SetDesignOptionItems(ObservableCollection<DesignOptionItem> value)
        {
            designOptionItems = value;
        }
        public DesignOptionViewModel GetDesignOptionViewModel()
        {
            return designOptionViewModel;
        }
        public void SetDesignOptionViewModel(DesignOptionViewModel value)
        {
            designOptionViewModel = value;
        }
        public ObservableCollection<CreatorItem> GetCreatorItems()
        {
            return creatorItems;
        }
        public void SetCreatorItems(ObservableCollection<CreatorItem> value)
        {
            creatorItems = value;
        }
        public CreatorViewModel GetCreatorViewModel()
        {
            return creatorViewModel;
        }
        public void SetCreatorViewModel(CreatorViewModel value)
        {
            creatorViewModel = value;
        }
        public ObservableCollection<EditorItem> GetEditorItems()
        {
            return editorItems;
        }
        public void SetEditorItems(ObservableCollection<EditorItem> value)
        {
            editorItems = value;
        }
        public EditorViewModel GetEditorViewModel()
        {
            return editorViewModel;
        }
        public void SetEditorViewModel(EditorViewModel value)
        {
            editorViewModel = value;
        }
        /// <summary>
        /// Holds only the root node added by AddRootNodes; categories and deeper nodes are reached
        /// through each node's Children.
        /// </summary>
        public ObservableCollection<ElemNode> GetRootNodes()
        {
            return rootNodes;
        }
        public void SetRootNodes(ObservableCollection<ElemNode> value)
        {
            rootNodes = value;
        }
        /// <summary>
        /// Master table of every node keyed by Id; AddNode reads it to find parents and to skip ids
        /// that are already present.
        /// </summary>
        public Dictionary<int, ElemNode> GetAllNodes()
        {
            return allNodes;
        }
        public void SetAllNodes(Dictionary<int, ElemNode> value)
        {
            allNodes = value;
        }
        public Dictionary<int, ElemNode> GetNodeLookupA()
        {
            return nodeLookupA;
        }
        public void SetNodeLookupA(Dictionary<int, ElemNode> value)
        {
            nodeLookupA = value;
        }
        public Dictionary<int, ElemNode> GetSubGroupNodes()
        {
            return subGroupNodes;
        }
        public void SetSubGroupNodes(Dictionary<int, ElemNode> value)
        {
            subGroupNodes = value;
        }
        public Dictionary<int, ElemNode> GetGroupNodes()
        {
            return groupNodes;
        }
        public void SetGroupNodes(Dictionary<int, ElemNode> value)
        {
            groupNodes = value;
        }
        public Dictionary<int, ElemNode> GetCategoryNodes()
        {
            return categoryNodes;
        }
        public void SetCategoryNodes(Dictionary<int, ElemNode> value)
        {
            categoryNodes = value;
        }
        public Dictionary<int, ElemNode> GetNodeLookupB()
        {
            return nodeLookupB;
        }
        public void SetNodeLookupB(Dictionary<int, ElemNode> value)
        {
            nodeLookupB = value;
        }
        public Dictionary<int, ElemNode> GetNodeLookupC()
        {
            return nodeLookupC;
        }
        public void SetNodeLookupC(Dictionary<int, ElemNode> value)
        {
            nodeLookupC = value;
        }
        /// <summary>
        /// Maps a category name to an id. It is first filled with Revit category ids, and
        /// AddCategoryNode then overwrites entries with hashed node ids.
        /// </summary>
        public Dictionary<string, int> GetCategoryIds()
        {
            return categoryIds;
        }
        public void SetCategoryIds(Dictionary<string, int> value)
        {
            categoryIds = value;
        }
        /// <summary>
        /// Group and sub-group name tables are keyed by name alone, so a second group or sub-group
        /// with the same name replaces the earlier id.
        /// </summary>
        public Dictionary<string, int> GetGroupIds()
        {
            return groupIds;
        }
        public void SetGroupIds(Dictionary<string, int> value)
        {
            groupIds = value;
        }
        public Dictionary<string, int> GetSubGroupIds()
        {
            return subGroupIds;
        }
        public void SetSubGroupIds(Dictionary<string, int> value)
        {
            subGroupIds = value;
        }
        /// <summary>
        /// The 25 numbered name and id pairs record the fixed nodes. AddRootNodes sets pairs 7, 14,
        /// 15, 16, 17, 24 and 25; AddGroupNodes sets pairs 1 to 6, 8, 9, 18 and 21;
        /// AddViewGroupNodes sets pairs 10 to 13, 19, 20, 22 and 23. Names stay null and ids stay 0
        /// until they are set.
        /// </summary>
        public string GetNodeName1()
        {
            return nodeName1;
        }
        public void SetNodeName1(string value)
        {
            nodeName1 = value;
        }
        public int GetNodeId1()
        {
            return nodeId1;
        }
        public void SetNodeId1(int value)
        {
            nodeId1 = value;
        }
        public string GetNodeName2()
        {
            return nodeName2;
        }
        public void SetNodeName2(string value)
        {
            nodeName2 = value;
        }
        public int GetNodeId2()
        {
            return nodeId2;
        }
        public void SetNodeId2(int value)
        {
            nodeId2 = value;
        }
        public string GetNodeName3()
        {
            return nodeName3;
        }
        public void SetNodeName3(string value)
        {
            nodeName3 = value;
        }
        public int GetNodeId3()
        {
            return nodeId3;
        }
        public void SetNodeId3(int value)
        {
            nodeId3 = value;
        }
        public string GetNodeName4()
        {
            return nodeName4;
        }
        public void SetNodeName4(string value)
        {
            nodeName4 = value;
        }
        public int GetNodeId4()
        {
            return nodeId4;
        }
        public void SetNodeId4(int value)
        {
            nodeId4 = value;
        }
        public string GetNodeName5()
        {
            return nodeName5;
        }
        public void SetNodeName5(string value)
        {
            nodeName5 = value;
        }
        public int GetNodeId5()
        {
            return nodeId5;
        }
        public void SetNodeId5(int value)
        {
            nodeId5 = value;
        }
        public string GetNodeName6()
        {
            return nodeName6;
        }
        public void SetNodeName6(string value)
        {
            nodeName6 = value;
        }
        public int GetNodeId6()
        {
            return nodeId6;
        }
        public void SetNodeId6(int value)
        {
            nodeId6 = value;
        }
        public string GetNodeName7()
        {
            return nodeName7;
        }
        public void SetNodeName7(string value)
        {
            nodeName7 = value;
        }
        public int GetNodeId7()
        {
            return nodeId7;
        }
        public void SetNodeId7(int value)
        {
            nodeId7 = value;
        }
        public string GetNodeName8()
        {
            return nodeName8;
        }
        public void SetNodeName8(string value)
        {
            nodeName8 = value;
        }
        public int GetNodeId8()
        {
            return nodeId8;
        }
        public void SetNodeId8(int value)
        {
            nodeId8 = value;
        }
        public string GetNodeName9()
        {
            return nodeName9;
        }
        public void SetNodeName9(string value)
        {
            nodeName9 = value;
        }
        public int GetNodeId9()
        {
            return nodeId9;
        }
        public void SetNodeId9(int value)
        {
            nodeId9 = value;
        }
        public string GetNodeName10()
        {
            return nodeName10;
        }
        public void SetNodeName10(string value)
        {
            nodeName10 = value;
        }
        public int GetNodeId10()
        {
            return nodeId10;
        }
        public void SetNodeId10(int value)
        {
            nodeId10 = value;
        }
        public string GetNodeName11()
        {
            return nodeName11;
        }
        public void SetNodeName11(string value)
        {
            nodeName11 = value;
        }
        public int GetNodeId11()
        {
            return nodeId11;
        }
        public void SetNodeId11(int value)
        {
            nodeId11 = value;
        }
        public string GetNodeName12()
        {
            return nodeName12;
        }
        public void SetNodeName12(string value)
        {
            nodeName12 = value;
        }
        public int GetNodeId12()
        {
            return nodeId12;
        }
        public void SetNodeId12(int value)
        {
            nodeId12 = value;
        }
        public string GetNodeName13()
        {
            return nodeName13;
        }
        public void SetNodeName13(string value)
        {
            nodeName13 = value;
        }
        public int GetNodeId13()
        {
            return nodeId13;
        }
        public void SetNodeId13(int value)
        {
            nodeId13 = value;
        }
        public string GetNodeName14()
        {
            return nodeName14;
        }
        public void SetNodeName14(string value)
        {
            nodeName14 = value;
        }
        public int GetNodeId14()
        {
            return nodeId14;
        }
        public void SetNodeId14(int value)
        {
            nodeId14 = value;
        }
        public string GetNodeName15()
        {
            return nodeName15;
        }
        public void SetNodeName15(string value)
        {
            nodeName15 = value;
        }
        public int GetNodeId15()
        {
            return nodeId15;
        }
        public void SetNodeId15(int value)
        {
            nodeId15 = value;
        }
        public string GetNodeName16()
        {
            return nodeName16;
        }
        public void SetNodeName16(string value)
        {
            nodeName16 = value;
        }
        public int GetNodeId16()
        {
            return nodeId16;
        }
        public void SetNodeId16(int value)
        {
            nodeId16 = value;
        }
        public string GetNodeName17()
        {
            return nodeName17;
        }
        public void SetNodeName17(string value)
        {
            nodeName17 = value;
        }
        public int GetNodeId17()
        {
            return nodeId17;
        }
        public void SetNodeId17(int value)
        {
            nodeId17 = value;
        }
        public string GetNodeName18()
        {
            return nodeName18;
        }
        public void SetNodeName18(string value)
        {
            nodeName18 = value;
        }
        public int GetNodeId18()
        {
            return nodeId18;
        }
        public void SetNodeId18(int value)
        {
            nodeId18 = value;
        }
        public string GetNodeName19()
        {
            return nodeName19;
        }
        public void SetNodeName19(string value)
        {
            nodeName19 = value;
        }
        public int GetNodeId19()
        {
            return nodeId19;
        }
        public void SetNodeId19(int value)
        {
            nodeId19 = value;
        }
        public string GetNodeName20()
        {
            return nodeName20;
        }
        public void SetNodeName20(string value)
        {
            nodeName20 = value;
        }
        public int GetNodeId20()
        {
            return nodeId20;
        }
        public void SetNodeId20(int value)
        {
            nodeId20 = value;
        }
        public string GetNodeName21()
        {
            return nodeName21;
        }
        public void SetNodeName21(string value)
        {
            nodeName21 = value;
        }
        public int GetNodeId21()
        {
            return nodeId21;
        }
        public void SetNodeId21(int value)
        {
            nodeId21 = value;
        }
        public string GetNodeName22()
        {
            return nodeName22;
        }
        public void SetNodeName22(string value)
        {
            nodeName22 = value;
        }
        public int GetNodeId22()
        {
            return nodeId22;
        }
        public void SetNodeId22(int value)
        {
            nodeId22 = value;
        }
        public string GetNodeName23()
        {
            return nodeName23;
        }
        public void SetNodeName23(string value)
        {
            nodeName23 = value;
        }
        public int GetNodeId23()
        {
            return nodeId23;
        }
        public void SetNodeId23(int value)
        {
            nodeId23 = value;
        }
        public string GetNodeName24()
        {
            return nodeName24;
        }
        public void SetNodeName24(string value)
        {
            nodeName24 = value;
        }
        public int GetNodeId24()
        {
            return nodeId24;
        }
        public void SetNodeId24(int value)
        {
            nodeId24 = value;
        }
        public string GetNodeName25()
        {
            return nodeName25;
        }
        public void SetNodeName25(string value)
        {
            nodeName25 = value;
        }
        public int GetNodeId25()
        {
            return nodeId25;
        }
        public void SetNodeId25(int value)
        {
            nodeId25 = value;
        }
        public IEnumerable<FamilyInstance> GetFamilyInstances()
        {
            return familyInstances;
        }
        public void SetFamilyInstances(IEnumerable<FamilyInstance> value)
        {
            familyInstances = value;
        }
        public List<int> GetIdsA()
        {
            return idsA;
        }
        public void SetIdsA(List<int> value)
        {
            idsA = value;
        }
        public List<int> GetIdsB()
        {
            return idsB;
        }
        public void SetIdsB(List<int> value)
        {
            idsB = value;
        }
        public List<int> GetIdsC()
        {
            return idsC;
        }
        public void SetIdsC(List<int> value)
        {
            idsC = value;
        }
        public WorksetTable GetWorksetTable()
        {
            return worksetTable;
        }
        public void SetWorksetTable(WorksetTable value)
        {
            worksetTable = value;
        }
        /// <summary>
        /// Links a node into the tree and registers it. A node whose Id is already in the table is
        /// ignored without error, so the first node with a given id wins.
        /// </summary>
        public void AddNode(ElemNode node)
        {
            if (!GetAllNodes().ContainsKey(node.Id))
            {
                // A ParentId of -2 marks a node with no parent, which only the root uses; any
                // other ParentId must already be a key in the table, or the indexer throws
                // KeyNotFoundException.
                if (node.ParentId != -2)
                {
                    ElemNode parent = GetAllNodes()[node.ParentId];
                    node._parent = parent;
                    // A node takes the parent's IsModel flag unless the parent's Type equals the
                    // value given to the root in AddRootNodes. This means children of the root
                    // keep their own flag, while nodes further down copy it from their category.
                    // For example, a group under a category built with isModel true becomes a
                    // model node.
                    if (parent.Type != a.af.퐴퐍())
                    {
                        node.IsModel = parent.IsModel;
                    }
                    // The parent's Children collection must already exist; the root gets one in
                    // AddRootNodes, and other nodes get whatever ElemNode supplies.
                    parent.Children.Add(node);
                }
                // Registration happens after the parent link, so a node is never in the table
                // without its parent set.
                GetAllNodes()[node.Id] = node;
            }
        }
        /// <summary>
        /// Builds the root, fixed category nodes and one group. It must run before AddGroupNodes and AddViewGroupNodes,
        /// which read the ids stored here.
        /// </summary>
        public static void AddRootNodes(Document doc, DocTree tree)
        {
            // Uses the document title as the root label by default; for a project document, a
            // non-empty building name from the project information replaces it.
            string rootName = doc.Title;
            if (!doc.IsFamilyDocument)
            {
                // First throws InvalidOperationException if the collector finds no ProjectInfo
                // element.
                var pInfo = new FilteredElementCollector(doc).OfClass(typeof(ProjectInfo)).Cast<ProjectInfo>().First();
                if (pInfo.BuildingName.Length > 0)
                {
                    rootName = pInfo.BuildingName;
                }
            }
            // The root uses the fixed Id -1, which AddCategoryNode uses as the ParentId for every
            // category node, and the ParentId -2 so that AddNode attaches it to nothing.
            ElemNode rootNode = new ElemNode
            {
                Id = -1,
                Name = rootName,
                Type = a.af.퐴퐍(),
                ParentId = -2,
                IsExpanded = true,
                Count = 1,
                Children = new ObservableCollection<ElemNode>()
            };
            tree.GetRootNodes().Add(rootNode);
            tree.AddNode(rootNode);
            // Revit categories are loaded only into an empty table, so after Clear they are read
            // again. Dictionary.Add throws ArgumentException if two categories share a name.
            if (tree.GetCategoryIds().Count == 0)
            {
                foreach (Category category in doc.Settings.Categories)
                {
                    tree.GetCategoryIds().Add(category.Name, category.Id.IntegerValue);
                }
            }
            // Each fixed category name is stored before its node is built, and the returned node
            // id is stored beside it so later steps can find the node by either value.
            tree.SetNodeName7(a.af.푝퐜());
            tree.SetNodeId7(AddCategoryNode(tree.GetNodeName7(), tree, true).Id);
            tree.SetNodeName14(a.af.퐴폻());
            tree.SetNodeId14(AddCategoryNode(tree.GetNodeName14(), tree, true).Id);
            tree.SetNodeName15(a.af.푝퐭());
            // Pairs 15 and 24 are built with isModel false; the other fixed categories are built
            // with true.
            tree.SetNodeId15(AddCategoryNode(tree.GetNodeName15(), tree, false).Id);
            tree.SetNodeName16(a.af.푝퐞());
            tree.SetNodeId16(AddCategoryNode(tree.GetNodeName16(), tree, true).Id);
            tree.SetNodeName17(a.af.푝퐒());
            tree.SetNodeId17(AddCategoryNode(tree.GetNodeName17(), tree, true).Id);
            tree.SetNodeName24(a.af.푝푐());
            tree.SetNodeId24(AddCategoryNode(tree.GetNodeName24(), tree, false).Id);
            // Pair 25 uses the same name as pair 24, so a group with the category's own name is
            // hung under the category. The call reads the category name from pair 24, which was
            // stored just above.
            tree.SetNodeName25(a.af.푝푐());
            tree.SetNodeId25(AddGroupNode(tree.GetNodeName24(), tree.GetNodeName25(), tree));
        }
        /// <summary>
        /// Creates a category node directly under the root (ParentId -1), so AddRootNodes must have
        /// added the root first.
        /// </summary>
        static ElemNode AddCategoryNode(string name, DocTree tree, bool isModel)
        {
            // The id is the hash of the name placed between two fixed strings, multiplied by
            // App.퐽. The product wraps on overflow in C#'s default unchecked context. Ids stay the
            // same between runs only while string.GetHashCode gives the same value for the same
            // text.
            int id = (a.af.푉() + name + a.af.푚()).GetHashCode() * App.퐽;
            ElemNode node = new ElemNode
            {
                Id = id,
                Name = name,
                Type = a.af.푁(),
                ParentId = -1,
                IsModel = isModel
            };
            tree.AddNode(node);
            // Indexer assignment, not Add, so a name that was already present, such as a Revit
            // category name loaded in AddRootNodes, is switched to the hashed node id without an
            // exception.
            tree.GetCategoryNodes()[id] = node;
            tree.GetCategoryIds()[name] = id;
            return node;
        }
        /// <summary>
        /// Each branch adds two groups under one category, but only if that category name is in
        /// categoryIds. The names can come from the document's categories or from AddRootNodes, so
        /// this must run after AddRootNodes.
        /// </summary>
        public static void AddGroupNodes(DocTree tree)
        {
            if (tree.GetCategoryIds().ContainsKey(a.af.푄()))
            {
                tree.SetNodeName18(a.af.푝푭());
                tree.SetNodeId18(AddGroupNode(a.af.푄(), tree.GetNodeName18(), tree));
                tree.SetNodeName21(a.af.푝푬());
                tree.SetNodeId21(AddGroupNode(a.af.푄(), tree.GetNodeName21(), tree));
            }
            // This key is the name that AddRootNodes stores in pair 7, so once AddRootNodes has
            // run this branch always runs, and its groups hang under that fixed category node.
            if (tree.GetCategoryIds().ContainsKey(a.af.푝퐜()))
            {
                tree.SetNodeName8(a.af.푝퐆());
                tree.SetNodeId8(AddGroupNode(tree.GetNodeName7(), tree.GetNodeName8(), tree));
                tree.SetNodeName9(a.af.푝폻());
                tree.SetNodeId9(AddGroupNode(tree.GetNodeName7(), tree.GetNodeName9(), tree));
            }
            // For names found only among the document's categories, the table value is still a
            // Revit category id with no node. The first AddGroupNode call then creates the
            // category node, and the second call finds it.
            if (tree.GetCategoryIds().ContainsKey(a.af.폸()))
            {
                tree.SetNodeName4(a.af.푝퐽());
                tree.SetNodeId4(AddGroupNode(a.af.폸(), tree.GetNodeName4(), tree));
                tree.SetNodeName1(a.af.푝푎());
                tree.SetNodeId1(AddGroupNode(a.af.폸(), tree.GetNodeName1(), tree));
            }
            if (tree.GetCategoryIds().ContainsKey(a.af.퐍()))
            {
                tree.SetNodeName5(a.af.푝푟());
                tree.SetNodeId5(AddGroupNode(a.af.퐍(), tree.GetNodeName5(), tree));
                tree.SetNodeName2(a.af.푝퐈());
                tree.SetNodeId2(AddGroupNode(a.af.퐍(), tree.GetNodeName2(), tree));
            }
            if (tree.GetCategoryIds().ContainsKey(a.af.푇()))
            {
                tree.SetNodeName6(a.af.푝퐠());
                tree.SetNodeId6(AddGroupNode(a.af.푇(), tree.GetNodeName6(), tree));
                tree.SetNodeName3(a.af.푝퐉());
                tree.SetNodeId3(AddGroupNode(a.af.푇(), tree.GetNodeName3(), tree));
            }
        }
        /// <summary>
        /// Returns the new group's id and records the node in the group tables. The group's
        /// ParentId comes from the category name table.
        /// </summary>
        static int AddGroupNode(string categoryName, string groupName, DocTree tree)
        {
            int categoryId = tree.GetCategoryIds()[categoryName];
            // The id hashes the category id written as text followed by the group name. For
            // example, category id 5 and group name G hash the string 5G. The same group name
            // under a different category therefore gets a different id.
            int id = (categoryId + groupName).GetHashCode() * App.퐽;
            ElemNode node = new ElemNode
            {
                Id = id,
                Name = groupName,
                Type = a.af.퐟(),
                ParentId = categoryId
            };
            ElemNode categoryNode = null;
            // If the category id is missing from the node table, a category node is created here,
            // and the group node is hung under its id.
            tree.GetAllNodes().TryGetValue(categoryId, out categoryNode);
            // If the table held only a Revit category id, a category node is created here. That
            // also rewrites categoryIds for the name, so the next group for the same category
            // finds the new node directly.
            if (categoryNode == null)
            {
                categoryNode = AddCategoryNode(categoryName, tree, false);
                // Only the ParentId moves to the new category node; the group Id stays hashed from
                // the Revit category id read above.
                node.ParentId = categoryNode.Id;
            }
            // The group must be added after its category exists, because AddNode looks up the
            // parent by id.
            tree.AddNode(node);
            // These tables are filled even if AddNode skipped the node because its id was already
            // taken.
            tree.GetGroupNodes()[id] = node;
            tree.GetGroupIds()[groupName] = id;
            return id;
        }
        /// <summary>
        /// Adds sub-groups under groups whose names were set by AddGroupNodes. A null group name means that
        /// group was never created, so the branch is skipped.
        /// </summary>
        public static void AddViewGroupNodes(DocTree tree)
        {
            // Pairs 18 and 21 both get sub-groups with the same two names, so subGroupIds ends up
            // holding the ids from the pair 21 branch. The id fields 19, 20, 22 and 23 keep all
            // four ids.
            if (tree.GetNodeName18() != null)
            {
                tree.SetNodeName19(a.af.푝퐫());
                tree.SetNodeId19(AddSubGroupNode(tree.GetNodeName18(), tree.GetNodeName19(), tree));
                tree.SetNodeName20(a.af.푝푢());
                tree.SetNodeId20(AddSubGroupNode(tree.GetNodeName18(), tree.GetNodeName20(), tree));
            }
            if (tree.GetNodeName21() != null)
            {
                tree.SetNodeName22(a.af.푝퐫());
                tree.SetNodeId22(AddSubGroupNode(tree.GetNodeName21(), tree.GetNodeName22(), tree));
                tree.SetNodeName23(a.af.푝푢());
                tree.SetNodeId23(AddSubGroupNode(tree.GetNodeName21(), tree.GetNodeName23(), tree));
            }
            // Groups 8 and 9 each get their own two sub-groups.
            if (tree.GetNodeName8() != null)
            {
                tree.SetNodeName10(a.af.푝푦());
                tree.SetNodeId10(AddSubGroupNode(tree.GetNodeName8(), tree.GetNodeName10(), tree));
                tree.SetNodeName12(a.af.푝퐣());
                tree.SetNodeId12(AddSubGroupNode(tree.GetNodeName8(), tree.GetNodeName12(), tree));
            }
            if (tree.GetNodeName9() != null)
            {
                tree.SetNodeName11(a.af.푝푓());
                tree.SetNodeId11(AddSubGroupNode(tree.GetNodeName9(), tree.GetNodeName11(), tree));
                tree.SetNodeName13(a.af.푝퐋());
                tree.SetNodeId13(AddSubGroupNode(tree.GetNodeName9(), tree.GetNodeName13(), tree));
            }
        }
        /// <summary>
        /// Builds a sub-group under the group whose name is given and returns its id. The parent is
        /// found by name, so if two groups share a name, the one registered last receives the
        /// sub-group.
        /// </summary>
        static int AddSubGroupNode(string groupName, string subGroupName, DocTree tree)
        {
            // The parent group name must already be in the group name table, so this must run
            // after AddGroupNodes has created the groups.
            int groupId = tree.GetGroupIds()[groupName];
            // Hashed the same way as group ids: the parent group id as text followed by the
            // sub-group name, multiplied by App.퐽.
            int id = (groupId + subGroupName).GetHashCode() * App.퐽;
            ElemNode node = new ElemNode
            {
                Id = id,
                Name = subGroupName,
                Type = a.af.퐔(),
                ParentId = groupId
            };
            // The parent group is already in allNodes, so AddNode links this node to it and copies
            // the group's IsModel flag.
            tree.AddNode(node);
            tree.GetSubGroupNodes()[id] = node;
            tree.GetSubGroupIds()[subGroupName] = id;
            return id;
        }
        /// <summary>
        /// Empties the node tree, the name tables and the id lists, and drops the family instances
        /// and workset table so the tree can be rebuilt. The per-level node dictionaries, the item
        /// collections, the view models and the numbered name and id fields keep their values; a
        /// rebuild writes the per-level dictionaries with indexer assignment, so entries with the
        /// same id are overwritten.
        /// </summary>
        public static void Clear(DocTree tree)
        {
            tree.GetRootNodes().Clear();
            tree.GetAllNodes().Clear();
            // Emptying categoryIds makes the next AddRootNodes reload the document's categories.
            tree.GetCategoryIds().Clear();
            tree.GetGroupIds().Clear();
            tree.GetSubGroupIds().Clear();
            tree.GetIdsA().Clear();
            tree.GetIdsA().Clear();
            tree.GetIdsB().Clear();
            tree.GetIdsC().Clear();
            tree.SetFamilyInstances(null);
            tree.SetWorksetTable(null);
        }
        /// <summary>
        /// Returns true if the id matches any phase, level or design option item. All three
        /// collections must have been set first, since a null collection makes the Select call
        /// throw. Each check scans its collection in order and stops at the first match.
        /// </summary>
        public bool ContainsSettingId(int id)
        {
            return this.GetPhaseItems().Select(new Func<PhaseItem, int>(_ => _.Id)).Contains(id) || 
                this.GetLevelItems().Select(new Func<LevelItem, int>(_ => _.Id)).Contains(id) ||
                this.GetDesignOptionItems().Select(new Func<DesignOptionItem, int>(_ => _.Id)).Contains(id);
        }
        /// <summary>
        /// The node containers, name tables and id lists below are created with the instance, so
        /// the builder methods can use them without a null check. Only the settings collections,
        /// view models, family instances and workset table start as null.
        /// </summary>
        ObservableCollection<ElemNode> rootNodes = new ObservableCollection<ElemNode>();
        Dictionary<int, ElemNode> allNodes = new Dictionary<int, ElemNode>();
        Dictionary<int, ElemNode> nodeLookupA = new Dictionary<int, ElemNode>();
        Dictionary<int, ElemNode> subGroupNodes = new Dictionary<int, ElemNode>();
        Dictionary<int, ElemNode> groupNodes = new Dictionary<int, ElemNode>();
        Dictionary<int, ElemNode> categoryNodes = new Dictionary<int, ElemNode>();
        Dictionary<int, ElemNode> nodeLookupB = new Dictionary<int, ElemNode>();
        Dictionary<int, ElemNode> nodeLookupC = new Dictionary<int, ElemNode>();
        public List<ElementId> 푝퐖 = new List<ElementId>();
        /// <summary>
        /// Name-to-id tables used to find parents by name while building: categories in
        /// AddGroupNode and groups in AddSubGroupNode.
        /// </summary>
        Dictionary<string, int> categoryIds = new Dictionary<string, int>();
        Dictionary<string, int> groupIds = new Dictionary<string, int>();
        Dictionary<string, int> subGroupIds = new Dictionary<string, int>();
        List<int> idsA = new List<int>();
        List<int> idsB = new List<int>();
        List<int> idsC = new List<int>();
        ObservableCollection<PhaseItem> phaseItems;
        PhaseViewModel phaseViewModel;
        ObservableCollection<LevelItem> levelItems;
        LevelViewModel levelViewModel;
        ObservableCollection<FilterItem> filterItems;
        FilterViewModel filterViewModel;
        ObservableCollection<WorksetItem> worksetItems;
        WorksetViewModel worksetViewModel;
        ObservableCollection<DesignOptionItem> designOptionItems;
        DesignOptionViewModel designOptionViewModel;
        ObservableCollection<CreatorItem> creatorItems;
        CreatorViewModel creatorViewModel;
        ObservableCollection<EditorItem> editorItems;
        EditorViewModel editorViewModel;
        string nodeName1;
        int nodeId1;
        string nodeName2;
        int nodeId2;
        string nodeName3;
        int nodeId3;
        string nodeName4;
        int nodeId4;
        string nodeName5;
        int nodeId5;
        string nodeName6;
        int nodeId6;
        string nodeName7;
        int nodeId7;
        string nodeName8;
        int nodeId8;
        string nodeName9;
        int nodeId9;
        string nodeName10;
        int nodeId10;
        string nodeName11;
        int nodeId11;
        string nodeName12;
        int nodeId12;
        string nodeName13;
        int nodeId13;
        string nodeName14;
        int nodeId14;
        string nodeName15;
        int nodeId15;
        string nodeName16;
        int nodeId16;
        string nodeName17;
        int nodeId17;
        string nodeName18;
        int nodeId18;
        string nodeName19;
        int nodeId19;
        string nodeName20;
        int nodeId20;
        string nodeName21;
        int nodeId21;
        string nodeName22;
        int nodeId22;
        string nodeName23;
        int nodeId23;
        string nodeName24;
        int nodeId24;
        string nodeName25;
        int nodeId25;
        /// <summary>
        /// Both are set to null by Clear, so callers must handle null after a reset.
        /// </summary>
        IEnumerable<FamilyInstance> familyInstances;
        WorksetTable worksetTable;
        public bool 푝푤;
    }
}
