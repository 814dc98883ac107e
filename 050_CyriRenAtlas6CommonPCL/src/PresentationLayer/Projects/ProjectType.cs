namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects

{
    /// <summary>
    /// Canvas allows free placement of items; Dashboard is the other layout option.
    /// </summary>
    public enum PageLayout
    {
        Canvas,
        Dashboard


    }


    public enum PageOrientation
    {
        Horizontal,
        Vertical

    }

    /// <summary>
    /// The device or host for which a project is laid out.
    /// </summary>
    public enum ProjectType

    {

        Desktop,

        Tablet,

        Phone,

        Sidebar

    }
}
