// Does Revit's part for Model Browser, and no more, on the Revit stand-in in stubs/: reads the add-in's
// manifest, loads and starts the add-in, opens a small document and clicks the ribbon button.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // The manifest comes from the first argument, else ModelBrowser.addin in the working
            // folder. Making the path absolute gives a folder to resolve the assembly against.
            string manifestPath = Path.GetFullPath(args.Length > 0 ? args[0] : "ModelBrowser.addin");
            // These lines run before the try, so a missing file, or a manifest without an AddIn or
            // Assembly element, ends the program with an unhandled exception instead of the
            // Stopped message and exit code 1.
            XElement addIn = XDocument.Load(manifestPath).Root.Element("AddIn");
            string assemblyPath = Path.Combine(Path.GetDirectoryName(manifestPath), addIn.Element("Assembly").Value);

            var app = new Application("2021");
            var uiApp = new UIApplication(app);
            var uiControlledApp = new UIControlledApplication(uiApp);
            try
            {
                Type appType = Assembly.LoadFrom(assemblyPath).GetType(addIn.Element("FullClassName").Value, true);
                var addInApp = (IExternalApplication)Activator.CreateInstance(appType);
                SetUpWpf();
                Console.WriteLine("OnStartup: " + addInApp.OnStartup(uiControlledApp));

                Document doc = OpenDocument(app);
                uiApp.ActiveUIDocument = new UIDocument(uiApp, doc);
                uiControlledApp.Idle();

                // The click: the command that the button names is created and executed.
                PushButton button = uiControlledApp.GetRibbonPanels().SelectMany(p => p.GetItems()).First();
                Console.WriteLine("Button: " + button.ItemText + " runs " + button.ClassName);
                // The command is loaded from the assembly and class that the button names, and a
                // new command object is made for this click. If no ribbon item exists, First has
                // already thrown and the catch returns 1.
                var command = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, true));
                // Execute can write a message back through this ref argument, so it starts empty.
                string message = "";
                Console.WriteLine("Execute: " + command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()));

                // Revit's message loop: idle time, with the raised external events, until Enter.
                Task<string> end = Task.Run(() => Console.ReadLine());
                // Enter is awaited on a pool thread, so this STA thread stays free to pump window
                // messages and give idle time, at most about 20 times a second because of the 50
                // ms pause.
                do
                {
                    System.Windows.Forms.Application.DoEvents();
                    uiControlledApp.Idle();
                    Thread.Sleep(50);
                } while (!end.IsCompleted);
                // OnShutdown is reached only after Enter; an exception in the loop goes to the
                // catch without it.
                Console.WriteLine("OnShutdown: " + addInApp.OnShutdown(uiControlledApp));
                return 0;
            }
            catch (Exception e)
            {
                // GetBaseException unwraps the TargetInvocationException that
                // Activator.CreateInstance puts around a throwing constructor, so the inner
                // cause's message is shown.
                Console.WriteLine("Stopped: " + e.GetBaseException().Message);
                return 1;
            }
        }

        /// <summary>Revit's process has WPF's Application set up, so pack:// URIs, such as the button images', resolve there.</summary>
        static void SetUpWpf()
        {
            // The instance is not kept: its constructor makes it Application.Current, and
            // OnExplicitShutdown stops it from shutting down when the last window closes. Only one
            // WPF Application can be created in an AppDomain, so this runs once.
            new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
        }

        /// <summary>Walls with their type and level, a door, a floor plan and a sheet that shows it.</summary>
        static Document OpenDocument(Application app)
        {
            var doc = new Document(app, "Sample Project", "Sample Project.rvt");
            Category AddCategory(int id, string name, CategoryType type = CategoryType.Model)
            {
                var category = new Category(id, name, type);
                doc.Settings.Categories.Add(category);
                return category;
            }
            // Views takes the built-in id, so filters on BuiltInCategory.OST_Views match the plan.
            // The other ids are small negatives, apart from the built-in values, which start at
            // -2000100. Rooms, Areas and Spaces get no elements.
            Category views = AddCategory((int)BuiltInCategory.OST_Views, "Views", CategoryType.Annotation);
            AddCategory(-101, "Rooms");
            AddCategory(-102, "Areas");
            AddCategory(-103, "Spaces");
            Category walls = AddCategory(-104, "Walls");
            Category doors = AddCategory(-105, "Doors");
            Category levels = AddCategory(-106, "Levels", CategoryType.Annotation);
            Category sheets = AddCategory(-107, "Sheets", CategoryType.Annotation);
            Category viewports = AddCategory(-108, "Viewports", CategoryType.Annotation);

            // Ids follow the order of Add from 1000: project information 1000, phase 1001, level
            // 1002, wall type 1003, walls 1004 and 1005, door family 1006, door type 1007, door
            // 1008, plan 1009, sheet 1010, viewport 1011.
            doc.Add(new ProjectInfo { BuildingName = "Sample Building" });
            Phase phase = doc.Add(new Phase { Name = "New Construction" });
            Level level = doc.Add(new Level { Name = "Level 1", Category = levels });

            ElementType wallType = doc.Add(new ElementType { Name = "Generic - 200mm", FamilyName = "Basic Wall", Category = walls });
            for (int i = 0; i < 2; i++)
            {
                doc.Add(new Wall { Name = wallType.Name, Category = walls, TypeId = wallType.Id, LevelId = level.Id, CreatedPhaseId = phase.Id, Location = new Location() });
            }
            Family doorFamily = doc.Add(new Family { Name = "Single-Flush" });
            FamilySymbol doorType = doc.Add(new FamilySymbol { Name = "0915 x 2134mm", FamilyName = doorFamily.Name, Family = doorFamily, Category = doors });
            doc.Add(new FamilyInstance { Name = doorType.Name, Category = doors, TypeId = doorType.Id, LevelId = level.Id, CreatedPhaseId = phase.Id, Location = new Location() });

            View plan = doc.Add(new View { Name = "Level 1", Category = views, ViewType = ViewType.FloorPlan });
            ViewSheet sheet = doc.Add(new ViewSheet { Name = "Plans", Category = sheets });
            // With these set, the plan's VIEWPORT_SHEET_NUMBER reads A101: get_Parameter finds
            // viewport 1011 showing plan 1009 and reads the number from its owner, sheet 1010.
            sheet.SetParameter(BuiltInParameter.SHEET_NUMBER, "A101");
            sheet.SetParameter(BuiltInParameter.SHEET_NAME, "Plans");
            doc.Add(new Viewport { Name = "Title w Line", Category = viewports, ViewId = plan.Id, OwnerViewId = sheet.Id });
            doc.ActiveView = plan;
            return doc;
        }
    }
}
