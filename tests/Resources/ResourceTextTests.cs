using Ralsanex.TestFlowNGMobile.MobileResources;
using Xunit;

namespace TestFlowMobile.Tests.Resources
{
    public class ResourceTextTests
    {
        [Fact]
        public void DesignerPropertyReadsItsTextFromTheEmbeddedResx()
        {
            Assert.Equal("Add file attachment", ResourceTestFlowMobile.ADD_FILE_ATTACHMENT_TITLE);
        }
    }
}
