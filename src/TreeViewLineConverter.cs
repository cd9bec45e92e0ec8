/*
 * Value converter for a tree item that returns true when the item is the last container in its
 * parent ItemsControl, false otherwise; only Convert is supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;



namespace CalculMental
{
    internal class TreeViewLineConverter : IValueConverter
    {
        #region Convert
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TreeViewItem item = (TreeViewItem)value;
            ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(item);
            // For the third of three items, the index 2 equals Count - 1, which gives true.
            return (parent.ItemContainerGenerator.IndexFromContainer(item) == parent.Items.Count - 1);
        }
        #endregion
        #region ConvertBack
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
