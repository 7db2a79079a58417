/*
 * Runs when the user starts the command in Revit. It first checks that the Revit version the
 * add-in targets matches the running Revit, then checks a licence once per session, and finally
 * opens the main form. The target version is cached in App.intendedVersion, and App.licBorrowed
 * records that a check has passed, so later runs skip both the version lookup and the licence
 * check. Both external event handlers are built inside this Execute, because their constructor
 * calls ExternalEvent.Create and Revit allows that only in an API context. They are passed to
 * whichever form opens, so that form can later send work back into Revit.
 */
using ModelBrowser.Components;
using ModelBrowser.Forms;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ModelBrowser
{
    [Transaction(TransactionMode.Manual)]
    public class EntryCommand : IExternalCommand
    {
        /// <summary>
        /// Static, so Revit's main window handle is captured once, when the class is first used.
        /// Each form opened below uses it as its owner.
        /// </summary>
        public static System.Windows.Interop.IWin32Window revit_window = new JtWindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;

            // Retrieve the assembly version of the intended Revit.
            if (App.intendedVersion == null)
            {
                App.intendedVersion = Utils.GetIntendedRevitVersion();
            }

            // Check the Revit compatibility of the add-in.
            if (App.intendedVersion != app.VersionNumber.Trim())
            {
                TaskDialog.Show("Wrong Version", "Please make sure this add-in version matches your Revit version.");
                return Result.Failed;
            }

            // A new pair of handlers is made on every run and handed to the form that opens.
            var eventHandlerWithStringArg = new EventHandlerWithStringArg();
            var eventHandlerWithWpfArg = new EventHandlerWithWpfArg();

            if (!App.licBorrowed)
            {
                // Check if this is the first start of this seat.
                var licCheckRes = WebLicenceCheck.Verify(App.intendedVersion);
                // On a first run the welcome form opens and the command returns Succeeded without
                // setting App.licBorrowed, so the next run checks the licence again.
                if (licCheckRes == LicCheckResult.FirstRun)
                {
                    var formWelcome = new FormWelcome(uiapp, eventHandlerWithStringArg, eventHandlerWithWpfArg);
                    System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(formWelcome);
                    helper.Owner = revit_window.Handle;
                    // Show is modeless, so the command returns while the form stays open.
                    formWelcome.Show();

                    return Result.Succeeded;
                }

                // Every other non-Valid result opens the activation form, which is given that
                // result.
                if (licCheckRes != LicCheckResult.Valid)
                {
                    var formActivation = new FormActivation(uiapp, eventHandlerWithStringArg, eventHandlerWithWpfArg, licCheckRes);
                    System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(formActivation);
                    helper.Owner = revit_window.Handle;
                    formActivation.Show();

                    // Quick exit from this command because we are going to create an Activation workflow.
                    return Result.Failed;
                }
            }

            // Reached only when the check returned Valid or a previous run already set the flag.
            App.licBorrowed = true;

            // Show the main form.
            App.ShowForm(uiapp, eventHandlerWithStringArg, eventHandlerWithWpfArg);
            return Result.Succeeded;
        }
    }

    class JtWindowHandle : System.Windows.Interop.IWin32Window
    {
        private System.IntPtr _hwnd;
        /// <summary>
        /// The assert fires only in debug builds; release builds keep a zero handle as given.
        /// </summary>
        public JtWindowHandle(System.IntPtr h)
        {
            System.Diagnostics.Debug.Assert(h != System.IntPtr.Zero, "Expect a non-null window handle");
            _hwnd = h;
        }
        public System.IntPtr Handle { get { return _hwnd; } }
    }
}
