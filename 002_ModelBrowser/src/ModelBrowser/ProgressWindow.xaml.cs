/*
 * A progress window that removes its system menu once loaded and advances one unit per Step call.
 * When App.퐉 is set, it centres itself on its owner.
 */
using System;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ModelBrowser
{
    public partial class ProgressWindow : Window
    {
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 524288;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr Hwnd, int Index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr Hwnd, int Index, int value);

        public ProgressWindow(string title, int maximum)
        {
            InitializeComponent();
            Title = title;
            Progress.IsIndeterminate = false;
            Progress.Maximum = maximum;
            Progress.Minimum = 0;
        }

        public void Step()
        {
            // Invoke goes through the bar's dispatcher and blocks until the increment runs. Calls
            // beyond the maximum leave the bar full.
            Progress.Dispatcher.Invoke(new StepHandler(IncrementValue), DispatcherPriority.Background);
        }

        private delegate void StepHandler();

        private void IncrementValue()
        {
            Progress.Value++;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // Clearing WS_SYSMENU removes the title-bar menu and close button, so the user cannot
            // close the window mid-run.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);

            if (App.퐉)
            {
                // Owner must be set here. An owner 600 high and a window 200 high give Top equal
                // to Owner.Top plus 200.
                Top = Owner.Top + (Owner.Height - ActualHeight) / 2;
                Left = Owner.Left + (Owner.Width - ActualWidth) / 2;
            }
        }
    }
}
