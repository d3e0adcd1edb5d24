using System.IO;
using System.Web;
using Xunit;

namespace TelteZa.Tests
{
    public class HandlerTests
    {
        private static string Call(string lcQuery)
        {
            var loWriter = new StringWriter();
            new TelteZaHandler().ProcessRequest(new HttpContext(new HttpRequest("TelteZa.ashx", "http://127.0.0.1/TelteZa.ashx", lcQuery), new HttpResponse(loWriter)));
            return loWriter.ToString();
        }

        [Fact]
        public void HandlerCallsTheNamedJobWithItsParameters()
        {
            Assert.Equal("01~App Data File Missing ...", Call("method=CheckSingleLogin"));
            Assert.Equal("01~Unknown method : NoSuchJob", Call("method=NoSuchJob"));
            Assert.StartsWith("01~Parameter lnAngleselection : value 'abc' does not convert", Call("method=getClientSpanMargin&lnAngleselection=abc"));
        }
    }
}
