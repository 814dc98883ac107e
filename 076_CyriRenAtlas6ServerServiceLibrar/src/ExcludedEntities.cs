namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    /// <summary>
    /// ExcludedEntities defines the HubSpot entities to exclude.
    /// </summary>
    internal class ExcludedEntities : ExcludedItemsBase
    {
        private static ExcludedEntities s_theInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcludedEntities"/> class.
        /// </summary>
        private ExcludedEntities()
        {
            // Each line that starts with a letter or underscore is stored as a name to exclude.
            this.LoadFromFile("excluded_entities.txt");
        }

        /// <summary>
        /// Gets The HubSpot Engagement Adapter ExcludedEntities instance.
        /// </summary>
        internal static ExcludedEntities Instance
        {
            get
            {
                // Lazy creation with no lock, so this is not thread-safe.
                if (s_theInstance == null)
                {
                    s_theInstance = new ExcludedEntities();
                }

                return s_theInstance;
            }
        }
    }
}
