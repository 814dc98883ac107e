/*
 * Holds the add-in's ribbon buttons as twenty IAddInButton properties, each starting as a
 * RibbonButton made in the constructor. Load shows or hides seven of them (New, Snippets,
 * CopySnippet, PasteSnippet and the three inspectors) from the single IsDesigner flag. It leaves
 * the other thirteen at whatever visibility they already have. The properties have public setters,
 * so a button swapped in before Load is the one toggled, and setting any of those seven to null
 * makes Load throw.
 */
using System;
namespace CyriRen.Atlas6.DesktopClient.MVM.AddInImpl
{
    using CyriRen.Atlas6.Controls.MVM;
 
    /// <summary>
    /// Implement IAddInRibbon for use in ribbon system
    /// </summary>
    public class AddInRibbon :IAddInRibbon
    {
        public void Load(String title, LicTypeAccessVisibility capabilities)
        {
            // Example: with IsDesigner false all seven are hidden while DrillDown, Refresh and the
            // rest keep their visible state; with true all seven become visible.
            var isDesigner = capabilities.IsDesigner;
            this.New.IsVisible = isDesigner;
            Snippets.IsVisible = isDesigner;
            CopySnippet.IsVisible = isDesigner;
            PasteSnippet.IsVisible = isDesigner;
            DataInspector.IsVisible = isDesigner;
            FilterInspector.IsVisible = isDesigner;
            StyleInspector.IsVisible = isDesigner;
        }

        public IAddInButton New { get; set; }
        public IAddInButton Snippets { get; set; }
        public IAddInButton DataInspector { get; set; }
        public IAddInButton FilterInspector { get; set; }
        public IAddInButton StyleInspector { get; set; }
        public IAddInButton DrillDown {get; set;}
        public IAddInButton Upload {get; set;}
        public IAddInButton Refresh {get; set;}
        public IAddInButton RefreshAll {get; set;}
        public IAddInButton RefreshSelection {get; set;}
        public IAddInButton Parameters { get; set; }
        public IAddInButton Navigation { get; set; }
        public IAddInButton CacheList { get; set; }
        public IAddInButton ValidateConnections { get; set; }
        public IAddInButton CopySnippet { get; set; }
        public IAddInButton PasteSnippet { get; set; }
        public IAddInButton OpenSnippet { get; set; }
        public IAddInButton ManageWorkspaces { get; set; }
        public IAddInButton ManageSnippets { get; set; }
        public IAddInButton EditOptions { get; set; }

        /// <summary>
        /// Every property gets its own new RibbonButton, so none is null after construction and
        /// each starts enabled and visible.
        /// </summary>
        public AddInRibbon()
        {
            this.New = new RibbonButton();
            Snippets = new RibbonButton();
            CopySnippet = new RibbonButton();
            PasteSnippet = new RibbonButton();
            DataInspector = new RibbonButton();
            FilterInspector=new RibbonButton();
            StyleInspector=new RibbonButton();
            DrillDown = new RibbonButton();
            Upload = new RibbonButton();
            Refresh = new RibbonButton();
            RefreshAll = new RibbonButton();
            RefreshSelection = new RibbonButton();
            Parameters = new RibbonButton();
            Navigation= new RibbonButton();
            CacheList = new RibbonButton();
            ValidateConnections = new RibbonButton();
            OpenSnippet = new RibbonButton();
            ManageWorkspaces= new RibbonButton();
            ManageSnippets = new RibbonButton();
            EditOptions= new RibbonButton();
         }
    }
}
