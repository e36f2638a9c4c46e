// Stand-in for the Revit API's database side (RevitAPI.dll): only the members that the add-in calls,
// with plain working bodies. An in-memory document holds elements, categories and worksets; a Revit
// Server model is a file in a folder that stands for its server. Revit itself is not rebuilt:
// RevitStandIn.Session plays the host's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }
    public enum RegenerationOption { Manual, Automatic }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute(TransactionMode mode) : Attribute
    {
        public TransactionMode Mode => mode;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute(RegenerationOption option) : Attribute
    {
        public RegenerationOption Option => option;
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public event EventHandler<DocumentOpeningEventArgs> DocumentOpening;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentSynchronizingWithCentralEventArgs> DocumentSynchronizingWithCentral;

        internal void RaiseDocumentOpening(string pathName) => DocumentOpening?.Invoke(this, new DocumentOpeningEventArgs(pathName));
        internal void RaiseDocumentOpened(Document document) => DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
        internal void RaiseDocumentSynchronizingWithCentral(Document document, string location) =>
            DocumentSynchronizingWithCentral?.Invoke(this, new DocumentSynchronizingWithCentralEventArgs(document, location));
    }

    public class Application
    {
        /// <summary>
        /// Fixed values here, where Revit reports those of the running program.
        /// </summary>
        public string VersionNumber { get; set; } = "2025";
        public string SubVersionNumber { get; set; } = "2025.4";
        public string VersionBuild { get; set; } = "25.4.0.32";
        public string Username { get; set; } = Environment.UserName;
        public List<Document> Documents { get; } = [];

        public Document NewProjectDocument(string templateFileName)
        {
            var document = new Document(this, "") { Content = File.ReadAllBytes(templateFileName) };
            Documents.Add(document);
            return document;
        }

        public void CopyModel(ModelPath sourcePath, string destFilePath, bool overwrite) =>
            File.Copy(sourcePath.LocalFile, destFilePath, overwrite);
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpeningEventArgs(string pathName) : EventArgs
    {
        public string PathName => pathName;
    }

    public class DocumentOpenedEventArgs(Document document) : EventArgs
    {
        public Document Document => document;
    }

    public class DocumentSynchronizingWithCentralEventArgs(Document document, string location) : EventArgs
    {
        public Document Document => document;
        public string Location => location;
    }
}

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        OST_Walls = -2000011,
        OST_Windows = -2000014,
        OST_Doors = -2000023,
        OST_Floors = -2000032,
        OST_Furniture = -2000080,
    }

    public record ElementId(long Value)
    {
        public static ElementId InvalidElementId { get; } = new(-1);
        public ElementId(BuiltInCategory category) : this((long)category) { }
    }

    public record WorksetId(int IntegerValue);

    public record AddInId(Guid Guid);

    public record UpdaterId(AddInId AddInId, Guid Guid);

    public record XYZ(double X, double Y, double Z);

    public class Workset(WorksetId id, string name)
    {
        public WorksetId Id => id;
        public string Name => name;
    }

    public class Category(ElementId id, string name)
    {
        public ElementId Id => id;
        public string Name => name;
    }

    public class Element
    {
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; }
        public Document Document { get; internal set; }
        public bool IsValidObject => Document?.GetElement(Id) == this;
        public string Name { get; set; }
        public Category Category { get; set; }
        public WorksetId WorksetId { get; set; }
        /// <summary>Host side: the id of the element's type.</summary>
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetTypeId() => TypeId;
        public static ChangeType GetChangeTypeAny() => ChangeType.Any;
        public static ChangeType GetChangeTypeElementAddition() => ChangeType.Addition;
        public static ChangeType GetChangeTypeElementDeletion() => ChangeType.Deletion;
    }

    public class FamilySymbol : Element
    {
        public string FamilyName { get; set; }
    }

    public class FamilyInstance : Element
    {
        public FamilySymbol Symbol { get; set; }
    }

    public class View : Element { }

    public class Reference(Element element)
    {
        public ElementId ElementId { get; } = element.Id;
    }

    public class ElementSet : HashSet<Element> { }

    public class CategorySet : HashSet<Category> { }

    public class ModelPath
    {
        /// <summary>Host side: the folder whose subfolders stand for Revit Servers.</summary>
        public static string RevitServerFolder { get; set; } = Path.Combine(Path.GetTempPath(), "RevitServer");

        internal ModelPath(string userVisiblePath) => UserVisiblePath = userVisiblePath;
        internal string UserVisiblePath { get; }
        internal string LocalFile => UserVisiblePath.StartsWith("RSN://", StringComparison.OrdinalIgnoreCase)
            ? Path.Combine(RevitServerFolder, UserVisiblePath.Substring(6))
            : UserVisiblePath;
    }

    public static class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.UserVisiblePath;
        public static ModelPath ConvertUserVisiblePathToModelPath(string path) => new(path);
    }

    public class WorksharingSaveAsOptions
    {
        public bool SaveAsCentral { get; set; }
    }

    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
        internal WorksharingSaveAsOptions WorksharingOptions { get; private set; }
        public void SetWorksharingOptions(WorksharingSaveAsOptions options) => WorksharingOptions = options;
    }

    public class Document(Application application, string pathName)
    {
        readonly Dictionary<ElementId, Element> elements = [];
        readonly List<Workset> worksets = [];
        ModelPath central;
        long nextId = 1000;
        internal byte[] Content = [];

        public Application Application => application;
        public string PathName { get; private set; } = pathName;
        public bool IsWorkshared { get; private set; }
        /// <summary>
        /// Judged here from the .rfa ending of the path, so a family document that is not yet saved
        /// gives false; Revit knows this from the document itself.
        /// </summary>
        public bool IsFamilyDocument => PathName.EndsWith(".rfa", StringComparison.OrdinalIgnoreCase);
        /// <summary>A central model is known by its path, so each local copy of it gives the same GUID.</summary>
        public Guid WorksharingCentralGUID => central == null
            ? Guid.Empty
            : new Guid(MD5.HashData(Encoding.UTF8.GetBytes(central.UserVisiblePath.ToUpperInvariant())));
        internal IList<Workset> Worksets => worksets;

        public ModelPath GetWorksharingCentralModelPath() => central;
        public Element GetElement(ElementId id) => elements.GetValueOrDefault(id);
        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        /// <summary>
        /// Nothing stops a second call here, which adds two more worksets; Revit refuses to enable
        /// worksharing on a document that is already workshared.
        /// </summary>
        public void EnableWorksharing(string worksetNameGridLevel, string worksetName)
        {
            IsWorkshared = true;
            worksets.Add(new Workset(new WorksetId(worksets.Count + 1), worksetNameGridLevel));
            worksets.Add(new Workset(new WorksetId(worksets.Count + 1), worksetName));
        }

        public void SaveAs(ModelPath path, SaveAsOptions options)
        {
            var file = path.LocalFile;
            if (File.Exists(file) && !options.OverwriteExistingFile)
                throw new IOException($"{path.UserVisiblePath} already exists");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, Content);
            if (options.WorksharingOptions?.SaveAsCentral == true)
                central = path;
            PathName = path.UserVisiblePath;
        }

        /// <summary>
        /// No check for the active document here; Revit does not let the API close the active
        /// document.
        /// </summary>
        public bool Close() => Application.Documents.Remove(this);

        /// <summary>
        /// Host side: sets the central model that a workshared document was opened from.
        /// </summary>
        internal void SetCentral(string centralPath)
        {
            central = new ModelPath(centralPath);
            EnableWorksharing("Shared Levels and Grids", "Workset1");
        }

        /// <summary>
        /// Host side: commits a transaction that adds, changes and deletes elements, then runs the
        /// registered updaters whose triggers match.
        /// </summary>
        public void Commit(IEnumerable<Element> added = null, IEnumerable<Element> modified = null, IEnumerable<Element> deleted = null)
        {
            List<Element> add = added?.ToList() ?? [], modify = modified?.ToList() ?? [], delete = deleted?.ToList() ?? [];
            foreach (var element in add)
            {
                element.Document = this;
                element.Id = new ElementId(nextId++);
                element.UniqueId = $"{Guid.NewGuid()}-{element.Id.Value:x8}";
                elements[element.Id] = element;
            }
            delete.ForEach(element => elements.Remove(element.Id));
            UpdaterRegistry.Run(this, add, modify, delete);
        }
    }

    public class FilteredWorksetCollector(Document document)
    {
        /// <summary>
        /// Only the worksets that EnableWorksharing added come back; Revit's collector without
        /// OfKind also returns family, view and standard worksets.
        /// </summary>
        public IList<Workset> ToWorksets() => document.Worksets.ToList();
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementMulticategoryFilter(ICollection<ElementId> categoryIds) : ElementFilter
    {
        public override bool PassesFilter(Element element) => element.Category != null && categoryIds.Contains(element.Category.Id);
    }

    public static class ParameterFilterUtilities
    {
        /// <summary>
        /// Only the five categories of the BuiltInCategory enum come back here; Revit gives every
        /// category that parameter filters accept.
        /// </summary>
        public static ICollection<ElementId> GetAllFilterableCategories() =>
            Enum.GetValues<BuiltInCategory>().Select(category => new ElementId(category)).ToList();
    }

    public enum ChangePriority { Structure, FloorsRoofsStructuralWalls, Annotations }

    public class ChangeType
    {
        internal static readonly ChangeType Any = new(), Addition = new(), Deletion = new();
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    public class UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
    {
        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => added;
        public ICollection<ElementId> GetModifiedElementIds() => modified;
        public ICollection<ElementId> GetDeletedElementIds() => deleted;
    }

    public static class UpdaterRegistry
    {
        static readonly Dictionary<UpdaterId, (IUpdater Updater, List<(ElementFilter Filter, ChangeType Change)> Triggers)> updaters = [];

        public static bool IsUpdaterRegistered(UpdaterId id) => updaters.ContainsKey(id);
        /// <summary>
        /// isOptional is ignored here; in Revit an optional updater lets documents it touched open
        /// without a warning when it is missing.
        /// </summary>
        public static void RegisterUpdater(IUpdater updater, bool isOptional) => updaters.Add(updater.GetUpdaterId(), (updater, []));
        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) => updaters[id].Triggers.Add((filter, change));
        public static void UnregisterUpdater(UpdaterId id) => updaters.Remove(id);

        internal static void Run(Document document, List<Element> added, List<Element> modified, List<Element> deleted)
        {
            foreach (var (updater, triggers) in updaters.Values.ToList())
            {
                List<ElementId> Matching(List<Element> elements, ChangeType change) => elements
                    .Where(element => triggers.Any(t => t.Change == change && t.Filter.PassesFilter(element)))
                    .Select(element => element.Id).ToList();
                var data = new UpdaterData(document, Matching(added, ChangeType.Addition),
                    Matching(modified, ChangeType.Any), Matching(deleted, ChangeType.Deletion));
                if (data.GetAddedElementIds().Count + data.GetModifiedElementIds().Count + data.GetDeletedElementIds().Count > 0)
                    updater.Execute(data);
            }
        }
    }
}
