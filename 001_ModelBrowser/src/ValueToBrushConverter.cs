/*
 * Converts a double into a brush running from green at the range minimum, through yellow at its
 * midpoint, to red at its maximum, and returns a transparent brush outside the range given as
 * 'min|max'.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ModelBrowser
{
    [ValueConversion(typeof(double), typeof(Brush))]
    class ValueToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a boxed double throws InvalidCastException here, outside the
            // try.
            var val = (double)value;

            double min = 0, max = 100;
            try
            {
                var range = (parameter as string).Split('|');
                min = double.Parse(range[0], System.Globalization.CultureInfo.InvariantCulture);
                max = double.Parse(range[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // A null parameter, a missing '|' or a number that will not parse all surface as
                // this ArgumentException.
                throw new ArgumentException("Parameter not valid. Enter in format: 'MinDouble|MaxDouble'");
            }
            if (max <= min)
            {
                throw new ArgumentException("Parameter not valid. MaxDouble has to be greater then MinDouble.");
            }

            if (val >= min && val <= max)
            {
                // Worked with 0|100: avg is 50, val shifts into -50..50 and half is 5.1; input 0
                // gives rgb(0,255,0), 50 gives (255,255,0), 100 gives (255,0,0), and 25 gives
                // (127,255,0) because the byte cast truncates 127.5.
                var avg = (max - min) / 2;
                val -= max - avg;
                var half = 255 / avg;
                var red = (val < 0) ? (avg + val) * half : 255;
                var green = (val > 0) ? (avg - val) * half : 255;
                var col = Color.FromRgb((byte)red, (byte)green, 0);
                var brush = new SolidColorBrush(col);
                return brush;
            }
            else
                return Brushes.Transparent;

        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
