/*
 * Checks three steps a request takes from the tree to the model: collecting the element ids below
 * a tree node, deciding whether the active view is a schedule, and deferring a handler call until
 * the application is idle. The id test uses the fixed tree from TestTree, and the handler test
 * builds a Revit application by hand and drives its Idle calls directly.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ModelBrowser.Tests
{
    /// <summary>The path of a request from the tree to the model.</summary>
    public class RequestTests
    {
        [Fact]
        public void GetAllChildIdsTakesTheVisibleInstancesAndWalksHiddenParents()
        {
            var docData = TestTree.Build();
            // Hiding instance 2 and type 20 leads to the expected ids 1 and 3: a hidden instance
            // is dropped, while a hidden parent is still walked through to its visible children.
            docData.nodeByIdDict[2]._visible = false;
            docData.nodeByIdDict[20]._visible = false;

            List<ElementId> ids = Methods.GetAllChildIds(docData.nodeByIdDict[10]);

            Assert.Equal(new[] { 1, 3 }, ids.Select(id => id.IntegerValue));
        }

        [Theory]
        [InlineData(ViewType.Schedule, true)]
        [InlineData(ViewType.ColumnSchedule, true)]
        [InlineData(ViewType.PanelSchedule, true)]
        [InlineData(ViewType.Report, false)]
        [InlineData(ViewType.Legend, false)]
        public void ActiveViewIsScheduleForTheThreeScheduleKinds(ViewType viewType, bool isSchedule)
        {
            // Only Schedule, ColumnSchedule and PanelSchedule are expected to count; the Report
            // and Legend rows show other view types being rejected.
            Assert.Equal(isSchedule, Methods.ActiveViewIsSchedule(new View { ViewType = viewType }));
        }

        /// <summary>
        /// Records every argument its Execute receives, so the test can count the runs and see
        /// which value arrived.
        /// </summary>
        private class RecordingHandler : RevitEventWrapper<string>
        {
            public readonly List<string> Received = new List<string>();
            public override void Execute(UIApplication app, string args) => Received.Add(args);
        }

        [Fact]
        public void ARaisedRequestRunsOnceInIdleTimeWithTheLastArgument()
        {
            var host = new UIControlledApplication(new UIApplication(new Application("2021")));
            var handler = new RecordingHandler();

            // Two raises before any idle time, with nothing run yet, then two Idle calls: the
            // single recorded "DeselectElems" shows the later argument replaces the earlier one
            // and the request does not run again.
            handler.Raise("SelectElems");
            handler.Raise("DeselectElems");
            Assert.Empty(handler.Received);
            host.Idle();
            host.Idle();

            Assert.Equal(new[] { "DeselectElems" }, handler.Received);
        }
    }
}
