/*
 * Hosts an image template whose root panel is scaled by ImageScaleX and ImageScaleY, and whose
 * layout size follows the scaled image. Changing either scale, or applying a new template,
 * rebuilds the render transform on the RootLayout part and invalidates measure. MeasureOverride
 * then reports the scaled size. ArrangeOverride clips to the final bounds, so the enlarged root
 * does not draw outside the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;



namespace BelbeVik.Common
{
    public class OffsetImage : Control
    {
        /// <summary>
        /// Holds the RootLayout part of the current template; it stays null until OnApplyTemplate
        /// finds it, or if the template has no Panel by that name.
        /// </summary>
        private Panel rootLayout;

        public OffsetImage()
        {
            DefaultStyleKey = typeof(OffsetImage);
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public double ImageScaleX
        {
            get { return (double)GetValue(ImageScaleXProperty); }
            set { SetValue(ImageScaleXProperty, value); }
        }

        public double ImageScaleY
        {
            get { return (double)GetValue(ImageScaleYProperty); }
            set { SetValue(ImageScaleYProperty, value); }
        }

        public double ImageOffsetX
        {
            get { return (double)GetValue(ImageOffsetXProperty); }
            set { SetValue(ImageOffsetXProperty, value); }
        }

        public double ImageOffsetY
        {
            get { return (double)GetValue(ImageOffsetYProperty); }
            set { SetValue(ImageOffsetYProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The part must be fetched before UpdateImageScale runs, so a scale set before the
            // template existed is applied now.
            rootLayout = GetTemplateChild("RootLayout") as Panel;

            UpdateImageScale();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // An unbounded side, as in a horizontal stack or scroller, takes the template's own
            // size instead, since a desired size must be finite.
            var natural = base.MeasureOverride(availableSize);
            var width = !double.IsInfinity(availableSize.Width) ? availableSize.Width : natural.Width;
            var height = !double.IsInfinity(availableSize.Height) ? availableSize.Height : natural.Height;

            // An ImageWidth of 0 leaves the width unscaled. NaN, the default, scales the available
            // width, and any other value scales itself. With 480 available and a scale of 1.5, NaN
            // gives 720, while ImageWidth 200 gives 300.
            if (ImageWidth != 0)
            {
                width = (!double.IsNaN(ImageWidth) ? ImageWidth : width) * ImageScaleX;
            }

            // Height follows the same rule, using ImageScaleY.
            if (ImageHeight != 0)
            {
                height = (!double.IsNaN(ImageHeight) ? ImageHeight : height) * ImageScaleY;
            }            

            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The clip is rebuilt on each arrange to match the new bounds, and any content scaled
            // past them is cut off.
            this.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, finalSize.Width, finalSize.Height) };

            return base.ArrangeOverride(finalSize);
        }

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(OffsetImage), null);

        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(OffsetImage), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(OffsetImage), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Both scale properties default to 1 and share one callback, so a change to either updates
        /// the transform with the current pair.
        /// </summary>
        public static readonly DependencyProperty ImageScaleXProperty =
            DependencyProperty.Register("ImageScaleX", typeof(double), typeof(OffsetImage), new PropertyMetadata(1.0, new PropertyChangedCallback(ImageScale_Changed)));

        public static readonly DependencyProperty ImageScaleYProperty =
            DependencyProperty.Register("ImageScaleY", typeof(double), typeof(OffsetImage), new PropertyMetadata(1.0, new PropertyChangedCallback(ImageScale_Changed)));

        /// <summary>
        /// The offset properties have no change callback, so setting them does not re-run layout in
        /// this class.
        /// </summary>
        public static readonly DependencyProperty ImageOffsetXProperty =
            DependencyProperty.Register("ImageOffsetX", typeof(double), typeof(OffsetImage), new PropertyMetadata(0.0));

        public static readonly DependencyProperty ImageOffsetYProperty =
            DependencyProperty.Register("ImageOffsetY", typeof(double), typeof(OffsetImage), new PropertyMetadata(0.0));

        private static void ImageScale_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var source = obj as OffsetImage;
            source.UpdateImageScale();
        }

        private void UpdateImageScale()
        {
            // Before the template is applied the transform is skipped; OnApplyTemplate calls this
            // method again once the part exists.
            if (rootLayout != null)
                rootLayout.RenderTransform = new CompositeTransform() { ScaleX = ImageScaleX, ScaleY = ImageScaleY };

            // Measure is invalidated even without the part, so the reported size follows the new
            // scale.
            InvalidateMeasure();
        }
    }
}
