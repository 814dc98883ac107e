/*
 * Stores a field's custom label and sets the label it displays, which comes from a caller-supplied
 * lookup.
 */
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public static class NewQueryHelper
    {
        public delegate string GetLabelDelegate(string connectionName, string labelCode);

        /// <summary>
        /// Does nothing when field is null; getLabelAction is called only for a non-empty
        /// customLabel.
        /// </summary>
        public static void SetCustomLabel(IOutputField field, string customLabel, string labelConnectionName, GetLabelDelegate getLabelAction)
        {
            if (field != null)
            {
                field.CustomLabel = customLabel;
                // For a null or empty label, the display label is whatever the field now returns
                // for CustomLabel, with no lookup.
                var customDisplayLabel = field.CustomLabel;

                if (!string.IsNullOrEmpty(customLabel))
                {
                    customDisplayLabel = getLabelAction(labelConnectionName, customLabel);
                }

                field.CustomDisplayLabel = customDisplayLabel;
            }
        }

    }
}
