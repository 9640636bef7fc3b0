using System.Net;
using Xunit;

namespace Syncfusion.TenantManagement.Tests
{
    public class BundlesTests
    {
        [Fact]
        public void ABundlePathAnswersItsExistingFilesInOrder()
        {
            var answer = Site.Get(Site.Client(), "/bundles/styles/homepage");
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.Equal("text/css", answer.Content.Headers.ContentType.MediaType);
            Assert.Equal("body { font-family: Roboto, Arial, sans-serif; }\n\ntable { border-collapse: collapse; }\n\n", answer.Text());
        }
    }
}
