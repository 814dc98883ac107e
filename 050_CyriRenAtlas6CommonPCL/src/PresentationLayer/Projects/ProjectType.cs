namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects

{
    /// <summary>
    /// Canvas allows free placement of items; Dashboard is the other layout option.
    /// </summary>
    public enum PageLayout
    {
        Canvas,
        Dashboard,
        // Used by CyriRen.Atlas6.Controls.MVM (055) drill-down.
        OnePanel


    }


    public enum PageOrientation
    {
        Horizontal,
        Vertical,
        // Used by CyriRen.Atlas6.Controls.MVM (055) drill-down: a side bar page is a vertical page, a full page a horizontal one.
        Side = Vertical,
        Full = Horizontal,
        // Used by CyriRen.Atlas6.DesktopClient.MVM (060): page orientations by their paper names.
        Landscape = Horizontal,
        Portrait = Vertical,
        Letter

    }

    /// <summary>
    /// The device or host for which a project is laid out.
    /// </summary>
    public enum ProjectType

    {

        Desktop,

        Tablet,

        Phone,

        Sidebar,
        // Used by CyriRen.Atlas6.Controls.MVM (055) projects: kinds of project.
        Presentation, InformationWall, Poster, Template,
        // Used by CyriRen.Atlas6.DesktopClient.MVM (060): kinds of project the desktop client creates.
        Document, Dashboard, Diagram, Infographic, FlexFilmFlyer, FlexFilmFlyerStory, FlyerStory, Widget,
        // Used by CyriRen.Atlas6.DesktopClient.Shared (005): the new-page view's sample project type.
        Rich
    }
}
