using Xunit;

namespace LabelCreator.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void SetTextGivesCamelCaseResultAndLabelLine()
        {
            var printed = HostSession.Run("SetText {\"Id\":\"text\",\"Text\":\"Customer name\"}", "GetState {}");
            var state = Assert.Single(printed.Lines("GetState -> "));
            Assert.Contains("\"Id\":\"result\",\"Callback\":\"function \\u003cCallback\\u003eb__0\",\"ControlText\":\"CustomerName\"", state);
            Assert.Contains("CustomerName=Customer name", state);
        }
    }
}
