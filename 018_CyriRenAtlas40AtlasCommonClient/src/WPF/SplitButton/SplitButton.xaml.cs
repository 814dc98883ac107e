namespace CyriRen.Atlas40.AtlasCommonClient.WPF.SplitButton
{
    public enum SplitButtonMode
    {
        Split,          // Display split button
        Dropdown,       // Display dropdown button only
        Button          // Display button only
    }
}
