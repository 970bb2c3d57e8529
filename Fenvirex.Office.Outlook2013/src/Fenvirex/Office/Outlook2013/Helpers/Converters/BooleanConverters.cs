namespace Fenvirex.Office.Outlook2013.Helpers.Converters
{
    #region NameSpaces

    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    #endregion

    /// <summary>
    /// Represents a way to convert boolean values into string values
    /// </summary>
    public sealed class BooleanToStringConverter : BooleanConverter<String>
    {
        /// <summary>
        /// Both values start as null, so a binding shows null until True and False are set,
        /// typically in markup.
        /// </summary>
        public BooleanToStringConverter()
            : base(null, null)
        {}
    }

    /// <summary>
    /// Represents a way to convert boolean values into brush values
    /// </summary>
    public sealed class BooleanToColorConverter : BooleanConverter<Brush>
    {
        /// <summary>
        /// True and False start as null; a binding with no brushes set yields a null brush.
        /// </summary>
        public BooleanToColorConverter()
            : base(null, null)
        {}
    }

    /// <summary>
    /// Represents a way to convert boolean values into image values
    /// </summary>
    public sealed class BooleanToImageConverter : BooleanConverter<System.Windows.Media.Imaging.BitmapImage>
    {
        /// <summary>
        /// True and False start as null, so no image is shown until both are assigned.
        /// </summary>
        public BooleanToImageConverter()
            : base(null, null)
        {}
    }

    /// <summary>
    /// Represents a way to convert boolean values into arbitrary values
    /// </summary>
    public class MultiBooleanOrConverter<T> : IMultiValueConverter
    {
        #region Properties (2) 

        /// <summary>
        /// Gets or sets the value to be used when the input
        /// boolean value is false
        /// </summary>
        public T False { get; set; }

        /// <summary>
        /// Gets or sets the value to be used when the input
        /// boolean value is true
        /// </summary>
        public T True { get; set; }

        #endregion  Properties 

        #region Constructors (1) 

        /// <summary>
        /// Initializes the converter
        /// </summary>
        /// <param name="trueValue">The target value when the
        /// source value is true</param>
        /// <param name="falseValue">The target value when the
        /// source value is false</param>
        public MultiBooleanOrConverter(T trueValue, T falseValue)
        {
            // The constructor only fills the two properties; either may be replaced later through
            // its setter.
            True = trueValue;
            False = falseValue;
        }

        #endregion Constructors 

        #region Methods (2) 

        // Public Methods (2) 

        /// <summary>
        /// Converts the source values to the target value
        /// </summary>
        /// <param name="values">The values to combine; values that are not booleans are ignored</param>
        /// <param name="targetType">Unused</param>
        /// <param name="parameter">Unused</param>
        /// <param name="culture">Unused</param>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Starts false so that an empty array, or one with no booleans, yields the False
            // value.
            bool result = false;
            foreach (var value in values)
            {
                // Non-boolean entries such as unset or null bindings are skipped rather than
                // counted as false or true.
                if (value is Boolean)
                {
                    // Once one entry is true the result stays true; for example false, null, true
                    // gives True.
                    result = result || (bool) value;
                }
            }
            // The stored object is returned whatever targetType asks for, so T must suit the bound
            // property.
            return result ? True : False;
        }

        /// <summary>
        /// Not Implemented
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings work; a two-way binding throws here when the target changes.
            throw new NotImplementedException();
        }

        #endregion Methods 
    }

    /// <summary>
    /// Represents a Reverse Boolean Value Converter
    /// </summary>
    public sealed class InverseBooleanConverter : BooleanConverter<bool>
    {
        /// <summary>
        /// Passing false as the true value and true as the false value inverts the input.
        /// </summary>
        public InverseBooleanConverter()
            : base(false, true)
        {}
    }

    /// <summary>
    /// Represents a Multi-Boolean / OR => Bool to Visibility converter
    /// </summary>
    public sealed class MultiBooleanOrToVisibilityConverter : MultiBooleanOrConverter<Visibility>
    {
        /// <summary>
        /// Any true input shows the element; all false, or no booleans at all, collapses it and
        /// frees its layout space.
        /// </summary>
        public MultiBooleanOrToVisibilityConverter()
            : base(Visibility.Visible, Visibility.Collapsed)
        {}
    }

    /// <summary>
    ///  Represents a Multi-Boolean => Bool to Visibility converter
    /// </summary>
    public sealed class MultiBooleanToVisibilityConverter : MultiBooleanConverter<Visibility>
    {
        /// <summary>
        /// The first value is used for true and the second for false, matching the order in the OR
        /// converter.
        /// </summary>
        public MultiBooleanToVisibilityConverter()
            : base(Visibility.Visible, Visibility.Collapsed)
        {}
    }
}
