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
    /// Cache for the browser tree of one document. It holds the node tree and its id lookups, the
    /// named category, group and sub-group slots, and the item lists and view models for phases,
    /// levels, filters, worksets, design options, creators and editors.
    /// </summary>
    public class DocTree
    {
        public ObservableCollection<PhaseItem> 퐱()
        {
            return phaseItems;
        }
        public void 퐱(ObservableCollection<PhaseItem> d)
        {
            phaseItems = d;
        }
        public PhaseViewModel 퐴()
        {
            return phaseViewModel;
        }
        public void 퐱(PhaseViewModel d)
        {
            phaseViewModel = d;
        }
        public ObservableCollection<LevelItem> 푝()
        {
            return levelItems;
        }
        public void 퐱(ObservableCollection<LevelItem> d)
        {
            levelItems = d;
        }
        public LevelViewModel 퐩()
        {
            return levelViewModel;
        }
        public void 퐱(LevelViewModel d)
        {
            levelViewModel = d;
        }
        public ObservableCollection<FilterItem> 퐵()
        {
            return filterItems;
        }
        public void 퐱(ObservableCollection<FilterItem> d)
        {
            filterItems = d;
        }
        public FilterViewModel 푧()
        {
            return filterViewModel;
        }
        public void 퐱(FilterViewModel d)
        {
            filterViewModel = d;
        }
        public ObservableCollection<WorksetItem> 푔()
        {
            return worksetItems;
        }
        public void 퐱(ObservableCollection<WorksetItem> d)
        {
            worksetItems = d;
        }
        public WorksetViewModel 푂()
        {
            return worksetViewModel;
        }
        public void 퐱(WorksetViewModel d)
        {
            worksetViewModel = d;
        }
        public ObservableCollection<DesignOptionItem> 퐕()
        {
            return designOptionItems;
        }
        public void 퐱(ObservableCollection<DesignOptionItem> d)
        {
            designOptionItems = d;
        }
        public DesignOptionViewModel 푥()
        {
            return designOptionViewModel;
        }
        public void 퐱(DesignOptionViewModel d)
        {
            designOptionViewModel = d;
        }
        public ObservableCollection<CreatorItem> 퐑()
        {
            return creatorItems;
        }
        public void 퐱(ObservableCollection<CreatorItem> d)
        {
            creatorItems = d;
        }
        public CreatorViewModel 푙()
        {
            return creatorViewModel;
        }
        public void 퐱(CreatorViewModel d)
        {
            creatorViewModel = d;
        }
        public ObservableCollection<EditorItem> 푩()
        {
            return editorItems;
        }
        public void 퐱(ObservableCollection<EditorItem> d)
        {
            editorItems = d;
        }
        public EditorViewModel 폿()
        {
            return editorViewModel;
        }
        public void 퐱(EditorViewModel d)
        {
            editorViewModel = d;
        }
        public ObservableCollection<ElemNode> 퐘()
        {
            return rootNodes;
        }
        public void 퐱(ObservableCollection<ElemNode> d)
        {
            rootNodes = d;
        }
        public Dictionary<int, ElemNode> 폾()
        {
            return allNodes;
        }
        public void 퐱(Dictionary<int, ElemNode> d)
        {
            allNodes = d;
        }
        public Dictionary<int, ElemNode> 푃()
        {
            return nodeLookupA;
        }
        public void 퐴(Dictionary<int, ElemNode> d)
        {
            nodeLookupA = d;
        }
        public Dictionary<int, ElemNode> 퐻()
        {
            return subGroupNodes;
        }
        public void 푝(Dictionary<int, ElemNode> d)
        {
            subGroupNodes = d;
        }
        public Dictionary<int, ElemNode> ax()
        {
            return groupNodes;
        }
        public void 퐩(Dictionary<int, ElemNode> d)
        {
            groupNodes = d;
        }
        public Dictionary<int, ElemNode> 퐲()
        {
            return categoryNodes;
        }
        public void 퐵(Dictionary<int, ElemNode> d)
        {
            categoryNodes = d;
        }
        public Dictionary<int, ElemNode> 퐌()
        {
            return nodeLookupB;
        }
        public void 푧(Dictionary<int, ElemNode> d)
        {
            nodeLookupB = d;
        }
        public Dictionary<int, ElemNode> 퐖()
        {
            return nodeLookupC;
        }
        public void 푔(Dictionary<int, ElemNode> d)
        {
            nodeLookupC = d;
        }
        public Dictionary<string, int> 퐳()
        {
            return categoryIds;
        }
        public void 퐱(Dictionary<string, int> d)
        {
            categoryIds = d;
        }
        public Dictionary<string, int> 퐢()
        {
            return groupIds;
        }
        public void 퐴(Dictionary<string, int> d)
        {
            groupIds = d;
        }
        public Dictionary<string, int> 푌()
        {
            return subGroupIds;
        }
        public void 푝(Dictionary<string, int> d)
        {
            subGroupIds = d;
        }
        public string 퐯()
        {
            return nodeName1;
        }
        public void 퐱(string d)
        {
            nodeName1 = d;
        }
        public int 퐄()
        {
            return nodeId1;
        }
        public void 퐱(int d)
        {
            nodeId1 = d;
        }
        public string 푆()
        {
            return nodeName2;
        }
        public void 퐴(string d)
        {
            nodeName2 = d;
        }
        public int 푗()
        {
            return nodeId2;
        }
        public void 퐴(int d)
        {
            nodeId2 = d;
        }
        public string 폵()
        {
            return nodeName3;
        }
        public void 푝(string d)
        {
            nodeName3 = d;
        }
        public int 푊()
        {
            return nodeId3;
        }
        public void 푝(int d)
        {
            nodeId3 = d;
        }
        public string 퐹()
        {
            return nodeName4;
        }
        public void 퐩(string d)
        {
            nodeName4 = d;
        }
        public int 푀()
        {
            return nodeId4;
        }
        public void 퐩(int d)
        {
            nodeId4 = d;
        }
        public string 퐦()
        {
            return nodeName5;
        }
        public void 퐵(string d)
        {
            nodeName5 = d;
        }
        public int 푞()
        {
            return nodeId5;
        }
        public void 퐵(int d)
        {
            nodeId5 = d;
        }
        public string 푄()
        {
            return nodeName6;
        }
        public void 푧(string d)
        {
            nodeName6 = d;
        }
        public int 푁()
        {
            return nodeId6;
        }
        public void 푧(int d)
        {
            nodeId6 = d;
        }
        public string 푉()
        {
            return nodeName7;
        }
        public void 푔(string d)
        {
            nodeName7 = d;
        }
        public int 푚()
        {
            return nodeId7;
        }
        public void 푔(int d)
        {
            nodeId7 = d;
        }
        public string 퐁()
        {
            return nodeName8;
        }
        public void 푂(string d)
        {
            nodeName8 = d;
        }
        public int 푖()
        {
            return nodeId8;
        }
        public void 푂(int d)
        {
            nodeId8 = d;
        }
        public string 푡()
        {
            return nodeName9;
        }
        public void 퐕(string d)
        {
            nodeName9 = d;
        }
        public int 퐙()
        {
            return nodeId9;
        }
        public void 퐕(int d)
        {
            nodeId9 = d;
        }
        public string 폰()
        {
            return nodeName10;
        }
        public void 푥(string d)
        {
            nodeName10 = d;
        }
        public int 푕()
        {
            return nodeId10;
        }
        public void 푥(int d)
        {
            nodeId10 = d;
        }
        public string 폯()
        {
            return nodeName11;
        }
        public void 퐑(string d)
        {
            nodeName11 = d;
        }
        public int 퐐()
        {
            return nodeId11;
        }
        public void 퐑(int d)
        {
            nodeId11 = d;
        }
        public string 푫()
        {
            return nodeName12;
        }
        public void 푙(string d)
        {
            nodeName12 = d;
        }
        public int 폴()
        {
            return nodeId12;
        }
        public void 푙(int d)
        {
            nodeId12 = d;
        }
        public string 퐨()
        {
            return nodeName13;
        }
        public void 푩(string d)
        {
            nodeName13 = d;
        }
        public int 푪()
        {
            return nodeId13;
        }
        public void 푩(int d)
        {
            nodeId13 = d;
        }
        public string 퐀()
        {
            return nodeName14;
        }
        public void 폿(string d)
        {
            nodeName14 = d;
        }
        public int 퐾()
        {
            return nodeId14;
        }
        public void 폿(int d)
        {
            nodeId14 = d;
        }
        public string 푏()
        {
            return nodeName15;
        }
        public void 퐘(string d)
        {
            nodeName15 = d;
        }
        public int 푅()
        {
            return nodeId15;
        }
        public void 퐘(int d)
        {
            nodeId15 = d;
        }
        public string 퐇()
        {
            return nodeName16;
        }
        public void 폾(string d)
        {
            nodeName16 = d;
        }
        public int 퐚()
        {
            return nodeId16;
        }
        public void 폾(int d)
        {
            nodeId16 = d;
        }
        public string 퐂()
        {
            return nodeName17;
        }
        public void 푃(string d)
        {
            nodeName17 = d;
        }
        public int 퐜()
        {
            return nodeId17;
        }
        public void 푃(int d)
        {
            nodeId17 = d;
        }
        public string 퐭()
        {
            return nodeName18;
        }
        public void 퐻(string d)
        {
            nodeName18 = d;
        }
        public int 퐞()
        {
            return nodeId18;
        }
        public void 퐻(int d)
        {
            nodeId18 = d;
        }
        public string 퐒()
        {
            return nodeName19;
        }
        public void ax(string d)
        {
            nodeName19 = d;
        }
        public int 푐()
        {
            return nodeId19;
        }
        public void ax(int d)
        {
            nodeId19 = d;
        }
        public string 푭()
        {
            return nodeName20;
        }
        public void 퐲(string d)
        {
            nodeName20 = d;
        }
        public int 푬()
        {
            return nodeId20;
        }
        public void 퐲(int d)
        {
            nodeId20 = d;
        }
        public string 퐆()
        {
            return nodeName21;
        }
        public void 퐌(string d)
        {
            nodeName21 = d;
        }
        public int 폻()
        {
            return nodeId21;
        }
        public void 퐌(int d)
        {
            nodeId21 = d;
        }
        public string 퐽()
        {
            return nodeName22;
        }
        public void 퐖(string d)
        {
            nodeName22 = d;
        }
        public int 푎()
        {
            return nodeId22;
        }
        public void 퐖(int d)
        {
            nodeId22 = d;
        }
        public string 푟()
        {
            return nodeName23;
        }
        public void 퐳(string d)
        {
            nodeName23 = d;
        }
        public int 퐈()
        {
            return nodeId23;
        }
        public void 퐳(int d)
        {
            nodeId23 = d;
        }
        public string 퐠()
        {
            return nodeName24;
        }
        public void 퐢(string d)
        {
            nodeName24 = d;
        }
        public int 퐉()
        {
            return nodeId24;
        }
        public void 퐢(int d)
        {
            nodeId24 = d;
        }
        public string 퐫()
        {
            return nodeName25;
        }
        public void 푌(string d)
        {
            nodeName25 = d;
        }
        public int 푢()
        {
            return nodeId25;
        }
        public void 푌(int d)
        {
            nodeId25 = d;
        }
        public IEnumerable<FamilyInstance> 푦()
        {
            return familyInstances;
        }
        public void 퐱(IEnumerable<FamilyInstance> d)
        {
            familyInstances = d;
        }
        public List<int> 퐣()
        {
            return idsA;
        }
        public void 퐱(List<int> d)
        {
            idsA = d;
        }
        public List<int> 푓()
        {
            return idsB;
        }
        public void 퐴(List<int> d)
        {
            idsB = d;
        }
        public List<int> 퐋()
        {
            return idsC;
        }
        public void 푝(List<int> d)
        {
            idsC = d;
        }
        public WorksetTable 퐧()
        {
            return worksetTable;
        }
        public void 퐱(WorksetTable d)
        {
            worksetTable = d;
        }
        public void 퐱(ElemNode d)
        {
            // A node whose id is already present is ignored entirely: it is not linked to a parent
            // and does not replace the stored node, so a hash collision between two names silently
            // drops the second node.
            if (!폾().ContainsKey(d.Id))
            {
                // A ParentId of -2 marks the project root, which has no parent and is only added
                // to the table.
                if (d.ParentId != -2)
                {
                    // A parent id that is not yet in the table throws KeyNotFoundException, so
                    // parents must always be added before their children.
                    ElemNode parent = 폾()[d.ParentId];
                    d._parent = parent;
                    // Children of the root keep their own IsModel flag; deeper nodes inherit it
                    // from their parent, so a group under a model category becomes a model node
                    // too.
                    if (parent.Type != a.af.퐴퐍())
                    {
                        d.IsModel = parent.IsModel;
                    }
                    parent.Children.Add(d);
                }
                폾()[d.Id] = d;
            }
        }
        /// <summary>
        /// Builds the root, fixed category nodes and one group. It must run before 퐱(DocTree) and 퐴(DocTree),
        /// which read the ids stored here.
        /// </summary>
        public static void 퐱(Document d, DocTree e)
        {
            string nam = d.Title;
            // Family documents have no project information, so they keep the document title as the
            // root name.
            if (!d.IsFamilyDocument)
            {
                // First() throws if no ProjectInfo element exists. An empty BuildingName falls
                // back to the title.
                var pInfo = new FilteredElementCollector(d).OfClass(typeof(ProjectInfo)).Cast<ProjectInfo>().First();
                if (pInfo.BuildingName.Length > 0)
                {
                    nam = pInfo.BuildingName;
                }
            }
            ElemNode item1 = new ElemNode
            {
                Id = -1,
                Name = nam,
                Type = a.af.퐴퐍(),
                ParentId = -2,
                IsExpanded = true,
                Count = 1,
                Children = new ObservableCollection<ElemNode>()
            };
            // The root is added to the visible root list and to the node table. It must be in the
            // table before any category, because categories use ParentId -1.
            e.퐘().Add(item1);
            e.퐱(item1);
            // The category table is filled from the document only when empty, so later calls keep
            // the cached names. Add throws on a duplicate category name.
            if (e.퐳().Count == 0)
            {
                foreach (Category item in d.Settings.Categories)
                {
                    e.퐳().Add(item.Name, item.Id.IntegerValue);
                }
            }
            // Each setter pair stores a name and then the id of the node created for it. The id
            // step reads the name through the getter, so the order matters.
            e.푔(a.af.푝퐜());
            e.푔(AddCategoryNode(e.푉(), e, true).Id);
            e.폿(a.af.퐴폻());
            e.폿(AddCategoryNode(e.퐀(), e, true).Id);
            e.퐘(a.af.푝퐭());
            e.퐘(AddCategoryNode(e.푏(), e, false).Id);
            e.폾(a.af.푝퐞());
            e.폾(AddCategoryNode(e.퐇(), e, true).Id);
            e.푃(a.af.푝퐒());
            e.푃(AddCategoryNode(e.퐂(), e, true).Id);
            e.퐢(a.af.푝푐());
            e.퐢(AddCategoryNode(e.퐠(), e, false).Id);
            // This group is attached to the category created just above, so it must follow that
            // category.
            e.푌(a.af.푝푐());
            e.푌(AddGroupNode(e.퐠(), e.퐫(), e));
        }
        static ElemNode AddCategoryNode(string d, DocTree e, bool o)
        {
            // Category ids are derived from the name's hash times App.퐽, so the same name always
            // gives the same id within one process. string.GetHashCode is randomized per process
            // in .NET 8, so these ids are not stable across sessions and must not be persisted.
            // The multiplication can overflow and wrap, and two names can map to the same id.
            int num = (a.af.푉() + d + a.af.푚()).GetHashCode() * App.퐽;
            ElemNode item = new ElemNode
            {
                Id = num,
                Name = d,
                Type = a.af.푁(),
                ParentId = -1,
                IsModel = o
            };
            e.퐱(item);
            e.퐲()[num] = item;
            e.퐳()[d] = num;
            return item;
        }
        /// <summary>
        /// Adds group nodes only for categories whose names are present in the category table.
        /// Absent categories leave their name and id fields unchanged.
        /// </summary>
        public static void 퐱(DocTree d)
        {
            if (d.퐳().ContainsKey(a.af.푄()))
            {
                d.퐻(a.af.푝푭());
                d.퐻(AddGroupNode(a.af.푄(), d.퐭(), d));
                d.퐌(a.af.푝푬());
                d.퐌(AddGroupNode(a.af.푄(), d.퐆(), d));
            }
            if (d.퐳().ContainsKey(a.af.푝퐜()))
            {
                d.푂(a.af.푝퐆());
                d.푂(AddGroupNode(d.푉(), d.퐁(), d));
                d.퐕(a.af.푝폻());
                d.퐕(AddGroupNode(d.푉(), d.푡(), d));
            }
            if (d.퐳().ContainsKey(a.af.폸()))
            {
                d.퐩(a.af.푝퐽());
                d.퐩(AddGroupNode(a.af.폸(), d.퐹(), d));
                d.퐱(a.af.푝푎());
                d.퐱(AddGroupNode(a.af.폸(), d.퐯(), d));
            }
            if (d.퐳().ContainsKey(a.af.퐍()))
            {
                d.퐵(a.af.푝푟());
                d.퐵(AddGroupNode(a.af.퐍(), d.퐦(), d));
                d.퐴(a.af.푝퐈());
                d.퐴(AddGroupNode(a.af.퐍(), d.푆(), d));
            }
            if (d.퐳().ContainsKey(a.af.푇()))
            {
                d.푧(a.af.푝퐠());
                d.푧(AddGroupNode(a.af.푇(), d.푄(), d));
                d.푝(a.af.푝퐉());
                d.푝(AddGroupNode(a.af.푇(), d.폵(), d));
            }
        }
        static int AddGroupNode(string d, string e, DocTree o)
        {
            // The category name must already be a key in the name-to-id table, or this throws
            // KeyNotFoundException.
            int num = o.퐳()[d];
            // The group id hashes the parent category id concatenated with the group name. For
            // example, a parent id of 42 and a name "Walls" hash the string "42Walls", so equal
            // names under different categories get different ids.
            int num2 = (num + e).GetHashCode() * App.퐽;
            ElemNode item = new ElemNode
            {
                Id = num2,
                Name = e,
                Type = a.af.퐟(),
                ParentId = num
            };
            ElemNode elemNode = null;
            // If the category id is missing from the node table, a category node is created here,
            // and the group node is hung under its id.
            o.폾().TryGetValue(num, out elemNode);
            if (elemNode == null)
            {
                elemNode = AddCategoryNode(d, o, false);
                item.ParentId = elemNode.Id;
            }
            // The group must be added after its category exists, because 퐱(ElemNode) looks up the
            // parent by id.
            o.퐱(item);
            o.ax()[num2] = item;
            // Group names share one name-to-id table, so a repeated name overwrites the earlier
            // id. Later sub-group lookups by that name then resolve to the last group added.
            o.퐢()[e] = num2;
            return num2;
        }
        /// <summary>
        /// Adds sub-groups under groups whose names were set by 퐱(DocTree). A null group name means that
        /// group was never created, so the branch is skipped.
        /// </summary>
        public static void 퐴(DocTree d)
        {
            if (d.퐭() != null)
            {
                d.ax(a.af.푝퐫());
                d.ax(AddSubGroupNode(d.퐭(), d.퐒(), d));
                d.퐲(a.af.푝푢());
                d.퐲(AddSubGroupNode(d.퐭(), d.푭(), d));
            }
            if (d.퐆() != null)
            {
                d.퐖(a.af.푝퐫());
                d.퐖(AddSubGroupNode(d.퐆(), d.퐽(), d));
                d.퐳(a.af.푝푢());
                d.퐳(AddSubGroupNode(d.퐆(), d.푟(), d));
            }
            if (d.퐁() != null)
            {
                d.푥(a.af.푝푦());
                d.푥(AddSubGroupNode(d.퐁(), d.폰(), d));
                d.푙(a.af.푝퐣());
                d.푙(AddSubGroupNode(d.퐁(), d.푫(), d));
            }
            if (d.푡() != null)
            {
                d.퐑(a.af.푝푓());
                d.퐑(AddSubGroupNode(d.푡(), d.폯(), d));
                d.푩(a.af.푝퐋());
                d.푩(AddSubGroupNode(d.푡(), d.퐨(), d));
            }
        }
        static int AddSubGroupNode(string d, string e, DocTree o)
        {
            // The parent group name must already be in the group name table, so this must run
            // after 퐱(DocTree) has created the groups.
            int num = o.퐢()[d];
            // Ids are derived the same way as for groups (parent id plus name, hashed and scaled),
            // with the same collision and per-process limits.
            int num2 = (num + e).GetHashCode() * App.퐽;
            ElemNode item = new ElemNode
            {
                Id = num2,
                Name = e,
                Type = a.af.퐔(),
                ParentId = num
            };
            o.퐱(item);
            o.퐻()[num2] = item;
            // Sub-group names also share one table, so a duplicate name keeps only the last id.
            o.푌()[e] = num2;
            return num2;
        }
        /// <summary>
        /// Resets the tree and lookups so they can be rebuilt. The phase, level and other item
        /// collections, the view models, the name and id fields, and the category, group and extra
        /// id lookups are left as they are. Because the category name table is cleared, the next
        /// build refills it from the document.
        /// </summary>
        public static void 푝(DocTree d)
        {
            d.퐘().Clear();
            d.폾().Clear();
            d.퐳().Clear();
            d.퐢().Clear();
            d.푌().Clear();
            d.퐣().Clear();
            d.퐣().Clear();
            d.푓().Clear();
            d.퐋().Clear();
            d.퐱((IEnumerable<FamilyInstance>)null);
            d.퐱((WorksetTable)null);
        }
        /// <summary>
        /// Reports whether an id belongs to a cached phase, level or design option. The phase,
        /// level and design option collections must be set first, or this throws
        /// NullReferenceException.
        /// </summary>
        public bool 퐯(int d)
        {
            return this.퐱().Select(new Func<PhaseItem, int>(_ => _.Id)).Contains(d) || 
                this.푝().Select(new Func<LevelItem, int>(_ => _.Id)).Contains(d) ||
                this.퐕().Select(new Func<DesignOptionItem, int>(_ => _.Id)).Contains(d);
        }
        /// <summary>
        /// The collections below start empty, so Clear and the lookups work before any setter runs.
        /// The item lists and view models start null until they are assigned.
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
        IEnumerable<FamilyInstance> familyInstances;
        WorksetTable worksetTable;
        public bool 푝푤;
    }
}
