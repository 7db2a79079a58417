/*
 * Tells a TreeViewItem whether it is the last item in its parent. For example, with 3 items, index
 * 2 gives true. ConvertBack always returns false.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace ModelBrowser
{
    class TreeViewLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = (TreeViewItem)value;
            var itemsControl = ItemsControl.ItemsControlFromItemContainer(item);
            return itemsControl.ItemContainerGenerator.IndexFromContainer(item) == itemsControl.Items.Count - 1;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        { return false; }
    }
}
