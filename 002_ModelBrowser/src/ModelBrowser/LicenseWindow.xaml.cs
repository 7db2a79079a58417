/*
 * A WPF dialog for activating or releasing a license key for one of several products. The
 * constructor stores the Revit UI application in a static field and keeps the two state objects it
 * is given, then picks the title and description text from the product value. Activation trims the
 * key and posts it with two App values through a method found by reflection. It checks the reply
 * text for known markers, and otherwise parses it as a flat JSON dictionary and branches on one of
 * two license types. On success the window closes before App is handed the key and the stored
 * state objects, while deactivation sends a similar request and reports the outcome by HTTP status
 * and reply text.
 */
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace ModelBrowser
{
    public partial class LicenseWindow : Window
    {
        /// <summary>
        /// Static, so each new LicenseWindow overwrites it with the application passed to its
        /// constructor.
        /// </summary>
        public static UIApplication CurrentUiApplication;

        /// <summary>
        /// Both state objects are kept only to hand to App with the key after a successful
        /// activation.
        /// </summary>
        private 퐩 _appData;
        private 퐵 _appState;

        public LicenseWindow(UIApplication uiApplication, 퐩 appData, 퐵 appState, 퐹 product)
        {
            CurrentUiApplication = uiApplication;
            _appData = appData;
            _appState = appState;
            InitializeComponent();

            // Any product value without its own case falls through to the default texts.
            switch (product)
            {
                case 퐹.푝퐅:
                    TitleText.Text = a.af.퐴푛();
                    DescriptionText.Text = a.af.퐴퐊();
                    break;
                case 퐹.푝푛:
                    TitleText.Text = a.af.퐴폺();
                    DescriptionText.Text = a.af.퐴푘();
                    break;
                case 퐹.푝폺:
                    TitleText.Text = a.af.퐴퐎();
                    DescriptionText.Text = a.af.퐴퐟();
                    break;
                case 퐹.푝푘:
                    TitleText.Text = a.af.퐴퐔();
                    DescriptionText.Text = a.af.퐴폱();
                    break;
                case 퐹.푝퐎:
                    TitleText.Text = a.af.퐴퐃();
                    DescriptionText.Text = a.af.퐴표();
                    break;
                case 퐹.푝폳:
                    TitleText.Text = a.af.퐴폼();
                    DescriptionText.Text = a.af.퐴퐪();
                    break;
                case 퐹.푝퐊:
                    TitleText.Text = a.af.퐴퐷();
                    DescriptionText.Text = a.af.퐴퐮();
                    break;
                case 퐹.푝퐟:
                    TitleText.Text = a.af.퐴푋();
                    DescriptionText.Text = a.af.퐴퐏();
                    break;
                case 퐹.푝퐔:
                    TitleText.Text = a.af.퐴푣();
                    DescriptionText.Text = a.af.퐴퐝();
                    break;
                case 퐹.푝폱:
                    TitleText.Text = a.af.퐴퐛();
                    DescriptionText.Text = a.af.퐴퐰();
                    break;
                default:
                    TitleText.Text = a.af.퐴퐤();
                    DescriptionText.Text = a.af.퐴폮();
                    break;
            }
        }

        private void OnLinkClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var o = a.af.퐴퐿();
            try
            {
                폵.푂(o);
            }
            catch (System.Exception)
            {
                // If opening the link throws, the link text is put into the format string so the
                // user still sees it.
                System.Windows.MessageBox.Show(string.Format(a.af.푝퐱(), o));
            }
        }

        private void OnActivateClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // When this check fails, the method stops before any request is built or sent.
            if (!폵.퐵())
            {
                TaskDialog.Show(a.af.푝퐴(), a.af.푝푝());
                return;
            }

            // Trimming keeps stray spaces around a pasted key out of the request and out of what
            // App later receives.
            var requestId = KeyTextBox.Text.Trim();
            var url = System.Uri.EscapeUriString(a.af.푝퐩());
            var data = new JObject();

            data[a.af.푝퐵()] = requestId;
            data[a.af.푝푧()] = ModelBrowser.App.ah;
            data[a.af.푝푔()] = ModelBrowser.App.푕;

            // The posting method is found by name among public and non-public static members. The
            // cast result is read below through 퐱, compared as text, and 퐴, compared with HTTP
            // status codes.
            var result = (푆)typeof(폵).InvokeMember(a.af.푝푂(), BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, null, new object[] { url, data });

            // When the text equals 폵.푝푈, 폵.퐱 is called with App.aj and two strings, and the method
            // then carries on to the checks below.
            if (result.퐱() == 폵.푝푈)
            {
                폵.퐱(ModelBrowser.App.aj, a.af.푝퐕(), a.af.푝푥());
            }

            var message = result.퐱();
            // Each known marker ends the method with its own message before any JSON parsing.
            if (message.Contains(a.af.푝퐑()))
            {
                System.Windows.MessageBox.Show(a.af.푝푙());
                return;
            }

            if (message.Contains(a.af.푝푩()))
            {
                System.Windows.MessageBox.Show(a.af.퐴퐟());
                return;
            }

            if (message.Contains(a.af.푝폿()))
            {
                System.Windows.MessageBox.Show(a.af.푝퐘());
                return;
            }

            // From here the text must be a JSON object whose values convert to strings. int.Parse
            // throws on a non-numeric limit or count, and an absent key throws
            // KeyNotFoundException.
            var json = JObject.Parse(message);
            var dico = json.ToObject<System.Collections.Generic.Dictionary<string, string>>();

            int limit = int.Parse(dico[a.af.푝폾()]);
            int seatsCount = int.Parse(dico[a.af.푝푃()]);
            string licenseType = dico[a.af.푝퐻()];
            string roleCategory = dico[a.af.푝폽()];
            // True when the lower-cased value under that key lacks the marker; only the first
            // license type's seat check uses it.
            bool isNotClientDevelopment = !dico[a.af.푝푔()].ToLower().Contains(a.af.푝퐲());

            var success = false;
            // Only two license types are handled, so any other type leaves success false and the
            // window open.
            if (licenseType == a.af.푝퐌())
            {
                // With limit 5 and seatsCount 5 activation stops here, but only while the flag is
                // set; otherwise this type does not enforce the seat limit.
                if (seatsCount >= limit && isNotClientDevelopment)
                {
                    System.Windows.MessageBox.Show(a.af.푝퐖());
                    return;
                }

                string validateTime = dico[a.af.푝퐳()];
                // A JSON null becomes a null string in the dictionary, which sends the key, seat
                // count and five 퐲 values to 폵.퐱 instead.
                if (validateTime != null){
                    if (!푊.퐴(validateTime)){
                        System.Windows.MessageBox.Show(a.af.푝퐢()); // rejected
                        return;
                    }
                    else{
                        success = true; // OK
                    }
                }
                else{
                    string version = 퐲.퐴();
                    string hash = 퐲.퐩();
                    string branch = 퐲.퐱();
                    string date = 퐲.푝();
                    string buildVersion = 퐲.퐵();

                    success = 폵.퐱(requestId, seatsCount, version, hash, branch, date, buildVersion);
                }
            } else if (licenseType == a.af.푝푌())
            {
                // This type enforces the limit unconditionally, so seatsCount 3 with limit 3 stops
                // here.
                if (seatsCount >= limit)
                {
                    System.Windows.MessageBox.Show(a.af.푝퐯());
                    return;
                }

                var username = 폵.퐩();

                // An empty role takes the current user name. A different non-empty role passes
                // only if its lower-cased form equals a.af.푝퐄().
                if (roleCategory == null || roleCategory.Length == 0)
                {
                    roleCategory = username;
                }
                else if (roleCategory != username && roleCategory.ToLower() != a.af.푝퐄())
                {
                    System.Windows.MessageBox.Show(a.af.푝푆());
                    return;
                }


                success = 폵.퐱(true, requestId, licenseType, roleCategory, seatsCount);
            }

            // Close runs before App receives the key, so the dialog is already gone while App
            // works with it.
            if (success)
            {
                Close();
                ModelBrowser.App.퐱(requestId, _appData, _appState);
            }
        }

        private void OnDeactivateClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!폵.퐵())
            {
                TaskDialog.Show(a.af.푝푗(), a.af.푝푝());
                return;
            }

            var requestId = KeyTextBox.Text.Trim();

            // App.al is built once by joining the items from 퐲.푧() with a separator, and later
            // deactivations reuse it.
            if (ModelBrowser.App.al == null)
                ModelBrowser.App.al = string.Join(a.af.푝(), 퐲.푧());

            var url = System.Uri.EscapeUriString(a.af.푝폵());
            var data = new JObject();
            data[a.af.푝퐵()] = requestId;
            data[a.af.푝푊()] = 폵.퐵(ModelBrowser.App.al);
            data[a.af.푝푔()] = ModelBrowser.App.푕;

            var result = (푆)typeof(폵).InvokeMember(a.af.푝푂(), BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, null, new object[] { url, data });

            // Status checks come before the reply text is read: not-found and server-error replies
            // each end the method with a message.
            if (result.퐴() == HttpStatusCode.NotFound)
            {
                System.Windows.MessageBox.Show(a.af.푝퐹());
                return;
            }

            if (result.퐴() == HttpStatusCode.InternalServerError)
            {
                System.Windows.MessageBox.Show(a.af.푝푀());
                return;
            }

            if (result.퐱() == 폵.푝푈)
            {
                System.Windows.MessageBox.Show(a.af.푝푀());
                폵.퐱(ModelBrowser.App.aj, a.af.푝퐦(), a.af.푝푥());
                return;
            }

            var message = result.퐱();

            if (message.Contains(a.af.푝푞()))
            {
                System.Windows.MessageBox.Show(a.af.푝푄());
                return;
            }
            // Only an OK status closes the window. Any other status that gets past the checks
            // above leaves it open with no message.
            if (result.퐴() == HttpStatusCode.OK)
            {
                System.Windows.MessageBox.Show(a.af.푝푁());
                Close();
            }
        }

        private void OnKeyGotFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            var textBox = sender as System.Windows.Controls.TextBox;

            // The box is cleared only while it still holds the placeholder, so a typed key
            // survives a later refocus.
            if (textBox.Text == a.af.푝푉())
            {
                textBox.Text = string.Empty;
            }
        }
    }
}
