using System.Net;

namespace ModelBrowser
{
    /// <summary>
    /// Holds the body text and HTTP status of one web call. Neither value is validated.
    /// </summary>
    internal class ApiResponse
    {
        private string content;
        private HttpStatusCode statusCode;

        public string GetContent() => content;

        public void SetContent(string d) => content = d;

        public HttpStatusCode GetStatusCode() => statusCode;

        public void SetStatusCode(HttpStatusCode d) => statusCode = d;

        public ApiResponse(string d, HttpStatusCode e)
        {
            this.SetContent(d);
            this.SetStatusCode(e);
        }
    }
}
