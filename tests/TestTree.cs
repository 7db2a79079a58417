/*
 * Builds the small fixture tree shared by the request and tree tests, registering each node
 * through AddNode so that parent links and lookups are set up the way the program sets them up.
 */
using ModelBrowser.Components;
using ModelBrowser.DataModels;

namespace ModelBrowser.Tests
{
    /// <summary>A small tree built as the program builds it: project -1 > category 10 > type 20 > instances 1, 2, 3.</summary>
    internal static class TestTree
    {
        public static DocumentData Build()
        {
            var docData = new DocumentData();
            var project = new ElemNode { Id = -1, Type = "Project", ParentId = -2 };
            // The project root goes into allNodes by hand, because its ParentId of -2 names no
            // registered node.
            docData.allNodes.Add(project);
            docData.AddNode(project);
            // Only the category is given IsModel; the tree tests expect nodes below it to take the
            // flag from it.
            docData.AddNode(new ElemNode { Id = 10, Type = "Category", ParentId = -1, IsModel = true });
            docData.AddNode(new ElemNode { Id = 20, Type = "SystemType", ParentId = 10 });
            foreach (int id in new[] { 1, 2, 3 })
            {
                docData.AddNode(new ElemNode { Id = id, Type = "Instance", ParentId = 20 });
            }
            return docData;
        }
    }
}
