/*
 * Combo box items that hold a value and show display content built from it. The generic base shows
 * the value's ToString text. The aggregation subclass replaces that with a label from
 * ClientHelper, and the iconed subclass replaces it again with an image-and-text element. Each
 * derived constructor runs after its base, so the last assignment to Content wins, while Data
 * keeps the original value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// Provides management of localised data and display
    /// </summary>
    public class CustomComboBoxItem<StoredType> : ComboBoxItem
    {
        private StoredType _data;

        public CustomComboBoxItem(StoredType data)
        {
            _data = data;
            // ToString is called on the value, so a null reference-type value throws here.
            Content = _data.ToString();
        }

        public StoredType Data
        {
            get { return _data; }
            // Setting Data later does not refresh Content; the shown text stays as built in the
            // constructor.
            set { _data = value; }
        }   
    }

    internal class AggregationComboBoxItem : CustomComboBoxItem<Aggregation>
    {
        private string aggregationLabel;

        public AggregationComboBoxItem(Aggregation aggregation)
            : base(aggregation)
        {
            // The label is kept so the iconed subclass can reuse it as its text.
            aggregationLabel = ClientHelper.GetAggregationLabel(aggregation);
            Content = aggregationLabel;
            VerticalAlignment = System.Windows.VerticalAlignment.Center;
        }

        public string AggregationLabel
        {
            get { return aggregationLabel; }
        }
    }

    internal class IconedAggregationComboBoxItem : AggregationComboBoxItem
    {
        public IconedAggregationComboBoxItem(Aggregation aggregation) :
            base(aggregation)
        {
            // If building the image for this aggregation's name throws, falls back to the image
            // for Aggregation.None with the same label; an exception from that second call is not
            // caught.
            try
            {
                Content = AtlasUserControlHelper.ImageText(aggregation.ToString(), AggregationLabel);
            }
            catch (Exception)
            {
                Content = AtlasUserControlHelper.ImageText(Aggregation.None.ToString(), AggregationLabel);
            }
        }
    }
}
