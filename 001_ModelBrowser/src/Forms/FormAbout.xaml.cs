/*
 * Code-behind for a window that passes each clicked hyperlink's address to Process.Start so the
 * operating system opens it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace ModelBrowser.Forms
{
    public partial class FormAbout : Window
    {
        public FormAbout() { InitializeComponent(); }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }
    }
}
