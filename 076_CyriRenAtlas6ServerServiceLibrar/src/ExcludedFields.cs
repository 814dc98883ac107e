namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    /// <summary>
    /// Manager of the excluded fields for the HubSpot Engagement Adapter.
    /// </summary>
    internal class ExcludedFields : ExcludedItemsBase
    {
        private static ExcludedFields s_theInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcludedFields"/> class.
        /// </summary>
        private ExcludedFields()
        {
            // Lines may be either 'entity.field' or a bare field name that applies to all
            // entities.
            this.LoadFromFile("excluded_fields.txt");
        }

        /// <summary>
        /// Gets The HubSpot Engagement Adapter ExcludedFields instance.
        /// </summary>
        internal static ExcludedFields Instance
        {
            get
            {
                if (s_theInstance == null)
                {
                    // Lazy creation with no lock, so this is not thread-safe.
                    s_theInstance = new ExcludedFields();
                }

                return s_theInstance;
            }
        }

        /// <summary>
        /// Check whether the specified entity/field name pair are excluded
        /// </summary>
        /// <param name="entityName">
        /// Name of the entity - may be null
        /// </param>
        /// <param name="fieldName">
        /// Name of the field
        /// </param>
        /// <returns>
        /// True if the pair is excluded, false otherwise
        /// </returns>
        internal bool ContainsEntityField(string entityName, string fieldName)
        {
            bool contains = false;
            // A null entity gives ".field", which can never be a stored key, so only the bare
            // field name is checked.
            string pairName = entityName + '.' + fieldName;

            // Check if the combination name is in the table, otherwise check if the fieldName is in the table.
            if (this.ContainsKey(pairName))
            {
                contains = true;
            }
            else
            {
                // A bare field entry excludes that field on every entity.
                if (this.ContainsKey(fieldName))
                {
                    contains = true;
                }
            }

            return contains;
        }
    }
}
