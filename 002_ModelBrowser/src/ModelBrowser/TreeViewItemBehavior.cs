/*
 * Attached properties that make a TreeViewItem scroll itself into view when it is selected or
 * expanded. Setting either property to true subscribes a static handler to the item's Selected or
 * Expanded event, and setting it to false removes that handler. The expanded handler defers its
 * scrolling through UiDispatcher's queue so that it runs after layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ModelBrowser
{
    public static class TreeViewItemBehavior
    {
        public static readonly DependencyProperty BringIntoViewWhenSelectedProperty =
            DependencyProperty.RegisterAttached(a.af.푝퐺(), typeof(bool), typeof(TreeViewItemBehavior), new UIPropertyMetadata(false, OnBringIntoViewWhenSelectedChanged));

        public static bool GetBringIntoViewWhenSelected(TreeViewItem item)
        {
            return (bool)item.GetValue(BringIntoViewWhenSelectedProperty);
        }

        public static void SetBringIntoViewWhenSelected(TreeViewItem item, bool value)
        {
            item.SetValue(BringIntoViewWhenSelectedProperty, value);
        }

        private static void OnBringIntoViewWhenSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not TreeViewItem item)
                return;

            if (e.NewValue is not bool)
                return;

            if ((bool)e.NewValue)
                item.Selected += OnTreeViewItemSelected;
            else
                item.Selected -= OnTreeViewItemSelected;
        }

        private static void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            // Selected bubbles up through ancestor items, so acting only when the item itself
            // raised the event keeps parent items from scrolling to themselves.
            if (sender != e.OriginalSource)
                return;

            if (e.OriginalSource is TreeViewItem item)
            {
                if (App.퐾 || App.푏)
                {
                    // The rect reaches 1000 units left of the item, so horizontal scrolling favors
                    // showing the row's left edge.
                    item.BringIntoView(new Rect(-1000, 0, item.ActualWidth + 1000, item.ActualHeight));
                }
            }

            // Marking the event handled stops handlers on ancestor items from running for the same
            // selection.
            e.Handled = true;
        }

        public static readonly DependencyProperty BringIntoViewWhenExpandedProperty =
            DependencyProperty.RegisterAttached(a.af.푝퐥(), typeof(bool), typeof(TreeViewItemBehavior), new UIPropertyMetadata(false, OnBringIntoViewWhenExpandedChanged));

        public static bool GetBringIntoViewWhenExpanded(TreeViewItem item)
        {
            return (bool)item.GetValue(BringIntoViewWhenExpandedProperty);
        }

        public static void SetBringIntoViewWhenExpanded(TreeViewItem item, bool value)
        {
            item.SetValue(BringIntoViewWhenExpandedProperty, value);
        }

        private static void OnBringIntoViewWhenExpandedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is not bool)
                return;

            if (sender is not TreeViewItem item)
                return;

            if ((bool)e.NewValue)
                item.Expanded += OnTreeViewItemExpanded;
            else
                item.Expanded -= OnTreeViewItemExpanded;
        }

        private static void OnTreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            var item = sender as TreeViewItem;
            if (item == null)
                return;

            // Both actions use ContextIdle priority, and the queue keeps equal priorities in call
            // order. The last child is therefore scrolled into view first and the item itself
            // second, leaving the expanded item and as many of its children as fit visible.
            UiDispatcher.Enqueue(() =>
            {
                // When no TreeViewItem container comes back for the last index, this step is
                // skipped.
                var lastChild = item.ItemContainerGenerator.ContainerFromIndex(item.Items.Count - 1) as TreeViewItem;
                if (lastChild == null)
                    return;
                lastChild.BringIntoView(new Rect(-1000, 0, lastChild.ActualWidth + 1000, lastChild.ActualHeight));
            }, DispatcherPriority.ContextIdle);

            UiDispatcher.Enqueue(() =>
            {
                item.BringIntoView(new Rect(-1000, 0, item.ActualWidth + 1000, item.ActualHeight));
            }, DispatcherPriority.ContextIdle);

            // Not awaited; if a processing loop is already running, this call returns at once and
            // that loop picks up the new actions.
            _ = UiDispatcher.ProcessQueueAsync();
        }
    }
}
