// Stand-in servers for services that can't be had on this machine: the identity provider (a
// sign-in and directory service, on 127.0.0.1:8091) and the Azure AD directory (127.0.0.1:8092).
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
            Console.WriteLine("Stand-ins listening on 8091 and 8092");
            Thread.Sleep(Timeout.Infinite);
        }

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
