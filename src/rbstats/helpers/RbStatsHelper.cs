/*
 * Reads element change records back from a statistics server on the central model's host, caches
 * them in ElementModifyStatistic's dictionaries, and finds the machine's inner IP for outgoing
 * records. LoadStatsData fetches a zipped JSON list for a date range and fills those caches.
 * GetStatsData only reads the cache, while GetAndUpdateStatsData first reloads when the cache is
 * empty, its end date is over a day old or its start is later than requested, then filters by
 * time. Both cache keys are built from the server name parsed out of the central model path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using ElteNo.rbstats.ElementModifyStatistic;

namespace ElteNo.rbstats.helpers
{
    public static class RbStatsHelper
    {
        /// <summary>
        /// Prefers the IPv4 address of an interface whose description contains the searched name in
        /// any case, even if that interface is down; otherwise the first interface that is up with
        /// a private address. Returns null when neither exists.
        /// </summary>
        public static string GetInnerIp()
        {
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // Each interface keeps only its first IPv4 unicast address, or null.
            var networkInterfaceList = networkInterfaces.Select(s => new
                {
                    s.Id, name = s.Name, desc = s.Description,
                    s.OperationalStatus,
                    ip = s.GetIPProperties().UnicastAddresses
                        .Where(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        .Select(a => a.Address)
                        .FirstOrDefault()
                })
                .ToList();


            var wgVPN = networkInterfaceList
                .FirstOrDefault(s => s.desc.ToUpper().Contains("WireGuard".ToUpper()));
            if (wgVPN?.ip != null)
            {
                return wgVPN.ip.ToString();
            }

            return networkInterfaceList.FirstOrDefault(s =>
                    s.OperationalStatus == OperationalStatus.Up && s.ip != null && IsPrivateIP(s.ip))
                ?.ip?.ToString();
        }

        public static bool IsPrivateIP(IPAddress ipAddress)
        {
            byte[] bytes = ipAddress.GetAddressBytes();

            if (bytes[0] == 10)
                return true;

            if (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31)
                return true;

            if (bytes[0] == 192 && bytes[1] == 168)
                return true;

            return false;
        }

        /// <summary>
        /// Blocking POST to port 8080 of the central model's server for records between mindtv and
        /// maxdtv; a non-success status throws before any temp folder exists.
        /// </summary>
        public static void LoadStatsData(string centralModelPath, DateTime mindtv, DateTime maxdtv)
        {
            // Skips the first six characters and takes the text up to the next '/': a remainder of
            // "srv/proj/m.rvt" yields "srv".
            var serverName = centralModelPath.Substring(6)
                .Split(new char[] { '/' })
                .FirstOrDefault();
            var url = "http://" + serverName + ":8080/getDate";

            // key is 7 to 19 hex characters, since Random.Next's upper bound is exclusive, and hk
            // is one longer; both go in the query and, joined, in the body.
            string key = Guid.NewGuid().ToString("N").Substring(0, new Random().Next(7, 20));
            string hk = Guid.NewGuid().ToString("N").Substring(0, key.Length + 1);
            string smindtv = mindtv.ToString("yyyy-MM-dd HH:mm:ss");
            string smaxdtv = maxdtv.ToString("yyyy-MM-dd HH:mm:ss");

            url = $"{url}?key={key}&hk={hk}&dtstart={smindtv}&dtend={smaxdtv}";

            using var client = new HttpClient();
            var response = client.PostAsync(url, new StringContent(key + hk)).Result;

            response.EnsureSuccessStatusCode();

            // The body is a zip holding a UTF-8 JSON file named "data", unpacked in a fresh temp
            // folder that the finally block deletes recursively.
            var responseBody = response.Content.ReadAsByteArrayAsync().Result;
            var filepath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var directory = Directory.CreateDirectory(filepath);
            try
            {
                // Сохраняем zip-файл в указанную папку
                string zipPath = Path.Combine(filepath, "zipf");
                File.WriteAllBytes(zipPath, responseBody);

                // Распаковываем ZIP-архив
                ZipFile.ExtractToDirectory(zipPath, filepath);

                //заполняем данные
                string text = File.ReadAllText(Path.Combine(filepath, "data"), Encoding.UTF8);
                List<ElementModifyInfo> list = JsonConvert.DeserializeObject<List<ElementModifyInfo>>(text);
                // Turns "T"/"Z" stamps into "yyyy-MM-dd HH:mm:ss" form so GetAndUpdateStatsData
                // can compare them as strings with its bounds.
                list.ForEach(s => s.TimeStamp = s.TimeStamp.Replace("T", " ").Replace("Z", ""));
                // Each model id in the response replaces its cached list; models absent from this
                // response keep their older lists.
                foreach (var byModel in list.GroupBy(s => s.ModelId.ToUpper()))
                {
                    var dickey = GetElementDicKey(centralModelPath, byModel.Key);
                    if (ElementModifyStatistic.ElementModifyStatistic.FromServerElements.ContainsKey(dickey))
                    {
                        ElementModifyStatistic.ElementModifyStatistic.FromServerElements[dickey] =
                            byModel.ToList();
                    }
                    else
                    {
                        ElementModifyStatistic.ElementModifyStatistic.FromServerElements.Add(dickey,
                            byModel.ToList());
                    }
                }

                // Stores the requested range, not the span of records actually returned.
                var timedikey = GetTimeDicKey(centralModelPath);
                if (ElementModifyStatistic.ElementModifyStatistic.FromServerMaxDate.ContainsKey(timedikey))
                {
                    ElementModifyStatistic.ElementModifyStatistic.FromServerMaxDate[timedikey] = maxdtv;
                }
                else
                {
                    ElementModifyStatistic.ElementModifyStatistic.FromServerMaxDate.Add(timedikey, maxdtv);
                }

                if (ElementModifyStatistic.ElementModifyStatistic.FromServerMinDate.ContainsKey(timedikey))
                {
                    ElementModifyStatistic.ElementModifyStatistic.FromServerMinDate[timedikey] = mindtv;
                }
                else
                {
                    ElementModifyStatistic.ElementModifyStatistic.FromServerMinDate.Add(timedikey, mindtv);
                }

                // Rebuilt only from this response; when one path has several model ids, the first
                // record's id wins.
                ElementModifyStatistic.ElementModifyStatistic.PathDocumentIdMap.Clear();
                foreach (var bypath in list.GroupBy(s => s.ModelPath.ToUpper()))
                {
                    if (!ElementModifyStatistic.ElementModifyStatistic.PathDocumentIdMap.ContainsKey(bypath.Key))
                    {
                        ElementModifyStatistic.ElementModifyStatistic.PathDocumentIdMap.Add(bypath.Key,
                            bypath.First().ModelId);
                    }
                }
            }
            finally
            {
                directory.Delete(true);
            }
        }

        /// <summary>
        /// Cache read only: a newest-first copy of the model's records, or an empty list, without
        /// contacting the server.
        /// </summary>
        public static List<ElementModifyInfo> GetStatsData(string centralModelPath, string modelId)
        {
            var dickey = GetElementDicKey(centralModelPath, modelId);

            var list = new List<ElementModifyInfo>();
            if (ElementModifyStatistic.ElementModifyStatistic.FromServerElements.ContainsKey(dickey))
            {
                list = ElementModifyStatistic.ElementModifyStatistic.FromServerElements[dickey]
                    .OrderByDescending(s => s.TimeStamp)
                    .ToList();
            }

            return list;
        }

        public static List<ElementModifyInfo> GetAndUpdateStatsData(string centralModelPath, string modelId,
            DateTime mindtv, DateTime maxdtv)
        {
            var dickey = GetElementDicKey(centralModelPath, modelId);

            var list = new List<ElementModifyInfo>();
            if (ElementModifyStatistic.ElementModifyStatistic.FromServerElements.ContainsKey(dickey))
            {
                list = ElementModifyStatistic.ElementModifyStatistic.FromServerElements[dickey]
                    .OrderByDescending(s => s.TimeStamp)
                    .ToList();
            }

            // An empty cache triggers a load; the checks below can load again, so one call may
            // fetch up to three times.
            if (list.Count == 0)
            {
                LoadStatsData(centralModelPath, mindtv, maxdtv);
            }

            var dicTimekey = GetTimeDicKey(centralModelPath);


            DateTime fromServerMaxDate = DateTime.MinValue;
            DateTime fromServerMinDate = DateTime.MinValue;

            if (ElementModifyStatistic.ElementModifyStatistic.FromServerMaxDate.ContainsKey(dicTimekey))
            {
                fromServerMaxDate = ElementModifyStatistic.ElementModifyStatistic.FromServerMaxDate[dicTimekey];
            }

            if (ElementModifyStatistic.ElementModifyStatistic.FromServerMinDate.ContainsKey(dicTimekey))
            {
                fromServerMinDate = ElementModifyStatistic.ElementModifyStatistic.FromServerMinDate[dicTimekey];
            }

            // Reloads when the stored end date is over 1440 minutes before now, e.g. stored at
            // 10:00 and now 11:00 next day is 1500 minutes; with nothing stored, the MinValue
            // default forces this.
            if ((DateTime.Now - fromServerMaxDate).TotalMinutes > 60 * 24)
            {
                LoadStatsData(centralModelPath, mindtv, maxdtv);
            }

            // A start earlier than the stored start also reloads.
            if (mindtv < fromServerMinDate)
            {
                LoadStatsData(centralModelPath, mindtv, maxdtv);
            }

            // Dates and records are read again because a load above may have replaced them.
            if (ElementModifyStatistic.ElementModifyStatistic.FromServerMaxDate.ContainsKey(dicTimekey))
            {
                fromServerMaxDate = ElementModifyStatistic.ElementModifyStatistic.FromServerMaxDate[dicTimekey];
            }

            if (ElementModifyStatistic.ElementModifyStatistic.FromServerMinDate.ContainsKey(dicTimekey))
            {
                fromServerMinDate = ElementModifyStatistic.ElementModifyStatistic.FromServerMinDate[dicTimekey];
            }

            if (ElementModifyStatistic.ElementModifyStatistic.FromServerElements.ContainsKey(dickey))
            {
                list = ElementModifyStatistic.ElementModifyStatistic.FromServerElements[dickey]
                    .OrderByDescending(s => s.TimeStamp)
                    .ToList();
            }

            // Bounds share the stored stamps' fixed-width format, so string order follows time
            // order; both ends are inclusive.
            string smindtv = mindtv.ToString("yyyy-MM-dd HH:mm:ss");
            string smaxdtv = maxdtv.ToString("yyyy-MM-dd HH:mm:ss");

            var ret = list.Where(s =>
                    s.TimeStamp.CompareTo(smindtv) >= 0 &&
                    s.TimeStamp.CompareTo(smaxdtv) <= 0)
                .ToList();

            return ret;
        }


        /// <summary>
        /// Upper-case server name directly followed by upper-case model id, no separator, so
        /// lookups ignore case.
        /// </summary>
        public static string GetElementDicKey(string centralModelPath, string modelId)
        {
            var serverName = centralModelPath.Substring(6)
                .Split(new char[] { '/' })
                .FirstOrDefault();

            return serverName?.ToUpper() + modelId?.ToUpper();
        }

        /// <summary>
        /// Per-server key for the date caches; empty string when no server name is found.
        /// </summary>
        public static string GetTimeDicKey(string centralModelPath)
        {
            var serverName = centralModelPath.Substring(6)
                .Split(new char[] { '/' })
                .FirstOrDefault();

            return serverName?.ToUpper() ?? "";
        }


        /// <summary>
        /// Thread-safe map from string to DateTime, unlike the plain dictionaries in
        /// ElementModifyStatistic.
        /// </summary>
        public static ConcurrentDictionary<string, DateTime> OpeningsDocs =
            new ConcurrentDictionary<string, DateTime>();
    }
}
