// Stand-in servers for services that can't be had on this machine: the identity provider (a
// sign-in and directory service, on 127.0.0.1:8091), the Azure AD directory (127.0.0.1:8092) and the
// sites' server (127.0.0.1:8093), which the site asks to reload its system settings.
// They keep their data in memory and answer only the calls the site makes.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace StandIns
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Serve("http://127.0.0.1:8091/", new IdentityProvider().Handle);
            Serve("http://127.0.0.1:8092/", new AzureDirectory().Handle);
            Serve("http://127.0.0.1:8093/", SitesServer);
            Console.WriteLine("Stand-ins listening on 8091, 8092 and 8093");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Counts the reload requests; GET answers the count, so a test can see one arrive.
        /// </summary>
        private static void SitesServer(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath != "/api/refresh-system-settings")
            {
                Write(context, 404, "text/plain", "Not found");
                return;
            }
            if (context.Request.HttpMethod == "POST")
            {
                Body(context);
                Interlocked.Increment(ref _refreshes);
            }
            Write(context, 200, "application/json", "{\"Status\":true,\"Refreshes\":" + _refreshes + "}");
        }

        private static int _refreshes;

        private static void Serve(string prefix, Action<HttpListenerContext> handle)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            handle(context);
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine(ex);
                            Write(context, 500, "text/plain", ex.Message);
                        }
                    });
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Writes the answer and closes the response.
        /// </summary>
        public static void Write(HttpListenerContext context, int status, string contentType, string body)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType + "; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        /// <summary>
        /// The request body as text.
        /// </summary>
        public static string Body(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
