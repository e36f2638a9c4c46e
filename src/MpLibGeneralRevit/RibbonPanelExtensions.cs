/*
 * Builds the host's toolbar through chained calls. An MpRibbon wraps the add-in application and
 * the underlying ribbon control, and Tab and Panel create or reuse named tabs and panels. Each
 * panel then either adds push buttons directly or returns a builder (stacked, pull-down, split)
 * whose AddToPanel writes the collected buttons and hands the panel back for more chaining.
 * Buttons keep their creation data alongside the created item. Panels or items flagged as not
 * visible in family documents subscribe to view activation and hide themselves while a component
 * template is open. CopyPanelToModifyTabW works on the underlying ribbon objects to put a panel's
 * items on the Modify tab.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MpLibGeneralRevit
{
    /// <summary>
    /// Entry points that start a chain such as ribbon.Tab(...).Panel(...); both construct wrappers
    /// whose constructors create the tab or panel at once if it does not exist yet.
    /// </summary>
    internal static class MpRibbonExtensions
    {
        public static MpTab Tab(this MpRibbon ribbon, string name)
        {
            return new MpTab(ribbon, name);
        }
        public static MpPanel Panel(this MpTab tab, string name, bool isVisibleInFamily = true, bool hiddenPanelTitle = false)
        {
            var panel = new MpPanel(tab, name, isVisibleInFamily);
            if (hiddenPanelTitle) panel.ribbonPanel.Title = "";
            return panel;
        }
    }

    /// <summary>
    /// Holds two views of the same ribbon: the API application, used to create tabs, panels and
    /// event subscriptions, and the underlying ribbon control, which exposes tabs and panels
    /// directly for searches and for the Modify-tab copy.
    /// </summary>
    public class MpRibbon
    {
        public UIControlledApplication uiApplication;
        public Autodesk.Windows.RibbonControl ribbonControl;
        public MpRibbon(UIControlledApplication application)
        {
            uiApplication = application;
            ribbonControl = UIFramework.RevitRibbonControl.RibbonControl;
        }
    }

    /// <summary>
    /// Creating the same title twice is harmless, because the constructor only calls the API when
    /// no tab with that exact title is on the ribbon control, so repeated startup code can share a
    /// tab.
    /// </summary>
    public class MpTab
    {
        public string Title;
        public MpRibbon Ribbon;
        public MpTab(MpRibbon Ribbon, string Title)
        {
            this.Title = Title;
            this.Ribbon = Ribbon;
            Create();
        }
        private void Create()
        {
            // The title match is exact and case-sensitive, so 'Tools' and 'tools' count as
            // different tabs.
            var tabExists = Ribbon.ribbonControl.Tabs.FirstOrDefault(s => s.Title == Title);
            if (tabExists == null)
            {
                Ribbon.uiApplication.CreateRibbonTab(Title);
            }
        }
    }

    //---------------------------------------------
    // Panel
    //---------------------------------------------
    public class MpPanel
    {
        public string Name;
        public bool IsVisibleInFamilyDocument;
        public MpTab Tab;
        /// <summary>
        /// Filled by Create in the constructor with either an existing panel of the same name on
        /// the tab or a new one; every item addition below goes through it.
        /// </summary>
        public RibbonPanel ribbonPanel;
        public MpPanel(MpTab Tab, string Name, bool IsVisibleInFamilyDocument = true)
        {
            this.Name = Name;
            this.Tab = Tab;
            this.IsVisibleInFamilyDocument = IsVisibleInFamilyDocument;
            Create();
        }

        public MpPanel AddSeparator()
        {
            ribbonPanel.AddSeparator();
            return this;
        }

        /// <summary>
        /// Items added after this call go into the panel's expandable slide-out area.
        /// </summary>
        public MpPanel AddSlideOut()
        {
            ribbonPanel.AddSlideOut();
            return this;
        }

        /// <summary>
        /// Unlike the builders below, this creates and adds the button immediately and defaults to
        /// visible in family documents; the returned panel allows further chaining.
        /// </summary>
        public MpPanel AddPushButton(
            string Text, 
            string ToolTip, 
            string LongDescription,
            string Image, 
            string LargeImage, 
            string ContextualHelp,
            Type commandType,
            bool IsVisibleInFamily = true, 
            Type AvailabilityClassName = null)
        {
            var pushButton = new MpPushButton(this, Text, ToolTip, LongDescription, Image, LargeImage, ContextualHelp, commandType, IsVisibleInFamily, AvailabilityClassName);
            pushButton.AddToPanel();
            return this;
        }

        /// <summary>
        /// Returns a builder; nothing appears on the panel until the builder's AddToPanel is
        /// called, and the same deferred pattern holds for the pull-down and split builders.
        /// </summary>
        public MpStackedItems StackPushButton()
        {
            return new MpStackedItems(this);
        }
        public MpPullDownItems PullDownButton(
            string Text,
            string ToolTip,
            string LongDescription,
            string Image,
            string LargeImage,
            string ContextualHelp,
        
            bool IsVisibleInFamily = true)
        {
            return new MpPullDownItems(this,Text, ToolTip, LongDescription,Image, LargeImage, ContextualHelp, IsVisibleInFamily);
        }
        public MpSplitButtonItems SplitButton(
            string Text,
            string ToolTip,
            string LongDescription,
            string Image,
            string LargeImage,
            string ContextualHelp,
            bool IsVisibleInFamily = true)
        {
            return new MpSplitButtonItems(this, Text, ToolTip, LongDescription, Image, LargeImage, ContextualHelp, IsVisibleInFamily);
        }
        private RibbonPanel Create()
        {
            // Reuse path: a panel with this name already on the tab is adopted as is, without
            // attaching a view-activation handler, so the family-visibility flag only takes effect
            // for panels this call creates.
            var panelExists = Tab.Ribbon.uiApplication.GetRibbonPanels(Tab.Title).
                FirstOrDefault(s => s.Name == this.Name);
            if (panelExists != null)
            {
                ribbonPanel = panelExists;
                return panelExists;
            }
            else
            {
                panelExists = Tab.Ribbon.uiApplication.CreateRibbonPanel(this.Tab.Title, this.Name);
                ribbonPanel = panelExists;
                if (!this.IsVisibleInFamilyDocument)
                {
                    // Only newly created panels flagged as hidden in family documents subscribe;
                    // the handler then runs on every view activation.
                    Tab.Ribbon.uiApplication.ViewActivated += SetRibbonPanelVisible;
                }
                return panelExists;
            }
        }

        /// <summary>
        /// Shows the panel for project documents and hides it for family documents, writing the
        /// property only when the state differs. With no active document the current state is kept,
        /// and any exception is swallowed so it never leaves the event handler.
        /// </summary>
        internal void SetRibbonPanelVisible(object sender, ViewActivatedEventArgs e)
        {
            try
            {
                UIApplication app = sender as UIApplication;
                if (app?.ActiveUIDocument?.Document == null) return;
                if (app.ActiveUIDocument.Document.IsFamilyDocument)
                {
                    if (ribbonPanel.Visible) ribbonPanel.Visible = false;
                }
                else
                {
                    if (!ribbonPanel.Visible) ribbonPanel.Visible = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a new underlying panel on the ribbon tab whose Id is 'Modify' (compared
        /// upper-cased); its Id and Name get a '_Modify' suffix and its title matches the source.
        /// When the underlying panel or that tab cannot be found, the panel is returned unchanged.
        /// With removeSourcePanel the original panel is taken off its tab, and with
        /// showOnlyIfSelected the copy starts hidden and a property-change handler toggles it.
        /// </summary>
        public MpPanel CopyPanelToModifyTabW(bool removeSourcePanel = false, bool showOnlyIfSelected = true)
        {
            var sourcePanelW = GetPanelW(); if (sourcePanelW == null) return this;
            var distTabW = Tab.Ribbon.ribbonControl.Tabs.FirstOrDefault(s => s.Id.ToUpper() == "Modify".ToUpper()); if (distTabW == null) return this;
            Autodesk.Windows.RibbonPanel distPanelW = new Autodesk.Windows.RibbonPanel();
            distPanelW.Source = new Autodesk.Windows.RibbonPanelSource()
            {
                Id = $"{sourcePanelW.SourceId}_Modify",
                Title = sourcePanelW.Source.Title,
                Name = $"{sourcePanelW.Source.Name}_Modify",                
            };
            distTabW.Panels.Add(distPanelW);
            if (removeSourcePanel)
            {
                sourcePanelW.Tab.Panels.Remove(sourcePanelW);
            }
            // The same item objects are added to the new panel source, not copies, and they also
            // stay in the source panel's list.
            foreach (var i in sourcePanelW.Source.Items)
            {
                distPanelW.Source.Items.Add(i);
            }
            if (!showOnlyIfSelected)
            {
                distPanelW.IsVisible = true;
            }
            else
            {
                // Start hidden and refresh the layout so the ribbon reflects the change right
                // away.
                distPanelW.IsVisible = false;
                distPanelW.RibbonControl.UpdateLayout();
                // Runs on any property change of the copy. It shows the panel while the target
                // tab's Title differs from 'Modify' (ignoring case) and hides it while the Title
                // equals it. Each branch fires only when IsVisible disagrees, so its own write
                // does not trigger it again. Example: Title 'Modify' with IsVisible true sets it
                // to false, and a later change with the same title does nothing.
                distPanelW.PropertyChanged += (s, e) =>
                {
                    if (distTabW.Title.ToUpper() != "Modify".ToUpper() && distPanelW.IsVisible == false)
                    {
                        distPanelW.IsVisible = true;
                        distPanelW.RibbonControl.UpdateLayout();
                    }
                    else if(distTabW.Title.ToUpper() == "Modify".ToUpper() && distPanelW.IsVisible == true) 
                    {
                        distPanelW.IsVisible = false;
                        distPanelW.RibbonControl.UpdateLayout();
                    }
                };
            }
            return this;
        }

        /// <summary>
        /// Reads the non-public instance field m_RibbonPanel of the API panel through reflection to
        /// reach the underlying ribbon panel; returns null when the field is absent or holds
        /// another type.
        /// </summary>
        private Autodesk.Windows.RibbonPanel GetPanelW()
        {
            var panelNative = ribbonPanel;

            var fieldRibbonPanelInfo = panelNative.GetType().GetField("m_RibbonPanel", BindingFlags.NonPublic | BindingFlags.Instance);
            if (null != fieldRibbonPanelInfo)
            {
                Autodesk.Windows.RibbonPanel sourcePanelWindows = fieldRibbonPanelInfo.GetValue(panelNative) as Autodesk.Windows.RibbonPanel;
                return sourcePanelWindows;
            }
            return null;
        }
    }

        //---------------------------------------------
        // RibbonItem
        //---------------------------------------------
        public class MpRibbonItem
    {
        public string Name;
        public string ToolTip;
        public string LongDescription;
        public bool IsVisibleInFamilyDocument;
        public Type AvailabilityClassName;
        public MpPanel Panel;
        public RibbonItem ribbonItem;
        /// <summary>
        /// Creation data built before the item exists; stacks, pull-downs and split buttons read it
        /// to add the button, while ribbonItem is assigned to the item that adding it returns.
        /// </summary>
        public RibbonItemData ribbonItemData;

        /// <summary>
        /// Called after the item is placed; it subscribes to view activation only when the item is
        /// flagged as hidden in family documents, and each call adds another subscription.
        /// </summary>
        internal void SetVisible()
        {
            if (!IsVisibleInFamilyDocument)
            {
                Panel.Tab.Ribbon.uiApplication.ViewActivated += SetRibbonItemVisible;
            }
        }
        /// <summary>
        /// Mirrors the panel handler for a single item, but leaves the item alone when its panel is
        /// itself flagged as hidden in family documents, so the panel's handler governs that case;
        /// exceptions are swallowed.
        /// </summary>
        protected void SetRibbonItemVisible(object sender, ViewActivatedEventArgs e)
        {

            try
            {
                UIApplication app = sender as UIApplication;
                if (app?.ActiveUIDocument?.Document == null) return;
                if (!Panel.IsVisibleInFamilyDocument) return;
                if (app.ActiveUIDocument.Document.IsFamilyDocument)
                {
                    if (ribbonItem.Visible) ribbonItem.Visible = false;
                }
                else
                {
                    if (!ribbonItem.Visible) ribbonItem.Visible = true;
                }
            }
            catch
            {
            }
        }

    }

    //---------------------------------------------
    // PushButton
    //---------------------------------------------
    public class MpPushButton : MpRibbonItem
    {
        public string Text;
        public string AssemblyName;
        public string ClassName;
        public string Image;
        public string LargeImage;
        public string ContextualHelp;

        /// <summary>
        /// Builds only creation data; the button appears once AddToPanel or a parent builder adds
        /// it. The command type supplies both the assembly path and the class name the host loads
        /// on click. It defaults to hidden in family documents, unlike MpPanel.AddPushButton, which
        /// passes true.
        /// </summary>
        public MpPushButton(
            MpPanel Panel, 
            string Text,
            string ToolTip,
            string LongDescription,
            string Image,
            string LargeImage,
            string ContextualHelp,
            Type commandType,
            bool IsVisibleInFamilyDocument = false,
            Type AvailabilityClassName = null)
        {
            this.Panel = Panel;
            // The internal name combines tab, panel and command class. For example, tab 'Tools',
            // panel 'Walls' and command 'Lib.WallCmd' give 'Tools_Walls_Lib.WallCmd'.
            Name = $"{this.Panel.Tab.Title}_{this.Panel.Name}_{commandType.FullName}";
            this.Text = Text;
            this.AssemblyName = commandType.Assembly.Location;
            this.ClassName = commandType.FullName;
            this.ToolTip = ToolTip;
            this.LongDescription = LongDescription;
            this.Image = Image;
            this.LargeImage = LargeImage;
            this.ContextualHelp = ContextualHelp;
            this.IsVisibleInFamilyDocument = IsVisibleInFamilyDocument;
            this.AvailabilityClassName = AvailabilityClassName;
            ribbonItemData = GetPushButtonData();
        }

        /// <summary>
        /// Image paths become absolute URIs. A null path leaves that image unset, while a relative
        /// path makes the Uri constructor throw. Help is always set as a CHM file with the given
        /// path, and a null availability type leaves the availability class name null.
        /// </summary>
        private PushButtonData GetPushButtonData()
        {
            var pushButtonData
                = new PushButtonData(
                        Name,
                        Text,
                        AssemblyName ,
                        ClassName);
            pushButtonData.LongDescription = this.LongDescription;
            pushButtonData.ToolTip = this.ToolTip;
            pushButtonData.LargeImage = this.LargeImage == null ? null : new System.Windows.Media.Imaging.BitmapImage(new Uri(this.LargeImage));
            pushButtonData.Image = this.Image == null ? null : new System.Windows.Media.Imaging.BitmapImage(new Uri(this.Image));
            pushButtonData.SetContextualHelp(new ContextualHelp(
                ContextualHelpType.ChmFile,
                this.ContextualHelp));
            pushButtonData.AvailabilityClassName = this.AvailabilityClassName?.FullName;
            return pushButtonData;
        }

        //Add Buttin to Panel
        public void AddToPanel()
        {            
            // Stores the created item before SetVisible, since the visibility handler toggles
            // ribbonItem.
            this.ribbonItem = Panel.ribbonPanel.AddItem(this.ribbonItemData);
            SetVisible();
        }
    }

    //---------------------------------------------
    // Stacked (up to 3) PushButton
    //---------------------------------------------
    public class MpStackedItems
    {
        /// <summary>
        /// Slots filled in order by AddPushButton; once all three are taken, further buttons are
        /// dropped.
        /// </summary>
        public MpRibbonItem RibbonItem1;
        public MpRibbonItem RibbonItem2;
        public MpRibbonItem RibbonItem3;
        public MpPanel Panel;
        public MpStackedItems(MpPanel Panel)
        {
            this.Panel = Panel;
        }
        public MpStackedItems AddPushButton(
            string Text,
            string ToolTip,
            string LongDescription,
            string Image,
            string LargeImage,
            string ContextualHelp,
            Type commandType,
            bool IsVisibleInFamily = false,
            Type AvailabilityClassName = null)
        {
            var pushButton =
                new MpPushButton(Panel, Text, ToolTip, LongDescription, Image,LargeImage, ContextualHelp, commandType, IsVisibleInFamily, AvailabilityClassName);
            if (this.RibbonItem1 == null) RibbonItem1 = pushButton; else if (this.RibbonItem2 == null) RibbonItem2 = pushButton;else if (this.RibbonItem3 == null) RibbonItem3 = pushButton;
            return this;
        }
        /// <summary>
        /// Writes the filled slots as one stacked group. Fewer than two buttons add nothing and
        /// just return the panel. Two or three go to the matching AddStackedItems overload, after
        /// which each button registers its family-visibility handler.
        /// </summary>
        public MpPanel AddToPanel()
        {
            var ribbonItems = new List<MpRibbonItem>() { this.RibbonItem1, this.RibbonItem2, this.RibbonItem3}
                .Where(s => s != null)
                .ToList();
            if (ribbonItems.Count() == 0) return Panel;
            if (ribbonItems.Count() == 1) return Panel;
            if (ribbonItems.Count() == 2)
            {
                var stackedItems = Panel.ribbonPanel.AddStackedItems(ribbonItems.ElementAt(0).ribbonItemData, ribbonItems.ElementAt(1).ribbonItemData);
                ribbonItems.ElementAt(0).ribbonItem = stackedItems[0];
                ribbonItems.ElementAt(1).ribbonItem = stackedItems[1];
                ribbonItems.ElementAt(0).SetVisible();
                ribbonItems.ElementAt(1).SetVisible();
            }
            if (ribbonItems.Count() == 3)
            {
                var stackedItems = Panel.ribbonPanel.AddStackedItems(ribbonItems.ElementAt(0).ribbonItemData, ribbonItems.ElementAt(1).ribbonItemData, ribbonItems.ElementAt(2).ribbonItemData);
                ribbonItems.ElementAt(0).ribbonItem = stackedItems[0];
                ribbonItems.ElementAt(1).ribbonItem = stackedItems[1];
                ribbonItems.ElementAt(2).ribbonItem = stackedItems[2];
                ribbonItems.ElementAt(0).SetVisible();
                ribbonItems.ElementAt(1).SetVisible();
                ribbonItems.ElementAt(2).SetVisible();
            }
            return Panel;
        }
    }

    //---------------------------------------------
    // PullDown Buttons with PushButtons
    //---------------------------------------------
    public class MpPullDownItems : MpRibbonItem
    {
        private string Text = "";
        private string Image;
        private string LargeImage;
        private string ContextualHelp;
        /// <summary>
        /// Buttons in click order; each separator index refers to a position in this list.
        /// </summary>
        public List<MpPushButton> PushButtons=new List<MpPushButton>();
        private List<int> separatorIndexes = new List<int>();
        public MpPullDownItems(
            MpPanel Panel,
            string Text,
            string ToolTip,
            string LongDescription,
            string Image,
            string LargeImage,
            string ContextualHelp,
            bool IsVisibleInFamily = true,
            Type AvailabilityClassName = null)
        {
            this.Panel = Panel;
            Name = $"{this.Panel.Tab.Title}_{this.Panel.Name}_{Text}";
            this.Text = Text;
            this.ToolTip = ToolTip;
            this.LongDescription = LongDescription;
            this.Image = Image;
            this.LargeImage = LargeImage;
            this.ContextualHelp = ContextualHelp;
            this.IsVisibleInFamilyDocument = IsVisibleInFamily;
            this.AvailabilityClassName = AvailabilityClassName;
        }
        public MpPullDownItems AddPushButton(
            string Text,
            string ToolTip,
            string LongDescription,
            string Image,
            string LargeImage,
            string ContextualHelp,
            Type commandType,
            bool IsVisibleInFamily = false,
            Type AvailabilityClassName = null)
        {
            var pushButton =
                new MpPushButton(Panel, Text, ToolTip, LongDescription,Image, LargeImage, ContextualHelp, commandType, IsVisibleInFamily, AvailabilityClassName);
            PushButtons.Add(pushButton);
            return this;
        }
        /// <summary>
        /// Records the current count, so the separator goes before the next button added. Example:
        /// after two buttons the index is 2, and the loop inserts the separator before the third
        /// button.
        /// </summary>
        public MpPullDownItems AddSeparator()
        {
            separatorIndexes.Add(PushButtons.Count());
            return this;
        }
        public MpPanel AddToPanel()
        {
            // An empty pull-down is never created.
            if (PushButtons.Count() == 0) return Panel;
            // A fresh GUID is used as the host item's name on every call, rather than the Name
            // built in the constructor.
            Autodesk.Revit.UI.PulldownButtonData pullDownButtonData
                = new PulldownButtonData(Guid.NewGuid().ToString(), Text);
            pullDownButtonData.LongDescription = this.LongDescription;
            pullDownButtonData.ToolTip = this.ToolTip;
            pullDownButtonData.LargeImage = this.LargeImage == null ? null : new System.Windows.Media.Imaging.BitmapImage(new Uri(this.LargeImage));
            pullDownButtonData.Image = this.Image == null ? null : new System.Windows.Media.Imaging.BitmapImage(new Uri(this.Image));
            pullDownButtonData.SetContextualHelp(new ContextualHelp(
                ContextualHelpType.ChmFile,
                this.ContextualHelp));
            PulldownButton pullDownButton =
                Panel.ribbonPanel.AddItem(pullDownButtonData) as Autodesk.Revit.UI.PulldownButton;
            ribbonItem = pullDownButton;
            for (var i = 0; i < this.PushButtons.Count(); i++)
            {
                // Contains makes repeated separator calls at the same position yield one
                // separator.
                if(separatorIndexes.Contains(i)) 
                { 
                    pullDownButton.AddSeparator();
                }
                var button = PushButtons.ElementAt(i);
                button.ribbonItem = pullDownButton.AddPushButton(button.ribbonItemData as PushButtonData);
                button.SetVisible();
            }
            SetVisible();
            return Panel;
        }
    }

    //---------------------------------------------
    // SplitButton with PushButtons
    //---------------------------------------------
    public class MpSplitButtonItems : MpRibbonItem
    {
        private string Text = "";
        private string Image;
        private string LargeImage;
        private string ContextualHelp;
        public List<MpPushButton> PushButtons = new List<MpPushButton>();
        public MpSplitButtonItems(
            MpPanel Panel,
            string Text,
            string ToolTip,
            string LongDescription,
            string Image,
            string LargeImage,
            string ContextualHelp,
            bool IsVisibleInFamily = true,
            Type AvailabilityClassName = null)
        {
            this.Panel = Panel;
            Name = $"{this.Panel.Tab.Title}_{this.Panel.Name}_{Text}";
            this.Text = Text;
            this.ToolTip = ToolTip;
            this.LongDescription = LongDescription;
            this.Image = Image;
            this.LargeImage = LargeImage;
            this.ContextualHelp = ContextualHelp;
            this.IsVisibleInFamilyDocument = IsVisibleInFamily;
            this.AvailabilityClassName = AvailabilityClassName;
            this.Panel = Panel;
            this.Text = Text;
        }
        public MpSplitButtonItems AddPushButton(
            string Text,
            string ToolTip,
            string LongDescription,
            string Image,
            string LargeImage,
            string ContextualHelp,
            Type commandType,
            bool IsVisibleInFamily = false,
            Type AvailabilityClassName = null)
        {
            var pushButton =
                new MpPushButton(Panel, Text, ToolTip, LongDescription, Image, LargeImage, ContextualHelp, commandType, IsVisibleInFamily, AvailabilityClassName);
            PushButtons.Add(pushButton);
            return this;
        }
        /// <summary>
        /// Same flow as the pull-down, without separators: nothing is created when no buttons were
        /// added; otherwise each button is appended in order and registers its visibility handler.
        /// </summary>
        public void AddToPanel()
        {
            if (PushButtons.Count() == 0) return;
            Autodesk.Revit.UI.SplitButtonData splitButtonData
                = new SplitButtonData(Guid.NewGuid().ToString(), Text);
            splitButtonData.LongDescription = this.LongDescription;
            splitButtonData.ToolTip = this.ToolTip;
            splitButtonData.LargeImage = this.LargeImage == null ? null : new System.Windows.Media.Imaging.BitmapImage(new Uri(this.LargeImage));
            splitButtonData.Image = this.Image == null ? null : new System.Windows.Media.Imaging.BitmapImage(new Uri(this.Image));
            splitButtonData.SetContextualHelp(new ContextualHelp(
                ContextualHelpType.ChmFile,
                this.ContextualHelp));
            SplitButton splitButton =
                Panel.ribbonPanel.AddItem(splitButtonData) as Autodesk.Revit.UI.SplitButton;            
            ribbonItem = splitButton;
            foreach (var button in this.PushButtons)
            {
                button.ribbonItem = splitButton.AddPushButton(button.ribbonItemData as PushButtonData);
                button.SetVisible();
            }
            SetVisible();
        }
    }

}
