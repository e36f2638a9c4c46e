using System.Linq;
using Autodesk.Revit.DB;
using ElteNo.rbstats.ElementModifyStatistic;
using Xunit;

namespace ElteNo.Tests;

public class ChangeCaptureTests
{
    // The wall that is added while the model opens is not recorded.
    [Fact]
    public void ChangesOfAWorksharedModelAreRecordedAtTheNextIdle()
    {
        using var addIn = new HostedAddIn();
        // Its name becomes the part before :: in the wall's recorded ElementType.
        var wallType = new Element { Name = "Базовая стена 200" };
        var old = HostedAddIn.Wall();
        // The commit made while opening puts old into the model, so a later commit can delete it.
        var doc = addIn.Session.OpenDocument("/local/House_user.rvt", HostedAddIn.Central, opening => opening.Commit(added: [wallType, old]));
        var wall = HostedAddIn.Wall("Стена 1");
        wall.TypeId = wallType.Id;
        var door = new FamilyInstance
        {
            Category = new Category(new ElementId(BuiltInCategory.OST_Doors), "Двери"),
            Symbol = new FamilySymbol { FamilyName = "Дверь", Name = "900x2100" },
        };
        doc.Commit(added: [wall, door]);
        doc.Commit(modified: [wall]);
        doc.Commit(deleted: [old]);
        Assert.Empty(ElementModifyStatistic.AddedElements);

        addIn.Session.Idle();

        // The bag keeps no order, so the records are sorted by numeric id; the asserts expect the
        // wall, created first, to sort ahead of the door.
        var added = ElementModifyStatistic.AddedElements.OrderBy(r => long.Parse(r.ElementId)).ToList();
        Assert.Equal([wall.Id.Value.ToString(), door.Id.Value.ToString()], added.Select(r => r.ElementId));
        Assert.All(added, r => Assert.Equal((HostedAddIn.Central, doc.WorksharingCentralGUID.ToString(), "Add", addIn.Session.Application.Username),
            (r.ModelPath, r.ModelId, r.ElementStatus, r.RevitUser)));
        Assert.Equal((wall.UniqueId, "OST_Walls", "Базовая стена 200::Стена 1", "Workset1"),
            (added[0].ElementUniqueId, added[0].ElementCategory, added[0].ElementType, added[0].ElementWorkset));
        // A family instance's type is FamilyName::SymbolName, and the door has no WorksetId set,
        // so its workset comes out null.
        Assert.Equal(("OST_Doors", "Дверь::900x2100", null), (added[1].ElementCategory, added[1].ElementType, added[1].ElementWorkset));
        var modified = Assert.Single(ElementModifyStatistic.ModifiedElements);
        Assert.Equal((wall.Id.Value.ToString(), "Modify"), (modified.ElementId, modified.ElementStatus));
        var deleted = Assert.Single(ElementModifyStatistic.DeletedElements);
        // A deleted element's record carries no UniqueId.
        Assert.Equal((old.Id.Value.ToString(), "Delete", null), (deleted.ElementId, deleted.ElementStatus, deleted.ElementUniqueId));
    }

    [Fact]
    public void NothingIsRecordedInAModelThatIsNotWorkshared()
    {
        using var addIn = new HostedAddIn();
        // Opened without a central path, so the model is not workshared.
        addIn.Session.OpenDocument("/local/Sketch.rvt").Commit(added: [HostedAddIn.Wall()]);

        addIn.Session.Idle();

        Assert.Empty(ElementModifyStatistic.AddedElements);
    }
}
