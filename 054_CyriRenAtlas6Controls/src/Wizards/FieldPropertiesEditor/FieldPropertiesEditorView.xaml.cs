/*
 * Wizard page control that takes keyboard focus once loaded and maps PageUp and PageDown to
 * bindable back and next commands. The two commands and a visibility value for the navigation
 * buttons are dependency properties, so the host can bind them. The key handler checks each
 * command for null and CanExecute before running it, and it always passes the key on to the base
 * handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyriRen.Atlas6.Controls.Wizards.FieldPropertiesEditor
{
	/// <summary>
	/// Interaction logic for FieldPropertiesEditorView.xaml
	/// </summary>
	[ViewModelDataType(typeof(MVM.Wizards.FieldPropertiesEditor.FieldPropertiesEditorViewModel))]
	public partial class FieldPropertiesEditorView : UserControl
	{
        public FieldPropertiesEditorView()
        {
            InitializeComponent();
            // Focus is taken only after Loaded, because an element outside the visual tree cannot
            // get keyboard focus, and Focusable must be set first or Keyboard.Focus has no effect.
            Loaded += (d,e) =>
            {
                Focusable = true;
                Keyboard.Focus(this);
            };
        }

        public static readonly DependencyProperty BackCommandProperty =
          DependencyProperty.Register("BackCommand", typeof(ICommand), typeof(FieldPropertiesEditorView),
              new PropertyMetadata());

        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }

        public static readonly DependencyProperty NextCommandProperty =
          DependencyProperty.Register("NextCommand", typeof(ICommand), typeof(FieldPropertiesEditorView),
              new PropertyMetadata());

        public ICommand NextCommand
        {
            get { return (ICommand)GetValue(NextCommandProperty); }
            set { SetValue(NextCommandProperty, value); }
        }

        /// <summary>
        /// This is a preview handler, so the page keys are seen even when a focused child would
        /// otherwise handle them. The event is not marked handled, so children still receive it.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.PageUp && BackCommand != null && BackCommand.CanExecute(null))
            {
                BackCommand.Execute(null);
            }
            else if (e.Key == Key.PageDown && NextCommand != null && NextCommand.CanExecute(null))
            {
                NextCommand.Execute(null);
            }

            base.OnPreviewKeyDown(e);
        }

        public static readonly DependencyProperty NavigationButtonsVisibilityProperty =
            DependencyProperty.Register("NavigationButtonsVisibility", typeof(Visibility),
                typeof(FieldPropertiesEditorView),
                new PropertyMetadata(Visibility.Visible));

        public Visibility NavigationButtonsVisibility
        {
            get { return (Visibility)GetValue(NavigationButtonsVisibilityProperty); }
            set { SetValue(NavigationButtonsVisibilityProperty, value); }
        }
	}
}
