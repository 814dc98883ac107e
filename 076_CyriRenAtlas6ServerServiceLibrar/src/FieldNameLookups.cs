namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    /// <summary>
    /// Lookups for transforming the names of the attributes associated with the entities
    /// </summary>
    internal class FieldNameLookups : LookupsBase
    {
        private static FieldNameLookups _theInstance;

        private FieldNameLookups()
        {
            // Loaded once per process; edits to the file take effect only after a restart.
            this.LoadFromFile("field_names.txt");
        }

        /// <summary>
        /// Gets The HubSpot Engagement Adapter Field Name Lookups instance
        /// </summary>
        internal static FieldNameLookups Instance
        {
            get
            {
                // Lazy creation with no lock, the same as the other lookup singletons.
                if (_theInstance == null)
                {
                    _theInstance = new FieldNameLookups();
                }

                return _theInstance;
            }
        }

        /// <summary>
        /// Transform a field name using the lookup WebApiNameTransforms entries.
        /// </summary>
        /// <param name="entityName">
        /// The name of the entity owning the field - may be null
        /// </param>
        /// <param name="fieldName">
        /// The name of the field to transform
        /// </param>
        /// <returns>
        /// The transformed field name
        /// </returns>
        internal string TransformName(string entityName, string fieldName)
        {
            // Always replace - with _ in the name first
            fieldName = fieldName.Replace('-', '_');

            // Check if the entityName/fieldName pair is in the Dictionary
            string searchField = entityName != null ? entityName + '.' + fieldName : null;
            // An 'entity.field' entry takes precedence over a bare 'field' entry. The dash in the
            // name has already become an underscore, so file keys must use underscores.
            if ((searchField != null) && ContainsKey(searchField))
            {
                fieldName = this[searchField];
            }
            else
            {
                // Just check if fieldName is in the Dictionary
                if (ContainsKey(fieldName))
                {
                    fieldName = this[fieldName];
                }
            }

            // The mapped value is also turned into PascalCase, so "first_name" becomes
            // "FirstName".
            return DoTransform(fieldName);
        }
    }
}
