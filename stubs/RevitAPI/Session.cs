// Stand-in for Revit the host program, which is not rebuilt: it plays the host's part for an add-in.
// It loads an add-in from its .addin manifest, opens documents, activates views, idles, synchronizes
// with central and clicks buttons, raising the events and running the updaters and external events
// that Revit would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitStandIn
{
    public class Session
    {
        readonly List<(IExternalApplication AddIn, UIControlledApplication Application)> addIns = [];

        public Session()
        {
            UIApplication = new UIApplication(Application);
            UIFramework.RevitRibbonControl.RibbonControl = new Autodesk.Windows.RibbonControl();
            UIFramework.RevitRibbonControl.RibbonControl.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = "Modify", Title = "Modify" });
        }

        public Application Application { get; } = new();
        public ControlledApplication ControlledApplication { get; } = new();
        public UIApplication UIApplication { get; }

        /// <summary>
        /// Loads the application add-in that a manifest names and starts it. An add-in that fails to
        /// start is reported and the session goes on, as in Revit.
        /// </summary>
        public UIControlledApplication LoadAddIn(string manifestPath)
        {
            var manifest = XDocument.Load(manifestPath).Root.Element("AddIn");
            var assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifestPath)), (string)manifest.Element("Assembly")));
            var className = (string)manifest.Element("FullClassName");
            var addIn = (IExternalApplication)Activator.CreateInstance(assembly.GetType(className, true));
            var application = new UIControlledApplication(ControlledApplication, new AddInId(Guid.Parse((string)manifest.Element("ClientId"))));
            addIns.Add((addIn, application));
            try
            {
                addIn.OnStartup(application);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Revit] {className} failed to start: {ex.GetType().Name}: {ex.Message}");
            }
            return application;
        }

        public void Shutdown()
        {
            addIns.ForEach(a => a.AddIn.OnShutdown(a.Application));
            addIns.Clear();
        }

        /// <summary>
        /// Opens a local file, or a local copy of a workshared model whose central is centralPath,
        /// and activates its view. whileOpening runs between DocumentOpening and DocumentOpened, as an
        /// upgrade of an older model does.
        /// </summary>
        public Document OpenDocument(string pathName, string centralPath = null, Action<Document> whileOpening = null)
        {
            ControlledApplication.RaiseDocumentOpening(pathName);
            var document = new Document(Application, pathName);
            if (centralPath != null)
                document.SetCentral(centralPath);
            Application.Documents.Add(document);
            whileOpening?.Invoke(document);
            ControlledApplication.RaiseDocumentOpened(document);
            ActivateView(new View { Name = "Level 1", Document = document });
            return document;
        }

        public void ActivateView(View view)
        {
            UIApplication.ActiveUIDocument = new UIDocument(view.Document, view);
            addIns.ForEach(a => a.Application.RaiseViewActivated(UIApplication, view));
        }

        /// <summary>Runs the pending external events, then raises Idling.</summary>
        public void Idle()
        {
            ExternalEvent.RunPending(UIApplication);
            UIApplication.RaiseIdling();
        }

        public void SynchronizeWithCentral(Document document) =>
            ControlledApplication.RaiseDocumentSynchronizingWithCentral(document,
                ModelPathUtils.ConvertModelPathToUserVisiblePath(document.GetWorksharingCentralModelPath()));

        public Result Click(PushButton button, out string message) =>
            RunCommand(button.Data.AssemblyName, button.Data.ClassName, button.Data.AvailabilityClassName, out message);

        /// <summary>
        /// Runs a command as its button does: a command that is not available does not run; the
        /// message of a command that did not succeed is shown.
        /// </summary>
        public Result RunCommand(string assemblyPath, string className, string availabilityClassName, out string message)
        {
            message = "";
            var assembly = Assembly.LoadFrom(assemblyPath);
            if (availabilityClassName != null
                && !((IExternalCommandAvailability)Activator.CreateInstance(assembly.GetType(availabilityClassName, true)))
                    .IsCommandAvailable(UIApplication, new CategorySet()))
            {
                Console.WriteLine($"[Revit] {className} is not available");
                return Result.Cancelled;
            }
            var command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(className, true));
            var result = command.Execute(new ExternalCommandData { Application = UIApplication }, ref message, new ElementSet());
            if (result != Result.Succeeded && !string.IsNullOrEmpty(message))
                Console.WriteLine($"[Revit] {message}");
            return result;
        }
    }
}
