/*
 * Keeps the add-in's license state in local marker and memo files at paths held by App, and talks
 * to a remote service to register users, activate licenses, record usage, report rejections and
 * look for newer releases. The registration, activation, usage and version calls first call
 * IsOnline, build a JObject whose keys and URLs come from base64.Strings, and send it through
 * RequestWithRetries, which wraps the outcome in a ServerResponse. Callers branch on that status
 * and body: success can write a marker that IsLicensed later reads back, while a body equal to
 * ServerRefusal triggers Report. Activation also updates the shared App.IsLicenseCorrect and
 * App.Admin. The remaining methods are small helpers for names, domains, URL-safe Base64, paths
 * and logging.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ModelBrowser;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;


namespace ModelBrowser.Licensing
{
    /// <summary>
    /// Holds only static members; shared state lives in App fields and in the files at
    /// App.CharmHelperPath and App.CharmMemoPath.
    /// </summary>
    class LicenseHelper
    {
        /// <summary>
        /// Reads the build configuration string from the executing assembly's
        /// AssemblyConfigurationAttribute and trims it; if the assembly lacks that attribute the
        /// cast yields null and the Trim call throws NullReferenceException.
        /// </summary>
        public static string GetAssemblyConfiguration()
        {
            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            Attribute attribute = Attribute.GetCustomAttribute(executingAssembly, typeof(System.Reflection.AssemblyConfigurationAttribute));
            System.Reflection.AssemblyConfigurationAttribute myAttribute = (System.Reflection.AssemblyConfigurationAttribute)attribute;
            string str = myAttribute.Configuration.Trim();
            return str;
        }

        /// <summary>
        /// Both strings are computed once, when the class is first used. ServerRefusal doubles as
        /// the body RequestWithRetries returns after every attempt fails, so callers comparing a
        /// body to it also catch a total network failure.
        /// </summary>
        public static string MemoMissing = base64.Strings.MemoMissing();
        public static  string ServerRefusal = base64.Strings.ServerRefusal();

        /// <summary>
        /// Overwrites the helper file with the admin marker; IsLicensed accepts the file only when
        /// its whole lowercased content equals one of its two accepted markers.
        /// </summary>
        public static void MarkLicensed()
        {
            System.IO.File.WriteAllText(App.CharmHelperPath, base64.Strings.AdminLicenseMarker());
        }

        /// <summary>
        /// Replaces any earlier memo entirely; File.WriteAllText creates the file if it does not
        /// exist.
        /// </summary>
        public static void WriteMemo(string memo)
        {
            System.IO.File.WriteAllText(App.CharmMemoPath, memo);
        }

        /// <summary>
        /// Returns the stored memo, or MemoMissing when no memo file exists, so the missing-file
        /// case never yields null.
        /// </summary>
        public static string ReadMemo(string memo)
        {
            if (System.IO.File.Exists(App.CharmMemoPath)) {                 
                return System.IO.File.ReadAllText(App.CharmMemoPath);
            }
            else {                
                return MemoMissing;
            }
        }

        public static bool IsLicensed()
        {
            if (System.IO.File.Exists(App.CharmHelperPath))
            {
                // Content is lowercased and must then match a marker exactly, so extra whitespace
                // or a trailing newline in the file makes the check fail.
                string cont = System.IO.File.ReadAllText(App.CharmHelperPath).ToLower();
                if (cont == base64.Strings.AcceptedMarker1()
                 || cont == base64.Strings.AcceptedMarker2())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Registers userName with the server when online. On HTTP 200 it writes the user marker,
        /// and on a refusal body it reports under the current App.Admin; other outcomes change
        /// nothing and show nothing.
        /// </summary>
        public static void Register(string userName)
        {
            if (!IsOnline())
            {
                Autodesk.Revit.UI.TaskDialog.Show
                    (
                    base64.Strings.RegisterOfflineTitle(),
                    base64.Strings.RegisterOfflineText()
                    );
            }
            else
            {
                string uri = Uri.EscapeUriString(base64.Strings.RegisterUrl());
                JObject json = new JObject();
                json[base64.Strings.UserNameKey()] = userName;
                json[base64.Strings.VersionKey()] = App.VersionSt;
                var response = RequestWithRetries($"{uri}", json);
                if (response.GetStatus() == HttpStatusCode.OK)
                {
                    System.IO.File.WriteAllText(App.CharmHelperPath, base64.Strings.UserLicenseMarker());
                }
                else if (response.GetBody() == ServerRefusal)
                {
                    // Also reached when every retry failed, because RequestWithRetries then
                    // returns RequestTimeout with ServerRefusal as the body; Report then makes its
                    // own attempts of up to three.
                    Report(App.Admin, base64.Strings.RegisterRejectedMessage(), base64.Strings.RejectedCategory());
                }
            }
        }

        /// <summary>
        /// The branches are checked in order: 404, then 500, then a refusal body. Any other
        /// response is treated as a successful activation.
        /// </summary>
        public static bool ActivateLicense(bool flag, string userName, string kind, string info, int count)
        {
            if (!IsOnline())
            {
                Autodesk.Revit.UI.TaskDialog.Show
                    (
                    base64.Strings.ActivateOfflineTitle(),
                    base64.Strings.OfflineText()
                    );
                return false;
            }

            string uri = Uri.EscapeUriString(base64.Strings.LicenseUrl());
            JObject json = new JObject();
            json[base64.Strings.UserNameKey()] = userName;
            json[base64.Strings.KindKey()] = kind;
            json[base64.Strings.FlagKey()] = flag.ToString();
            // info is sent as URL-safe Base64 through DigitsEncode, while flag goes as
            // bool.ToString(), that is "True" or "False".
            json[base64.Strings.ActivateInfoKey()] = DigitsEncode(info);
            json[base64.Strings.CountKey()] = count.ToString();
            json[base64.Strings.VersionKey()] = App.VersionSt;
            var response = RequestWithRetries($"{uri}", json);
            if (response.GetStatus() == HttpStatusCode.NotFound)
            {
                System.Windows.MessageBox.Show(base64.Strings.NotFoundText());
                return false;
            }
            else if (response.GetStatus() == HttpStatusCode.InternalServerError)
            {
                System.Windows.MessageBox.Show(base64.Strings.ServerErrorText());
                return false;
            }
            else if (response.GetBody() == ServerRefusal)
            {
                // Reports under App.Admin as it stands before this call, since the admin is
                // replaced only on success.
                Report(App.Admin, base64.Strings.ActivateRejectedMessage(), base64.Strings.RejectedCategory());
                return false;
            }
            else
            {
                // The in-memory state is set before the marker is written, so if the file write
                // throws, App.IsLicenseCorrect and App.Admin are already updated when the
                // exception propagates.
                App.IsLicenseCorrect = true;
                App.Admin = userName;
                MarkLicensed();
                return true;
            }
        }

        /// <summary>
        /// Records a single usage item. It returns true only on HTTP 200; otherwise it shows a
        /// message for 404 or 500, or reports a refusal, and then returns false.
        /// </summary>
        public static bool RegisterUsage(string userName, int count, string info)
        {
            if (!IsOnline())
            {
                Autodesk.Revit.UI.TaskDialog.Show(base64.Strings.UsageOfflineTitle(), base64.Strings.OfflineText());
            }
            string uri = Uri.EscapeUriString(base64.Strings.LicenseUrl());
            JObject json = new JObject();
            json[base64.Strings.UserNameKey()] = userName;
            json[base64.Strings.KindKey()] = base64.Strings.UsageKind();
            json[base64.Strings.FlagKey()] = base64.Strings.UsageFlag();
            json[base64.Strings.CountKey()] = count.ToString();
            json[base64.Strings.UsageInfoKey()] = DigitsEncode(info);
            json[base64.Strings.VersionKey()] = App.VersionSt;
            // After three failed attempts the status is RequestTimeout and the body is
            // ServerRefusal, so a total failure ends in the Report branch.
            var response = RequestWithRetries($"{uri}", json);
            if (response.GetStatus() == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                if (response.GetStatus() == HttpStatusCode.NotFound)
                {
                    System.Windows.MessageBox.Show(base64.Strings.NotFoundText());
                }
                else if (response.GetStatus() == HttpStatusCode.InternalServerError)
                {
                    System.Windows.MessageBox.Show(base64.Strings.ServerErrorText());
                }
                else if (response.GetBody() == ServerRefusal)
                {
                    Report(App.Admin, base64.Strings.UsageRejectedMessage(), base64.Strings.RejectedCategory());
                }
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as the single-item overload, but sends a different kind and five
        /// info values, each encoded separately with DigitsEncode.
        /// </summary>
        public static bool RegisterUsage(string userName, int count, string info1, string info2, string info3, string info4, string info5)
        {
            if (!IsOnline())
            {
                Autodesk.Revit.UI.TaskDialog.Show(base64.Strings.UsageOfflineTitle(), base64.Strings.OfflineText());
            }
            string uri = Uri.EscapeUriString(base64.Strings.LicenseUrl());
            JObject json = new JObject();
            json[base64.Strings.UserNameKey()] = userName;
            json[base64.Strings.KindKey()] = base64.Strings.DetailedUsageKind();
            json[base64.Strings.FlagKey()] = base64.Strings.UsageFlag();
            json[base64.Strings.CountKey()] = count.ToString();
            json[base64.Strings.UsageInfo1Key()] = DigitsEncode(info1);
            json[base64.Strings.UsageInfo2Key()] = DigitsEncode(info2);
            json[base64.Strings.UsageInfo3Key()] = DigitsEncode(info3);
            json[base64.Strings.UsageInfo4Key()] = DigitsEncode(info4);
            json[base64.Strings.UsageInfo5Key()] = DigitsEncode(info5);
            json[base64.Strings.VersionKey()] = App.VersionSt;
            var response = RequestWithRetries($"{uri}", json);
            if (response.GetStatus() == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                if (response.GetStatus() == HttpStatusCode.NotFound)
                {
                    System.Windows.MessageBox.Show(base64.Strings.NotFoundText());
                }
                else if (response.GetStatus() == HttpStatusCode.InternalServerError)
                {
                    System.Windows.MessageBox.Show(base64.Strings.ServerErrorText());
                }
                else if (response.GetBody() == ServerRefusal)
                {
                    Report(App.Admin, base64.Strings.DetailedUsageRejectedMessage(), base64.Strings.RejectedCategory());
                }
                return false;
            }
        }

        /// <summary>
        /// Sends message and category under userName and discards the response. Because it goes
        /// through RequestWithRetries, it can block the calling thread for up to three attempts
        /// plus 6 seconds of back-off sleeps.
        /// </summary>
        public static void Report(string userName, string message, string category)
        {
            string uri = Uri.EscapeUriString(base64.Strings.ReportUrl());
            JObject json = new JObject();
            json[base64.Strings.UserNameKey()] = userName;
            json[base64.Strings.MessageKey()] = message;
            json[base64.Strings.CategoryKey()] = category;
            RequestWithRetries($"{uri}", json);
        }

        public static string GetDomainName()
        {
            // Starts blank. The result then comes from one of three sources: the Active Directory
            // computer domain, the WMI property, or Environment.UserDomainName.
            string domain = base64.Strings.Blank();
            try
            {
                // Domain.GetComputerDomain throws when the machine is not joined to a domain,
                // which sends control to the WMI fallback below.
                domain = Domain.GetComputerDomain().Name;
            }
            catch (Exception)
            {
                // Если не состоит в домене, то выполняет данный пример кода:
                var searcher = new ManagementObject(string.Format(base64.Strings.ComputerSystemPath(), Environment.MachineName));
                // Errors from the WMI query itself are not caught here and propagate to the
                // caller.
                object propValue = searcher[base64.Strings.DomainProperty()];
                if (propValue == null)
                    domain = Environment.UserDomainName;
                else
                    domain = propValue.ToString();
            }
            return domain;
        }

        /// <summary>
        /// Strips matches of CleanPattern first, then keeps only ASCII digits and characters in the
        /// ordinal range 'A' to 'z'. The loop drops any spaces, hyphens or non-ASCII letters such
        /// as 'é' that the pattern leaves.
        /// </summary>
        public static string CleanName(string text)
        {
            text = System.Text.RegularExpressions.Regex.Replace(text, base64.Strings.CleanPattern(), base64.Strings.Blank());
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if ((text[i] >= '0' && text[i] <= '9') || (text[i] >= 'A' && text[i] <= 'z'))
                {
                    sb.Append(text[i]);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Tries four probe URLs in order and returns true as soon as one opens; the opened stream
        /// is disposed at once without being read. It returns false only when all four throw, so a
        /// fully offline check waits on four failed connections.
        /// </summary>
        public static bool IsOnline()
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead(base64.Strings.ProbeUrl1()))
                    return true;
            }
            catch
            {
                try
                {
                    using (var client = new WebClient())
                    using (client.OpenRead(base64.Strings.ProbeUrl2()))
                        return true;
                }
                catch
                {
                    try
                    {
                        using (var client = new WebClient())
                        using (client.OpenRead(base64.Strings.ProbeUrl3()))
                            return true;
                    }
                    catch
                    {
                        try
                        {
                            using (var client = new WebClient())
                            using (client.OpenRead(base64.Strings.ProbeUrl4()))
                                return true;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                }
            }
        }

        public static string GetAssemblyDirectory()
        {
            // CodeBase is a file URI rather than a plain path, so it is parsed with UriBuilder and
            // unescaped before Path.GetDirectoryName strips the file name.
            string path = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(path);
            string decodedCurDirPath = Uri.UnescapeDataString(uri.Path); // to deal with space
            return Path.GetDirectoryName(decodedCurDirPath);
        }

        /// <summary>
        /// Inserts a space before an uppercase letter whose preceding character is neither a space
        /// nor uppercase, so runs of capitals stay together. "ModelBrowserTool" becomes "Model
        /// Browser Tool", "HTMLParser" is unchanged and "myID" becomes "my ID". Null, empty or
        /// whitespace-only input returns an empty string.
        /// </summary>
        public static string ConvertBigCaps(string s, bool digits)
        {
            if (string.IsNullOrWhiteSpace(s)) return string.Empty;

            StringBuilder sb = new StringBuilder(s.Length * 2);
            // The first character is copied as is, since it has no predecessor to test.
            sb.Append(s[0]);

            for (int i = 1; i < s.Length; i++)
            {
                if (char.IsUpper(s[i]))
                    if (s[i - 1] != ' ' && !char.IsUpper(s[i - 1]))
                        sb.Append(' ');
                sb.Append(s[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Padding character that DigitsEncode trims from the end of its output.
        /// </summary>
        private static readonly char[] paddingGone =
{
        '='
    };

        #region Request helper

        /// <summary>
        /// Sends body as the request content and retries up to three times, sleeping 1, then 2,
        /// then 3 seconds after each failed attempt. Any exception, from creating the request
        /// through reading the response, counts as a failed attempt. The first successful response
        /// is returned at once with its status and full body.
        /// </summary>
        public static ServerResponse RequestWithRetries(string url, object body = null)
        {
            // These ServicePointManager settings are process-wide, so every later HttpWebRequest
            // in the process also uses TLS 1.2 only.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Fallback values returned when all three attempts fail: ServerRefusal as the body and
            // RequestTimeout as the status.
            string response = ServerRefusal;
            HttpStatusCode statusCode = HttpStatusCode.RequestTimeout;
            int attempts = 0;

            while (attempts < 3)
            {
                try
                {
                    attempts++;

                    HttpWebRequest constructor = WebRequest.Create(url) as HttpWebRequest;
                    constructor.ContentType = base64.Strings.JsonContentType();
                    constructor.Method = base64.Strings.RequestMethod();

                    if (body != null)
                    {
                        using (var sw = new StreamWriter(constructor.GetRequestStream()))
                        {
                            // StreamWriter.Write(object) writes body.ToString(). For a JObject
                            // that is its JSON text; any other object is sent as whatever its
                            // ToString returns.
                            sw.Write(body);
                            sw.Flush();
                        }
                    }

                    using (HttpWebResponse asResponse = constructor.GetResponse() as HttpWebResponse)
                    {
                        statusCode = asResponse.StatusCode;
                        StreamReader sr = new StreamReader(asResponse.GetResponseStream());
                        response = sr.ReadToEnd();
                        return new ServerResponse(response, statusCode);
                    }
                }
                catch (Exception)
                {
                    // The back-off grows with the attempt count, and the sleep also runs after the
                    // last failure, before the fallback is returned.
                    Thread.Sleep(TimeSpan.FromSeconds(attempts));
                }
            }

            return new ServerResponse(response, statusCode);
        }

        #endregion Request helper

        #region helpers

        /// <summary>
        /// Produces URL-safe Base64 without padding. The UTF-8 bytes are Base64-encoded, trailing
        /// '=' is removed, '+' becomes '-' and '/' becomes '_'. For example, "ab" encodes to "YWI="
        /// and is sent as "YWI".
        /// </summary>
        public static string DigitsEncode(string what)
        {
            var bytez = Encoding.UTF8.GetBytes(what);
            return Convert.ToBase64String(bytez).TrimEnd(paddingGone).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Reverses DigitsEncode: it restores '+' and '/', then appends padding chosen by the
        /// length remainder. "YWI" (length 3, remainder 3) gets the PadForThree suffix; remainders
        /// 0 and 1 add nothing. Convert.FromBase64String throws FormatException on input it cannot
        /// decode.
        /// </summary>
        public static string DigitsDecode(string what)
        {
            string incomplete64 = what.Replace('_', '/').Replace('-', '+');
            switch (what.Length % 4)
            {
                case 2: incomplete64 += base64.Strings.PadForTwo(); break;
                case 3: incomplete64 += base64.Strings.PadForThree(); break;
            }
            var bytez = Convert.FromBase64String(incomplete64);
            return Encoding.UTF8.GetString(bytez);
        }

        /// <summary>
        /// Asks the server for the latest release tag and returns it only when it is newer than the
        /// executing assembly's version. It returns null when offline, when the body does not match
        /// VersionPattern, or when the tag is not newer.
        /// </summary>
        public static string CheckVersion()
        {
            if (!IsOnline()) return null;
            string uri = Uri.EscapeUriString(base64.Strings.VersionUrl());
            JObject json = new JObject();
            json[base64.Strings.AccountKey()] = App.SERVICE_ACCOUNT;
            var response = RequestWithRetries($"{uri}", json);
            string tag = response.GetBody();
            Regex regex = new Regex(base64.Strings.VersionPattern());
            if (!regex.IsMatch(tag))
                return null;
            tag = tag.Replace(base64.Strings.VersionPrefix(), base64.Strings.Blank());
            // Version's constructor throws on text it cannot parse, so the tag must still be a
            // dotted number after the prefix is removed.
            Version newVersion = new Version(tag);
            Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // Version compares component by component, numerically, so 1.2.10 is newer than 1.2.9.
            // A missing component counts as lower than zero, so 1.2 is older than 1.2.0.0.
            if (newVersion > currentVersion)
                return newVersion.ToString();
            return null;
        }


        /// <summary>
        /// Appends one line per call; File.AppendAllText creates the file if it is missing, but not
        /// its directory.
        /// </summary>
        public static void Log(string message)
        {
            File.AppendAllText(App.logLocalData, message + Environment.NewLine);
        }


        /// <summary>
        /// With UseShellExecute the path is opened by the shell's default handler, so a folder
        /// opens in Explorer and a file opens in its associated application.
        /// </summary>
        public static void LaunchLogLocation(string logPath)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = logPath,
                UseShellExecute = true,
            };
            Process.Start(startInfo);
        }

        #endregion helpers

    }
}
