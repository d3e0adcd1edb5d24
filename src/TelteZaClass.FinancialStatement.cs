/*
 * Builds the data for one client's financial ledger statement and saves it as an XML file with its
 * schema, returning the file's path. The firm logo, a pipe-joined company detail string, and the
 * CIN and SEBI numbers come back through out parameters. getFinancialStmt re-initialises the
 * shared connection through Initconnection several times and records the action through
 * OptionHistory. It then runs a chain of queries on oConn and newoConn, reading each step's status
 * from oConn.gcErrormessage, where a "99" prefix lets the gated steps go ahead. Client details,
 * ledger rows, segment activation, firm rows and setup rows go into one DataSet linked on client
 * code, and any exception is logged and returned as a "01~" message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;
using System.Diagnostics;
using System.Xml;
using clientlevel;
using clientlevel.Thinclientlevel;
using System.Web.Configuration;
using System.IO.Compression;
using Oracle.ManagedDataAccess.Client;
using System.Data.SqlTypes;

using System.Globalization;
using Model;

using ldNSDLDLL;

using Ionic.Zip;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.xml;

using Newtonsoft.Json;

namespace TelteZa
{
    public partial class TelteZaClass
    {
        /// <summary>
        /// Returns either the full path of the written XML file or a status string ("99~…" from a
        /// failed setup query, "01~…" from an exception). lcFinancialYear is split by position: the
        /// first four characters are the start year and everything from index 5 is the end year, so
        /// "2023-2024" yields "2023" and "2024". tcClientcode is the client-code filter for every
        /// client-specific query.
        /// </summary>
        public string getFinancialStmt(string tdStartdate, string tdEnddate, string tcClientcode, string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString, string lcMenuName, string lcExchangeCode, string lcIncludeMargin, string lcSegment, out MemoryStream loLogo, out string loCompanyDetails, out string tcCINNumber, out string tcSEBINumber, out string tcDLLError)
        {
            // Every out parameter is assigned before the date parsing below, which sits outside
            // the try block, so the method can exit by throwing while still meeting
            // definite-assignment rules.
            tcCINNumber = string.Empty;
            tcSEBINumber = string.Empty;

            DataTable dtsetupparameters = null;
            DataTable dt_ClientSegment = null;
            DataTable dt_CompanyDetail = null;

            tcDLLError = "";
            loLogo = null;
            loCompanyDetails = null;

            string lcRetvalue;

            string gcMassterName = string.Empty;

            StringBuilder loStrB = new StringBuilder();
            DataTable dt = new DataTable();
            int lnUsedp = 0;
            // These option values are passed unchanged to getFinancialstatement; lnUsedp and
            // lnExchangeOptn2 are switched to 1 further down, depending on the firm list and the
            // exchange code.
            int lnBillType = 3;
            int lnReportType = 1;
            string lcBackOffice = "Oracle";
            string lcMarginAccount = "";
            int lnNoOptions = 0;
            int lnPirTypeOptn = 0;
            int lnExchangeOptn2 = 0;
            // This is the initial status; if an exception is thrown before any query runs, the
            // catch block appends this value to the error text.
            string lcMessage = "99~";
            DateTime ldStartDate;
            DateTime ldEndDate;
            string lcShortName = "";
            string lcBilledShow = "";


            // Exact dd/MM/yyyy parsing, so "05/04/2023" is 5 April 2023, while "5/4/2023" or an
            // ISO date throws FormatException. That exception is raised before the try block and
            // reaches the caller directly.
            ldStartDate = DateTime.ParseExact(tdStartdate, "dd/MM/yyyy", new CultureInfo("en-US"));
            ldEndDate = DateTime.ParseExact(tdEnddate, "dd/MM/yyyy", new CultureInfo("en-US"));

            string gcSqlCommand = "";
            DbDataReader loDataReader = null;
            // Stays null until the tables are gathered; the catch block reads it when a constraint
            // error occurs.
            DataSet dsClientFin = null;
            try
            {
                tcDLLError = "";
                loLogo = null;
                loCompanyDetails = null;

                // Opens oConn for the firm, year and branch; the later queries depend on this
                // connection.
                lcRetvalue = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);


                #region "Query Parameters...."

                // The single-quoted client code goes through EscapeSqlValue before being placed in
                // this fragment, which is passed to getClientprintinformation as an extra filter.
                string lcOwnCode = " and Ldfibs.Oowncode = '" + EscapeSqlValue(tcClientcode) + "' ";
                string lcCinNumber = string.Empty;
                string lcSEBINumber = string.Empty;

                DataTable lodt = null;

                #endregion " ...."

                DataTable loBranchDetails = null;
                DataTable loSegmentDetails = null;
                DataTable dt_logoHTMLImage = null;

                // Logs the PDF request under the menu name. The SEBI lookup runs only when the
                // returned status starts with "99", and the connection is re-initialised before
                // that query.
                lcRetvalue = OptionHistory(lcFirmnumber, tcClientcode, "Query Data", lcMenuName + " - PDF", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcRetvalue.Substring(0, 2) == "99")
                {
                    lcRetvalue = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);

                    loStrB = new StringBuilder();
                    // Joins exchange parameters to Exchange on firm and code, limited to
                    // operations B and N in the given financial year, to find an exchange that has
                    // a SEBI registration number.
                    loStrB.Append(" Select tblExchangeparameters.cExchangecode as cExch, tblExchangeparameters.csebiregistrationnumber as cSEBINo ");
                    loStrB.AppendFormat(" From tblExchangeparameters tblExchangeparameters, Exchange Exchange Where tblExchangeparameters.cFirmnumber = '{0}' ", EscapeSqlValue(lcFirmnumber));
                    loStrB.AppendFormat(" and tblExchangeparameters.cOperation in ('B','N') and tblExchangeparameters.cFayear = '{0}' and tblExchangeparameters.cFirmnumber = Exchange.Firmnumber and tblExchangeparameters.cExchangecode = Exchange.Code ", EscapeSqlValue(lcFinancialYear));

                    lodt = oConn.Ld_Datatable(loStrB.ToString());
                    lcMessage = oConn.gcErrormessage;
                    tcDLLError = oConn.gcErrormessage;
                    // Rows are read only when the query status starts with "99"; on any other
                    // status the SEBI number stays empty.
                    if (oConn.gcErrormessage.Substring(0, 2) == "99")
                    {
                        // Stops at the first row with a non-blank SEBI number. lcShortName then
                        // holds that exchange code's first four characters plus a comma, so a code
                        // "ABCDE" gives "ABCD,".
                        foreach (DataRow ldr_lodt in lodt.Rows)
                        {
                            if (!string.IsNullOrWhiteSpace(Convert.ToString(ldr_lodt["CSEBINO"])))//Till we add SEBI code for SLBM and CDSL in the Grid table
                            {
                                lcShortName = lcShortName + ldr_lodt["CEXCH"].ToString().Substring(0, 4) + ",";
                                lcSEBINumber = Convert.ToString(ldr_lodt["CSEBINO"]);
                                break;
                            }
                        }

                    }

                }

                //Get BranchDetails

                loStrB = new StringBuilder();
                // Reads the firm-creation row for this firm and financial year. The table is added
                // to the DataSet later and renamed COMPLIANCEOFFICER.
                loStrB.Append(" Select TBLFIRMCREATION.CFIRMCODE as CFIRMCODE, TBLFIRMCREATION.CFIRMNAME as CFIRMNAME, ");
                loStrB.Append(" TBLFIRMCREATION.CUSERFIRMCODE as CUSERFIRMCODE, TBLFIRMCREATION.CADDRESS1 as CADDRESS1, ");
                loStrB.Append(" TBLFIRMCREATION.CADDRESS2 as CADDRESS2, TBLFIRMCREATION.CADDRESS3  as CADDRESS3, ");
                loStrB.Append(" TBLFIRMCREATION.CBACKUPREMINDER as CBACKUPREMINDER, TBLFIRMCREATION.CSTARTFINANCIALYEAR as CSTARTFINANCIALYEAR, ");
                loStrB.Append(" TBLFIRMCREATION.CENDFINANCIALYEAR as CENDFINANCIALYEAR, TBLFIRMCREATION.CDATADRIVE as CDATADRIVE, ");
                loStrB.Append(" TBLFIRMCREATION.CDATADIRECTORY as CDATADIRECTORY, TBLFIRMCREATION.CCONNECTION as CCONNECTION, ");
                loStrB.Append(" TBLFIRMCREATION.CDATASOURCENAME as CDATASOURCENAME, TBLFIRMCREATION.CDATASTORE as CDATASTORE, ");
                loStrB.Append(" TBLFIRMCREATION.CSHORTNAME as CSHORTNAME, TBLFIRMCREATION.CREGADDRESS1 as CREGADDRESS1, ");
                loStrB.Append(" TBLFIRMCREATION.CREGADDRESS2 as CREGADDRESS2, TBLFIRMCREATION.CREGADDRESS3 as CREGADDRESS3, ");
                loStrB.Append(" TBLFIRMCREATION.NCOMMODITY as NCOMMODITY, TBLFIRMCREATION.CEMAILID as CEMAILID, ");
                loStrB.Append(" TBLFIRMCREATION.CFAXNUMBER as CFAXNUMBER, TBLFIRMCREATION.CTELEPHONENUMBER as CTELEPHONENUMBER, ");
                loStrB.Append(" TBLFIRMCREATION.NIGNORERISKTRADE as NIGNORERISKTRADE, TBLFIRMCREATION.NIGNORERISKFINANCIAL   as NIGNORERISKFINANCIAL, ");
                loStrB.Append(" TBLFIRMCREATION.NIGNORERISKBENEFICIARY as NIGNORERISKBENEFICIARY, TBLFIRMCREATION.NIGNOREMASTERPICKUP as NIGNOREMASTERPICKUP,  ");
                loStrB.Append(" TBLFIRMCREATION.CCOMPLIANCEOFFICER as CCOMPLIANCEOFFICER, TBLFIRMCREATION.CCOMPLIANCEEMAILID as CCOMPLIANCEEMAILID, ");
                loStrB.Append(" TBLFIRMCREATION.CCOMPLIANCECONTACT as CCOMPLIANCECONTACT, TBLFIRMCREATION.NNBFCFIRM as NNBFCFIRM, ");
                loStrB.Append(" TBLFIRMCREATION.CTECHTELNUMBER as CTECHTELNUMBER, TBLFIRMCREATION.CTECHEMAILID as CTECHEMAILID, ");
                loStrB.Append(" TBLFIRMCREATION.CCUSTTELNUMBER as CCUSTTELNUMBER, TBLFIRMCREATION.CCUSTEMAILID as CCUSTEMAILID, ");
                loStrB.Append(" TBLFIRMCREATION.NCLIENTLEVEL as NCLIENTLEVEL, TBLFIRMCREATION.NIGNORETERMINALPICKUP  as NIGNORETERMINALPICKUP ");
                loStrB.Append(" From TBLFIRMCREATION TBLFIRMCREATION ");
                loStrB.AppendFormat(" Where TBLFIRMCREATION.CUSERFIRMCODE = '{0}' ", EscapeSqlValue(lcFirmnumber));
                // Substring(0, 4) and Substring(5) expect a year string of at least five
                // characters; a shorter value throws, and the outer catch handles it.
                loStrB.AppendFormat(" and TBLFIRMCREATION.CSTARTFINANCIALYEAR = '{0}' ", EscapeSqlValue(lcFinancialYear.Substring(0, 4)));
                loStrB.AppendFormat(" and TBLFIRMCREATION.CENDFINANCIALYEAR = '{0}' ", EscapeSqlValue(lcFinancialYear.Substring(5)));

                loBranchDetails = oConn.Ld_Datatable(loStrB.ToString());
                lcMessage = oConn.gcErrormessage;
                tcDLLError = oConn.gcErrormessage;
                if (lcMessage.Substring(0, 2) != "99")
                {
                }

                // Get Segment Details                
                loSegmentDetails = newoConn.getsetupparameters(0, 1, oConn);
                // The table from getsetupparameters becomes the CONFIRMATION table later; its
                // status is read from oConn like every other call on newoConn.
                lcMessage = oConn.gcErrormessage;
                tcDLLError = oConn.gcErrormessage;
                if (lcMessage.Substring(0, 2) != "99")
                {
                }                

                // Report type 18 is passed to getClientprintinformation to select the client print
                // details; the result, dt, becomes the ClientList table.
                int lnReportType1 = 18;

                dt = newoConn.getClientprintinformation(oConn, lcOwnCode, lnReportType1, lnNoOptions, lnPirTypeOptn);
                lcMessage = oConn.gcErrormessage;
                tcDLLError = oConn.gcErrormessage;
                if (lcMessage.Substring(0, 2) != "99")
                {
                    // Each rename runs only if that column exists, so a result without
                    // correspondence fields passes through unchanged; this block runs only when
                    // the status does not start with "99".
                    if (dt.Columns.Contains("CCORRADDRESS1")) dt.Columns["CCORRADDRESS1"].ColumnName = "CorrespondenceAddress1";
                    if (dt.Columns.Contains("CCORRADDRESS2")) dt.Columns["CCORRADDRESS2"].ColumnName = "CorrespondenceAddress2";
                    if (dt.Columns.Contains("CCORRADDRESS3")) dt.Columns["CCORRADDRESS3"].ColumnName = "CorrespondenceAddress3";
                    if (dt.Columns.Contains("CITY1")) dt.Columns["CITY1"].ColumnName = "CorrespondenceCity";
                    if (dt.Columns.Contains("NCORRPINCODE")) dt.Columns["NCORRPINCODE"].ColumnName = "CorrespondencePincode";
                    if (dt.Columns.Contains("CCORRCOUNTRY")) dt.Columns["CCORRCOUNTRY"].ColumnName = "CorrespondenceCountry";
                    if (dt.Columns.Contains("CCORRSTATE")) dt.Columns["CCORRSTATE"].ColumnName = "CorrespondenceState";
                }

                // With margin included, Clifomarac is read from Accountgensub through a separate
                // ConnectDatabase that uses the stored LD user name, password and data string, not
                // oConn.
                if (lcIncludeMargin == "Y")
                {
                    gcSqlCommand = "Select t.Clifomarac ";
                    gcSqlCommand += "From Accountgensub t ";
                    gcSqlCommand = gcSqlCommand + "Where t.firmnumber = '" + EscapeSqlValue(lcFirmnumber) + "' ";
                    gcSqlCommand = gcSqlCommand + "and t.oOwncode = '" + EscapeSqlValue(tcClientcode) + "' ";

                    objUser = new UserObject()
                    {
                        UserName = lcLDUserName,
                        Password = lcLDPassword,
                        ConnectTo = lcLDDataString,
                    };

                    ConnectDatabase loConnectDatabase = new ConnectDatabase(objUser);

                    if (loConnectDatabase.ConnectToDatabase())
                    {
                        loDataReader = loConnectDatabase.GetDataReader(gcSqlCommand);
                        if (loDataReader.HasRows)
                        {
                            while (loDataReader.Read())
                            {
                                // Each field overwrites lcMarginAccount, so after the loops it
                                // holds the last field of the last row read, or stays empty when
                                // there are no rows.
                                for (int lnFields = 0; lnFields <= loDataReader.FieldCount - 1; lnFields++)
                                {
                                    string comma = lnFields == loDataReader.FieldCount - 1 ? "" : "~";
                                    lcMarginAccount = loDataReader[lnFields].ToString();
                                }
                            }
                        }
                        // The reader is closed only inside the branch where the connection
                        // succeeded, since only that branch creates it.
                        loDataReader.Close();
                    }
                }

                lcRetvalue = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);

                // A second OptionHistory entry under a fixed action name; the firm, segment and
                // exchange filters are built only when its status starts with "99".
                lcRetvalue = OptionHistory(lcFirmnumber, tcClientcode, "Query Data", "View Financial Statement PDF", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);


                if (lcRetvalue.Substring(0, 2) == "99")
                {
                    // IndexOf > 0 treats the value as a firm list only when a comma appears after
                    // the first character. "A,B" gives " And (Ledger.Firmnumber='A'  Or
                    // Ledger.Firmnumber='B' )" and sets lnUsedp to 1.
                    if (lcFirmnumber.IndexOf(",") > 0)
                    {
                        lnUsedp = 1;
                        for (int i = 0; i <= lcFirmnumber.Split(',').Length - 1; i++)
                        {
                            if (i == 0)
                            {
                                lcBilledShow = " And (Ledger.Firmnumber='" + EscapeSqlValue(lcFirmnumber.Split(',')[i]) + "' ";
                            }
                            else
                            {
                                lcBilledShow = lcBilledShow + " Or Ledger.Firmnumber='" + EscapeSqlValue(lcFirmnumber.Split(',')[i]) + "' ";
                            }
                        }
                        lcBilledShow = lcBilledShow + ")";
                    }

                    //Global Ledgers
                    if (lcSegment.Contains("Derivative"))
                    {
                        lcBilledShow = " And Ledger.booktype ='FU' ";
                    }
                    else if (lcSegment.Contains("Cash"))
                    {
                        lcBilledShow = " And Ledger.booktype !='FU' ";
                    }

                    // Any non-empty exchange code turns on the exchange option passed to
                    // getFinancialstatement together with that code.
                    if (lcExchangeCode != "")
                    {
                        lnExchangeOptn2 = 1;
                    }
                }
                //Gathering Data>>>>>>>>>>>>>>>>>>>>>>>
                int cIncludeMargin = lcIncludeMargin == "Y" ? 13 : 3;
                String lcFirmWhere = " and ( Accountgensub.Oowncode='" + EscapeSqlValue(tcClientcode) + "')";

                //Get Final Statement Details.

                DataTable dtFinancialstatement = newoConn.getFinancialstatement(ldStartDate, ldEndDate, lnUsedp, lnBillType, lnReportType, lcBackOffice, tcClientcode, lnNoOptions, lnPirTypeOptn, lnExchangeOptn2, lcExchangeCode, lcFirmnumber, oConn, lcBilledShow, true);

                // The status now comes from the ledger query; it decides whether the columns are
                // renamed or NVALLAN is converted.
                lcMessage = oConn.gcErrormessage;
                if (lcMessage.Substring(0, 2) != "99")
                {
                    // Each rename drops the leading type letter, for example NDAMOUNT to DAMOUNT.
                    // The DataColumnCollection indexer returns null for a missing name, so if any
                    // listed column is absent, this line throws NullReferenceException.
                    dtFinancialstatement.Columns["DDTOFTRAN"].ColumnName = "DTOFTRAN";
                    dtFinancialstatement.Columns["CVOUCHER"].ColumnName = "VOUCHER";
                    dtFinancialstatement.Columns["NDAMOUNT"].ColumnName = "DAMOUNT";
                    dtFinancialstatement.Columns["NCAMOUNT"].ColumnName = "CAMOUNT";
                    dtFinancialstatement.Columns["CDESCRIPT"].ColumnName = "DESCRIPT";
                    dtFinancialstatement.Columns["CEXCHANGE"].ColumnName = "EXCHANGE";
                    dtFinancialstatement.Columns["CBOOKTYPE"].ColumnName = "BOOKTYPE";
                    dtFinancialstatement.Columns["NVALLAN"].ColumnName = "VALLAN";
                    dtFinancialstatement.Columns["CSPECIAL"].ColumnName = "SPECIAL";
                    dtFinancialstatement.Columns["CCHEQUE"].ColumnName = "CHEQUE";
                    dtFinancialstatement.Columns["CBANKCODE"].ColumnName = "BANKCODE";

                    dtFinancialstatement.Columns["CCLIENTCODE"].ColumnName = "OOWNCODE";
                    dt.Columns["CCLIENTCODE"].ColumnName = "ClientCode";
                    dt.Columns["CCLIENTNAME"].ColumnName = "ClientName";
                    dt.Columns["CTERMCODE"].ColumnName = "TermCode";
                    dt.Columns["ADDRESS1"].ColumnName = "Address1";
                    dt.Columns["ADDRESS2"].ColumnName = "Address2";
                    dt.Columns["ADDRESS3"].ColumnName = "Address3";
                }
                else
                {
                    // Replaces the NVALLAN column with a string column under the same name: each
                    // value is copied as text (DBNull becomes an empty string), the original is
                    // removed, AcceptChanges commits the row edits, and the new column takes the
                    // old name.
                    if (dtFinancialstatement.Columns.Contains("NVALLAN"))
                    {
                        dtFinancialstatement.Columns.Add("CVALLAN");
                        foreach (DataRow ldr_dtFinancialstatement in dtFinancialstatement.Rows)
                        {
                            ldr_dtFinancialstatement["CVALLAN"] = Convert.ToString(ldr_dtFinancialstatement["NVALLAN"]);
                        }
                        dtFinancialstatement.Columns.Remove("NVALLAN");
                        dtFinancialstatement.AcceptChanges();
                        dtFinancialstatement.Columns["CVALLAN"].ColumnName = "NVALLAN";
                    }
                }
                //Get Segment Details
                int lnSegmentOption = 2;
                // Restricts segment activation to this client; the empty lcQuote1 is passed
                // through as is.
                string lcFirmwhere1 = " and ( tblClientactivate.cClientcode = '" + EscapeSqlValue(tcClientcode) + "') ", lcQuote1 = "";


                // Segment option 2 with the statement dates selects the client's segment
                // activation rows, which become the ClientSegment table.
                dt_ClientSegment = newoConn.getClientsegactivate(lnSegmentOption, 0, " ", lcFirmwhere1, "", "Oracle", oConn, ldStartDate, ldEndDate, 0, lcQuote1, 0, 0, 0);
                lcMessage = oConn.gcErrormessage;
                if (lcMessage.Substring(0, 2) != "99")
                {
                }


                //Gathering Data Ended>>>>>>>>>>>>>>>>>>>>>>>

                //Binding Data into DataSet                                

                dsClientFin = new DataSet();
                // The order of these Add calls matters because the tables are renamed by index
                // below. Tables.Add throws if a table is null or already belongs to another
                // DataSet.
                dsClientFin.Tables.Add(dt);
                dsClientFin.Tables.Add(dtFinancialstatement);
                dsClientFin.Tables.Add(dt_ClientSegment);
                dsClientFin.Tables.Add(loBranchDetails);
                dsClientFin.Tables.Add(loSegmentDetails);

                dsClientFin.Tables[0].TableName = "ClientList";
                dsClientFin.Tables[1].TableName = "FinBal";
                dsClientFin.Tables[2].TableName = "ClientSegment";
                dsClientFin.Tables[3].TableName = "COMPLIANCEOFFICER";
                dsClientFin.Tables[4].TableName = "CONFIRMATION";

                // Both relations are created with constraints, which adds a unique constraint on
                // the parent client code and foreign keys on the child tables. Duplicate client
                // codes in ClientList, or child rows with no matching parent, throw here, and the
                // catch block handles that case.
                DataRelation loRelationFirstLevel = new DataRelation("loFirstRelation", dsClientFin.Tables[0].Columns["CCLIENTCODE"], dsClientFin.Tables[1].Columns["CCLIENTCODE"], true);

                dsClientFin.Relations.Add(loRelationFirstLevel);

                DataRelation loRelationSecondLevel = new DataRelation("loSecondRelation", dsClientFin.Tables[0].Columns["CCLIENTCODE"], dsClientFin.Tables[2].Columns["CCLIENTCODE"], true);
                dsClientFin.Relations.Add(loRelationSecondLevel);

                //Binding Data into DataSet Ended>>>>>>

                #region "Firm details and XML"                    

                lcRetvalue = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);

                loStrB = new StringBuilder();

                // Reads the firm's setup parameters; only CCINNUMBER from the first row is used,
                // and this table is not added to the DataSet.
                loStrB.Append(" Select CFIRMNUMBER as FIRM_CODE, CBACKUPDRIVE as BACKUPDRIVE, CRUNDATE as RUNDATE, CRUNTIME as RUNTIME, ");
                loStrB.Append(" CHELPON as HELPON, CCITY as CITY, CJURISDICTION as JURISDICTION, CCONTRACTBILLHEADER as CONTBILLHEAD, CTRADETIMEPRINT as TRADETIMEPRINT, ");
                loStrB.Append(" DFINANCIALSTARTDATE as FINSTARTDATE, DFINANCIALENDDATE as FINENDDATE, CPRT80132 as PRT80132, DLDSTARTDATE as LDSTARTDATE, ");
                loStrB.Append(" DLDENDDATE as LDENDDATE, CDOSPRINTOUT as DOSPRINTOUT, CFAYEAR as FAYEAR, CPANGIR as PANGIR, CLASTPAGE as LLASTPAGE, ");
                loStrB.Append(" CFINSTATEMENT1, CFINSTATEMENT2, CFINSTATEMENT3, CFINSTATEMENT4, CFINSTATEMENT5, CSPECIAL as LSPECIAL, ");
                loStrB.Append(" CASPEMAIL, CNEWVERSION as LNEWVERSION, CFINSTATEMENT6, CFINSTATEMENT7, CFINSTATEMENT8, CDMARKSAME as LDMARKSAME, ");
                loStrB.Append(" CROUNDOFFNETAMOUNT as LROUNDOFFNETAMOUNT, CTURNOVERBROKJV as LTURNOVERBROKJV, CEXCLUDEAUCTION as LEXCLUDEAUCTION, ");
                loStrB.Append(" CCONTRACTGENERATIONATEND as LCONTRACTGENERATIONATEND, CHDFCEPAY, CIGNOREPRODR as LIGNOREPRODR, ");
                loStrB.Append(" CMARGINACROSSCOMPANIES as LMARGINACROSSCOMPANIES, CHYPERTHREADEDMODE as LHYPERTHREADEDMODE, ");
                loStrB.Append(" CWEBSITE, CALLOWSPECIALJV as LALLOWSPECIALJV, CPOASTOCKACROSSCOMPANIES as LPOASTOCKACROSSCOMPANIES, ");
                loStrB.Append(" CPARTNERSHIPFIRM as LPARTNERSHIPFIRM, CLDCDSLBACKOFFICE as LLDCDSLBACKOFFICE, CLDNSDLBACKOFFICE as LLDNSDLBACKOFFICE, ");
                loStrB.Append(" CBILLABOVE10000 as LBILLABOVE10000, CDEMSTATEMENT1, CDEMSTATEMENT2, CDEMSTATEMENT3, CPRODUCTSEPERATEBROKERAGE as LPRODUCTSEPERATEBROKERAGE, NNBFCNETWORTH, ");
                loStrB.Append(" NNBFCCLIENTLIMIT, NNBFCMINIMUMBALANCE, NNBFCBREAKUPVALUE, CNFDSTARTTIME, CNFDENDTIME, DGLOBALSTARTDATE, ");
                loStrB.Append(" DGLOBALENDDATE, CASIANSEGMENTACCOUNT, CCHANGEMASTERACCTPOSTING as LCHANGEMASTERACCTPOSTING, CMAINTAINSCRIPWISECHARGES as LMAINTAINSCRIPWISECHARGES, ");
                loStrB.Append(" CEMAILID, CINSTITUTIONBROKERCODE, CSTPPATHFORFT, CSTPPATHFORNSDL, CSTPPATHFORNSEIT, CCOUNTRYNAME, NALLOWMULTILOGIN, NALLOWSINGLESIGNON, ");
                loStrB.Append(" NALLOWSINGLESESSION, NSMSPROVIDER, CASIANFOSEGMENTACCOUNT, CASIANCURSEGMENTACCOUNT, CKRACOMPANYCODE, CMARSTATEMENT1, ");
                loStrB.Append(" CMARSTATEMENT2, CMARSTATEMENT3, CMARSTATEMENT4, CMARSTATEMENT5, COMGEOBROKERACRONYM, CSTPPATHFORDERFT, CSTPPATHFORDERNSDL, CSTPPATHFORDERNSEIT, ");
                loStrB.Append(" CSTPPATHFOROMGEODER, CSTPPATHFOROMGEOCASH, COMGEOMACHINEID, CNSDLKRACOMPANYCODE, CDOTEXKRACOMPANYCODE, CPATHFORCAMS, ");
                loStrB.Append(" CCINNUMBER, CDELREQUESTENDTIME, CCHEQUEPATH, CNEFTPATH, CTRANSFERPATH, CFICODE, CREGIONCODE, CBRANCHCODE, CIPVORGCODE, CEMPCODE, CDEMSTATEMENT4, ");
                loStrB.AppendFormat(" NSEBIMTFNETWORTH From TBLSETUPPARAMETERS TBLSETUPPARAMETERS Where TBLSETUPPARAMETERS.cFirmnumber = '{0}' ", EscapeSqlValue(lcFirmnumber));

                dtsetupparameters = oConn.Ld_Datatable(loStrB.ToString());
                lcMessage = oConn.gcErrormessage;
                // The logo, company details and XML file are produced only when this query's
                // status starts with "99"; otherwise control falls through to return lcMessage.
                if (oConn.gcErrormessage.Substring(0, 2) == "99")
                {
                    if (dtsetupparameters != null && dtsetupparameters.Rows.Count > 0)
                        lcCinNumber = Convert.ToString(dtsetupparameters.Rows[0]["CCINNUMBER"]);

                    #region " Client Logo "

                    // The firm's contract logo image and special message are stored in
                    // tblhtmlimage; only the image from the first row is used.
                    string gcSqlCommand1 = " Select pContractLogoImage as pContractLogoImage,  cSpecialMessage as SPECIALMSG from tblhtmlimage tblhtmlimage Where cFirmnumber='" + EscapeSqlValue(lcFirmnumber) + "'";

                    dt_logoHTMLImage = oConn.Ld_Datatable(gcSqlCommand1);
                    lcMessage = oConn.gcErrormessage;
                    if (oConn.gcErrormessage.Substring(0, 2) == "99")
                    {

                        if (dt_logoHTMLImage != null && dt_logoHTMLImage.Rows.Count > 0)
                        {
                            // The "as byte[]" cast yields null for a DBNull cell, so a firm with
                            // no stored image leaves loLogo null.
                            byte[] imgbytes = dt_logoHTMLImage.Rows[0]["PCONTRACTLOGOIMAGE"] as byte[];

                            if (imgbytes != null && imgbytes.Length > 0)
                            {
                                // Write leaves the stream's Position at its end, so a reader of
                                // loLogo must seek back to zero before reading the image.
                                MemoryStream LogoBytes = new MemoryStream();
                                LogoBytes.Write(imgbytes, 0, imgbytes.Length);
                                loLogo = LogoBytes;
                            }
                        }

                        #endregion

                        //CompanyDetail with Authorised
                        loStrB = new StringBuilder();

                        // Builds one Oracle string of 21 trimmed fields joined by "|": firm name,
                        // three addresses, website, email, three registered addresses, fax,
                        // telephone, three compliance fields, five statement lines, CIN and PAN.
                        // Oracle's || treats a null field as empty, so field positions stay fixed.
                        loStrB.Append(" Select trim(tblFirmcreation.Cfirmname)||'|'|| trim(tblFirmcreation.cAddress1)||'|'|| trim(tblFirmcreation.cAddress2)||'|'||");
                        loStrB.Append(" trim(tblFirmcreation.cAddress3)||'|'|| trim(tblSetupparameters.cWebsite)||'|'|| ");
                        loStrB.Append(" trim(tblSetupparameters.cEmailid)||'|'|| trim(tblFirmcreation.cRegAddress1)||'|'||");
                        loStrB.Append(" trim(tblFirmcreation.cRegAddress2)||'|'|| trim(tblFirmcreation.cRegAddress3)||'|'||");
                        loStrB.Append(" trim(tblFirmcreation.cFaxNumber)||'|'||trim(tblFirmcreation.cTelephoneNumber)||'|'||");
                        loStrB.Append(" trim(tblFirmcreation.cComplianceofficer)||'|'||trim(tblFirmcreation.cComplianceemailid)||'|'||trim(tblFirmcreation.ccompliancecontact)||'|'||");
                        loStrB.Append(" trim(tblSetupparameters.cMarStatement1)||'|'||trim(tblSetupparameters.cMarStatement2)||'|'||trim(tblSetupparameters.cMarStatement3)||'|'||trim(tblSetupparameters.cMarStatement4)||'|'||trim(tblSetupparameters.cMarStatement5)||'|'||");
                        loStrB.Append(" trim(tblsetupparameters.cCinnumber)||'|'||trim(tblsetupparameters.Cpangir)");
                        loStrB.Append(" from tblFirmcreation tblFirmcreation, tblSetupparameters tblSetupparameters,tblFirmoper tblFirmoper ");
                        loStrB.AppendFormat(" Where tblFirmcreation.cUserFirmCode = '{0}'", EscapeSqlValue(lcFirmnumber));
                        loStrB.Append(" and tblFirmcreation.cUserFirmcode = tblSetupparameters.cFirmnumber ");
                        loStrB.Append(" and tblFirmoper.cFirmnumber=tblFirmcreation.cUserFirmcode ");
                        // The join is limited to the fixed operator "LDBO" and to the requested
                        // financial year in both tblFirmoper and tblSetupparameters.
                        loStrB.AppendFormat(" and tblFirmoper.cOperator ='{0}' and tblFirmoper.cLdfy = '{1}'", "LDBO", EscapeSqlValue(lcFinancialYear));
                        loStrB.AppendFormat(" and tblSetupparameters.cFayear = '{0}'", EscapeSqlValue(lcFinancialYear));


                        dt_CompanyDetail = oConn.Ld_Datatable(loStrB.ToString());
                        lcMessage = oConn.gcErrormessage;
                        if (oConn.gcErrormessage.Substring(0, 2) == "99")
                        {
                            // Only the first cell of the first row is returned; when no row
                            // matches, a string made only of pipes is returned instead, so
                            // splitting it on "|" gives nothing but empty fields.
                            if (dt_CompanyDetail != null && dt_CompanyDetail.Rows.Count > 0)
                                loCompanyDetails = dt_CompanyDetail.Rows[0][0].ToString();
                            else
                                loCompanyDetails = "|||||||||||||||||||||";

                        }
                    }

                    #region "Generate XML"

                    // A GUID in the file name keeps concurrent requests from overwriting each
                    // other's files in the Download folder under the application base directory;
                    // WriteXml throws if that folder does not exist.
                    string lcFileName = "FinLed_" + System.Guid.NewGuid().ToString()+ ".xml";
                    string lcPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Download", lcFileName);
                    // WriteSchema stores the schema with the data, so the column types and the
                    // client-code relations can be restored when the file is loaded again.
                    dsClientFin.WriteXml(lcPath, XmlWriteMode.WriteSchema);

                    // The CIN and SEBI out values are set only on this path, after the file is
                    // written; every other exit leaves them empty.
                    tcCINNumber = lcCinNumber;
                    tcSEBINumber = lcSEBINumber;

                    return lcPath;

                    #endregion 
                }

                #endregion

                // The setup query failed and no XML file was written: its error status is returned.
                return lcMessage;

            }
            catch (Exception loError)
            {
                //Write Xml
                if (loError.Message.Contains("constraint cannot be enable"))
                    dsClientFin.WriteXml(getDownloadPath() + "Finance_"+tcClientcode+".xml", XmlWriteMode.WriteSchema);
                // When the exception text contains "constraint cannot be enable", the partly built
                // DataSet has already been written to getDownloadPath() under a name that includes
                // the client code. The message returned combines the exception text, its stack
                // trace and the last query status, and the same text is written to the log.
                oConnDisconnnect();
                lcMessage = "01~Exception Error" + loError.Message + " " + loError.StackTrace + " " + lcMessage;
                WriteMessageLog("Exception ERROR : " + lcMessage);
                return lcMessage;
            }
        }

    }
}
