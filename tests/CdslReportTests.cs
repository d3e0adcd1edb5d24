/*
 * Tests the depository report jobs against the dpreport database. Every test first calls Rows,
 * which deletes and reinserts all of firm 10's rows, so each test starts from the same data
 * whatever ran before. Each job is called through a new TelteZaClass with the same user and
 * password pair. Its tilde-separated answer is split and checked for a leading 99 status, a file
 * name, the data text and, for holdings, a total. AssertZip then ties the job's written XML to the
 * zip beside it, so a report must both come back in the answer and land on disk.
 */
using System;
using System.Data;
using System.IO;
using Ionic.Zip;
using Xunit;

namespace TelteZa.Tests
{
    /// <summary>
    /// The DP report jobs (TelteZaClass.IpvSaveCdslReports.cs) on the DP report database (BELMERA settings), firm 10.
    /// </summary>
    public class CdslReportTests
    {
        /// <summary>
        /// Sixteen-character BO id that every client row in Rows is keyed to; the holding-date test
        /// also passes a variant id with no rows at all to get the not-found answer.
        /// </summary>
        private const string BoId = "1201010000001010";

        // Firm 10 is DP id 10100 (characters 3-8 of the BO id); holdings of 05/03/2024, transactions and
        // ledger entries in March 2024 plus one row outside the dates asked for.
        private static void Rows()
        {
            // Deletes run before inserts in one batch, so reruns never duplicate rows. The 04/03
            // OLDDAY holding and the April transaction and ledger rows exist only to prove that
            // the jobs filter by the date asked for.
            Db.Exec("dpreport",
                "delete from tblclholdingdatesnew where nfirmnumber = 10;" +
                "delete from tblparameter where nfirmnumber = 10;" +
                "delete from tblcompany where nfirmnumber = 10 or ndpid = 10100;" +
                "delete from rptclientholding where nfirmnumber = 10;" +
                "delete from rptcompanydetail where nfirmnumber = 10;" +
                "delete from rptclienttransaction where nfirmnumber = 10;" +
                "delete from rptclientfinancial where nfirmnumber = 10;" +
                "insert into tblclholdingdatesnew values (10, '" + BoId + "', date '2024-03-04'), (10, '" + BoId + "', date '2024-03-05');" +
                "insert into tblparameter values (10, date '2024-03-05');" +
                "insert into tblcompany values (10, 10100);" +
                "insert into rptclientholding values (10, '" + BoId + "', date '2024-03-05', 'INE1010A0001', 'TENCO LTD', 100, 15.005, 1500.50)," +
                " (10, '" + BoId + "', date '2024-03-05', 'INE1010B0002', 'TENBANK LTD', 10, 25.025, 250.25)," +
                " (10, '" + BoId + "', date '2024-03-04', 'INE1010C0003', 'OLDDAY LTD', 1, 1, 999);" +
                "insert into rptcompanydetail values (10, 'Firm Ten Securities', 'Ten Street', '1010', 'ten@localhost');" +
                "insert into rptclienttransaction values (10, '" + BoId + "', date '2024-03-02', 'INE1010A0001', 'TENCO LTD', 'BUY TEN', 100, 0)," +
                " (10, '" + BoId + "', date '2024-04-02', 'INE1010B0002', 'TENBANK LTD', 'LATE TEN', 0, 5);" +
                "insert into rptclientfinancial values (10, '" + BoId + "', date '2024-03-03', 'DP CHARGES TEN', 110.10, 0)," +
                " (10, '" + BoId + "', date '2024-04-03', 'LATE CHARGES', 9, 0)");
        }

        // The zip written next to Download/<name>.xml holds that XML, and both carry the texts given.
        private static void AssertZip(string lcFileName, params string[] lcTexts)
        {
            // The answer's second field is a bare name, so the folder comes from Db.Download and
            // the .xml and .zip suffixes are added here.
            string lcPath = Path.Combine(Db.Download, lcFileName);
            string lcXml = File.ReadAllText(lcPath + ".xml");
            using (var loZip = ZipFile.Read(lcPath + ".zip"))
            using (var loStream = new MemoryStream())
            {
                // The zip entry must carry the same name as the XML file plus .xml, or this lookup
                // has nothing to extract.
                loZip[lcFileName + ".xml"].Extract(loStream);
                // File.ReadAllText already drops a byte-order mark from the .xml, so the entry's
                // decoded text has any leading mark trimmed to compare like with like.
                Assert.Equal(lcXml, System.Text.Encoding.UTF8.GetString(loStream.ToArray()).TrimStart('\uFEFF'));
            }
            // The texts are checked in the XML only; the equality above carries them over to the
            // zip.
            foreach (string lcText in lcTexts) Assert.Contains(lcText, lcXml);
        }

        [Fact]
        public void GetHoldingDateAnswersTheLatestDate()
        {
            Rows();
            var loClass = new TelteZaClass();
            // Two holding dates exist for the BO id, 04/03 and 05/03, and the later one is
            // expected after 99~ as dd/MM/yyyy. An id with no dates gets status 01 with a message
            // rather than an exception.
            Assert.Equal("99~05/03/2024", loClass.GetHoldingDate("belmera", "belmera", 10, BoId));
            Assert.Equal("01~Date Not Found", loClass.GetHoldingDate("belmera", "belmera", 10, "1201010000991010"));
        }

        [Fact]
        public void GetClientHoldingReportnewAnswersTheHoldingJson()
        {
            Rows();
            // The last two arguments are the BO id and the year code; only 05/03 is asked for, so
            // the 04/03 OLDDAY row must stay out of the JSON.
            string lcJson = new TelteZaClass().GetClientHoldingReportnew("belmera", "belmera", 10, "05/03/2024", true, BoId, "2324");
            Assert.Contains("INE1010A0001", lcJson);
            Assert.Contains("TENBANK LTD", lcJson);
            Assert.DoesNotContain("OLDDAY", lcJson);
        }

        [Fact]
        public void GetClientHoldingReportWritesTheHoldingZip()
        {
            Rows();
            DataSet loHolding = null;
            DataTable loCompany = null;
            string lcNote = "", lcDataString = "";
            // The four ref arguments start empty and come back filled: the holding DataSet, the
            // company table, a note and the data string.
            string[] lcAnswer = new TelteZaClass().GetClientHoldingReport("belmera", "belmera", 10, "05/03/2024", true, BoId, "2324",
                ref loHolding, ref loCompany, ref lcNote, ref lcDataString).Split('~');
            Assert.Equal("99", lcAnswer[0]);
            Assert.Contains("TENCO LTD", lcAnswer[2]);
            // The total is the sum of the two 05/03 values, 1500.50 + 250.25 = 1750.75; the 999
            // value from 04/03 must not be counted.
            Assert.Equal(1750.75, double.Parse(lcAnswer[3]));
            // The holding rows are expected in the second table of the set, not the first.
            Assert.Equal(2, loHolding.Tables[1].Rows.Count);
            Assert.Equal("Firm Ten Securities", loCompany.Rows[0]["CCOMPANYNAME"]);
            // The data string is expected to name the dpreport database the job read from.
            Assert.Equal("127.0.0.1:3306/dpreport", lcDataString);
            AssertZip(lcAnswer[1], "INE1010A0001", "TENBANK LTD");
        }

        [Fact]
        public void GetClientTransactionReportWritesTheTransactionZip()
        {
            Rows();
            // Dates are dd/MM/yyyy; the LATE TEN row dated 02/04 lies past 31/03 and must not
            // reach the answer's data text.
            string[] lcAnswer = new TelteZaClass().GetClientTransactionReport("belmera", "belmera", 10, "01/03/2024", "31/03/2024", BoId, "2324").Split('~');
            Assert.Equal("99", lcAnswer[0]);
            Assert.Contains("BUY TEN", lcAnswer[2]);
            Assert.DoesNotContain("LATE TEN", lcAnswer[2]);
            AssertZip(lcAnswer[1], "BUY TEN", "INE1010A0001");
        }

        [Fact]
        public void GetCDSLFinancialStatementWritesTheLedgerZip()
        {
            Rows();
            // The ledger job follows the same shape: the 03/03 charges come back, the 03/04 LATE
            // CHARGES row does not, and 110.10 is expected in the XML written as 110.1.
            string[] lcAnswer = new TelteZaClass().GetCDSLFinancialStatement("belmera", "belmera", 10, "01/03/2024", "31/03/2024", BoId, "2324").Split('~');
            Assert.Equal("99", lcAnswer[0]);
            Assert.Contains("DP CHARGES TEN", lcAnswer[2]);
            Assert.DoesNotContain("LATE CHARGES", lcAnswer[2]);
            AssertZip(lcAnswer[1], "DP CHARGES TEN", "110.1");
        }
    }
}
