/*
 * A progress window with a determinate bar from 0 to the given maximum, advanced by one step on
 * each Increment call. When it loads, it removes the title-bar system menu and its close button.
 * While families are being scanned, it also centers itself over its owner window.
 */
using Autodesk.Revit.UI;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ModelBrowser.Forms
{
    /// <summary>
    /// Form shows for few seconds before app covers the screen when scanning families
    /// </summary>
    public partial class FormProgress : Window
    {
        public FormProgress(string title, int max)
        {
            InitializeComponent();
            this.Title = title;
            progressBar.IsIndeterminate = false;
            progressBar.Maximum = max;
            progressBar.Minimum = 0;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        private delegate void ProgressBarDelegate();

        public void Increment()
        {
            // Invoke blocks until the step is applied, and Background priority lets pending
            // rendering run first, so the bar repaints between steps.
            progressBar.Dispatcher.Invoke(new ProgressBarDelegate(UpdateProgress), DispatcherPriority.Background);
        }

        private void UpdateProgress()
        {
            progressBar.Value += 1;
        }

        private void windowProgress_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            if (App.scanningFamilies)
            {
                // Owner must be set whenever App.scanningFamilies is true. For example, an owner
                // at Top 100 and 800 high with this window 200 high gives Top 100 + (800 − 200) /
                // 2 = 400.
                Top = Owner.Top + ((Owner.Height - ActualHeight) / 2);
                Left = Owner.Left + ((Owner.Width - ActualWidth) / 2);
            }
        }
    }
}
