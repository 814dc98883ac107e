using CyriRen.Atlas6.Scheduler.MVM.DataModels;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter
{
    /// <summary>
    ///     Function to get the name of output file.
    /// </summary>
    /// <param name="profile">Profile to use.</param>
    /// <param name="originalFileName">The path of the original file</param>
    /// <returns>The name of the output file.</returns>
    public delegate string GetOutputFileNameDelegate(RunProfile profile, string originalFileName);
}
