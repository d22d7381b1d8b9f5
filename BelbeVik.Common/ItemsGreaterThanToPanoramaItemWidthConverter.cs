/*
 * Converts a collection to a width: LargeWidth (845 by default) when it holds more items than the
 * integer given as the converter parameter, and DefaultWidth (NaN by default, meaning automatic
 * size in layout) otherwise. A value that is not enumerable also gets DefaultWidth.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace BelbeVik.Common
{
    public class ItemsGreaterThanToPanoramaItemWidthConverter : IValueConverter
    {
        private double defaultWidth = Double.NaN;
        private double largeWidth = 845;

        public double DefaultWidth { get { return defaultWidth; } set { defaultWidth = value; } }
        public double LargeWidth { get { return largeWidth; } set { largeWidth = value; } }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable enumerable = value as IEnumerable;
            if (enumerable != null)
            {
                // The parameter must parse as an int; with parameter "4", five items give
                // LargeWidth and four give DefaultWidth.
                int threshold = int.Parse(parameter.ToString());
                IEnumerator enumerator = enumerable.GetEnumerator();
                int items = 0;
                try
                {
                    // If Reset or MoveNext throws NotSupportedException, the catch falls through
                    // to DefaultWidth even for a long collection.
                    enumerator.Reset();
                    while (enumerator.MoveNext())
                    {
                        ++items;
                    }
                    if (items > threshold)
                    {
                        return LargeWidth;
                    }
                }
                catch (NotSupportedException)
                {
                }
            }
            return DefaultWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
