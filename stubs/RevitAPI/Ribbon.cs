// Stand-in for the ribbon of the Revit API (RevitAPIUI.dll), of AdWindows.dll and of UIFramework.dll:
// only the members that the add-in calls. The ribbon objects keep what is added to them; nothing is
// drawn. The button images are WPF ImageSources, as in Revit.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public enum ContextualHelpType { Url, ChmFile, ContextId }

    public class ContextualHelp(ContextualHelpType helpType, string helpPath)
    {
        public ContextualHelpType HelpType => helpType;
        public string HelpPath => helpPath;
    }

    public abstract class RibbonItemData(string name)
    {
        public string Name => name;
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
    }

    public abstract class ButtonData(string name, string text) : RibbonItemData(name)
    {
        public string Text => text;
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
        public ContextualHelp ContextualHelp { get; private set; }
        public void SetContextualHelp(ContextualHelp contextualHelp) => ContextualHelp = contextualHelp;
    }

    public class PushButtonData(string name, string text, string assemblyName, string className) : ButtonData(name, text)
    {
        public string AssemblyName => assemblyName;
        public string ClassName => className;
        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButtonData(string name, string text) : ButtonData(name, text) { }

    public class SplitButtonData(string name, string text) : PulldownButtonData(name, text) { }

    public class RibbonItem(string name)
    {
        internal readonly Autodesk.Windows.RibbonItem ItemW = new() { Id = name };
        public string Name => name;
        public bool Visible { get; set; } = true;
    }

    public class PushButton(PushButtonData data) : RibbonItem(data.Name)
    {
        /// <summary>Host side: what a click runs.</summary>
        public PushButtonData Data => data;
    }

    public class PulldownButton(PulldownButtonData data) : RibbonItem(data.Name)
    {
        readonly List<RibbonItem> items = [];

        public IList<RibbonItem> GetItems() => items;

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            var button = new PushButton(buttonData);
            items.Add(button);
            return button;
        }

        public void AddSeparator() => items.Add(new RibbonItem("Separator"));
    }

    public class SplitButton(SplitButtonData data) : PulldownButton(data) { }

    public class RibbonPanel
    {
        // Read through reflection by the add-in, as in Revit.
        private readonly Autodesk.Windows.RibbonPanel m_RibbonPanel;
        readonly List<RibbonItem> items = [];

        internal RibbonPanel(Autodesk.Windows.RibbonPanel panelW) => m_RibbonPanel = panelW;

        public string Name => m_RibbonPanel.Source.Name;
        public string Title { get => m_RibbonPanel.Source.Title; set => m_RibbonPanel.Source.Title = value; }
        public bool Visible { get => m_RibbonPanel.IsVisible; set => m_RibbonPanel.IsVisible = value; }

        public IList<RibbonItem> GetItems() => items;

        /// <summary>
        /// No check for a name already on the panel; Revit throws for a duplicate item name.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData itemData) => Add(itemData switch
        {
            PushButtonData push => new PushButton(push),
            SplitButtonData split => new SplitButton(split),
            PulldownButtonData pulldown => new PulldownButton(pulldown),
            _ => new RibbonItem(itemData.Name),
        });

        /// <summary>
        /// The items are just added in turn and not stacked; Revit shows them one above another in
        /// one slot.
        /// </summary>
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) => [AddItem(item1), AddItem(item2)];

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3) =>
            [AddItem(item1), AddItem(item2), AddItem(item3)];

        public void AddSeparator() => Add(new RibbonItem("Separator"));

        /// <summary>
        /// A second slide-out is accepted here; Revit allows one per panel and throws on the next
        /// call.
        /// </summary>
        public void AddSlideOut() => Add(new RibbonItem("SlideOut"));

        RibbonItem Add(RibbonItem item)
        {
            items.Add(item);
            m_RibbonPanel.Source.Items.Add(item.ItemW);
            return item;
        }
    }
}

namespace Autodesk.Windows
{
    public class RibbonItem
    {
        public string Id { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public List<RibbonItem> Items { get; } = [];
    }

    public class RibbonPanel : INotifyPropertyChanged
    {
        bool isVisible = true;

        public RibbonPanelSource Source { get; set; }
        public string SourceId => Source?.Id;
        public RibbonTab Tab { get; internal set; }
        public RibbonControl RibbonControl => UIFramework.RevitRibbonControl.RibbonControl;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (isVisible == value) return;
                isVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
            }
        }
    }

    public class RibbonTab
    {
        public RibbonTab() => Panels = new PanelCollection(this);

        public string Id { get; set; }
        public string Title { get; set; }
        public Collection<RibbonPanel> Panels { get; }

        class PanelCollection(RibbonTab tab) : Collection<RibbonPanel>
        {
            protected override void InsertItem(int index, RibbonPanel panel)
            {
                panel.Tab = tab;
                base.InsertItem(index, panel);
            }
        }
    }

    public class RibbonControl
    {
        public Collection<RibbonTab> Tabs { get; } = new();
        /// <summary>Nothing is drawn here: the ribbon counts the layout passes that it was asked for.</summary>
        public int LayoutPasses { get; private set; }
        public void UpdateLayout() => LayoutPasses++;
    }
}

namespace UIFramework
{
    public static class RevitRibbonControl
    {
        /// <summary>Revit's ribbon; the host sets a new one, with Revit's own Modify tab, at each start.</summary>
        public static Autodesk.Windows.RibbonControl RibbonControl { get; internal set; }
    }
}
