/*
 * Builds a fresh add-in session for each test. Its constructor captures console output, empties
 * the add-in's static statistics, open-document list and queued dialog answers, and loads the
 * add-in from the ElteNo.addin manifest next to the test binaries. Dispose idles the session,
 * shuts it down and restores the console. Tests running in parallel would share this static state
 * and the redirected console, so the assembly turns parallel runs off.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElteNo.rbstats.ElementModifyStatistic;
using ElteNo.rbstats.helpers;
using RevitStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElteNo.Tests;

/// <summary>
/// A Revit session on the stand-in with the add-in loaded from its manifest, as the host loads it, and
/// what the session printed. The add-in's statistics start empty.
/// </summary>
sealed class HostedAddIn : IDisposable
{
    public const string Central = "RSN://localhost/Projects/House.rvt";
    readonly StringWriter output = new();
    readonly TextWriter console = Console.Out;

    public HostedAddIn()
    {
        // Redirected before loading, so messages printed during the add-in's start land in Output.
        Console.SetOut(output);
        ElementModifyStatistic.AddedElements = new ConcurrentBag<ElementModifyInfo>();
        ElementModifyStatistic.ModifiedElements = new ConcurrentBag<ElementModifyInfo>();
        ElementModifyStatistic.DeletedElements = new ConcurrentBag<ElementModifyInfo>();
        ElementModifyStatistic.FromServerElements.Clear();
        ElementModifyStatistic.FromServerMinDate.Clear();
        ElementModifyStatistic.FromServerMaxDate.Clear();
        RbStatsHelper.OpeningsDocs.Clear();
        TaskDialog.Answers.Clear();
        // Session is set by its initializer before this body runs, so it is ready here.
        Application = Session.LoadAddIn(ManifestPath);
    }

    public static string ManifestPath => Path.Combine(AppContext.BaseDirectory, "ElteNo.addin");
    public Session Session { get; } = new();
    public UIControlledApplication Application { get; }
    public string Output => output.ToString();

    public static Element Wall(string name = "Wall") =>
        new() { Name = name, Category = new Category(new ElementId(BuiltInCategory.OST_Walls), "Стены"), WorksetId = new WorksetId(2) };

    public Result Run<TCommand>(out string message) =>
        Session.RunCommand(typeof(TCommand).Assembly.Location, typeof(TCommand).FullName, typeof(TCommand).FullName, out message);

    public void Dispose()
    {
        // Idling first lets pending external events and change capture run before Shutdown.
        Session.Idle();
        Session.Shutdown();
        Console.SetOut(console);
    }
}
