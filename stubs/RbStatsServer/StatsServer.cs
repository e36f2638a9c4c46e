// Stand-in for the statistics server that the add-in reaches at http://<Revit server>:8080, which is not
// to be had. GET /add answers 400 Bad Request, by which the add-in knows a statistics server;
// POST /add keeps a JSON list of element change records; POST /getDate?key=&hk=&dtstart=&dtend=, whose
// body is key followed by hk, answers a zip with one entry "data": the JSON list of the kept records
// whose TimeStamp lies from dtstart to dtend. Records live while the server runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace RbStatsServer
{
    public class StatsServer : IDisposable
    {
        readonly HttpListener listener = new();

        public StatsServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(Serve);
        }

        public List<JsonNode> Records { get; } = [];

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                using var response = context.Response;
                lock (Records)
                    Answer(context.Request, response);
            }
        }

        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var body = new StreamReader(request.InputStream).ReadToEnd();
            var query = request.QueryString;
            switch (request.HttpMethod, request.Url.AbsolutePath)
            {
                case ("POST", "/add"):
                    var records = JsonNode.Parse(body).AsArray().ToList();
                    Records.AddRange(records);
                    Console.WriteLine($"[stats server] took {records.Count} records");
                    break;
                case ("POST", "/getDate") when body == query["key"] + query["hk"]:
                    DateTime start = Parse(query["dtstart"]), end = Parse(query["dtend"]);
                    var found = Records.Where(r => Parse((string)r["TimeStamp"]) is var time && time >= start && time <= end).ToList();
                    var zipped = new MemoryStream();
                    using (var zip = new ZipArchive(zipped, ZipArchiveMode.Create))
                    using (var data = new StreamWriter(zip.CreateEntry("data").Open()))
                        data.Write(new JsonArray(found.Select(r => r.DeepClone()).ToArray()).ToJsonString());
                    response.OutputStream.Write(zipped.ToArray());
                    Console.WriteLine($"[stats server] served {found.Count} records from {start:yyyy-MM-dd HH:mm:ss} to {end:yyyy-MM-dd HH:mm:ss}");
                    break;
                default:
                    response.StatusCode = 400;
                    break;
            }
        }

        static DateTime Parse(string timeStamp) => DateTime.Parse(timeStamp, CultureInfo.InvariantCulture);

        public void Dispose() => listener.Close();
    }
}
