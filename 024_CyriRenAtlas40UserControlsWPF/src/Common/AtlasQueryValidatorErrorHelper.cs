/*
 * Extension methods that check whether a collection of query validator errors is non-empty and
 * join their messages into one text block.
 */
using System.Collections.Generic;
using System.Text;

namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    public static class AtlasQueryValidatorErrorHelper
    {
        public static bool HasErrors(this ICollection<AtlasQueryValidatorError> errors)
        {
            // Checks Count, so a collection with no errors gives false.
            return errors.Count > 0;
        }

        public static string ErrorString(this ICollection<AtlasQueryValidatorError> errors)
        {
            StringBuilder sb = new StringBuilder();

            // Each message is followed by a line break, including the last one; an empty
            // collection gives an empty string.
            foreach (AtlasQueryValidatorError e in errors)
            {
                sb.AppendLine(e.Message);
            }

            return sb.ToString();
        }
    }
}
