// Stand-in of the Revit API (Autodesk.Revit.DB): a plain in-memory model with only the members that
// Model Browser calls, written from its callers, plus the ways a host creates a document and its
// elements. Not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        OST_Views = -2000100, OST_Reveals, OST_Cameras, OST_Viewers, OST_IOSDetailGroups, OST_IOSModelGroups,
        OST_IOSSplitFaces, OST_StairsStringerCarriage, OST_DPart_TextDefiningFace, OST_EdgeSlab,
        OST_LegendComponents, OST_DisplacementElements, OST_RvtLinks, OST_ReferenceViewerSymbol,
        OST_IOSArrays, OST_TitleBlocks, OST_Schedules
    }

    public enum BuiltInParameter
    {
        ELEM_TYPE_PARAM, HOST_AREA_COMPUTED, CURVE_ELEM_LENGTH, SHEET_NUMBER, SHEET_NAME, ROOM_NUMBER,
        ALL_MODEL_TYPE_NAME, SPACE_ASSOC_LEVEL_BUILDING_NAME, PART_MASS_ID, DATUM_TEXT, BUILDING_CURVE_GSTYLE,
        VIEWPORT_SHEET_NAME, VIEWPORT_SHEET_NUMBER, OPTION_NAME, OPTION_SET_ID, SHEET_GUIDE_GRID
    }

    public enum CategoryType { Model, Annotation, Invalid }
    public enum DisplayUnitType { DUT_MILLIMETERS }
    public enum ViewFamily { Elevation, Section, Detail, ThreeDimensional }
    /// <summary>FloorPlan and DrawingSheet are the kinds that a host's plain views and sheets take.</summary>
    public enum ViewType { FloorPlan, DrawingSheet, Legend, Schedule, ColumnSchedule, PanelSchedule, Report, CostReport, LoadsReport, PresureLossReport }
    public enum WorksetKind { UserWorkset, ViewWorkset }

    public class ElementId
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) : this((int)category) { }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
    }

    public class WorksetId
    {
        public WorksetId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
    }

    /// <summary>
    /// Keeps its coordinates private in this stub, unlike Revit's XYZ, which exposes them as X, Y
    /// and Z.
    /// </summary>
    public class XYZ
    {
        private readonly double x, y, z;
        public XYZ(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.x + b.x, a.y + b.y, a.z + b.z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }

    public static class UnitUtils
    {
        /// <summary>Internal length units are feet.</summary>
        public static double ConvertToInternalUnits(double value, DisplayUnitType unit) => value / 304.8;
    }

    /// <summary>The elements a command was started with.</summary>
    public class ElementSet { }

    /// <summary>Where a placed element stands; null means unplaced.</summary>
    public class Location { }

    public class Category
    {
        public Category(int id, string name, CategoryType type = CategoryType.Model)
        {
            Id = new ElementId(id);
            Name = name;
            CategoryType = type;
        }
        public ElementId Id { get; }
        public string Name { get; }
        public CategoryType CategoryType { get; }
        public List<Category> SubCategories { get; } = new List<Category>();
    }

    public class Settings
    {
        public List<Category> Categories { get; } = new List<Category>();
    }

    public class Parameter
    {
        private readonly Document doc;
        private readonly object value;
        internal Parameter(Document doc, object value) { this.doc = doc; this.value = value; }
        public string AsString() => value as string;
        public double AsDouble() => value is double d ? d : 0;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;
        /// <summary>An id shows as the name of the element it points at.</summary>
        public string AsValueString() => value is ElementId id ? doc.GetElement(id)?.Name : Convert.ToString(value);
    }

    public class Element
    {
        internal Document doc;
        private readonly Dictionary<object, object> parameters = new Dictionary<object, object>();
        internal string creator, lastChangedBy;

        public ElementId Id { get; internal set; }
        public string Name { get; set; } = "";
        public Category Category { get; set; }
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
        public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public DesignOption DesignOption { get; set; }
        public WorksetId WorksetId { get; set; } = new WorksetId(-1);
        public Location Location { get; set; }
        public BoundingBoxXYZ BoundingBox { get; set; }
        /// <summary>The elements that depend on this one, such as the parts made from it.</summary>
        public List<Element> Dependents { get; } = new List<Element>();

        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;
        public ElementId GetTypeId() => TypeId;
        /// <summary>
        /// The view is ignored in this stub, unlike Revit, which can give a box for a view that
        /// differs from the model's.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => BoundingBox;

        /// <summary>
        /// Writes straight into the element with no transaction, whereas Revit changes values
        /// through Parameter.Set inside an open transaction.
        /// </summary>
        public void SetParameter(BuiltInParameter parameter, object value) { parameters[parameter] = value; }
        public void SetParameter(string name, object value) { parameters[name] = value; }

        /// <summary>
        /// The parameters that every element of a kind has follow the model unless they were set: the
        /// type, the type name, a sheet's guide grid and the sheet that a view is placed on.
        /// </summary>
        public Parameter get_Parameter(BuiltInParameter parameter)
        {
            if (parameters.TryGetValue(parameter, out object value)) return new Parameter(doc, value);
            switch (parameter)
            {
                case BuiltInParameter.ELEM_TYPE_PARAM when !(this is ElementType):
                    return new Parameter(doc, TypeId);
                case BuiltInParameter.ALL_MODEL_TYPE_NAME when (this is ElementType ? this : doc.GetElement(TypeId)) is Element type:
                    return new Parameter(doc, type.Name);
                case BuiltInParameter.SHEET_GUIDE_GRID when this is ViewSheet:
                    return new Parameter(doc, ElementId.InvalidElementId);
                case BuiltInParameter.VIEWPORT_SHEET_NAME when this is View:
                case BuiltInParameter.VIEWPORT_SHEET_NUMBER when this is View:
                    Viewport placed = doc.Elements.OfType<Viewport>().FirstOrDefault(vp => vp.ViewId == Id);
                    Element sheet = placed == null ? null : doc.GetElement(placed.OwnerViewId);
                    BuiltInParameter sheetParameter = parameter == BuiltInParameter.VIEWPORT_SHEET_NAME ? BuiltInParameter.SHEET_NAME : BuiltInParameter.SHEET_NUMBER;
                    return new Parameter(doc, sheet?.get_Parameter(sheetParameter)?.AsString());
            }
            // Any other built-in parameter is null here unless it was set, while Revit derives
            // many more from the model, such as a wall's length.
            return null;
        }

        public Parameter LookupParameter(string name) =>
            parameters.TryGetValue(name, out object value) ? new Parameter(doc, value) : null;

        /// <summary>The element itself and its dependents, as far as they pass the filter.</summary>
        public IList<ElementId> GetDependentElements(ElementFilter filter) =>
            new[] { this }.Concat(Dependents).Where(e => filter == null || filter.PassesFilter(e)).Select(e => e.Id).ToList();
    }

    public class ElementType : Element
    {
        public string FamilyName { get; set; } = "";
    }

    public class Family : Element { }
    public class FamilySymbol : ElementType
    {
        public Family Family { get; set; }
    }
    public class FamilyInstance : Element { }
    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; set; }
    }
    public class GraphicsStyle : Element { }
    public class CurveElement : Element
    {
        public Element LineStyle { get; set; }
    }
    public class Wall : Element { }
    public class Panel : Element
    {
        public ElementId HostPanelId { get; set; } = ElementId.InvalidElementId;
        public ElementId FindHostPanel() => HostPanelId;
    }
    public class Opening : Element { }
    public class ImportInstance : Element
    {
        public bool IsLinked { get; set; }
    }
    public class ReferencePlane : Element { }
    public class ReferencePoint : Element { }
    public class Dimension : Element { }
    public class Level : Element
    {
        public double Elevation { get; set; }
    }
    public class Phase : Element { }
    public class DesignOption : Element { }
    public class ProjectInfo : Element
    {
        public string BuildingName { get; set; } = "";
    }
    public class TextNote : Element
    {
        public string Text { get; set; } = "";
        public ElementType Symbol => doc.GetElement(TypeId) as ElementType;
    }
    public class Viewport : Element
    {
        public ElementId ViewId { get; set; }
    }
    public class ScheduleSheetInstance : Element
    {
        public ElementId ScheduleId { get; set; }
    }

    public class LinkElementId
    {
        public LinkElementId(ElementId hostElementId) { HostElementId = hostElementId; }
        public ElementId HostElementId { get; }
    }
    public class Part : Element
    {
        public ElementId SourceElementId { get; set; }
        public IEnumerable<LinkElementId> GetSourceElementIds() => new[] { new LinkElementId(SourceElementId) };
    }

    public class View : Element
    {
        public ViewType ViewType { get; set; }
        public bool IsTemplate { get; set; }
        public Document Document => doc;
    }
    public class View3D : View
    {
        public bool IsSectionBoxActive { get; set; }
    }
    public class ViewSchedule : View
    {
        public bool IsTitleblockRevisionSchedule { get; set; }
    }
    public class ViewSheet : View
    {
        public ViewSheet() { ViewType = ViewType.DrawingSheet; }
        /// <summary>The views of the viewports that stand on this sheet.</summary>
        public ICollection<ElementId> GetAllPlacedViews() =>
            doc.Elements.OfType<Viewport>().Where(vp => vp.OwnerViewId == Id).Select(vp => vp.ViewId).ToList();
    }

    public class ParameterFilterElement : Element
    {
        private readonly List<ElementId> categories;
        private readonly ElementFilter rules;
        public ParameterFilterElement(IEnumerable<ElementId> categories, ElementFilter rules = null)
        {
            this.categories = categories.ToList();
            this.rules = rules;
        }
        public ICollection<ElementId> GetCategories() => categories.ToList();
        /// <summary>Null when the filter has no rules and only its categories count.</summary>
        public ElementFilter GetElementFilter() => rules;
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId categoryId;
        private readonly bool inverted;
        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category)) { }
        public ElementCategoryFilter(ElementId categoryId, bool inverted = false)
        {
            this.categoryId = categoryId;
            this.inverted = inverted;
        }
        public override bool PassesFilter(Element element) => (element.Category?.Id == categoryId) != inverted;
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type type;
        public ElementClassFilter(Type type) { this.type = type; }
        public override bool PassesFilter(Element element) => type.IsInstanceOfType(element);
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> filters;
        public LogicalOrFilter(IList<ElementFilter> filters) { this.filters = filters.ToList(); }
        public override bool PassesFilter(Element element) => filters.Any(f => f.PassesFilter(element));
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;
        /// <summary>
        /// This collector can be enumerated with no filter applied, whereas Revit's throws until
        /// one is.
        /// </summary>
        public FilteredElementCollector(Document doc) { elements = doc.Elements.ToList(); }
        /// <summary>What the view shows: the model elements and the elements drawn in it.</summary>
        public FilteredElementCollector(Document doc, ElementId viewId)
        {
            // Nothing about visibility is checked here, such as hidden elements or the crop
            // region, unlike Revit's view collector, which keeps only elements visible in the
            // view.
            elements = doc.Elements.Where(e => !(e is ElementType) && !(e is View) && (!e.ViewSpecific || e.OwnerViewId == viewId)).ToList();
        }
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);
        public int GetElementCount() => elements.Count();
        public ICollection<ElementId> ToElementIds() => elements.Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        private FilteredElementCollector Where(Func<Element, bool> test)
        {
            elements = elements.Where(test).ToList();
            return this;
        }
    }

    public class Workset
    {
        public Workset(int id, string name, WorksetKind kind)
        {
            Id = new WorksetId(id);
            Name = name;
            Kind = kind;
        }
        public WorksetId Id { get; }
        public string Name { get; }
        public WorksetKind Kind { get; }
    }

    public class WorksetTable
    {
        private readonly Document doc;
        internal WorksetTable(Document doc) { this.doc = doc; }
        public Workset GetWorkset(WorksetId id) => doc.Worksets.FirstOrDefault(w => w.Id.IntegerValue == id.IntegerValue);
    }

    public class FilteredWorksetCollector : IEnumerable<Workset>
    {
        private IEnumerable<Workset> worksets;
        public FilteredWorksetCollector(Document doc) { worksets = doc.Worksets.ToList(); }
        public FilteredWorksetCollector OfKind(WorksetKind kind)
        {
            worksets = worksets.Where(w => w.Kind == kind).ToList();
            return this;
        }
        public IEnumerator<Workset> GetWorksetIterator() => GetEnumerator();
        public IEnumerator<Workset> GetEnumerator() => worksets.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WorksharingTooltipInfo
    {
        internal WorksharingTooltipInfo(string creator, string lastChangedBy)
        {
            Creator = creator;
            LastChangedBy = lastChangedBy;
        }
        public string Creator { get; }
        public string LastChangedBy { get; }
    }

    public static class WorksharingUtils
    {
        public static WorksharingTooltipInfo GetWorksharingTooltipInfo(Document doc, ElementId id)
        {
            Element elem = doc.GetElement(id);
            return new WorksharingTooltipInfo(elem.creator, elem.lastChangedBy);
        }
    }

    public class Document
    {
        private readonly List<Element> elements = new List<Element>();
        private readonly Dictionary<ElementId, Element> elementsById = new Dictionary<ElementId, Element>();
        private int nextId = 1000;

        /// <summary>Opens a new document in the host application.</summary>
        public Document(ApplicationServices.Application app, string title, string pathName = "")
        {
            // Revit gives Document no public constructor, since documents come from the
            // application's open and new-document methods; here constructing one also registers it
            // in app.Documents.
            Application = app;
            Title = title;
            PathName = pathName;
            app.Documents.Add(this);
        }
        public ApplicationServices.Application Application { get; }
        public string Title { get; }
        public string PathName { get; }
        public bool IsWorkshared { get; internal set; }
        public bool IsFamilyDocument { get; set; }
        public Settings Settings { get; } = new Settings();
        public View ActiveView { get; set; }
        /// <summary>The user whose edits the worksharing information records.</summary>
        public string UserName { get; set; } = Environment.UserName;
        public List<Workset> Worksets { get; } = new List<Workset>();
        public List<Phase> Phases => elements.OfType<Phase>().ToList();
        internal IEnumerable<Element> Elements => elements;

        /// <summary>Adds an element to the model and gives it the next free id.</summary>
        public T Add<T>(T elem) where T : Element
        {
            elem.doc = this;
            // Ids count up from 1000 by one per Add, so the third element added gets 1002. Revit
            // has no such Add and assigns ids itself as elements are created in a transaction.
            elem.Id = new ElementId(nextId++);
            elem.creator = elem.lastChangedBy = UserName;
            elements.Add(elem);
            elementsById[elem.Id] = elem;
            return elem;
        }

        public Element GetElement(ElementId id) =>
            id != null && elementsById.TryGetValue(id, out Element elem) ? elem : null;

        public WorksetTable GetWorksetTable() => new WorksetTable(this);
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element { }
    public class RoomTag : Element
    {
        public Room Room { get; set; }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public class AnalyticalModel : Element
    {
        public ElementId PhysicalElementId { get; set; }
        public ElementId GetElementId() => PhysicalElementId;
    }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>Nothing of this namespace is called; Methods.cs imports it.</summary>
    public class Schema { }
}

namespace Autodesk.Revit.DB.Electrical
{
    /// <summary>Nothing of this namespace is called; Methods.cs imports it.</summary>
    public class ElectricalSystem { }
}
