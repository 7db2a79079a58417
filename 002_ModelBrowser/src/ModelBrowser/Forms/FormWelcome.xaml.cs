/*
 * Activates the add-in's license from a WPF window. A typed key is posted to a remote
 * license-check endpoint, and the JSON reply is parsed. A Single key is then matched to this
 * machine's hardware, and a Network key to its domain, before a seat is claimed. On success the
 * window closes and App grants access. A separate button requests a trial, sending the
 * base64-encoded domain and hardware ids. The two external event handlers given to the constructor
 * are stored and passed on to App, so both are needed by the time access is granted.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;

using Microsoft.Win32;
using System.Collections.Generic;
using System.Management;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ModelBrowser.Components;
using Autodesk.Revit.UI.Events;
using System.Linq;

namespace ModelBrowser.Forms
{
    /// <summary>
    /// Interaction logic for FormWelcome.xaml
    /// </summary>
    public partial class FormWelcome : Window
    {
        /// <summary>
        /// Static, so every new window overwrites it, and GrantTrialAccess reopens the main form
        /// with whichever application was stored last.
        /// </summary>
        public static UIApplication _uiapp;

        EventHandlerWithStringArg _mExternalMethodStringArg = null;
        EventHandlerWithWpfArg _mExternalMethodWpfArg = null;

        /// <summary>
        /// The handlers are stored as given with no null check; they are only used later, when
        /// access is granted.
        /// </summary>
        public FormWelcome( UIApplication uiapp, EventHandlerWithStringArg evExternalMethodStringArg, EventHandlerWithWpfArg eExternalMethodWpfArg )
        {
            _uiapp = uiapp;

            _mExternalMethodStringArg = evExternalMethodStringArg;
            _mExternalMethodWpfArg = eExternalMethodWpfArg;

            InitializeComponent();
        }

        /// <summary>
        /// The parameters shadow the fields of the same name, so the caller chooses which handlers
        /// reach App.ShowForm. App.licBorrowed is set before the try, so it is already true when
        /// ShowForm runs and stays true if Close or ShowForm throws.
        /// </summary>
        public void GrantTrialAccess( EventHandlerWithStringArg _mExternalMethodStringArg, EventHandlerWithWpfArg _mExternalMethodWpfArg )
        {
            App.licBorrowed = true;
            try
            {

                Close();
                App.ShowForm( _uiapp, _mExternalMethodStringArg, _mExternalMethodWpfArg );
            }
            catch( Exception ex )
            {
                // Only the exception message is shown to the user; the exception is not rethrown.
                MessageBox.Show( "An error occurred. Please try again now and " +
                    "If the problem persists, contact support@lorlato.com" + Environment.NewLine +
                    Environment.NewLine + "Error Detail:" + Environment.NewLine + ex.Message );
            }
        }

        private void ApplyKeyButton_Click( object sender, RoutedEventArgs argsRouted )
        {
            if( !Utils.MachineIsOnline() )
            {
                TaskDialog.Show( "Can't activate license without Internet", "Please reconnect to the Internet and try again" );
            }
            else
            {
                string key = licKeyTextBox.Text.Trim();
                // The endpoint URL is fixed; it is escaped the same way as the trial URL.
                string main_url = Uri.EscapeUriString( "https://lorlato.com/ipn/lic_check_json.php" );

                // Assigning members on the dynamic JObject adds JSON properties, so the request
                // body carries subscr_id, rv_version and product.
                dynamic data = new JObject();
                data.subscr_id = key;
                data.rv_version = App.intendedVersion;
                data.product = App.fullAppName;

                var retriedResponse =
                    Utils.RequestWithRetries( main_url, data );
                // RequestWithRetries reports failure through the sentinel string Utils.errorStr
                // rather than an exception, so an exact match means every attempt failed.
                if( retriedResponse.StringResponse
                    == Utils.errorStr )
                {
                    Utils.DomainOfflineAlert( App.subscrId,
                            "Apply License Key",
                            "Connection failed" );
                    return;
                }
                string strRes = retriedResponse.StringResponse;

                // Error markers are found by substring, in this order; a reply containing none of
                // them is taken to be a JSON object.
                if( strRes.Contains( "LICENSE KEY NOT FOUND" ) )
                    MessageBox.Show( "No payment linked to this license key or this key " +
                        "is for different Revit version. Please check." );
                else if( strRes.Contains( "WRONG REVIT VERSION" ) )
                    MessageBox.Show( "This license key isn't linked to this Revit " +
                        "version. For example, a key bought for Revit 2019 can't be " +
                        "used for Revit 2020. Please try another key." );
                else if( strRes.Contains( "EXPIRED" ) )
                    MessageBox.Show( "License key expired. Please buy a new one." );
                else
                {
                    JObject joEligbility = JObject.Parse( strRes );
                    // Each top-level value becomes a string. Every key read below must be present,
                    // since a Dictionary indexer throws on a missing key.
                    Dictionary<string, string> Data = joEligbility.ToObject<Dictionary<string, string>>();
                    int seat_count = int.Parse( Data[ "seat_count" ] );
                    int seats_in_use = int.Parse( Data[ "seats_in_use" ] );
                    string lic_type = Data[ "lic_type" ];
                    string domain_name = Data[ "domain_name" ];
                    // False when the product value contains "ultimate" in any case. It only
                    // affects the Single seat-count test below.
                    bool seatAvailable = !Data[ "product" ].ToLower().Contains( "ultimate" );
                    bool succeed = false;

                    // The comparison is case-sensitive. Any other type leaves succeed false, so
                    // the window stays open with no message.
                    if( lic_type == "Single" )
                    {
                        // With seat_count 1, seats_in_use 1 and seatAvailable true, the key is
                        // refused. With seatAvailable false the count test is skipped, and the
                        // hardware check decides.
                        if( seats_in_use >= seat_count && seatAvailable )
                        {
                            MessageBox.Show( "Can't obtain your Single license because " +
                                "another computer is using it." );
                            return;
                        }
                        string linkedHardware = Data[ "hardware_id" ];
                        // A non-null hardware id means the key is already bound. A match with this
                        // machine sets succeed without any further server call.
                        if( linkedHardware != null )
                        {
                            if( !WebLicenceCheck.SameHardware( linkedHardware ) )
                            {
                                MessageBox.Show( "This is not the same computer linked " +
                                    "to this Single license." );
                                return;
                            }
                            succeed = true;
                        }
                        else
                        {
                            // On first activation, five hardware ids are gathered, and
                            // InitiateSingleLicense registers them with the current seat count;
                            // its result decides success.
                            string biosId = HardwareId.biosId();
                            string boardId = HardwareId.boardId();
                            string cpuId = HardwareId.cpuId();
                            string diskId = HardwareId.diskId();
                            string gpuId = HardwareId.vidControllerId();

                            succeed =
                                Utils.InitiateSingleLicense( key,
                                    seats_in_use, biosId, boardId, cpuId, diskId, gpuId );
                        }
                    }
                    else if( lic_type == "Network" )
                    {
                        // Network keys have no product exemption: seat_count 5 with seats_in_use 5
                        // is refused.
                        if( seats_in_use >= seat_count )
                        {
                            MessageBox.Show( "All network licenses from this key are in use. " +
                                "Please ask other users to close Revit to release a license." );
                            return;
                        }

                        string currentDomain =
                            Utils.GetDomainOrWorkgroupName();

                        if( domain_name == null || domain_name.Length == 0 )
                        {
                            // tolerate when the key doesn't have domain name set
                            domain_name = currentDomain;
                        }
                        else
                        {
                            // The domain match is case-sensitive, but "any" in any case is a
                            // wildcard. A registered "ANY" passes from every domain.
                            if( domain_name != currentDomain
                                && domain_name.ToLower() != "any" )
                            {
                                MessageBox.Show( "This computer is outside of the " +
                                    "enterprise network registered to this Network " +
                                    "license. Please reconnect to your company's network " +
                                    "and try again." );
                                return;
                            }
                        }

                        // The domain passed on is the registered one, or the current one when the
                        // key had none.
                        succeed = Utils.BorrowLicense( true, key,
                            lic_type, domain_name, seats_in_use );
                    }
                    // When succeed is false this method shows nothing more and the window stays
                    // open.
                    if( succeed )
                    {
                        // The window closes before access is granted, the same order
                        // GrantTrialAccess uses.
                        Close();
                        App.GrantAccess( key, _mExternalMethodStringArg, _mExternalMethodWpfArg );
                    }
                }
            }
        }

        private void LicKeyTextBox_GotKeyboardFocus( object sender,
            KeyboardFocusChangedEventArgs e )
        {
            var textBox = sender as System.Windows.Controls.TextBox;
            // Only the exact placeholder text is cleared, so a key the user has already typed or
            // pasted survives a refocus.
            if( textBox.Text == "(Paste license key here)" )
            {
                textBox.Text = string.Empty;
            }
        }

        private void StartTrialButton_Click( object sender, RoutedEventArgs e )
        {
            // The offline check only shows a message; the trial request below is still sent.
            if( !Utils.MachineIsOnline() )
                MessageBox.Show( "Internet connection required" );

            string domain_name = Utils.GetDomainOrWorkgroupName();
            // All hardware ids are joined with single spaces and then base64-encoded, as is the
            // domain name, before being sent.
            string hws = String.Join( " ", HardwareId.GetHardwareIds() );

            string main_url =
                Uri.EscapeUriString( "https://lorlato.com/ipn/lic_trial_create_json.php" );

            dynamic data = new JObject();
            data.product_family = App.productFamily;
            data.domain_name = Utils.Base64Encode( domain_name );
            data.hardware_id = Utils.Base64Encode( hws );
            
            var retriedResponse =
                Utils.RequestWithRetries( main_url, data );
            string strRes = retriedResponse.StringResponse;

            // Replies are matched by substring. A reply with none of these three markers gives no
            // message and changes nothing.
            if( strRes.Contains( "TRIAL CREATED" ) )
            {
                MessageBox.Show( "Trial activated. Enjoy!" );
                // The stored handler fields are what App.ShowForm receives here.
                GrantTrialAccess( _mExternalMethodStringArg, _mExternalMethodWpfArg );
            }
            else if( strRes.Contains( "FAILED TO CREATE NEW TRIAL" ) )
                MessageBox.Show( "Failed to create new trial. Please try again now." );
            else if( strRes.Contains( Utils.errorStr ) )
                MessageBox.Show( "An error occurred. Please try again now. If the problem " +
                    "persists, please contact support@lorlato.com" );
        }

        private void buttonBuyLicense_Click( object sender, RoutedEventArgs e )
        {
            string siteUrl = "https://lorlato.com/model-browser-buy-now/";
            try
            {
                // Process.Start with a URL relies on the system's default handler. If it throws,
                // the address is shown so the user can open it by hand.
                Process.Start( siteUrl );
            }
            catch( Exception )
            {
                MessageBox.Show( string.Format( "Please go to {0}", siteUrl ) );
            }
        }
    }
}
