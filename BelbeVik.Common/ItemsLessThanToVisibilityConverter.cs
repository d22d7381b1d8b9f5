/*
 * A one-way binding converter that returns Visible when a sequence has fewer items than the
 * integer given as the converter parameter, and Collapsed otherwise.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;

namespace BelbeVik.Common
{
    public class ItemsLessThanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var list = value as IEnumerable;
            if (list != null)
            {
                // The parameter must parse as an integer. With "3", a list of 2 items gives
                // Visible, and 3 or more gives Collapsed. A null value, or a value that is not
                // IEnumerable, also gives Collapsed.
                var threshold = Int32.Parse(parameter.ToString());
                var enumerator = list.GetEnumerator();
                int items = 0;
                try
                {
                    // Reset throws NotSupportedException for some enumerators, such as those of C#
                    // iterator methods. That case falls through to Collapsed.
                    enumerator.Reset();
                    while (enumerator.MoveNext())
                        items++;


                    if (items < threshold)
                        return Visibility.Visible;
                }
                catch (NotSupportedException)
                {
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
