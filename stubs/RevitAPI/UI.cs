// Stand-in for the Revit API's user-interface side (RevitAPIUI.dll): only the members that the add-in
// calls, with plain working bodies. The user's answers to task dialogs and picks are queued by the
// host (RevitStandIn.Session or a test); Revit itself is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalEvent
    {
        static readonly List<ExternalEvent> pending = [];
        readonly IExternalEventHandler handler;

        ExternalEvent(IExternalEventHandler handler) => this.handler = handler;

        public static ExternalEvent Create(IExternalEventHandler handler) => new(handler);

        /// <summary>A raised event runs once at the next idle, however often it was raised.</summary>
        public void Raise()
        {
            // Raise returns nothing here, where Revit's Raise returns an ExternalEventRequest.
            if (!pending.Contains(this))
                pending.Add(this);
        }

        /// <summary>Host side: runs the pending handlers; a handler that throws is reported, as Revit does.</summary>
        internal static void RunPending(UIApplication app)
        {
            var now = pending.ToList();
            pending.Clear();
            foreach (var externalEvent in now)
            {
                try { externalEvent.handler.Execute(app); }
                catch (Exception ex) { Console.WriteLine($"[Revit] {externalEvent.handler.GetName()} failed: {ex.Message}"); }
            }
        }
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication(Application application)
    {
        public Application Application => application;
        public UIDocument ActiveUIDocument { get; internal set; }
        public event EventHandler<IdlingEventArgs> Idling;

        internal void RaiseIdling() => Idling?.Invoke(this, new IdlingEventArgs());
    }

    public class UIDocument(Document document, View view)
    {
        public Document Document => document;
        public View ActiveGraphicalView => view;
        public Selection.Selection Selection { get; } = new();
    }

    public class UIControlledApplication(ControlledApplication controlledApplication, AddInId activeAddInId)
    {
        readonly List<(string Tab, RibbonPanel Panel)> panels = [];

        public AddInId ActiveAddInId => activeAddInId;
        public ControlledApplication ControlledApplication => controlledApplication;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        /// <summary>
        /// A tab is added even when one with this name is already there, where Revit throws an
        /// ArgumentException.
        /// </summary>
        public void CreateRibbonTab(string tabName) =>
            UIFramework.RevitRibbonControl.RibbonControl.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName, Title = tabName });

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panelW = new Autodesk.Windows.RibbonPanel
            {
                Source = new Autodesk.Windows.RibbonPanelSource { Id = $"{tabName}_{panelName}", Title = panelName, Name = panelName }
            };
            // A tab that does not exist makes First throw InvalidOperationException, and a panel
            // name already used on the tab is accepted; Revit throws an ArgumentException in each
            // case.
            UIFramework.RevitRibbonControl.RibbonControl.Tabs.First(t => t.Id == tabName).Panels.Add(panelW);
            var panel = new RibbonPanel(panelW);
            panels.Add((tabName, panel));
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) =>
            panels.Where(p => p.Tab == tabName).Select(p => p.Panel).ToList();

        internal void RaiseViewActivated(UIApplication sender, View view) =>
            ViewActivated?.Invoke(sender, new ViewActivatedEventArgs(view));
    }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2, CommandLink3, CommandLink4 }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Close = 8, CommandLink1 = 1001, CommandLink2, CommandLink3, CommandLink4 }

    public class TaskDialog(string title)
    {
        /// <summary>Host side: the user's next answers; with none queued the user closes the dialog.</summary>
        public static Queue<TaskDialogResult> Answers { get; } = new();

        readonly List<string> links = [];

        public string MainInstruction { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => links.Add($"  [{id}] {mainContent}");

        public TaskDialogResult Show()
        {
            Console.WriteLine(string.Join(Environment.NewLine,
                new[] { $"[TaskDialog] {title}", MainInstruction }.Concat(links)));
            return Answers.Count > 0 ? Answers.Dequeue() : TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }

    public class ViewActivatedEventArgs(View currentActiveView) : EventArgs
    {
        public View CurrentActiveView => currentActiveView;
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        /// <summary>Host side: the user's next picks; with none queued the user presses Esc.</summary>
        public Queue<Reference> Picks { get; } = new();

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            Console.WriteLine($"[Pick] {statusPrompt}");
            // The object type and the filter are ignored, so any queued reference is returned; Esc
            // throws System.OperationCanceledException, where Revit throws
            // Autodesk.Revit.Exceptions.OperationCanceledException.
            return Picks.Count > 0 ? Picks.Dequeue() : throw new OperationCanceledException(statusPrompt);
        }
    }
}
