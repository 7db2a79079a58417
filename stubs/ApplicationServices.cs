// Stand-in of the Revit API (Autodesk.Revit.ApplicationServices, Autodesk.Revit.DB.Events,
// Autodesk.Revit.Attributes): the host application, its document events and the command attribute,
// with only the members that Model Browser calls. Not Autodesk's code.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class DocumentSet : List<Document>
    {
        public int Size => Count;
    }

    public class Application
    {
        /// <summary>
        /// Revit's Application cannot be built by callers; in this stub the host creates it and
        /// chooses the version string.
        /// </summary>
        public Application(string versionNumber) { VersionNumber = versionNumber; }
        public string VersionNumber { get; }
        public DocumentSet Documents { get; } = new DocumentSet();

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<DocumentWorksharingEnabledEventArgs> DocumentWorksharingEnabled;

        /// <summary>Tells the handlers what a committed change added, modified and deleted.</summary>
        public void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);

        public void CloseDocument(Document doc)
        {
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(doc));
            Documents.Remove(doc);
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs());
        }

        public void EnableWorksharing(Document doc)
        {
            doc.IsWorkshared = true;
            DocumentWorksharingEnabled?.Invoke(this, new DocumentWorksharingEnabledEventArgs(doc));
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document doc;
        private readonly ICollection<ElementId> added, modified, deleted;
        private readonly ICollection<string> transactionNames;
        public DocumentChangedEventArgs(Document doc, ICollection<ElementId> added, ICollection<ElementId> modified,
            ICollection<ElementId> deleted, params string[] transactionNames)
        {
            this.doc = doc;
            this.added = added;
            this.modified = modified;
            this.deleted = deleted;
            this.transactionNames = transactionNames;
        }
        public Document GetDocument() => doc;
        public ICollection<ElementId> GetAddedElementIds() => added;
        public ICollection<ElementId> GetModifiedElementIds() => modified;
        public ICollection<ElementId> GetDeletedElementIds() => deleted;
        public ICollection<string> GetTransactionNames() => transactionNames;
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        public DocumentClosingEventArgs(Document doc) { Document = doc; }
        public Document Document { get; }
    }

    /// <summary>
    /// Carries nothing in this stub, unlike Revit's, which gives the closed document's id and the
    /// status of the close.
    /// </summary>
    public class DocumentClosedEventArgs : EventArgs { }

    public class DocumentWorksharingEnabledEventArgs : EventArgs
    {
        private readonly Document doc;
        public DocumentWorksharingEnabledEventArgs(Document doc) { this.doc = doc; }
        public Document GetDocument() => doc;
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is dropped in this stub; Revit's attribute keeps it in its Mode property.
        /// </summary>
        public TransactionAttribute(TransactionMode mode) { }
    }
}
