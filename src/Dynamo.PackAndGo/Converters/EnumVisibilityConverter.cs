/*
 * Binding converter that shows an element only when a bound enum value matches one of the member
 * names listed in the converter parameter, and collapses it otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GenerativeDesign.Dynamo.PackAndGo.Converters
{
    public class EnumVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or parameter, or a value that is not an enum, always collapses the
            // element.
            if (value == null || parameter == null || value as Enum == null)
            {
                return Visibility.Collapsed;
            }

            // Get both values as strings
            var controlValue = value.ToString();
            var expectedValues = parameter.ToString();
            var isEqual = false;
            // The parameter is a comma-separated list: with "Transient, Permanent", the value
            // Permanent matches after trimming and gives Visible, while None gives Collapsed.
            var expectedValuesArray = expectedValues.Split(',');
            foreach (var item in expectedValuesArray)
            {
                isEqual = controlValue == item.Trim();
                if (isEqual)
                {
                    break;
                }
            }

            // Compare
            return isEqual ? Visibility.Visible : Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
