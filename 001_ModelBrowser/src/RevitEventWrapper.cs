/*
 * Lets code outside Revit's API context, such as a modeless window, hand an argument to Revit for
 * later processing. Raise stores the argument under a lock and raises the ExternalEvent. When
 * Revit calls Execute, the stored argument is taken, reset to default, and passed to the subclass.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using System.IO;

namespace ModelBrowser
{
    public abstract class RevitEventWrapper<TType> : IExternalEventHandler
    {
        private object _lock;
        private TType _savedArgs;
        private readonly ExternalEvent _revitEvent;
        public RevitEventWrapper()
        {
            _revitEvent = ExternalEvent.Create(this);
            _lock = new object();
        }
        public void Execute(UIApplication app)
        {
            TType args;
            lock (_lock)
            {
                args = _savedArgs;
                _savedArgs = default;
            }
            Execute(app, args);
        }
        public string GetName()
        {
            return GetType().Name;
        }
        /// <summary>
        /// If Raise is called twice before Revit runs the event, only the last argument is
        /// processed.
        /// </summary>
        public void Raise(TType args)
        {
            lock (_lock)
            {
                _savedArgs = args;
            }
            _revitEvent.Raise();
        }
        public abstract void Execute(UIApplication app, TType args);
    }
}
