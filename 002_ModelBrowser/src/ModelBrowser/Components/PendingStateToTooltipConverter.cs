using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;

namespace ModelBrowser.Components
{
    class PendingStateToTooltipConverter : IValueConverter
    {
        static private  string PedingString = ModelBrowserStrings.Values.PendingTooltip();
        static private string Pending2String = ModelBrowserStrings.Values.PendingTooltipActive();

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
            {
                return (bool)value ? Pending2String : PedingString ;
            }

            public object ConvertBack(object value, Type targetType,
                object parameter, System.Globalization.CultureInfo culture)
            {
                return null;
            }
        }
}
