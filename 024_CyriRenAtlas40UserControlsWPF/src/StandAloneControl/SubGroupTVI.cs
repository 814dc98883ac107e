/*
 * Shows a subgroup in a tree as a plain label that turns into an editable text box on double
 * click, and commits a new name only if a delegate supplied by the caller approves. SubGroupName
 * feeds both header controls, and IsInRenameMode decides which one is visible. GroupName raises no
 * change event and only tells the delegate which group the subgroup belongs to. Return submits,
 * Escape cancels, and focus loss leaves rename mode without submitting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public class SubGroupTVI : TreeViewItem, INotifyPropertyChanged
    {
        #region Properties
        private bool _isInRenameMode = false;
        public bool IsInRenameMode
        {
            get { return _isInRenameMode; }
            set { _isInRenameMode = value; NotifyPropertyChanged("IsInRenameMode"); }
        }

        /// <summary>
        /// Has no change notification, and nothing in the header binds to it.
        /// </summary>
        public string GroupName { get; set; }
        private string _subGroupName;
        public string SubGroupName
        {
            get { return _subGroupName; }
            set { _subGroupName = value; NotifyPropertyChanged("SubGroupName"); }
        }

        TextBox _txtRename = new TextBox();
        /// <summary>
        /// Called with (group name, current subgroup name, proposed name). When it is null, Return
        /// never renames.
        /// </summary>
        public CanRenameSubGroupDelegate CanRename = null;

        #endregion

        #region Constructor 
        public SubGroupTVI(string groupName, string subGroupName, CanRenameSubGroupDelegate canRenameDelegate)
        {
            // These values are set before CreateHeader so the bindings see them from the start.
            GroupName = groupName;
            SubGroupName = subGroupName;
            CanRename = canRenameDelegate;
            Header = CreateHeader();
        }
        #endregion

        #region Rename
        /// <summary>
        /// Static, so all instances share these converter objects.
        /// </summary>
        static public BooleanToVisibilityConverter _boolVisibilityConverter = new BooleanToVisibilityConverter();
        static public BatchInsertDuplicate.InvertBoolToVisibilityConverter _invBoolVisibilityConverter = new BatchInsertDuplicate.InvertBoolToVisibilityConverter();

        private UIElement CreateHeader()
        {
            // create a label and use double click to trigger the rename call
            // Set the visibility to visible or hidden based on whether the IsInRename bool is set
            TextBlock txtLabel = new TextBlock();
            // Double clicks are detected through ClickCount on button-down, because TextBlock
            // lacks a MouseDoubleClick event.
            txtLabel.MouseLeftButtonDown += new MouseButtonEventHandler(Label_DoubleClicked);
            Binding txtBinding = new Binding("SubGroupName") { Source = this };
            txtLabel.SetBinding(TextBlock.TextProperty, txtBinding);
            Binding visBinding = new Binding("IsInRenameMode") { Converter = _invBoolVisibilityConverter, Source = this };
            txtLabel.SetBinding(TextBlock.VisibilityProperty, visBinding);

            _txtRename.KeyDown += new KeyEventHandler(txtRename_KeyDown);
            // OneWay binding, so edits stay in the box until Return hands them to RenameGroupName.
            Binding bindRen = new Binding("SubGroupName") { Mode = BindingMode.OneWay, Source = this };
            _txtRename.SetBinding(TextBox.TextProperty, bindRen);
            Binding visBindingVanish = new Binding("IsInRenameMode") { Converter = _boolVisibilityConverter, Source = this };
            _txtRename.SetBinding(TextBox.VisibilityProperty, visBindingVanish);
            _txtRename.LostFocus += new RoutedEventHandler(txtRename_LostFocus);

            return AtlasUserControlHelper.CreateGridFromElements(new UIElement[] { txtLabel, _txtRename });
        }

        /// <summary>
        /// Exits editing without calling CanRename, so SubGroupName keeps its value.
        /// </summary>
        private void txtRename_LostFocus(object sender, RoutedEventArgs e)
        {
            IsInRenameMode = false;
        }

        void txtRename_KeyDown(object sender, KeyEventArgs e)
        {
            // The typed text must be read before ResetTextBoxBinding runs, because rebinding
            // reloads Text from SubGroupName. With "Old" renamed to "New" and approved, the box
            // shows "New"; if refused, it shows "Old".
            if (e.Key == Key.Return)
            {
                RenameGroupName();
                IsInRenameMode = false;
                ResetTextBoxBinding();
            }
            else if (e.Key == Key.Escape)
            {
                // Discards the typed text. Rebinding restores SubGroupName, so the next edit
                // starts from the current name.
                IsInRenameMode = false;
                ResetTextBoxBinding();
            }
        }

        private void RenameGroupName()
        {
            // get the new name for sub grou and call rename delegate
            string newSubGroupName = _txtRename.Text;

            // A null delegate and a false answer both keep SubGroupName. Only true assigns the
            // typed text, even an empty one.
            if (CanRename != null)
                if (CanRename(GroupName, SubGroupName, newSubGroupName))
                    SubGroupName = newSubGroupName;
        }

        private void ResetTextBoxBinding()
        {
            // A fresh OneWay binding replaces whatever the user typed with the current
            // SubGroupName.
            Binding bindRen = new Binding("SubGroupName") { Mode = BindingMode.OneWay, Source = this };
            _txtRename.SetBinding(TextBox.TextProperty, bindRen);
        }


        private void Label_DoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // Only the second press of a double click enters rename mode. A single press or a
            // third press is ignored.
            if (e.ClickCount == 2)
                IsInRenameMode = true;
        }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event the header bindings listen to. With no listeners the call has no
        /// effect.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion


    }
}
