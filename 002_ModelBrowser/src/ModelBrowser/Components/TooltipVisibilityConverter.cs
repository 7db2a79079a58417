/*
 * Shows a tooltip only when the bound value is present.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace ModelBrowser.Components
{
    class TooltipVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Null hides the tooltip. Any non-null value must be a FrameworkElement, since the
            // cast below throws otherwise, and every such element gives Visible.
            if (value == null) return Visibility.Collapsed;
            FrameworkElement tb = (FrameworkElement)value;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

    }
}
