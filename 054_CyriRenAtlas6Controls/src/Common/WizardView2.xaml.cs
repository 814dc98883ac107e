/*
 * Displays a Wizard or QueryPaneWizard view model. It adds two Style dependency properties: one
 * for the page title text and one for the help drawer toggle buttons. It also offers two static
 * sample wizards, and each read builds a fresh four-page wizard through CreateWizard before
 * choosing which page is active.
 */
using CyriRen.Atlas6.Controls.MVM.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CyriRen.Atlas6.Controls.Common
{
    /// <summary>
    /// Display for <see cref="Wizard"/>.
    /// </summary>
    [ViewModelDataType(typeof(Wizard))]
    [ViewModelDataType(typeof(MVM.Wizards.QueryPaneWizard))]
    public partial class WizardView2 : UserControl
    {
        /// <summary>
        /// <see cref="DependencyProperty"/> for <see cref="HeaderStyle"/>
        /// </summary>
        public static readonly DependencyProperty HeaderStyleProperty;
        /// <summary>
        /// <see cref="DependencyProperty"/> for <see cref="HelpToggleButtonStyle"/>
        /// </summary>
        public static readonly DependencyProperty HelpToggleButtonStyleProperty;

        /// <summary>
        /// Registers both style properties and makes the default style key this control's own type.
        /// </summary>
        static WizardView2()
        {
            HeaderStyleProperty = DependencyProperty.Register(
                "HeaderStyle",
                typeof(Style),
                typeof(WizardView2),
                new PropertyMetadata());

            // The one Style object in this metadata is the default value for every instance that
            // does not set the property. AffectsRender makes a new value trigger a fresh render
            // pass.
            HelpToggleButtonStyleProperty = DependencyProperty.Register(
                "HelpToggleButtonStyle",
                typeof(Style),
                typeof(WizardView2),
                new FrameworkPropertyMetadata(new Style(), FrameworkPropertyMetadataOptions.AffectsRender));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardView2), new FrameworkPropertyMetadata(typeof(WizardView2)));
        }

        /// <summary>
        /// Style to be applied on the <see cref="TextBlock"/> that hold the <see cref="WizardItem.Title"/>
        /// </summary>
        public Style HeaderStyle
        {
            get { return (Style)GetValue(HeaderStyleProperty); }
            set { SetValue(HeaderStyleProperty, value); }
        }

        /// <summary>
        /// Style to be applied on the buttons in the help drawer.
        /// </summary>
        public Style HelpToggleButtonStyle
        {
            get { return (Style)GetValue(HelpToggleButtonStyleProperty); }
            set { SetValue(HelpToggleButtonStyleProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardView2"/> class.
        /// </summary>
        public WizardView2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The first page has no Back command and no content. The two middle pages have both Next
        /// and Back commands and a gray rectangle as content. The last page has no NextCommand;
        /// instead it uses the Apply command type with the label "Create".
        /// </summary>
        private static Wizard CreateWizard()
        {
            Wizard w = new Wizard();

            w.Items.Add(new WizardItem { Title = "First", NextCommand = w.NextItemCommand });
            w.Items.Add(
                new WizardItem
                    {
                        Title = "Page 2",
                        NextCommand = w.NextItemCommand,
                        Content = new Rectangle { Fill = Brushes.Gray },
                        BackCommand = w.PreviousItemCommand
                    });
            w.Items.Add(new WizardItem
            {
                Title = "Page 3",
                NextCommand = w.NextItemCommand,
                Content = new Rectangle { Fill = Brushes.Gray },
                BackCommand = w.PreviousItemCommand
            });
            w.Items.Add(
                new WizardItem
                    {
                        Title = "Last",
                        BackCommand = w.PreviousItemCommand,
                        NextLabel = "Create",
                        Content = new Rectangle { Fill = Brushes.Gray },
                        NextCommandType = WizardNextCommandType.Apply
                    });
            return w;
        }

        /// <summary>
        /// Sample first page
        /// </summary>
        public static Wizard SampleFirstPage
        {
            get
            {
                Wizard w = CreateWizard();
                // NumSteps is set to 8 even though the wizard has only four items. SampleLastPage
                // leaves NumSteps at its default.
                w.NumSteps = 8;
                w.Active = w.Items.First();
                return w;
            }
        }

        /// <summary>
        /// Sample last page.
        /// </summary>
        public static Wizard SampleLastPage
        {
            get
            {
                Wizard w = CreateWizard();
                w.Active = w.Items.Last();
                return w;
            }
        }
    }
}
