/*
 * Turns a boolean hover state into one of two cached brushes for button backgrounds. The default
 * brush comes from a configured hex string that HexToColor parses once when the type initializes.
 * The hover brush is built from the System.Drawing orange color, copied channel by channel into a
 * WPF color.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
namespace ModelBrowser.Components
{
  class ButtonBackgroundConverter : IValueConverter
  {
    /// <summary>
    /// Accepts six-digit RGB or eight-digit ARGB hex once the prefix is removed; for example
    /// CC112233 gives alpha 204, red 17, green 34, blue 51, while strings under six digits make
    /// Substring throw.
    /// </summary>
    public static Color HexToColor(string hex)
    {
      hex = hex.Replace(ModelBrowserStrings.Values.HexPrefix(), ModelBrowserStrings.Values.Blank());
      byte a = 255; //255 is fully opaque
      byte r = 255;
      byte g = 255;
      byte b = 255;
      //ARGB
      int start = 0;
      //handle ARGB strings (8 characters long)
      if (hex.Length == 8)
      {
        a = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        start = 2;
      }
      //convert RGB characters to byte(decimal)
      r = byte.Parse(hex.Substring(start, 2), System.Globalization.NumberStyles.HexNumber);
      g = byte.Parse(hex.Substring(start + 2, 2), System.Globalization.NumberStyles.HexNumber);
      b = byte.Parse(hex.Substring(start + 4, 2), System.Globalization.NumberStyles.HexNumber);
      return Color.FromArgb(a, r, g, b);
    }
    //BackgroundHover and Default
    public static Color DefaultColor = HexToColor(ModelBrowserStrings.Values.DefaultButtonColor());
    public static  SolidColorBrush DefaultColorBrush = new SolidColorBrush(DefaultColor);


    public static System.Drawing.Color SuccessColor = System.Drawing.Color.Orange;

    public static Color HoverColor = Color.FromArgb(SuccessColor.A, SuccessColor.R, SuccessColor.G, SuccessColor.B);
    public static SolidColorBrush HoverColorBrush = new SolidColorBrush(HoverColor);


    public ButtonBackgroundConverter()
    {



    }
    /// <summary>
    /// Value must be a boxed bool; null or any other type makes the cast throw.
    /// </summary>
    public object Convert(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
    {
      //If hovering return the hover brush else the default brush
      return (bool)value ? HoverColorBrush : DefaultColorBrush;
    }

    public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
    {
      return null;
    }
  }
}
