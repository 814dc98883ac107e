namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// How an upload column gets its value: a default value, a number sequence, a calculation,
    /// a list of the parent's or child's fields, or one value per column of a multi-column field.
    /// </summary>
    public enum FieldType
    {
        DefaultValue,
        Incremental,
        Calculated,
        ParentFieldList,
        ChildFieldList,
        NumberOfColumns
    }
}
