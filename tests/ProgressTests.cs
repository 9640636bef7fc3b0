/*
 * Checks the progress messages stored under the "progress" key of the setup answers. Each is a
 * sendMessage call whose second argument climbs 20, 55 and 100, and the first message names the
 * catalog database step.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Syncfusion.TenantManagement.Tests
{
    public class ProgressTests
    {
        [Fact]
        public void SetupSendsItsProgressToTheStartupPagesGroup()
        {
            var messages = (JArray)Site.SetupAnswers["progress"];
            Assert.Equal(new[] { 20, 55, 100 }, messages.Select(m => (int)m["args"][1]));
            Assert.All(messages, m => Assert.Equal("sendMessage", (string)m["method"]));
            Assert.Equal("Initializing catalog database...", (string)messages[0]["args"][0]);
        }
    }
}
