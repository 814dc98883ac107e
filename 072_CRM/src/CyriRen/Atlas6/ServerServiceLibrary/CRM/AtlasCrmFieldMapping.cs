namespace CyriRen.Atlas6.ServerServiceLibrary.CRM
{
    /// <summary>
    /// Links one Atlas table field to the CRM entity field it reads from; Reporting looks these up
    /// by result-column key.
    /// </summary>
    class AtlasCrmFieldMapping
    {
        /// <summary>
        /// AtlasEntity Atlas tables name
        /// </summary>
        public string AtlasEntity { get; set; }
        /// <summary>
        /// CrmEntity Microsoft CRM entities name
        /// </summary>
        public string CrmEntity { get; set; }
        /// <summary>
        /// AtlasField Atlas tables field name
        /// </summary>
        public string AtlasField { get; set; }
        /// <summary>
        /// CrmField Microsoft CRM field names
        /// </summary>
        public string CrmField { get; set; }
        /// <summary>
        /// FieldType Atlas type of this field (string, int, ...)
        /// </summary>
        public string FieldType { get; set; }
    }
}
