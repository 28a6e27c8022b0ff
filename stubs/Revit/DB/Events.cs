// Stand-in for the Revit API (Autodesk.Revit.DB.Events): the document events the add-ins handle.
using System;

namespace Autodesk.Revit.DB.Events
{
    public enum RevitAPIEventStatus { Succeeded = 0 }

    /// <summary>The stand-in raises an event when what it tells of has happened: it always succeeded.</summary>
    public class RevitAPIEventArgs : EventArgs
    {
        public RevitAPIEventStatus Status => RevitAPIEventStatus.Succeeded;
    }

    public class DocumentOpenedEventArgs : RevitAPIEventArgs
    {
        internal DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : RevitAPIEventArgs
    {
        internal DocumentClosingEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosedEventArgs : RevitAPIEventArgs
    {
        internal DocumentClosedEventArgs() { }
    }
}
