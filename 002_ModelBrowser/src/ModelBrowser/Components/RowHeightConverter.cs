/*
 * Maps an expanded flag to a grid row height, so a collapsed row takes no space while an expanded
 * one gets a fixed 25 pixels.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
namespace ModelBrowser.Components
{
  class RowHeightConverter : IValueConverter
  {
    GridLength EmptyHeight = new GridLength(0, GridUnitType.Pixel);
    GridLength ExpandedHeight = new GridLength(25, GridUnitType.Pixel);
    /// <summary>
    /// Value must be a boxed bool, and ConvertBack just returns null.
    /// </summary>
    public object Convert(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
    {
      //If expanded return the expanded height else an empty row
      return (bool)value ? ExpandedHeight : EmptyHeight;
    }

    public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
    {
      return null;
    }
  }
}
