/*
 * Turns a date into a relative day label for display bindings; conversion works one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BelbeVik.Common
{
    public class DateTimeToDayStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boxed DateTime unboxes to the nullable here; null or any other type falls through
            // to return null.
            var input = value as DateTime?;
            if (input != null)
            {
                // Compares calendar days with the device's local current date, so the time of day
                // is ignored.
                if (input.Value.Date == DateTime.Now.Date.AddDays(-1))
                {
                    return "Yesterday";
                }
                else if (input.Value.Date == DateTime.Now.Date.AddDays(0))
                {
                    return "Today";
                }
                else if (input.Value.Date == DateTime.Now.Date.AddDays(1))
                {
                    return "Tomorrow";
                }
                else
                {
                    // Any other day shows as a two-digit day, abbreviated month name and
                    // four-digit year joined by dashes. The month name follows the current thread
                    // culture, not the culture argument.
                    return input.Value.ToString("dd-MMM-yyyy");
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
