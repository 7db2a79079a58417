/*
 * Declares the TreeScope and TreeType enumerations, three named values each.
 */
using ModelBrowser.Components;

namespace ModelBrowser.ViewModels
{
    public enum TreeScope { Project, View, Selection }
    public enum TreeType { All, Model, Annotation }
}
