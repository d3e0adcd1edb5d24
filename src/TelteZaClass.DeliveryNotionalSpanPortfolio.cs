/*
 * Builds client report data for brokerage statements: ultimate delivery status, notional profit
 * and loss, a membership-code query, a client SPAN margin breakup and a mobile portfolio summary.
 * Each report method first records the request through OptionHistory and goes on only when the
 * returned status starts with "99". It then calls routines on the shared newoConn and oConn
 * members, reading oConn.gcErrormessage after each call to decide whether to continue. Results are
 * written as XML under a "Download" folder in the application base directory. Callers receive
 * either a file path or a "~"-delimited reply that starts with "99~" on success or "01~" on
 * failure.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Microsoft.CSharp;
using System.Reflection.Emit;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.Common;
using System.Security.Cryptography;

using Model;
using Ionic.Zip;
using System.Text;
using System.Globalization;

using Microsoft.VisualBasic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace TelteZa
{
  public partial class TelteZaClass
    {

        /// <summary>
        /// Method to get Ultimate Statement
        /// </summary>
        public string getUltimateDelvStatus(string lcClientcode, string ldPoaDate, string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString, string lcMenuName, out MemoryStream loLogo, out string loCompanyDetails, out string tcDLLError, out string lcClientName, out string lcTerminalCode)
        {

            // The comma-joined parameters are kept so that every later log entry and error reply
            // can show the request that produced it.
            string lcparams = lcClientcode + "," + ldPoaDate + "," + lcFirmnumber + "," + lcFinancialYear + "," + lcBranchId + "," + lcMenuName;
            WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine
                                + "Parameters : " + lcparams);

            // Variable Intialization
            DataTable ldt_Logo = null;
            DataTable ldt_CompanyName = null;
            DataTable ldt_Dataset = null;
            tcDLLError = "";
            loLogo = null;
            loCompanyDetails = null;
            string lcErrorMessage = "";
            string lcLogOption = "";
            int tnBookType = 1;
            int tnIgnoreBrokercode = 0;

            // The date is parsed before the try block, so a value not in dd/MM/yyyy form throws
            // out of this method instead of becoming an "01~" reply.
            DateTime ptodate = DateTime.ParseExact(ldPoaDate, "dd/MM/yyyy", new CultureInfo("en-US"));


            // These outputs are set to empty strings before the try, so an early return leaves the
            // caller with "" instead of an unassigned value.
            StringBuilder lcSqlStatement = new StringBuilder();
            lcClientName = "";
            lcTerminalCode = "";
            try
            {
                string lcSql = "";
                WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine
        + "Step : 1");

                tcDLLError = "";
                loLogo = null;
                loCompanyDetails = null;
                // The request is logged first and nothing else runs unless this status begins with
                // "99". A status shorter than two characters makes Substring throw, and the catch
                // below turns that into an "01~" reply.
                lcLogOption = OptionHistory(lcFirmnumber, lcClientcode, "Query Data", lcMenuName + " - PDF", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcLogOption.Substring(0, 2) == "99")
                {
                    lcLogOption = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                    WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine
                      + "Step : 2");
                    // Fetches the delivery rows for a single client up to the parsed date, using
                    // book type 1 and a zero ignore-broker flag. The table is kept in ldt_Dataset
                    // and only written out at the end, after the client, logo and company lookups
                    // succeed.
                    ldt_Dataset = newoConn.NetFinaldelivery(tnBookType, lcFirmnumber, ptodate, tnIgnoreBrokercode, lcClientcode, "", oConn, 1, "", 0);
                    lcErrorMessage = oConn.gcErrormessage;
                    // tcDLLError always receives the library status from this call, so the caller
                    // can see it even when the method later returns a file path.
                    tcDLLError = oConn.gcErrormessage;

                    if (lcErrorMessage.Substring(0, 2) != "99")
                    {

                        WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine
                                             + "Parameters : " + lcparams + Environment.NewLine
                                             + "Error : " + lcErrorMessage);
                        return lcErrorMessage;
                    }

                }
                else return lcLogOption;

                WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine
+ "Step : 3");

                lcLogOption = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                   // The client filter is passed as an extra SQL fragment on Ldfibs.Oowncode, with
                   // the code run through EscapeSqlValue before it is placed inside the quotes.
                   ldt_CompanyName = newoConn.getClientprintinformation(oConn, "and Ldfibs.Oowncode = '" + EscapeSqlValue(lcClientcode) + "'",1, 0, 0);
                lcErrorMessage = oConn.gcErrormessage;

                if (lcErrorMessage.Substring(0, 2) != "99")
                {
                    WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine
                                            + "Parameters : " + lcparams + Environment.NewLine
                                            + "Error : " + lcErrorMessage);

                    return lcErrorMessage;
                }
                // When no client row matches, lcClientName and lcTerminalCode stay "" and the
                // report still goes on.
                if (ldt_CompanyName.Rows.Count>0)
                {
                    lcClientName= ldt_CompanyName.Rows[0]["CCLIENTNAME"].ToString();
                    lcTerminalCode = ldt_CompanyName.Rows[0]["CTERMCODE"].ToString();

                }


                WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine
                       + "Step : 4");
                lcLogOption = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                // The firm's logo and special message come from tblhtmlimage. Only the first row's
                // image column is used, and the SPECIALMSG column is read but never used here.
                lcSql = " Select pContractLogoImage as pContractLogoImage,  cSpecialMessage as SPECIALMSG from tblhtmlimage tblhtmlimage Where cFirmnumber='" + EscapeSqlValue(lcFirmnumber) + "'";
                ldt_Logo = oConn.Ld_Datatable(lcSql);
                lcErrorMessage = oConn.gcErrormessage;
                // If this lookup does not return a "99" status, the flow jumps to the log and
                // return after this block, and the status text becomes the reply.
                if (oConn.gcErrormessage.Substring(0, 2) == "99")
                {
                    if (ldt_Logo != null && ldt_Logo.Rows.Count > 0)
                    {
                        // The "as" cast yields null for DBNull or any non-byte value, so a missing
                        // logo leaves loLogo null instead of throwing.
                        byte[] image = ldt_Logo.Rows[0]["PCONTRACTLOGOIMAGE"] as byte[];
                        if (image != null && image.Length > 0)
                        {
                            // After Write, the stream's position is at its end, so a caller must
                            // rewind it before reading the image.
                            MemoryStream ms = new MemoryStream();
                            ms.Write(image, 0, image.Length);
                            loLogo = ms;
                        }
                    }


                    WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine
                       + "Step : 5");
                    lcSqlStatement = new StringBuilder();

                    // Concatenates 21 trimmed firm and setup columns into a single pipe-separated
                    // string with 20 separators. This lets the caller split loCompanyDetails by
                    // position on '|'.
                    lcSqlStatement.Append(" Select trim(tblFirmcreation.Cfirmname)||'|'|| trim(tblFirmcreation.cAddress1)||'|'|| trim(tblFirmcreation.cAddress2)||'|'||");
                    lcSqlStatement.Append(" trim(tblFirmcreation.cAddress3)||'|'|| trim(tblSetupparameters.cWebsite)||'|'|| ");
                    lcSqlStatement.Append(" trim(tblSetupparameters.cEmailid)||'|'|| trim(tblFirmcreation.cRegAddress1)||'|'||");
                    lcSqlStatement.Append(" trim(tblFirmcreation.cRegAddress2)||'|'|| trim(tblFirmcreation.cRegAddress3)||'|'||");
                    lcSqlStatement.Append(" trim(tblFirmcreation.cFaxNumber)||'|'||trim(tblFirmcreation.cTelephoneNumber)||'|'||");
                    lcSqlStatement.Append(" trim(tblFirmcreation.cComplianceofficer)||'|'||trim(tblFirmcreation.cComplianceemailid)||'|'||trim(tblFirmcreation.ccompliancecontact)||'|'||");
                    lcSqlStatement.Append(" trim(tblSetupparameters.cMarStatement1)||'|'||trim(tblSetupparameters.cMarStatement2)||'|'||trim(tblSetupparameters.cMarStatement3)||'|'||trim(tblSetupparameters.cMarStatement4)||'|'||trim(tblSetupparameters.cMarStatement5)||'|'||");
                    lcSqlStatement.Append(" trim(tblsetupparameters.cCinnumber)||'|'||trim(tblsetupparameters.Cpangir)");

                    lcSqlStatement.Append(" from tblFirmcreation tblFirmcreation, tblSetupparameters tblSetupparameters,tblFirmoper tblFirmoper ");
                    lcSqlStatement.AppendFormat(" Where tblFirmcreation.cUserFirmCode = '{0}'", EscapeSqlValue(lcFirmnumber));
                    lcSqlStatement.Append(" and tblFirmcreation.cUserFirmcode = tblSetupparameters.cFirmnumber ");
                    lcSqlStatement.Append(" and tblFirmoper.cFirmnumber=tblFirmcreation.cUserFirmcode ");
                    // The join is limited to the "LDBO" operator row and to setup parameters for
                    // the requested financial year. More than one matching row still yields just
                    // the first row's string.
                    lcSqlStatement.AppendFormat(" and tblFirmoper.cOperator ='{0}' and tblFirmoper.cLdfy = '{1}'", "LDBO", EscapeSqlValue(lcFinancialYear));
                    lcSqlStatement.AppendFormat(" and tblSetupparameters.cFayear = '{0}'", EscapeSqlValue(lcFinancialYear));

                    ldt_CompanyName = oConn.Ld_Datatable(lcSqlStatement.ToString());
                    lcErrorMessage = oConn.gcErrormessage;
                    if (oConn.gcErrormessage.Substring(0, 2) == "99")

                    {
                        // When the query succeeds but returns no rows, a run of bare pipes stands
                        // in, so a caller splitting on '|' still gets empty fields instead of a
                        // short array.
                        if (ldt_CompanyName != null && ldt_CompanyName.Rows.Count > 0)
                            loCompanyDetails = ldt_CompanyName.Rows[0][0].ToString();
                        else
                            loCompanyDetails = "|||||||||||||||||||||";
                    }
                    else
                    {
                        WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine
                                             + "Parameters : " + lcparams + Environment.NewLine
                                             + "Error : " + lcErrorMessage);
                        return lcErrorMessage;
                    }

                    // Setting the table name gives the XML root element a fixed name. Writing the
                    // schema with it lets a reader rebuild the column types.
                    ldt_Dataset.TableName = "Ultimate";
                    // A fresh GUID in every file name keeps concurrent requests from overwriting
                    // each other's output in the shared Download folder.
                    string lcFileName = "FinLed_" + Guid.NewGuid().ToString() + ".xml";
                    string fname = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName);
                    ldt_Dataset.WriteXml(fname, XmlWriteMode.WriteSchema);
                    // Success returns a full file path with no "99~" prefix, while every failure
                    // path returns status text. The caller has to tell these two kinds of reply
                    // apart by their content.
                    return fname;
                }
                WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine
                                             + "Parameters : " + lcparams + Environment.NewLine
                                             + "Error : " + lcErrorMessage);
                return lcErrorMessage;


            }
            catch (Exception e)
            {
                // The library is disconnected before the exception is turned into text, and the
                // last status seen is appended to help trace the step that failed.
                oConnDisconnnect();
                lcErrorMessage = "01~Exception Error" + e.Message + " " + e.StackTrace + " " + lcErrorMessage;
                WriteMessageLog("Exception ERROR : " + lcErrorMessage);
                return lcErrorMessage;

            }

        }

        /// <summary>
        ///  Error is Thrown is lcErrorMsg is not empty and doesn't contain 
        /// a specific prefix - to identify successif conn.gcErrormessage.substring(0,2)=="99" is present)
        /// </summary>
        /// <param name="lcErrorMsg"></param>
        private void ErrorHandle(string lcErrorMsg)
        {
            // IsNullOrWhiteSpace is checked first, so an empty status is treated as success and
            // never reaches Substring. Substring(3) then drops a three-character prefix such as
            // "01~": "01~No rows" becomes "Error Message : No rows".
            if (!string.IsNullOrWhiteSpace(lcErrorMsg) && lcErrorMsg.Substring(0, 2) != "99")
            {
                // GetCurrentMethod here always reports "ErrorHandle", not the caller. The thrown
                // exception is caught by the caller's catch block, which builds the final "01~"
                // reply.
                string lcError = "01~" + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + Environment.NewLine
                                + "Error Message : " + lcErrorMsg.Substring(3);

                WriteMessageLog(lcError);
                throw new Exception(lcError);
            }
        }

        /// <summary>
        /// Method to get Notional Profit Loss call
        /// </summary>
        public string getNotionalProfitLoss(int lnEntireExch, string lcExchangecode, int lnEntireBookType, string lcBookTypeCode, int lnStartSettlement, int lnEndSettlement, string ldStartdate, string ldEnddate, int lnIgnoreFirmnumber, int lnAngleselection, int lnDatasessionid, string lcBackend, string lcDbfalias, string lcClientcode, string lcSubString, int lnIgnoreExchange, string lcHavingfilter, string lcTransactionType, bool lbIgnorebroughtfowrward, string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString, string lcMenuName, out string tcClientName, out string tcTerminal, out string tcBranch, out MemoryStream loLogo, out string loCompanyDetails, out string tcDLLError)
        {

            // Many parameters of this method are accepted but unused in its body. The report
            // depends on the client code, the start date, the angle selection and the menu name.
            DataTable ldtClient = null;
            DataTable ldt_Settlements = null;
            DataTable ldt_Logo = null;
            DataTable ldtCompanyName = null;
            DataTable ldt_Dataset = null;
            tcClientName = "";
            tcTerminal = "";
            tcBranch = "";
            tcDLLError = "";
            loLogo = null;
            loCompanyDetails = null;
            string lcErrorMessage = "";
            string lcLogOption;

            string lcCashWhere = "";
            string lcFoWhere = "";

            StringBuilder lcSqlStatement = new StringBuilder();
            string lcSql = "";
            // Both dates are parsed outside the try, so a malformed date throws straight to the
            // caller. Only the start date is used below.
            DateTime ptodate = DateTime.ParseExact(ldStartdate, "dd/MM/yyyy", new CultureInfo("en-US"));
            DateTime pTo = DateTime.ParseExact(ldEnddate, "dd/MM/yyyy", new CultureInfo("en-US"));

            try
            {
                tcDLLError = "";
                loLogo = null;
                loCompanyDetails = null;
                lcLogOption = OptionHistory(lcFirmnumber, lcClientcode, "Query Data", lcMenuName + " - PDF", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcLogOption.Substring(0, 2) == "99")
                {
                    lcLogOption = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                    // Reads the client's name, terminal and branch from Ldfibs for this firm and
                    // client code. When no row matches, the three out values stay "".
                    lcSql = " Select Oowncode as cClientCode, Fibsacct as cClientName, BrCode as cBranch, cTermCode as cTerminal from Ldfibs Ldfibs Where FirmNumber ='" + EscapeSqlValue(lcFirmnumber) + "' and Oowncode = '" + EscapeSqlValue(lcClientcode) + "'";
                    ldtClient = oConn.Ld_Datatable(lcSql);
                    lcErrorMessage = oConn.gcErrormessage;
                    if (ldtClient != null && ldtClient.Rows.Count > 0)
                    {
                        tcClientName = Convert.ToString(ldtClient.Rows[0]["CCLIENTNAME"]);
                        tcTerminal = Convert.ToString(ldtClient.Rows[0]["CTERMINAL"]);
                        tcBranch = Convert.ToString(ldtClient.Rows[0]["CBRANCH"]);
                    }
                }
                else return lcLogOption;

                int lnUsageType = 9;
                // Loads the settlements active on the start date with usage type 9. Each returned
                // row then becomes a filter term for either the derivative or the cash segment.
                ldt_Settlements = newoConn.getSettlementmaster(0,lnUsageType, "", "", 0, ptodate, oConn);
                lcErrorMessage = oConn.gcErrormessage;
                // A failed settlement lookup only records tcDLLError. Both where clauses stay
                // empty and the position query still runs without a settlement filter.
                if (lcErrorMessage.Substring(0, 2) != "99")
                {
                    tcDLLError = oConn.gcErrormessage;
                    
                }
                else
                {
                    foreach (DataRow dr in ldt_Settlements.Rows)
                    {
                        // Group codes FU, YF, YE and FB, compared trimmed and upper-cased, go to
                        // the derivative filter, and any other code goes to the cash filter. The
                        // untrimmed GROUPCODE value is still the one written into the SQL.
                        if (dr["GROUPCODE"].ToString().Trim().ToUpperInvariant() == "FU" ||
                            dr["GROUPCODE"].ToString().Trim().ToUpperInvariant() == "YF" ||
                            dr["GROUPCODE"].ToString().Trim().ToUpperInvariant() == "YE" ||
                            dr["GROUPCODE"].ToString().Trim().ToUpperInvariant() == "FB")
                        {
                            // For example, a row with exchange NSE, group FU and vallan 12 adds "
                            // ( FOSauda.Exchcode = 'NSE' and FOSauda.Egroup = 'FU' and
                            // FOSauda.Vallan = 12 ) or ". Vallan is inserted without quotes, so it
                            // must be numeric text.
                            lcFoWhere += string.Format(" ( FOSauda.Exchcode = '{0}' and FOSauda.Egroup = '{1}' and FOSauda.Vallan = {2} ) or ",
                                dr["EXCHCODE"].ToString(), dr["GROUPCODE"].ToString(), dr["VALLAN"].ToString());
                        }
                        else
                        {
                            lcCashWhere += string.Format(" ( Sauda.Exchcode = '{0}' and Sauda.Egroup = '{1}' and Sauda.Vallan = {2} ) or ",
                                dr["EXCHCODE"].ToString(), dr["GROUPCODE"].ToString(), dr["VALLAN"].ToString());

                        }

                    }

                    // Each term ends in " or ", which is four characters, so cutting four
                    // characters leaves a well-formed OR list wrapped as " and (...) ". For
                    // example, "(A) or (B) or " becomes " and ((A) or (B)) ". A segment with no
                    // settlement that day keeps its empty clause.
                    if (lcCashWhere != "") lcCashWhere = string.Format(" and ({0}) ", lcCashWhere.Substring(0, lcCashWhere.Length - 4));
                    // An empty segment string is left empty here, and it passes to the position
                    // query as no filter.
                    if (lcFoWhere != "") lcFoWhere = string.Format(" and ({0}) ", lcFoWhere.Substring(0, lcFoWhere.Length - 4));
                }

                // Only these two exact menu names clear the other segment. Any other menu name
                // keeps both filters, so both cash and derivative positions are queried.
                if (lcMenuName == "LD Notional Cash Segment")
                    lcFoWhere = "";
                else if (lcMenuName == "LD Notional Derivative Segment")
                    lcCashWhere = "";
                // The brought-forward flag is fixed to true here, regardless of the
                // lbIgnorebroughtfowrward argument.
                bool lbIgnoreBf = true;
                // Combines cash and derivative outstanding positions for the client, restricted by
                // the two settlement clauses built above.
                ldt_Dataset = newoConn.cashplusfonetoutstandingposition(lnAngleselection, lcClientcode, "", "", "", "", "", lcCashWhere, lcFoWhere, oConn," ",lbIgnoreBf);
                lcErrorMessage = oConn.gcErrormessage;

                // On failure the status goes to tcDLLError and the method returns "". An empty
                // reply therefore means the position query failed.
                if (lcErrorMessage.Substring(0, 2) != "99")
                {
                    tcDLLError = oConn.gcErrormessage;
                    
                }
                else
                {
                    // The logo and company lookups run only after the position query succeeds, so
                    // a failed report does no further database work.
                    lcLogOption = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                    lcSql = " Select pContractLogoImage as pContractLogoImage,  cSpecialMessage as SPECIALMSG from tblhtmlimage tblhtmlimage Where cFirmnumber='" + EscapeSqlValue(lcFirmnumber) + "'";
                    ldt_Logo = oConn.Ld_Datatable(lcSql);
                    lcErrorMessage = oConn.gcErrormessage;
                    if (oConn.gcErrormessage.Substring(0, 2) == "99")
                    {
                        if (ldt_Logo != null && ldt_Logo.Rows.Count > 0)
                        {
                            byte[] image = ldt_Logo.Rows[0]["PCONTRACTLOGOIMAGE"] as byte[];
                            if (image != null && image.Length > 0)
                            {
                                MemoryStream ms = new MemoryStream();
                                ms.Write(image, 0, image.Length);
                                loLogo = ms;
                            }
                        }
                        lcSqlStatement = new StringBuilder();

                        lcSqlStatement.Append(" Select trim(tblFirmcreation.Cfirmname)||'|'|| trim(tblFirmcreation.cAddress1)||'|'|| trim(tblFirmcreation.cAddress2)||'|'||");
                        lcSqlStatement.Append(" trim(tblFirmcreation.cAddress3)||'|'|| trim(tblSetupparameters.cWebsite)||'|'|| ");
                        lcSqlStatement.Append(" trim(tblSetupparameters.cEmailid)||'|'|| trim(tblFirmcreation.cRegAddress1)||'|'||");
                        lcSqlStatement.Append(" trim(tblFirmcreation.cRegAddress2)||'|'|| trim(tblFirmcreation.cRegAddress3)||'|'||");
                        lcSqlStatement.Append(" trim(tblFirmcreation.cFaxNumber)||'|'||trim(tblFirmcreation.cTelephoneNumber)||'|'||");
                        lcSqlStatement.Append(" trim(tblFirmcreation.cComplianceofficer)||'|'||trim(tblFirmcreation.cComplianceemailid)||'|'||trim(tblFirmcreation.ccompliancecontact)||'|'||");
                        lcSqlStatement.Append(" trim(tblSetupparameters.cMarStatement1)||'|'||trim(tblSetupparameters.cMarStatement2)||'|'||trim(tblSetupparameters.cMarStatement3)||'|'||trim(tblSetupparameters.cMarStatement4)||'|'||trim(tblSetupparameters.cMarStatement5)||'|'||");
                        lcSqlStatement.Append(" trim(tblsetupparameters.cCinnumber)||'|'||trim(tblsetupparameters.Cpangir)");
                        lcSqlStatement.Append(" from tblFirmcreation tblFirmcreation, tblSetupparameters tblSetupparameters,tblFirmoper tblFirmoper ");
                        lcSqlStatement.AppendFormat(" Where tblFirmcreation.cUserFirmCode = '{0}'", EscapeSqlValue(lcFirmnumber));
                        lcSqlStatement.Append(" and tblFirmcreation.cUserFirmcode = tblSetupparameters.cFirmnumber ");
                        lcSqlStatement.Append(" and tblFirmoper.cFirmnumber=tblFirmcreation.cUserFirmcode ");
                        lcSqlStatement.AppendFormat(" and tblFirmoper.cOperator ='{0}' and tblFirmoper.cLdfy = '{1}'", "LDBO", EscapeSqlValue(lcFinancialYear));
                        lcSqlStatement.AppendFormat(" and tblSetupparameters.cFayear = '{0}'", EscapeSqlValue(lcFinancialYear));

                        ldtCompanyName = oConn.Ld_Datatable(lcSqlStatement.ToString());
                        lcErrorMessage = oConn.gcErrormessage;
                        // If the company query fails, loCompanyDetails stays null, but the report
                        // file is still written and its path returned.
                        if (oConn.gcErrormessage.Substring(0, 2) == "99")
                        {
                            if (ldtCompanyName != null && ldtCompanyName.Rows.Count > 0)
                                loCompanyDetails = ldtCompanyName.Rows[0][0].ToString();
                            else
                                loCompanyDetails = "|||||||||||||||||||||";
                        }
                    }



                    // The table name becomes the XML root element name. The "Notional_" prefix
                    // with a GUID keeps each output file unique.
                    ldt_Dataset.TableName = "Notional";
                    string lcFileName = "Notional_" + Guid.NewGuid().ToString() + ".xml";
                    string fname = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName);
                    ldt_Dataset.WriteXml(fname, XmlWriteMode.WriteSchema);
                    return fname;

                }
                // This line is reached only when the position query did not return a "99" status.
                return "";

            }
            catch (Exception e)
            {
                oConnDisconnnect();
                lcErrorMessage = "01~Exception Error" + e.Message + " " + e.StackTrace + " " + lcErrorMessage;
                WriteMessageLog("Exception ERROR : " + lcErrorMessage);
                return lcErrorMessage;

            }
        }

        /// <summary>
        /// Get Exch Operation for Broker,Membership Code
        /// </summary>
        /// <param name="tcExchOperation"></param>
        /// <param name="lcFirmNumber"></param>
        /// <returns></returns>
        public string getMemberShipCode(string tcExchOperation,string lcFirmNumber)
        {
        // Returns SQL text and does not run it. The caller executes it to get exchange, operation,
        // book-equal-brokerage flag and membership code.
        string lcSqlStatement = string.Empty;
            lcSqlStatement = lcSqlStatement + " select c.cexchangecode as EXCHANGE, c.coperation as OPERATION, c.cbookequalbrokerage as LBOOKEQUALBROKERAGE, c.cMemberShipCode as CMEMBERCODE ";
            lcSqlStatement = lcSqlStatement + " from tblexchangeparameters c where c.cfirmnumber = '" + EscapeSqlValue(lcFirmNumber) + "' ";
            // Only a trimmed "N" selects NSE. Any other value, blank included, selects BSE.
            if (tcExchOperation.Trim() == "N")
                lcSqlStatement = lcSqlStatement + " and cExchangeCode='NSE'";
            else
                lcSqlStatement = lcSqlStatement + " and cExchangeCode='BSE'";

            return lcSqlStatement;
        }

        /// <summary>
        /// To Get Client's SPAN Margin Breakup
        /// </summary>
        public string getClientSpanMargin(string lcFromDate, int lnAngleselection, string lcClientCode, string lcMenuName, string lcBranchId,string p_sql)
        {
            string lcErrorMsg = "";
            string lcTableJson = "";
            string lcFirmNumber = "";
            string lcFinancialyear = "";
            string lcDataString = "";
            // The previous day comes from AddDays(-1), which rolls back across month and year
            // ends. It is passed with the requested date to the margin routine.
            DateTime ptodate = DateTime.ParseExact(lcFromDate, "dd/MM/yyyy", new CultureInfo("en-US"));
            DateTime ldYesterdayDate = ptodate.AddDays(-1);
            DataTable ldtDatatable;
            string lcparam = lcFromDate + "," + lnAngleselection + "," + lcClientCode + "," + lcMenuName;
            WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + Environment.NewLine +
                            "Parameters : " + lcparam + Environment.NewLine);
            try
            { 
                // p_sql is read as a pipe-separated context. Index 0 is the firm, 3 the data
                // string and 4 the financial year. Fewer than five parts throws
                // IndexOutOfRangeException, which the catch reports. An empty p_sql leaves all
                // three empty.
                if(p_sql !="")
                {
                    string[] lcParts = p_sql.Split('|');
                    lcFirmNumber = lcParts[0];
                    lcDataString = lcParts[3];
                    lcFinancialyear = lcParts[4];
                }
                
                lcErrorMsg = OptionHistory(lcFirmNumber, lcClientCode, "Query Data", "Client SPAN Margin", "0", "5", "", lcDataString, lcFinancialyear, lcBranchId);
                if(lcErrorMsg.Substring(0,2)=="99")
                {
                    clientlevel.Cliole tClientCoreDll = new clientlevel.Cliole();
                    clientlevel.Cliole tClientCoreRegDll = new clientlevel.Cliole();
                    clientlevel.Thinclientlevel.Clientlogin tClientThinDll = new clientlevel.Thinclientlevel.Clientlogin();
                    // Computes the SPAN margin breakup for the client using both dates and the
                    // angle selection on the shared oConn.
                    ldtDatatable = tClientThinDll.getClientspanmargin(ptodate, lnAngleselection, lcClientCode, ldYesterdayDate, oConn);
                    lcErrorMsg = oConn.gcErrormessage;
                    
                    if (lcErrorMsg.Substring(0, 2) == "99")
                    {
                        // Tildes are stripped from the JSON because the reply itself is
                        // "~"-delimited. A tilde inside the data would otherwise split the JSON
                        // into extra fields.
                        lcTableJson = DataTableToJSONWithJSONNet(ldtDatatable, null).Replace("~", "");
                        // The table is swapped for the result of GetNullFilledDataTableForXML
                        // before writing, while the JSON above is built from the table as
                        // returned.
                        ldtDatatable = GetNullFilledDataTableForXML(ldtDatatable);
                        // Only the base name, without ".xml", is kept, because the same name goes
                        // to fnZipData and into the reply.
                        string lcFileName = "SpanMarginBreakup" + GetRandomFileName();
                        string fname = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName + ".xml");
                        ldtDatatable.TableName = "GT";
                        ldtDatatable.WriteXml(fname);
                        ldtDatatable = null;
                        fnZipData(lcFileName);
                        // The reply has the form "99~<name>~<json>~". The caller reads the name
                        // from the second field and the table JSON from the third.
                        lcErrorMsg = "99~"+ lcFileName + "~"+ lcTableJson+"~";
                        WriteMessageLog(lcErrorMsg + Environment.NewLine
                          + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name+"~" + Environment.NewLine
                          + "Parameters : " + lcparam + Environment.NewLine);
                        Kill(oConn);
                        return lcErrorMsg;
                    } else { 
                    lcErrorMsg = "01~Error In Method Call : " + lcErrorMsg.Substring(3) + Environment.NewLine +
                                                   "Parameters : " + lcparam;
                    WriteMessageLog(lcErrorMsg);
                    Kill(oConn);
                    return lcErrorMsg;
                    }

                }
                else
                {
                    // When option history fails, its own status text, with the parameters added,
                    // is returned after the trailing Kill below, without the "01~" rewrite used
                    // for a failed margin call.
                    lcErrorMsg = lcErrorMsg + Environment.NewLine +
                                            "Parameters : " + lcparam;
                    WriteMessageLog("Get Client SPAN Margin Error : " + lcErrorMsg);
                }

            }
            catch(Exception ex)
            {
                 
                lcErrorMsg = "01~Exception Error Message :" + ex.Message + Environment.NewLine +
                                              "Stack : " + ex.StackTrace + Environment.NewLine +
                                              "Parameters : " + lcparam;
                WriteMessageLog("Get Client SPAN Margin Exception : " + lcErrorMsg);
                Kill(oConn);
            }
            // Every path that does not return inside the try passes through here, including the
            // catch, so Kill runs before the reply is returned.
            Kill(oConn);

            return lcErrorMsg;
        }

        /// <summary>
        /// Get Global Portfolio for Mobile Application
        /// </summary>
        public string getglobalportfolio(string lcFirmNumber, string ldStartdate, string ldEnddate, string ldFinancialStartDate, int lnAngleselection,
            string lcClientcode, string lcBranchId, string lcFinancialYear, string lcDataString, string lcMenuName)
        {
            string lcError = "";
            string lcReturns = "";
            string lcTablesJson = "";
            string lcErrorMessage = "";
            string lcparams = ldStartdate + "," + ldEnddate + "," + lnAngleselection + "," + lcClientcode + "," + lcBranchId + "," + lcFinancialYear+","+lcMenuName;
            

            
            DataSet ldsGetPortfolio = new DataSet();

            DataTable ldtTable = new DataTable();
            // The DataSet was just created, so this log entry records a count of zero before any
            // data is loaded.
            WriteMessageLog("5Table Counts " + ldsGetPortfolio.Tables.Count.ToString());
            DateTime ptodate;
            DateTime pTo;
            DateTime pFromDate;

            // All three dates are parsed outside the try, so a bad format escapes this method
            // instead of becoming an "01~" reply.
            ptodate = DateTime.ParseExact(ldStartdate, "dd/MM/yyyy", new CultureInfo("en-US"));
            pTo = DateTime.ParseExact(ldEnddate, "dd/MM/yyyy", new CultureInfo("en-US"));
            pFromDate = DateTime.ParseExact(ldFinancialStartDate, "dd/MM/yyyy", new CultureInfo("en-US"));
            try
            {
                lcErrorMessage = OptionHistory(lcFirmNumber, lcClientcode, "Query Data", "Portfolio Returns Percentage", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcErrorMessage.Substring(0, 2) == "99")
                {
                    // The end date is passed twice, followed by the financial-year start date.
                    ldsGetPortfolio = newoConn.getglobalportfolio(ptodate, pTo, pTo, pFromDate, lnAngleselection, lcClientcode, oConn);
                    lcErrorMessage = oConn.gcErrormessage;
                    if (lcErrorMessage.Substring(0, 2) == "99")
                    {
                        // Each portfolio table adds "~" plus its JSON, so lcTablesJson begins with "~".
                        // This is what places it straight after the file name in the reply.
                        for (int i = 0; i < ldsGetPortfolio.Tables.Count; i++)
                        {
                            lcTablesJson += "~" + DataTableToJSONWithJSONNet(ldsGetPortfolio.Tables[i], null).Replace("~", "");
                        }                        
                        lcError = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                        // Both profit and loss calls differ only in the sixth argument, 2 versus
                        // 4. Their results are kept as the cash and derivative tables of the
                        // reply. Initconnection runs before each call, and ErrorHandle throws on a
                        // non-"99" status, which ends in the catch below.
                        var dataCashProfitLoss = newoConn.geteachtranprofitloss(1, "", 1, "", 1, 9999999, ptodate, pTo, 0, 2, 0, "Oracle",
                                                      lcClientcode, "", "", oConn, lcFirmNumber, 0, DateTime.Today, true);
                        ErrorHandle(oConn.gcErrormessage);

                        lcError = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                        var dataDerivativeProfitLoss = newoConn.geteachtranprofitloss(1, "", 1, "", 1, 9999999, ptodate, pTo, 0, 4, 0, "Oracle",
                                                      lcClientcode, "", "", oConn, lcFirmNumber, 0, DateTime.Today, true);
                        ErrorHandle(oConn.gcErrormessage);
                        lcError = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                        //Bank collection
                        string lcAdditionalWhereClause = " and (Substr(Ledger.Voucher,1,2)='RE' or Substr(Ledger.Voucher,1,2)='PY')";
                        var dataReceiptsPayments = newoConn.getFinancialstatement(ptodate, pTo, 0, 3, 0, "Oralce", lcClientcode, 0, 0, 0, "", lcFirmNumber,
                                                         oConn, lcAdditionalWhereClause, true);
                         
                        ErrorHandle(oConn.gcErrormessage);
                        lcError = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                        // A second statement call with only JV vouchers gives the journal block.
                        // Its structure matches the receipts call except for this filter.
                        lcAdditionalWhereClause = " and Substr(Ledger.Voucher,1,2)='JV' ";
                        var dataJVStatement = newoConn.getFinancialstatement(ptodate, pTo, 0, 3, 0, "Oralce", lcClientcode, 0, 0, 0, "", lcFirmNumber,
                                                          oConn, lcAdditionalWhereClause, true);

                        ErrorHandle(oConn.gcErrormessage);
                        // The reply follows "99~" + name + "~" + one JSON per portfolio table,
                        // then the four JSON blocks, then a closing "~". For example, with two
                        // tables: 99~Portfolio<r>~t0~t1~cash~deriv~rp~jv~.
                        lcReturns = lcTablesJson + "~" + DataTableToJSONWithJSONNet(dataCashProfitLoss, null) + "~" +
                                    DataTableToJSONWithJSONNet(dataDerivativeProfitLoss, null) + "~" + DataTableToJSONWithJSONNet(dataReceiptsPayments, null)+ "~" +
                                   DataTableToJSONWithJSONNet(dataJVStatement, null);

                        // The XML keeps every portfolio table with its schema. The JSON blocks for
                        // the four extra statements are only in the reply, not in the file.
                        var lcfilename = "Portfolio" + GetRandomFileName();
                        var lcPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcfilename + ".xml");

                        ldsGetPortfolio.WriteXml(lcPath, XmlWriteMode.WriteSchema);
                        fnZipData(lcfilename);
                        lcErrorMessage = "99~"+ lcfilename+lcReturns+"~";
                        WriteMessageLog(lcErrorMessage + Environment.NewLine
                          + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine
                          + "Parameters : " + lcparams + Environment.NewLine);
                        Kill(oConn);
                        return lcErrorMessage;

                    }
                    else
                    {
                        // Substring(3) drops the library's own prefix before "01~" is added, so
                        // the reply carries a single status prefix.
                        lcErrorMessage = "01~Error In Method Call : " + lcErrorMessage.Substring(3);
                        WriteMessageLog(lcErrorMessage);
                        Kill(oConn);
                        return lcErrorMessage;
                    }
                }
                else
                {
                    // A failed option history is also rewritten with "01~", unlike
                    // getClientSpanMargin, which returns that status unchanged.
                    lcErrorMessage = "01~Error in Option History : " + lcErrorMessage.Substring(3);
                    WriteMessageLog(lcErrorMessage);
                    Kill(oConn);
                    return lcErrorMessage;
                }


            }
            catch (Exception e)
            {
                // Any exception, including the ones ErrorHandle throws, ends here. The reply
                // starts with "01~Exception Raised~" and carries the parameters, message and stack
                // trace.
                lcErrorMessage = "01~Exception Raised~" +
                                 "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine
                                 + "Parameters : " + lcparams + Environment.NewLine
                                 + "Message : " + e.Message + Environment.NewLine
                                 + "Trace : " + e.StackTrace + Environment.NewLine;
                WriteMessageLog(lcErrorMessage);
                Kill(oConn);
                return lcErrorMessage;
            }

        }
    
    
    }
}
