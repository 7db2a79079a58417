/*
 * Pairs a response body with its HTTP status, as built by Utils.RequestWithRetries, so callers can
 * branch on either one.
 */
using System.Net;


namespace ModelBrowser.Components
{
    class RetriedResponse
    {
        public string StringResponse { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public RetriedResponse(string response, HttpStatusCode code)
        {
            StringResponse = response;
            StatusCode = code;
        }
    }
}
