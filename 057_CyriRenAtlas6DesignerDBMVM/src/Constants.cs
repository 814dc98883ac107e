namespace CyriRen.Atlas6.Designer.DB.MVM
{
    /// <summary>
    /// Data type names as plain strings.
    /// </summary>
    public class Constants
    {
        #region Data type

        public class DataType
        {
            public const string Int = "int";
            public const string String = "string";
        }

        #endregion Data type

        #region Message token

        /// <summary>
        /// Messenger tokens of the designer's messages.
        /// </summary>
        public enum MessageToken
        {
            UpdateDesignerOutput
        }

        #endregion Message token
    }
}
