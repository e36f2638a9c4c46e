/*
 * Revit dynamic model updater that records the added, deleted and modified element ids of
 * workshared documents as ElementModifyInfo entries in the static lists of ElementModifyStatistic.
 * Execute runs during the change: it captures the ids and a timestamp, then hands the building of
 * entries to IdlingEventHandler.Raise so that work runs later. Registry registers the updater and
 * its triggers, and UnRegistry removes it. The application id and updater id are static, so every
 * instance shares them.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElteNo.Helpers;
using ElteNo.rbstats.ElementModifyStatistic;
using ElteNo.rbstats.helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElteNo.rbstats.DynamicModelUpdaters
{
    public class rbModifyStatisticUpdater : IUpdater
    {
        /// <summary>
        /// Every constructor call overwrites these static fields, so GetUpdaterId on any instance
        /// returns the id from the most recent construction.
        /// </summary>
        private static AddInId _appId;
        private static UpdaterId _updaterId;
        private static rbModifyStatisticUpdater Instance;
        /// <summary>
        /// Lazy single instance: the id is used only on the first call, and ids passed later are
        /// ignored.
        /// </summary>
        public static rbModifyStatisticUpdater GetInstance(AddInId id)
        {
            if (Instance == null)
            {
                Instance = new rbModifyStatisticUpdater(id);
            }
            return Instance;
        }


        /// <summary>
        /// Constructor for elements update dynamic model
        /// </summary>
        public rbModifyStatisticUpdater(AddInId id)
        {
            _appId = id;
            // A fixed GUID keeps the updater id the same in every session.
            _updaterId = new UpdaterId(_appId, new Guid("9E08D9DA-79B1-41E2-9384-964D476E6B36"));

        }


        /// <summary>
        /// Method on change elements in document 
        /// </summary>
        /// <param name="data"></param>
        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();


            if (doc is null)
            {

                return;
            }

            // Documents that are not workshared are skipped, so no entries are recorded for them.
            if (doc.IsWorkshared is false)
            {

                return;
            }



            // Documents whose PathName is a key in OpeningsDocs are ignored.
            if (RbStatsHelper.OpeningsDocs.ContainsKey(doc?.PathName) == true) return;

            // The ids and the timestamp are captured into locals, so the deferred callback records
            // this change event with the time of the change rather than the time it runs.
            ICollection<ElementId> added = data.GetAddedElementIds();
            ICollection<ElementId> deleted = data.GetDeletedElementIds();
            ICollection<ElementId> modified = data.GetModifiedElementIds();
            DateTime dt = DateTime.Now;
            // Any exception is swallowed. All three lists are built before any entry is appended,
            // so a failure while building leaves the statistics unchanged for this event.
            IdlingEventHandler.Instance.Raise((uiapp) =>
            {
                try
                {

                    // Sortable 24-hour timestamp text shared by every entry from this event.
                    string time = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    string modelPath = doc.GetModelFilePath();
                    string modelId = doc.WorksharingCentralGUID.ToString();
                    List<ElementModifyInfo> addedInfos = added.Select(s => new ElementModifyInfo(doc, modelPath, modelId, s, time, ElementStatusEnum.Add)).ToList();
                    List<ElementModifyInfo> deletedInfos = deleted.Select(s => new ElementModifyInfo(doc, modelPath, modelId, s, time, ElementStatusEnum.Delete)).ToList();
                    List<ElementModifyInfo> modifiedInfos = modified.Select(s => new ElementModifyInfo(doc, modelPath, modelId, s, time, ElementStatusEnum.Modify)).ToList();
                    addedInfos.ForEach(s => ElementModifyStatistic.ElementModifyStatistic.AddedElements.Add(s));
                    deletedInfos.ForEach(s => ElementModifyStatistic.ElementModifyStatistic.DeletedElements.Add(s));
                    modifiedInfos.ForEach(s => ElementModifyStatistic.ElementModifyStatistic.ModifiedElements.Add(s));

                }
                catch (Exception)
                {
                }
            });


        }
        public string GetAdditionalInformation()
        {
            return "";
        }
        public ChangePriority GetChangePriority()
        {
            return ChangePriority.Structure;
        }
        public UpdaterId GetUpdaterId()
        {
            return _updaterId;
        }
        public string GetUpdaterName()
        {
            // The name comes from the runtime type.
            return GetType().Name;
        }
        /// <summary>
        /// If the id is already registered, the method returns without adding triggers, so repeated
        /// calls do not duplicate them.
        /// </summary>
        public void Registry(bool isOptional = true)
        {
            if (UpdaterRegistry.IsUpdaterRegistered(GetUpdaterId()))
            {
                return;
            }
            UpdaterRegistry.RegisterUpdater(this, isOptional);
            ElementMulticategoryFilter categoryFilter = new ElementMulticategoryFilter(ParameterFilterUtilities.GetAllFilterableCategories());
            // The filter covers every filterable category. The change-type-any trigger covers
            // modifications, and the addition and deletion triggers are added as their own
            // triggers.
            UpdaterRegistry.AddTrigger(GetUpdaterId(), categoryFilter, Element.GetChangeTypeAny());
            UpdaterRegistry.AddTrigger(GetUpdaterId(), categoryFilter, Element.GetChangeTypeElementAddition());
            UpdaterRegistry.AddTrigger(GetUpdaterId(), categoryFilter, Element.GetChangeTypeElementDeletion());

        }
        public void UnRegistry()
        {
            if (UpdaterRegistry.IsUpdaterRegistered(GetUpdaterId()))
            {
                UpdaterRegistry.UnregisterUpdater(GetUpdaterId());
            }
        }
    }
}
