namespace CyriRen.Atlas6.Atlas5UpgradeApp
{
    public partial class App
    {
    }
}
