/*
 * Shows the licensing problem found at startup and lets the user buy, apply or move a license key.
 * The constructor turns a LicCheckResult into a headline and a hint. Apply Key asks the license
 * server about the typed key and checks free seats. It then checks the hardware ids for a Single
 * license or the domain for a Network license, and on success closes the window and passes the key
 * and both handlers to App.GrantAccess. Move License sends this computer's hardware ids so a
 * Single license is bound to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using ModelBrowser.Components;
using System.Net;

namespace ModelBrowser.Forms
{
    /// <summary>
    /// To be opened with bad license key found / issue with license
    /// </summary>
    public partial class FormActivation : Window
    {
        /// <summary>
        /// Static, so each new FormActivation overwrites the UIApplication seen through every
        /// instance.
        /// </summary>
        public static UIApplication _uiapp;
        /// <summary>
        /// Both handlers are only held here and are passed unchanged to App.GrantAccess once a key
        /// is accepted.
        /// </summary>
        private EventHandlerWithStringArg _mExternalMethodStringArg;
        private EventHandlerWithWpfArg _mExternalMethodWpfArg;

        public FormActivation(UIApplication uiapp, EventHandlerWithStringArg evExternalMethodStringArg, EventHandlerWithWpfArg eExternalMethodWpfArg, LicCheckResult checkResult)
        {
            _uiapp = uiapp;
            _mExternalMethodStringArg = evExternalMethodStringArg;
            _mExternalMethodWpfArg = eExternalMethodWpfArg;
            InitializeComponent();

            // Any LicCheckResult without its own case falls to the default message, so a newly
            // added value shows "Unknown licensing issue" until it is given a case.
            switch (checkResult)
            {
                case LicCheckResult.TrialExpired:
                    txtBlockProblem.Text = "Trial expired";
                    hintTextBlock.Text = "Please buy a license using the button below. You will receive a license key immediately by email. Replace this text by that key and click Apply.";
                    break;
                case LicCheckResult.Expired:
                    txtBlockProblem.Text = "License expired";
                    hintTextBlock.Text = "Please ensure your subscription payment is still valid, or buy a new license";
                    break;
                case LicCheckResult.WrongVersion:
                    txtBlockProblem.Text = "Wrong Revit version";
                    hintTextBlock.Text = "This license key isn't linked to this Revit version. For example, a key bought for Revit 2019 can't be used for Revit 2020. Please try another key.";
                    break;
                case LicCheckResult.NoFreeNetworkLicense:
                    txtBlockProblem.Text = "No floating license available";
                    hintTextBlock.Text = "Please ask other users to close Revit to release a license, or buy more licenses.";
                    break;
                case LicCheckResult.NoFreeSingleLicense:
                    txtBlockProblem.Text = "Single license already in use";
                    hintTextBlock.Text = "If you are not using this Single license, someone else is, likely because they got access to your license key.";
                    break;
                case LicCheckResult.NotFound:
                    txtBlockProblem.Text = "No license found";
                    hintTextBlock.Text = "Please buy a new license (You will received a key immediately) then paste it here and click Apply. If you just changed computer, use the Move License button instead.";
                    break;
                case LicCheckResult.WrongDomain:
                    txtBlockProblem.Text = "Cannot run outside of your company's network.";
                    hintTextBlock.Text = "Please reconnect to the enterprise network associated with purchased licenses.";
                    break;
                case LicCheckResult.HardwareChanged:
                    txtBlockProblem.Text = "Computer not registered to this Single license.";
                    hintTextBlock.Text = "If you just changed computer, please replace this text with your Single license key and click Move License.";
                    break;
                case LicCheckResult.NoInternet:
                    txtBlockProblem.Text = "Can't validate license without an internet connection.";
                    hintTextBlock.Text = "Please reconnect to the Internet and launch this app again.";
                    break;
                default:
                    txtBlockProblem.Text = "Unknown licensing issue";
                    hintTextBlock.Text = "Please try again now and If the problem persists, contact support@vendor.example";
                    break;
            }
        }

        private void buttonBuyLicense_Click(object sender, RoutedEventArgs e)
        {

            string url = "https://vendor.example/model-browser-buy-now/";
            try
            {
                // Starting a process with a URL opens it in the default browser; if that throws,
                // the address is shown in a message so the user can open it by hand.
                Process.Start(url);
            }
            catch (Exception)
            {
                MessageBox.Show($"Please go to {url}");
            }
        }

        private void buttonApplyKey_Click(object sender, RoutedEventArgs e)
        {
            
            // Checked before anything else, so no request is built while offline.
            if (!Utils.MachineIsOnline())
            {
                TaskDialog.Show("Can't activate license without Internet", "Please reconnect to the Internet and try again");
                return;
            }
            // Trim drops whitespace that often comes along when a key is pasted.
            string licKey = txtBoxSolution.Text.Trim();
            // EscapeUriString escapes characters that are not valid in a URI, such as spaces, and
            // leaves the ?, & and = separators as they are.
            string url = Uri.EscapeUriString("https://vendor.example/ipn/lic_check.php?" +
                $"subscr_id={licKey}" +
                $"&rv_version={App.intendedVersion}" +
                $"&product={App.fullAppName}");

            var resp = Utils.RequestWithRetries(url);
            // RequestWithRetries reports a failed connection by setting its text to
            // Utils.errorStr, so this is tested before the body is read.
            if (resp.StringResponse == Utils.errorStr)
            {
                Utils.DomainOfflineAlert(App.subscrId, "Apply License Key", "Connection failed");
                return;
            }
            string respStr = resp.StringResponse;
            // The tests run in this order and match anywhere in the body, so a body containing
            // both "LICENSE KEY NOT FOUND" and "EXPIRED" reports the unknown key. A body that
            // matches none of the three is treated as the license JSON.
            if (respStr.Contains("LICENSE KEY NOT FOUND"))
            {
                MessageBox.Show("No payment linked to this license key or this key is for different Revit version. Please check.");
            }
            else if (respStr.Contains("WRONG REVIT VERSION"))
            {
                MessageBox.Show("This license key isn't linked to this Revit version. For example, a key bought for Revit 2019 can't be used for Revit 2020. Please try another key.");
            }
            else if (respStr.Contains("EXPIRED"))
            {
                MessageBox.Show("License key expired. Please buy a new one.");
            }
            else
            {
                // The body must be a flat JSON object with seat_count, seats_in_use, lic_type,
                // domain_name and hardware_id keys. The lookups throw if a key is absent, and
                // int.Parse throws if a seat value is not an integer.
                JObject windowInfo = JObject.Parse(respStr);
                Dictionary<string, string> levelInfo = windowInfo.ToObject<Dictionary<string, string>>();

                int seatCount = int.Parse(levelInfo["seat_count"]);
                int seatsInUse = int.Parse(levelInfo["seats_in_use"]);
                string licType = levelInfo["lic_type"];
                string domainName = levelInfo["domain_name"];


                bool success = false;
                // A lic_type other than Single or Network leaves success false, so the window
                // stays open and no message is shown.
                if (licType == "Single")
                {
                    // A seat is free only while seatsInUse is below seatCount; with seat_count 1
                    // and seats_in_use 1 the method stops here.
                    if (seatsInUse >= seatCount)
                    {
                        MessageBox.Show("Can't obtain your Single license because another computer is using it.");
                        return;
                    }
                    else
                    {
                        // The key must be present; a JSON null value comes through as a null
                        // string, which means no computer is recorded for this license yet.
                        string recordedHardwareId = levelInfo["hardware_id"];
                        if (recordedHardwareId != null) //already activated
                        {
                            // Compares the ids the server recorded with this machine's, and stops
                            // on a mismatch.
                            if (!WebLicenceCheck.SameHardware(recordedHardwareId))
                            {
                                MessageBox.Show("This is not the same computer linked to this Single license. If you just changed computer, please use the Move License button.");
                                return;
                            }
                            success = true; 
                        }
                        else //need to register license on server
                        {
                            //get local hardware ids
                            string biosId = HardwareId.biosId();
                            string boardId = HardwareId.boardId();
                            string cpu = HardwareId.cpuId();
                            string ssdId = HardwareId.diskId();
                            string vidController = HardwareId.vidControllerId();
                            // The five local ids are sent with the key and the current seat count,
                            // and the outcome of that registration becomes success.
                            success = Utils.InitiateSingleLicense(licKey, seatsInUse, biosId, boardId, cpu, ssdId, vidController);
                        }
                    }
                }
                else if (licType == "Network")
                {
                    if (seatsInUse >= seatCount)
                    {
                        MessageBox.Show("All network licenses from this key are in use. Please ask other users to close Revit to release a license.");
                        return;
                    }
                    //check current domain is acceptable
                    string domainCurrent = Utils.GetDomainName();
                    // An empty or null registered domain takes this machine's domain, so the first
                    // activation binds the key to it. The value "any" in any letter case, such as
                    // "ANY", bypasses the domain match.
                    if (domainName == null || domainName.Length == 0)
                    {
                        domainName = domainCurrent;
                    }
                    else if (domainName != domainCurrent && domainName.ToLower() != "any")
                    {
                        MessageBox.Show("This computer is outside of the enterprise network registered to this Network license. Please reconnect to your company's network and try again.");
                        return;
                    }

                    // The possibly just-adopted domain and the current seat count go to the
                    // server, and the returned flag becomes success.
                    success = Utils.BorrowLicense(true, licKey, licType, domainName, seatsInUse);
                }

                if (success)
                {
                    // The window closes before access is granted, so it is already gone when
                    // GrantAccess runs.
                    Close();
                    App.GrantAccess(licKey, _mExternalMethodStringArg, _mExternalMethodWpfArg);
                }
            }
        }

        private void buttonMoveLicense_Click(object sender, RoutedEventArgs e)
        {
            if (!ModelBrowser.Components.Utils.MachineIsOnline())
            {
                TaskDialog.Show("Can't move license without Internet", "Please reconnect to the Internet and try again");
                return;
            }

            string licKey = txtBoxSolution.Text.Trim();

            // The joined hardware id string is built once and kept in App.newHardwareId, so later
            // clicks reuse it.
            if (App.newHardwareId == null)
                App.newHardwareId = String.Join(" ", HardwareId.GetHardwareIds());
            // The hardware ids are Base64-encoded so their spaces and other characters survive
            // inside the query.
            string url2 = Uri.EscapeUriString("https://vendor.example/ipn/lic_move_b64.php?" +
                       $"subscr_id={licKey}" +
                       $"&new_hardware_id={Utils.Base64Encode(App.newHardwareId)}" +
                       $"&product={App.fullAppName}");

            var resp = Utils.RequestWithRetries(url2);
            // Status codes are tested before the error text, so a 404 or 500 shows its own message
            // even when the body is Utils.errorStr.
            if (resp.StatusCode == HttpStatusCode.NotFound) //404
            {
                MessageBox.Show("Invalid license key.");
                return;
            }
            else if (resp.StatusCode == HttpStatusCode.InternalServerError) //500
            {
                MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@vendor.example");
                return;
            }
            else if (resp.StringResponse == Utils.errorStr)
            {
                MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@vendor.example");
                Utils.DomainOfflineAlert(App.subscrId, "Return License", "Connection failed");
                return;
            }
            string respStr = resp.StringResponse;
            // A body naming a Network license blocks the move whatever the status. Otherwise only
            // a 200 status counts as moved, and any other status shows nothing and leaves the
            // window open.
            if (respStr.Contains("Network License"))
            {
                MessageBox.Show("Cannot move a Network license. Only Single license can be moved. Please try 'Apply Key' or contact your administrator.");
            }

            else if (resp.StatusCode == HttpStatusCode.OK)
            {
                // The move takes effect only after the key is applied again, so the window closes
                // without granting access.
                MessageBox.Show("License moved to this new computer. Please launch this app again & re-apply the license key for this change to take effect.");
                Close();
            }
        }

        private void txtBoxSolution_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            System.Windows.Controls.TextBox txt = sender as System.Windows.Controls.TextBox;
            // Clears the placeholder on focus so a pasted key is not appended to it; any other
            // text is kept as typed.
            if (txt.Text == "(Paste license key here)")
            {
                txt.Text = string.Empty;
            }
        }
    }
}
