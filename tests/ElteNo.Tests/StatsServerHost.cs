using System.Linq;
using System.Text.Json.Nodes;
using ElteNo.rbstats.ElementModifyStatistic;
using Newtonsoft.Json;
using RbStatsServer;

namespace ElteNo.Tests;

/// <summary>The statistics server stand-in on this machine's port 8080, where the add-in looks for it.</summary>
static class StatsServerHost
{
    public const string Address = "http://localhost:8080/";
    static StatsServer server;

    /// <summary>Starts the server, once, holding just these records.</summary>
    public static StatsServer Start(params ElementModifyInfo[] records)
    {
        server ??= new StatsServer(Address);
        lock (server.Records)
            server.Records.Clear();
        Add(records);
        return server;
    }

    public static void Add(params ElementModifyInfo[] records)
    {
        lock (server.Records)
            server.Records.AddRange(records.Select(r => JsonNode.Parse(JsonConvert.SerializeObject(r))));
    }

    /// <summary>Stops the server, to put another web server on its port.</summary>
    public static void Stop()
    {
        server?.Dispose();
        server = null;
    }
}
