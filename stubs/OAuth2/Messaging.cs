// Stand-in for the DotNetOpenAuth.Messaging package part, which no registry here serves: the redirect a
// WebServerClient prepares and the exception a failed OAuth exchange throws.
using System;
using System.Web;

namespace DotNetOpenAuth.Messaging
{
    /// <summary>
    /// A response that redirects the browser.
    /// </summary>
    public class OutgoingWebResponse
    {
        public OutgoingWebResponse(string location)
        {
            Location = location;
        }

        /// <summary>
        /// Where the browser is sent.
        /// </summary>
        public string Location { get; private set; }

        /// <summary>
        /// Writes a 302 redirect to Location into the response.
        /// </summary>
        public void Send(HttpContextBase context)
        {
            context.Response.Clear();
            context.Response.StatusCode = 302;
            context.Response.RedirectLocation = Location;
        }
    }

    /// <summary>
    /// An OAuth message exchange failed.
    /// </summary>
    public class ProtocolException : Exception
    {
        public ProtocolException(string message) : base(message)
        {
        }

        public ProtocolException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
