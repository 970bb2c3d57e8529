/*
 * Value converters for WPF bindings that map one boolean, or all of several booleans, to one of
 * two values given at construction.
 */
namespace Fenvirex.Office.Outlook2013.Helpers.Converters
{
    using System;
    using System.Windows.Data;

    /// <summary>
    /// Converts a boolean into one of two values of any type.
    /// </summary>
    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; set; }

        public T False { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and non-boolean values count as false and give False.
            return value is bool && (bool)value ? True : False;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Gives true only for a value of type T equal to True; False, null and values of other
            // types all give false.
            return value is T && Equals((T)value, True);
        }
    }

    /// <summary>
    /// Converts several booleans into one of two values: True only when every boolean is true.
    /// </summary>
    public class MultiBooleanConverter<T> : IMultiValueConverter
    {
        public MultiBooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; set; }

        public T False { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a true boolean, null included, gives False, while an empty
            // array has nothing to fail and gives True. For example, true, true, null gives False.
            foreach (var value in values)
            {
                if (!(value is bool) || !(bool)value)
                {
                    return False;
                }
            }
            return True;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
