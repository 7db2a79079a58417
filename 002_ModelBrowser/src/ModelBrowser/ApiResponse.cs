/*
 * Holds the body text and HTTP status code of one response, both set by the constructor and
 * readable or replaceable through the get and set methods with no checks.
 */
using System.Net;

namespace ModelBrowser
{
    internal class ApiResponse
    {
        private string content;
        private HttpStatusCode statusCode;

        public string GetContent() => content;

        public void SetContent(string value) => content = value;

        public HttpStatusCode GetStatusCode() => statusCode;

        public void SetStatusCode(HttpStatusCode value) => statusCode = value;

        public ApiResponse(string content, HttpStatusCode statusCode)
        {
            this.SetContent(content);
            this.SetStatusCode(statusCode);
        }
    }
}
