namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    /// <summary>
    /// A drill-down query was added or has run.
    /// </summary>
    public delegate void DrillDownQueryChangedEvent(DrillDownQueryBase drillDown);

    /// <summary>
    /// The header (name) of a drill-down query changed.
    /// </summary>
    public delegate void DrillDownHeaderChangedEvent(string name, DrillDownQueryBase drillDown);

    /// <summary>
    /// A drill-down query failed.
    /// </summary>
    public delegate void DrillDownErrorEvent(DrillDownQueryBase drillDown, DrillDownError error);
}
