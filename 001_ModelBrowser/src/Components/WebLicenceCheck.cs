using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ModelBrowser.Components
{
    public enum LicCheckResult
    {
        // License is valid
        Valid,
        // No license server record found : this is the first run for this computer
        FirstRun,
        // License Trial server record found
        TrialExpired,
        // No License Found
        NotFound,
        // License Expired
        Expired,
        // Wrong Domain
        WrongDomain,
        // Wrong Version
        WrongVersion,
        // License is Network and no free seats in pool
        NoFreeNetworkLicense,
        // License is Single and seat in use by another single user
        NoFreeSingleLicense,
        // Single License but Hardware has Changed
        HardwareChanged,
        // No Internet Connection
        NoInternet,
        // General failure
        Unknown
    }

    /// <summary>
    /// Decides whether this machine may run the add-in, asking the license server and borrowing a
    /// seat when the key checks out.
    /// </summary>
    public static class WebLicenceCheck
    {
        public static LicCheckResult Verify(string intendedVersion)
        {
            // Checked first so an offline machine never reads as a first run or a missing key.
            if (!Utils.MachineIsOnline())
            {
                return LicCheckResult.NoInternet;
            }
            string subscrId = Utils.GetSubscrId(intendedVersion);

            //Logic is as follows
            // first run licfile/subscrId not found - Revit value = Not found
            // first run License server record not found = "NO TRIAL FOUND"
            // first run, License server record found = "TRIAL EXPIRED" or "VALID TRIAL"
            // not first run and doesn't have borrowed license = "not found" or file value
            // not first run and has borrowed license = valid subcrId

            // Case 1: not found, license file not found, new to Revit , check trial license ( there maybe trial)
            if (subscrId == Utils.defaultStr || subscrId == null)
            {
                string localDomainName = Utils.GetDomainName();
                // IDs are joined with spaces; SameHardware splits the stored value on the same
                // separator.
                string hwIds = string.Join(" ", HardwareId.GetHardwareIds());

                string _uri = Uri.EscapeUriString("https://licensing.example/ipn/lic_firstRun_check.php" +
                                                                "?product_family=" + App.productFamily +
                                                                "&domain_name=" + Utils.Base64Encode(localDomainName) +
                                                                "&hardware_id=" + Utils.Base64Encode(hwIds));
                RetriedResponse webResponse = Utils.RequestWithRetries(_uri);

                string response = webResponse.StringResponse;

                // Tested before "FAILED" only by order; "FAILED" also catches the "CONNECTION
                // FAILED" sentinel, so a dead connection here gives Unknown.
                if (response.Contains("NO TRIAL FOUND"))
                {
                    return LicCheckResult.FirstRun;
                }
                else if (response.Contains("FAILED"))
                {
                    return LicCheckResult.Unknown;
                }
                else if( response.Contains("TRIAL EXPIRED"))
                {
                    return LicCheckResult.TrialExpired;
                }
                else if (response.Contains("VALID TRIAL"))
                {
                    return LicCheckResult.Valid;
                }
                else
                {
                    return LicCheckResult.NotFound;
                }

            }


            // Reached with any file content, including an empty string, that is not defaultStr.
            string requestUri = Uri.EscapeUriString("https://licensing.example/ipn/lic_check.php" +
                                                            "?subscr_id=" + subscrId +
                                                            "&rv_version=" + intendedVersion+
                                                            "&product="+App.fullAppName);
            RetriedResponse result = Utils.RequestWithRetries(requestUri); 
            if (result.StringResponse == Utils.errorStr)
            {
                // odd connection error to licence server. we are already past the initial check so assume everything is fine
                // allow license to be used
                MessageBox.Show("License use permitted");
                // The server is unreachable after a key was found, so use is allowed and the
                // outage is reported.
                Utils.DomainOfflineAlert(subscrId, "Verify License", "Connection failed");

                // Flag as borrowed because any other response is due to missing sbuscr_id
                App.licBorrowed = true;
                App.subscrId = subscrId;
                Utils.LogBorrowedLicense();
                return LicCheckResult.Valid;
            }
            string response1 = result.StringResponse;
            // case 2 : need to check subsciption status
            // server responses
            // subscr_id not found - return "LICENSE KEY NOT FOUND"
            // subscr active and has free seat")
            // "EXPIRED" or
            // "Subscr STATUS not ACTIVE " or
            // valid based on hardware and domain name - return one-liner json

            if (response1.Length == 0 )
            {
                return LicCheckResult.NotFound;
            }
            // Checks are substring matches, so order matters: a body holding both markers is
            // classified by the first one tested.
            if (response1.Contains("WRONG REVIT VERSION"))
            {
                return LicCheckResult.WrongVersion;
            }
            if (response1.Contains("EXPIRED"))
            {
                return LicCheckResult.Expired;
            }
            if (response1.Contains("LICENSE KEY NOT FOUND"))
            {
                return LicCheckResult.NotFound;
            }
            // Any body not caught above must be JSON with lic_type, seat_count and seats_in_use,
            // or parsing throws.
            JObject json = JObject.Parse(response1);
            var licData = json.ToObject<Dictionary<string, string>>();
            string lType = licData["lic_type"];
            int seatCount = int.Parse(licData["seat_count"]);
            int usedSeatCount = int.Parse(licData["seats_in_use"]);
            string domainName = "";
            // A license type other than Network or Single falls through even when all seats are
            // used.
            if (usedSeatCount >= seatCount)
            {
                if (lType == "Network")
                {
                    return LicCheckResult.NoFreeNetworkLicense;
                }
                else if (lType == "Single")
                {
                    return LicCheckResult.NoFreeSingleLicense;
                }
            }
            // hardware and domain checks
            if (lType == "Network")
            {
                domainName = licData["domain_name"];
                if (domainName == null)
                {

                    return LicCheckResult.NotFound;
                }
                if (domainName != Utils.GetDomainName())
                {
                    // "any" in any letter case accepts every domain; otherwise the match with the
                    // local name is case-sensitive.
                    if (domainName.ToLower() != "any")
                    {
                        return LicCheckResult.WrongDomain;
                    }
                }
            }
            else if (lType == "Single")
            {
                string hardwareId = licData["hardware_id"];
                if (hardwareId == null)
                {
                    return LicCheckResult.NotFound;
                }
                else
                {
                    if (!SameHardware(hardwareId))
                    {
                        return LicCheckResult.HardwareChanged;
                    }
                }

            }

            // Single licenses pass an empty domain name here.
            bool success = Utils.BorrowLicense(false, subscrId, lType, domainName, usedSeatCount);
            if(success) return LicCheckResult.Valid;
            else return LicCheckResult.Unknown;
        }

        public static bool SameHardware(string webIdStr)
        {
            // handles cases with old license keys that point to "any" hardware
            if (webIdStr.ToLower() == "any")
            {
                return true;
            }

            List<string> licenseList = webIdStr.Split(' ').ToList();
            List<string> currentList = HardwareId.GetHardwareIds();
            List<string> commonList  = licenseList.Intersect(currentList).ToList();
            
            // At least 60% of the current IDs must appear in the stored list: with 5 current IDs,
            // 3 shared passes (0.6) and 2 fails (0.4). Intersect removes duplicates, so a repeated
            // ID counts once.
            if ((Convert.ToDouble(commonList.Count) / (double)currentList.Count) < 0.6)
            {
                // Kept so a later step can send the new hardware list to the server.
                App.newHardwareId = string.Join(" ", currentList);
                return false;
            }
            else
                return true;
        }
    }
}
