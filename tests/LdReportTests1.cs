/*
 * Tests the LD report jobs for firm 6 on the ldbo database, with client codes starting C6 so every
 * delete can use like 'C6%' and leave other firms alone. Firm6 resets firm behaviour, option
 * history and the client print row, then runs the extra SQL a test passes, so each setup helper
 * chains its own tables onto the same reset. Jobs answer in one of two shapes. One is a
 * tilde-separated string whose second field names the written file; the other returns a path
 * directly, with logo, company and status text through out parameters. ReadDownload and AssertZip
 * check the XML and zip on disk, and HistoryRefused makes the option history insert fail through a
 * temporary trigger so that error answers can be tested.
 */
using System;
using System.IO;
using Xunit;

namespace TelteZa.Tests
{
    /// <summary>
    /// LD report jobs answered from the Clientlogin stand-in (AgeingFundingTrades.cs, InvestorWise.cs, DeliveryNotionalSpanPortfolio.cs), on firm 6's rows (clients C6xx).
    /// </summary>
    public class LdReportTests1
    {
        /// <summary>
        /// Data is also built into the pipe-joined login string that the span margin jobs take.
        /// </summary>
        private const string Firm = "6", Year = "2425", Branch = "HO", Data = "127.0.0.1:3306/ldbo";
        private static readonly string Download = Db.Download;

        // Firm 6's own rows: firm behaviour, option history, client print information and company details.
        private static void Firm6(string lcExtraSql)
        {
            // Option history is emptied for firm 6 so that a test can count the rows written by a
            // single job call.
            Db.Exec("ldbo", "delete from tblfirmbehaviour where cfirmnumber = '6'; insert into tblfirmbehaviour values ('6', 1);"
                + "delete from tbloptionhistory where cfirmnumber = '6';"
                + "delete from getclientprintinformation where oowncode like 'C6%';"
                + "insert into getclientprintinformation (oowncode, cclientname, ctermcode, cbranchcode) values ('C601', 'Six One Traders', 'T61', 'HO');"
                + lcExtraSql);
        }

        private static string ReadDownload(string lcFile)
        {
            // A job answer gives either a bare name, which lives in Db.Download with .xml added,
            // or a full path, which is used as it stands.
            string lcPath = Path.IsPathRooted(lcFile) ? lcFile : Path.Combine(Download, lcFile + ".xml");
            // The path is the failure message, so a missing file shows where it was looked for.
            Assert.True(File.Exists(lcPath), lcPath);
            return File.ReadAllText(lcPath);
        }

        private static void AssertZip(string lcName)
        {
            // Only the zip's existence is checked, not its content.
            Assert.True(File.Exists(Path.Combine(Download, lcName + ".zip")), lcName + ".zip");
        }

        [Fact]
        public void GetAgeingAcrossYearReportsTheNextTradedDay()
        {
            // 13/06/2025 is a Friday, and the job is expected to report the row of Monday 16/06,
            // the next traded day, not the Wrong Day row dated 13/06.
            Firm6("delete from ageingacrossyear where cclientcode like 'C6%';"
                + "insert into ageingacrossyear values ('C601', DATE '2025-06-16', 'Six One Traders', 6601.50, 100, 200, 300, 400, 500);"
                + "insert into ageingacrossyear values ('C601', DATE '2025-06-13', 'Wrong Day', 1, 1, 1, 1, 1, 1);");
            string lcAnswer = new TelteZaClass().getAgeingAcrossYear(Firm, "13/06/2025", "C601", Branch, Year, Data);
            string[] laParts = lcAnswer.Split('~');
            Assert.Equal("99", laParts[0]);
            Assert.Contains("6601.5", laParts[2]);
            Assert.DoesNotContain("Wrong Day", lcAnswer);
            // The seventh field holds the date the figures belong to, as dd/MM/yyyy.
            Assert.Equal("16/06/2025", laParts[6]);
            Assert.Contains("Six One Traders", ReadDownload(laParts[1]));
            AssertZip(laParts[1]);
            // One call writes exactly one option history row for the client.
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("ldbo", "select count(*) from tbloptionhistory where cfirmnumber = '6' and cclientcode = 'C601'")));
        }

        [Fact]
        public void GetNBFCFuncdingRunsSummaryAndDetail()
        {
            Firm6("delete from nbfcctrl where cclientcode like 'C6%';"
                + "insert into nbfcctrl values ('C601', DATE '2025-06-13', 1, 'Funds Summary Six', 6611);"
                + "insert into nbfcctrl values ('C601', DATE '2025-06-13', 2, 'Funds Detail Six', 6622);");
            // One answer carries two reports, summary and then detail, each as a name field
            // followed by its data field.
            string[] laParts = new TelteZaClass().getNBFCFuncding(Firm, "13/06/2025", "C601", Branch, Year, Data).Split('~');
            Assert.Equal("99", laParts[0]);
            // Names start with NBFCFunding_ followed by the report number.
            Assert.StartsWith("NBFCFunding_1", laParts[1]);
            Assert.Contains("Funds Summary Six", laParts[2]);
            Assert.DoesNotContain("Funds Detail Six", laParts[2]);
            Assert.StartsWith("NBFCFunding_2", laParts[3]);
            Assert.Contains("Funds Detail Six", laParts[4]);
            Assert.Contains("6611", ReadDownload(laParts[1]));
            Assert.Contains("6622", ReadDownload(laParts[3]));
            AssertZip(laParts[1]);
            AssertZip(laParts[3]);
        }

        // Cash settlement 2025661 and F&O settlement F2025662 run on 13/06/2025; C601 traded in both.
        private static void Trades6()
        {
            // The like '%66%' delete clears both settlement numbers. The cash settlement opens and
            // closes on 13/06 and the F&O one spans 09/06 to 27/06, so both cover the trade date.
            Firm6("delete from settlementmaster where csettlementno like '%66%';"
                + "insert into settlementmaster values ('C', '2025661', DATE '2025-06-13', DATE '2025-06-13');"
                + "insert into settlementmaster values ('F', 'F2025662', DATE '2025-06-09', DATE '2025-06-27');"
                + "delete from cashplusfotransaction where cclientcode like 'C6%';"
                + "insert into cashplusfotransaction values ('C601', 'C', '2025661', DATE '2025-06-13', 'SIXCASH', 'Six Cash Ltd', 'B', 66, 10.5, 693);"
                + "insert into cashplusfotransaction values ('C601', 'F', 'F2025662', DATE '2025-06-13', 'SIXFUT', 'Six Future Jun', 'S', 25, 20, 500);");
        }

        [Theory]
        [InlineData("Cash", "Six Cash Ltd", "Six Future Jun")]
        [InlineData("Derivative", "Six Future Jun", "Six Cash Ltd")]
        public void DisplaytradesKeepsTheChosenSegment(string lcMenu, string lcShown, string lcHidden)
        {
            Trades6();
            // lcMenu picks the segment, Cash keeping only the C trade and Derivative only the F
            // trade, and the file name starts with the menu word.
            string lcAnswer = new TelteZaClass().displaytrades(Firm, 1, "13/06/2025", "C601", "", Branch, Year, Data, lcMenu);
            Assert.StartsWith("99~", lcAnswer);
            Assert.Contains(lcShown, lcAnswer);
            Assert.DoesNotContain(lcHidden, lcAnswer);
            string lcName = lcAnswer.Split('~')[1];
            Assert.StartsWith(lcMenu, lcName);
            Assert.Contains(lcShown, ReadDownload(lcName));
            AssertZip(lcName);
        }

        [Fact]
        public void DisplaytradesAnswersASettlementLookupFailure()
        {
            Trades6();
            var loClass = new TelteZaClass();
            // LdUser.ConnectTo points the settlement lookup at a missing database; the answer is
            // 01 and carries that database's name from the failure.
            loClass.LdUser.ConnectTo = "127.0.0.1:3306/nosuchdb6";
            string lcAnswer = loClass.displaytrades(Firm, 1, "13/06/2025", "C601", "", Branch, Year, Data, "Cash");
            Assert.StartsWith("01~", lcAnswer);
            Assert.Contains("nosuchdb6", lcAnswer);
        }

        [Theory]
        [InlineData("Cash", "Six Cash Ltd", "Six Future Jun")]
        [InlineData("Derivative", "Six Future Jun", "Six Cash Ltd")]
        public void GetCashDervTradesWritesTheChosenSegment(string lcMenu, string lcShown, string lcHidden)
        {
            Trades6();
            // This form returns the XML path itself and gives its status through lcDllError, which
            // starts 99 on success.
            string lcPath = new TelteZaClass().getCashDervTrades(Firm, 1, "13/06/2025", "C601", "", Branch, Year, Data, lcMenu,
                out MemoryStream loLogo, out string lcCompany, out string lcDllError);
            Assert.StartsWith("99", lcDllError);
            string lcXml = ReadDownload(lcPath);
            Assert.Contains(lcShown, lcXml);
            Assert.DoesNotContain(lcHidden, lcXml);
        }

        // C601's portfolio, profit and loss, and ledger (a receipt and a journal) in June 2025.
        private static void Portfolio6()
        {
            Firm6("delete from getglobalportfolio where cclientcode like 'C6%';"
                + "insert into getglobalportfolio values ('C601', DATE '2025-06-10', 'SIXCASH', 'Six Cash Ltd', 66, 10, 12, 792, 132);"
                + "delete from geteachtranprofitloss where cclientcode like 'C6%';"
                + "insert into geteachtranprofitloss values ('C601', 'SIXPL', 'Six Profit Ltd', 6, DATE '2025-06-02', 100, DATE '2025-06-11', 166, 0, 0, 6.6, 0);"
                + "delete from getfinancialstatement where cclientcode like 'C6%';"
                + "insert into getfinancialstatement values ('6', 'C601', DATE '2025-06-12', 'RE0000661', 0, 6601, 'Six Receipt', 'NSE', 'RE', 0, '', '', '');"
                + "insert into getfinancialstatement values ('6', 'C601', DATE '2025-06-12', 'JV0000662', 6602, 0, 'Six Journal', 'NSE', 'JV', 0, '', '', '');");
        }

        [Fact]
        public void GetPortPercentageWritesPortfolioCostsAndLedger()
        {
            Portfolio6();
            // The three dates are from, to and year start, ahead of the flag and client. The one
            // XML holds portfolio, profit and loss, and the ledger under a tblPayRec element.
            string lcPath = new TelteZaClass().getPortPercentage(Firm, "01/06/2025", "30/06/2025", "01/04/2025", 1, "C601", Branch, Year, Data, "Portfolio",
                out MemoryStream loLogo, out string lcCompany, out string lcDllError, out string lcClientName);
            Assert.Equal("Six One Traders", lcClientName);
            string lcXml = ReadDownload(lcPath);
            Assert.Contains("Six Cash Ltd", lcXml);
            Assert.Contains("Six Profit Ltd", lcXml);
            Assert.Contains("<tblPayRec>", lcXml);
            Assert.Contains("Six Receipt", lcXml);
            Assert.Contains("Six Journal", lcXml);
        }

        [Fact]
        public void GetglobalportfolioAnswersPortfolioCostsAndLedger()
        {
            Portfolio6();
            // The answer splits into status, file name, portfolio, two profit-and-loss parts,
            // receipts and journals. Receipts and journals are told apart by voucher type, RE
            // versus JV.
            string[] laParts = new TelteZaClass().getglobalportfolio(Firm, "01/06/2025", "30/06/2025", "01/04/2025", 1, "C601", Branch, Year, Data, "Portfolio").Split('~');
            Assert.Equal("99", laParts[0]);
            Assert.Contains("Six Cash Ltd", laParts[2]);
            Assert.Contains("Six Profit Ltd", laParts[3]);
            Assert.Contains("Six Profit Ltd", laParts[4]);
            Assert.Contains("Six Receipt", laParts[5]);
            Assert.DoesNotContain("Six Journal", laParts[5]);
            Assert.Contains("Six Journal", laParts[6]);
            Assert.Contains("Six Cash Ltd", ReadDownload(laParts[1]));
            AssertZip(laParts[1]);
        }

        private static void SpanMargin6()
        {
            // There are two days of margin rows so the job can be shown to keep only 13/06; 13203
            // is 6601 + 6602, the day's total column.
            Firm6("delete from getclientspanmargin where cclientcode like 'C6%';"
                + "insert into getclientspanmargin values ('C601', DATE '2025-06-13', 'NSE', 6601, 6602, 13203);"
                + "insert into getclientspanmargin values ('C601', DATE '2025-06-12', 'NSE', 1, 1, 2);");
        }

        [Fact]
        public void GetSpanMarginBreakUpWritesTheDaysMargin()
        {
            SpanMargin6();
            // These jobs take one pipe-joined string instead of separate arguments: firm, two
            // fields passed as x, the data string and the year.
            string lcPath = new TelteZaClass().getSpanMarginBreakUp("13/06/2025", 1, "C601", "Span", Branch, Firm + "|x|x|" + Data + "|" + Year,
                out MemoryStream loLogo, out string lcCompany, out string lcDllError);
            string lcXml = ReadDownload(lcPath);
            Assert.Contains("13203", lcXml);
            // A 12/06 row that got through would put its date in the XML.
            Assert.DoesNotContain("2025-06-12", lcXml);
        }

        [Fact]
        public void GetClientSpanMarginAnswersTheDaysMargin()
        {
            SpanMargin6();
            string[] laParts = new TelteZaClass().getClientSpanMargin("13/06/2025", 1, "C601", "Span", Branch, Firm + "|x|x|" + Data + "|" + Year).Split('~');
            Assert.Equal("99", laParts[0]);
            Assert.Contains("13203", laParts[2]);
            Assert.DoesNotContain("2025-06-12", laParts[2]);
            Assert.Contains("13203", ReadDownload(laParts[1]));
            AssertZip(laParts[1]);
        }

        [Fact]
        public void GetClientMasterAnswersTheClientsRow()
        {
            // C602 has only its code and name set, and it must not appear when C601 is asked for.
            Firm6("delete from clientmaster where cclientcode like 'C6%';"
                + "insert into clientmaster (cclientcode, cclientname, cpanno, cemailid) values ('C601', 'Six One Traders', 'SIXPAN661A', 'c601@localhost');"
                + "insert into clientmaster (cclientcode, cclientname) values ('C602', 'Six Two Traders');");
            string lcAnswer = new TelteZaClass().getClientMaster(Firm, Year, Branch, "C601", Data);
            Assert.StartsWith("99~", lcAnswer);
            Assert.Contains("SIXPAN661A", lcAnswer);
            Assert.DoesNotContain("Six Two Traders", lcAnswer);
        }

        [Fact]
        public void GetUltimateDelvStatusWritesTheDeliveries()
        {
            Firm6("delete from netfinaldelivery where cclientcode like 'C6%';"
                + "insert into netfinaldelivery values ('C601', DATE '2025-06-13', 'SIXDLV', 'Six Delivery Ltd', 'INE000006601', 66, 60, 6);");
            // Client name and terminal come back through out parameters, read from the print
            // information row that Firm6 inserts.
            string lcPath = new TelteZaClass().getUltimateDelvStatus("C601", "13/06/2025", Firm, Year, Branch, Data, "Ultimate Delivery",
                out MemoryStream loLogo, out string lcCompany, out string lcDllError, out string lcClientName, out string lcTerminal);
            Assert.Equal("Six One Traders", lcClientName);
            Assert.Equal("T61", lcTerminal);
            // The delivery's ISIN must reach the XML.
            Assert.Contains("INE000006601", ReadDownload(lcPath));
        }

        // Client C6H9's option history rows are refused by the table, as a failing history write answers.
        private static string HistoryRefused(Func<string> loCall)
        {
            // The trigger refuses only C6H9 inserts, so other clients' history writes still work
            // while it exists; SQLSTATE 45000 raises a user error with the given text.
            Db.Exec("ldbo", "CREATE OR REPLACE TRIGGER tz6_history_refused BEFORE INSERT ON tbloptionhistory FOR EACH ROW"
                + " BEGIN IF :NEW.cclientcode = 'C6H9' THEN SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'History refused C6H9'; END IF; END;");
            // The trigger is dropped in finally so that a failing call or assertion does not leave
            // it blocking later tests.
            try { return loCall(); }
            finally { Db.Exec("ldbo", "DROP TRIGGER IF EXISTS tz6_history_refused"); }
        }

        [Fact]
        public void GetUltimateDelvStatusAnswersTheHistoryFailure()
        {
            Firm6("delete from netfinaldelivery where cclientcode like 'C6%';"
                + "insert into netfinaldelivery values ('C6H9', DATE '2025-06-13', 'SIXDLV', 'Six Delivery Ltd', 'INE000006609', 66, 60, 6);");
            // The job is expected to put the trigger's message in a 01 answer rather than return a
            // path.
            string lcAnswer = HistoryRefused(() => new TelteZaClass().getUltimateDelvStatus("C6H9", "13/06/2025", Firm, Year, Branch, Data, "Ultimate Delivery",
                out MemoryStream loLogo, out string lcCompany, out string lcDllError, out string lcClientName, out string lcTerminal));
            Assert.StartsWith("01~", lcAnswer);
            Assert.Contains("History refused C6H9", lcAnswer);
        }

        [Theory]
        [InlineData("LD Notional Cash Segment", "Six Cash Ltd", "Six Future Jun")]
        [InlineData("LD Notional Derivative Segment", "Six Future Jun", "Six Cash Ltd")]
        [InlineData("LD Notional", "Six Cash Ltd", "")]
        public void GetNotionalProfitLossWritesTheChosenSegments(string lcMenu, string lcShown, string lcHidden)
        {
            // Settlement type N carries the cash row and FU the future on 13/06. The third
            // position sits on settlement 2025669, which has no master row for the day, so it must
            // never appear.
            Firm6("delete from ldfibs where firmnumber = '6';"
                + "insert into ldfibs (firmnumber, oowncode, ctermcode, fibsacct, brcode) values ('6', 'C601', 'T61', 'Six One Traders', 'HO');"
                + "delete from getsettlementmaster where vallan in (2025661, 2025662);"
                + "insert into getsettlementmaster values (DATE '2025-06-13', 'NSE', 'N', 2025661);"
                + "insert into getsettlementmaster values (DATE '2025-06-13', 'NSE', 'FU', 2025662);"
                + "delete from cashplusfonetoutstandingposition where cclientcode like 'C6%';"
                + "insert into cashplusfonetoutstandingposition values ('C601', 'NSE', 'N', 2025661, 'SIXCASH', 'Six Cash Ltd', 66, 693, 0, 0, 66, 693);"
                + "insert into cashplusfonetoutstandingposition values ('C601', 'NSE', 'FU', 2025662, 'SIXFUT', 'Six Future Jun', 0, 0, 25, 500, -25, -500);"
                + "insert into cashplusfonetoutstandingposition values ('C601', 'NSE', 'N', 2025669, 'SIXOLD', 'Six Old Settlement', 1, 1, 0, 0, 1, 1);");
            // Most leading arguments are zeros and empties. Both dates are 13/06, the client is
            // C601, and lcMenu chooses cash, derivative or both.
            string lcPath = new TelteZaClass().getNotionalProfitLoss(0, "", 0, "", 0, 0, "13/06/2025", "13/06/2025", 0, 1, 0, "", "", "C601", "", 0, "", "", true,
                Firm, Year, Branch, Data, lcMenu, out string lcClientName, out string lcTerminal, out string lcBranch,
                out MemoryStream loLogo, out string lcCompany, out string lcDllError);
            Assert.Equal("Six One Traders", lcClientName);
            Assert.Equal("T61", lcTerminal);
            Assert.Equal("HO", lcBranch);
            string lcXml = ReadDownload(lcPath);
            Assert.Contains(lcShown, lcXml);
            // An empty lcHidden marks the combined menu, where both segments must appear.
            if (lcHidden != "") Assert.DoesNotContain(lcHidden, lcXml);
            else Assert.Contains("Six Future Jun", lcXml);
            Assert.DoesNotContain("Six Old Settlement", lcXml);
        }

        // 20/06/2025 runs only cash settlement 2025663.
        [Fact]
        public void GetNotionalProfitLossWritesADayOfCashSettlementsOnly()
        {
            // Only the 20/06 master rows are replaced, so the 13/06 rows that other tests insert
            // stay in place.
            Firm6("delete from getsettlementmaster where ddate = DATE '2025-06-20';"
                + "insert into getsettlementmaster values (DATE '2025-06-20', 'NSE', 'N', 2025663);"
                + "delete from cashplusfonetoutstandingposition where cclientcode like 'C6%';"
                + "insert into cashplusfonetoutstandingposition values ('C601', 'NSE', 'N', 2025663, 'SIXCASH', 'Six Cash Friday', 6, 63, 0, 0, 6, 63);");
            string lcPath = new TelteZaClass().getNotionalProfitLoss(0, "", 0, "", 0, 0, "20/06/2025", "20/06/2025", 0, 1, 0, "", "", "C601", "", 0, "", "", true,
                Firm, Year, Branch, Data, "LD Notional", out string lcClientName, out string lcTerminal, out string lcBranch,
                out MemoryStream loLogo, out string lcCompany, out string lcDllError);
            Assert.Contains("Six Cash Friday", ReadDownload(lcPath));
        }

        [Fact]
        public void GetNotionalProfitLossAnswersTheHistoryFailure()
        {
            Firm6("delete from getsettlementmaster where vallan in (2025661, 2025662);"
                + "insert into getsettlementmaster values (DATE '2025-06-13', 'NSE', 'N', 2025661);"
                + "insert into getsettlementmaster values (DATE '2025-06-13', 'NSE', 'FU', 2025662);"
                + "delete from cashplusfonetoutstandingposition where cclientcode like 'C6%';"
                + "insert into cashplusfonetoutstandingposition values ('C6H9', 'NSE', 'N', 2025661, 'SIXCASH', 'Six Cash Ltd', 66, 693, 0, 0, 66, 693);");
            // C6H9 has a position on a settlement of the day, so the job reaches the history write
            // and meets the trigger.
            string lcAnswer = HistoryRefused(() => new TelteZaClass().getNotionalProfitLoss(0, "", 0, "", 0, 0, "13/06/2025", "13/06/2025", 0, 1, 0, "", "", "C6H9", "", 0, "", "", true,
                Firm, Year, Branch, Data, "LD Notional", out string lcClientName, out string lcTerminal, out string lcBranch,
                out MemoryStream loLogo, out string lcCompany, out string lcDllError));
            Assert.StartsWith("01~", lcAnswer);
            Assert.Contains("History refused C6H9", lcAnswer);
        }
    }
}
