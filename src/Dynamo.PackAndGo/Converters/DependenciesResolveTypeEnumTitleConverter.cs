/*
 * WPF binding converter that turns a DependenciesResolveType value into its display title from the
 * resource strings, so the UI shows localized text instead of enum member names. Conversion runs
 * one way only.
 */
using GenerativeDesign.Dynamo.PackAndGo.Enums;
using GenerativeDesign.Dynamo.PackAndGo.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace GenerativeDesign.Dynamo.PackAndGo.Converters
{
    public class DependenciesResolveTypeEnumTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DependenciesResolveType inputEnum;
            // Input that is not this enum is not rejected; it is passed through as its string
            // form.
            if (value is DependenciesResolveType)
            {
                inputEnum = (DependenciesResolveType)value;
            }
            else
            {
                return value.ToString();
            }

            switch (inputEnum)
            {
                case DependenciesResolveType.None:
                    return Resources.ResolveDependencies_UI_Option_None_Title;
                case DependenciesResolveType.Transient:
                    return Resources.ResolveDependencies_UI_Option_Transient_Title;
                case DependenciesResolveType.Permanent:
                    return Resources.ResolveDependencies_UI_Option_Permanent_Title;
                // Reached by a cast integer with no named member, e.g. (DependenciesResolveType)5,
                // which yields the text "5".
                default:
                    return value.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
