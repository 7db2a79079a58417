/*
 * Runs the license dialog that comes before the browser opens. Activation posts the trimmed key,
 * product version and edition to an activation address and stops on any known rejection marker in
 * the reply. It then parses seat counts, license type and workstation from the JSON and registers
 * either a network seat or a single-workstation license before launching with the key. The trial
 * path posts an encoded workstation id and MAC address list and, when the trial is granted,
 * launches in trial mode. Both launch paths pass on the handler and state stored by the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using static ModelBrowser.Localization.Texts;

namespace ModelBrowser
{
  /// <summary>
  /// Interaction logic for ModelBrowserCredentials.xaml
  /// </summary>
  public partial class ModelBrowserCredentials : Window
  {
    #region Variables
    /// <summary>
    /// Static, so OpenTrial uses the application from the most recent constructor call; creating
    /// another dialog replaces it.
    /// </summary>
    public static UIApplication CurrentUiApplication;
    private BrowserHandler _handler;
    private BrowserState _state;
    #endregion

    #region Constructor
    public ModelBrowserCredentials(UIApplication uiApplication, BrowserHandler handler, BrowserState state)
    {
      CurrentUiApplication = uiApplication;
      _handler = handler;
      _state = state;

      InitializeComponent();
    }

    public void OpenTrial(BrowserHandler handler, BrowserState state)
    {
      // Trial mode is set before closing and launching, so the launch already sees it. An
      // exception from either call is shown in a message box with its text instead of propagating.
      App.TrialMode = true;
      try
      {
        Close();
        App.Launch(CurrentUiApplication, handler, state);
      }
      catch (Exception ex)
      {
        MessageBox.Show(BrowserStartErrorMessage() + Environment.NewLine + Environment.NewLine + ErrorDetailsLabel() + Environment.NewLine + ex.Message);
      }
    }
    #endregion

    #region Events
    private void ActivateButton_Click(object sender, RoutedEventArgs e)
    {
      // Without a connection the click ends here and no request is sent.
      if (!LicenseService.IsOnline())
      {
        TaskDialog.Show(NoConnectionTitle(), NoConnectionMessage());

        return;
      }

      string temp = LicenseKeyTextBox.Text.Trim();

      var Uri = System.Uri.EscapeUriString(ActivationUrl());
      var Headers = new JObject();
      Headers[LicenseKeyField()] = temp;
      Headers[VersionField()] = App.ProductVersion;
      Headers[EditionKey()] = App.ProductEdition;
      var DataObj = LicenseService.Post(Uri, Headers);
      if (DataObj.GetContent() == LicenseService.ConnectionError)
      {
        LicenseService.ShowError(App.Session, ConnectionErrorTitle(), ConnectionErrorMessage());
      }

      string data = DataObj.GetContent();

      // Markers are matched as substrings of the raw reply before any JSON parsing, so a non-JSON
      // rejection is caught. They are checked in the order invalid, expired, blocked, and the
      // first match ends the click.
      if (data.Contains(InvalidKeyMarker()))
      {
        MessageBox.Show(InvalidKeyMessage());
        return;
      }
      if (data.Contains(ExpiredKeyMarker()))
      {
        MessageBox.Show(ExpiredKeyMessage());
        return;
      }
      if (data.Contains(BlockedKeyMarker()))
      {
        MessageBox.Show(BlockedKeyMessage());
        return;
      }

      // Every reply field is read as a string by key; only the two seat counts are converted to
      // integers.
      JObject json = JObject.Parse(data);
      var JsonDictionary = json.ToObject<Dictionary<string, string>>();
      var pcs = int.Parse(JsonDictionary[SeatsKey()]);
      var mpc = int.Parse(JsonDictionary[UsedSeatsKey()]);
      var us = JsonDictionary[LicenseTypeKey()];
      var ws = JsonDictionary[WorkstationKey()];
      // ize is true when the lower-cased edition does not contain the unlimited marker; only then
      // does the network seat limit apply.
      var ize = !JsonDictionary[EditionKey()].ToLower().Contains(UnlimitedMarker());
      bool flag = false;

      if (us == NetworkLicenseType())
      {
        // Both conditions must hold. For example, 5 seats with 5 used stops here for a limited
        // edition, while an unlimited edition with the same counts goes on.
        if (mpc >= pcs & ize)
        {
          MessageBox.Show(NoSeatsLeftMessage());
          return;
        }

        // A returned token is validated locally and, if it passes, activation succeeds without
        // registering a new seat. Otherwise the login, host and Revit details are sent to register
        // one, and that call's result decides flag.
        string tt = JsonDictionary[TokenKey()];
        if (tt != null) // The user has allocated permission.
        {
          if (!TokenValidator.IsValid(tt))
          {
            MessageBox.Show(InvalidTokenMessage());
            return;
          }
          flag = true;
        }
        else // The user has not got a permission, create one
        {
          var loginName = MachineInfo.GetLoginName();
          var loginEmail = MachineInfo.GetLoginEmail();
          var hostName = MachineInfo.GetComputerName();
          var revitVersion = MachineInfo.GetRevitVersion();
          var revitBuild = MachineInfo.GetRevitBuild();
          flag = LicenseService.RegisterSeat(temp, mpc, loginName, loginEmail, hostName, revitVersion, revitBuild);
        }
      } 
      else if (us == SingleLicenseType())
      {
        // Example: 1 seat with 1 used makes mpc < pcs false, so the click stops.
        if (!(mpc < pcs)) // if no seats left in this session, abort and notify the user.
        {
          MessageBox.Show(LicenseInUseMessage());
          return;
        }

        string hostname = LicenseService.GetWorkstationId();
        // An empty workstation binds the license to this machine's id. A different id is accepted
        // only when its lower-case form equals the any-workstation marker.
        if (ws == null || ws.Length == 0)
        {
          ws = hostname;
        }
        else if (ws != hostname && ws.ToLower() != AnyWorkstationMarker())
        {
          MessageBox.Show(OtherWorkstationMessage());
          return;
        }
        flag = LicenseService.RegisterLicense(true, temp, us, ws, mpc);
      }

      // flag stays false when the license type matches neither branch, so the dialog stays open
      // without a message.
      if (flag)
      {
        Close();
        App.Launch(temp, _handler, _state);
      }
    }

    private void LicenseKeyTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      var textbox = sender as System.Windows.Controls.TextBox;
      // The box is cleared only while it still shows the placeholder, so a key the user typed
      // survives later focus changes.
      if (textbox.Text == LicenseKeyPlaceholder())
      {
        textbox.Text = String.Empty;
      }
    }

    private void TrialButton_Click(object sender, RoutedEventArgs e)
    {

      // The offline notice does not return; the request is still posted and its reply handled
      // below.
      if (!LicenseService.IsOnline()) MessageBox.Show(TrialNoConnectionMessage());
      var _UserName = LicenseService.GetWorkstationId();
      // All MAC addresses are joined with the list separator, then encoded and sent under the
      // token field next to the encoded workstation id.
      var _strPassword = string.Join(ListSeparator(), MachineInfo.GetMacAddresses());
      var Uri = System.Uri.EscapeUriString(TrialUrl());
      var Headers = new JObject();
      Headers[ProductIdField()] = App.ProductId;
      Headers[WorkstationKey()] = LicenseService.Encode(_UserName);
      Headers[TokenKey()] = LicenseService.Encode(_strPassword);

      var DataObj = LicenseService.Post(Uri, Headers);
      var data = DataObj.GetContent();

      // Replies are checked in the order granted, used, connection error. A reply matching none of
      // them ends the click silently.
      if (data.Contains(TrialGrantedMarker()))
      {
        MessageBox.Show(TrialGrantedMessage());
        OpenTrial(_handler, _state);
        return;
      }

      if (data.Contains(TrialUsedMarker()))
      {
        MessageBox.Show(TrialUsedMessage());
        return;
      }


      if (data.Contains(LicenseService.ConnectionError))
      {
        MessageBox.Show(TrialConnectionErrorMessage());
        return;
      }
    }

    private void DocumentButton_Click(object sender, RoutedEventArgs e)
    {
      // The path comes from the localized texts, and if opening fails it is inserted into the
      // formatted error message.
      var file = DocumentPath();
      try
      {
        LicenseService.OpenDocument(file);
      }
      catch (Exception)
      {
        MessageBox.Show(String.Format(OpenDocumentErrorMessage(), file));
      }
    }
    #endregion
  }
}
