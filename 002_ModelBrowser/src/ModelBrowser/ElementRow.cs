/*
 * Carries one element's display data behind plain get and set method pairs: the element and its
 * category, name, id and type name, plus design option, creator and editor names with their ids, a
 * row index and a selection flag. No setter checks or notifies. Nothing keeps the stored names and
 * ids in step with the Element object, so whoever fills a row must set each value. Fields never
 * set keep their defaults: null for references and strings, zero for integers, false for the flag.
 */
using System.Diagnostics;
using Autodesk.Revit.DB;

namespace ModelBrowser
{
  public class ElementRow
  {
    /// <summary>
    /// Each backing field carries DebuggerBrowsable Never, which hides it from the debugger's
    /// variable windows.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Element _element;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Category _category;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _name;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _id;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _typeName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _designOptionName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _designOptionId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _creatorName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _creatorId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _editorName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _editorId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _index;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isSelected;

    /// <summary>
    /// Returns the Element reference exactly as it was stored; the row never looks it up again from
    /// a document.
    /// </summary>
    public Element GetElement()
    {
      return _element;
    }

    public void SetElement(Element value)
    {
      _element = value;
    }

    public Category GetCategory()
    {
      return _category;
    }

    public void SetCategory(Category value)
    {
      _category = value;
    }

    public string GetName()
    {
      return _name;
    }

    public void SetName(string value)
    {
      _name = value;
    }

    /// <summary>
    /// The id is stored separately and not read from the element, so the two can disagree if only
    /// one of them is updated.
    /// </summary>
    public int GetId()
    {
      return _id;
    }

    public void SetId(int value)
    {
      _id = value;
    }

    public string GetTypeName()
    {
      return _typeName;
    }

    public void SetTypeName(string value)
    {
      _typeName = value;
    }

    public string GetDesignOptionName()
    {
      return _designOptionName;
    }

    public void SetDesignOptionName(string value)
    {
      _designOptionName = value;
    }

    /// <summary>
    /// Returns zero when no design option id was ever assigned, the same value an explicitly set
    /// zero would give.
    /// </summary>
    public int GetDesignOptionId()
    {
      return _designOptionId;
    }

    public void SetDesignOptionId(int value)
    {
      _designOptionId = value;
    }

    public string GetCreatorName()
    {
      return _creatorName;
    }

    public void SetCreatorName(string value)
    {
      _creatorName = value;
    }

    public int GetCreatorId()
    {
      return _creatorId;
    }

    public void SetCreatorId(int value)
    {
      _creatorId = value;
    }

    public string GetEditorName()
    {
      return _editorName;
    }

    public void SetEditorName(string value)
    {
      _editorName = value;
    }

    public int GetEditorId()
    {
      return _editorId;
    }

    public void SetEditorId(int value)
    {
      _editorId = value;
    }

    /// <summary>
    /// The index is whatever the caller assigned; the row neither computes it nor checks it against
    /// any list.
    /// </summary>
    public int GetIndex()
    {
      return _index;
    }

    public void SetIndex(int value)
    {
      _index = value;
    }

    public bool GetIsSelected()
    {
      return _isSelected;
    }

    /// <summary>
    /// Plain assignment with no change notification, unlike the IsSelected properties on the data
    /// model items.
    /// </summary>
    public void SetIsSelected(bool value)
    {
      _isSelected = value;
    }
  }
}
