namespace CyriRen.Atlas6.Controls.MVM
{
    /// <summary>
    /// Where the host registered a drop; each host's implementation carries its own target and
    /// reads it back in the runner it returns from IAddInAtlas.GetDropRunner.
    /// </summary>
    public interface IDropInfo
    {
    }
}
