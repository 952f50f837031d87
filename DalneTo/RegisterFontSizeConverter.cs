/*
 * Value converter that capitalizes a string, upper-casing the first character and lower-casing the
 * rest, so "hELLO" becomes "Hello".
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Iveonik.Thesaurus.HubbleCloud;

namespace DalneTo
{
    [ValueConversion(typeof(string), typeof(string))]
    public class RegisterFontSizeConverter : IValueConverter
    {
        /// <summary>
        /// Null or non-string input yields null and empty yields empty; case mapping uses the
        /// current culture, not the culture argument.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string inStr = value as string;

            if (string.IsNullOrEmpty(inStr))
                return inStr;

            string first = inStr.Substring(0, 1).ToUpper();
            string second = inStr.Substring(1).ToLower();

            return first + second;
        }

        /// <summary>
        /// One-way only: converting back yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
