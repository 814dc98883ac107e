/*
 * Content control whose default look comes from a theme style keyed by its own type, set in the
 * static constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Common
{
    public partial class QueryTypeIcon : ContentControl
    {
        static QueryTypeIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QueryTypeIcon), new FrameworkPropertyMetadata(typeof(QueryTypeIcon)));
        }

        public QueryTypeIcon()
        {
            InitializeComponent();
        }
    }
}
