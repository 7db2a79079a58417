using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ModelBrowser
{
    /// <summary>
    /// Attached properties that scroll tree items into view when they are selected or expanded.
    /// </summary>
    public static class TreeViewItemBehavior
    {
        public static readonly DependencyProperty BringIntoViewWhenSelectedProperty =
            DependencyProperty.RegisterAttached(a.af.푝퐺(), typeof(bool), typeof(TreeViewItemBehavior), new UIPropertyMetadata(false, OnBringIntoViewWhenSelectedChanged));

        public static bool GetBringIntoViewWhenSelected(TreeViewItem d)
        {
            return (bool)d.GetValue(BringIntoViewWhenSelectedProperty);
        }

        public static void SetBringIntoViewWhenSelected(TreeViewItem d, bool e)
        {
            d.SetValue(BringIntoViewWhenSelectedProperty, e);
        }

        private static void OnBringIntoViewWhenSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TreeViewItem o)
                return;

            if (e.NewValue is not bool)
                return;

            // The handler is attached on true and detached on false. Setting true twice attaches
            // it twice.
            if ((bool)e.NewValue)
                o.Selected += OnTreeViewItemSelected;
            else
                o.Selected -= OnTreeViewItemSelected;
        }

        private static void OnTreeViewItemSelected(object d, RoutedEventArgs e)
        {
            // Ignores Selected events bubbling up from descendant items.
            if (d != e.OriginalSource)
                return;

            if (e.OriginalSource is TreeViewItem o)
            {
                if (ModelBrowser.App.퐾 || ModelBrowser.App.푏)
                {
                    // The rect extends 1000 units to the left of the item, so horizontal scrolling
                    // tends toward the left edge rather than the item's indent.
                    var p = new Rect(-1000, 0, o.ActualWidth + 1000, o.ActualHeight);
                    o.BringIntoView(p);
                }
            }

            // Marked handled so ancestor items do not react to the same selection.
            e.Handled = true;
        }

        public static readonly DependencyProperty BringIntoViewWhenExpandedProperty =
            DependencyProperty.RegisterAttached(a.af.푝퐥(), typeof(bool), typeof(TreeViewItemBehavior), new UIPropertyMetadata(false, OnBringIntoViewWhenExpandedChanged));

        public static bool GetBringIntoViewWhenExpanded(TreeViewItem d)
        {
            return (bool)d.GetValue(BringIntoViewWhenExpandedProperty);
        }

        public static void SetBringIntoViewWhenExpanded(TreeViewItem d, bool e)
        {
            d.SetValue(BringIntoViewWhenExpandedProperty, e);
        }

        private static void OnBringIntoViewWhenExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is not bool)
                return;

            if (d is not TreeViewItem o)
                return;

            if ((bool)e.NewValue)
                o.Expanded += OnTreeViewItemExpanded;
            else
                o.Expanded -= OnTreeViewItemExpanded;
        }

        private static void OnTreeViewItemExpanded(object d, RoutedEventArgs e)
        {
            // Marked handled first so ancestor items with the same behavior do not also scroll.
            e.Handled = true;

            var o = d as TreeViewItem;
            if (o == null)
                return;

            // Both actions run at ContextIdle after layout has generated child containers. Equal
            // priority means FIFO, so the last child is shown first and the expanded item last,
            // leaving the parent visible.
            UiDispatcher.Enqueue(() =>
            {
                var q = o.ItemContainerGenerator.ContainerFromIndex(o.Items.Count - 1) as TreeViewItem;
                // The container may not exist yet, for example under virtualization or with no
                // items.
                if (q == null)
                    return;
                var r = new Rect(-1000, 0, q.ActualWidth + 1000, q.ActualHeight);
                q.BringIntoView(r);
            }, DispatcherPriority.ContextIdle);

            UiDispatcher.Enqueue(() =>
            {
                var q = new Rect(-1000, 0, o.ActualWidth + 1000, o.ActualHeight);
                o.BringIntoView(q);
            }, DispatcherPriority.ContextIdle);

            var s = UiDispatcher.ProcessQueueAsync();
        }
    }
}
