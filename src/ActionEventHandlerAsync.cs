/*
 * Runs a function inside the host's external-event context and lets the caller await its
 * completion. RaiseAsync stores the function, raises the event and awaits a shared completion
 * source. Execute completes that source with the result or the thrown exception, then clears both
 * fields.
 */
using System;
using Autodesk.Revit.UI;
using System.Threading.Tasks;

namespace ElteNo
{
    public class ActionEventHandlerAsync<T> : IExternalEventHandler
    {
        //Singleton
        public static ActionEventHandlerAsync<T> Instance { get { return EventHandlers.Singleton<ActionEventHandlerAsync<T>>.Instance; } }
        private ActionEventHandlerAsync()
        {
            _identifier = Guid.NewGuid().ToString();
            _externalEvent = ExternalEvent.Create(this);
        }
        private Func<UIApplication, T> _func;
        private TaskCompletionSource<T> _resultTask;
        string _identifier;
        private readonly ExternalEvent _externalEvent;

        public void Execute(UIApplication app)
        {
            try
            {
                try
                {
                    // When several functions have been combined, all run in order and the last
                    // one's return value becomes the result.
                    T result = _func(app);
                    _resultTask.SetResult(result);
                }
                catch (Exception e)
                {
                    _resultTask.SetException(e);
                }
            }
            finally
            {
                _func = null;
                _resultTask = null;
            }
        }
        public string GetName() => _identifier;
        public async Task RaiseAsync(Func<UIApplication, T> func)
        {
            _func = _func == null ? func : (_func += func);
            if (_resultTask == null)
                _resultTask = new TaskCompletionSource<T>();
            var resultTask = _resultTask;

            _externalEvent.Raise();

            await resultTask.Task;
        }
    }
}
