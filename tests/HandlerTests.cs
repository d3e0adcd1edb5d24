/*
 * Drives TelteZaHandler through a hand-built HttpContext whose response writes into a
 * StringWriter, so each call returns exactly the text the handler wrote for one query string.
 */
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
            // The query string is the whole input: method picks the job, and the other parameters
            // are matched to its arguments by name.
            new TelteZaHandler().ProcessRequest(new HttpContext(new HttpRequest("TelteZa.ashx", "http://127.0.0.1/TelteZa.ashx", lcQuery), new HttpResponse(loWriter)));
            return loWriter.ToString();
        }

        [Fact]
        public void HandlerCallsTheNamedJobWithItsParameters()
        {
            // Three failures, a missing data file, an unknown method and a value that does not
            // convert to the parameter's type, are each answered as 01 text rather than thrown.
            Assert.Equal("01~App Data File Missing ...", Call("method=CheckSingleLogin"));
            Assert.Equal("01~Unknown method : NoSuchJob", Call("method=NoSuchJob"));
            Assert.StartsWith("01~Parameter lnAngleselection : value 'abc' does not convert", Call("method=getClientSpanMargin&lnAngleselection=abc"));
        }

        [Fact]
        public void HandlerLeavesNoConnectionOpen()
        {
            // LoginTests.InsertRows sets up the firm 5 login rows that CheckAccess reads.
            LoginTests.InsertRows();
            const string lcConnected = "select variable_value from information_schema.global_status where variable_name = 'THREADS_CONNECTED'";
            // This is the server-wide count of connected threads, and it comes back as a string.
            int lnBefore = int.Parse((string)Db.Scalar("ldbo", lcConnected));
            Assert.StartsWith("99|TelteZa Five~TZ5~2526||T501|", Call("method=CheckAccess&lcSoftware=LD&lcUserId=C501&lcPassword=Pass%40501&lcConnectTo=127.0.0.1:3306/ldbo"
                + "&lnFirmNumber=5&lnDpid=0&lcFirmNumber=5&p_SQL=5%7CC501%7CPass%40501%7C127.0.0.1:3306/ldbo%7C2526%7C&isFingerPrint=false"));
            // Connections that earlier tests closed may still be counted before, never one more after.
            Assert.InRange(int.Parse((string)Db.Scalar("ldbo", lcConnected)), 0, lnBefore);
        }
    }
}
