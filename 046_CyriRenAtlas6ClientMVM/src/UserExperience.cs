namespace CyriRen.Atlas6.Client.MVM
{
    /// <summary>
    /// Stops of the log-on experience slider (UserExperienceValue); each stop remembers what the
    /// ones below it do.
    /// </summary>
    public enum UserExperience
    {
        RememberNothing = 0,
        RememberUserName = 25,
        RememberBoth = 50,
        AutoLogin = 75
    }
}
