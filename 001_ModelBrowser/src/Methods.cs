/*
 * Carries out selection and navigation requests for the model browser tree: adding to or removing
 * from the current selection the visible instances under a tree node, clearing the selection,
 * opening a view, and showing one element. GetAllChildIds walks the ElemNode tree depth-first to
 * gather those instance ids. ShowInstance chooses how to reach the element by its kind, and it
 * hooks DialogBoxShowing so that Revit's task dialogs about missing views are answered or
 * recorded. The static _uiapp keeps the UIApplication so LegendDialogBoxHandler can unsubscribe
 * itself after ShowInstance has returned.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Linq;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Electrical;
using ModelBrowser.DataModels;

namespace ModelBrowser
{
    class Methods
    {
        public static UIApplication _uiapp;
        /// <summary>
        /// These view types make SelectElems warn the user after setting the selection.
        /// </summary>
        public static List<ViewType> scheduleViewTypes = new List<ViewType>()
        {
            ViewType.Schedule,
            ViewType.ColumnSchedule,
            ViewType.PanelSchedule
        };
        public static void SelectElems(Ui mainWindow, UIDocument uidoc, UIApplication uiapp, Autodesk.Revit.DB.Document doc)
        {
            // The current selection is kept, and the node's ids are appended to it.
            List<ElementId> existingIds = uidoc.Selection.GetElementIds().ToList();

            var docData = mainWindow.docData;
            var root = mainWindow.LastCheckedNode;
            if (root == null) return;

            // This will the node and all visible decendents
            existingIds.AddRange(GetAllChildIds(root));
            uidoc.Selection.SetElementIds(existingIds);

            // The selection is set regardless, and the message only tells the user to switch views
            // to see it.
            if (ActiveViewIsSchedule(doc.ActiveView))
            {
                System.Windows.MessageBox.Show("Revit disables selecting elements while a schedule view is active. Switch to a non-schedule view now to apply your selection.");
            }
        }

        public static void DeselectElems(Ui mainWindow, UIDocument uidoc, UIApplication uiapp, Autodesk.Revit.DB.Document doc)
        {
            List<ElementId> existingIds = uidoc.Selection.GetElementIds().ToList();

            var docData = mainWindow.docData;
            var root = mainWindow.LastUncheckedNode;
            if (root == null) return;

            List<ElementId> childIds = GetAllChildIds(root);

            // Except also drops duplicates. For example, a selection {5, 7, 9} minus the node's
            // {7} gives {5, 9}.
            var remainingIds = existingIds.Except(childIds).ToList();

            uidoc.Selection.SetElementIds(remainingIds);
        }

        /// <summary>
        /// The ids list is shared through every recursive call. Children of hidden or non-instance
        /// nodes are still visited. For example, a category root with visible instance 101 and
        /// hidden instance 102 yields {101}.
        /// </summary>
        public static List<ElementId> GetAllChildIds(ElemNode node, List<ElementId> ids = null)
        {
            if (ids == null)
            {
                // If the ids list is null, this is the first call of the function.
                ids = new List<ElementId>();
            }

            // Add the current element's id to the ids list.
            if (node.Type == "Instance" && node.Visible == true)
            {
                ids.Add(new ElementId(node.Id));
            }

            // Recursively call the function for each child element.
            foreach (ElemNode child in node.Children)
            {
                GetAllChildIds(child, ids);
            }

            // Return the ids list once the function has been called for all child elements.
            return ids;
        }

        public static void SelectNone(Ui mainWindow, UIDocument uidoc, UIApplication uiapp, Autodesk.Revit.DB.Document doc)
        {
            // An empty list clears the selection.
            uidoc.Selection.SetElementIds(new List<ElementId>());
        }

        public static void ShowInstance(Ui mainWindow, UIDocument uidoc, UIApplication uiapp, Autodesk.Revit.DB.Document doc)
        {
            _uiapp = uiapp;
            ElementId selectedId = new ElementId(mainWindow.selectedIdInt);
            int selectedIdInt = selectedId.IntegerValue;

            ICollection<ElementId> idsToSelect = new List<ElementId> { selectedId };

            ICollection<ElementId> collection = uiapp.ActiveUIDocument.Selection.GetElementIds();
            // The element is added to the existing selection rather than replacing it.
            collection.Add(selectedId);

            uidoc.Selection.SetElementIds(collection);

            Element elem = doc.GetElement(selectedId);

            // If the id resolves to nothing, the selection is still changed but no view is opened.
            if (elem != null)
            {
                App.elemIdToShow = selectedId;

                View myView = null;
                // Guide grids are reached through the sheet whose SHEET_GUIDE_GRID parameter
                // points at this grid; the first matching sheet is opened.
                if (elem.Category != null && elem.Category.Name == "Guide Grid")
                {
                    var sheets = (new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(ViewSheet)).Cast<ViewSheet>());
                    foreach (ViewSheet sheet in sheets)
                    {
                        var guideId = sheet.get_Parameter(BuiltInParameter.SHEET_GUIDE_GRID).AsElementId();
                        if (guideId.IntegerValue == selectedIdInt)
                        {
                            myView = sheet;
                            uidoc.RequestViewChange(myView);
                            break;
                        }
                    }
                    // Shown only when no sheet uses the guide grid.
                    if (myView == null) System.Windows.MessageBox.Show("No good view found");
                }
                else
                {
                    // View-specific elements first open their owner view, whose id is stored in
                    // App.parentViewId.
                    if (elem.ViewSpecific)
                    {
                        myView = doc.GetElement(elem.OwnerViewId) as View;
                        App.parentViewId = myView.Id;
                        uidoc.RequestViewChange(myView);
                        if (myView.ViewType == ViewType.Legend)
                        {
                            // Stays subscribed until the legend handler sees the no-good-view
                            // dialog and unsubscribes itself. An earlier subscription that never
                            // saw it is removed first, so only one stays.
                            uiapp.DialogBoxShowing -= new EventHandler<DialogBoxShowingEventArgs>(LegendDialogBoxHandler);
                            uiapp.DialogBoxShowing += new EventHandler<DialogBoxShowingEventArgs>(LegendDialogBoxHandler);
                        }
                    }
                    // The handler is attached only for the length of ShowElements, so it sees just
                    // the dialogs raised by that call. Removing it with a new delegate works
                    // because delegates to the same static method compare equal.
                    uiapp.DialogBoxShowing += new EventHandler<DialogBoxShowingEventArgs>(ShowDialogBoxHandler);
                    uidoc.ShowElements(selectedId);
                    uiapp.DialogBoxShowing -= new EventHandler<DialogBoxShowingEventArgs>(ShowDialogBoxHandler);
                }
            }
        }

        public static void OpenView(Ui mainWindow, UIDocument uidoc, UIApplication uiapp, Autodesk.Revit.DB.Document doc)
        {
            _uiapp = uiapp;
            ElementId selectedId = new ElementId(mainWindow.selectedIdInt);
            View myView = doc.GetElement(selectedId) as View;

            uidoc.RequestViewChange(myView);
        }

        public static void ShowDialogBoxHandler(object sender, DialogBoxShowingEventArgs args)
        {
            var tdArgs = args as TaskDialogShowingEventArgs;

            if (tdArgs != null)
            {
                // Dialogs are matched by the start of their message text. The "no open view"
                // dialog is answered automatically, while the "no good view" dialog is left
                // showing and only recorded in App.NoGoodViewFound.
                if (tdArgs.Message.StartsWith("There is no open view that shows any of the highlighted elements"))
                {
                    //OverrideResult is used to provide the initial commandId used to display the dialog box (which is OK).
                    tdArgs.OverrideResult(1);
                 
                }
                else if (tdArgs.Message.StartsWith("No good view could be found"))
                {
                    App.NoGoodViewFound = true;
                  
                }

            }
        }

        public static void LegendDialogBoxHandler(object sender, DialogBoxShowingEventArgs args)
        {
            var tdArgs = args as TaskDialogShowingEventArgs;

            if (tdArgs != null)
            {
                if (tdArgs.Message.StartsWith("No good view could be found"))
                {
                    //OverrideResult is used to provide the initial commandId used to display the dialog box (which is OK).
                    tdArgs.OverrideResult(1);
                    // Unsubscribing here, through the UIApplication saved in _uiapp, means only
                    // the first such dialog after a legend jump is answered automatically.
                    _uiapp.DialogBoxShowing -= new EventHandler<DialogBoxShowingEventArgs>(LegendDialogBoxHandler);

                }

            }
        }

        /// <summary>
        /// Returns true only for the three types in scheduleViewTypes.
        /// </summary>
        public static bool ActiveViewIsSchedule(View view)
        {
            ViewType viewType = view.ViewType;
            return scheduleViewTypes.Contains(viewType);
        }
    }
}
