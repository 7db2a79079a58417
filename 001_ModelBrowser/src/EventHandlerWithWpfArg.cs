/*
 * Runs a tree-browser request from the WPF window inside Revit's API context. It picks one of the
 * Methods actions by the string in ui.action and passes the same Ui object on, from which each
 * action reads its inputs.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB;

namespace ModelBrowser
{
    public class EventHandlerWithWpfArg : RevitEventWrapper<Ui>
    {

        public override void Execute(UIApplication uiApp, Ui ui)
        {
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            Autodesk.Revit.ApplicationServices.Application app = doc.Application;

            // An action string that matches no case does nothing.
            switch (ui.action)
            {
                case "SelectElems":
                    Methods.SelectElems(ui, uiDoc, uiApp, doc);
                    break;
                case "DeselectElems":
                    Methods.DeselectElems(ui, uiDoc, uiApp, doc);
                    break;
                case "SelectNone":
                    Methods.SelectNone(ui, uiDoc, uiApp, doc);
                    break;
                case "ShowInstance":
                    Methods.ShowInstance(ui, uiDoc, uiApp, doc);
                    break;
                case "OpenView":
                    Methods.OpenView(ui, uiDoc, uiApp, doc);
                    break;
            }

        }
    }
}
