/*
 * Revit add-in entry point that sets up change statistics and a ribbon tab. On startup it fills
 * the shared Helper ribbon and assembly fields and registers a modify-statistic updater. It tracks
 * documents between the opening and opened events in RbStatsHelper.OpeningsDocs. On each
 * synchronisation of a workshared model whose central lives on an "RSN:" server, it probes that
 * server and, only when the probe answers 400, saves and sends the collected statistics. It then
 * adds four command buttons to the "ElteNo" tab, and OnShutdown unregisters the updater fetched
 * for the same add-in id.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;
using ElteNo.Helpers;
using MpLibGeneralRevit;
using ElteNo.checkRs.Commands;
using ElteNo.rbstats;
using ElteNo.rbstats.Commands;
using ElteNo.rbstats.DynamicModelUpdaters;
using ElteNo.rbstats.ElementModifyStatistic;
using ElteNo.rbstats.helpers;
using CheckRSCommand = ElteNo.checkRs.Commands.CheckRSCommand;

namespace ElteNo
{
    public class Init : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            // Both Helper fields must be set first, because the ribbon code below reads
            // Helper.mpRibbon and builds every icon path from Helper.assembly.Location.
            Helper.mpRibbon = new MpRibbon(application);
            Helper.assembly = Assembly.GetExecutingAssembly();

            try {
                // Updater failures are logged and swallowed, so the event handlers and ribbon
                // below are still set up and startup still reports success.
                var updater = rbModifyStatisticUpdater.GetInstance(application.ActiveAddInId);
                updater.Registry(true);
            }
            catch (Exception ex) {
                Helper.SendTgLog(ex);
            }

            application.ControlledApplication.DocumentOpening += (se, e) =>
            {
                // Records when a path began opening; TryAdd keeps the first time if that path is
                // already present. The entry is removed when DocumentOpened fires for the same
                // path.
                RbStatsHelper.OpeningsDocs.TryAdd(e.PathName, DateTime.Now);
            };

            application.ControlledApplication.DocumentOpened += (se, e) => {
                // With no Document there is no path to remove, so the entry added on opening
                // stays.
                if (e.Document is null) return;
                RbStatsHelper.OpeningsDocs.TryRemove(e.Document.PathName, out _);
            };

            application.ControlledApplication.DocumentSynchronizingWithCentral += (sender, e) =>
            {
                try {
                    // Each guard returns quietly, so nothing is sent when there is no path, the
                    // document is not workshared, or the central location is empty or does not
                    // start with "RSN:" (case-insensitive via ToUpper).
                    var path = e?.Document?.PathName;
                    if (path is null) return;

                    if (!e.Document.IsWorkshared)
                    {
                        return;
                    }

                    string serverCentral = e?.Location;
                    if (string.IsNullOrEmpty(serverCentral)) return;

                    if (!serverCentral.ToUpper().StartsWith("RSN:")) return;

                    var serverPing = "http://"
                    + serverCentral.Substring(6)
                        .Split('/')
                        .FirstOrDefault()
                    + ":8080/add";

                    // The GET is waited on synchronously through .Result, so synchronisation waits
                    // for it. The upload goes ahead only if the server answers 400 Bad Request;
                    // any other status returns here, and network errors throw into the catch.
                    using (var client = new HttpClient()) {
                        var result = client.GetAsync(serverPing).Result;
                        if (result.StatusCode != HttpStatusCode.BadRequest) {
                            return;
                        } 
                    }
                    
                    // Built exactly like serverPing, so both hold the same address.
                    var serverUrl = "http://"
                         + serverCentral.Substring(6)
                             .Split('/')
                             .FirstOrDefault()
                         + ":8080/add";

                    var tempPath = Path.Combine(Path.GetTempPath(), "rbstat");
                    
                    // Statistics are fetched for this central location and passed to SaveFile with
                    // the "rbstat" folder under the user's temp path. That same folder and the
                    // server URL then go to SendFiles, which runs after SaveFile.
                    var rbmsjson = ElementModifyStatistic
                        .GetJsonAndClear(serverCentral);

                    ElementModifyStatistic
                        .SaveFile(rbmsjson, tempPath);

                    ElementModifyStatistic
                        .SendFiles(tempPath, serverUrl);

                }
                catch (Exception ex) {
                     // Any exception, including HTTP failures, is logged here instead of
                     // propagating out of the synchronisation handler.
                     Helper.SendTgLog(ex);
                }

            };

            // The tab and panel come from MpRibbon and the AddPushButton calls chain onto the
            // panel. Each button gets a label, a tooltip, 16- and 32-pixel icons from the Images
            // folder beside the add-in assembly, a help address and its command type.
            var esipsTab = Helper.mpRibbon.Tab("ElteNo");
            esipsTab.Panel("Статистика", hiddenPanelTitle: false)
                .AddPushButton(
                "Кто\nпоследний",
                "Находит последних 10 изменений элемента",
                "",
                Path.Combine(
                    Path.GetDirectoryName(Helper.assembly.Location),
                        "Images",
                        "FindLastUser16.png"
                    ),
                Path.Combine(
                    Path.GetDirectoryName(Helper.assembly.Location),
                        "Images",
                        "FindLastUser32.png"
                    ),
                "https://plugins.example/docs/plugins/revitplugins_rbstats",
                typeof(FindLastCommand),
                false,
                typeof(FindLastCommand)
                )
                .AddPushButton("Отчет\nизменения",
                "Показывает табличный отчет по изменениям за загруженный период",
                "",
                Path.Combine(
                    Path.GetDirectoryName(Helper.assembly.Location),
                        "Images",
                        "GetReport16.png"
                    ),
                Path.Combine(
                    Path.GetDirectoryName(Helper.assembly.Location),
                        "Images",
                        "GetReport32.png"
                    ),
                "https://plugins.example/docs/plugins/revitplugins_rbstats",
                typeof(StatsReportCommand),
                false,
                typeof(StatsReportCommand))

                .AddPushButton(
                "Обновить\nданные",
                "Получает данные для отчета с сервера",
                "",
                Path.Combine(
                    Path.GetDirectoryName(Helper.assembly.Location),
                        "Images",
                        "GetStatsInfo16.png"
                    ),
                Path.Combine(
                    Path.GetDirectoryName(Helper.assembly.Location),
                        "Images",
                        "GetStatsInfo32.png"
                    ),
                "https://plugins.example/docs/plugins/revitplugins_rbstats",
                typeof(GetStatsInfoCommand),
                false,
                typeof(GetStatsInfoCommand)
                )
                .AddPushButton(
                "Тест\nRevit сервера",
                "Тестирует скорость Revit сервера",
                "",
                Path.Combine(
                    Path.GetDirectoryName(Helper.assembly.Location),
                        "Images",
                        "CheckRS16.png"
                    ),
                Path.Combine(
                    Path.GetDirectoryName(Helper.assembly.Location),
                        "Images",
                        "CheckRS32.png"
                    ),
                "https://plugins.example/docs/plugins/revitplugins_rstest",
                typeof(CheckRSCommand),
                false,
                typeof(CheckRSCommand)
                );


            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            // The updater is fetched with the same add-in id used at startup and unregistered;
            // unlike startup, a failure here is not caught.
            var updater = rbModifyStatisticUpdater.GetInstance(application.ActiveAddInId);
            updater.UnRegistry();

            return Result.Succeeded;
        }
    }
}
