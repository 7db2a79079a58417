/*
 * Converts a bool binding into a grid row height, so a row shows at 25 pixels when true and
 * collapses to zero when false.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Autodesk.Revit.DB;

namespace ModelBrowser.Components
{
    class RowHeightConverter : IValueConverter
    {
        private GridLength visibleLength = new GridLength(25d, GridUnitType.Pixel);
        private GridLength hiddenLength = new GridLength(0d, GridUnitType.Pixel);

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool; null or any other type throws InvalidCastException.
            bool visible = (bool)value;

            return visible ? visibleLength : hiddenLength;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; converting back always throws.
            throw new NotImplementedException();
        }
    }
}
