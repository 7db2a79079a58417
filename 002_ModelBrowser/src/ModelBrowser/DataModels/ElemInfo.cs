/*
 * Holds one Revit element together with its category, family, type and parent details as names and
 * integer ids, plus a view flag. It has no logic: callers fill every property, and nothing here
 * keeps the ids consistent with Elem.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace ModelBrowser.DataModels
{
    #region Table and Tree

    public class ElemInfo
    {
        #region Properties
        public Element Elem { get; set; }
        public Category Cat { get; set; }
        public string CatName { get; set; }
        public int CatId { get; set; }
        public string Name { get; set; }
        public string ClassName { get; set; }
        public int Id { get; set; }
        public string FamName { get; set; }
        public int FamId { get; set; }
        public string TypeName { get; set; }
        public int TypeId { get; set; }
        /// <summary>
        /// Only an integer is kept for the parent, so finding the parent's own ElemInfo is left to
        /// whoever reads these objects.
        /// </summary>
        public int ParentId { get; set; }
        public bool IsView { get; set; }

        #endregion //Properties

    }
    #endregion //Table and Tree
}
