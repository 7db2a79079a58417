/*
 * Pairs a payload with a Revit ExternalEvent. Raise stores the payload under a lock and raises the
 * event; Revit later calls Execute, which takes the payload, resets the slot and passes it to
 * Handle. Only one payload slot exists, so a second Raise before Execute replaces the first
 * payload. WindowChangeNotifier uses this to route a BrowserRequest to the SelectCategoryMethod
 * action named by its FunctionName.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ModelBrowser.Core
{
    public class WindowChangeNotifier : RequestHandler<BrowserRequest>
    {
        public override void Handle(UIApplication uiapp, BrowserRequest request)
        {
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;
            Autodesk.Revit.ApplicationServices.Application app = doc.Application;
            switch (request.FunctionName)
            {
                // Each case compares FunctionName to a string from a.af; an unmatched name reaches
                // default and does nothing.
                case var value when value == a.af.퐴퐼():
                    SelectCategoryMethod.SelectNode(request, uidoc, uiapp, doc);
                    break;
                case var value when value == a.af.퐴폷():
                    SelectCategoryMethod.DeselectNode(request, uidoc, uiapp, doc);
                    break;
                case var value when value == a.af.퐴퐗():
                    SelectCategoryMethod.ClearSelection(request, uidoc, uiapp, doc);
                    break;
                case var value when value == a.af.퐴푨():
                    SelectCategoryMethod.ShowElement(request, uidoc, uiapp, doc);
                    break;
                case var value when value == a.af.퐴푍():
                    SelectCategoryMethod.OpenView(request, uidoc, uiapp, doc);
                    break;
                default:
                    break;
            }
        }
    }

    public abstract class RequestHandler<T0> : IExternalEventHandler
    {
        private readonly object lockObject;
        private T0 pendingData;
        private ExternalEvent externalEvent;
        public RequestHandler()
        {
            // Each handler instance owns its own ExternalEvent, bound to this object as its
            // handler.
            externalEvent = ExternalEvent.Create(this);
            lockObject = new object();
        }
        public abstract void Handle(UIApplication uiapp, T0 data);

        public void Execute(UIApplication uiapp)
        {
            T0 data;
            lock (lockObject)
            {
                data = this.pendingData;
                // Resetting to default means a later Execute without a new Raise gets default,
                // e.g. null for a reference type.
                this.pendingData = default;
            }
            this.Handle(uiapp, data); 
        }

        public string GetName()
        {
            // Returns the concrete class name, e.g. "WindowChangeNotifier".
            return GetType().Name;
        }

        public void Raise(T0 data)
        {
            lock (lockObject)
            {
                this.pendingData = data;
            }
            // The event is raised after the lock is released; only the payload store is guarded.
            externalEvent.Raise();
        }
    }
}
