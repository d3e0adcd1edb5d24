/*
 * Calls the payment and digital contract note jobs of TelteZaClass for firm 9, year 2425 and
 * branch HO, then checks both the '~'-split answers and what the jobs wrote to the databases, the
 * Download and Contract folders or a local mail listener. Client seeds one client's ldfibs,
 * clientbank, bank and clemaildetail rows; ScannedNote stores a zipped contract note in ldcontract
 * and clears old copies from the Contract folder. Each test reseeds only the rows it reads,
 * deleting them first, so a rerun starts from the same state.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TelteZa.Tests
{
    /// <summary>
    /// Payment jobs (bank details, payment request, receipt voucher) and digital contract note jobs (lookup, view,
    /// mail), called as the web handler calls them, on firm 9's rows (clients C901..C906).
    /// </summary>
    public class PaymentContractTests
    {
        /// <summary>
        /// Firm, year, branch and ldbo data string passed to every job in this class.
        /// </summary>
        private const string Firm = "9", Year = "2425", Branch = "HO", Data = "127.0.0.1:3306/ldbo";
        private static readonly string Site = AppDomain.CurrentDomain.BaseDirectory;

        // The client and its bank account (Clientbank, its firm bank ledger in Bank) and e-mail address.
        private static void Client(string lcClient)
        {
            // Deleting before inserting lets several tests seed the same client. The account
            // number is 501001 followed by the client code, e.g. 501001C901, which the bank tests
            // look for; the bank row ties the ledger C9HDFC to its gateway bank code, and the
            // e-mail address is built from the lower-cased client code so the mail tests can find
            // it.
            Db.Exec("ldbo", "delete from ldfibs where firmnumber='9' and oowncode='" + lcClient + "';"
                + "delete from clientbank where firmnumber='9' and oowncode='" + lcClient + "';"
                + "delete from bank where firmnumber='9' and oowncode='C9HDFC';"
                + "delete from clemaildetail where firmnumber='9' and oowncode='" + lcClient + "';"
                + "insert into ldfibs (firmnumber,oowncode,ctermcode,brcode,code) values ('9','" + lcClient + "','" + lcClient + "','C9BR','C9NSE');"
                + "insert into clientbank values ('9','" + lcClient + "','C9HDFC','C9 HDFC Bank','501001" + lcClient + "','Savings','HDFC0000901');"
                + "insert into bank (firmnumber,oowncode,catombankcode) values ('9','C9HDFC','ATOMHDFC9');"
                + "insert into clemaildetail (firmnumber,oowncode,email) values ('9','" + lcClient + "','" + lcClient.ToLower() + "@example.com');");
        }

        // A contract note zip (holding <name>.pdf) in the digital contract database; answers the note's bytes.
        private static byte[] ScannedNote(string lcClient, string lcName)
        {
            // The note is short ASCII text beginning with a PDF header; its bytes are returned so
            // tests can compare the extracted or mailed file with them.
            byte[] laNote = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 contract note " + lcClient);
            var loStream = new MemoryStream();
            // The zip is disposed before the stream is read, so ToArray below holds the complete
            // archive.
            using (var loZip = new Ionic.Zip.ZipFile())
            {
                loZip.AddEntry(lcName + ".pdf", laNote);
                loZip.Save(loStream);
            }
            // The archive goes in as a MySQL hex literal: BitConverter gives dash-separated hex
            // pairs, and removing the dashes leaves the X'...' form.
            Db.Exec("ldcontract", "delete from tblscannedimage where cfirmnumber='9' and cclientcode='" + lcClient + "';"
                + "insert into tblscannedimage values ('9','" + lcClient + "','" + lcName + ".zip', X'" + BitConverter.ToString(loStream.ToArray()).Replace("-", "") + "')");
            string lcContract = Path.Combine(Site, "Contract");
            Directory.CreateDirectory(lcContract);
            // Files already in Contract whose names contain the client code are deleted so a view
            // test sees only what the job extracts; the match is a plain substring, so a longer
            // client code holding this one is removed as well.
            foreach (string lcFile in Directory.GetFiles(lcContract).Where(f => f.Contains(lcClient))) File.Delete(lcFile);
            return laNote;
        }

        [Fact]
        public void GetPayClientBankDetailsAnswersTheBankAccountsAndGateway()
        {
            Client("C901");
            // The gateway row gives firm 9 its merchant id, transaction amount, login, password
            // and voucher series.
            Db.Exec("ldbo", "delete from tblatompaymentgateway where cfirmnumber='9';"
                + "insert into tblatompaymentgateway (cfirmnumber,cmerchantid,ntransactionamt,cloginid,cpassword,cvoucherseries) values ('9','C9MERCH',100,'C9LOGIN','secret9','01')");

            // The answer splits on '~' into status, client bank JSON, a hex value and gateway
            // JSON.
            string[] laAnswer = new TelteZaClass().getPayClientBankDetails("C901", Firm, Year, Branch, Data, "").Split('~');

            Assert.Equal("99", laAnswer[0]);
            Assert.Contains("\"BANKACCOUNTNUMBER\":\"501001C901\"", laAnswer[1]);
            Assert.Contains("\"CATOMBANKCODE\":\"ATOMHDFC9\"", laAnswer[1]);
            // The third part is checked only as 32 lowercase hex digits, not for a particular
            // value.
            Assert.Matches("^[0-9a-f]{32}$", laAnswer[2]);
            Assert.Contains("\"CMERCHANTID\":\"C9MERCH\"", laAnswer[3]);
            Assert.Contains("\"CPASSWORD\":\"secret9\"", laAnswer[3]);
        }

        [Fact]
        public void GetClientBankDetailsAnswersBanksRequestsProfileModesAndFirmBank()
        {
            Client("C901");
            // Seeds every table the job reads: a second bank in accountbank, address and PAN,
            // birth date, active status, a payment mode, the firm bank for branch H.O. and two
            // payment requests on different days.
            Db.Exec("ldbo", "delete from accountbank where firmnumber='9';"
                + "delete from accountaddressdetail where firmnumber='9';"
                + "delete from tblclientuccdetail where cfirmnumber='9';"
                + "delete from accountgensplit where firmnumber='9';"
                + "delete from tblpaymodelookup where cacceptedmode='C9UPI';"
                + "delete from tblbankbranchreq where cfirmnumber='9';"
                + "delete from paymentrequest where cclientcode='C901';"
                + "insert into accountbank values ('9','C901','C9ICIC','C9 ICICI Bank','601002');"
                + "insert into accountaddressdetail (firmnumber,oowncode,address1,city,pangir) values ('9','C901','C9 Street','Pune','ABCDE1234F');"
                + "insert into tblclientuccdetail values ('9','C901',date '1980-05-04');"
                + "insert into accountgensplit values ('9','C901','Active');"
                + "insert into tblpaymodelookup values ('C9UPI',1);"
                + "insert into tblbankbranchreq values ('9','H.O.','C9FIRMBANK');"
                + "insert into paymentrequest values ('C901',date '2024-07-16','C9 payment due',5000)"
                + ",('C901',date '2024-07-17','C9 Wednesday due',100)");

            // After the client come the login date and the period start and end; the answer has
            // six parts: status, banks from clientbank and accountbank, payment requests, profile,
            // payment modes and firm bank.
            string[] laAnswer = new TelteZaClass().getClientBankDetails(Firm, Year, Branch, "C901", "15/07/2024", "01/07/2024", "31/07/2024", Data).Split('~');

            Assert.Equal("99", laAnswer[0]);
            Assert.Contains("\"BANKACCOUNTNUMBER\":\"501001C901\"", laAnswer[1]);
            Assert.Contains("\"BANKACCOUNTNUMBER\":\"601002\"", laAnswer[1]);
            Assert.Contains("C9 payment due", laAnswer[2]);
            Assert.Contains("\"ADDRESS1\":\"C9 Street\"", laAnswer[3]);
            // The birth date comes back as dd/MM/yyyy.
            Assert.Contains("\"DDATEOFBIRTH\":\"04/05/1980\"", laAnswer[3]);
            Assert.Contains("\"EMAIL\":\"c901@example.com\"", laAnswer[3]);
            Assert.Contains("C9UPI", laAnswer[4]);
            Assert.Contains("C9FIRMBANK", laAnswer[5]);

            // A login on Sunday 14/07/2024 lists the requests due up to Wednesday.
            Assert.Contains("C9 Wednesday due", new TelteZaClass().getClientBankDetails(Firm, Year, Branch, "C901", "14/07/2024", "01/07/2024", "31/07/2024", Data).Split('~')[2]);

            // On a database without the LD tables every query fails: the answer is the failure, not "99" with empty data.
            Assert.StartsWith("01~Payment Request Client Level Method Call Error", new TelteZaClass().getClientBankDetails(Firm, Year, Branch, "C901", "15/07/2024", "01/07/2024", "31/07/2024", "127.0.0.1:3306/ldcontract"));
        }

        [Fact]
        public void SetPayementDetailsSavesTheRequestInTblpayrequest()
        {
            // Only C902's requests are deleted, which is why the check below also filters on
            // today's request date.
            Db.Exec("ldbo", "delete from tblpayrequest where cclientcode='C902'");

            // The request is one '|'-separated line; bank code, client, amount, payment mode and
            // account number are the fields echoed back in tblpayrequest.
            string lcAnswer = new TelteZaClass().setPayementDetails(Firm, Year, Branch, Data, "7|C9HDFC|C902|2500|NEFT|501001C902||C9FIRMBANK|HDFC0000901", "Payment Request");

            Assert.Equal("99~Payment Request Entry Saved Successfully", lcAnswer);
            // The amount is stored with two decimals, 2500 becoming 2500.00, and the new request
            // is marked unprocessed with N.
            Assert.Equal("C9HDFC|2500.00|NEFT|501001C902|N", Db.Scalar("ldbo", "select cbankcode||'|'||namount||'|'||cpaymentmode||'|'||cbankaccnumber||'|'||crequestprocessed from tblpayrequest where cclientcode='C902' and drequestdate=curdate()"));
            // A PayReq*.xml file naming C902 must exist among the download files; earlier runs may
            // have left others.
            Assert.Contains(Directory.GetFiles(Db.Download, "PayReq*.xml"), f => File.ReadAllText(f).Contains("<ClientCode>C902</ClientCode>"));
        }

        [Fact]
        public void SetReceiptEntryBooksTheVoucherAndRaisesTheDirectLimit()
        {
            // The direct limit starts at 10000 so the raised value can be checked exactly;
            // deleting firm 9's vouchers makes the new voucher the first of its series.
            Db.Exec("ldbo", "delete from cashbankvoucher where cfirmnumber='9';"
                + "delete from tbldirectlimit where cfirmnumber='9';"
                + "delete from ldfibs where firmnumber='9' and oowncode='C903';"
                + "insert into ldfibs (firmnumber,oowncode,brcode) values ('9','C903','C9BR');"
                + "insert into tbldirectlimit values ('9','C903',10000)");

            // Arguments are client, exchange, bank transaction id, bank ledger, account, account
            // type, amount 1500.5, firm, year, branch, data string, and two references that end up
            // in the narration.
            string lcAnswer = new TelteZaClass().SetReceiptEntry("C903", "NSE", "BANKTX9", "C9HDFC", "501001C903", "Savings", 1500.5, Firm, Year, Branch, Data, "ATOMTX9", "MERCH9");

            // The voucher number is series RE01, space-padded, then a seven-digit counter, here
            // 0000001.
            Assert.Equal("99~RE01   0000001", lcAnswer);
            // The limit rises by the receipt: 10000 + 1500.5 = 11500.5, compared as a decimal.
            Assert.Equal(10000 + 1500.5m, Db.Scalar("ldbo", "select nlimit from tbldirectlimit where cfirmnumber='9' and cclientcode='C903'"));
            // Main and detail parts are joined with '#' so one string holds the debit header and
            // the client's credit line.
            string lcVoucher = (string)Db.Scalar("ldbo", "select ccashbankmain||'#'||ccashbankdetail from cashbankvoucher where cfirmnumber='9' and cvouchernumber='RE01   0000001'");
            Assert.Contains("~RE01   0000001~ATOM~NSE~C9BR~ ~1500.5~Dr~", lcVoucher);
            // The detail credits C903 for the same amount, names the bank ledger and account, and
            // its narration carries both references.
            Assert.Contains("#C903~0~1500.5~Cr~R~~C9HDFC~501001C903~Amt Rcd From Atom Tx ATOMTX9~ With Bank Ref MERCH9~Online Receipt~Atom Payment~1~N~BANKTX9~|", lcVoucher);
        }

        [Fact]
        public void GetDigitalContractsLookupAnswersTheNotesBetweenTheDates()
        {
            // Two notes for C904, one inside the requested period and one after it, so the lookup
            // must leave out the second.
            Db.Exec("ldbo", "delete from contract where firmnumber='9';"
                + "delete from exgroup where code='C9NSE';"
                + "delete from tblproduct where cfirmnumber='9';"
                + "insert into contract values ('9','C904','C9NSE','C9G',2024135,'C9CN001',date '2024-07-15',7);"
                + "insert into contract values ('9','C904','C9NSE','C9G',2024160,'C9CN002',date '2024-08-15',7);"
                + "insert into exgroup values ('C9NSE','C9G','C9BOOK');"
                + "insert into tblproduct values ('9',7,'C9 Equity')");

            // The answer is 99 and a JSON array joining each note with its exchange group's book
            // type and its product description.
            string lcAnswer = new TelteZaClass().getDigitalContractsLookup(Firm, "C904", "01/07/2024", "31/07/2024", "Digital Contract", Year, Branch, Data);

            Assert.StartsWith("99~[{\"EXCHANGE\":\"C9NSE\",\"BOOKTYPE\":\"C9BOOK\",\"VALLAN\":2024135", lcAnswer);
            Assert.Contains("\"CONTRACT\":\"C9CN001\"", lcAnswer);
            Assert.Contains("\"PRODDESC\":\"C9 Equity\"", lcAnswer);
            Assert.DoesNotContain("C9CN002", lcAnswer);
        }

        [Fact]
        public void ViewDigitalContractsExtractsTheNoteUnderContract()
        {
            // The stored zip holds the note under its own name; the job is then handed the note
            // line R1~NSE~book~settlement~contract~date.
            byte[] laNote = ScannedNote("C904", "CN_20240715_C904_R1");

            string lcAnswer = new TelteZaClass().viewDigitalContracts(Firm, "C904", "15/07/2024", "T9", Branch, Year, Data, "R1~NSE~C9BOOK~2024135~C9CN001~15/07/2024|", "Digital Contract");

            // The file written to Contract is the note name, 20 digits and .pdf; only that pattern
            // is fixed.
            Assert.Matches(@"^99~CN_20240715_C904_R1\d{20}\.pdf$", lcAnswer);
            // Substring(3) drops '99~' to get the file name, whose bytes must equal the stored
            // note.
            Assert.Equal(laNote, File.ReadAllBytes(Path.Combine(Site, "Contract", lcAnswer.Substring(3))));
        }

        [Fact]
        public void SendDigitalContractsMailsTheNotes()
        {
            // Seeds C905 with an e-mail address and a stored note.
            Client("C905");
            byte[] laNote = ScannedNote("C905", "CN_20240715_C905_R1");
            // Client C9051's note, whose code holds C905, waiting in the Contract folder.
            string lcOther = Path.Combine(Site, "Contract", "CN_20240715_C9051_R1.zip");
            using (var loZip = new Ionic.Zip.ZipFile())
            {
                loZip.AddEntry("CN_20240715_C9051_R1.pdf", "%PDF-1.4 contract note C9051");
                loZip.Save(lcOther);
            }

            string lcAnswer;
            // The listener is disposed after the call, freeing the port for the next mail test.
            using (var loSmtp = new SmtpListener())
            {
                lcAnswer = new TelteZaClass().sendDigitalContracts(Firm, "C905", "15/07/2024", "T9", Branch, Year, Data, "R1~NSE~C9BOOK~2024135~C9CN005~15/07/2024|", "Digital Contract");

                // Exactly one message arrives, holding the note's bytes in base64.
                string lcMail = Assert.Single(loSmtp.Messages);
                Assert.Contains("c905@example.com", lcMail);
                Assert.Contains("Contract Note", lcMail);
                Assert.Contains("CN_20240715_C905_R1", lcMail);
                Assert.Contains(Convert.ToBase64String(laNote), lcMail);
                Assert.DoesNotContain("C9051", lcMail);
            }
            Assert.Equal("99~Contract Note No.C9CN005 sent on c905@example.com", lcAnswer);
            // The other client's zip is still in the folder after sending.
            Assert.True(File.Exists(lcOther));
        }

        [Fact]
        public void SendForm10DBMailsTheFileToTheClient()
        {
            Client("C906");
            // The form PDF is placed in Form10DB under the base directory, where the job is given
            // it by file name.
            Directory.CreateDirectory(Path.Combine(Site, "Form10DB"));
            byte[] laForm = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 Form 10 DB C906");
            File.WriteAllBytes(Path.Combine(Site, "Form10DB", "C906_Form10DB.pdf"), laForm);

            string lcAnswer;
            using (var loSmtp = new SmtpListener())
            {
                // After the client come the login date and the period start and end; the empty
                // argument before the data string is not checked here.
                lcAnswer = new TelteZaClass().sendForm10DB(Firm, Year, Branch, "C906", "15/07/2024", "01/04/2024", "31/03/2025", "", Data, "C906_Form10DB.pdf", "Form 10 DB");

                string lcMail = Assert.Single(loSmtp.Messages);
                Assert.Contains("c906@example.com", lcMail);
                Assert.Contains("Form 10 DB", lcMail);
                Assert.Contains("C906_Form10DB.pdf", lcMail);
                Assert.Contains(Convert.ToBase64String(laForm), lcMail);
            }
            // The answer names the client's registered e-mail address.
            Assert.Equal("99~Form 10DB Sent Successfully on your registered email id c906@example.com", lcAnswer);
        }
    }
}
