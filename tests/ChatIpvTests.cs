/*
 * Covers the client-facing jobs of firm 8 on the ldbo database: offer-for-buy instructions, chat
 * tokens and messages with attachments, base64 uploads, and in-person verification saving, status
 * and OTP. Each test deletes its own client's rows first so it can run again, and each uses its
 * own client code so tests never touch each other's rows. Answers are tilde-separated strings
 * starting 99 on success and 01 on failure, with JSON arrays after 99~ where rows come back.
 * Attachments go in as base64 and are checked both as files on disk and as byte blobs in the
 * tables. The OTP test also starts a one-shot HTTP listener and an SMTP listener to catch what the
 * job sends out.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace TelteZa.Tests
{
    /// <summary>
    /// Offer for buy, chat, uploads and in-person verification (firm 8, clients C8xx).
    /// </summary>
    public class ChatIpvTests
    {
        /// <summary>
        /// Firm, Year and Branch are passed as strings to every job here, and Data names the LD
        /// database they connect to.
        /// </summary>
        private const string Firm = "8", Year = "2425", Branch = "HO", Data = "127.0.0.1:3306/ldbo";
        private static readonly string Download = Db.Download;

        /// <summary>
        /// Base64 of the ASCII bytes, the form in which the jobs take file content.
        /// </summary>
        private static string B64(string lcText) => Convert.ToBase64String(Encoding.ASCII.GetBytes(lcText));

        // An attachment as real files hold it: bytes 00, 5C (backslash), 27 (quote) and FF among the text.
        private static byte[] Binary(string lcText) => Encoding.ASCII.GetBytes(lcText + "\0\\'").Concat(new byte[] { 0xFF }).ToArray();

        [Fact]
        public void SetOfferForBuyIsShownByGet()
        {
            Db.Exec("ldbo", "delete from offerforbuymarketinstruction where cclientcode = 'C801'");
            // The last argument is one tilde-separated offer row; the getter then reads it back by
            // client, scrip, date and offer type.
            Assert.Equal("99~Record Saved Successfully", new TelteZaClass().setOfferForBuyMktInst(Firm, "C801", "15/01/2025", "Offer", Data, Year, Branch,
                "C801~INFY~CDSL~12034500~INE009A01021~INFOSYS LTD~HO~100~40~0~P"));
            string lcAnswer = new TelteZaClass().getOfferForBuyMktInst(Firm, "C801", "INFY", "15/01/2025", "Offer", Data, Year, Branch);
            Assert.StartsWith("99~[", lcAnswer);
            Assert.Contains("\"CSCRIPNAME\":\"INFOSYS LTD\"", lcAnswer);
            // 40 is the ninth field of the saved row, the requested quantity, and it is expected
            // as a JSON number rather than a quoted string.
            Assert.Contains("\"NREQUESTEDQTY\":40", lcAnswer);
        }

        // 24 clients save at once: each one's own offer is saved.
        [Fact]
        public void SetOfferForBuyByClientsAtOnceSavesEachOwnOffer()
        {
            // Range(811, 24) yields 811 through 834, so the clients are C811 to C834.
            string[] laClients = Enumerable.Range(811, 24).Select(lnCode => "C" + lnCode).ToArray();
            Db.Exec("ldbo", "delete from offerforbuymarketinstruction where cclientcode in ('" + string.Join("','", laClients) + "')");
            string[] laAnswers = new string[laClients.Length];
            // Each thread writes only its own slot of laAnswers, chosen by index i, so no lock is
            // needed. The scrip code is S plus the client code, so a row saved under the wrong
            // client shows up in the check below.
            var laThreads = laClients.Select((lcClient, i) => new System.Threading.Thread(() => laAnswers[i] = new TelteZaClass().setOfferForBuyMktInst(Firm, lcClient, "15/01/2025", "Offer", Data,
                Year, Branch, lcClient + "~S" + lcClient + "~CDSL~12034500~INE009A01021~Scrip " + lcClient + "~HO~100~40~0~P"))).ToList();
            laThreads.ForEach(loThread => loThread.Start());
            // All threads are joined before any assertion reads laAnswers.
            laThreads.ForEach(loThread => loThread.Join());
            Assert.All(laAnswers, lcAnswer => Assert.Equal("99~Record Saved Successfully", lcAnswer));
            foreach (string lcClient in laClients)
            {
                // group_concat joins every scrip code stored for the client, so a duplicate or a
                // foreign row would make the result differ from the single expected code.
                Assert.Equal("S" + lcClient, Db.Scalar("ldbo", "select group_concat(cscripcode) from offerforbuymarketinstruction where cclientcode = '" + lcClient + "'"));
            }
        }

        [Fact]
        public void ChatTokenMessagesDetailsAndClose()
        {
            Db.Exec("ldbo", "delete from tblclientrequestdetails where cfirmnumber = '8' and cclientcode = 'C802'");
            // The token answer is 99~ followed by digits; Substring(3) drops the three-character
            // prefix to leave the number.
            string lcToken = new TelteZaClass().generateChatToken("C802", Firm, Year, Branch, Data);
            Assert.Matches(@"^99~\d+$", lcToken);
            long lnToken = long.Parse(lcToken.Substring(3));

            // Both messages hang off the same parent token, and only the second attachment carries
            // the awkward bytes.
            Assert.Equal("99~", new TelteZaClass().SendChatMessage("C802", Firm, lnToken, "9800000802", "12345", "Margin query", "c802a.txt", B64("first file"), "Client", Year, Branch, Data));
            Assert.Equal("99~", new TelteZaClass().SendChatMessage("C802", Firm, lnToken, "9800000802", "12345", "More detail", "c802b.txt", Convert.ToBase64String(Binary("second file")), "Client", Year, Branch, Data));
            // The first attachment is also written under Db.Download by the name it was sent with.
            Assert.Equal("first file", File.ReadAllText(Path.Combine(Download, "c802a.txt")));
            // Both messages must have stored an attachment blob under the parent token.
            Assert.Equal(2m, Convert.ToDecimal(Db.Scalar("ldbo", "select count(*) from tblclientrequestdetails where cclientcode = 'C802' and nparenttokennumber = " + lnToken + " and psenderimage is not null")));
            // The byte-for-byte comparison proves that the zero, backslash, quote and 0xFF bytes
            // reach the column unchanged.
            Assert.Equal(Binary("second file"), (byte[])Db.Scalar("ldbo", "select psenderimage from tblclientrequestdetails where cclientcode = 'C802' and csendermessage = 'More detail'"));

            // Summary mode with token 0 lists the client's tokens with their opening message only,
            // so the second message must not appear.
            string lcSummary = new TelteZaClass().getChatDetails("C802", 0, "Summary", Firm, Year, Branch, Data);
            Assert.StartsWith("99~[", lcSummary);
            Assert.Contains("\"NTOKENNUMBER\":" + lnToken, lcSummary);
            Assert.Contains("Margin query", lcSummary);
            Assert.DoesNotContain("More detail", lcSummary);

            // A longer file left under the same name is replaced whole.
            string lcChatFiles = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChatFiles")).FullName;
            File.WriteAllText(Path.Combine(lcChatFiles, "c802b.txt"), "an older and longer attachment");
            // Detail mode for one token lists its messages without the blob column and writes each
            // attachment into ChatFiles under its own name.
            string lcDetail = new TelteZaClass().getChatDetails("C802", lnToken, "Detail", Firm, Year, Branch, Data);
            Assert.StartsWith("99~[", lcDetail);
            Assert.Contains("More detail", lcDetail);
            Assert.DoesNotContain("PSENDERIMAGE", lcDetail);
            // Equal bytes also mean equal length: writing over the longer file without truncating
            // it would leave its tail after the new bytes.
            Assert.Equal(Binary("second file"), File.ReadAllBytes(Path.Combine(lcChatFiles, "c802b.txt")));

            // Closing sets the token's status column to CLOSED.
            Assert.Equal("99~", new TelteZaClass().ChatCloseStatus("C802", lnToken, Firm, Year, Branch, Data));
            Assert.Equal("CLOSED", Db.Scalar("ldbo", "select cstatus from tblclientrequestdetails where cclientcode = 'C802' and ntokennumber = " + lnToken));
        }

        [Fact]
        public void UploadsAreSavedUnderDownloadAndClimbingIsRefused()
        {
            var loClass = new TelteZaClass();
            // getFileName gives digits that differ on each call, so the uploaded name does not
            // collide with earlier runs.
            string lcName = "C803" + loClass.getFileName() + ".txt";
            // The two upload jobs answer with different success texts, and both decode the base64
            // and write the file under Db.Download.
            Assert.Equal("99~File has been Uploaded", loClass.UploadData(B64("uploaded by C803"), lcName));
            Assert.Equal("uploaded by C803", File.ReadAllText(Path.Combine(Download, lcName)));
            Assert.Equal("99~File has been Upload Successfully", loClass.ConvertBase64toFile(B64("converted for C803"), "c803.txt"));
            Assert.Equal("converted for C803", File.ReadAllText(Path.Combine(Download, "c803.txt")));
            // A name that climbs out with ../ is refused with 01 by both jobs, and no file appears
            // in the base folder.
            Assert.StartsWith("01~Invalid file name", loClass.UploadData(B64("x"), "../c803out.txt"));
            Assert.StartsWith("01~Invalid file name", loClass.ConvertBase64toFile(B64("x"), "../c803out.txt"));
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "c803out.txt")));
        }

        [Fact]
        public void IpvSaveThenStatus()
        {
            Db.Exec("ldbo", "delete from tblipvdetails where cfirmnumber = '8' and cclientcode = 'C804'");
            // After the data string come the mobile, the questions text, the video as base64 with
            // its file name, the document type, and the document as base64 with its file name.
            string lcAnswer = new TelteZaClass().IPVSave("C804", Firm, Year, Branch, Data, "9800000804", "C:\\x|C804", Convert.ToBase64String(Binary("video of C804")), "c804video.mp4", "PAN Card", B64("pan of C804"), "pan.pdf");
            Assert.Equal("99~IPV Request has been register successfully", lcAnswer);
            // The video is written under its own name, while the document is written under its
            // name with the client code in front.
            Assert.Equal(Binary("video of C804"), File.ReadAllBytes(Path.Combine(Download, "c804video.mp4")));
            Assert.Equal("pan of C804", File.ReadAllText(Path.Combine(Download, "C804pan.pdf")));
            Assert.Equal(Binary("video of C804"), (byte[])Db.Scalar("ldbo", "select pvideoclip from tblipvdetails where cfirmnumber = '8' and cclientcode = 'C804'"));
            // The questions text is stored unchanged, backslash and pipe included.
            Assert.Equal("C:\\x|C804", Db.Scalar("ldbo", "select cquestions from tblipvdetails where cfirmnumber = '8' and cclientcode = 'C804'"));
            Assert.Equal("pan of C804", Encoding.ASCII.GetString((byte[])Db.Scalar("ldbo", "select puploadeddoc from tblipvdetails where cfirmnumber = '8' and cclientcode = 'C804'")));
            // The stored file type is the document's extension, dot included.
            Assert.Equal(".pdf", Db.Scalar("ldbo", "select cimagefiletype from tblipvdetails where cfirmnumber = '8' and cclientcode = 'C804'"));

            string lcStatus = new TelteZaClass().IPVStatus("C804", Firm, Year, Branch, Data);
            Assert.StartsWith("99~[", lcStatus);
            Assert.Contains("\"CMOBILE\":\"9800000804\"", lcStatus);
            // A fresh request is expected to report PENDING.
            Assert.Contains("\"CSTATUS\":\"PENDING\"", lcStatus);
        }

        [Fact]
        public async Task IpvOtpGoesBySmsGatewayAndMail()
        {
            // Port 0 lets the system pick a free port. It is read back and written into the
            // provider link so that the job's SMS request reaches this listener.
            var loGateway = new TcpListener(IPAddress.Loopback, 0);
            loGateway.Start();
            try
            {
                int lnPort = ((IPEndPoint)loGateway.LocalEndpoint).Port;
                // These rows give C805 a mobile, an email and an inactive flag. They point firm
                // 8's year 2425 setup at provider 808, whose row holds the link, the caption and
                // value pairs, the sender and the text caption that build the request.
                Db.Exec("ldbo", "delete from tblipvdetails where cfirmnumber = '8' and cclientcode = 'C805';"
                    + "delete from accountaddressdetail where firmnumber = '8' and oowncode = 'C805';"
                    + "delete from clemaildetail where firmnumber = '8' and oowncode = 'C805';"
                    + "delete from cldetail where firmnumber = '8' and oowncode = 'C805';"
                    + "delete from tblsetupparameters where cfirmnumber = '8';"
                    + "delete from tblsmsprovider where nsmsprovider = 808;"
                    + "insert into accountaddressdetail (firmnumber, oowncode, mobile) values ('8', 'C805', '9800000805');"
                    + "insert into clemaildetail (firmnumber, oowncode, email) values ('8', 'C805', 'c805@localhost');"
                    + "insert into cldetail (firmnumber, oowncode, active) values ('8', 'C805', 'N');"
                    + "insert into tblsetupparameters (cfirmnumber, cfayear, nsmsprovider) values ('8', '2425', 808);"
                    + "insert into tblsmsprovider (nsmsprovider, csmsproviderlink, csmsuseridcaption, csmsuserid, csmsuserpwdcaption, csmsuserpwd, cmessagesender, ctextcaption)"
                    + " values (808, 'http://127.0.0.1:" + lnPort + "/sms', 'user', 'firm8', 'pwd', 'secret8', 'TELTZA', 'text')");
                // The listener is served on another task before the job runs, since the job's HTTP
                // request needs an accept on the other side.
                Task<string> loRequest = Task.Run(() => ServeOnce(loGateway));
                // Messages read inside this block hold what the job mailed while the listener was
                // open.
                using (var loSmtp = new SmtpListener())
                {
                    string lcAnswer = new TelteZaClass().IPVOtp("C805", Firm, Year, Branch, Data);
                    // The answer is 99, the OTP digits, a middle field and the mobile number.
                    Assert.Matches(@"^99~\d+~.*~9800000805$", lcAnswer);
                    string lcOtp = lcAnswer.Split('~')[1];
                    // The job also writes an smsaccount file under Db.Download that names the
                    // mobile.
                    Assert.Contains("<MOBILE>9800000805</MOBILE>", File.ReadAllText(Path.Combine(Download, "smsaccount")));
                    string lcRequest = await loRequest;
                    // The query is built from the provider row's captions and values in order
                    // (user, pwd, from, text), and the message text is URL-encoded with %20 for
                    // spaces.
                    Assert.StartsWith("GET /sms?user=firm8&pwd=secret8&from=TELTZA&text=", lcRequest);
                    Assert.Contains("OTP%20" + lcOtp + "%20for%20user%20id%20C805", lcRequest);
                    Assert.Single(loSmtp.Messages);
                    Assert.Contains("c805@localhost", loSmtp.Messages[0]);
                    Assert.Contains("Inperson Verification OTP " + lcOtp + " for user id  C805", loSmtp.Messages[0]);
                }
                // The LD login unreachable for the SMS provider and the mail server down: no OTP went out.
                Assert.StartsWith("01~Could not Connect to Database", new TelteZaClass { lcLDDataString = "127.0.0.1:3306/nosuchdb" }.IPVOtp("C805", Firm, Year, Branch, Data));
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                loGateway.Stop();
            }
        }

        // Answers one HTTP request with "OK" and hands back its request line.
        private static string ServeOnce(TcpListener loListener)
        {
            using (TcpClient loClient = loListener.AcceptTcpClient())
            using (NetworkStream loStream = loClient.GetStream())
            {
                var loReader = new StreamReader(loStream, Encoding.ASCII);
                string lcRequestLine = loReader.ReadLine();
                // Header lines are read up to the blank line that ends them, so the reply goes out
                // only after the whole request has been consumed.
                while (!string.IsNullOrEmpty(loReader.ReadLine())) { }
                // Content-Length 2 matches the body OK, and Connection: close tells the caller
                // that no further requests will come on this socket.
                byte[] laReply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
                loStream.Write(laReply, 0, laReply.Length);
                return lcRequestLine;
            }
        }
    }
}
