/*
 * Declares two attached properties, a Style and an ICommand, that XAML can set on any element.
 * Neither has a change callback, so setting one only stores the value for other code or bindings
 * to read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    public class ViewExt
    {
        #region Additional ItemStyle

        /// <summary>
        /// Registered with empty metadata, so the value is null until set and changes cause no
        /// reaction. Nothing in this class applies the style.
        /// </summary>
        public static readonly DependencyProperty ItemContainerStyleProperty =
            DependencyProperty.RegisterAttached("ItemContainerStyle", typeof(Style), typeof(ViewExt),
            new PropertyMetadata());

        /// <summary>
        /// The static Get and Set pair is what lets XAML write ViewExt.ItemContainerStyle as an
        /// attribute on an element.
        /// </summary>
        public static Style GetItemContainerStyle(DependencyObject obj)
        {
            return (Style)obj.GetValue(ItemContainerStyleProperty);
        }

        public static void SetItemContainerStyle(DependencyObject obj, Style value)
        {
            obj.SetValue(ItemContainerStyleProperty, value);
        }

        #endregion
        #region AppNewCommand
        // Using a DependencyProperty as the backing store for ApplicationNewCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ApplicationNewCommandProperty =
            DependencyProperty.RegisterAttached("ApplicationNewCommand", typeof(ICommand), typeof(ViewExt), new PropertyMetadata());

        /// <summary>
        /// Returns null when no command was set on obj.
        /// </summary>
        public static ICommand GetApplicationNewCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(ApplicationNewCommandProperty);
        }

        public static void SetApplicationNewCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(ApplicationNewCommandProperty, value);
        }
        #endregion
    }
}
