/*
 * Checks that synchronizing a document with its central model uploads that model's queued element
 * records and leaves other models' records pending. A second test checks that records stay pending
 * when the central path is a file-system path or the statistics address answers 404. Both tests
 * drive a hosted add-in session and inspect the temp queue folder and
 * ElementModifyStatistic.AddedElements.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ElteNo.rbstats.ElementModifyStatistic;
using Xunit;

namespace ElteNo.Tests;

public class UploadTests
{
    static readonly string Queue = Path.Combine(Path.GetTempPath(), "rbstat");

    [Fact]
    public void SynchronizeSendsThatModelsRecordsToTheStatisticsServer()
    {
        using var addIn = new HostedAddIn();
        var server = StatsServerHost.Start();
        // The queue folder is cleared first so that the empty-folder wait below reflects only this
        // run.
        if (Directory.Exists(Queue))
            Directory.Delete(Queue, true);
        var house = addIn.Session.OpenDocument("/local/House.rvt", HostedAddIn.Central);
        var wall = HostedAddIn.Wall();
        // One add and two modifies of the same wall must yield exactly one "Add" and one "Modify"
        // record.
        house.Commit(added: [wall]);
        house.Commit(modified: [wall]);
        house.Commit(modified: [wall]);
        // Office is never synchronized, so its added wall must stay in AddedElements.
        addIn.Session.OpenDocument("/local/Office.rvt", "RSN://localhost/Projects/Office.rvt").Commit(added: [HostedAddIn.Wall()]);
        addIn.Session.Idle();

        addIn.Session.SynchronizeWithCentral(house);

        // Waits up to ten seconds for the upload to empty the queue folder.
        Assert.True(SpinWait.SpinUntil(() => Directory.GetFiles(Queue).Length == 0, TimeSpan.FromSeconds(10)), "the file was not sent");
        lock (server.Records)
        {
            Assert.Equal(["Add", "Modify"], server.Records.Select(r => (string)r["ElementStatus"]).Order());
            Assert.All(server.Records, r => Assert.Equal((HostedAddIn.Central, wall.Id.Value.ToString()), ((string)r["ModelPath"], (string)r["ElementId"])));
        }
        Assert.Equal("RSN://localhost/Projects/Office.rvt", Assert.Single(ElementModifyStatistic.AddedElements).ModelPath);
    }

    [Fact]
    public void SynchronizeSendsNothingWithoutARevitServerOrAStatisticsServer()
    {
        using var addIn = new HostedAddIn();
        var onFiles = addIn.Session.OpenDocument("/local/Files.rvt", "/srv/central/Files.rvt");
        onFiles.Commit(added: [HostedAddIn.Wall()]);
        var house = addIn.Session.OpenDocument("/local/House.rvt", HostedAddIn.Central);
        house.Commit(added: [HostedAddIn.Wall()]);
        addIn.Session.Idle();
        // Replaces the statistics server with a listener on the same address that answers 404 to
        // every request.
        StatsServerHost.Stop();
        using var web = new HttpListener { Prefixes = { StatsServerHost.Address } };
        web.Start();
        _ = Task.Run(async () =>
        {
            while (web.IsListening)
            {
                var context = await web.GetContextAsync();
                context.Response.StatusCode = 404;
                context.Response.Close();
            }
        });

        addIn.Session.SynchronizeWithCentral(onFiles);
        addIn.Session.SynchronizeWithCentral(house);

        // Neither synchronization removed its added element, so both remain pending.
        Assert.Equal(2, ElementModifyStatistic.AddedElements.Count);
    }
}
