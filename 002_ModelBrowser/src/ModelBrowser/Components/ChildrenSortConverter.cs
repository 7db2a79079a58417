/*
 * Wraps a bound list in a new sorted view, ordering its items ascending by two property names
 * passed as the converter parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace ModelBrowser.Components
{
    public class ChildrenSortConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Parameter must be a non-null string containing a vertical bar, such as Name|Date;
            // without the bar, temp[1] throws.
            string times=( parameter as string);
            string[] temp=times.Split('|');
            string time1 = temp[0];
            string time2 = temp[1];
            var list = value as System.Collections.IList;
            var collectionView = new ListCollectionView(list);
            var customerSortByNameAsc =
            new SortDescription(time1, ListSortDirection.Ascending);
            var customerSortByNameAsc1 =
            new SortDescription(time2, ListSortDirection.Ascending);
            // Order of addition matters: items sort by the first property, and only ties fall back
            // to the second.
            collectionView.SortDescriptions.Add(customerSortByNameAsc);
            collectionView.SortDescriptions.Add(customerSortByNameAsc1);
            return collectionView;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        
    }
}
