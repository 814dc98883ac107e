/*
 * Shared short caption texts for information, error, warning, confirmation and input prompts, kept
 * as compile-time constants.
 */
namespace CyriRen.Atlas6.Designer.DB.MVM
{
    public class Strings // Common Strings
    {
        public const string Info = "Info";
        public const string Error = "Error";
        public const string Warning = "Warning";
        public const string Confirm = "Confirm";
        public const string InputRequired = "Input required";
        public const string CannotProceed = "Cannot proceed";
    }
}
