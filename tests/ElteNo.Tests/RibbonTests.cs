using System.Linq;
using Autodesk.Revit.DB;
using ElteNo.Helpers;
using MpLibGeneralRevit;
using Xunit;

namespace ElteNo.Tests;

// The ribbon builder without its buttons: their images are WPF, which does not run here.
public class RibbonTests
{
    [Fact]
    public void APanelIsReusedByNameOnItsTab()
    {
        using var addIn = new HostedAddIn();
        var ribbon = new MpRibbon(addIn.Application);

        // The add-in's start already made this panel, so the builder hands back that panel rather
        // than adding a new one.
        var panel = new MpPanel(new MpTab(ribbon, "ElteNo"), "Статистика");

        Assert.Same(Assert.Single(addIn.Application.GetRibbonPanels("ElteNo")), panel.ribbonPanel);
        // The tab is not added a second time either.
        Assert.Single(ribbon.ribbonControl.Tabs, t => t.Title == "ElteNo");
    }

    [Fact]
    public void APanelNotVisibleInFamiliesHidesOnAFamilyViewAndShowsOnAProjectView()
    {
        using var addIn = new HostedAddIn();
        // The third argument, false, marks the panel as not wanted in family documents.
        var panel = new MpPanel(new MpTab(new MpRibbon(addIn.Application), "ElteNo"), "Проект", false);

        addIn.Session.OpenDocument("/families/Door.rfa");
        Assert.False(panel.ribbonPanel.Visible);
        addIn.Session.OpenDocument("/models/House.rvt");
        Assert.True(panel.ribbonPanel.Visible);
    }

    [Fact]
    public void StackedButtonsNotVisibleInFamiliesHideOnAFamilyView()
    {
        using var addIn = new HostedAddIn();
        var panel = new MpPanel(new MpTab(new MpRibbon(addIn.Application), "ElteNo"), "Проект");
        // Filled as AddPushButton fills them, without the WPF images.
        MpRibbonItem Button(string name) => new() { Panel = panel, ribbonItemData = new Autodesk.Revit.UI.PushButtonData(name, name, "", "") };
        // A stack of two buttons, filled by hand.
        var stack = panel.StackPushButton();
        (stack.RibbonItem1, stack.RibbonItem2) = (Button("a"), Button("b"));

        stack.AddToPanel();
        addIn.Session.OpenDocument("/families/Door.rfa");
        Assert.All(panel.ribbonPanel.GetItems(), item => Assert.False(item.Visible));
    }

    [Fact]
    public void CopyPanelToModifyTabPutsACopyWithTheSameItemsOnTheModifyTab()
    {
        using var addIn = new HostedAddIn();
        var ribbon = new MpRibbon(addIn.Application);
        // The separator and the slide-out are the two items the copy must carry.
        new MpPanel(new MpTab(ribbon, "ElteNo"), "Инструменты").AddSeparator().AddSlideOut().CopyPanelToModifyTabW();

        var source = ribbon.ribbonControl.Tabs.Single(t => t.Title == "ElteNo").Panels.Single(p => p.Source.Name == "Инструменты");
        var copy = Assert.Single(ribbon.ribbonControl.Tabs.Single(t => t.Id == "Modify").Panels);
        // The copy's id and name get _Modify appended, while its title stays the same.
        Assert.Equal(($"{source.SourceId}_Modify", "Инструменты_Modify", "Инструменты"), (copy.Source.Id, copy.Source.Name, copy.Source.Title));
        Assert.Equal(2, copy.Source.Items.Count);
        Assert.Equal(source.Source.Items, copy.Source.Items);
        // The copy starts hidden.
        Assert.False(copy.IsVisible);
    }

    [Fact]
    public void SelectionFilterAllowsLiveElementsOfItsCategoriesAndIdsAndNoReferences()
    {
        // No add-in is needed here, so a bare session is used.
        var doc = new RevitStandIn.Session().OpenDocument("/models/House.rvt");
        Element wall = HostedAddIn.Wall(), other = HostedAddIn.Wall(), deleted = HostedAddIn.Wall();
        var door = new Element { Category = new Category(new ElementId(BuiltInCategory.OST_Doors), "Двери") };
        doc.Commit(added: [wall, other, deleted, door]);
        doc.Commit(deleted: [deleted]);
        var walls = new ElementMulticategoryFilter([wall.Category.Id]);

        var byCategory = new SelectionFilterByElementFilter(walls);
        // deleted fails though it is a wall, because it is no longer in the model; door fails on
        // its category.
        Assert.Equal([true, true, false, false], new[] { wall, other, deleted, door }.Select(byCategory.AllowElement));
        var byIds = new SelectionFilterByElementFilter(walls, [wall.Id]);
        // Once ids are given, a wall outside them is refused.
        Assert.Equal([true, false], new[] { wall, other }.Select(byIds.AllowElement));
        Assert.False(byCategory.AllowReference(new Reference(wall), new XYZ(0, 0, 0)));
    }
}
