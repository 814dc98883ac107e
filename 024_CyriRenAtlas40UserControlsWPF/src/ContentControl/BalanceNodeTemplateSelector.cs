/*
 * Picks a data template for each BalanceCalculation item from the two templates assigned to its
 * properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public class BalanceNodeTemplateSelector: DataTemplateSelector
    {

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            // A Balance count of 0 or 1 gives SingleField, and 2 or more gives MultiField.
            bool isMutliField= ((BalanceCalculation)item).Balance.Count>1;

            if (!isMutliField)
            {
                return SingleField;
            }

            return MultiField;
        }

        public DataTemplate SingleField { get; set; }

        public DataTemplate MultiField { get; set; }
    }
}
