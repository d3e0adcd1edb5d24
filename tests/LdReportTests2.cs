/*
 * Tests the bill, voucher and report entry points of TelteZaClass against rows seeded for firm 7
 * and clients whose codes start with C7. Each test first calls Firm7, or one of the row builders
 * that call it, with extra SQL for its own tables, then makes a single call and checks the result.
 * The result may be a "~"-separated answer string, out parameters, or a file written under
 * Download. Because Firm7 clears tbloptionhistory for firm 7 at the start, each test can also
 * check that its call logged exactly one option row.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Xunit;

namespace TelteZa.Tests
{
    /// <summary>
    /// Bills, vouchers and the PDF report jobs (BillVoucherIpv.cs, CompanyForm10.cs, GlobalOutstanding.cs, FinancialStatement.cs, TelteZaClass.ContractsOffersShortTerm.cs) on firm 7's rows (clients C7xx).
    /// </summary>
    public class LdReportTests2
    {
        /// <summary>
        /// Every TelteZaClass call receives these identifiers, and they must match the firm number,
        /// financial year and branch used in the seeded rows.
        /// </summary>
        private const string Firm = "7", Year = "2024-2025", Branch = "HO", Data = "127.0.0.1:3306/ldbo";
        /// <summary>
        /// This is the exact "|"-joined string expected from getCompanyDetails and from every
        /// report's company out parameter. Its fields mirror the values Firm7 inserts into
        /// tblfirmcreation and tblsetupparameters.
        /// </summary>
        private const string Company = "Seven Capital Ltd|7 Mint Street|Fort|Mumbai|www.seven.test|info@seven.test|7 Reg Road|Andheri|Mumbai|"
            + "022-7000|022-7777|Sapna Seven|comply@seven.test|98207|Margin note 7|||||CIN7777L7|PAN7777Q";
        /// <summary>
        /// These must be the same bytes as the x'89504E4707' literal that Firm7 stores in
        /// tblhtmlimage, so any logo stream the code returns can be compared byte for byte.
        /// </summary>
        private static readonly byte[] Logo = { 0x89, 0x50, 0x4E, 0x47, 0x07 };
        /// <summary>
        /// Report files are looked for in this folder, and the tests delete or read them there by
        /// name.
        /// </summary>
        private static readonly string Download = Db.Download;

        // Firm 7's own rows: firm creation, setup, operator, logo, exchange parameters, client C701's print information.
        // The exchange codes come back blank-padded, as Oracle's CHAR columns give them.
        private static void Firm7(string lcExtraSql = "")
        {
            // Every table is cleared for firm 7 or the C7 prefix before it is filled, so tests can
            // run repeatedly and in any order without duplicate rows. lcExtraSql is appended last,
            // which lets a caller insert more rows or update a row inserted above, as the delivery
            // end time test does.
            Db.Exec("ldbo", "delete from tbloptionhistory where cfirmnumber = '7';"
                + "delete from tblfirmcreation where cuserfirmcode = '7';"
                + "insert into tblfirmcreation (cuserfirmcode, cfirmcode, cfirmname, caddress1, caddress2, caddress3, cregaddress1, cregaddress2, cregaddress3,"
                + " cfaxnumber, ctelephonenumber, ccomplianceofficer, ccomplianceemailid, ccompliancecontact, cstartfinancialyear, cendfinancialyear)"
                + " values ('7', 'F7', 'Seven Capital Ltd', '7 Mint Street', 'Fort', 'Mumbai', '7 Reg Road', 'Andheri', 'Mumbai',"
                + " '022-7000', '022-7777', 'Sapna Seven', 'comply@seven.test', '98207', '2024', '2025');"
                + "delete from tblsetupparameters where cfirmnumber = '7';"
                + "insert into tblsetupparameters (cfirmnumber, cfayear, cwebsite, cemailid, cmarstatement1, ccinnumber, cpangir, cdelrequestendtime, ccity)"
                + " values ('7', '2024-2025', 'www.seven.test', 'info@seven.test', 'Margin note 7', 'CIN7777L7', 'PAN7777Q', '23:59:59', 'Mumbai');"
                + "delete from tblfirmoper where cfirmnumber = '7'; insert into tblfirmoper values ('7', 'LDBO', '2024-2025');"
                + "delete from tblhtmlimage where cfirmnumber = '7'; insert into tblhtmlimage values ('7', x'89504E4707', 'Seven says hi');"
                + "delete from tblexchangeparameters where cfirmnumber = '7';"
                + "insert into tblexchangeparameters values ('7', '2024-2025', 'NSE ', 'N', 'INZ000070737', 'N', 'M7NSE');"
                + "insert into tblexchangeparameters values ('7', '2024-2025', 'BSE ', 'B', 'INB000070737', 'N', 'M7BSE');"
                + "delete from exchange where firmnumber = '7'; insert into exchange values ('7', 'NSE');"
                + "delete from getclientprintinformation where oowncode like 'C7%';"
                + "insert into getclientprintinformation (oowncode, cclientname, ctermcode, cbranchcode, cfamilycode, address1, city, city1)"
                + " values ('C701', 'Seven One Traders', 'T71', 'HO', 'FAM7', '71 Bay Road', 'Pune', 'Pune');"
                + lcExtraSql);
        }

        /// <summary>
        /// The file's path is the assertion message, so a missing report names the file the code
        /// should have written.
        /// </summary>
        private static string ReadFile(string lcPath)
        {
            Assert.True(File.Exists(lcPath), lcPath);
            return File.ReadAllText(lcPath);
        }

        /// <summary>
        /// Counts logged option rows for firm 7 under the exact name given, spacing included. Since
        /// Firm7 empties the table first, a count of 1 means the call under test logged itself
        /// exactly once.
        /// </summary>
        private static long Options(string lcName)
        {
            return Convert.ToInt64(Db.Scalar("ldbo", "select count(*) from tbloptionhistory where cfirmnumber = '7' and coptionname = '" + lcName + "'"));
        }

        /// <summary>
        /// Shared by the PDF report tests, which all return the logo stream and the company string
        /// as out parameters.
        /// </summary>
        private static void AssertLogoAndCompany(MemoryStream loLogo, string lcCompany)
        {
            Assert.Equal(Logo, loLogo.ToArray());
            Assert.Equal(Company, lcCompany);
        }

        /// <summary>
        /// Both bill rows belong to C701 on the same date, but the second is for settlement
        /// 2024072. Tests requesting settlement 2024071 can therefore show that other settlements
        /// are filtered out.
        /// </summary>
        private const string Bill7 = "delete from getbilldata where cclientcode like 'C7%';"
            + "insert into getbilldata values ('C701', DATE '2024-06-05', 'NSE', 'N', 2024071, 'Seven Steel', 10, 100, 1000, 'S', 5, 90, 450, 'B');"
            + "insert into getbilldata values ('C701', DATE '2024-06-05', 'NSE', 'N', 2024072, 'Other Settlement', 1, 1, 1, 'S', 0, 0, 0, 'B');";

        /// <summary>
        /// With the "Client Bill" option the call answers JSON rather than filling the DataSet, and
        /// it also writes Clientbill.xml.
        /// </summary>
        [Fact]
        public void GetClientBillSplitsEachTradeIntoItsCreditAndDebitLines()
        {
            Firm7(Bill7);
            // The XML file is deleted first, so reading it afterwards proves this call wrote it.
            File.Delete(Path.Combine(Download, "Clientbill.xml"));
            string lcAnswer = new TelteZaClass().getClientBill(Firm, "", "", Data, Year, Branch, "C701", "BL7000001", "NSE", "N", 2024071, "05/06/2024", 0,
                "Client Bill", out DataSet loFinal, out DataTable loVoucher);
            // The answer is expected to begin with status 99, then two blank fields, then the JSON
            // array of lines.
            Assert.StartsWith("99~ ~ ~[", lcAnswer);
            // The sell side of the first row (10 at 100 for 1000, marker S) comes back negated as
            // -10, -100 and -1000 with RowId 0. The buy side (5 at 90 for 450, marker B) stays
            // positive with RowId 1.
            Assert.Contains("\"DrCrQty\":-10.0,\"DrCrRate\":-100.0,\"DrCrAmount\":-1000.0,\"DrCrMarker\":\"S\",\"RowId\":0", lcAnswer);
            Assert.Contains("\"DrCrQty\":5.0,\"DrCrRate\":90.0,\"DrCrAmount\":450.0,\"DrCrMarker\":\"B\",\"RowId\":1", lcAnswer);
            Assert.DoesNotContain("Other Settlement", lcAnswer);
            // The XML writes the amount without the ".0" that the JSON shows.
            Assert.Contains("<DrCrAmount>450</DrCrAmount>", ReadFile(Path.Combine(Download, "Clientbill.xml")));
            Assert.Equal(1L, Options("Client Bill Zoom - BL7000001"));
        }

        [Fact]
        public void GetClientBillForPdfFillsTheDataSet()
        {
            // The bill summary row adds the ledger balance 7070 that the PDF's billsumInfo table
            // should carry.
            Firm7(Bill7 + "delete from getbillsummaryinformation where cclientcode like 'C7%';"
                + "insert into getbillsummaryinformation values ('C701', 'NSE', 'N', 2024071, 550, 7070);");
            string lcAnswer = new TelteZaClass().getClientBill(Firm, "", "", Data, Year, Branch, "C701", "BL7000001", "NSE", "N", 2024071, "05/06/2024", 0,
                "Client Bill - PDF", out DataSet loFinal, out DataTable loVoucher);
            // In the PDF variant the answer string is only the status, and the data goes to
            // loFinal instead.
            Assert.Equal("99~", lcAnswer);
            // The first two tables are read by index and the rest by name, so the order of the
            // tables matters as well as their count.
            Assert.Equal(5, loFinal.Tables.Count);
            Assert.Equal("Seven One Traders", loFinal.Tables[0].Rows[0]["FIBSACCT"]);
            Assert.Equal("Seven Steel", loFinal.Tables[1].Rows[0]["CSCRIPNAME"]);
            // Only the NSE exchange parameter row carries this SEBI number, so exactly one Exch
            // row must match it.
            Assert.Single(loFinal.Tables["Exch"].Select("SEBINO = 'INZ000070737'"));
            // The expected value is a decimal, so the column must come back typed as decimal and
            // not as double or string.
            Assert.Equal(7070m, loFinal.Tables["billsumInfo"].Rows[0]["NLEDBALANCE"]);
            Assert.Equal("BL7000001", loFinal.Tables["billsum"].Rows[0]["BILLNUMBER"]);
        }

        [Fact]
        public void GetClientBillWithoutABillAnswersNothingToZoom()
        {
            // An empty bill number and settlement 0 give status 01 with this message, whatever
            // rows exist. That is why no seeding call is needed.
            Assert.Equal("01~Record not available for Zooming", new TelteZaClass().getClientBill(Firm, "", "", Data, Year, Branch, "C701", "", "", "", 0, "", 0,
                "Client Bill", out DataSet loFinal, out DataTable loVoucher));
        }

        // Voucher rows of firm 7: receipt RE7000001 (client C701 to bank BANK7, narration kept coded) and journal JV7000001.
        private static void Vouchers7()
        {
            // Each table is keyed on firm 7 and cleared before insert. The receipt's first
            // cashrepa row carries the coded narration, and its second row, for BANK7, leaves the
            // bank and narration columns null.
            Firm7("delete from ldfibs where firmnumber = '7';"
                + "insert into ldfibs (firmnumber, oowncode, fibsacct, code) values ('7', 'C701', 'Seven One Traders', 'C');"
                + "insert into ldfibs (firmnumber, oowncode, fibsacct, code) values ('7', 'BANK7', 'Seven Bank Ledger', 'B');"
                + "delete from bank where firmnumber = '7'; insert into bank (firmnumber, oowncode, fibsacct) values ('7', 'BANK7', 'HDFC Bank Seven');"
                + "delete from tblproduct where cfirmnumber = '7'; insert into tblproduct values ('7', 7, 'Equity Seven');"
                + "delete from tblfinentrypurpose where ncode = 707; insert into tblfinentrypurpose values (707, 'Margin Seven');"
                + "delete from cashrpmain where firmnumber = '7';"
                + "insert into cashrpmain values ('7', 'RE7000001', DATE '2024-06-05', 'HO', 'NSE', 'BANK7', '707070', 'NEFT', 1, 7, 707);"
                + "delete from cashrepa where firmnumber = '7';"
                + "insert into cashrepa values ('7', 2024, 'RE7000001', DATE '2024-06-05', 'R', 1, 'C701', 'CR', 0, 7000, 'BANK7', '707070', '7007',"
                + " 'G>H/< 03>3F$3-', 'G><3{^3 @Z@Z', null, null, 'M', 'Y', 'UTR7');"
                + "insert into cashrepa values ('7', 2024, 'RE7000001', DATE '2024-06-05', 'R', 2, 'BANK7', 'DR', 7000, 0, null, null, null,"
                + " null, null, null, null, 'M', 'Y', 'UTR7');"
                + "delete from journal where firmnumber = '7';"
                + "insert into journal values ('7', 2024, 'JV7000001', DATE '2024-06-06', 'HO', 'NSE', 'N', 2024071, 0, 'SAC7', 2, 1, 7);"
                + "delete from journdc where firmnumber = '7';"
                + "insert into journdc values ('7', 2024, 'JV7000001', DATE '2024-06-06', 1, 'C701', 'DR', 77, 0, 'Seven journal', null, null, null, 'INV7', DATE '2024-06-06');");
        }

        [Fact]
        public void GetVoucherDetailsGivesTheReceiptWithItsBankAndDecodedNarration()
        {
            Vouchers7();
            // Here the DataTable out parameter comes before the option name, unlike getClientBill.
            string lcAnswer = new TelteZaClass().getVoucherDetails(Firm, "", "", Data, Year, Branch, "RE7000001", out DataTable loVoucher, "Voucher");
            // Part 1 holds the voucher header JSON and part 2 the ledger account JSON.
            string[] laParts = lcAnswer.Split('~');
            Assert.Equal("99", laParts[0]);
            Assert.Contains("\"VOUCHERDATE\":\"05/06/2024\"", laParts[1]);
            Assert.Contains("\"CPURPOSE\":\"Margin Seven\"", laParts[1]);
            Assert.Contains("\"CPRODUCTDESCRIPTION\":\"Equity Seven\"", laParts[1]);
            Assert.Equal(2, loVoucher.Rows.Count);
            // The coded narration stored in cashrepa must come back as readable text in both
            // narration columns.
            Assert.Equal("Cash Received", loVoucher.Rows[0]["NARRATION"]);
            Assert.Equal("Cheque 7070", loVoucher.Rows[0]["NARRATION2"]);
            Assert.Equal("HDFC Bank Seven", loVoucher.Rows[0]["BANKNAME"]);
            // The BANK7 debit row has no bank column, so its bank name stays DBNull rather than an
            // empty string.
            Assert.Equal(DBNull.Value, loVoucher.Rows[1]["BANKNAME"]);
            // The account name comes from the ldfibs row for BANK7.
            Assert.Contains("\"ACCOUNTNAME\":\"Seven Bank Ledger\"", laParts[2]);
        }

        [Fact]
        public void GetClientBillOfAJournalGivesTheJournalVoucher()
        {
            Vouchers7();
            // A journal number passed as the bill number makes getClientBill answer the journal
            // voucher instead of trade lines. The exchange, segment and settlement arguments are
            // left empty.
            string lcAnswer = new TelteZaClass().getClientBill(Firm, "", "", Data, Year, Branch, "C701", "JV7000001", "", "", 0, "", 0,
                "Client Bill", out DataSet loFinal, out DataTable loVoucher);
            string[] laParts = lcAnswer.Split('~');
            Assert.Equal("99", laParts[0]);
            // The purpose shown for a journal is the journal row's SAC7 column, not a
            // tblfinentrypurpose description.
            Assert.Contains("\"CPURPOSE\":\"SAC7\"", laParts[1]);
            Assert.Equal("Seven journal", loVoucher.Rows[0]["NARRATION"]);
            Assert.Equal("INV7", loVoucher.Rows[0]["CINVOICENUMBER"]);
            // The logged name has two spaces before the dash, and the count only matches that
            // exact text.
            Assert.Equal(1L, Options("Voucher  - JV7000001"));
        }

        [Fact]
        public void GetForm10DBDetailsWritesTheSttFile()
        {
            Firm7("delete from sttcalculation where oowncode like 'C7%';"
                + "insert into sttcalculation values ('C701', DATE '2024-07-10', 'NSE', 2024071, 77000, 77.7);");
            // The first date is passed apart from the 01/07/2024 to 31/07/2024 range, and the STT
            // row dated 10 July falls inside that range.
            string lcPath = new TelteZaClass().getForm10DBDetails(Firm, Year, Branch, "C701", "01/08/2024", "01/07/2024", "31/07/2024", "N", Data, "Form 10 DB",
                out MemoryStream loLogo, out string lcCompany, out string lcMember, out string lcDllError);
            string lcXml = ReadFile(lcPath);
            Assert.Contains("<STT>", lcXml);
            Assert.Contains("<NSTTAMOUNT>77.7", lcXml);
            Assert.Contains("<CCLIENTNAME>Seven One Traders</CCLIENTNAME>", lcXml);
            Assert.Contains("<PANGIR>PAN7777Q</PANGIR>", lcXml);
            // The member code is the last column of the NSE exchange parameter row.
            Assert.Equal("M7NSE", lcMember);
            // An empty error string is the expected outcome when the report succeeds.
            Assert.Equal("", lcDllError);
            AssertLogoAndCompany(loLogo, lcCompany);
            Assert.Equal(1L, Options("View Form 10 DB"));
        }

        /// <summary>
        /// The single row buys at 100 and sells at 170, giving a net of 70, and the later tests
        /// check those averages.
        /// </summary>
        private const string ProfitLoss7 = "delete from geteachtranprofitloss where cclientcode like 'C7%';"
            + "insert into geteachtranprofitloss values ('C701', 'S7', 'Seven Steel', 70, DATE '2023-01-10', 100, DATE '2024-07-15', 170, 70, 0, 7.5, 0);";

        [Fact]
        public void GetShortLongDetailsWritesTheProfitFile()
        {
            Firm7(ProfitLoss7);
            // This variant returns only the file path, and no option name is passed; the call
            // still logs "Short Term/Long Term - PDF".
            string lcPath = new TelteZaClass().getShortLongDetails(Firm, Year, Branch, "C701", "01/08/2024", "01/07/2024", "31/07/2024", 1, Data,
                out MemoryStream loLogo, out string lcCompany, out string lcDllError);
            string lcXml = ReadFile(lcPath);
            Assert.Contains("<tblSL>", lcXml);
            Assert.Contains("<NSALESAVG>170", lcXml);
            AssertLogoAndCompany(loLogo, lcCompany);
            Assert.Equal(1L, Options("Short Term/Long Term - PDF"));
        }

        [Fact]
        public void GetShortTermLongTermAnswersTheProfitsAndZipsThem()
        {
            Firm7(ProfitLoss7);
            // The answer is split into four parts: part 0 is the status, part 1 the base file name
            // of the .xml and .zip written to Download, part 2 the JSON, and part 3 a trailing
            // "00".
            string lcAnswer = new TelteZaClass().getShortTermLongTerm(Firm, "01/07/2024", "31/07/2024", "Y", 1, "C701", Branch, Year, Data, "Short Term");
            string[] laParts = lcAnswer.Split('~');
            Assert.Equal("99", laParts[0]);
            Assert.Contains("\"NSAVERAGE\":170.0", laParts[2]);
            // Net average 70 is the sell average 170 minus the buy average 100.
            Assert.Contains("\"NNETAVERAGE\":70.0", laParts[2]);
            Assert.Equal("00", laParts[3]);
            Assert.Contains("<NPAVERAGE>100", ReadFile(Path.Combine(Download, laParts[1] + ".xml")));
            Assert.True(File.Exists(Path.Combine(Download, laParts[1] + ".zip")));
            Assert.Equal(1L, Options("Get Short Term/Long Term"));
        }

        /// <summary>
        /// The charges argument picks the source table: "Separately" reads
        /// globalnetoutstandingposition and "Included" reads the _incl table.
        /// </summary>
        [Theory]
        [InlineData("Separately", "globalnetoutstandingposition")]
        [InlineData("Included", "globalnetoutstandingposition_incl")]
        public void GetGlobalOutstandingWritesThePositionOfItsChargeSelection(string lcCharges, string lcTable)
        {
            // Both tables are cleared but only one is filled, and the scrip name embeds the table
            // name. The XML can therefore only pass if the matching table was read.
            Firm7("delete from globalnetoutstandingposition where cclientcode like 'C7%';"
                + "delete from globalnetoutstandingposition_incl where cclientcode like 'C7%';"
                + "insert into " + lcTable + " values ('C701', DATE '2024-07-10', 'NSE', 'N', 2024071, 'S7', 'Seven Steel " + lcTable + "', 70, 7000, 0, 0, 70, 7000, 107);");
            string lcPath = new TelteZaClass().getGlobalOutstanding(1, "NSE", 1, "N", 0, 0, "01/07/2024", "31/07/2024", 0, "Cumulative", 0, "Oracle", "", "C701",
                "", 0, "", "", false, lcCharges, Firm, Year, Branch, Data, "LD Global Cash Net Outstanding", "N",
                out MemoryStream loLogo, out string lcCompany, out string lcDllError, out string lcClientName, out string lcTerminal);
            string lcXml = ReadFile(lcPath);
            Assert.Contains("<GT>", lcXml);
            Assert.Contains("<CSCRIPNAME>Seven Steel " + lcTable + "</CSCRIPNAME>", lcXml);
            // The client name and terminal come back from the getclientprintinformation row that
            // Firm7 inserts for C701.
            Assert.Equal("Seven One Traders", lcClientName);
            Assert.Equal("T71", lcTerminal);
            AssertLogoAndCompany(loLogo, lcCompany);
            Assert.Equal(1L, Options("LD Global Cash Net Outstanding - PDF"));
        }

        [Fact]
        public void GetFinancialStmtWritesTheLedgerWithCinAndSebi()
        {
            // The receipt is in segment N and the journal in FU, so the "Cash" selection should
            // keep the receipt and drop the futures line.
            Firm7("delete from getfinancialstatement where cclientcode like 'C7%';"
                + "insert into getfinancialstatement values ('7', 'C701', DATE '2024-07-05', 'RE7000001', 0, 7000, 'Receipt Seven', 'NSE', 'N', 2024071, 'N', '707070', 'BANK7');"
                + "insert into getfinancialstatement values ('7', 'C701', DATE '2024-07-06', 'JV7000009', 77, 0, 'Futures Seven', 'NSE', 'FU', 2024072, 'N', null, null);"
                + "delete from getclientsegactivate where cclientcode like 'C7%';"
                + "insert into getclientsegactivate values ('C701', DATE '2020-01-01', 'NSE', 'Cash Seven', 'A');");
            string lcPath = new TelteZaClass().getFinancialStmt("01/07/2024", "31/07/2024", "C701", Firm, Year, Branch, Data, "Financial Statement", "", "N", "Cash",
                out MemoryStream loLogo, out string lcCompany, out string lcCin, out string lcSebi, out string lcDllError);
            string lcXml = ReadFile(lcPath);
            Assert.Contains("<FinBal>", lcXml);
            Assert.Contains("<CDESCRIPT>Receipt Seven</CDESCRIPT>", lcXml);
            Assert.Contains("<NVALLAN>2024071</NVALLAN>", lcXml);
            Assert.DoesNotContain("Futures Seven", lcXml);
            // The segment text comes from the getclientsegactivate row for C701.
            Assert.Contains("<CSEGMENT>Cash Seven</CSEGMENT>", lcXml);
            Assert.Contains("<CFIRMNAME>Seven Capital Ltd</CFIRMNAME>", lcXml);
            Assert.Equal("CIN7777L7", lcCin);
            // The SEBI number returned is the NSE exchange parameter row's value.
            Assert.Equal("INZ000070737", lcSebi);
            AssertLogoAndCompany(loLogo, lcCompany);
            Assert.Equal(1L, Options("Financial Statement - PDF"));
            // One call is expected to log both of these option names.
            Assert.Equal(1L, Options("View Financial Statement PDF"));
        }

        // Before the delivery request end time the trade date on or after today (the next after yesterday), after it or
        // on a holiday the next trade date.
        [Theory]
        [InlineData(false, "23:59:59", "sysdate - interval 1 day")]
        [InlineData(true, "23:59:59", "sysdate")]
        [InlineData(false, "00:00:00", "sysdate")]
        public void GetCompanyListableGivesTheScripsAndTheNextTradeDate(bool lbHoliday, string lcEndTime, string lcAfter)
        {
            // This update runs after Firm7's insert of the setup row, because lcExtraSql is
            // appended last. It overrides that row's 23:59:59 end time for this case.
            Firm7("update tblsetupparameters set cdelrequestendtime = '" + lcEndTime + "' where cfirmnumber = '7';"
                + "delete from getcompanylisttable where cscripcode like 'S7%';"
                + "insert into getcompanylisttable values ('S701', 'Seven Steel', 'INE777A01017');"
                + "delete from tblholidaymaster where cfirmnumber = '7';"
                + (lbHoliday ? "insert into tblholidaymaster values ('7', trunc(sysdate));" : ""));
            string lcAnswer;
            // The holiday row is for today, so the finally block removes it even when the call
            // throws, keeping it out of later tests.
            try
            {
                lcAnswer = new TelteZaClass().getCompanyListable(Firm, "C701", "Offer", Data, Year, Branch);
            }
            finally
            {
                Db.Exec("ldbo", "delete from tblholidaymaster where cfirmnumber = '7'");
            }
            string[] laParts = lcAnswer.Split('~');
            Assert.Equal("99", laParts[0]);
            Assert.Contains("{\"CSCRIPCODE\":\"S701\",\"CSCRIPNAME\":\"Seven Steel\",\"CISINCODE\":\"INE777A01017\"}", laParts[1]);
            // The expected date is worked out in the database with fn_nexttradedate from today or
            // yesterday. Without a holiday and with end time 23:59:59 the base is yesterday; a
            // holiday, or end time 00:00:00, moves the base to today.
            Assert.Equal(Db.Scalar("ldbo", "select to_char(fn_nexttradedate(to_char(" + lcAfter + ", 'ddMonyyyy'), 1, 0), 'dd/MM/yyyy')"), laParts[2]);
            Assert.Equal(1L, Options("Get Offer For Buy/Sell"));
        }

        [Fact]
        public void GetCompanyLogoGivesTheFirmsLogo()
        {
            Firm7();
            // The stream the call returns must match the inserted bytes exactly.
            Assert.Equal(Logo, new TelteZaClass().getCompanyLogo(Firm, Year, Branch, Data).ToArray());
        }

        [Fact]
        public void GetCompanyDetailsGivesTheFirmsRecord()
        {
            Firm7();
            // The firm's record is expected as the same "|"-joined string the reports return in
            // their company out parameter.
            Assert.Equal(Company, new TelteZaClass().getCompanyDetails(Firm, Year, Branch, Data));
        }
    }
}
