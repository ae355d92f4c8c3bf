/*
 * Converts a numeric binding value to true when it is at least the number given as the converter
 * parameter, for one-way use in XAML; converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CpuCores.XAML
{
    [ValueConversion(typeof(double), typeof(string))]
    public class IsGreaterThanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns true for equality as well: value 10.0 with parameter "10" gives true. The
            // parameter is parsed with the thread's current culture, not the culture argument.
            if ((double)value >= double.Parse((string)parameter))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //this is a one way converter
            throw new NotImplementedException();
        }
    }
}
