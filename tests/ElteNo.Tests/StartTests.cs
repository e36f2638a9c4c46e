/*
 * Checks the add-in's start and shutdown as loaded from its manifest, the availability of its
 * ribbon commands, the server test command when rsn.ini is absent, and two Helper functions. The
 * updater id is rebuilt from the manifest's ClientId and a fixed GUID, so its registration can be
 * looked up in UpdaterRegistry.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElteNo.Helpers;
using ElteNo.rbstats.Commands;
using RevitStandIn;
using Xunit;

namespace ElteNo.Tests;

public class StartTests
{
    [Fact]
    public void LoadingTheManifestMakesTheRibbonAndRegistersTheUpdaterUntilShutdown()
    {
        using var addIn = new HostedAddIn();
        var clientId = Guid.Parse(XDocument.Load(HostedAddIn.ManifestPath).Descendants("ClientId").Single().Value);
        var updaterId = new UpdaterId(new AddInId(clientId), new Guid("9E08D9DA-79B1-41E2-9384-964D476E6B36"));

        var tab = Assert.Single(UIFramework.RevitRibbonControl.RibbonControl.Tabs, t => t.Title == "ElteNo");
        Assert.Equal("Статистика", Assert.Single(tab.Panels).Source.Title);
        Assert.True(UpdaterRegistry.IsUpdaterRegistered(updaterId));
        // On Linux the start stops at the first button: its image is a WPF BitmapImage, and WPF does not run here.
        Assert.Contains("ElteNo.Init failed to start", addIn.Output);

        // Shut down here so that unregistering can be checked; Dispose then calls Shutdown again.
        addIn.Session.Shutdown();
        Assert.False(UpdaterRegistry.IsUpdaterRegistered(updaterId));
    }

    [Fact]
    public void EachRibbonCommandIsAvailableOnlyWithAnActiveDocument()
    {
        // Built without HostedAddIn, so no add-in is loaded and no document is open at first.
        var session = new Session();
        Type[] commands = [typeof(FindLastCommand), typeof(StatsReportCommand), typeof(GetStatsInfoCommand), typeof(checkRs.Commands.CheckRSCommand)];
        bool Available(Type command) =>
            ((IExternalCommandAvailability)Activator.CreateInstance(command)).IsCommandAvailable(session.UIApplication, new CategorySet());

        // With no active document, every command reports itself unavailable.
        Assert.DoesNotContain(commands, Available);
        session.OpenDocument("/models/House.rvt");
        Assert.All(commands, command => Assert.True(Available(command)));
    }

    [Fact]
    public void ServerTestWithoutRsnIniEndsCancelled()
    {
        using var addIn = new HostedAddIn();
        addIn.Session.OpenDocument("/models/House.rvt");

        Assert.Equal(Result.Cancelled, addIn.Run<checkRs.Commands.CheckRSCommand>(out _));
        Assert.Contains("Файл rsn.ini отсутствует", addIn.Output);
        // The older command class runs the same server test.
        Assert.Equal(Result.Cancelled, addIn.Run<CheckRSCommand>(out var message));
        // The message stays empty, and the missing-file text is printed once for each of the two
        // runs.
        Assert.Equal(("", 2), (message, addIn.Output.Split("Файл rsn.ini отсутствует").Length - 1));
    }

    [Fact]
    public void PingTimeOfAHostThatNeverAnswersIsZero()
    {
        // Names under .invalid never resolve, so no reply ever arrives.
        Assert.Equal(0, Helper.GetPingTime("invalid.invalid"));
    }

    [Fact]
    public void SpeedToStringStepsBy1024Past1000()
    {
        // The invariant culture fixes the decimal separator as a dot.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal("1000 бит/сек", Helper.SpeedToString(1000));
        // 2048 is past 1000, so it is divided by 1024 once, giving 2.00 with the k prefix.
        Assert.Equal("2.00 kбит/сек", Helper.SpeedToString(2048));
        Assert.Equal("3.00 Mбит/сек", Helper.SpeedToString(3 * 1024 * 1024));
        // Three divisions by 1024 turn 5·1024³ into 5.00 with the Г prefix.
        Assert.Equal("5.00 Гбит/сек", Helper.SpeedToString(5.0 * 1024 * 1024 * 1024));
    }
}
