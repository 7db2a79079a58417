/*
 * Shows an available-update notice: Update opens the download page in the default browser, falling
 * back to a message with its address, and Ignore closes the window, first logging this version as
 * ignored when the do-not-show box is ticked.
 */
using ModelBrowser.Components;
using System.Windows;
using System;

namespace ModelBrowser.Forms
{
    public partial class FormUpdates : Window
    {
        public static string _version;

        public FormUpdates(string version)
        {
            _version = version;
            InitializeComponent();
        }

        private void updateButton_Click(object sender, RoutedEventArgs e)
        {
            string url = "https://lorlato.com/model-browser-download-now/";
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format("Please go to " + url));
            }
        }

        private void ignoreButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so only an explicit true logs.
            if (doNotShowCheckBox.IsChecked == true)
                Utils.LogIgnoredUpdate(_version);

            this.Close();
        }
    }
}
