/*
 * Implements three Revit external commands that work on element-change statistics for a workshared
 * model. Each command first passes CanStart, which requires a central model on a Revit Server (an
 * RSN: path) whose host answers an HTTP probe on port 8080. FindLastExecute and StatsReportExecute
 * ask RbStatsHelper for the records of the central model. When none come back, they let the user
 * choose a 60, 180 or 360 day window and fetch that range instead. GetStatsInfoExecute always asks
 * for the window and only reloads data. FindLastExecute then loops over user picks, writing each
 * element's newest change into a FindLastModel shown by a modeless window until it closes;
 * StatsReportExecute passes the records to a modal report.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using ElteNo.rbstats.views;
using ElteNo.rbstats.viewmodels;
using ElteNo.rbstats.helpers;
using ElteNo.rbstats.ElementModifyStatistic;
using ElteNo.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace ElteNo.rbstats.Services
{
    internal class RbStatsCommandFacade : IRbStatsCommandFacade
    {
        /// <summary>
        /// Returns Cancelled with the reason in message when CanStart rejects the model, Failed
        /// with the exception text when a helper call throws, and Succeeded once the window has
        /// been closed.
        /// </summary>
        public Result FindLastExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uidoc = uiApp.ActiveUIDocument;
            Document doc = uidoc.Document;
            FindLastModel last = new FindLastModel();
            // Rejected without any message, before the server probe in CanStart runs.
            if (doc.PathName == null)
            {
                return Result.Cancelled;
            }
            string error = CanStart(doc);
            if (!string.IsNullOrEmpty(error))
            {
                message = error;
                return Result.Cancelled;
            }
            // Default window, kept when the dialog below is closed without choosing a link,
            // because none of the three checks then matches.
            DateTime dateFrom = DateTime.Now - TimeSpan.FromDays(60);
            DateTime dateTo = DateTime.Now;
            // Central model path in user-visible form; together with the central GUID it
            // identifies the model to RbStatsHelper.
            string modelPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(doc.GetWorksharingCentralModelPath());
            List<ElementModifyInfo> rbStatsData = new List<ElementModifyInfo>();
            try
            {
                rbStatsData = RbStatsHelper.GetStatsData(modelPath, doc.WorksharingCentralGUID.ToString());
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }
            // A null or empty result leads to a fetch over a user-chosen range, from dateFrom up
            // to now.
            if (rbStatsData == null || rbStatsData.Count == 0)
            {
                TaskDialog td = new TaskDialog("Внимание")
                {
                    MainInstruction = "Получение данных"
                };
                td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Данные за последние - 60 дней");
                td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Данные за последние - 180 дней");
                td.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Данные за последние - 360 дней");
                TaskDialogResult r = td.Show();

                if (r == TaskDialogResult.CommandLink1)
                {
                    dateFrom = DateTime.Now - TimeSpan.FromDays(60);
                }
                if (r == TaskDialogResult.CommandLink2)
                {
                    dateFrom = DateTime.Now - TimeSpan.FromDays(180);
                }
                if (r == TaskDialogResult.CommandLink3)
                {
                    dateFrom = DateTime.Now - TimeSpan.FromDays(360);
                }
                try
                {
                    rbStatsData = RbStatsHelper.GetAndUpdateStatsData(modelPath, doc.WorksharingCentralGUID.ToString(), dateFrom, dateTo);
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    return Result.Failed;
                }
            }
            bool exit = false;
            // The window is modeless so that picking can continue while it is open; its Closed
            // handler sets exit, which is the only way the loop ends.
            WhoIsLast wi = new WhoIsLast(last);
            wi.Closed += (s, e) => { exit = true; };
            wi.Show();

            string infoText = "Данные не загружены";
            // Guards Min and Max, which throw on an empty sequence; TimeStamp values are compared
            // as strings here.
            if (rbStatsData.Count != 0)
            {
                infoText = $"Загружены данные с {rbStatsData.Min(s => s.TimeStamp)} по {rbStatsData.Max(s => s.TimeStamp)}.";
            }
            last.InfoText = infoText;
            last.InfoText2 = "Для изменения воспользуйтесь командой \"Обновить данные\"";
            do
            {
                Reference r = null;
                try
                {
                    // Accepts elements of every filterable category; the filter is rebuilt on each
                    // pass.
                    ElementMulticategoryFilter emf = new ElementMulticategoryFilter(ParameterFilterUtilities.GetAllFilterableCategories());
                    r = uidoc.Selection.PickObject(ObjectType.Element, new SelectionFilterByElementFilter(emf, null), "Выберите объект в модели");
                    // When the window closed while this pick was pending, the picked element is
                    // discarded and the loop stops.
                    if (exit)
                    {
                        break;
                    }
                }
                catch
                {
                    // A cancelled pick (Esc) throws and lands here; continue in a do-while jumps
                    // to the condition, so the loop stops if the window has closed meanwhile and
                    // otherwise asks again.
                    continue;
                }
                Element modelEl = doc.GetElement(r);
                if (modelEl == null)
                {
                    continue;
                }
                // Records are matched by UniqueId and sorted newest first, so First below is the
                // latest change; at most ten are kept.
                List<ElementModifyInfo> el = rbStatsData.Where(s => s.ElementUniqueId == modelEl.UniqueId).OrderByDescending(s => s.TimeStamp).ToList();
                if (el.Count > 10)
                {
                    el = el.Take(10).ToList();
                }
                // With no record, every field is cleared so the window does not keep showing the
                // previously picked element.
                if (el.Count == 0)
                {
                    last.ChangeType = "";
                    last.ElementCategory = "";
                    last.ElementId = "";
                    last.ElementStatus = "Нет данных";
                    last.LastTime = "";
                    last.LastUser = "";
                }
                else
                {
                    ElementModifyInfo inf = el.First();
                    last.ChangeType = inf.ElementStatus.ToString();
                    last.ElementCategory = inf.ElementCategory;
                    last.ElementId = inf.ElementId;
                    last.ElementStatus = "Элемент был изменен";
                    last.LastTime = inf.TimeStamp;
                    last.LastUser = inf.RevitUser;
                }
            }
            while (!exit);
            return Result.Succeeded;
        }
        /// <summary>
        /// Always asks for a range and reloads data through LoadStatsData without reading any
        /// records back, then confirms with a dialog; the model GUID is not passed here.
        /// </summary>
        public Result GetStatsInfoExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uidoc = uiApp.ActiveUIDocument;
            Document doc = uidoc.Document;
            if (doc.PathName == null)
            {
                return Result.Cancelled;
            }
            string error = CanStart(doc);
            if (!string.IsNullOrEmpty(error))
            {
                message = error;
                return Result.Cancelled;
            }
            string modelPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(doc.GetWorksharingCentralModelPath());
            DateTime dateFrom = DateTime.Now - TimeSpan.FromDays(60);
            DateTime dateTo = DateTime.Now;
            TaskDialog td = new TaskDialog("Внимание")
            {
                MainInstruction = "Получение данных"
            };
            td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Загрузить за последние - 60 дней");
            td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Загрузить за последние - 180 дней");
            td.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Загрузить за последние - 360 дней");
            // Closing the dialog without a choice leaves the 60-day default in place.
            TaskDialogResult r = td.Show();

            if (r == TaskDialogResult.CommandLink1)
            {
                dateFrom = DateTime.Now - TimeSpan.FromDays(60);
            }
            if (r == TaskDialogResult.CommandLink2)
            {
                dateFrom = DateTime.Now - TimeSpan.FromDays(180);
            }
            if (r == TaskDialogResult.CommandLink3)
            {
                dateFrom = DateTime.Now - TimeSpan.FromDays(360);
            }
            try
            {
                RbStatsHelper.LoadStatsData(modelPath, dateFrom, dateTo);
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }
            TaskDialog.Show("Внимание", "Данные обновлены");
            return Result.Succeeded;

        }
        /// <summary>
        /// Same checks and empty-data fallback as FindLastExecute, but the records go to a modal
        /// StatsReport window instead of a pick loop.
        /// </summary>
        public Result StatsReportExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uidoc = uiApp.ActiveUIDocument;
            Document doc = uidoc.Document;
            if (doc.PathName == null)
            {
                return Result.Cancelled;
            }
            string error = CanStart(doc);
            if (!string.IsNullOrEmpty(error))
            {
                message = error;
                return Result.Cancelled;
            }
            string modelPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(doc.GetWorksharingCentralModelPath());
            List<ElementModifyInfo> allData = new List<ElementModifyInfo>();
            try
            {
                allData = RbStatsHelper.GetStatsData(modelPath, doc.WorksharingCentralGUID.ToString());
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }

            // With no stored records, the user picks a range that is fetched from dtFrom to now;
            // closing the dialog keeps 60 days.
            if (allData == null || allData.Count == 0)
            {
                DateTime dtFrom = DateTime.Now - TimeSpan.FromDays(60);
                DateTime dtTo = DateTime.Now;
                TaskDialog td = new TaskDialog("Внимание")
                {
                    MainInstruction = "Получение данных"
                };
                td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Данные за последние - 60 дней");
                td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Данные за последние - 180 дней");
                td.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Данные за последние - 360 дней");
                TaskDialogResult r = td.Show();

                if (r == TaskDialogResult.CommandLink1)
                {
                    dtFrom = DateTime.Now - TimeSpan.FromDays(60);
                }
                if (r == TaskDialogResult.CommandLink2)
                {
                    dtFrom = DateTime.Now - TimeSpan.FromDays(180);
                }
                if (r == TaskDialogResult.CommandLink3)
                {
                    dtFrom = DateTime.Now - TimeSpan.FromDays(360);
                }
                try
                {
                    allData = RbStatsHelper.GetAndUpdateStatsData(modelPath, doc.WorksharingCentralGUID.ToString(), dtFrom, dtTo);
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    return Result.Failed;
                }
            }
            StatsReport sr = new StatsReport(allData);
            // Blocks until the report is closed, so Succeeded is returned only afterwards.
            sr.ShowDialog();
            return Result.Succeeded;
        }

        /// <summary>
        /// Returns an empty string when the model qualifies, otherwise a user-facing reason; the
        /// cheap local checks come first, so only RSN paths reach the network probe.
        /// </summary>
        private string CanStart(Document doc)
        {
            if (doc.IsWorkshared == false)
            {
                return "Модель не для совместной работы";
            }
            string modelPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(doc.GetWorksharingCentralModelPath());
            if (String.IsNullOrEmpty(modelPath))
            {
                return "Модель не для совместной работы";
            }
            // The prefix check is case-insensitive through ToUpper.
            if (!modelPath.ToUpper().StartsWith("RSN:"))
            {
                return "Модель не c Revit сервера";
            }
            var serverAddress = "http://" + modelPath.Substring(6).Split('/').FirstOrDefault() + ":8080/add";
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // .Result blocks the Revit thread until the request completes; network errors
                    // arrive wrapped in AggregateException.
                    var response = client.GetAsync(serverAddress).Result;
                    // Only a 400 BadRequest reply is accepted as the expected server; any other
                    // status, 200 included, rejects the model.
                    if (!(response.StatusCode == HttpStatusCode.BadRequest))
                    {
                        return "Модель не c сервера ELTENO.RU";
                    }
                }
                catch (AggregateException)
                {
                    return "Модель не c сервера ELTENO.RU";
                }
            }
            return "";
        }
    }
}
