namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    /// <summary>
    /// Lookups for transforming the entity names
    /// </summary>
    internal class EntityNameLookups : LookupsBase
    {
        private static EntityNameLookups _theInstance;

        private EntityNameLookups()
        {
            // A missing or unreadable file leaves the table empty, so every name passes through
            // unchanged.
            this.LoadFromFile("entity_names.txt");
        }

        /// <summary>
        /// Gets The HubSpot Engagement Adapter Entity Name Lookups instance.
        /// </summary>
        internal static EntityNameLookups Instance
        {
            get
            {
                // Lazy creation with no lock, so two threads calling at the same time could each
                // load the file.
                if (_theInstance == null)
                {
                    _theInstance = new EntityNameLookups();
                }

                return _theInstance;
            }
        }

        /// <summary>
        /// Transform an entity name using the lookup transform entries
        /// </summary>
        /// <param name="entityName">
        /// The name of the entity to transform
        /// </param>
        /// <returns>
        /// The transformed entity name
        /// </returns>
        internal string TransformName(string entityName)
        {
            // Keys compare case-insensitively; a name that is not in the table is returned as it
            // is.
            if (ContainsKey(entityName))
            {
                entityName = this[entityName];
            }

            return entityName;
        }
    }
}
