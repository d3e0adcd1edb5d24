// Plain stand-in for the back office's report engine (clientlevel.Thinclientlevel.Clientlogin), which is
// not rebuilt. Each report method runs one SELECT, through the Cliole it is given, on a stand-in table
// named after it (stubs/db/ldbo.clientlogin.sql), filtered by the client code, dates and where-fragment
// it is given; the two save methods load the XML file they are given into their table (PaymentReq_Save
// into the LD table tblpayrequest). Each sets
// loConn.gcErrormessage to "99" or "01~" + the error (and then returns null / false).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Oracle.ManagedDataAccess.Client;

namespace clientlevel.Thinclientlevel
{
    public class Clientlogin
    {
        public DataTable Ageingacrossyear(DateTime ldTranDate, int lnFirstCol, int lnSeconCol, int lnThirdCol, int lnAge, int lnForthCol, int lnFifthCol, int lnSixthCol, Cliole loConn, int lnSeventhCol, int lnEighthCol, int lnNinthCol, int lnTenthCol, int lnElevenCol, int lnTwelveCol, int lnMaxTunOverLimit, int lnOnlyYear, int lnSelfPerDb, int lnFt, out string lcSwitch, out string lcPrint, int lnRowCount, string lcClientcode, double lnPreQualify, out string lcSAudit)
        {
            lcSwitch = lcPrint = lcSAudit = "";
            return Select(loConn, "select * from ageingacrossyear where cclientcode = :CLIENT and ddate = :TRANDATE",
                "CLIENT", lcClientcode, "TRANDATE", ldTranDate);
        }

        public DataSet Clientmaster(int ln1, Cliole loConn, string lcClientcode)
        {
            return InSet(Select(loConn, "select * from clientmaster where cclientcode = :CLIENT", "CLIENT", lcClientcode), "Clientmaster");
        }

        public DataTable Nbfcctrl(int ln1, int ln2, string lc3, DateTime ldVDate, int lnNBFCSum, DateTime ldFromDate, DateTime ldToDate, Cliole loConn, int lnClickStatus, string lcClientcode)
        {
            // lnNBFCSum: 1 = funds summary, 2 = funds detail.
            return Select(loConn, "select * from nbfcctrl where cclientcode = :CLIENT and nnbfcsum = :NBFCSUM and ddate between :FROMDATE and :TODATE",
                "CLIENT", lcClientcode, "NBFCSUM", lnNBFCSum, "FROMDATE", ldFromDate, "TODATE", ldToDate);
        }

        public DataTable NetFinaldelivery(int tnBookType, string lcFirmnumber, DateTime ldToDate, int tnIgnoreBrokercode, string lcClientcode, string lc6, Cliole loConn, int ln8, string lc9, int ln10)
        {
            return Select(loConn, "select * from netfinaldelivery where cclientcode = :CLIENT and ddate = :TODATE",
                "CLIENT", lcClientcode, "TODATE", ldToDate);
        }

        public DataTable Offerforbuymarketinstruction(DateTime ldPOADate, string lcScripCode, Cliole loConn, string lcClientCode)
        {
            return Select(loConn, "select * from offerforbuymarketinstruction where cclientcode = :CLIENT and dpoadate = :POADATE"
                + (string.IsNullOrWhiteSpace(lcScripCode) ? "" : " and cscripcode = :SCRIP"),
                "CLIENT", lcClientCode, "POADATE", ldPOADate, "SCRIP", lcScripCode);
        }

        // Each request of the caller's XML (table dtPymtReq) becomes an unprocessed request of today in tblpayrequest.
        public bool PaymentReq_Save(string lcXmlFilePath, string lcDestPath, int ln3, string lcBranchId, Cliole loConn, string lcClientCode)
        {
            try
            {
                var loSet = new DataSet();
                loSet.ReadXml(lcXmlFilePath);
                foreach (DataRow loRow in loSet.Tables[0].Rows)
                {
                    using (var loCmd = new OracleCommand("insert into tblpayrequest (cclientcode, drequestdate, crequestprocessed, ntoken, cbankcode, namount,"
                        + " cfirmbank, cpaymentmode, cbankaccnumber, cifsccode, cbranchid) values (:CLIENTCODE, trunc(sysdate), 'N', :TOKEN, :BANKCODE,"
                        + " :RECEIVEDAMT, :FIRMBANK, :PAYMENTMODE, :BANKACCNUMBER, :CIFSCCODE, :BRANCHID)", loConn.gcConn) { BindByName = true })
                    {
                        foreach (string lcColumn in new[] { "ClientCode", "Token", "BankCode", "ReceivedAmt", "FirmBank", "PaymentMode", "BankAccNumber", "cIfsccode" })
                            loCmd.Parameters.Add(new OracleParameter { ParameterName = lcColumn.ToUpperInvariant(), Value = loRow[lcColumn] });
                        loCmd.Parameters.Add(new OracleParameter { ParameterName = "BRANCHID", Value = lcBranchId });
                        loCmd.ExecuteNonQuery();
                    }
                }
                loConn.gcErrormessage = "99";
                return true;
            }
            catch (Exception ex)
            {
                loConn.gcErrormessage = "01~" + ex.Message;
                return false;
            }
        }

        public DataTable Paymentrequest(DateTime ldLoginDate, DateTime ldLoginMinDate, DateTime ldBulkContFrom, Cliole loConn, string lcClientcode)
        {
            return Select(loConn, "select * from paymentrequest where cclientcode = :CLIENT and ddate between :LOGINDATE and :BULKCONTFROM",
                "CLIENT", lcClientcode, "LOGINDATE", ldLoginDate, "BULKCONTFROM", ldBulkContFrom);
        }

        public DataTable Sttcalculation(int tnstype, string lcClientcode, DateTime ldFrom, DateTime ldTo, Cliole loConn, string lcExchangeOperation)
        {
            return Select(loConn, "select * from sttcalculation where oowncode = :CLIENT and ddate between :FROMDATE and :TODATE",
                "CLIENT", lcClientcode, "FROMDATE", ldFrom, "TODATE", ldTo);
        }

        public DataTable cashplusfonetoutstandingposition(int lnAngleselection, string lcClientcode, string lc3, string lc4, string lc5, string lc6, string lc7, string lcCashWhere, string lcFoWhere, Cliole loConn, string lc11, bool lbIgnoreBf)
        {
            // lcCashWhere tests Sauda.*, lcFoWhere FOSauda.*; an empty fragment leaves its segment out.
            var loParts = new List<string>();
            if (!string.IsNullOrWhiteSpace(lcCashWhere)) loParts.Add("select * from cashplusfonetoutstandingposition Sauda where Sauda.cclientcode = :CLIENT " + lcCashWhere);
            if (!string.IsNullOrWhiteSpace(lcFoWhere)) loParts.Add("select * from cashplusfonetoutstandingposition FOSauda where FOSauda.cclientcode = :CLIENT " + lcFoWhere);
            if (loParts.Count == 0) loParts.Add("select * from cashplusfonetoutstandingposition where 1 = 0");
            return Select(loConn, string.Join(" union all ", loParts), "CLIENT", lcClientcode);
        }

        public DataTable cashplusfotransaction(int lnAngleSelection, string lcClientcode, string lc3, string lc4, string lc5, string lc6, string lc7, string lcSettNoF, string lcSettNo, Cliole loConn, int ln11, string lc12, string lcOrderType)
        {
            // lcSettNoF / lcSettNo: quoted cash / F&O settlement numbers ("'2024123','2024124'"), empty = not this segment.
            var loParts = new List<string>();
            if (!string.IsNullOrWhiteSpace(lcSettNoF)) loParts.Add("(csegment = 'C' and csettlementno in (" + lcSettNoF + "))");
            if (!string.IsNullOrWhiteSpace(lcSettNo)) loParts.Add("(csegment = 'F' and csettlementno in (" + lcSettNo + "))");
            if (loParts.Count == 0) loParts.Add("1 = 0");
            return Select(loConn, "select * from cashplusfotransaction where cclientcode = :CLIENT and (" + string.Join(" or ", loParts) + ") order by ddate, csettlementno",
                "CLIENT", lcClientcode);
        }

        public DataTable getBilldata(int Printed, string lcExchCode, int lcMainBranchCode, string lcBooktype, int lcRowOption, int fnSetl, int nRepType, int nRepOrder, int lcPrintNetBrkg, string tcClientCodes, Cliole loConn, string tcBranchCode, bool lb13, string DrCrMarker, string DrCrMarker1, string CrDrMarker, string CrDrMarker1, int lcContracte_Varified, DateTime ldFrom, DateTime ldTo)
        {
            // One bill table (alias Dbill) stands for the cash/F&O debit/credit bills; the other three
            // fragments repeat DrCrMarker's test on the other bills' aliases.
            return Select(loConn, "select * from getbilldata Dbill where Dbill.cclientcode = :CLIENT and Dbill.ddate between :FROMDATE and :TODATE " + DrCrMarker,
                "CLIENT", tcClientCodes, "FROMDATE", ldFrom, "TODATE", ldTo);
        }

        public DataTable getClientprintinformation(Cliole loConn, string tcWhereClause, int lnReportType, int lnNoOptions, int lnPirTypeOptn)
        {
            // tcWhereClause tests Ldfibs.Oowncode.
            return Select(loConn, "select Ldfibs.oowncode cclientcode, Ldfibs.cclientname, Ldfibs.ctermcode, Ldfibs.cbranchcode, Ldfibs.cfamilycode,"
                + " Ldfibs.address1, Ldfibs.address2, Ldfibs.address3, Ldfibs.city, Ldfibs.ccorraddress1, Ldfibs.ccorraddress2, Ldfibs.ccorraddress3,"
                + " Ldfibs.city1, Ldfibs.ncorrpincode, Ldfibs.ccorrstate, Ldfibs.ccorrcountry from getclientprintinformation Ldfibs where 1 = 1 " + tcWhereClause);
        }

        public DataTable getClientsegactivate(int ln1, int ln2, string lc3, string lcWhere, string lc5, string lcBackend, Cliole loConn, DateTime ldStart, DateTime ldEnd, int ln10, string lcQuote, int ln12, int ln13, int ln14)
        {
            // lcWhere tests tblClientactivate.cClientcode; segments activated by the end date.
            return Select(loConn, "select * from getclientsegactivate tblClientactivate where tblClientactivate.dactivationdate <= :ENDDATE " + lcWhere,
                "ENDDATE", ldEnd);
        }

        public DataTable getClientspanmargin(DateTime ldDate, int lnAngleselection, string lcClientCode, DateTime ldPrevDate, Cliole loConn)
        {
            return Select(loConn, "select * from getclientspanmargin where cclientcode = :CLIENT and ddate = :MARGINDATE",
                "CLIENT", lcClientCode, "MARGINDATE", ldDate);
        }

        public DataTable getCompanyListtable(int ln1, int ln2, string lc3, string lc4, Cliole loConn)
        {
            return Select(loConn, "select * from getcompanylisttable order by cscripname");
        }

        public DataTable getFinancialstatement(DateTime ldStart, DateTime ldEnd, int lnUsedp, int lnBillType, int lnReportType, string lcBackOffice, string lcClientcode, int lnNoOptions, int lnPirTypeOptn, int lnExchangeOptn2, string lcExchangeCode, string lcFirmnumber, Cliole loConn, string lcWhere, bool lb15)
        {
            // lcWhere tests Ledger.Voucher, Ledger.Firmnumber or Ledger.booktype.
            return Select(loConn, "select Ledger.cclientcode, Ledger.ddtoftran, Ledger.voucher cvoucher, Ledger.ndamount, Ledger.ncamount, Ledger.cdescript,"
                + " Ledger.cexchange, Ledger.booktype cbooktype, Ledger.nvallan, Ledger.cspecial, Ledger.ccheque, Ledger.cbankcode"
                + " from getfinancialstatement Ledger where Ledger.cclientcode = :CLIENT and Ledger.ddtoftran between :FROMDATE and :TODATE " + lcWhere
                + " order by Ledger.ddtoftran, Ledger.voucher",
                "CLIENT", lcClientcode, "FROMDATE", ldStart, "TODATE", ldEnd);
        }

        public DataTable getSettlementmaster(int ln1, int lnUsageType, string lc3, string lc4, int ln5, DateTime ldDate, Cliole loConn)
        {
            return Select(loConn, "select * from getsettlementmaster where ddate = :SETTDATE", "SETTDATE", ldDate);
        }

        public DataTable getbillsummaryinformation(int ln1, string lcClientCode, Cliole loConn)
        {
            return Select(loConn, "select * from getbillsummaryinformation where cclientcode = :CLIENT", "CLIENT", lcClientCode);
        }

        public DataTable geteachtranprofitloss(int tnIscrp, string tctablename, int tlOsl, string tcRecord, int tnstt, int tnrec, DateTime fdtrd, DateTime ltdtrd, int tnSettType, int tnIchq, int tlsave, string tcType, string tcClientcode, string tcRecords, string tcSeries, Cliole loConn, string tcwhereclause, int tnMain, DateTime ltdtld, bool tluptomaxinterim)
        {
            // The callers pass the firm number (or "") as tcwhereclause, so it is no SQL to append.
            return Select(loConn, "select * from geteachtranprofitloss where cclientcode = :CLIENT and dsaledate between :FROMDATE and :TODATE order by dsaledate",
                "CLIENT", tcClientcode, "FROMDATE", fdtrd, "TODATE", ltdtrd);
        }

        public DataSet getglobalportfolio(DateTime ldFrom, DateTime ldTo, DateTime ldTo2, DateTime ldFinStart, int lnAngleselection, string lcClientcode, Cliole loConn)
        {
            return InSet(Select(loConn, "select * from getglobalportfolio where cclientcode = :CLIENT and ddate between :FROMDATE and :TODATE",
                "CLIENT", lcClientcode, "FROMDATE", ldFrom, "TODATE", ldTo), "Portfolio");
        }

        public DataTable getsetupparameters(int ln1, int ln2, Cliole loConn)
        {
            return Select(loConn, "select * from getsetupparameters");
        }

        public DataTable globalnetoutstandingposition(int lnEntireExch, string lcExchangecode, int lnEntireBookType, string lcBookTypeCode, int lnStartSettlement, int lnEndSettlement, DateTime ldStart, DateTime ldEnd, int lnIgnoreFirmnumber, int lnGMethodType, int lnDatasessionid, string lcBackend, string lcDbfName, string lcSubString, int lnIgnoreExchange, string lcHavingfilter, string lcTransactionType, bool lbIgnorebroughtfowrward, string lcClientcode, int lnYear, int lcYear, DateTime ldPosdate, string lcFirmnumber, Cliole loConn, string lcProdGroupCode, string lcProductGroupCode)
        {
            return Select(loConn, "select * from globalnetoutstandingposition where cclientcode = :CLIENT and ddate between :FROMDATE and :TODATE",
                "CLIENT", lcClientcode, "FROMDATE", ldStart, "TODATE", ldEnd);
        }

        public DataTable globalnetoutstandingposition_incl(int lnEntireExch, string lcExchangecode, int lnEntireBookType, string lcBookTypeCode, int lnStartSettlement, int lnEndSettlement, DateTime ldStart, DateTime ldEnd, int lnIgnoreFirmnumber, int lnGMethodType, int lnDatasessionid, string lcBackend, string lcDbfName, string lcSubString, int lnIgnoreExchange, string lcHavingfilter, string lcTransactionType, bool lbIgnorebroughtfowrward, string lcClientcode, int lnYear, int lcYear, DateTime ldPosdate, string lcFirmnumber, Cliole loConn, string lcProdGroupCode, string lcProductGroupCode)
        {
            return Select(loConn, "select * from globalnetoutstandingposition_incl where cclientcode = :CLIENT and ddate between :FROMDATE and :TODATE",
                "CLIENT", lcClientcode, "FROMDATE", ldStart, "TODATE", ldEnd);
        }

        public bool setOfferforbuyupdate(string lcXmlFileName, Cliole loConn, DateTime ldPOADate)
        {
            return LoadXml(loConn, "offerforbuymarketinstruction", lcXmlFileName, "DPOADATE", ldPOADate);
        }

        // Runs one SELECT with ":NAME" binds (name, value pairs) into a DataTable with UPPERCASE column names.
        private static DataTable Select(Cliole loConn, string lcSql, params object[] laBinds)
        {
            try
            {
                var loTable = new DataTable();
                using (var loCmd = new OracleCommand(lcSql, loConn.gcConn) { BindByName = true })
                {
                    for (int i = 0; i < laBinds.Length; i += 2)
                        loCmd.Parameters.Add(new OracleParameter { ParameterName = (string)laBinds[i], Value = laBinds[i + 1] });
                    using (var loReader = loCmd.ExecuteReader()) loTable.Load(loReader);
                }
                // In two steps: Mono keeps a name that changes only in case registered as it was (DataTable.Merge then doubles the column).
                foreach (DataColumn loColumn in loTable.Columns) { string lcName = loColumn.ColumnName.ToUpperInvariant(); loColumn.ColumnName = lcName + "~"; loColumn.ColumnName = lcName; }
                loConn.gcErrormessage = "99";
                return loTable;
            }
            catch (Exception ex)
            {
                loConn.gcErrormessage = "01~" + ex.Message;
                return null;
            }
        }

        private static DataSet InSet(DataTable loTable, string lcName)
        {
            if (loTable == null) return null;
            loTable.TableName = lcName;
            var loSet = new DataSet();
            loSet.Tables.Add(loTable);
            return loSet;
        }

        // Inserts every row of the XML file's first table (columns by their own names) plus one extra column.
        private static bool LoadXml(Cliole loConn, string lcTable, string lcXmlFile, string lcExtraColumn, object loExtraValue)
        {
            try
            {
                var loSet = new DataSet();
                loSet.ReadXml(lcXmlFile);
                DataTable loXml = loSet.Tables[0];
                var loColumns = loXml.Columns.Cast<DataColumn>().ToList();
                string lcSql = "insert into " + lcTable + " (" + string.Join(", ", loColumns.Select(c => c.ColumnName)) + ", " + lcExtraColumn
                    + ") values (" + string.Join(", ", loColumns.Select(c => ":P" + c.Ordinal)) + ", :EXTRA)";
                foreach (DataRow loRow in loXml.Rows)
                {
                    using (var loCmd = new OracleCommand(lcSql, loConn.gcConn) { BindByName = true })
                    {
                        foreach (DataColumn loColumn in loColumns)
                            loCmd.Parameters.Add(new OracleParameter { ParameterName = "P" + loColumn.Ordinal, Value = loRow[loColumn] });
                        loCmd.Parameters.Add(new OracleParameter { ParameterName = "EXTRA", Value = loExtraValue });
                        loCmd.ExecuteNonQuery();
                    }
                }
                loConn.gcErrormessage = "99";
                return true;
            }
            catch (Exception ex)
            {
                loConn.gcErrormessage = "01~" + ex.Message;
                return false;
            }
        }
    }
}
