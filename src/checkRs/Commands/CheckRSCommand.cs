/*
 * Measures upload speed, download speed and ping to a Revit Server the user picks from rsn.ini for
 * the running Revit version. The largest .rte template under the Templates folder becomes a new
 * project, which is made workshared and saved as central to a fixed server path. That model is
 * then copied back to a local temp file. Each speed is a byte count divided by the timed seconds.
 * The finally block closes the document and removes the temp folder whether or not the test
 * succeeds. IsCommandAvailable enables the command only when an active UI document exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using System.Net.NetworkInformation;
using ElteNo.Helpers;

namespace ElteNo.checkRs.Commands
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class CheckRSCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uidoc = uiApp.ActiveUIDocument;
            Application app = uiApp.Application;
            Document doc = uidoc.Document;
            string version = app.VersionNumber;

            var iniFile = "C:\\ProgramData\\Autodesk\\Revit Server " + version + "\\Config\\rsn.ini";
            if (!File.Exists(iniFile)) { TaskDialog.Show("Внимание", "Файл rsn.ini отсутствует"); return Result.Cancelled; }

            // Blank lines are dropped and names are upper-cased before Distinct, so "srv1" and
            // "SRV1" collapse into one entry; the list is then sorted for display.
            var namesList = File.ReadAllLines(iniFile, Encoding.UTF8)
              .Where(l => !string.IsNullOrEmpty(l.Trim()))
              .Select(l => l.ToUpper())
              .Distinct()
              .OrderBy(l => l)
              .ToList();
            var serverNames = Helpers.Helper.SelectStringsByUser(namesList, "ELTENO.RU, Проверка сервера", "Проверить");
            // A null or empty result means nothing was chosen; when several names are chosen, only
            // the first is tested.
            if (serverNames == null || serverNames.Count == 0) return Result.Cancelled;
            var curServer = serverNames.First();

            var templatesFolder = "C:\\ProgramData\\Autodesk\\RVT " + app.VersionNumber + "\\Templates";
            if (!Directory.Exists(templatesFolder))
            {
                TaskDialog.Show("Внимание", "Папка Templates отсутствует" ); return Result.Cancelled;
            }
            var rteFiles = Directory.GetFiles(templatesFolder, "*.rte", SearchOption.AllDirectories).ToList();
            if (rteFiles.Count == 0)
            {
                TaskDialog.Show("Внимание", "В папке Templates отсутствуют шаблоны"); return Result.Cancelled;
            }
            // The largest template in any subfolder is picked, and its file size is the byte count
            // used for the upload speed.
            var sourceRte = rteFiles.OrderBy(s => new FileInfo(s).Length).Last();
            var rteLength = new FileInfo(sourceRte).Length;


            // Fresh GUID names keep each run's files apart from anything left by earlier runs.
            var tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var tempRte = Path.Combine(tempDir, Guid.NewGuid().ToString("N") + ".rte");
            var tempRvt = Path.Combine(tempDir, Guid.NewGuid().ToString("N") + ".rvt");
            // The server model name is fixed, and OverwriteExistingFile lets each run replace the
            // previous test model.
            var serverPath = "RSN://" + curServer + "/ElteNoSpeedTest.rvt";

            double loadSpeed = 0, downloadSpeed = 0, ping = 0;

            Document tempRteDoc = null;
            try
            {                
                Directory.CreateDirectory(tempDir);

                // Копирую source rte шаблон в темп папку
                File.Copy(sourceRte, tempRte, true);

                // Все копии получают Read-only атрибут, снимаем его
                File.SetAttributes(tempRte, FileAttributes.Normal);

                // Открываю темп rte шаблон
                tempRteDoc = app.NewProjectDocument(tempRte);
                // Включаем worksharing
                tempRteDoc.EnableWorksharing("Grid1", "ws1");

                SaveAsOptions saveAsOptions = new SaveAsOptions { OverwriteExistingFile = true };
                WorksharingSaveAsOptions wsOptions = new WorksharingSaveAsOptions();
                wsOptions.SaveAsCentral = true;
                saveAsOptions.SetWorksharingOptions(wsOptions);

                var sw = new Stopwatch();

                // Загрузка в хранилище
                sw.Start();
                // The upload time covers the whole SaveAs call, including creation of the central
                // model, not only the transfer.
                tempRteDoc.SaveAs(ModelPathUtils.ConvertUserVisiblePathToModelPath(serverPath), saveAsOptions);
                sw.Stop();
                var ts1 = sw.Elapsed;
                sw.Reset();

                // Скачивание из хранилища
                sw.Start();
                app.CopyModel(ModelPathUtils.ConvertUserVisiblePathToModelPath(serverPath), tempRvt, true);
                sw.Stop();
                var ts2 = sw.Elapsed;
                // The download speed uses the size of the copied .rvt rather than the template
                // size.
                var rvtLength = new FileInfo(tempRvt).Length;

                // Speeds are in bytes per second; for example, a 20,000,000-byte template saved in
                // 4 s gives 5,000,000 B/s.
                loadSpeed = rteLength / ts1.TotalSeconds;
                downloadSpeed = rvtLength / ts2.TotalSeconds;
                // If any step above throws, the exception leaves Execute after the cleanup, and no
                // result dialog is shown.
                ping = Helpers.Helper.GetPingTime(curServer);
            }
            finally
            {
                // The document is closed before its folder is deleted. Delete errors are
                // swallowed, so cleanup cannot replace a result or an earlier exception.
                tempRteDoc?.Close();
                if (Directory.Exists(tempDir))
                {
                    var tempDirInfo = new DirectoryInfo(tempDir);
                    try { tempDirInfo.Delete(true); } catch { }
                }
            }

            var res = $"Сервер: {curServer}, Revit: {version}";
            res += $"{Environment.NewLine}Загрузка  на  RevitServer = {Helpers.Helper.SpeedToString(loadSpeed)}{Environment.NewLine}";
            res += $"Скачивание с RevitServer = {Helpers.Helper.SpeedToString(downloadSpeed)}{Environment.NewLine}";
            res += $"Ping = {ping:F1} мсек{Environment.NewLine}";

            TaskDialog.Show("Проверка скорости", res);
            return Result.Succeeded;
        }

        /// <summary>
        /// Without an active UI document, uidoc.Document in Execute would be unavailable, so the
        /// command is disabled.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            UIDocument uiDoc = applicationData.ActiveUIDocument;
            if (uiDoc == null)
                return false;
            return true;
        }
    }
}
