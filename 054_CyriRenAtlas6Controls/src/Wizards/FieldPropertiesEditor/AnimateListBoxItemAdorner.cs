using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CyriRen.Atlas6.Controls.Wizards.FieldPropertiesEditor
{
    public class AnimateListBoxItemAdorner : Adorner
    {
        //set true 2 confirm Abortion
        private bool IsCancelled;

        //for shortest amdorner movement path calculation
        public Point StartPosition { get; private set; }

        //the movement vector, thats the difference between source and target positins (TranslatePoint)
        public Vector MoveVector { get; private set; }

        //the visual to be moved (rendered from the source controls bitmapsource)
        public FrameworkElement MoveVisual { get; private set; }

        //define source control dependecy property
        public static readonly DependencyProperty AnimateTargetProperty = DependencyProperty.RegisterAttached(
             "AnimateTarget",
             typeof(FrameworkElement),
             typeof(AnimateListBoxItemAdorner),
             new PropertyMetadata(default(FrameworkElement)));

        /// <summary>
        /// The adorner owns moveVisual as its single visual child and replaces its RenderTransform
        /// with a scale followed by a translate.
        /// </summary>
        public AnimateListBoxItemAdorner(UIElement adornedElement, FrameworkElement moveVisual, Point startPosition, Vector moveVector)
            : base(adornedElement)
        {
            MoveVisual = moveVisual;
            MoveVisual.Opacity = 1;
            MoveVector = moveVector;
            StartPosition = startPosition;
            Loaded += OnAdornerLoaded;

            //render transforms
            MoveVisual.RenderTransformOrigin = new Point(0.5, 0.5);
            var transformGroup = new TransformGroup();
            ScaleTransform = new ScaleTransform();
            TranslateTransform = new TranslateTransform();
            transformGroup.Children.Add(ScaleTransform);
            transformGroup.Children.Add(TranslateTransform);
            MoveVisual.RenderTransform = transformGroup;
        }

        /// <summary>
        /// Travel time in milliseconds, set on load from the vertical distance.
        /// </summary>
        private TimeSpan Duration { get; set; }

        //triggers when the adorner should be removed
        // must hook this event
        public event Action AnimationCompleted;

        //animation work here
        private void OnAdornerLoaded(object sender, RoutedEventArgs e)
        {
            //calculate movement duration depending on the movement distance
            var duration = 2 * Math.Abs(MoveVector.Y);

            Duration = TimeSpan.FromMilliseconds(duration);

            //apply animation transition effects
            var animationY = new DoubleAnimation
            {
                From = 0,
                To = MoveVector.Y,
                Duration = new Duration(Duration),
                AutoReverse = false,

            };

            // The fade starts only once the vertical move is done and lasts 250 ms, so the whole
            // animation ends at duration + 250 ms.
            var animationOpacity = new DoubleAnimation
            {
                From = 1,
                To = 0,
            };
            // Completion is raised from the fade, the last animation to finish; a cancelled
            // adorner stays silent because its owner has already removed it.
            animationOpacity.Completed += (o, args) =>
            {
                if (!IsCancelled && AnimationCompleted != null)
                {
                    AnimationCompleted();
                }
            };
            animationOpacity.Duration = new Duration(TimeSpan.FromMilliseconds(250));
            animationOpacity.BeginTime = Duration.Add(TimeSpan.FromSeconds(0));

            // Shrinking to half size starts halfway through the move and runs for 70% of it, so it
            // ends after the move, at 1.2 × duration.
            var animationScale = new DoubleAnimation
            {
                To = 0.5,
                Duration = new Duration(TimeSpan.FromMilliseconds(duration * 0.7)),
            };
            animationScale.BeginTime = TimeSpan.FromMilliseconds(duration * 0.5);

            TranslateTransform.BeginAnimation(TranslateTransform.YProperty, animationY);
            // The fade targets the adorner itself, not MoveVisual, whose opacity stays 1.
            BeginAnimation(OpacityProperty, animationOpacity);
            ScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animationScale);
            ScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animationScale);
        }

        public TranslateTransform TranslateTransform { get; private set; }
        public ScaleTransform ScaleTransform { get; private set; }

        /// <summary>
        /// Suppresses AnimationCompleted only; running animations keep going.
        /// </summary>
        public void Cancel()
        {
            IsCancelled = true;
        }

        /// <summary>
        /// The adorner always hosts exactly one child, MoveVisual, whatever the index.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }
        protected override Visual GetVisualChild(int index)
        {
            return MoveVisual;
        }
        /// <summary>
        /// The snapshot is drawn at its own desired size, placed at the source item's position
        /// within the root element.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var size = MoveVisual.DesiredSize;
            //set position to start position
            MoveVisual.Arrange(new Rect(StartPosition, new Size(size.Width, size.Height)));
            return base.ArrangeOverride(finalSize);
        }
        protected override Size MeasureOverride(Size constraint)
        {
            MoveVisual.Measure(constraint);
            return base.MeasureOverride(constraint);
        }
        public static FrameworkElement GetAnimateTarget(DependencyObject obj)
        {
            return (FrameworkElement)obj.GetValue(AnimateTargetProperty);
        }
        public static void SetAnimateTarget(DependencyObject obj, FrameworkElement value)
        {
            obj.SetValue(AnimateTargetProperty, value);
        }

        /**
         * the listbox itself is derived from ItemsControl
         * using an attatched property makes it possible to specify a
         * specific target control independently from its type
         */
    }
}
