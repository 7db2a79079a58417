/*
 * Lets a user resolve a failed Revit add-in license check by applying or moving a license key. The
 * constructor receives the check result and fills the problem heading and hint text, and keeps the
 * Revit application and two external-event handlers. Apply Key posts the pasted key to the
 * licensing server, screens the reply by marker text, and parses its seat, type and domain fields.
 * It then registers a Single license to this machine or borrows a Network seat; only when that
 * succeeds does the window close and App.GrantAccess receive the key and handlers. Move License
 * posts this machine's hardware ids so a Single license is re-bound to it, and Buy License opens
 * the purchase page.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;
using Newtonsoft.Json.Linq;
using ModelBrowser.Components;
using System.Diagnostics;


namespace ModelBrowser.Forms
{

    public partial class FormActivation : Window
    {

        #region Class Members

        /// <summary>
        /// Static, so every instance shares it, and each new FormActivation overwrites the value
        /// with its own uiapp.
        /// </summary>
        public static UIApplication _uiapp;

        /// <summary>
        /// Kept only to be handed, with the WPF-argument handler below, to App.GrantAccess once a
        /// key is applied successfully.
        /// </summary>
        private EventHandlerWithStringArg _mExternalMethodStringArg;
        private EventHandlerWithWpfArg _mExternalMethodWpfArg;
        #endregion
        public FormActivation(UIApplication uiapp, EventHandlerWithStringArg evExternalMethodStringArg, EventHandlerWithWpfArg eExternalMethodWpfArg, LicCheckResult checkResult)
        {
            _uiapp = uiapp;
            _mExternalMethodStringArg = evExternalMethodStringArg;
            _mExternalMethodWpfArg = eExternalMethodWpfArg;

            // InitializeComponent must run before the switch, because txtBlockProblem and
            // hintTextBlock are created by it.
            InitializeComponent();

            // Each LicCheckResult listed maps to a heading and a hint; any value not listed here
            // shows the generic unknown-issue text.
            switch (checkResult)
            {
                case LicCheckResult.TrialExpired:
                    this.txtBlockProblem.Text = "Trial expired";
                    this.hintTextBlock.Text = "Please buy a license using the button below. You will receive a license key immediately by email. Replace this text by that key and click Apply.";
                    break;

                case LicCheckResult.Expired:
                    this.txtBlockProblem.Text = "License expired";
                    this.hintTextBlock.Text = "Please ensure your subscription payment is still valid, or buy a new license";
                    break;

                case LicCheckResult.WrongVersion:
                    this.txtBlockProblem.Text = "Wrong Revit version";
                    this.hintTextBlock.Text = "This license key isn't linked to this Revit version. For example, a key bought for Revit 2019 can't be used for Revit 2020. Please try another key.";
                    break;

                case LicCheckResult.NoFreeNetworkLicense:
                    this.txtBlockProblem.Text = "No floating license available";
                    this.hintTextBlock.Text = "Please ask other users to close Revit to release a license, or buy more licenses.";
                    break;

                case LicCheckResult.NoFreeSingleLicense:
                    this.txtBlockProblem.Text = "Single license already in use";
                    this.hintTextBlock.Text = "If you are not using this Single license, someone else is, likely because they got access to your license key.";
                    break;

                case LicCheckResult.NotFound:
                    this.txtBlockProblem.Text = "No license found";
                    this.hintTextBlock.Text = "Please buy a new license (You will received a key immediately) then paste it here and click Apply. If you just changed computer, use the Move License button instead.";
                    break;

                case LicCheckResult.WrongDomain:
                    this.txtBlockProblem.Text = "Cannot run outside of your company's network.";
                    this.hintTextBlock.Text = "Please reconnect to the enterprise network associated with purchased licenses.";
                    break;

                case LicCheckResult.HardwareChanged:
                    this.txtBlockProblem.Text = "Computer not registered to this Single license.";
                    this.hintTextBlock.Text = "If you just changed computer, please replace this text with your Single license key and click Move License.";
                    break;

                case LicCheckResult.NoInternet:
                    this.txtBlockProblem.Text = "Can't connect to https://lorlato.com/";
                    this.hintTextBlock.Text = "Please unblock https://lorlato.com/ to obtain your trial or license.";
                    break;

                case LicCheckResult.ConnectionFailed:
                    this.txtBlockProblem.Text = "Can't access our licence/trial management server at lorlato.com.";
                    this.hintTextBlock.Text = "Please test if you can access the simple app at https://lorlato.com/ipn/test.php and try this add-in again.";
                    break;

                default:
                    this.txtBlockProblem.Text = "Unknown licensing issue";
                    this.hintTextBlock.Text = "Please try again now and If the problem persists, contact support@lorlato.com";
                    break;
            }
        }

        private void buttonBuyLicense_Click(object sender, RoutedEventArgs e)
        {
            string buyUrl = "https://lorlato.com/model-browser-buy-now/";
            try
            {
                // Passing a URL to Process.Start opens it with the shell's default handler; any
                // failure falls back to a message box that shows the address for manual entry.
                Process.Start(buyUrl);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show(string.Format("Please go to {0}", buyUrl));
            }
        }

        private void buttonApplyKey_Click(object sender, RoutedEventArgs e)
        {
            // Checked first so no request is attempted while offline; this uses Revit's TaskDialog
            // rather than a WPF message box.
            if (!Utils.MachineIsOnline())
            {
                TaskDialog.Show("Can't activate license without Internet", "Please reconnect to the Internet and try again");
                return;
            }
            // Trim removes leading as well as trailing white space, so a key pasted with stray
            // spaces is still sent exactly.
            string subscrIdOrLicId = txtBoxSolution.Text.Trim(); // trim trailing white space

            // Verify subscription id against the IPN handler db
            string url = Uri.EscapeUriString("https://lorlato.com/ipn/lic_check_json.php");
            // The payload carries the key, the intended Revit version and the product name, so the
            // server can reject keys bought for another version.
            dynamic data = new JObject();
            data.subscr_id = subscrIdOrLicId;
            data.rv_version = App.intendedVersion;
            data.product = App.fullAppName;

            string responseStr = Utils.RequestWithRetries(url, data).StringResponse;
            // Utils.errorStr is the value returned when the request fails; the alert reports
            // against App.subscrId, not the key typed here.
            if (responseStr == Utils.errorStr)
            {
                Utils.DomainOfflineAlert(App.subscrId, "Apply License Key", "Connection failed");
                return;
            }

            // The reply is screened by substring, in this order, before any JSON parsing; a reply
            // that matches none of these markers and is not JSON makes JObject.Parse throw.
            if (responseStr.Contains("LICENSE KEY NOT FOUND"))
            {
                System.Windows.MessageBox.Show("No payment linked to this license key or this key is for different Revit version. Please check.");
                return;
            }

            if (responseStr.Contains("WRONG REVIT VERSION"))
            {
                System.Windows.MessageBox.Show("This license key isn't linked to this Revit version. For example, a key bought for Revit 2019 can't be used for Revit 2020. Please try another key.");
                return;
            }

            if (responseStr.Contains("EXPIRED"))
            {
                System.Windows.MessageBox.Show("License key expired. Please buy a new one.");
                return;
            }

            // Parse to json
            JObject responseJson = JObject.Parse(responseStr);
            // Every field is read as a string; a missing field throws KeyNotFoundException, and a
            // non-numeric seat value makes int.Parse throw.
            var responseJsonDict = responseJson.ToObject<System.Collections.Generic.Dictionary<string, string>>();
            int seatCount = int.Parse(responseJsonDict["seat_count"]);
            int seatsInUse = int.Parse(responseJsonDict["seats_in_use"]);
            var licenceType = responseJsonDict["lic_type"];
            string domainName = responseJsonDict["domain_name"];

            // isUltimately is true when the product name does not contain "ultimate" in any
            // casing; only then does a full Single license stop the apply, so a full seat on an
            // ultimate product still goes on to the hardware check.
            bool isUltimately = !responseJsonDict["product"].ToLower().Contains("ultimate");
            bool access = false;
            if (licenceType == "Single")
            {
                if (seatsInUse >= seatCount)
                {
                    if (isUltimately)
                    {
                        System.Windows.MessageBox.Show("Can't obtain your Single license because another computer is using it.");
                        return;
                    }
                }

                // A JSON null hardware_id comes through as null, meaning no computer is registered
                // yet; a non-null id must match this machine through WebLicenceCheck.SameHardware.
                string regisHardware = responseJsonDict["hardware_id"];
                if (regisHardware != null)
                {
                    // Only one computer for Single license, check if same hardware
                    if (!WebLicenceCheck.SameHardware(regisHardware))
                    {
                        System.Windows.MessageBox.Show("This is not the same computer linked to this Single license. If you just changed computer, please use the Move License button.");
                        return;
                    }
                    access = true;
                }
                else
                {
                    // Five hardware identifiers are gathered and sent with the key and the current
                    // seat use to register this computer to the Single license.
                    string bios = HardwareId.biosId();
                    string board = HardwareId.boardId();
                    string cpu = HardwareId.cpuId();
                    string disk = HardwareId.diskId();
                    string videoController = HardwareId.vidControllerId();
                    // License type is Single and either current seat count is 0 (new key never used) so it's a first registration
                    access = Utils.InitiateSingleLicense(subscrIdOrLicId, seatsInUse, bios, board, cpu, disk, videoController);
                }
            }
            else if (licenceType == "Network")
            {
                // Example: seat_count 5 with seats_in_use 5 is rejected here; with 4 in use the
                // check passes and a seat is borrowed below.
                if (seatsInUse >= seatCount)
                {
                    // no more licenses to give!
                    System.Windows.MessageBox.Show("All network licenses from this key are in use. Please ask other users to close Revit to release a license.");
                    return;
                }

                // Check if PC is in same domain as registered
                string domainOrWorkgoup = Utils.GetDomainOrWorkgroupName();
                // An empty registered domain adopts this computer's domain or workgroup, so the
                // borrow call records it; a non-empty one must equal it exactly unless it is "any"
                // in any casing.
                if (domainName is null || domainName.Length == 0)
                {
                    domainName = domainOrWorkgoup;
                }
                else
                {
                    if (domainName != domainOrWorkgoup)
                    {
                        if (domainName.ToLower() != "any")
                        {
                            System.Windows.MessageBox.Show("This computer is outside of the enterprise network registered to this Network license. Please reconnect to your company's network and try again.");
                            return;
                        }
                    }
                }

                // borrow license
                access = Utils.BorrowLicense(true, subscrIdOrLicId, licenceType, domainName, seatsInUse);
            }
            // Only a true result from registration or borrowing grants access; a lic_type other
            // than Single or Network leaves access false and the window stays open without a
            // message.
            if (access)
            {
                // The window is closed before App.GrantAccess runs with the key and both handlers.
                Close();
                App.GrantAccess(subscrIdOrLicId, _mExternalMethodStringArg, _mExternalMethodWpfArg);
            }
        }

        private void buttonMoveLicense_Click(object sender, RoutedEventArgs e)
        {
            if (!Utils.MachineIsOnline())
            {
                TaskDialog.Show("Can't move license without Internet", "Please reconnect to the Internet and try again");
                return;
            }
            string licKey = txtBoxSolution.Text.Trim(); // trim trailing white space

            // The joined hardware id string is computed once and cached on App, then
            // Base64-encoded for the request.
            if (App.newHardwareId == null)
                App.newHardwareId = String.Join(" ", HardwareId.GetHardwareIds());

            string url = Uri.EscapeUriString("https://lorlato.com/ipn/lic_move_b64_json.php");
            dynamic data = new JObject();
            data.subscr_id = licKey;
            data.new_hardware_id = Utils.Base64Encode(App.newHardwareId);

            data.product = App.fullAppName;

            // Unlike Apply, this reads the status code as well as the body: 404 and 500 are
            // checked before the error value and the Network License marker.
            RetriedResponse rr = Utils.RequestWithRetries(url, data);
            var statusCode = rr.StatusCode;
            var responseStr = rr.StringResponse;

            if (statusCode == HttpStatusCode.NotFound)
            {
                System.Windows.MessageBox.Show("Invalid license key.");
                return;
            }

            if (statusCode == HttpStatusCode.InternalServerError)
            {
                System.Windows.MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@lorlato.com");
                return;
            }

            if (responseStr == Utils.errorStr)
            {
                System.Windows.MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@lorlato.com");
                Utils.DomainOfflineAlert(App.subscrId, "Return License", "Connection failed");
                return;
            }

            if (responseStr.Contains("Network License"))
            {
                System.Windows.MessageBox.Show("Cannot move a Network license. Only Single license can be moved. Please try 'Apply Key' or contact your administrator.");
                return;
            }

            // Any other status code ends without a message and leaves the window open; after
            // success, the new binding takes effect only once the app is relaunched and the key
            // re-applied.
            if (statusCode == HttpStatusCode.OK)
            {
                System.Windows.MessageBox.Show("License moved to this new computer. Please launch this app again & re-apply the license key for this change to take effect.");
                Close();
            }
        }

        private void txtBoxSolution_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
            // Clears only the exact placeholder text on focus, so a key already pasted is kept.
            if (tb.Text == "(Paste license key here)")
            {
                tb.Text = string.Empty;
            }
        }
    }
}
