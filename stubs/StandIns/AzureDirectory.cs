// Stand-in for the Azure AD directory (token endpoint and graph calls), which can't be had here.
using System.Net;

namespace StandIns
{
    public class AzureDirectory
    {
        public void Handle(HttpListenerContext context)
        {
            Program.Write(context, 404, "text/plain", "Not found");
        }
    }
}
