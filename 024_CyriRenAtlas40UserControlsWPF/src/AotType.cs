namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// The kinds of AX AOT object whose labels the property pane lists. The first six are the
    /// pane's source combo box items in this order (the value is used as the item index).
    /// </summary>
    public enum AotType
    {
        Table,
        Enum,
        ExtendedDataType,
        MenuItemDisplay,
        MenuItemOutput,
        MenuItemAction,
        EnumValue
    }
}
