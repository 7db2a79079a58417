/*
 * Checks the helpers used by the licence requests, the tree node names and the version check. The
 * request tests start a local HttpListener on a free loopback port that answers with a chosen
 * status and body and records every path it sees, so the tests can count how many requests
 * RequestWithRetries sends. When no listener is started, the same call is expected to report a
 * connection failure instead.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ModelBrowser.Components;
using Xunit;

namespace ModelBrowser.Tests
{
    /// <summary>The licence requests' encoding and retry, the node names and the Revit year.</summary>
    public class UtilsTests
    {
        /// <summary>
        /// Standard Base64 would give "YQ==" and "YWI="; the expected values drop the padding, and
        /// in the third row '_' stands where standard Base64 gives '/'.
        /// </summary>
        [Theory]
        [InlineData("a", "YQ")]
        [InlineData("ab", "YWI")]
        [InlineData("ÿ?>", "w78_Pg")]
        public void Base64EncodeDropsPaddingAndIsUrlSafe_AndDecodeRestoresIt(string plain, string encoded)
        {
            Assert.Equal(encoded, Utils.Base64Encode(plain));
            Assert.Equal(plain, Utils.Base64Decode(encoded));
        }

        [Fact]
        public void CleanStringKeepsOnlyLettersAndDigits()
        {
            // The spaces, parentheses, tab and hyphen are all expected to be removed.
            Assert.Equal("IntelRCorei73770", Utils.CleanString(" Intel(R) Core\ti7-3770 "));
        }

        [Theory]
        [InlineData("FloorPlan", "Floor Plan")]
        [InlineData("Legend", "Legend")]
        [InlineData("Detail View", "Detail View")]
        [InlineData("", "")]
        [InlineData(null, "")]
        public void AddSpacesToSentenceSplitsWordsAtCapitals(string text, string expected)
        {
            // A null or empty input is expected to give an empty string, and text that already has
            // spaces is left unchanged.
            Assert.Equal(expected, Utils.AddSpacesToSentence(text, true));
        }

        [Fact]
        public void IntendedRevitVersionIsTheConfiguredYear()
        {
            Assert.Equal("2021", Utils.GetIntendedRevitVersion());
        }

        [Theory]
        [InlineData(HttpStatusCode.OK, "VALID TRIAL")]
        [InlineData(HttpStatusCode.NotFound, "LICENSE KEY NOT FOUND")]
        public void RequestWithRetriesHandsOnTheAnswerAndItsStatusAtOnce(HttpStatusCode status, string body)
        {
            // The port comes from FreePort; the background loop answers each request with the
            // test's status and body and records its path and query.
            string prefix = "http://127.0.0.1:" + FreePort() + "/";
            var requests = new List<string>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context = listener.GetContext();
                        requests.Add(context.Request.Url.PathAndQuery);
                        context.Response.StatusCode = (int)status;
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(body);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });

                RetriedResponse result = Utils.RequestWithRetries(prefix + "ipn/lic_check.php?subscr_id=KEY");

                Assert.Equal(body, result.StringResponse);
                Assert.Equal(status, result.StatusCode);
                // Exactly one recorded request, for the 404 row as for the 200 row, shows that an
                // answer is returned at once without a retry.
                Assert.Equal(new[] { "/ipn/lic_check.php?subscr_id=KEY" }, requests);
            }
        }

        [Fact]
        public void RequestWithRetriesGivesConnectionFailedWhenNothingAnswers()
        {
            // Nothing listens on this port, so the connection fails; errorStr and RequestTimeout
            // are the expected result.
            RetriedResponse result = Utils.RequestWithRetries("http://127.0.0.1:" + FreePort() + "/ipn/lic_check.php");

            Assert.Equal(Utils.errorStr, result.StringResponse);
            Assert.Equal(HttpStatusCode.RequestTimeout, result.StatusCode);
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the operating system pick an unused loopback port; the probe
            // is stopped again so the port can be handed on.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
