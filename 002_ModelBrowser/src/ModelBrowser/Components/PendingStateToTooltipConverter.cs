/*
 * Chooses between two configured tooltip texts depending on whether a pending state is active.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;

namespace ModelBrowser.Components
{
    class PendingStateToTooltipConverter : IValueConverter
    {
        /// <summary>
        /// Both texts are read once, when the type initializes.
        /// </summary>
        static private  string PendingTooltip = ModelBrowserStrings.Values.PendingTooltip();
        static private string ActivePendingTooltip = ModelBrowserStrings.Values.PendingTooltipActive();

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
            {
                // True selects the active text; a value that is not a bool makes the cast throw.
                return (bool)value ? ActivePendingTooltip : PendingTooltip ;
            }

            public object ConvertBack(object value, Type targetType,
                object parameter, System.Globalization.CultureInfo culture)
            {
                return null;
            }
        }
}
