/*
 * Static helpers for licensing against a web server, plus a few string and assembly utilities. The
 * borrow, return and first-time network or single activation calls each check connectivity with
 * MachineIsOnline and build a query URL, passing domain and hardware values through Base64Encode.
 * They send it through RequestWithRetries and branch on the returned status or on the errorStr
 * sentinel that marks no server reply. License state is shared through App fields and two local
 * files: the subscription id file read by GetSubscrId, and the borrow flag file written by
 * LogBorrowedLicense and ReturnLicense and read by HasBorrowedLicense. Failed contact is reported
 * to the server through DomainOfflineAlert, which also raises App.licConnectFailed.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace ModelBrowser.Components
{
    class Utils
    {
        /// <summary>
        /// Returned by GetSubscrId when no license file exists; WebLicenceCheck.Verify compares
        /// against it to detect a first run.
        /// </summary>
        public static string defaultStr = "Not found";
        /// <summary>
        /// Body that RequestWithRetries reports when no attempt got any server reply; callers
        /// compare StringResponse with it to tell a lost connection from a server answer.
        /// </summary>
        public static string errorStr = "CONNECTION FAILED";
    
        private static readonly char[] padding = { '=' }; //used to remove '=' at the end of base64encoded string
        /// <summary>
        /// Reads the build configuration string stamped on the executing assembly and returns it
        /// trimmed of surrounding whitespace.
        /// </summary>
        public static string GetIntendedRevitVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Attribute attribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyConfigurationAttribute));
            AssemblyConfigurationAttribute assemblyConfiguration = attribute as AssemblyConfigurationAttribute;
            string intendedVersion = assemblyConfiguration.Configuration.Trim();
            return intendedVersion;
        }

        /// <summary>
        /// Writes "Yes", which HasBorrowedLicense reads as true after lower-casing; the file is
        /// overwritten each time.
        /// </summary>
        public static void LogBorrowedLicense()
        {
            File.WriteAllText(App.licBorrowedFilePath, "Yes");
        }
        /// <summary>
        /// Overwrites the license file with the subscription id; GetSubscrId later returns this
        /// text unchanged.
        /// </summary>
        public static void LogSubscrId(string subscr_id)
        {
            File.WriteAllText(App.licFilePath, subscr_id);
        }
        /// <summary>
        /// Stores the skipped version in a roaming file named per product family and intended
        /// version, as ignored_update_&lt;family&gt;_&lt;version&gt;.txt, replacing any earlier
        /// value.
        /// </summary>
        public static void LogIgnoredUpdate(string version)
        {
            File.WriteAllText(App.roamingAppDataFolderPath + "\\ignored_update_" + App.productFamily + "_" + App.intendedVersion + ".txt", version);
        }

        /// <summary>
        /// Returns the whole license file text, untrimmed, as the subscription id, or defaultStr
        /// when the file is missing.
        /// </summary>
        public static string GetSubscrId(string intendedVersion)
        {
            //searh for licence file and return subscription_id 
            if (File.Exists(App.licFilePath))
            {
                    return File.ReadAllText(App.licFilePath);
            }

            return defaultStr;
        }

        /// <summary>
        /// True only when the borrow file exists and its lower-cased text is exactly "yes" or
        /// "true"; nothing is trimmed, so a trailing newline or the "No" written by ReturnLicense
        /// reads as false.
        /// </summary>
        public static bool HasBorrowedLicense()
        {
            if (File.Exists(App.licBorrowedFilePath))
            {
                string fileContent = File.ReadAllText(App.licBorrowedFilePath).ToLower();
                if (fileContent == "yes" || fileContent == "true")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When offline it only shows a dialog and leaves the borrow file as it is.
        /// </summary>
        public static void ReturnLicense(string subscrId)
        {
            if (!MachineIsOnline())
            {
                Autodesk.Revit.UI.TaskDialog.Show("Model Browser", "Can't return license without Internet. Please reconnect to the Internet, then close and reopen Revit.");
                return;
            }
            string requestUri = Uri.EscapeUriString("https://licensing.example/ipn/lic_return.php" +
                                                            "?subscr_id=" + subscrId +
                                                            "&product="+App.fullAppName);
            RetriedResponse result = RequestWithRetries(requestUri);
            // Only a 200 reply flips the borrow file to "No"; any other server status leaves it
            // unchanged and sends no alert.
            if (result.StatusCode == HttpStatusCode.OK)
            {
                File.WriteAllText(App.licBorrowedFilePath, "No");
            }
            else if (result.StringResponse == errorStr)
            {
                // Reached only when no attempt got a server reply; the alert carries App.subscrId.
                DomainOfflineAlert(App.subscrId, "Return License", "Connection failed");
            }
        }

        //returns true if license successfully updated
        //lictype = "Network/Single"
        //returns false on error
        public static bool BorrowLicense(bool firstRun, string subscrId, string licType, string domainName, int usedSeatCount)
        {
            if (!MachineIsOnline())
            {
                Autodesk.Revit.UI.TaskDialog.Show("Can't obtain license without Internet", "Please reconnect to the Internet and try again");
                return false;
            }

            // Same endpoint as the Initiate methods, with first_run taken from the argument and
            // the domain name Base64 encoded for the query.
            string requestUri = Uri.EscapeUriString("https://licensing.example/ipn/lic_borrow_b64.php" +
                                                            "?subscr_id=" + subscrId +
                                                            "&lic_type=" + licType +
                                                            "&first_run=" + firstRun.ToString() +
                                                            "&domain_name=" + Base64Encode(domainName) +
                                                            "&usedSeatCount=" + usedSeatCount.ToString() +
                                                            "&product="+App.fullAppName);

            RetriedResponse result = RequestWithRetries(requestUri);
            if (result.StatusCode == HttpStatusCode.NotFound)
            {
                MessageBox.Show("Invalid license key.");
                return false;
            }
            else if (result.StatusCode == HttpStatusCode.InternalServerError)
            {
                MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@licensing.example");
                return false;
            }
            else if (result.StringResponse == errorStr)
            {
                DomainOfflineAlert(App.subscrId, "Borrow License", "Connection failed");
                return false;
            }

            // Success updates shared state in this order: the flag and id on App, then the borrow
            // file that HasBorrowedLicense reads.
            App.licBorrowed = true;
            App.subscrId = subscrId;
            LogBorrowedLicense();
            return true;
        }

        // initates network license (first activation/unauthenticated)
        public static bool InitiateNetworkLicense(string subscrId, int usedSeatCount, string domainName)
        {
            if (!MachineIsOnline())
            {
                Autodesk.Revit.UI.TaskDialog.Show("Can't activate license without Internet", "Please reconnect to the Internet and try again");
            }
            string requestUri = Uri.EscapeUriString("https://licensing.example/ipn/lic_borrow_b64.php" +
                                                            "?subscr_id=" + subscrId +
                                                            "&lic_type=" + "Network" +
                                                            "&first_run=" + "True" +
                                                            "&usedSeatCount=" + usedSeatCount.ToString() +
                                                            "&domainName=" + Base64Encode(domainName) +
                                                            "&product="+App.fullAppName);

            RetriedResponse result = RequestWithRetries(requestUri);
            if (result.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                // A reply with a status other than 200, 404 or 500 shows nothing and just returns
                // false.
                if (result.StatusCode == HttpStatusCode.NotFound)
                {
                    MessageBox.Show("Invalid license key.");
                }
                else if (result.StatusCode == HttpStatusCode.InternalServerError)
                {
                    MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@licensing.example");
                }
                else if (result.StringResponse == errorStr)
                {
                    DomainOfflineAlert(App.subscrId, "Initiate Network License", "Connection failed");
                }
                return false;
            }

        }

        //inistiates single license ( first activation/ unauthenticated)
        public static bool InitiateSingleLicense(string subscrId, int usedSeatCount, string biosId, string boardId, string cpuId, string diskId, string vidId)
        {
            if (!MachineIsOnline())
            {
                Autodesk.Revit.UI.TaskDialog.Show("Can't activate license without Internet", "Please reconnect to the Internet and try again");
            }
            string requestUri = Uri.EscapeUriString("https://licensing.example/ipn/lic_borrow_b64.php" +
                                                            "?subscr_id=" + subscrId +
                                                            "&lic_type=" + "Single" +
                                                            "&first_run=" + "True" +
                                                            "&usedSeatCount=" + usedSeatCount.ToString() +
                                                            "&biosId=" + Base64Encode(biosId) +
                                                            "&boardId=" + Base64Encode(boardId) +
                                                            "&cpuId=" + Base64Encode(cpuId) +
                                                            "&diskId=" + Base64Encode(diskId) +
                                                            "&vidId=" + Base64Encode(vidId) +
                                                            "&product="+App.fullAppName);

            RetriedResponse result = RequestWithRetries(requestUri);
            if (result.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                if (result.StatusCode == HttpStatusCode.NotFound)
                {
                    MessageBox.Show("Invalid license key.");
                }
                else if (result.StatusCode == HttpStatusCode.InternalServerError)
                {
                    MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@licensing.example");
                }
                else if (result.StringResponse == errorStr)
                {
                    DomainOfflineAlert(App.subscrId, "Initiate Single License", "Connection failed");
                }
                return false;
            }

        }

        //Alerts when license server offline ( odd errors )
        public static void DomainOfflineAlert(string subscrId, string failedAction, string message)
        {
            // The flag is set before reporting, so it holds even if this report also fails. The
            // report goes through RequestWithRetries, which can add up to three more attempts and
            // their waits.
            App.licConnectFailed = true;
            string requestUri = Uri.EscapeUriString("https://licensing.example/ipn/lic_offline.php" +
                                                            "?subscr_id=" + subscrId +
                                                            "&failed_action=" + failedAction +
                                                            "&message=" + message);
            RetriedResponse result = RequestWithRetries(requestUri);
        }

        /// <summary>
        /// Prefers the computer's Active Directory domain; Verify compares the result with the
        /// domain stored for a network license.
        /// </summary>
        public static string GetDomainName()
        {
            string domainName = "";
            try
            {
                domainName = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().Name;
            }
            catch (Exception)
            {
                domainName = Environment.UserDomainName; //works offline but not the same as actual domain
            }
            return domainName;
        }

        // removes whitespace and special characters from a string
        public static string CleanString(string str)
        {
            //strip out whitespace
            str = Regex.Replace(str, @"\s+", "");
            // After whitespace is removed, each character is kept only if it lies in the char
            // range '0'..'9' or 'A'..'z'; "ab-12 C" becomes "ab12C".
            StringBuilder sb = new StringBuilder();
            for (int n = 0; n < str.Length; n++)
            {
                if ((str[n] >= '0' && str[n] <= '9') || (str[n] >= 'A' && str[n] <= 'z'))
                {
                    sb.Append(str[n]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Tries three public web endpoints in turn and returns true as soon as one opens a
        /// response stream, which is closed at once. Any exception moves on to the next endpoint,
        /// and false comes only after all three fail.
        /// </summary>
        public static bool MachineIsOnline()
        {
            try
            {
                using (var client = new System.Net.WebClient())
                {
                    using (client.OpenRead("http://google.com/generate_204"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                try
                {
                    using (var client = new System.Net.WebClient())
                    {
                        using (client.OpenRead("https://twitter.com/home"))
                        {
                            return true;
                        }

                    }
                }
                catch (Exception)
                {
                    try
                    {
                        using (var client = new System.Net.WebClient())
                        {
                            using (client.OpenRead("https://www.facebook.com/"))
                            {
                                return true;
                            }
                        }
                    }
                    catch (Exception)
                    {

                        return false;

                    }


                }

            }

        }

        public static string GetAssemblyDirectory()
        {
            // CodeBase is a file URI, so the path is taken from it and percent escapes such as %20
            // are undone before the directory is cut off.
            string codebase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codebase);
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }
        /// <summary>
        /// Inserts a space before each upper-case letter not preceded by a space; with
        /// preserveAcronyms it also skips letters preceded by an upper-case one. "ModelBrowser"
        /// gives "Model Browser", and "IDNumber" stays "IDNumber" with preserveAcronyms but gives
        /// "I D Number" without.
        /// </summary>
        public static string AddSpacesToSentence(string text, bool preserveAcronyms)
        {
            // Null, empty or whitespace-only input returns an empty string, which also keeps
            // text[0] in range.
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;
            // Twice the length covers the worst case of a space before every character after the
            // first.
            StringBuilder newText = new StringBuilder(text.Length * 2);
            newText.Append(text[0]);
            for (int i = 1; i < text.Length; i++)
            {
                if (char.IsUpper(text[i]))
                    if ((text[i - 1] != ' ' && (!preserveAcronyms || !char.IsUpper(text[i - 1]))))
                        newText.Append(' ');
                newText.Append(text[i]);
            }
            return newText.ToString();
        }
        /// <summary>
        /// Makes up to three attempts. A successful reply or a server error reply returns at once,
        /// while a failure with no reply waits and retries.
        /// </summary>
        public static RetriedResponse RequestWithRetries(string url)
        {
            // Defaults kept when no attempt reaches the server: errorStr as the body and a
            // RequestTimeout status that is set locally, not received.
            var stringResponse = errorStr;
            var statusCode = HttpStatusCode.RequestTimeout;
            int currentRetry = 0;
            while (currentRetry < 3)
            {
                try
                {
                    // Counted before the request so the wait after a failure grows with the
                    // attempt number.
                    currentRetry++;
                    HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        statusCode = response.StatusCode;
                        StreamReader reader = new StreamReader(response.GetResponseStream());
                        stringResponse = reader.ReadToEnd();
                        return new RetriedResponse(stringResponse, statusCode);
                    }

                }
                catch (WebException e) when (e.Response is HttpWebResponse response)
                {
                    // The server answered, with an error status such as 404 for an unknown key: the
                    // callers read that status, so it is handed on and not retried.
                    using (response)
                    {
                        return new RetriedResponse(new StreamReader(response.GetResponseStream()).ReadToEnd(), response.StatusCode);
                    }
                }
                catch (Exception)
                {
                    // Waits 1, 2 and 3 seconds after the first, second and third failures, so a
                    // fully unreachable server costs about 6 seconds before the defaults are
                    // returned.
                    Thread.Sleep(1000 * currentRetry);
                }

            }
            return new RetriedResponse(stringResponse, statusCode);
        }
        /// <summary>
        /// Produces unpadded URL-safe Base64: "ab" encodes to "YWI=", the '=' is trimmed to give
        /// "YWI", and any '+' or '/' becomes '-' or '_'.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            //removes '=' at the end of the base64 string so paraneters not truncated by GET
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // The result holds only letters, digits, '-' and '_', none of which need escaping in a
            // query value.
            return Convert.ToBase64String(plainTextBytes).TrimEnd(padding).Replace('+', '-').Replace('/', '_');
        }

        //Adds the '=' to complete base64 encoded string
        public static string Base64Decode(string base64EncodedData)
        {
            // Restores '/' and '+', then pads by length mod 4: "YWI" has remainder 3, gets one '='
            // and decodes back to "ab". A remainder of 0 or 1 adds nothing.
            string incomplete = base64EncodedData.Replace('_', '/').Replace('-', '+');

            switch (base64EncodedData.Length % 4)
            {
                case 2:
                    incomplete += "==";
                    break;
                case 3:
                    incomplete += "=";
                    break;
            }

            var base64EncodedBytes = Convert.FromBase64String(incomplete);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
