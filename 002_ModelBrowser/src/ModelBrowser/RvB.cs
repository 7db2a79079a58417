using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Navigation;
using ModelBrowser.ViewModels;


namespace ModelBrowser;

public class BrowserState {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private TreeScope mode;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private TreeType kind;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int index1;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int index2;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int index3;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int index4;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int index5;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int index6;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int index7;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string text;

    public TreeScope GetMode() {
        return this.mode;
    }

    public void SetMode(TreeScope value) {
        this.mode = value;
    }

    public TreeType GetKind() {
        return this.kind;
    }

    public void SetKind(TreeType value) {
        this.kind = value;
    }

    public int GetIndex1() {
        return this.index1;
    }

    public void SetIndex1(int value) {
        this.index1 = value;
    }

    public int GetIndex2() {
        return this.index2;
    }

    public void SetIndex2(int value) {
        this.index2 = value;
    }

    public int GetIndex3() {
        return this.index3;
    }

    public void SetIndex3(int value) {
        this.index3 = value;
    }

    public int GetIndex4() {
        return this.index4;
    }

    public void SetIndex4(int value) {
        this.index4 = value;
    }

    public int GetIndex5() {
        return this.index5;
    }

    public void SetIndex5(int value) {
        this.index5 = value;
    }

    public int GetIndex6() {
        return this.index6;
    }

    public void SetIndex6(int value) {
        this.index6 = value;
    }

    public int GetIndex7() {
        return this.index7;
    }

    public void SetIndex7(int value) {
        this.index7 = value;
    }

    public string GetText() {
        return this.text;
    }

    public void SetText(string value) {
        this.text = value;
    }

    public void Reset() {
        this.SetMode(TreeScope.Project);
        this.SetKind(TreeType.All);
        this.SetIndex1(-1);
        this.SetIndex2(-1);
        this.SetIndex3(-1);
        this.SetIndex4(-1);
        this.SetIndex5(-1);
        this.SetIndex6(-1);
        this.SetIndex7(-1);
        this.SetText(a.af.퐣());
    }

    public BrowserState() {
        this.SetMode(TreeScope.Project);
        this.SetKind(TreeType.All);
        this.SetIndex1(-1);
        this.SetIndex2(-1);
        this.SetIndex3(-1);
        this.SetIndex4(-1);
        this.SetIndex5(-1);
        this.SetIndex6(-1);
        this.SetIndex7(-1);
        this.SetText(a.af.퐣());
    }
}

public class NotifyPropertyChangedBase : INotifyPropertyChanged {
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
        PropertyChangedEventHandler handler = this.PropertyChanged;
        handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal class Resources {
    private static ResourceManager resourceMan;

    private static CultureInfo resourceCulture;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager {
        get {
            if (Resources.resourceMan == null) {
                Resources.resourceMan = new ResourceManager("ModelBrowser.푙", typeof(Resources).Assembly);
            }

            return Resources.resourceMan;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture {
        get {
            return Resources.resourceCulture;
        }
        set {
            Resources.resourceCulture = value;
        }
    }

    internal Resources() {
    }
}

public class InfoWindow : Window, IComponentConnector {
    private bool contentLoaded;

    public InfoWindow() {
        this.InitializeComponent();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
        폵.푂(e.Uri.ToString());
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "8.0.6.0")]
    public void InitializeComponent() {
        if (!this.contentLoaded) {
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(a.af.퐴폳(), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "8.0.6.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target) {
        switch (connectionId) {
            case 1: {
                    ((Hyperlink)target).RequestNavigate += this.Hyperlink_RequestNavigate;
                    break;
                }
            case 2: {
                    ((Hyperlink)target).RequestNavigate += this.Hyperlink_RequestNavigate;
                    break;
                }
            case 3: {
                    ((Hyperlink)target).RequestNavigate += this.Hyperlink_RequestNavigate;
                    break;
                }
            default: {
                    this.contentLoaded = true;
                    break;
                }
        }
    }
}
