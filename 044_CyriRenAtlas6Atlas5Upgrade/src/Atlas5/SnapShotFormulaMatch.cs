/*
 * Holds three string parts that are set by the constructor and cannot change afterwards.
 */
namespace CyriRen.Atlas6.Atlas5Upgrade.Atlas5
{
    /// <summary>
    /// The parts of an Atlas 5 snapshot title (AtlasSnapShot_&lt;Location&gt;_&lt;Title&gt;[_&lt;Type&gt;]).
    /// </summary>
    public class SnapShotFormulaMatch
    {
        /// <summary>
        /// Stores the arguments as given, without null or format checks.
        /// </summary>
        public SnapShotFormulaMatch(string location, string title, string type)
        {
            Location = location;
            Title = title;
            Type = type;
        }

        public string Location { get; private set; }

        public string Title { get; private set; }

        public string Type { get; private set; }
    }
}
