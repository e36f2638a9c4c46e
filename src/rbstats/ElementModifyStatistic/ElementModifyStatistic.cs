/*
 * Collects per-element change records from workshared Revit models and ships them out as JSON.
 * Each ElementModifyInfo snapshots model, element, user and machine data when built, and records
 * wait in three shared bags split by change kind. GetJsonAndClear drains one model path's records
 * into a deduplicated JSON array. SaveFile writes that text to a timestamped file, and SendFiles
 * hands each matching file to an external client process. The server-side dictionaries below are
 * filled and read by RbStatsHelper.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using ElteNo.Helpers;
using ElteNo.rbstats.helpers;

namespace ElteNo.rbstats.ElementModifyStatistic
{
    public class ElementModifyInfo
    {
        /// <summary>
        /// Leaves every property null; Newtonsoft.Json uses this public parameterless constructor
        /// when records come back from the server.
        /// </summary>
        public ElementModifyInfo()
        {
        }

        public ElementModifyInfo(Document doc, string modelPath, string modelId, ElementId elId, string time,
            ElementStatusEnum status)
        {
            // A non-workshared document yields a record whose properties are all null, not an
            // exception.
            if (!doc.IsWorkshared)
                return;
            TimeStamp = time;
            ModelPath = modelPath;
            ModelId = modelId;
            ModelVersion = $"{doc.Application.VersionNumber}::{doc.Application.SubVersionNumber}::{doc.Application.VersionBuild}";
            ElementId = elId.Value.ToString();
            ElementStatus = status.ToString();
            RevitUser = doc.Application.Username;
            Login = System.Environment.UserName;
            MachineName = System.Environment.MachineName;
            // A deleted element can no longer be fetched, so a Delete record keeps only the
            // identity, time, user and machine fields set above.
            if (status == ElementStatusEnum.Delete)
            {
            }
            else
            {
                var el = doc.GetElement(elId);

                // Missing or invalid elements stop here, leaving unique id, category, workset and
                // type null.
                if (el == null)
                    return;
                if (!el.IsValidObject)
                    return;


                ElementUniqueId = el.UniqueId;
                // Built-in categories are stored as their BuiltInCategory enum name and others by
                // display name; an element with no category gives null.
                ElementCategory = el.Category?.IsBuiltInCategory() == true
                    ? el.Category.ConvertToBuiltInCategory().ToString()
                    : el.Category?.Name;
                ElementWorkset = el.GetWorkset()?.Name;


                // Family instances are described as "FamilyName::SymbolName".
                if (el is FamilyInstance inst)
                {
                    ElementType = inst.Symbol.FamilyName + "::" + inst.Symbol.Name;
                }
                else
                {
                    var typeName = el.Name;

                    ElementId typeId = el.GetTypeId();
                    // Other elements with a valid type id get "TypeName::ElementName"; without
                    // one, the element name alone is kept.
                    if (typeId != null && typeId != Autodesk.Revit.DB.ElementId.InvalidElementId)
                    {
                        var type = el.Document.GetElement(typeId);
                        typeName = type.Name + "::" + el.Name;
                    }

                    ElementType = typeName;
                }
            }
        }


        public string ModelId { get; set; }
        public string ModelPath { get; set; }

        public string ModelVersion { get; set; }

        public string ElementId { get; set; }
        public string ElementUniqueId { get; set; }
        public string ElementCategory { get; set; }
        public string ElementType { get; set; }
        public string ElementWorkset { get; set; }
        public string ElementStatus { get; set; }
        public string TimeStamp { get; set; }
        public string RevitUser { get; set; }
        public string Login { get; set; }


        public string MachineName { get; set; }
        /// <summary>
        /// Ip is not set in this file; InnerIp is filled in by GetJsonAndClear at export time.
        /// </summary>
        public string Ip { get; set; }
        public string InnerIp { get; set; }
    }

    public static class ElementModifyStatistic
    {
        /// <summary>
        /// Pending records by change kind, held until GetJsonAndClear takes them; a bag keeps no
        /// insertion order.
        /// </summary>
        public static ConcurrentBag<ElementModifyInfo> DeletedElements = new ConcurrentBag<ElementModifyInfo>();
        public static ConcurrentBag<ElementModifyInfo> AddedElements = new ConcurrentBag<ElementModifyInfo>();
        public static ConcurrentBag<ElementModifyInfo> ModifiedElements = new ConcurrentBag<ElementModifyInfo>();
        /// <summary>
        /// Records loaded from the server, keyed by RbStatsHelper.GetElementDicKey.
        /// </summary>
        public static Dictionary<string, List<ElementModifyInfo>> FromServerElements =
            new Dictionary<string, List<ElementModifyInfo>>();

        /// <summary>
        /// The requested start and end of the last server load, keyed by upper-case server name;
        /// GetAndUpdateStatsData uses them to decide when to reload.
        /// </summary>
        public static Dictionary<string, DateTime> FromServerMaxDate = new Dictionary<string, DateTime>();
        public static Dictionary<string, DateTime> FromServerMinDate = new Dictionary<string, DateTime>();

        /// <summary>
        /// Upper-case model path to model id, rebuilt from scratch on each LoadStatsData.
        /// </summary>
        public static Dictionary<string,string> PathDocumentIdMap =
            new Dictionary<string, string>();
        
        
        /// <summary>
        /// Returns one model path's pending records as an indented JSON array and removes them from
        /// the bags. Paths match ignoring case, and an empty selection yields "[]".
        /// </summary>
        public static string GetJsonAndClear(string modelPath)
        {
            var innerIp = RbStatsHelper.GetInnerIp();

            var allAdded = AddedElements.Where(s => s.ModelPath.ToUpper() == modelPath.ToUpper()).ToList();
            var allModified = ModifiedElements.Where(s => s.ModelPath.ToUpper() == modelPath.ToUpper()).ToList();
            var allDeleted = DeletedElements.Where(s => s.ModelPath.ToUpper() == modelPath.ToUpper()).ToList();

            var allAdded_other = AddedElements.Where(s => s.ModelPath.ToUpper() != modelPath.ToUpper()).ToList();
            var allModified_other = ModifiedElements.Where(s => s.ModelPath.ToUpper() != modelPath.ToUpper()).ToList();
            var allDeleted_other = DeletedElements.Where(s => s.ModelPath.ToUpper() != modelPath.ToUpper()).ToList();


            // The bags are replaced, then refilled with the other paths' records, so only this
            // path's records leave.
            AddedElements = new ConcurrentBag<ElementModifyInfo>();
            ModifiedElements = new ConcurrentBag<ElementModifyInfo>();
            DeletedElements = new ConcurrentBag<ElementModifyInfo>();

            allAdded_other.ForEach(s => AddedElements.Add(s));
            allModified_other.ForEach(s => ModifiedElements.Add(s));
            allDeleted_other.ForEach(s => DeletedElements.Add(s));
            var ret = allAdded
                .Concat(allModified)
                .Concat(allDeleted).ToList();

            ret.ForEach(s => s.InnerIp = innerIp);
            // Drops duplicates by element id, model id, status and timestamp minus its last three
            // characters, keeping the first (Added before Modified before Deleted). Each TimeStamp
            // needs at least three characters.
            ret = ret.GroupBy(s => s.ElementId + s.ModelId + s.ElementStatus + s.TimeStamp.Substring(0, s.TimeStamp.Length - 3))
                .Select(s => s.First())
                .ToList();

            return JsonConvert.SerializeObject(ret, Formatting.Indented);
        }


        public static void SaveFile(string json, string dir)
        {
            // Name is local time to ten-thousandths of a second plus "_rbstat_" with no extension;
            // SendFiles finds files by that suffix.
            var filePath = Path.Combine(dir,
                DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-ffff") + "_rbstat_");

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            File.WriteAllText(filePath, json);
        }

        public static void SendFiles(string jsonDir, string url)
        {
            if (string.IsNullOrWhiteSpace(jsonDir))
                return;

            if (!Directory.Exists(jsonDir))
                return;
            var fileList = Directory
                .GetFiles(jsonDir, "*_rbstat_", SearchOption.TopDirectoryOnly)
                .OrderByDescending(s => s)
                .ToList();
            foreach (var itemPath in fileList)
            {
                // rbStatClient.exe must sit beside the executing assembly; each file starts its
                // own process with -file and -server arguments.
                string filepath = Path.Combine(
                    Path.GetDirectoryName(Assembly
                        .GetExecutingAssembly().Location),
                    "rbStatClient.exe");

                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = filepath,
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                startInfo.ArgumentList.Add($"-file={itemPath}");
                startInfo.ArgumentList.Add($"-server={url}");

                using Process proc = System.Diagnostics.Process.Start(startInfo);
                // The process is not awaited; the pause only spaces out launches, and files are
                // not deleted here.
                Thread.Sleep(1000);
            }
        }
    }
}
