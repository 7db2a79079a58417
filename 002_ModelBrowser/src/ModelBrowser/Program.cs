/*
 * Starts the model browser from a Revit command; a tree line converter also lives here. On each
 * run it stores uiapp and requires the running Revit version to match the one App recorded on its
 * first run. It then creates the two external-event handlers and checks the subscription reminder
 * status, which may show a trial or subscription window instead. The first start in a session also
 * warns when the build number is not in the accepted-versions file. Finally it passes both
 * handlers to App.convertModelToModelBrowser.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using ModelBrowser.Core;

namespace ModelBrowser
{

    class TreeViewLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TreeViewItem item = (TreeViewItem)value;
            ItemsControl ic = ItemsControl.ItemsControlFromItemContainer(item);
            // True only for the last container in its parent; e.g. with 3 items, index 2 gives
            // true.
            return ic.ItemContainerGenerator.IndexFromContainer(item) == ic.Items.Count - 1;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter: converting back always returns false.
            return false;
        }
    }
    [Transaction(TransactionMode.Manual)]
    public class EntryCommand : IExternalCommand
    {
        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            App.uiapp = uiapp;
            Document doc = uiapp.ActiveUIDocument.Document;
            var app = uiapp.Application;
            var windowHandle = uiapp.MainWindowHandle;
            // Recorded once; later runs compare against this first value.
            if (App.revitVersion == null)
            {
                App.revitVersion = Common.getRevitVersionNumber();
            }
            var revitVersion = app.VersionNumber.Trim();
            // A mismatch with the trimmed VersionNumber stops the command with a warning before
            // any window or handler is made.
            if (App.revitVersion != revitVersion)
            {
                TaskDialog.Show(Strings.Entry_WarningBrowserMustStartByTheSameRevitVersion, Strings.Entry_WarningBrowserMustStartByTheSameRevitVersionMessage);
                return Result.Failed;
            }
            // Created before the reminder check so the trial and subscription windows receive the
            // same handlers the browser would.
            var externalEventList = new ExtenalEventList();
            var windowNotifyer = new WindowChangeNotifier();
            var reminder = SubscribeVersion.GetRemindStatus(App.revitVersion);
            // Trial status shows its window and returns Succeeded without building the browser;
            // any other non-None status shows the subscription window and returns Failed.
            if (reminder == SubRemind.Prm)
            {
                var xx = new TrialReqWindow(uiapp, externalEventList, windowNotifyer);
                var wih = new WindowInteropHelper(xx);
                // Owning each window by Revit's main window handle ties it to Revit's main window.
                wih.Owner = windowHandle;
                xx.Show();
                return Result.Succeeded;
            }
            else if (reminder != SubRemind.None)
            {
                var xx = new SubReqWindow(uiapp, externalEventList, windowNotifyer, reminder);
                var wih = new WindowInteropHelper(xx);
                wih.Owner = windowHandle;
                xx.Show();
                return Result.Failed;
            }

            if (!App.isStartedBefore)
            {
                var version = Common.getRevitBuildNumber();
                // A null build number skips the accepted-versions check entirely.
                if (version != null)
                {
                    bool file_exists = File.Exists(App.acceptedVersionsFile);
                    if (file_exists)
                    {
                        List<string> acceptedVersions = new List<string>(File.ReadLines(App.acceptedVersionsFile));
                        file_exists = acceptedVersions.Contains(version);
                    }
                    // A missing file or an unlisted build number shows the warning modally,
                    // blocking until it is closed.
                    if (!file_exists)
                    {
                        WarningWindow xx = new WarningWindow(version);
                        var wih = new WindowInteropHelper(xx);
                        wih.Owner = windowHandle;
                        xx.ShowDialog();
                    }
                }
            }
            // Set after the check, so the warning can only appear on the first run while this flag
            // stays false.
            App.isStartedBefore = true;
            App.convertModelToModelBrowser(uiapp, externalEventList, windowNotifyer);
            return Result.Succeeded;
        }
    }
}
