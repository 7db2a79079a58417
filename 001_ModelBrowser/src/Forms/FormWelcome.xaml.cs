/*
 * First-run window offering a trial, a purchase link, or activation with an existing key. Apply
 * Key follows the same server check as the activation window: free seats first, then hardware ids
 * for a Single license or the domain for a Network license, then App.GrantAccess on success. Start
 * Trial asks the server to create a trial for this domain and hardware. On success it marks the
 * license as borrowed and opens the main form directly.
 */
using ModelBrowser.Components;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Windows.Input;

namespace ModelBrowser.Forms
{
    public partial class FormWelcome : Window
    {
        /// <summary>
        /// Static, so each new FormWelcome overwrites it; GrantTrialAccess reads it when opening
        /// the main form.
        /// </summary>
        public static UIApplication _uiapp;
        private EventHandlerWithStringArg _mExternalMethodStringArg;
        private EventHandlerWithWpfArg _mExternalMethodWpfArg;

        public FormWelcome(UIApplication uiapp, EventHandlerWithStringArg evExternalMethodStringArg, EventHandlerWithWpfArg eExternalMethodWpfArg)
        {
            _uiapp = uiapp;
            _mExternalMethodStringArg = evExternalMethodStringArg;
            _mExternalMethodWpfArg = eExternalMethodWpfArg;
            InitializeComponent();
        }

        /// <summary>
        /// The parameters shadow the fields of the same name, and the trial path passes those
        /// fields in. App.licBorrowed is set before the window closes and stays set even if opening
        /// the main form fails.
        /// </summary>
        public void GrantTrialAccess(EventHandlerWithStringArg _mExternalMethodStringArg, EventHandlerWithWpfArg _mExternalMethodWpfArg)
        {
            App.licBorrowed = true;
            try
            {
                this.Close();
                App.ShowForm(_uiapp, _mExternalMethodStringArg, _mExternalMethodWpfArg);
            }
            catch (Exception ex)
            {
                // A failure while closing or opening the main form is shown with its exception
                // message instead of propagating.
                MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@vendor.example" + Environment.NewLine + Environment.NewLine +
                    "Error Detail:" + Environment.NewLine + ex.Message);
            }
        }

        private void ApplyKeyButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ModelBrowser.Components.Utils.MachineIsOnline())
            {
                TaskDialog.Show("Can't activate license without Internet", "Please reconnect to the Internet and try again");
                return;
            }

            // Trim drops whitespace picked up when the key is pasted.
            string licKey = licKeyTextBox.Text.Trim();
            string url = Uri.EscapeUriString("https://vendor.example/ipn/lic_check.php?" +
                $"subscr_id={licKey}" +
                $"&rv_version={App.intendedVersion}" +
                $"&product={App.fullAppName}");

            var resp = Utils.RequestWithRetries(url);
            // A failed connection comes back as Utils.errorStr and ends the click before any
            // parsing.
            if (resp.StringResponse == Utils.errorStr)
            {
                Utils.DomainOfflineAlert(App.subscrId, "Apply License Key", "Connection failed");
                return;
            }
            string respStr = resp.StringResponse;
            // The tests run in this order and match anywhere in the body; anything matching none
            // of them is parsed as the license JSON.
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
                // The body must be a flat JSON object carrying every key read below. A missing key
                // throws, and a non-numeric seat value makes int.Parse throw.
                JObject windowInfo = JObject.Parse(respStr);
                Dictionary<string, string> levelInfo = windowInfo.ToObject<Dictionary<string, string>>();

                int seatCount = int.Parse(levelInfo["seat_count"]);
                int seatsInUse = int.Parse(levelInfo["seats_in_use"]);
                string licType = levelInfo["lic_type"];
                string domainName = levelInfo["domain_name"];

                bool success = false;
                if (licType == "Single")
                {
                    // With seat_count 2 and seats_in_use 2, no seat is free and the click ends
                    // here.
                    if (seatsInUse >= seatCount)
                    {
                        MessageBox.Show("Can't obtain your Single license because another computer is using it.");
                        return;
                    }
                    else
                    {
                        // A JSON null value arrives as a null string, meaning no computer is
                        // recorded for this license yet.
                        string recordedHardwareId = levelInfo["hardware_id"];
                        if (recordedHardwareId != null) //already activated
                        {
                            if (!WebLicenceCheck.SameHardware(recordedHardwareId))
                            {
                                MessageBox.Show("This is not the same computer linked to this Single license.");
                                return;
                            }
                            //else successfully registered with server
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
                            // The registration result with this machine's five ids becomes
                            // success.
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
                    // An empty registered domain takes this machine's domain, and "any" in any
                    // letter case bypasses the domain match.
                    if (domainName == null || domainName.Length == 0)
                    {
                        domainName = domainCurrent;
                    }
                    else if (domainName != domainCurrent && domainName.ToLower() != "any")
                    {
                        MessageBox.Show("This computer is outside of the enterprise network registered to this Network license. Please reconnect to your company's network and try again.");
                        return;
                    }

                    success = Utils.BorrowLicense(true, licKey, licType, domainName, seatsInUse);
                }

                // A lic_type other than Single or Network leaves success false, so nothing further
                // happens.
                if (success)
                {
                    Close();
                    App.GrantAccess(licKey, _mExternalMethodStringArg, _mExternalMethodWpfArg);
                }
            }
        }

        private void LicKeyTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            System.Windows.Controls.TextBox txt = sender as System.Windows.Controls.TextBox;
            if (txt.Text == "(Paste license key here)")
            {
                txt.Text = string.Empty;
            }
        }

        private void StartTrialButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Utils.MachineIsOnline()) MessageBox.Show("Internet connection required");
            string domainName = Utils.GetDomainName();
            // The domain and the joined hardware ids are Base64-encoded so spaces and other
            // characters survive the query.
            string hardwareId = String.Join(" ", HardwareId.GetHardwareIds());
            string url = Uri.EscapeUriString("https://vendor.example/ipn/lic_trial_create.php?" +
                $"product_family={App.productFamily}" +
                $"&domain_name={Utils.Base64Encode(domainName)}" +
                $"&hardware_id={Utils.Base64Encode(hardwareId)}");

            var resp = Utils.RequestWithRetries(url);
            string respStr = resp.StringResponse;
            // Only these two replies are handled; any other reply shows nothing and leaves the
            // window open.
            if (respStr.Contains("TRIAL CREATED"))
            {
                MessageBox.Show("Trial activated for 14 days.");
                GrantTrialAccess(_mExternalMethodStringArg, _mExternalMethodWpfArg);

            }
            else if (respStr.Contains("FAILED TO CREATE NEW TRIAL"))
            {
                MessageBox.Show("Failed to create new trial. Please try again now.");
            }
        }

        private void buttonBuyLicense_Click(object sender, RoutedEventArgs e)
        {
            string url = "https://vendor.example/model-browser-buy-now/";
            try
            {
                Process.Start(url);
            }
            catch (Exception)
            {
                MessageBox.Show($"Please go to {url}");
            }
        }
    }
}
