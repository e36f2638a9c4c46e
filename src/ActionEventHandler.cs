/*
 * Queues actions to run inside the host's external-event context. Raise stores or combines the
 * action and raises the event. The host later calls Execute, which runs every queued action once
 * and clears the queue even when one throws.
 */
using Autodesk.Revit.UI;
using System;

namespace ElteNo
{
    public class ActionEventHandler: IExternalEventHandler
    {
        //Singleton
        public static ActionEventHandler Instance { get { return EventHandlers.Singleton<ActionEventHandler>.Instance; } }
        private ActionEventHandler() 
        {            
            _identifier = Guid.NewGuid().ToString();
            _externalEvent = ExternalEvent.Create(this);
        }

        private Action<UIApplication> _action;
        private string _identifier;
        private readonly ExternalEvent _externalEvent;

        public void Execute(UIApplication app)
        {
            if (_action == null)
                return;
            try
            {
                _action(app);
            }
            finally
            {
                _action = null;
            }
        }
        public string GetName() => _identifier;
        public void Raise(Action<UIApplication> action)
        {
            // Calls made before Execute runs combine into one delegate, so they all run in call
            // order in a single pass.
            _action = _action == null ? action : (_action += action);
            _externalEvent.Raise();
        }
    }
}
