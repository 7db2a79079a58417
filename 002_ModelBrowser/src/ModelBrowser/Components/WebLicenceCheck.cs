/*
 * Checks a license online and maps the server's reply to a LicCheckResult. Verify needs Utils to
 * report the machine online. With no stored subscription id, it posts the product family and the
 * Base64-encoded domain and hardware ids to a trial endpoint. Otherwise it posts the id, version
 * and product name to a license endpoint. It parses a full license reply as JSON and checks seats,
 * domain or hardware, and Utils.BorrowLicense then decides the result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModelBrowser.Components
{
    public enum LicCheckResult
    {
        Valid,
        FirstRun,
        TrialExpired,
        NotFound,
        Expired,
        WrongDomain,
        WrongVersion,
        NoFreeNetworkLicense,
        NoFreeSingleLicense,
        HardwareChanged,
        NoInternet,
        ConnectionFailed,
        Unknown,
    }

    public static class WebLicenceCheck
    {
        public static LicCheckResult Verify(string intendedVersion)
        {
            if (!Utils.MachineIsOnline())
                return LicCheckResult.NoInternet;

            string subscrId = Utils.GetSubscrId(intendedVersion);

            // A null id or the Utils default marker both mean no subscription is stored, so the
            // trial path runs.
            if (subscrId == Utils.defaultStr || subscrId == null)
            {
                string currentDomainOrWorkgroup = Utils.GetDomainOrWorkgroupName();
                string hardwareIds = string.Join(" ", HardwareId.GetHardwareIds());

                string uri = Uri.EscapeUriString("https://licensing.example/ipn/lic_firstRun_check_json.php");

                dynamic data = new JObject();
                data.product_family = App.productFamily;
                data.domain_name = Utils.Base64Encode(currentDomainOrWorkgroup);
                data.hardware_id = Utils.Base64Encode(hardwareIds);

                RetriedResponse response = Utils.RequestWithRetries(uri, data);
                string responseStr = response.StringResponse;

                if (responseStr.Contains(Utils.errorStr))
                    return LicCheckResult.ConnectionFailed;

                // Substring checks run in this order, so a reply holding several markers yields
                // the first match, and a reply matching none counts as NotFound.
                if (responseStr.Contains("NO TRIAL FOUND"))
                    return LicCheckResult.FirstRun;

                if (responseStr.Contains("FAILED"))
                    return LicCheckResult.Unknown;

                if (responseStr.Contains("TRIAL EXPIRED"))
                    return LicCheckResult.TrialExpired;

                if (responseStr.Contains("VALID TRIAL"))
                    return LicCheckResult.Valid;

                return LicCheckResult.NotFound;
            }
            else
            {
                string uri = Uri.EscapeUriString("https://licensing.example/ipn/lic_check_json.php");

                dynamic data = new JObject();
                data.subscr_id = subscrId;
                data.rv_version = intendedVersion;
                data.product = App.fullAppName;

                RetriedResponse response = Utils.RequestWithRetries(uri, data);
                string responseStr = response.StringResponse;


                // An exact error reply for an existing subscription counts as a borrowed license.
                // App stores the id and the borrowed flag, the borrow is logged, and Valid is
                // returned.
                if (responseStr == Utils.errorStr)
                {
                    Utils.DomainOfflineAlert(subscrId, "Verify License", "Connection failed");

                    App.licBorrowed = true;
                    App.subscrId = subscrId;

                    Utils.LogBorrowedLicense();

                    return LicCheckResult.Valid;
                }

                if (responseStr.Length == 0)
                    return LicCheckResult.NotFound;

                // This check comes before the plain EXPIRED check, so a reply containing both
                // markers yields WrongVersion.
                if (responseStr.Contains("WRONG REVIT VERSION"))
                    return LicCheckResult.WrongVersion;

                if (responseStr.Contains("EXPIRED"))
                    return LicCheckResult.Expired;

                if (responseStr.Contains("LICENSE KEY NOT FOUND"))
                    return LicCheckResult.NotFound;


                // Any other reply is read as a flat JSON object. int.Parse throws on non-numeric
                // seat fields, and the dictionary indexer throws when a key is absent.
                JObject licObj = JObject.Parse(responseStr);
                var parsedLic = licObj.ToObject<Dictionary<string, string>>();

                string licType = parsedLic["lic_type"];
                int seatCount = int.Parse(parsedLic["seat_count"]);
                int seatsInUse = int.Parse(parsedLic["seats_in_use"]);
                string domain = "";
                // Products whose name contains "ultimate", in any case, do not allow single seats.
                bool singleSeatAllowed = !parsedLic["product"].ToLower().Contains("ultimate");
                string hardwareId = parsedLic["hardware_id"];


                // When all seats are taken, a Network license fails at once. A Single license on a
                // non-ultimate product fails only when the stored hardware differs, so the same
                // machine goes on to the checks below.
                if (seatsInUse >= seatCount)
                {
                    if (licType == "Network")
                    {
                        return LicCheckResult.NoFreeNetworkLicense;
                    }
                    else if (licType == "Single" & singleSeatAllowed)
                    {
                        if (hardwareId != null && !SameHardware(hardwareId))
                            return LicCheckResult.NoFreeSingleLicense;
                    }
                }



                if (licType == "Network")
                {
                    domain = parsedLic["domain_name"];

                    if (domain == null)
                        return LicCheckResult.NotFound;

                    // The server domain must equal the local domain or workgroup name exactly,
                    // unless it is "any" in any case.
                    if (domain != Utils.GetDomainOrWorkgroupName())
                    {
                        if (domain.ToLower() != "any")
                            return LicCheckResult.WrongDomain;
                    }
                }
                else if (licType == "Single")
                {
                    if (hardwareId == null)
                        return LicCheckResult.NotFound;

                    if (!SameHardware(hardwareId))
                        return LicCheckResult.HardwareChanged;
                }


                //Borrow license
                bool borrowed = Utils.BorrowLicense(false, subscrId, licType, domain, seatsInUse);

                if (borrowed)
                    return LicCheckResult.Valid;

                return LicCheckResult.Unknown;
            }
        }

        /// <summary>
        /// Returns true for the "any" wildcard; otherwise at least 60 percent of the local ids must
        /// appear in the space-separated server list. For example, 5 local ids with 3 matches gives
        /// 0.6 and passes. With 2 matches it gives 0.4, so it stores the local ids in
        /// App.newHardwareId and returns false.
        /// </summary>
        public static bool SameHardware(string webIdStr)
        {
            if (webIdStr.ToLower() == "any")
                return true;

            List<string> webIds = webIdStr.Split(' ').ToList();
            List<string> localIds = HardwareId.GetHardwareIds();

            var intersection = webIds.Intersect(localIds).ToList();

            if (Convert.ToDouble(intersection.Count) / localIds.Count < 0.6)
            {
                App.newHardwareId = string.Join(" ", localIds);
                return false;
            }

            return true;
        }
    }
}
