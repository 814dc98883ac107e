/*
 * Shows a group in a tree as a bold name that turns into an editable text box on double click, and
 * renames the group only when a delegate supplied by the caller approves. Both controls sit in the
 * header and bind their visibility to IsInRenameMode, the box through BooleanToVisibilityConverter
 * and the label through a second converter. Return submits the typed name to CanRename. Escape or
 * focus loss leaves rename mode, and PropertyChanged keeps the bindings current.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public class GroupTVI : TreeViewItem, INotifyPropertyChanged
    {
        #region Properties
        private bool _isInRenameMode = false;
        /// <summary>
        /// True after a double click on the label, and false again after Return, Escape or focus
        /// loss.
        /// </summary>
        public bool IsInRenameMode
        {
            get { return _isInRenameMode; }
            set { _isInRenameMode = value; NotifyPropertyChanged("IsInRenameMode"); }
        }

        private string _groupName;
        public string GroupName 
        {
            get { return _groupName;  }
            set { _groupName = value; NotifyPropertyChanged("GroupName"); }
        }

        /// <summary>
        /// Created in the field initializer so it already exists when the constructor calls
        /// CreateHeader. It is a field because the key handlers read and rebind its Text.
        /// </summary>
        TextBox _txtRename = new TextBox();
        /// <summary>
        /// Called with (current name, proposed name). When it is null, Return leaves GroupName
        /// unchanged.
        /// </summary>
        public CanRenameGroupDelegate CanRename = null;

        #endregion

        #region Constructor 
        public GroupTVI(string groupName, CanRenameGroupDelegate canRenameGroupDelegate)
        {
            // The header is built before GroupName is set. The label still shows the name because
            // the bindings use this object as their source and the setter raises PropertyChanged.
            Header = CreateHeader();
            GroupName = groupName;
            DataContext = groupName;
            IsInRenameMode = false;
            CanRename = canRenameGroupDelegate;
        }
        #endregion

        #region Rename
        /// <summary>
        /// These converters are static, so every instance shares one of each kind.
        /// </summary>
        static public BooleanToVisibilityConverter _boolVisibilityConverter = new BooleanToVisibilityConverter();
        static public BatchInsertDuplicate.InvertBoolToVisibilityConverter _invBoolVisibilityConverter = new BatchInsertDuplicate.InvertBoolToVisibilityConverter();

        private UIElement CreateHeader()
        {
            // create a label and use double click to trigger the rename call
            // Set the visibility to visible or hidden based on whether the IsInRename bool is set
            TextBlock txtLabel = new TextBlock() { FontWeight = FontWeights.Bold };
            // TextBlock is not a Control and has no MouseDoubleClick event, so the handler checks
            // ClickCount on button-down instead.
            txtLabel.MouseLeftButtonDown += new MouseButtonEventHandler(Label_DoubleClicked);
            Binding txtBinding = new Binding("GroupName") { Source = this };
            txtLabel.SetBinding(TextBlock.TextProperty, txtBinding);
            Binding visBinding = new Binding("IsInRenameMode") { Converter = _invBoolVisibilityConverter, Source = this };
            txtLabel.SetBinding(TextBlock.VisibilityProperty, visBinding);

            _txtRename.KeyDown += new KeyEventHandler(txtRename_KeyDown);
            // OneWay, so typing never writes back to GroupName. A new name is taken only on
            // Return.
            Binding bindRen = new Binding("GroupName") { Mode = BindingMode.OneWay, Source = this };
            _txtRename.SetBinding(TextBox.TextProperty, bindRen);
            Binding visBindingVanish = new Binding("IsInRenameMode") { Converter = _boolVisibilityConverter, Source = this };
            _txtRename.SetBinding(TextBox.VisibilityProperty, visBindingVanish);
            _txtRename.LostFocus += new RoutedEventHandler(txtRename_LostFocus);

            return AtlasUserControlHelper.CreateGridFromElements(new UIElement[] { txtLabel, _txtRename });
        }

        /// <summary>
        /// Leaves rename mode without asking CanRename, so clicking away never changes GroupName.
        /// </summary>
        private void txtRename_LostFocus(object sender, RoutedEventArgs e)
        {
            IsInRenameMode = false;
        }

        void txtRename_KeyDown(object sender, KeyEventArgs e)
        {
            // The name is committed while the box still holds the typed text, and only then is the
            // binding rebuilt. For example, typing "B" over "A" with an approving delegate yields
            // "B", while a refusal makes the box show "A" again.
            if (e.Key == Key.Return)
            {
                RenameGroupName();
                IsInRenameMode = false;
                ResetTextBoxBinding();
            }
            else if (e.Key == Key.Escape)
            {
                IsInRenameMode = false;
                ResetTextBoxBinding();
            }
        }

        private void RenameGroupName()
        {
            // get the new name for group and call rename delegate
            string newGroupName = _txtRename.Text;

            if (CanRename != null)
                if (CanRename(GroupName, newGroupName))
                    GroupName = newGroupName;                
        }

        /// <summary>
        /// Rebuilds the OneWay binding so the box shows the current GroupName instead of leftover
        /// typed text the next time rename mode opens.
        /// </summary>
        private void ResetTextBoxBinding()
        {
            Binding bindRen = new Binding("GroupName") { Mode = BindingMode.OneWay, Source = this };
            _txtRename.SetBinding(TextBox.TextProperty, bindRen);
        }


        private void Label_DoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // ClickCount is 2 only on the second press of a double click, so single and triple
            // clicks do nothing.
            if (e.ClickCount ==2)
                IsInRenameMode = true;
        }
        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The header bindings depend on this event to refresh. With no subscriber it does nothing.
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
