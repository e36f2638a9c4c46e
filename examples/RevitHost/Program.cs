// Plays Revit's part for the add-in on this machine, and no more: loads ElteNo.addin from beside
// ElteNo.dll, opens a workshared model whose central is the argument, adds, changes and deletes a few
// elements, idles, synchronizes with central, runs "Обновить данные" as its button would, answering the
// first link, and shuts the add-in down. The statistics server stand-in listens meanwhile (see README).
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitStandIn;

var central = args.Length > 0 ? args[0] : "RSN://localhost/Projects/House.rvt";
var session = new Session();
session.LoadAddIn(Path.Combine(AppContext.BaseDirectory, "ElteNo.addin"));

var doc = session.OpenDocument(Path.Combine(Path.GetTempPath(), Path.GetFileName(central)), central);
Category walls = new(new ElementId(BuiltInCategory.OST_Walls), "Стены"), doors = new(new ElementId(BuiltInCategory.OST_Doors), "Двери");
var wall = new Element { Name = "Стена 1", Category = walls, WorksetId = new WorksetId(2) };
var door = new FamilyInstance { Category = doors, Symbol = new FamilySymbol { FamilyName = "Дверь", Name = "900x2100" }, WorksetId = new WorksetId(2) };
doc.Commit(added: [wall, door, new Element { Name = "Стена 2", Category = walls }]);
doc.Commit(modified: [wall]);
doc.Commit(deleted: [door]);
session.Idle();

Console.WriteLine($"Synchronize with central {central}");
session.SynchronizeWithCentral(doc);

TaskDialog.Answers.Enqueue(TaskDialogResult.CommandLink1);
var command = "ElteNo.rbstats.Commands.GetStatsInfoCommand";
var result = session.RunCommand(Path.Combine(AppContext.BaseDirectory, "ElteNo.dll"), command, command, out _);
Console.WriteLine($"Обновить данные: {result}");
session.Shutdown();
