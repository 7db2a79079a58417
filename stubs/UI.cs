// Stand-in of the Revit API (Autodesk.Revit.UI and its Events and Selection namespaces, and
// Autodesk.Windows): the host's user interface side, with only the members that Model Browser calls,
// plus what a host needs to start an add-in and run its events. Not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Imitates the host's user interface API. Ribbon panels and buttons are kept in plain lists. A
    /// view change goes through UIDocument, which raises ViewActivated, and dialogs go to
    /// DialogBoxShowing handlers. Raise queues an external event, and UIControlledApplication.Idle
    /// runs the Idling handlers and then the queued events.
    /// </summary>
    public enum Result { Succeeded, Failed }
    public enum ContextualHelpType { Url }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    /// <summary>Runs its handler in the host's next idle time, with the host's UIApplication.</summary>
    public class ExternalEvent
    {
        private static readonly List<ExternalEvent> raised = new List<ExternalEvent>();
        private readonly IExternalEventHandler handler;
        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        /// <summary>A second raise before the handler runs still makes one call.</summary>
        public void Raise()
        {
            // Raise returns nothing in this stub, unlike Revit, where it returns an
            // ExternalEventRequest that tells whether the request was accepted.
            lock (raised)
            {
                if (!raised.Contains(this)) raised.Add(this);
            }
        }

        internal static void ExecuteRaised(UIApplication uiApp)
        {
            ExternalEvent[] due;
            lock (raised)
            {
                due = raised.ToArray();
                raised.Clear();
            }
            foreach (ExternalEvent e in due) e.handler.Execute(uiApp);
        }
    }

    public class TaskDialog
    {
        /// <summary>The stand-in host has no windows: the dialog is written to the console.</summary>
        public static void Show(string title, string text) => Console.WriteLine("[" + title + "] " + text);
    }

    public class ContextualHelp
    {
        /// <summary>
        /// The type and URL are ignored, and SetContextualHelp has an empty body, so no help is
        /// attached, unlike Revit, where a button's F1 help opens the given URL.
        /// </summary>
        public ContextualHelp(ContextualHelpType type, string url) { }
    }

    public class PushButtonData
    {
        /// <summary>
        /// The name argument is dropped and PushButton has no Name, unlike Revit, where the name
        /// identifies the button within its panel.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }
        internal string Text { get; }
        internal string AssemblyName { get; }
        internal string ClassName { get; }
    }

    public class PushButton
    {
        internal PushButton(PushButtonData data)
        {
            ItemText = data.Text;
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }
        public string ItemText { get; }
        public string AssemblyName { get; }
        /// <summary>The IExternalCommand that a click creates and executes.</summary>
        public string ClassName { get; }
        public string ToolTip { get; set; }
        public object LargeImage { get; set; }
        public object Image { get; set; }
        public void SetContextualHelp(ContextualHelp help) { }
    }

    public class RibbonPanel
    {
        private readonly List<PushButton> items = new List<PushButton>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }
        /// <summary>
        /// This stub returns the PushButton directly, unlike Revit, whose AddItem returns a
        /// RibbonItem that callers cast to PushButton.
        /// </summary>
        public PushButton AddItem(PushButtonData data)
        {
            var button = new PushButton(data);
            items.Add(button);
            return button;
        }
        public IList<PushButton> GetItems() => items.ToList();
    }

    public class UIView
    {
        internal UIView(ElementId viewId) { ViewId = viewId; }
        public ElementId ViewId { get; }
        /// <summary>The stand-in host draws nothing, so there is nothing to zoom.</summary>
        public void ZoomAndCenterRectangle(XYZ min, XYZ max) { }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;
        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing;

        internal void OnViewActivated(View previous, View current) =>
            ViewActivated?.Invoke(this, new ViewActivatedEventArgs(previous, current));

        /// <summary>Returns the button that a handler chose for the dialog, or 0 when none did.</summary>
        internal int ShowDialog(string message)
        {
            var args = new TaskDialogShowingEventArgs(message);
            DialogBoxShowing?.Invoke(this, args);
            return args.result;
        }
    }

    public class UIDocument
    {
        private readonly UIApplication uiApp;
        private readonly List<View> openViews = new List<View>();

        public UIDocument(UIApplication uiApp, Document doc)
        {
            this.uiApp = uiApp;
            Document = doc;
            if (doc.ActiveView != null) openViews.Add(doc.ActiveView);
        }
        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();

        public IList<UIView> GetOpenUIViews() => openViews.Select(v => new UIView(v.Id)).ToList();

        public void RequestViewChange(View view)
        {
            View previous = Document.ActiveView;
            if (!openViews.Contains(view)) openViews.Add(view);
            Document.ActiveView = view;
            uiApp.OnViewActivated(previous, view);
        }

        /// <summary>
        /// Activates an open view that shows the element. When none does and the dialog is answered
        /// with OK (1), the closed views are searched too.
        /// </summary>
        public void ShowElements(ElementId id)
        {
            View view = openViews.FirstOrDefault(v => Shows(v, id));
            if (view == null && uiApp.ShowDialog("There is no open view that shows any of the highlighted elements. Search the closed views?") == 1)
            {
                view = new FilteredElementCollector(Document).OfClass(typeof(View)).Cast<View>().FirstOrDefault(v => Shows(v, id));
                if (view == null) uiApp.ShowDialog("No good view could be found.");
            }
            if (view != null) RequestViewChange(view);
        }

        private bool Shows(View view, ElementId id) => new FilteredElementCollector(Document, view.Id).ToElementIds().Contains(id);
    }

    public class UIControlledApplication
    {
        private readonly UIApplication uiApp;
        private readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        public UIControlledApplication(UIApplication uiApp) { this.uiApp = uiApp; }
        public ApplicationServices.Application ControlledApplication => uiApp.Application;

        public event EventHandler<IdlingEventArgs> Idling;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add { uiApp.ViewActivated += value; }
            remove { uiApp.ViewActivated -= value; }
        }

        public IList<RibbonPanel> GetRibbonPanels() => panels.ToList();
        public RibbonPanel CreateRibbonPanel(string name)
        {
            var panel = new RibbonPanel(name);
            panels.Add(panel);
            return panel;
        }

        /// <summary>A moment of idle time: the idling handlers run, then the raised external events.</summary>
        public void Idle()
        {
            Idling?.Invoke(uiApp, new IdlingEventArgs());
            ExternalEvent.ExecuteRaised(uiApp);
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }

    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(View previous, View current)
        {
            PreviousActiveView = previous;
            CurrentActiveView = current;
        }
        public View PreviousActiveView { get; }
        public View CurrentActiveView { get; }
    }

    public class DialogBoxShowingEventArgs : EventArgs
    {
        internal int result;
    }

    public class TaskDialogShowingEventArgs : DialogBoxShowingEventArgs
    {
        internal TaskDialogShowingEventArgs(string message) { Message = message; }
        public string Message { get; }
        /// <summary>Answers the dialog with this button instead of the user.</summary>
        public void OverrideResult(int result) { this.result = result; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> ids = new List<ElementId>();
        public ICollection<ElementId> GetElementIds() => new List<ElementId>(ids);
        public void SetElementIds(ICollection<ElementId> elementIds) { ids = elementIds.Distinct().ToList(); }
    }
}

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>The host's main window: here the main window of the host process.</summary>
        public static IntPtr ApplicationWindow => System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
    }
}
