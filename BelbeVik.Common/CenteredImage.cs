/*
 * Paints an ImageSource across the whole control as its Background, using an ImageBrush that
 * covers the control, centered across and pinned to the top. A fresh brush is built each time
 * ImageSource changes and each time the template is applied.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Media;

namespace BelbeVik.Common
{
    public class CenteredImage : Control
    {
        #region Dependency Properties

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(CenteredImage), new PropertyMetadata(null, new PropertyChangedCallback(ImageSource_Changed)));

        private static void ImageSource_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CenteredImage centeredImage = obj as CenteredImage;
            if (centeredImage != null)
            {
                centeredImage.UpdateImage(args.NewValue as ImageSource);
            }
        }

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        /// <value>The image source.</value>
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        #endregion

        public CenteredImage()
        {
            DefaultStyleKey = typeof(CenteredImage);

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // ImageSource_Changed runs only when the value changes, so this call also gives the
            // control its brush when the source was never moved off its null default.
            this.UpdateImage(this.ImageSource);
        }

        private void UpdateImage(ImageSource imageSource)
        {
            // UniformToFill keeps the aspect ratio and crops whatever overflows. For example, a
            // square image in a 480 by 800 control is scaled to 800 by 800 and loses equal strips
            // at left and right. A null source gives a brush with no image.
            ImageBrush brush = new ImageBrush() { ImageSource = imageSource, Stretch = Stretch.UniformToFill, AlignmentX = AlignmentX.Center, AlignmentY = AlignmentY.Top };
            Background = brush;
        }
    }
}
