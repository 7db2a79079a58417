using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ModelBrowser.Forms
{
    public partial class FormProgress : Window
    {
        #region "Properties"

        /// <summary>
        /// Win32 calls used to edit the native window style once a handle exists.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(System.IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(System.IntPtr hWnd, int nIndex, int dwNewLong);

        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Constructor sets title of progress box window and the maximum value of the progress bar
        /// </summary>
        /// <param name="title"> window title to display </param>
        /// <param name="max"> maximum value for progress bar </param>
        public FormProgress(string title, int max)
        {
            InitializeComponent();
            this.Title = title;
            this.progressBar.IsIndeterminate = false;
            this.progressBar.Maximum = max;
            this.progressBar.Minimum = 0;
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// There is no upper bound check here. WPF's ProgressBar coerces Value so it never exceeds
        /// Maximum.
        /// </summary>
        void UpdateProgress()
        {
            this.progressBar.Value += 1;
        }

        private delegate void ProgressBarDelegate();

        /// <summary>
        /// Method increments progress bar through the dispatcher at background priority
        /// </summary>
        public void Increment()
        {
            // Invoke is synchronous. Running at Background priority lets queued rendering happen,
            // so the bar repaints between increments from the caller's thread.
            progressBar.Dispatcher.Invoke(new ProgressBarDelegate(UpdateProgress), DispatcherPriority.Background);
        }

        #endregion

        private void windowProgress_Loaded(object sender, RoutedEventArgs e)
        {
            {
                // The handle only exists after Loaded, so the style cannot be changed in the
                // constructor.
                var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                // Clearing WS_SYSMENU removes the title-bar system menu and close button, so the
                // user cannot dismiss the window mid-run.
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            }

            // position window
            if (App.scanningFamilies)
            {
                // Requires Owner to be set when scanning families. This centres the window
                // vertically on the owner and aligns its right edge with the owner's right edge.
                this.Top = this.Owner.Top + (this.Owner.Height - this.ActualHeight) / 2;
                this.Left = this.Owner.Left + (this.Owner.Width - this.ActualWidth);
            }

        }
    }
}
