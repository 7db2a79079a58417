/*
 * Runs inside Revit's external-event context and branches on the request string passed to Raise.
 * One string attaches App.onRevitEvent to document and view events. Another appends newly added
 * parameter filter elements to the active document's filter list. A third drops deleted ones. The
 * list branches consume the id queues held on App, clear them afterwards, rebuild the model's
 * FilterViewModel and, if the tree window exists, rebind its filter list box.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using ModelBrowser.DataModels;
using ModelBrowser.ViewModels;
using UIDocument = Autodesk.Revit.UI.UIDocument;

namespace ModelBrowser.Core
{
    public class ExtenalEventList : RequestHandler<string>
    {
        public override void Handle(UIApplication uiapp, string idString)
        {
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;
            // Each branch compares the request to a string from a.af; any other string falls
            // through and does nothing.
            if (idString == a.af.퐘())
            {
                uiapp.Application.DocumentChanged += App.onRevitEvent;
                uiapp.Application.DocumentClosing += App.onRevitEvent;
                uiapp.Application.DocumentClosed += App.onRevitEvent;
                uiapp.Application.DocumentWorksharingEnabled += App.onRevitEvent;
                uiapp.ViewActivated += App.onRevitEvent;
                // Records that the five handlers above are now attached.
                App.isSubscribed = true;
            }
            else if (idString == a.af.폮())
            {
                // With nothing queued, the model and the bound list are left untouched.
                if (App.addElementIdList.Count == 0)
                    return;
                // Expects App.dict to hold an entry keyed by the active document's title.
                var model = App.dict[doc.Title];
                foreach (var id in App.addElementIdList)
                {
                    var filterElement = doc.GetElement(id) as Autodesk.Revit.DB.ParameterFilterElement;
                    // Ids that no longer resolve, or that resolve to something other than a
                    // ParameterFilterElement, are skipped but still cleared below.
                    if (filterElement == null)
                    {
                        continue;
                    }
                    var item = new ModelBrowser.DataModels.FilterItem()
                    {
                        Id = filterElement.Id.IntegerValue,
                        Name = filterElement.Name,
                        CategoryIds = filterElement.GetCategories().Select(categoryId => categoryId.IntegerValue).ToList(),
                        IsSelected = false,
                    };
                    model.GetFilterItems().Add(item);
                }
                // The view model is rebuilt once, after all additions, from the updated item
                // collection.
                model.SetFilterViewModel(new FilterViewModel(model.GetFilterItems(), -1));
                if (App.treeViewWindow != null)
                {
                    App.treeViewWindow.filterListBox.DataContext = model.GetFilterViewModel();
                }
                // Clearing stops the same ids from being appended again on the next raise.
                App.addElementIdList.Clear();
            }
            else if (idString == a.af.퐿())
            {
                if (App.deleteElementIdList.Count == 0)
                    return;
                var model = App.dict[doc.Title];
                // Keeps the items whose integer Id is not queued; e.g. items 10, 11, 12 with queue
                // {11, 99} leave 10 and 12.
                ObservableCollection<ModelBrowser.DataModels.FilterItem> newList = new ObservableCollection<ModelBrowser.DataModels.FilterItem>();
                foreach (var item in model.GetFilterItems())
                {
                    if (!App.deleteElementIdList.Contains(item.Id))
                    {
                        newList.Add(item);
                    }
                }
                // If nothing matched, the counts are equal and the model and binding stay as they
                // were.
                if (model.GetFilterItems().Count != newList.Count)
                {
                    model.SetFilterItems(newList);
                    model.SetFilterViewModel(new FilterViewModel(model.GetFilterItems(), -1));
                    if (App.treeViewWindow != null)
                    {
                        App.treeViewWindow.filterListBox.DataContext = model.GetFilterViewModel();
                    }
                }
                App.deleteElementIdList.Clear();
            }
        }

    }
}
