/*
 * Defers actions to the host's next idle moment. Raise queues the action and raises an external
 * event, and Execute then subscribes to Idling. The idle handler unsubscribes itself before
 * running the queued actions once and clearing them.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;

namespace ElteNo
{
    public class IdlingEventHandler : IExternalEventHandler
    {
        //Singleton
        public static IdlingEventHandler Instance { get { return EventHandlers.Singleton<IdlingEventHandler>.Instance; } }
        private IdlingEventHandler()
        {
            _identifier = Guid.NewGuid().ToString();
            _externalEvent = ExternalEvent.Create(this);
        }

        private void HandleIdling(object sender, IdlingEventArgs e)
        {
            UIApplication app = (UIApplication)sender;
            // Unsubscribing first makes the handler fire for only one idle event.
            app.Idling -= HandleIdling;
            try
            {
                _action?.Invoke(app);
            }
            finally
            {
                _action = null;
            }
        }

        public void Execute(UIApplication app)
        {
            if (_action == null) return;
            app.Idling += HandleIdling;
        }
        /// <summary>
        /// Dropping the queued actions before Execute runs makes it return without subscribing.
        /// </summary>
        public void Cancel()
        {
            _action = null;
        }
        public string GetName() => _identifier;
        public void Raise(Action<UIApplication> action)
        {
            _action = _action == null ? action : _action += action;
            _externalEvent.Raise();
        }
        #region Private-Fields
        private Action<UIApplication> _action;

        string _identifier;
        private readonly ExternalEvent _externalEvent;
        #endregion
    }
}
