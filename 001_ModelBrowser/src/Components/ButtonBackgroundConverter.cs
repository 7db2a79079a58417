/*
 * Maps a boolean binding value to one of two shared WPF brushes: orange for true and a default
 * brush for false. The default brush's colour comes from a hex string parsed by the helper below
 * during static initialisation.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ModelBrowser.Components
{
    internal class ButtonBackgroundConverter : IValueConverter
    {
        public static Color defaultColor = ConvertStringToColor("#FFE3E3E3");
        public static SolidColorBrush defaultBrush = new SolidColorBrush(defaultColor);

        public static System.Drawing.Color backgroundColor = System.Drawing.Color.Orange;
        /// <summary>
        /// Static fields initialise in textual order, so this must stay below backgroundColor,
        /// whose channels it copies.
        /// </summary>
        public static Color buttonColor = Color.FromArgb(
            backgroundColor.A, backgroundColor.R, backgroundColor.G, backgroundColor.B);

        public static SolidColorBrush buttonBrush = new SolidColorBrush(buttonColor);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast needs a boxed bool; a null or non-bool value throws rather than falling
            // back to the default brush.
            return (bool)value ? buttonBrush : defaultBrush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }

        // Convert a string to a System.Windows.Media.Color    
        public static System.Windows.Media.Color ConvertStringToColor(String hex)
        {
            //remove the # at the front
            hex = hex.Replace("#", "");

            // Six-character strings keep alpha at 255, giving an opaque colour.
            byte a = 255;
            byte r = 255;
            byte g = 255;
            byte b = 255;

            int start = 0;

            //handle ARGB strings (8 characters long)
            if (hex.Length == 8)
            {
                a = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                // Moves the RGB reads past the alpha pair, so "80102030" gives a=128, r=16, g=32,
                // b=48.
                start = 2;
            }

            //convert RGB characters to bytes
            r = byte.Parse(hex.Substring(start, 2), System.Globalization.NumberStyles.HexNumber);
            g = byte.Parse(hex.Substring(start + 2, 2), System.Globalization.NumberStyles.HexNumber);
            b = byte.Parse(hex.Substring(start + 4, 2), System.Globalization.NumberStyles.HexNumber);

            return System.Windows.Media.Color.FromArgb(a, r, g, b);
        }
    }
}
