using System;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElteNo.rbstats.Commands;
using ElteNo.rbstats.ElementModifyStatistic;
using ElteNo.rbstats.helpers;
using Xunit;

namespace ElteNo.Tests;

public class StatsDataTests
{
    /// <summary>
    /// TimeStamp is written in invariant yyyy-MM-dd HH:mm:ss form, daysAgo days back from now.
    /// </summary>
    static ElementModifyInfo Record(Document doc, string elementId, double daysAgo) => new()
    {
        ModelPath = HostedAddIn.Central,
        ModelId = doc.WorksharingCentralGUID.ToString(),
        ElementId = elementId,
        ElementStatus = "Modify",
        TimeStamp = DateTime.Now.AddDays(-daysAgo).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
    };

    [Fact]
    public void UpdatingDataKeepsTheChosenPeriodForThatServerAndModel()
    {
        using var addIn = new HostedAddIn();
        var doc = addIn.Session.OpenDocument("/local/House.rvt", HostedAddIn.Central);
        StatsServerHost.Start(Record(doc, "100", 100), Record(doc, "200", 200));
        // The user picks the second command link; its period takes in the 100-day-old record but
        // not the 200-day-old one.
        TaskDialog.Answers.Enqueue(TaskDialogResult.CommandLink2);

        Assert.Equal(Result.Succeeded, addIn.Run<GetStatsInfoCommand>(out _));

        Assert.Contains("Данные обновлены", addIn.Output);
        // Fetched records are held under a key built from the central path and the model id.
        var key = RbStatsHelper.GetElementDicKey(HostedAddIn.Central, doc.WorksharingCentralGUID.ToString());
        Assert.Equal("100", Assert.Single(ElementModifyStatistic.FromServerElements[key]).ElementId);
    }

    [Fact]
    public void UpdatingDataNeedsAWorksharedModelOnARevitServer()
    {
        using var addIn = new HostedAddIn();
        addIn.Session.OpenDocument("/local/Sketch.rvt");
        // Opened without a central path, the model fails the worksharing check.
        Assert.Equal(Result.Cancelled, addIn.Run<GetStatsInfoCommand>(out var notWorkshared));
        addIn.Session.OpenDocument("/local/Files.rvt", "/srv/central/Files.rvt");
        // A central path that is not an RSN path fails the Revit server check.
        Assert.Equal(Result.Cancelled, addIn.Run<GetStatsInfoCommand>(out var notOnRevitServer));

        Assert.Equal(("Модель не для совместной работы", "Модель не c Revit сервера"), (notWorkshared, notOnRevitServer));
    }

    [Fact]
    public void HeldDataServesWhileFreshAndCoveringTheRangeAndOnlyWithinIt()
    {
        using var addIn = new HostedAddIn();
        var doc = addIn.Session.OpenDocument("/local/House.rvt", HostedAddIn.Central);
        var modelId = doc.WorksharingCentralGUID.ToString();
        StatsServerHost.Start(Record(doc, "10", 10));
        string[] Get(double fromDaysAgo) => RbStatsHelper
            .GetAndUpdateStatsData(HostedAddIn.Central, modelId, DateTime.Now.AddDays(-fromDaysAgo), DateTime.Now)
            .Select(r => r.ElementId).ToArray();

        // The first call fetches record 10 and holds it.
        Assert.Equal(["10"], Get(60));
        StatsServerHost.Add(Record(doc, "5", 5));
        // Record 5 is missed, because the held data already cover 60 days up to now and are
        // reused.
        Assert.Equal(["10"], Get(60));
        // A 90-day range reaches past what is held, so the server is asked again.
        Assert.Equal(["5", "10"], Get(90));
        StatsServerHost.Add(Record(doc, "3", 3));
        // Pulling the held end date back two days leaves the range up to now uncovered, which
        // forces a fetch that brings in record 3.
        ElementModifyStatistic.FromServerMaxDate[RbStatsHelper.GetTimeDicKey(HostedAddIn.Central)] = DateTime.Now.AddDays(-2);
        Assert.Equal(["3", "5", "10"], Get(60));
        // The held data serve this call, cut to the last 7 days, so record 10 is left out.
        Assert.Equal(["3", "5"], Get(7));
    }
}
