/*
 * Performs string-keyed jobs inside Revit's API context, raised through RevitEventWrapper.
 * "SubcribeToStartUpEvents" hooks App's document and view handlers. "AddFilter" and "RemoveFilter"
 * take the pending ids in App.addedFilterIds or App.removedFilterIdInts and update that document's
 * filter list, which is looked up in App.docDict by document title. They then rebuild the filter
 * view model bound to the main form's combo box and clear the pending ids. Any other string does
 * nothing.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using ModelBrowser.DataModels;
using System.Linq;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace ModelBrowser
{
    public class EventHandlerWithStringArg : RevitEventWrapper<string>
    {
        public override void Execute(UIApplication uiApp, string args)
        {
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;

            // Matching is exact and case-sensitive, so the raiser must send the same spelling.
            if (args == "SubcribeToStartUpEvents")
            {
                // Raising this job again would add every handler a second time, so
                // App.SubscribedToStartUpEvents records that the subscription was done.
                uiApp.Application.DocumentChanged += new System.EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(App.DocChangedHandler);
                uiApp.Application.DocumentClosing += new System.EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(App.DocClosingHandler);
                uiApp.Application.DocumentClosed += new System.EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(App.DocClosedHandler);
                uiApp.Application.DocumentWorksharingEnabled += new System.EventHandler<Autodesk.Revit.DB.Events.DocumentWorksharingEnabledEventArgs>(App.WorksharingEnabledHandler);
                uiApp.ViewActivated += new System.EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>(App.ViewActivatedHandler);

                App.SubscribedToStartUpEvents = true;
            } 
            else if (args == "AddFilter")
            {
                if (App.addedFilterIds.Count == 0) { return; } // Internal change

                // The indexer throws KeyNotFoundException if no entry exists for this title, and
                // documents with the same title share one entry.
                var docData = App.docDict[doc.Title];
                foreach (var id in App.addedFilterIds)
                {
                    // Ids that no longer resolve, or that resolve to something other than a filter
                    // element, are skipped. The pattern match binds filterElem for the
                    // initializer.
                    if (!(doc.GetElement(id) is ParameterFilterElement filterElem)) { continue; }
                    FilterItem newFilter = new FilterItem()
                    {
                        Id = filterElem.Id.IntegerValue,
                        Name = filterElem.Name,
                        CategoryIds = filterElem.GetCategories().Select(x => x.IntegerValue).ToList(),
                        IsSelected = false
                    };
                    docData.FilterData.Add(newFilter);
                }

                // The view model is rebuilt over the updated collection instead of being patched.
                docData.FilterModel = new ViewModels.FilterViewModel(docData.FilterData, -1);
                // If the main form is closed, the document data is still updated and the form
                // picks it up whenever it next binds.
                if (App.m_MyForm != null)
                {
                    App.m_MyForm.filterComboBox.DataContext = docData.FilterModel;
                }

                // Clearing stops the next raise from adding the same filters again.
                App.addedFilterIds.Clear();
            }
            else if (args == "RemoveFilter")
            {
                if (App.removedFilterIdInts.Count == 0) { return; } // Internal change

                var docData = App.docDict[doc.Title];
                ObservableCollection<FilterItem> newFilterData = new ObservableCollection<FilterItem>();
                // Builds a new list that keeps only the filters not being removed. For example,
                // ids {10, 11, 12} with {11} removed become {10, 12}.
                foreach (var filter in docData.FilterData)
                {
                    if (!App.removedFilterIdInts.Contains(filter.Id))
                    {
                        newFilterData.Add(filter);
                    }
                }
                // The counts differ only if some filter matched, so the list and the model are
                // replaced only then.
                if (docData.FilterData.Count != newFilterData.Count)
                {
                    docData.FilterData = newFilterData;

                    docData.FilterModel = new ViewModels.FilterViewModel(docData.FilterData, -1);
                    if (App.m_MyForm != null)
                    {
                        App.m_MyForm.filterComboBox.DataContext = docData.FilterModel;
                    }
                }
                // The pending ids are cleared even when none of them matched.
                App.removedFilterIdInts.Clear();
            }
        }
    }
}
