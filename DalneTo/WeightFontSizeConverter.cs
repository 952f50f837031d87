/*
 * Value converter that turns a lexeme's information into a font size; its limits are static
 * properties shared by every instance.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using Iveonik.Thesaurus.HubbleCloud;

namespace DalneTo
{
    [ValueConversion(typeof(LexemeMeta.Information), typeof(double))]
    public class WeightFontSizeConverter : IValueConverter
    {
        private static double _minFontSize = 8.0;
        public static double MinFontSize
        {
            get { return WeightFontSizeConverter._minFontSize; }
            set { WeightFontSizeConverter._minFontSize = value; }
        }
        private static double _maxFontSize = 18.0;
        public static double MaxFontSize
        {
            get { return WeightFontSizeConverter._maxFontSize; }
            set { WeightFontSizeConverter._maxFontSize = value; }
        }
        private static double _queryFontSize = 22.0;
        public static double QueryFontSize
        {
            get { return WeightFontSizeConverter._queryFontSize; }
            set { WeightFontSizeConverter._queryFontSize = value; }
        }

        /// <summary>
        /// Query lexemes get QueryFontSize. Positive weights get MinFontSize plus the square root
        /// of the weight times the range, clamped to MinFontSize through MaxFontSize. Zero,
        /// negative or missing weights get MinFontSize. Example with Min 10 and Max 12: weight 0.25
        /// gives 10 + 0.5 × 2 = 11, and any weight of 1 or more gives 12.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LexemeMeta.Information weight = value as LexemeMeta.Information;

            double fontsize = MinFontSize;

            if (weight != null)
            {
                fontsize = (weight.IsQuery)
                    ? QueryFontSize
                    : (weight.Weight > 0)
                        ? Math.Max(MinFontSize, Math.Min(MaxFontSize, MinFontSize + Math.Sqrt(weight.Weight) * (MaxFontSize - MinFontSize)))
                        : MinFontSize;
            }

            return fontsize;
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
