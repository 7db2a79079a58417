using ModelBrowser.Components;
using ModelBrowser.Model;

namespace ModelBrowser.ViewModels
{
    public enum TreeScope { Project, View, Selection }
    public enum TreeType { All, Model, Annotation }
}
