/*
 * Static helpers that WindowChangeNotifier calls to change the Revit selection and open views for
 * browser nodes and element ids. SelectNode and DeselectNode add or remove the ids
 * CollectElementIds gathers from a node's subtree. ShowElement selects one element and then either
 * opens a sheet associated with it or opens its owner view and zooms to it. During that zoom,
 * DialogBoxShowing handlers answer or flag specific task dialogs. ShowElement and OpenView store
 * uiapp in uiApplication so the owner-view handler can detach itself later.
 */
using ModelBrowser.DataModels;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace ModelBrowser.Core
{
    /// <summary>
    /// Wraps a native window handle as an IWin32Window.
    /// </summary>
    internal class WindowHandle : IWin32Window
    {
        private IntPtr handle;
        public WindowHandle(IntPtr windowHandle)
        {
            // The assert only runs in debug builds; release builds accept a zero handle.
            System.Diagnostics.Debug.Assert(IntPtr.Zero != windowHandle, a.af.퐴퐧());
            handle = windowHandle;
        }

        public IntPtr Handle => handle;
    }

    class SelectCategoryMethod
    {
        /// <summary>
        /// The view types IsScheduleView treats as schedules.
        /// </summary>
        static public List<Autodesk.Revit.DB.ViewType> scheduleViewTypes = new List<Autodesk.Revit.DB.ViewType>()
        {
            ViewType.Schedule,
            ViewType.ColumnSchedule,
            ViewType.PanelSchedule
        };
        static public UIApplication uiApplication;
        public static void SelectNode(BrowserRequest request, UIDocument uidoc, UIApplication uiapp, Document doc)
        {
            // Starts from the current selection so the node's ids are added to it rather than
            // replacing it.
            List<ElementId> ids = uidoc.Selection.GetElementIds().ToList();
            DocumentModel model = request.Model;
            ElemNode node = request.NodeToSelect;
            if (node == null) return;
            ids.AddRange(CollectElementIds(node));
            uidoc.Selection.SetElementIds(ids);
            if (IsScheduleView(doc.ActiveView))
            {
                // Shown after the selection is set, whenever the active view is one of the
                // schedule types.
                MessageBox.Show(a.af.퐴푤());
            }
        }
        public static void DeselectNode(BrowserRequest request, UIDocument uidoc, UIApplication uiapp, Document doc)
        {

            List<ElementId> ids = uidoc.Selection.GetElementIds().ToList();
            DocumentModel model = request.Model;
            ElemNode node = request.NodeToDeselect;
            if (node == null) return;
            var nodeIds = CollectElementIds(node);
            // Everything else stays selected; only ids found in the node's subtree are removed.
            var remainingIds = ids.Except(nodeIds).ToList();
            uidoc.Selection.SetElementIds(remainingIds);


        }
        /// <summary>
        /// Depth-first walk sharing one list. A node adds its id only if its Type equals the
        /// a.af.푭() string and it is Visible, and hidden nodes' children are still visited. E.g. a
        /// root of another type with a visible match 5 and a hidden match 6 whose visible child is
        /// 7 yields [5, 7].
        /// </summary>
        public static List<ElementId> CollectElementIds(ElemNode node, List<ElementId> ids = null)
        {
            if (ids == null) ids = new List<ElementId>();
            if (node.Type == a.af.푭() && node.Visible)
            {
                ids.Add(new ElementId(node.Id));
            }
            foreach (var child in node.Children)
            {
                CollectElementIds(child, ids);
            }
            return ids;
        }
        public static void ClearSelection(BrowserRequest request, UIDocument uidoc, UIApplication uiapp, Document doc)
        {
            uidoc.Selection.SetElementIds(new List<ElementId>());
        }
        public static void ShowElement(BrowserRequest request, UIDocument uidoc, UIApplication uiapp, Document doc)
        {
            // Kept so OnOwnerViewDialogBoxShowing can unsubscribe itself later, outside this call.
            uiApplication = uiapp;
            ElementId id = new ElementId(request.ElementIdValue);
            var idValue = id.IntegerValue;
            ICollection<ElementId> Ids = new List<ElementId>() { id };
            // Appends the element to whatever is already selected.
            var selectedIds = uiapp.ActiveUIDocument.Selection.GetElementIds();
            selectedIds.Add(id);
            uidoc.Selection.SetElementIds(selectedIds);
            Element element = doc.GetElement(id);
            if (element != null)
            {
                App.roomId = id;
                Autodesk.Revit.DB.View activeView = null;
                // For this one category, the matching sheet is opened instead of zooming to the
                // element.
                if (element.Category != null && element.Category.Name == a.af.퐴푑())
                {
                    var viewSheets = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(Autodesk.Revit.DB.ViewSheet)).Cast<Autodesk.Revit.DB.ViewSheet>();
                    foreach (var viewSheet in viewSheets)
                    {
                        ElementId associatedLevelIdValue = viewSheet.get_Parameter(BuiltInParameter.SHEET_ASSOCIATED_LEVEL_ID).AsElementId();
                        // A sheet matches when its associated-level parameter has the same integer
                        // id as the element; the first match wins.
                        if (associatedLevelIdValue.IntegerValue == idValue)
                        {
                            activeView = viewSheet;
                            uidoc.RequestViewChange(activeView);
                            break;
                        }
                    }
                    // Shown only when no sheet matches.
                    if (activeView == null) MessageBox.Show(Strings.selectCategory_roomHasNoAssociatedSheet);
                }
                else
                {
                    // View-specific elements can only be shown in their owner view, so that view
                    // is requested first.
                    if (element.ViewSpecific)
                    {
                        Autodesk.Revit.DB.View ownerView = doc.GetElement(element.OwnerViewId) as Autodesk.Revit.DB.View;
                        App.dimensionViewId = ownerView.Id;
                        uidoc.RequestViewChange(ownerView);
                        if (ownerView.ViewType == ViewType.Legend)
                        {
                            // This handler removes itself after its first match, and it stays
                            // attached until that message appears. An earlier subscription that
                            // never saw it is removed first, so only one stays.
                            uiapp.DialogBoxShowing -= OnOwnerViewDialogBoxShowing;
                            uiapp.DialogBoxShowing += OnOwnerViewDialogBoxShowing;
                        }
                    }
                        
                    // Attached only around ShowElements, so it reacts only to dialogs raised by
                    // this zoom.
                    uiapp.DialogBoxShowing += OnDialogBoxShowing;
                    uidoc.ShowElements(id);
                    uiapp.DialogBoxShowing -= OnDialogBoxShowing;
                }
                
            }
        }
        public static void OpenView(BrowserRequest request, UIDocument uidoc, UIApplication uiapp, Document doc)
        {
            uiApplication = uiapp;
            ElementId id = new ElementId(request.ElementIdValue);
            Autodesk.Revit.DB.View view = doc.GetElement(id) as Autodesk.Revit.DB.View;
            uidoc.RequestViewChange(view);
        }
        /// <summary>
        /// A dialog whose message starts with the first prefix is answered with result 1; the
        /// second prefix only sets App.isElementNotVisible and leaves the dialog to the user.
        /// </summary>
        public static void OnDialogBoxShowing(object sender, DialogBoxShowingEventArgs e)
        {
            var td = e as TaskDialogShowingEventArgs;
            if (td != null)
            {
                if (td.Message.StartsWith(a.af.퐴폹()))
                {
                    td.OverrideResult(1);
                }
                else if (td.Message.StartsWith(a.af.퐴폲()))
                {
                    App.isElementNotVisible = true;
                }
            }
        }
        public static void OnOwnerViewDialogBoxShowing(object sender, DialogBoxShowingEventArgs e)
        {
            var td = e as TaskDialogShowingEventArgs;
            if (td != null)
            {
                // Answers the dialog with result 1, then detaches through uiApplication, which
                // ShowElement set before subscribing.
                if (td.Message.StartsWith(a.af.퐴폲()))
                {
                    td.OverrideResult(1);
                    uiApplication.DialogBoxShowing -= OnOwnerViewDialogBoxShowing;
                }
            }
        }
        public static bool IsScheduleView(Autodesk.Revit.DB.View view)
        {
            ViewType viewType = view.ViewType;
            // Returns true only for Schedule, ColumnSchedule and PanelSchedule views.
            return scheduleViewTypes.Contains(viewType);
        }
    }
}
