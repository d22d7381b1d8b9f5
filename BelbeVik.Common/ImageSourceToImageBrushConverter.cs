/*
 * Wraps a bound ImageSource in an ImageBrush for use as a fill; any value that is not an
 * ImageSource converts to null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace BelbeVik.Common
{
    public class ImageSourceToImageBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var source = value as ImageSource;
            if (source != null)
            {
                var image = new ImageBrush();

                image.ImageSource = source;
                // UniformToFill covers the whole area and crops the overflow. With AlignmentY set
                // to Top, the crop keeps the top of the image, so tall images lose their bottom
                // part.
                image.Stretch = Stretch.UniformToFill;
                image.AlignmentX = AlignmentX.Center;
                image.AlignmentY = AlignmentY.Top;

                return image;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
