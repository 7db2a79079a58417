/*
 * A notice dialog that offers a link and, when closed with its box ticked, passes the notice id to
 * 폵.푔. The id is static, so the latest window's id wins.
 */
using System.Windows;

namespace ModelBrowser
{
    public partial class NoticeWindow : Window
    {
        public static string NoticeId;

        public NoticeWindow(string noticeId)
        {
            NoticeId = noticeId;
            InitializeComponent();
        }

        private void OnLinkClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string url = a.af.푝푖();

            try
            {
                폵.푂(url);
            }
            catch (System.Exception)
            {
                System.Windows.MessageBox.Show(string.Format(a.af.푝푡() + url));
            }
        }

        private void OnCloseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // An indeterminate box reads as unticked.
            if (this.DontShowAgainCheckBox.IsChecked.GetValueOrDefault()) 폵.푔(NoticeId);
            Close();
        }
    }
}
