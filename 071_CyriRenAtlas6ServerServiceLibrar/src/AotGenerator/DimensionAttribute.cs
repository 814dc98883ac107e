namespace CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator
{
    /// <summary>
    /// Plain holder for one dimension attribute's identifying values; all members are internal
    /// strings, including the record id, and no conversion is done here.
    /// </summary>
    class DimensionAttribute
    {
        /// <summary>
        /// The RecId.
        /// </summary>
        internal string RecId { get; set; }

        /// <summary>
        /// The name.
        /// </summary>
        internal string Name { get; set; }

        /// <summary>
        /// The name of the view of all of the DirValue records that represents the dimension attribute.
        /// </summary>
        internal string ViewName { get; set; }

        /// <summary>
        /// The type of the Entity that will form the foundation for all of the DirValue records that represents the dimension attribute.
        /// </summary>
        internal string BackingEntityType { get; set; }

        public DimensionAttribute()  {}
    }
}
