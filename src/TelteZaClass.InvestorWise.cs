/*
 * Builds investor reports for one client. Trade, portfolio and span-margin data are written to
 * uniquely named XML files under the application's Download folder and the file path is returned,
 * while the client-master query returns its tables as tilde-joined JSON text. Each public method
 * calls Initconnection before every data call, reads the shared oConn.gcErrormessage, and goes on
 * only when its first two characters are "99". The three XML reports also return the firm's
 * contract logo as a MemoryStream and a pipe-delimited company-details string through out
 * parameters. Failures come back as strings beginning "01~" and are logged with WriteMessageLog.
 */
using Model;
using System;
using System.Text;


using System.Data.SqlClient;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Security.Cryptography; 


using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Web;
using Ionic.Zip;
using Ionic.Zlib;
using clientlevel;
using System.Web.Configuration;
using Newtonsoft.Json;


namespace TelteZa
{
    public partial class TelteZaClass
    {

        #region Investor Wise
        #region Cash Derivative Trades

        /// <summary>
        /// Returns the path of an XML file holding the client's trades, or an "01~" error string,
        /// or an empty string when the logo query fails. The settlement types from GetSettleMaster
        /// are narrowed by lcMenuName before the trade query. The logo and company details are
        /// loaded before the export. lcTransactionDate must be dd/MM/yyyy.
        /// </summary>
        public string getCashDervTrades(string lcFirmNumber, int lnAngleSelection, string lcTransactionDate, string lcClientcode, string lcOrderType, string lcBranchId, string lcFinancialYear, string lcDataString, string lcMenuName, out System.IO.MemoryStream loLogo, out string loCompanyDetails, out string tcDLLError)
        {
            System.Data.DataTable oDatatable = null;
            System.Data.DataTable oDatatable1 = null;
            System.Data.DataTable oTradesDatatable = null;
            tcDLLError = "";
            loLogo = null;
            loCompanyDetails = null;
            string lcErrorMsg = "";
            string lcMessages = "";
            // This parse sits outside the try block, so a date that is not in dd/MM/yyyy format
            // throws a FormatException to the caller instead of returning an "01~" string.
            DateTime ldDate = DateTime.ParseExact(lcTransactionDate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));

            StringBuilder lcstring = new StringBuilder();
            try
            {               

                tcDLLError = "";
                loLogo = null;


                loCompanyDetails = null;
                lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);

                Cliole newLoAccountInfo = new Cliole();
                Cliole newLoConn = new Cliole();

                clientlevel.Thinclientlevel.Clientlogin loClientinformation = new clientlevel.Thinclientlevel.Clientlogin();

                string lcClientCode = lcClientcode + "," + lcBranchId;

                int nRetvalue = 9;
                string lcPayRecTypes;
                string lcTranTypes;

                // Fills lcPayRecTypes and lcTranTypes through its out parameters for the
                // transaction date; the two lists become the type filters of the trade query
                // below.
                GetSettleMaster(nRetvalue, ldDate, LdUser, out lcPayRecTypes, out lcTranTypes, "ClientWise", 0, 0, "", "");

                // "Cash" clears the transaction types and "Derivative" clears the pay/receive
                // types, so the query runs on one list only. Any other menu name keeps both lists.
                // For example, "Cash" passes lcPayRecTypes unchanged and an empty lcTranTypes.
                if (lcMenuName == "Cash")
                {
                    lcTranTypes = "";
                }
                else if (lcMenuName == "Derivative")
                {
                    lcPayRecTypes = "";
                }

                lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                // The connection is set up again just before this call, as it is before every data
                // call in this file. The resulting table is the one exported to XML further down.
                oTradesDatatable = newoConn.cashplusfotransaction(lnAngleSelection, lcClientcode, "", "", "", "", "", lcPayRecTypes, lcTranTypes, this.oConn, 0, "", lcOrderType);
                lcMessages = oConn.gcErrormessage;

                tcDLLError = oConn.gcErrormessage;
                // The status is the first two characters of gcErrormessage. For a message shaped
                // like "NN~text", Substring(3) keeps only "text", and the date hint is appended to
                // it.
                if (lcMessages.Substring(0, 2) != "99")
                {
                    return "01~" + lcMessages.Substring(3) + ", Please enter correct Transaction Date";
                }

                lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);

                lcstring = new StringBuilder();
                // The firm number goes through EscapeSqlValue before it is placed inside the
                // quoted literal. The same pattern is used for every value built into SQL in this
                // file.
                lcstring.Append(" Select pContractLogoImage as pContractLogoImage,  cSpecialMessage as SPECIALMSG from tblhtmlimage tblhtmlimage Where cFirmnumber='" + EscapeSqlValue(lcFirmNumber) + "'");
                oDatatable = oConn.Ld_Datatable(lcstring.ToString());
                lcMessages = oConn.gcErrormessage;
                // Logo, company details and the XML export all depend on this logo-query status. A
                // non-99 status skips straight to the empty-string return.
                if (lcMessages.Substring(0, 2) == "99")
                {
                    if (oDatatable != null && oDatatable.Rows.Count > 0)
                    {
                        // The query aliases the column as pContractLogoImage. The upper-case
                        // lookup still resolves because DataTable column names are matched without
                        // regard to case when the name is unique. A DBNull value becomes null
                        // through the as-cast, so no logo is returned.
                        byte[] loFilebits = oDatatable.Rows[0]["PCONTRACTLOGOIMAGE"] as byte[];

                        if (loFilebits != null && loFilebits.Length > 0)
                        {
                            // After Write, the stream's Position stays at the end of the bytes, so
                            // code reading loLogo must seek back to zero first.
                            System.IO.MemoryStream loMs = new System.IO.MemoryStream();
                            loMs.Write(loFilebits, 0, loFilebits.Length);
                            loLogo = loMs;

                        }
                    }
                    
                    lcstring = new StringBuilder();

                    // Joins the trimmed firm, address, contact, compliance and statement columns
                    // into one value separated by '|', in this fixed order. Anyone splitting
                    // loCompanyDetails relies on that order, so new columns belong at the end.
                    lcstring.Append(" Select trim(tblFirmcreation.Cfirmname)||'|'|| trim(tblFirmcreation.cAddress1)||'|'|| trim(tblFirmcreation.cAddress2)||'|'||");
                    lcstring.Append(" trim(tblFirmcreation.cAddress3)||'|'|| trim(tblSetupparameters.cWebsite)||'|'|| ");
                    lcstring.Append(" trim(tblSetupparameters.cEmailid)||'|'|| trim(tblFirmcreation.cRegAddress1)||'|'||");
                    lcstring.Append(" trim(tblFirmcreation.cRegAddress2)||'|'|| trim(tblFirmcreation.cRegAddress3)||'|'||");
                    lcstring.Append(" trim(tblFirmcreation.cFaxNumber)||'|'||trim(tblFirmcreation.cTelephoneNumber)||'|'||");
                    lcstring.Append(" trim(tblFirmcreation.cComplianceofficer)||'|'||trim(tblFirmcreation.cComplianceemailid)||'|'||trim(tblFirmcreation.ccompliancecontact)||'|'||");
                    lcstring.Append(" trim(tblSetupparameters.cMarStatement1)||'|'||trim(tblSetupparameters.cMarStatement2)||'|'||trim(tblSetupparameters.cMarStatement3)||'|'||trim(tblSetupparameters.cMarStatement4)||'|'||trim(tblSetupparameters.cMarStatement5)||'|'||");
                    lcstring.Append(" trim(tblsetupparameters.cCinnumber)||'|'||trim(tblsetupparameters.Cpangir)");
                    lcstring.Append(" from tblFirmcreation tblFirmcreation, tblSetupparameters tblSetupparameters,tblFirmoper tblFirmoper ");
                    lcstring.AppendFormat(" Where tblFirmcreation.cUserFirmCode = '{0}'", EscapeSqlValue(lcFirmNumber));
                    lcstring.Append(" and tblFirmcreation.cUserFirmcode = tblSetupparameters.cFirmnumber ");
                    lcstring.Append(" and tblFirmoper.cFirmnumber=tblFirmcreation.cUserFirmcode ");
                    // Ties the firm-operator row to the fixed operator value and the requested
                    // financial year. The setup parameters are filtered to the same year on the
                    // next line.
                    lcstring.AppendFormat(" and tblFirmoper.cOperator ='{0}' and tblFirmoper.cLdfy = '{1}'", "LDBO", EscapeSqlValue(lcFinancialYear));
                    lcstring.AppendFormat(" and tblSetupparameters.cFayear = '{0}'", EscapeSqlValue(lcFinancialYear));
                    oDatatable1 = oConn.Ld_Datatable(lcstring.ToString());
                    lcMessages = oConn.gcErrormessage;
                    // This if has no braces, so it guards only the if/else that follows. When the
                    // status is not 99, loCompanyDetails stays null and the export below still
                    // runs.
                    if (oConn.gcErrormessage.Substring(0, 2) == "99")

                        if (oDatatable1 != null && oDatatable1.Rows.Count > 0) loCompanyDetails = oDatatable1.Rows[0][0].ToString();
                        else loCompanyDetails = "|||||||||||||||||||||";

                    // The fixed table name becomes the element name for each row in the XML file.
                    oTradesDatatable.TableName = "GT";

                    // A new GUID in each file name keeps concurrent requests from overwriting each
                    // other's exports in the shared Download folder.
                    string fileName = "FinLed_" + Guid.NewGuid().ToString() + ".xml";

                    string xmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", fileName);

                    // WriteSchema puts the table schema into the file, so a reader can load the
                    // XML back into a DataTable with its column types intact.
                    oTradesDatatable.WriteXml(xmlPath, XmlWriteMode.WriteSchema);

                    return xmlPath;
                }

                return "";
            }
            catch (Exception lxErr)
            {
                // Disconnects the shared connection before building the error text. The text joins
                // the exception message, the stack trace and the last status message.
                oConnDisconnnect();

                lcMessages = "01~Exception Error" + lxErr.Message + " " + lxErr.StackTrace + " " + lcMessages;

                WriteMessageLog("Exception ERROR : " + lcMessages);
                return lcMessages;
            }

        }
        #endregion

        #region Investor Portfolio Returns Percentage

        /// <summary>
        /// Returns the path of an XML file holding the client's portfolio DataSet with four extra
        /// tables, or an error string. The four tables are cash and derivative cost-basis
        /// profit/loss, receipt/payment ledger entries and journal ledger entries. lcClientName is
        /// filled from the client print information. All three dates must be dd/MM/yyyy.
        /// </summary>
        public string getPortPercentage(string lcFirmNumber, string ldStartdate, string ldEnddate, string ldFinancialStartDate, Int32 lnAngleselection,
            string lcClientcode, string lcBranchId, string lcFinancialYear, string lcDataString, string lcMenuName,
            out System.IO.MemoryStream loLogo, out string loCompanyDetails, out string tcDLLError, out string lcClientName)
        {

            System.Data.DataTable oDatatable = null;
            // A comma-joined copy of the inputs, used only in log messages.
            string lcParameters = ldStartdate + "," + ldEnddate + "," + lnAngleselection + "," + lcClientcode + "," + lcBranchId + "," + lcFinancialYear + "," + lcDataString + "," + lcMenuName;
            System.Data.DataTable oDatatable1 = null;
            System.Data.DataSet oDs = null;
            string lcErrorMsg = "";
            string lcMessages = "";
            DateTime ldEffDate;
            DateTime ldEffDateEnd;
            DateTime ldEffFinDate;
            StringBuilder lcstring = new StringBuilder();
            tcDLLError = "";
            loLogo = null;
            loCompanyDetails = null;


            // These three parses run before the try block, so a badly formatted date throws to the
            // caller instead of being caught here.
            ldEffDate = DateTime.ParseExact(ldStartdate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));
            ldEffDateEnd = DateTime.ParseExact(ldEnddate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));
            ldEffFinDate = DateTime.ParseExact(ldFinancialStartDate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));
            lcClientName = "";

            try
            {
                tcDLLError = "";
                loLogo = null;


                loCompanyDetails = null;

                // Records the option access first. The whole report runs only when this call
                // returns a "99" status; otherwise its message is returned unchanged.
                lcErrorMsg = OptionHistory(lcFirmNumber, lcClientcode, "Query Data", "Portfolio Returns Percentage - PDF", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);

                if (lcErrorMsg.Substring(0, 2) == "99")
                {
                    lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);

                    WriteMessageLog(lcParameters);


                    string lcClientCode = lcClientcode + "," + lcBranchId;



                    // Returns the base DataSet that the later tables are added to and that is
                    // written out as the report. The end date is passed in two argument positions.
                    oDs = newoConn.getglobalportfolio(ldEffDate, ldEffDateEnd, ldEffDateEnd, ldEffFinDate, lnAngleselection, lcClientcode, oConn);

                    lcMessages = oConn.gcErrormessage;

                    tcDLLError = oConn.gcErrormessage;



                    // Unlike the trades method, this returns the raw status message with its
                    // status prefix still in place.
                    if (lcMessages.Substring(0, 2) != "99")
                    {
                        return lcMessages;
                    }



                    lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                    // The two profit/loss calls differ only in one argument (2 here, 4 below).
                    // Each result is stored under its own cost-basis table name. ErrorHandle
                    // receives each status message, and this method itself does not stop on it.
                    DataTable dtCashMktCostBasis = newoConn.geteachtranprofitloss(1, "", 1, "", 1, 9999999, ldEffDate, ldEffDateEnd, 0, 2, 0, "Oracle", lcClientcode, "", "", oConn,
                  lcFirmNumber, 0, DateTime.Today, true);
                    ErrorHandle(oConn.gcErrormessage);

                    lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                    DataTable dtDerMktCostBasis = newoConn.geteachtranprofitloss(1, "", 1, "", 1, 9999999, ldEffDate, ldEffDateEnd, 0, 4, 0, "Oracle", lcClientcode, "", "", oConn,
                    lcFirmNumber, 0, DateTime.Today, true);
                    ErrorHandle(oConn.gcErrormessage);

                    lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                    // Limits the ledger statement to vouchers whose first two characters are RE or
                    // PY. The next statement call reuses the variable for JV vouchers only.
                    string lcVoucherWhere = " and (Substr(Ledger.Voucher,1,2)='RE' or Substr(Ledger.Voucher,1,2)='PY')";

                    DataTable dtPayRec = newoConn.getFinancialstatement(ldEffDate, ldEffDateEnd, 0, 3, 0, "Oralce", lcClientcode, 0, 0, 0, "", lcFirmNumber, oConn, lcVoucherWhere, true);
                    ErrorHandle(oConn.gcErrormessage);

                    lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                    lcVoucherWhere = " and Substr(Ledger.Voucher,1,2)='JV' ";

                    DataTable dtJv = newoConn.getFinancialstatement(ldEffDate, ldEffDateEnd, 0, 3, 0, "Oralce", lcClientcode, 0, 0, 0, "", lcFirmNumber, oConn, lcVoucherWhere, true);
                    ErrorHandle(oConn.gcErrormessage);


                    // Each table is renamed before being added because a DataSet rejects two
                    // tables with the same name. Adding a table that already belongs to another
                    // DataSet also throws.
                    dtCashMktCostBasis.TableName = "tblCashMktCostBasis";
                    dtDerMktCostBasis.TableName = "tblDerMktCostBasis";
                    dtPayRec.TableName = "tblPayRec";
                    dtJv.TableName = "tblJv";

                    oDs.Tables.Add(dtJv);
                    oDs.Tables.Add(dtPayRec);
                    oDs.Tables.Add(dtCashMktCostBasis);
                    oDs.Tables.Add(dtDerMktCostBasis);



                    lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                    // Filters the client print information by the escaped client code. Only
                    // CCLIENTNAME from the first row is used; the table is not added to the
                    // exported DataSet.
                    System.Data.DataTable dtClientInfo = newoConn.getClientprintinformation(oConn, "and Ldfibs.Oowncode = '" + EscapeSqlValue(lcClientcode) + "'", 1, 0, 0);
                    lcMessages = oConn.gcErrormessage;

                    // A failed client lookup is logged with the method name, the parameters and
                    // the error, and its message is returned in place of a file path.
                    if (lcMessages.Substring(0, 2) != "99")
                    {

                        WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + System.Environment.NewLine + "Parameters : " + lcParameters + System.Environment.NewLine + "Error : " + lcMessages);
                        return lcMessages;
                    }


                    if (dtClientInfo.Rows.Count > 0)
                    {
                        lcClientName = dtClientInfo.Rows[0]["CCLIENTNAME"].ToString();


                    }



                }
                else return lcErrorMsg;


                // From here on, the logo, company details and export follow the same steps as the
                // trades report, but write the whole DataSet instead of a single table.
                lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                lcstring = new StringBuilder();
                lcstring.Append(" Select pContractLogoImage as pContractLogoImage,  cSpecialMessage as SPECIALMSG from tblhtmlimage tblhtmlimage Where cFirmnumber='" + EscapeSqlValue(lcFirmNumber) + "'");
                oDatatable = oConn.Ld_Datatable(lcstring.ToString());
                lcMessages = oConn.gcErrormessage;

                if (lcMessages.Substring(0, 2) == "99")
                {
                    if (oDatatable != null && oDatatable.Rows.Count > 0)
                    {
                        byte[] loFilebits = oDatatable.Rows[0]["PCONTRACTLOGOIMAGE"] as byte[];

                        if (loFilebits != null && loFilebits.Length > 0)
                        {
                            System.IO.MemoryStream loMs = new System.IO.MemoryStream();
                            loMs.Write(loFilebits, 0, loFilebits.Length);
                            loLogo = loMs;

                        }
                    }


                    lcstring = new StringBuilder();

                    lcstring.Append(" Select trim(tblFirmcreation.Cfirmname)||'|'|| trim(tblFirmcreation.cAddress1)||'|'|| trim(tblFirmcreation.cAddress2)||'|'||");
                    lcstring.Append(" trim(tblFirmcreation.cAddress3)||'|'|| trim(tblSetupparameters.cWebsite)||'|'|| ");
                    lcstring.Append(" trim(tblSetupparameters.cEmailid)||'|'|| trim(tblFirmcreation.cRegAddress1)||'|'||");
                    lcstring.Append(" trim(tblFirmcreation.cRegAddress2)||'|'|| trim(tblFirmcreation.cRegAddress3)||'|'||");
                    lcstring.Append(" trim(tblFirmcreation.cFaxNumber)||'|'||trim(tblFirmcreation.cTelephoneNumber)||'|'||");
                    lcstring.Append(" trim(tblFirmcreation.cComplianceofficer)||'|'||trim(tblFirmcreation.cComplianceemailid)||'|'||trim(tblFirmcreation.ccompliancecontact)||'|'||");
                    lcstring.Append(" trim(tblSetupparameters.cMarStatement1)||'|'||trim(tblSetupparameters.cMarStatement2)||'|'||trim(tblSetupparameters.cMarStatement3)||'|'||trim(tblSetupparameters.cMarStatement4)||'|'||trim(tblSetupparameters.cMarStatement5)||'|'||");
                    lcstring.Append(" trim(tblsetupparameters.cCinnumber)||'|'||trim(tblsetupparameters.Cpangir)");
                    lcstring.Append(" from tblFirmcreation tblFirmcreation, tblSetupparameters tblSetupparameters,tblFirmoper tblFirmoper ");
                    lcstring.AppendFormat(" Where tblFirmcreation.cUserFirmCode = '{0}'", EscapeSqlValue(lcFirmNumber));
                    lcstring.Append(" and tblFirmcreation.cUserFirmcode = tblSetupparameters.cFirmnumber ");
                    lcstring.Append(" and tblFirmoper.cFirmnumber=tblFirmcreation.cUserFirmcode ");
                    lcstring.AppendFormat(" and tblFirmoper.cOperator ='{0}' and tblFirmoper.cLdfy = '{1}'", "LDBO", EscapeSqlValue(lcFinancialYear));
                    lcstring.AppendFormat(" and tblSetupparameters.cFayear = '{0}'", EscapeSqlValue(lcFinancialYear));
                    oDatatable1 = oConn.Ld_Datatable(lcstring.ToString());
                    lcMessages = oConn.gcErrormessage;
                    // Governs only the if/else below it, so the DataSet is still exported when the
                    // company query fails, and loCompanyDetails stays null in that case.
                    if (oConn.gcErrormessage.Substring(0, 2) == "99")

                        if (oDatatable1 != null && oDatatable1.Rows.Count > 0)
                            loCompanyDetails = oDatatable1.Rows[0][0].ToString();
                        else loCompanyDetails = "|||||||||||||||||||||";







                    string fileName = "Port_" + Guid.NewGuid().ToString() + ".xml";

                    string xmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", fileName);

                    // Writes every table of the DataSet, with the schema, into one file named with
                    // the Port_ prefix and a new GUID.
                    oDs.WriteXml(xmlPath, XmlWriteMode.WriteSchema);





                    return xmlPath;
                }

                return "";
            }
            catch (Exception lxErr)
            {

                oConnDisconnnect();
                lcMessages = "01~Exception Error" + lxErr.Message + " " + lxErr.StackTrace + " " + lcMessages;

                WriteMessageLog("Exception ERROR : " + lcMessages);
                return lcMessages;
            }
        }


        #endregion
        #region Span Margin Break Up

        /// <summary>
        /// Returns the path of an XML file with the client's span margin break-up, or an error
        /// string. Firm number, data string and financial year are not parameters; they are taken
        /// from the '|'-separated p_sql. The previous trade date comes from a database function and
        /// is passed to the margin query together with lcFromDate.
        /// </summary>
        public string getSpanMarginBreakUp(string lcFromDate, Int32 lnAngleselection, string lcClientCode, string lcMenuName, string lcBranchId, string p_sql, out System.IO.MemoryStream loLogo, out string loCompanyDetails, out string tcDLLError)
        {
            string lcParameters = lcFromDate + "," + lnAngleselection + "," + lcClientCode + "," + lcMenuName + "," + lcBranchId + "," + p_sql;

            System.Data.DataTable oDatatable = null;
            System.Data.DataTable oDatatable1 = null;

            tcDLLError = "";
            loLogo = null;
            loCompanyDetails = null;
            string lcErrorMsg = "";
            string lcFirmNumber = "";
            string lcFinancialyear = "";
            string lcDataString = "";
            DateTime ldeffDate;
            string lcPrevDate = "";
            string[] lcArray;
            DateTime ldPrevDate;
            StringBuilder lcstring=new StringBuilder();
            string lcFlagString = "";
            // Parsed outside the try block, so a lcFromDate not in dd/MM/yyyy throws to the
            // caller.
            ldeffDate = DateTime.ParseExact(lcFromDate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));

            try
            {
                // Fields 0, 3 and 4 of p_sql are used; fields 1 and 2 are ignored. For example,
                // "F1|a|b|DS|FY" gives firm F1, data string DS and year FY. An empty p_sql leaves
                // all three empty. Fewer than five fields throws IndexOutOfRangeException, which
                // the catch turns into an error string.
                if (p_sql != "")
                {

                    lcArray = p_sql.Split('|');
                    lcFirmNumber = lcArray[0];
                    lcDataString = lcArray[3];
                    lcFinancialyear = lcArray[4];

                }
                tcDLLError = "";
                loLogo = null;

                loCompanyDetails = null;

                lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialyear, lcBranchId, lcDataString);

                // Asks the database function for the last trade date relative to lcFromDate,
                // sending the date as dd-MMM-yyyy. The result is formatted back as dd/MM/yyyy so
                // it can be parsed with the same pattern as the input.
                lcstring.Append("Select to_char(LDBO.fn_lasttradedate('" + EscapeSqlValue(lcFirmNumber) + "','" + ldeffDate.ToString("dd-MMM-yyyy") + "',");
                lcstring.Append(1 + ",''),'dd/MM/yyyy') from dual");

                
                oDatatable = oConn.Ld_Datatable(lcstring.ToString());
                lcErrorMsg = oConn.gcErrormessage;

                // If the status is not 99, lcPrevDate stays empty, the ParseExact below throws,
                // and control lands in the catch block.
                if (oConn.gcErrormessage.Substring(0, 2) == "99")
                    lcPrevDate = oDatatable.Rows[0][0].ToString();


                ldPrevDate = DateTime.ParseExact(lcPrevDate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));

                lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialyear, lcBranchId, lcDataString);

                // The margin status is handed back through tcDLLError. The flow goes on to the
                // logo query whatever that status is.
                DataTable dtSpanMargin = newoConn.getClientspanmargin(ldeffDate, lnAngleselection, lcClientCode, ldPrevDate, oConn);
                lcErrorMsg = oConn.gcErrormessage;
                tcDLLError = oConn.gcErrormessage;

                lcErrorMsg = Initconnection(lcFirmNumber, lcFinancialyear, lcBranchId, lcDataString);
                lcstring = new StringBuilder();
                lcstring.Append(" Select pContractLogoImage as pContractLogoImage,  cSpecialMessage as SPECIALMSG from tblhtmlimage tblhtmlimage Where cFirmnumber='" + EscapeSqlValue(lcFirmNumber) + "'");
                oDatatable = oConn.Ld_Datatable(lcstring.ToString());
                lcErrorMsg = oConn.gcErrormessage;

                // The logo-query status alone decides between exporting the file and returning an
                // empty string.
                if (lcErrorMsg.Substring(0, 2) == "99")
                {
                    if (oDatatable != null && oDatatable.Rows.Count > 0)
                    {
                        byte[] loFilebits = oDatatable.Rows[0]["PCONTRACTLOGOIMAGE"] as byte[];

                        if (loFilebits != null && loFilebits.Length > 0)
                        {
                            System.IO.MemoryStream loMs = new System.IO.MemoryStream();
                            loMs.Write(loFilebits, 0, loFilebits.Length);
                            loLogo = loMs;

                        }
                    }

                    lcstring = new StringBuilder();


                    lcstring.Append(" Select trim(tblFirmcreation.Cfirmname)||'|'|| trim(tblFirmcreation.cAddress1)||'|'|| trim(tblFirmcreation.cAddress2)||'|'||");
                    lcstring.Append(" trim(tblFirmcreation.cAddress3)||'|'|| trim(tblSetupparameters.cWebsite)||'|'|| ");
                    lcstring.Append(" trim(tblSetupparameters.cEmailid)||'|'|| trim(tblFirmcreation.cRegAddress1)||'|'||");
                    lcstring.Append(" trim(tblFirmcreation.cRegAddress2)||'|'|| trim(tblFirmcreation.cRegAddress3)||'|'||");
                    lcstring.Append(" trim(tblFirmcreation.cFaxNumber)||'|'||trim(tblFirmcreation.cTelephoneNumber)||'|'||");
                    lcstring.Append(" trim(tblFirmcreation.cComplianceofficer)||'|'||trim(tblFirmcreation.cComplianceemailid)||'|'||trim(tblFirmcreation.ccompliancecontact)||'|'||");
                    lcstring.Append(" trim(tblSetupparameters.cMarStatement1)||'|'||trim(tblSetupparameters.cMarStatement2)||'|'||trim(tblSetupparameters.cMarStatement3)||'|'||trim(tblSetupparameters.cMarStatement4)||'|'||trim(tblSetupparameters.cMarStatement5)||'|'||");
                    lcstring.Append(" trim(tblsetupparameters.cCinnumber)||'|'||trim(tblsetupparameters.Cpangir)");
                    lcstring.Append(" from tblFirmcreation tblFirmcreation, tblSetupparameters tblSetupparameters,tblFirmoper tblFirmoper ");
                    lcstring.AppendFormat(" Where tblFirmcreation.cUserFirmCode = '{0}'", EscapeSqlValue(lcFirmNumber));
                    lcstring.Append(" and tblFirmcreation.cUserFirmcode = tblSetupparameters.cFirmnumber ");
                    lcstring.Append(" and tblFirmoper.cFirmnumber=tblFirmcreation.cUserFirmcode ");
                    lcstring.AppendFormat(" and tblFirmoper.cOperator ='{0}' and tblFirmoper.cLdfy = '{1}'", "LDBO", EscapeSqlValue(lcFinancialyear));
                    lcstring.AppendFormat(" and tblSetupparameters.cFayear = '{0}'", EscapeSqlValue(lcFinancialyear));
                    oDatatable1 = oConn.Ld_Datatable(lcstring.ToString());
                    lcErrorMsg = oConn.gcErrormessage;
                    // Like the other reports, this check covers only the company-details
                    // assignment; the export below runs either way.
                    if (oConn.gcErrormessage.Substring(0, 2) == "99")

                        if (oDatatable1 != null && oDatatable1.Rows.Count > 0) loCompanyDetails = oDatatable1.Rows[0][0].ToString();
                        else loCompanyDetails = "|||||||||||||||||||||";

                    dtSpanMargin.TableName = "GT";

                    string fileName = "SpanBrk_" + Guid.NewGuid().ToString() + ".xml";

                    string xmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", fileName);

                    dtSpanMargin.WriteXml(xmlPath, XmlWriteMode.WriteSchema);

                    return xmlPath;
                }


                return "";
            }
            catch (Exception lxErr)
            {

                // Builds one "01~" string with the method name, the comma-joined parameters, the
                // message and the stack trace. The same text is logged and returned, and Kill is
                // called on the connection.
                lcFlagString = "01~Exception Raised~Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + System.Environment.NewLine + "Parameters : " + lcParameters + System.Environment.NewLine
                       + "Message : " + lxErr.Message + System.Environment.NewLine
                       + "Trace : " + lxErr.StackTrace + System.Environment.NewLine;

                WriteMessageLog(lcFlagString);

                Kill(oConn);
                return lcFlagString;
            }
        }

        #endregion

        #region Client Master
        /// <summary>
        /// Returns "99" followed by each table of the client-master DataSet as JSON, every table
        /// preceded by "~". With two tables the result looks like "99~[...]~[...]". Every failure
        /// returns an "01~" string naming the failed step, and exceptions are caught, so the method
        /// always returns a string.
        /// </summary>
        public string getClientMaster(string lcFirmNumber, string lcFinancialYear, string lcBranchId, string lcClientcode, string lcDataString)
        {
           
            string lcParameters = lcFirmNumber + "," + lcFinancialYear + "," + lcBranchId + "," + lcClientcode +  "," + lcDataString;

            string lcResult = "";
            string lcMessage = "";
            string lcDataSet = "";

            // Logs the call and its parameters before any work, so every attempt is recorded even
            // if it fails at once.
            WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + System.Environment.NewLine + "Parameters : " + lcParameters);

            try
            {

                DataSet oDataSet = new DataSet();
                DataTable oDataTable = new DataTable();
                StringBuilder lcstring = new StringBuilder();

                    lcMessage = OptionHistory(lcFirmNumber, lcClientcode, "Query Data", "Client Master Information", "0", "5","", lcDataString, lcFinancialYear, lcBranchId);

                    // The order matters: the option-history call must succeed before the
                    // connection is set up, and the connection must succeed before the
                    // client-master query runs.
                    if (lcMessage.Substring(0, 2) == "99")
                    {

                        lcMessage = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);

                     
                        if (lcMessage.Substring(0, 2) == "99")
                        {
                            lcstring = new StringBuilder();

                            oDataSet = newoConn.Clientmaster(1, oConn, lcClientcode);

                            lcMessage = oConn.gcErrormessage;
                            if (oConn.gcErrormessage.Substring(0, 2) == "99")
                            {
                                // Tables are joined in DataSet order, so callers that split on "~"
                                // get the tables by position, after the leading "99".
                                for (int j = 0; j < oDataSet.Tables.Count; j++)
                                {

                                    lcResult =  lcResult + "~" + DataTableToJSONWithJSONNet(oDataSet.Tables[j], null);

                                }


                                lcDataSet = "99" + lcResult;
                                
                            }
                            else
                            {

                                // Substring(2) drops the two-character status from the message
                                // before it is embedded in the error text. The same trimming is
                                // used for the connection and option-history errors below.
                                lcResult = "01~Profile Query Error in Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + System.Environment.NewLine + "Error : " + lcMessage.Substring(2);

                                lcDataSet = lcResult;

                                WriteMessageLog(lcResult);

                            }
                        }
                        else
                        {

                            lcResult = "01~Init Connection Error in Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + System.Environment.NewLine + "Error : " + lcMessage.Substring(2);


                            lcDataSet = lcResult;

                            WriteMessageLog(lcResult);
                        }

                    }
                    else
                    {

                        lcResult = "01~Option History Error in Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + System.Environment.NewLine + "Error : " + lcMessage.Substring(2);


                        lcDataSet = lcResult;

                        WriteMessageLog(lcResult);
                    }
               

            }
            catch (Exception lxErr)
            {

                lcMessage = "01~Exception in Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + System.Environment.NewLine + "Message : " + lxErr.Message + "~Error Trace : " + lxErr.StackTrace;
                lcDataSet = lcMessage;


                WriteMessageLog(lcMessage);
            }
            return lcDataSet;
        }
        #endregion





        /// <summary>
        /// Returns the index of the first row whose "code" column, trimmed, equals the trimmed
        /// Exchange value. For example, rows " X" and "Y" with Exchange "Y " give 1. An empty table
        /// or no match returns 0, the same as a match on the first row.
        /// </summary>
        int SelectExch(System.Data.DataTable dt, string Exchange)
        {
            for (int lnItemCount = 0; lnItemCount < dt.Rows.Count; lnItemCount++)
            {
                // Convert.ToString turns a DBNull code into an empty string, so null codes are
                // compared as "" and do not throw.
                if (Convert.ToString(dt.Rows[lnItemCount]["code"]).Trim() == Exchange.Trim())
                    return lnItemCount;
            }
            return 0;
        }

        #endregion

    }
}
