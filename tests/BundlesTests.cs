/*
 * Requests bundle URLs from the site and checks which files each bundle joins and in what order.
 */
using System;
using System.IO;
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
            // Each file's text is followed by a blank line, so two files give two double newlines.
            Assert.Equal("body { font-family: Roboto, Arial, sans-serif; }\n\ntable { border-collapse: collapse; }\n\n", answer.Text());
        }

        [Fact]
        public void TheGroupsStyleBundleTakesNoScriptFiles()
        {
            // Puts a script file in the folder the script bundle reads. The test can then see it
            // in one bundle and not in the other.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/scripts/essentialjs");
            var file = Path.Combine(folder, "ej.dialog.min.js");
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, "var dialog;");
            try
            {
                Assert.Contains("var dialog;", Site.Get(Site.Client(), "/scripts/groups").Text());
                Assert.DoesNotContain("var dialog;", Site.Get(Site.Client(), "/styles/groups").Text());
            }
            finally
            {
                // Deleting the scripts folder too assumes it held nothing else, since
                // Directory.Delete throws on a folder that is not empty.
                File.Delete(file);
                Directory.Delete(folder);
                Directory.Delete(Path.GetDirectoryName(folder));
            }
        }
    }
}
