/*
 * Checks the rules of the element tree, mostly on the fixture from TestTree: how AddNode links and
 * flags nodes, how counts and check states are derived from visible children, how the selected
 * node is found, which ids count as filter elements, and what ClearCache empties. Each test builds
 * a fresh tree, so changes made in one test do not carry over into another.
 */
using System.Collections.ObjectModel;
using ModelBrowser.Components;
using ModelBrowser.DataModels;
using ModelBrowser.ViewModels;
using Xunit;

namespace ModelBrowser.Tests
{
    /// <summary>The tree's rules: registration, counts, check states, the selected node and the cache.</summary>
    public class TreeTests
    {
        [Fact]
        public void AddNodeHangsANodeUnderItsRegisteredParentAndTheFirstRegistrationWins()
        {
            DocumentData docData = TestTree.Build();
            ElemNode project = docData.nodeByIdDict[-1];
            ElemNode category = docData.nodeByIdDict[10];
            ElemNode type = docData.nodeByIdDict[20];

            // Re-adding id 20 under the project is a duplicate: the assertions that follow expect
            // the original node to stay in nodeByIdDict and under category 10, with no second
            // child hung on the project.
            docData.AddNode(new ElemNode { Id = 20, Type = "SystemType", ParentId = -1 });

            // The root keeps a null parent because -2 is never registered.
            Assert.Null(project._parent);
            Assert.Equal(new[] { category }, project.Children);
            Assert.Same(category, type._parent);
            Assert.Equal(new[] { type }, category.Children);
            Assert.Same(type, docData.nodeByIdDict[20]);
        }

        [Fact]
        public void AddNodeGivesTheModelFlagOfTheParentBelowACategory()
        {
            DocumentData docData = TestTree.Build();
            // A category keeps its own IsModel value (11 stays false), while instance 1 under
            // category 10 is expected to take true from it.
            docData.AddNode(new ElemNode { Id = 11, Type = "Category", ParentId = -1, IsModel = false });

            Assert.True(docData.nodeByIdDict[10].IsModel);
            Assert.False(docData.nodeByIdDict[11].IsModel);
            Assert.True(docData.nodeByIdDict[1].IsModel);
        }

        [Fact]
        public void CountIsTheNumberOfVisibleInstancesBelow()
        {
            DocumentData docData = TestTree.Build();
            docData.nodeByIdDict[2]._visible = false;
            // Category 10 then holds visible instances 1 and 3 under type 20, plus 4 under type
            // 21, so its Count is 3; the project repeats the same 3, and an instance itself counts
            // 0.
            docData.AddNode(new ElemNode { Id = 21, Type = "SystemType", ParentId = 10 });
            docData.AddNode(new ElemNode { Id = 4, Type = "Instance", ParentId = 21 });

            Assert.Equal(3, docData.nodeByIdDict[10].Count);
            Assert.Equal(3, docData.nodeByIdDict[-1].Count);
            Assert.Equal(0, docData.nodeByIdDict[2].Count);
        }

        [Fact]
        public void VerifyCheckStateRollsTheVisibleChildrenUpToTheRoot()
        {
            DocumentData docData = TestTree.Build();
            // Type 21 is hidden and its instance 4 is never set checked; the root still coming out
            // checked shows hidden branches are left out of the roll-up.
            docData.AddNode(new ElemNode { Id = 21, Type = "SystemType", ParentId = 10, _visible = false });
            docData.AddNode(new ElemNode { Id = 4, Type = "Instance", ParentId = 21 });
            ElemNode type = docData.nodeByIdDict[20];
            foreach (int id in new[] { 1, 2, 3 }) docData.nodeByIdDict[id]._isChecked = true;

            ElemNode.VerifyCheckState(type);
            Assert.True(type.IsChecked);
            Assert.True(docData.nodeByIdDict[-1].IsChecked);

            // With 2 unchecked, type 20 holds a mix of checked and unchecked children, so it
            // becomes null (indeterminate), and the null rolls up to category 10.
            docData.nodeByIdDict[2]._isChecked = false;
            ElemNode.VerifyCheckState(type);
            Assert.Null(type.IsChecked);
            Assert.Null(docData.nodeByIdDict[10].IsChecked);
        }

        [Fact]
        public void TheSelectedNodeIsFoundAnywhereInTheTree()
        {
            DocumentData docData = TestTree.Build();
            // No node is selected yet, so the search from the root list is expected to return
            // null; then instance 3, three levels down, is marked and found.
            Assert.Null(ElementTreeViewModel.FindSelectedElemNode(docData.allNodes));

            docData.nodeByIdDict[3]._isSelected = true;
            Assert.Same(docData.nodeByIdDict[3], ElementTreeViewModel.FindSelectedElemNode(docData.allNodes));
        }

        [Fact]
        public void IsFilterElemIdKnowsThePhasesLevelsAndDesignOptions()
        {
            var docData = new DocumentData
            {
                PhaseData = new ObservableCollection<PhaseItem> { new PhaseItem { Id = 7 } },
                LevelData = new ObservableCollection<LevelItem> { new LevelItem { Id = 8 } },
                DesignOptionData = new ObservableCollection<DesignOptionItem> { new DesignOptionItem { Id = 9 } }
            };

            // Ids 7, 8 and 9 each appear in one of the three lists; 10 is in none and is rejected.
            Assert.True(docData.IsFilterElemId(7));
            Assert.True(docData.IsFilterElemId(8));
            Assert.True(docData.IsFilterElemId(9));
            Assert.False(docData.IsFilterElemId(10));
        }

        [Fact]
        public void ClearCacheEmptiesTheTreeAndTheNameMapsForARescan()
        {
            DocumentData docData = TestTree.Build();
            // Both name maps are filled so the test can show that ClearCache empties them as well
            // as the tree.
            docData.catIdByNameDict["Walls"] = 10;
            docData.customFamDict["<On sheets>"] = 30;

            DocumentData.ClearCache(docData);

            Assert.Empty(docData.allNodes);
            Assert.Empty(docData.nodeByIdDict);
            Assert.Empty(docData.catIdByNameDict);
            Assert.Empty(docData.customFamDict);
        }
    }
}
