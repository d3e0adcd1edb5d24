// Plain stand-in for the DP report layer (Model.*, Model.Authentication, Model.Reports, DAL.Reports): the
// report engine is not rebuilt. Each DAL opens the DP report database with the caller's login and runs one
// SELECT on a stand-in table named after its report (stubs/db/dpreport.reports.sql), filtered by firm,
// client code range and dates, with ":NAME" binds. Report datasets hold a header table (the report's
// parameters) in Tables[0] and the data rows in Tables[1]. EncryptionUtility.Encrypt hands the text back
// unchanged: the stand-in databases keep passwords plain, and no cipher is written.
using System;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;

namespace Model
{
    public static class EncryptionUtility
    {
        public static string Encrypt(string lcPlain) => lcPlain;
    }

    public class FaultDetail
    {
        public string ExceptionStackTrace { get; set; }
    }

    public class CustomException : Exception
    {
        public CustomException(Exception loInner) : base(loInner.Message, loInner)
        {
            FaultDetail = new FaultDetail { ExceptionStackTrace = loInner.ToString() };
        }

        public FaultDetail FaultDetail { get; }
    }
}

namespace Model.Authentication
{
    public class UserSC
    {
        public string DataString { get; set; }
        public string LoginName { get; set; }
        public string Password { get; set; }
    }
}

namespace Model.Reports
{
    public enum ReportOutputType { DataReader, XMLDataset }

    // Search criteria of the holding report.
    public class HoldingSC
    {
        public int NFIRMNUMBER { get; set; }
        public bool IsClientList { get; set; }
        public bool ExcludeDigital { get; set; }
        public bool ExcludeEasy { get; set; }
        public bool ExcludePoa { get; set; }
        public bool IncludeDigital { get; set; }
        public bool IncludeEasy { get; set; }
        public bool IncludePoa { get; set; }
        public bool IsLedgerBalance { get; set; }
        public bool IsNoholding { get; set; }
        public bool IsPermanentAddress { get; set; }
        public bool ShowPledgeHolding { get; set; }
        public bool SHOWVALUATION { get; set; }
        public string CBRANCHCODE { get; set; }
        public string CFROMCLIENTID { get; set; }
        public string CTOCLIENTID { get; set; }
        public string CFROMCLIENTNAME { get; set; }
        public string CTOCLIENTNAME { get; set; }
        public string UDSClients { get; set; }
        public DateTime DMARKETDATE { get; set; }
        public string CEXCHANGE { get; set; }
        public string CFROMFAMILYCODE { get; set; }
        public string CTOFAMILYCODE { get; set; }
        public string FinancialYear { get; set; }
        public string FiredFrom { get; set; }
        public DateTime DFROMDATE { get; set; }
        public string LocalOutputFolder { get; set; }
        public ReportOutputType REPORTOUTPUTTYPE { get; set; }
        public bool ALPHA { get; set; }
        public bool CODE { get; set; }
        public bool NONE { get; set; }
        public string cHoldnm { get; set; }
        public bool ISNEWRATE { get; set; }
    }

    // Search criteria of the transaction statement.
    public class TransactionSC
    {
        public int NFIRMNUMBER { get; set; }
        public bool IsClientList { get; set; }
        public bool ExcludeDigital { get; set; }
        public bool ExcludeEasy { get; set; }
        public bool IncludeDigital { get; set; }
        public bool IncludeEasy { get; set; }
        public bool IsLedgerBalance { get; set; }
        public bool IsPermanentAddress { get; set; }
        public string CBRANCHCODE { get; set; }
        public string CFROMCLIENTID { get; set; }
        public string CTOCLIENTID { get; set; }
        public string CFROMCLIENTNAME { get; set; }
        public string CTOCLIENTNAME { get; set; }
        public string UDSClients { get; set; }
        public string CFROMFAMILYCODE { get; set; }
        public string CTOFAMILYCODE { get; set; }
        public string FinancialYear { get; set; }
        public bool AllHolding { get; set; }
        public bool EntireIsin { get; set; }
        public string FromIsin { get; set; }
        public string ToIsin { get; set; }
        public DateTime DFROMDATE { get; set; }
        public DateTime DTODATE { get; set; }
        public ReportOutputType REPORTOUTPUTTYPE { get; set; }
        public bool ALPHA { get; set; }
        public bool CODE { get; set; }
        public bool NONE { get; set; }
    }

    // Search criteria of the financial statement.
    public class FinancialSC
    {
        public int NFIRMNUMBER { get; set; }
        public bool ExcludeDigital { get; set; }
        public bool IncludeDigital { get; set; }
        public string CBRANCHCODE { get; set; }
        public string CFROMCLIENTID { get; set; }
        public string CTOCLIENTID { get; set; }
        public string CFROMCLIENTNAME { get; set; }
        public string CTOCLIENTNAME { get; set; }
        public string UDSClients { get; set; }
        public string CFROMFAMILYCODE { get; set; }
        public string CTOFAMILYCODE { get; set; }
        public string FinancialYear { get; set; }
        public DateTime DFROMDATE { get; set; }
        public DateTime DTODATE { get; set; }
        public ReportOutputType REPORTOUTPUTTYPE { get; set; }
        public string CSpecialNote { get; set; }
        public bool ALPHA { get; set; }
        public bool CODE { get; set; }
        public bool NONE { get; set; }
    }
}

namespace DAL.Reports
{
    using Model;
    using Model.Authentication;
    using Model.Reports;

    // Shared by the DALs: runs one SELECT with its binds on the user's login, UPPERCASE column names.
    internal static class ReportQuery
    {
        internal static DataTable Run(UserSC loUser, string lcTableName, string lcSql, params (string Name, object Value)[] loBinds)
        {
            try
            {
                using (var loConn = new OracleConnection("User Id=" + loUser.LoginName + ";Password=" + loUser.Password + ";Data Source=" + loUser.DataString))
                {
                    loConn.Open();
                    using (var loCmd = new OracleCommand(lcSql, loConn) { BindByName = true })
                    {
                        foreach (var loBind in loBinds)
                            loCmd.Parameters.Add(new OracleParameter { ParameterName = loBind.Name, Value = loBind.Value ?? DBNull.Value });
                        var loTable = new DataTable(lcTableName);
                        using (DbDataReader loReader = loCmd.ExecuteReader())
                        {
                            for (int i = 0; i < loReader.FieldCount; i++)
                                loTable.Columns.Add(loReader.GetName(i).ToUpperInvariant(), loReader.GetFieldType(i));
                            var loValues = new object[loReader.FieldCount];
                            while (loReader.Read())
                            {
                                loReader.GetValues(loValues);
                                loTable.Rows.Add(loValues);
                            }
                        }
                        return loTable;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new CustomException(ex);
            }
        }

        // Header table (Tables[0]): one row with the report's own parameters.
        internal static DataSet Report(string lcReportName, int lnFirmNumber, string lcFromClient, string lcToClient, DateTime ldFrom, DateTime ldTo, DataTable loRows)
        {
            var loHeader = new DataTable("Header");
            loHeader.Columns.Add("CREPORTNAME", typeof(string));
            loHeader.Columns.Add("NFIRMNUMBER", typeof(int));
            loHeader.Columns.Add("CFROMCLIENTID", typeof(string));
            loHeader.Columns.Add("CTOCLIENTID", typeof(string));
            loHeader.Columns.Add("DFROMDATE", typeof(DateTime));
            loHeader.Columns.Add("DTODATE", typeof(DateTime));
            loHeader.Rows.Add(lcReportName, lnFirmNumber, lcFromClient, lcToClient, ldFrom, ldTo);
            var loSet = new DataSet(lcReportName);
            loSet.Tables.Add(loHeader);
            loSet.Tables.Add(loRows);
            return loSet;
        }
    }

    public class ReportHoldingDAL
    {
        private readonly UserSC user;

        public ReportHoldingDAL(UserSC loUser) { user = loUser; }

        // The client's holding rows of the holding date (DFROMDATE, any time of that day).
        private DataTable Holding(HoldingSC loHolding) => ReportQuery.Run(user, "Holding",
            "select nfirmnumber, cclientid, dholdingdate, cisincode, cisinname, nqty, nrate, namt " +
            "from rptclientholding where nfirmnumber = :NFIRMNUMBER " +
            "and cclientid between :CFROMCLIENTID and :CTOCLIENTID " +
            "and dholdingdate >= :DFROMDATE and dholdingdate < :DNEXTDATE order by cclientid, cisincode",
            ("NFIRMNUMBER", loHolding.NFIRMNUMBER), ("CFROMCLIENTID", loHolding.CFROMCLIENTID), ("CTOCLIENTID", loHolding.CTOCLIENTID),
            ("DFROMDATE", loHolding.DFROMDATE.Date), ("DNEXTDATE", loHolding.DFROMDATE.Date.AddDays(1)));

        public string MobileHolding(HoldingSC loHolding) => Newtonsoft.Json.JsonConvert.SerializeObject(Holding(loHolding));

        public DataSet GetClientHoldingReport(HoldingSC loHolding) =>
            ReportQuery.Report("ClientHolding", loHolding.NFIRMNUMBER, loHolding.CFROMCLIENTID, loHolding.CTOCLIENTID,
                loHolding.DFROMDATE, loHolding.DFROMDATE, Holding(loHolding));

        public DataTable MobCompanyDet(int lnFirmNumber) => ReportQuery.Run(user, "CompanyDetail",
            "select nfirmnumber, ccompanyname, caddress, cphone, cemail from rptcompanydetail where nfirmnumber = :NFIRMNUMBER",
            ("NFIRMNUMBER", lnFirmNumber));
    }

    public class ReportTranStDAL
    {
        private readonly UserSC user;

        public ReportTranStDAL(UserSC loUser) { user = loUser; }

        // The client's transactions from DFROMDATE to DTODATE (both days whole).
        public DataSet GetClientTranStReport(TransactionSC loTran) =>
            ReportQuery.Report("ClientTransaction", loTran.NFIRMNUMBER, loTran.CFROMCLIENTID, loTran.CTOCLIENTID, loTran.DFROMDATE, loTran.DTODATE,
                ReportQuery.Run(user, "Transaction",
                    "select nfirmnumber, cclientid, dtransactiondate, cisincode, cisinname, cnarration, ncreditqty, ndebitqty " +
                    "from rptclienttransaction where nfirmnumber = :NFIRMNUMBER " +
                    "and cclientid between :CFROMCLIENTID and :CTOCLIENTID " +
                    "and dtransactiondate >= :DFROMDATE and dtransactiondate < :DAFTERTODATE order by dtransactiondate, cisincode",
                    ("NFIRMNUMBER", loTran.NFIRMNUMBER), ("CFROMCLIENTID", loTran.CFROMCLIENTID), ("CTOCLIENTID", loTran.CTOCLIENTID),
                    ("DFROMDATE", loTran.DFROMDATE.Date), ("DAFTERTODATE", loTran.DTODATE.Date.AddDays(1))));
    }

    public class ReportFinancialStDAL
    {
        private readonly UserSC user;

        public ReportFinancialStDAL(UserSC loUser) { user = loUser; }

        // The client's bill/ledger entries from DFROMDATE to DTODATE (both days whole).
        public DataSet GetClientFinancialStReport(FinancialSC loFin) =>
            ReportQuery.Report("ClientFinancial", loFin.NFIRMNUMBER, loFin.CFROMCLIENTID, loFin.CTOCLIENTID, loFin.DFROMDATE, loFin.DTODATE,
                ReportQuery.Run(user, "Financial",
                    "select nfirmnumber, cclientid, dvoucherdate, cparticulars, ndebit, ncredit " +
                    "from rptclientfinancial where nfirmnumber = :NFIRMNUMBER " +
                    "and cclientid between :CFROMCLIENTID and :CTOCLIENTID " +
                    "and dvoucherdate >= :DFROMDATE and dvoucherdate < :DAFTERTODATE order by dvoucherdate",
                    ("NFIRMNUMBER", loFin.NFIRMNUMBER), ("CFROMCLIENTID", loFin.CFROMCLIENTID), ("CTOCLIENTID", loFin.CTOCLIENTID),
                    ("DFROMDATE", loFin.DFROMDATE.Date), ("DAFTERTODATE", loFin.DTODATE.Date.AddDays(1))));
    }
}
