/*
 * Serves three report requests: an ageing report across the year, NBFC funding in a summary pass
 * and a detail pass, and cash or derivative trades for a date. Each returns a tilde-delimited
 * string that starts with "99" on success or "01" on failure. Each request records the query with
 * OptionHistory, calls a data method on newoConn with oConn, and reads the outcome from
 * oConn.gcErrormessage. A successful table becomes JSON for the reply and an XML file in the
 * Download folder, which fnZipData packs under the same name. Kill(oConn) runs before each of the
 * three report methods returns, including after exceptions.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Net.Mail;
using System.Data.OleDb;
using System.Web;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Xml;


using Oracle.ManagedDataAccess.Client;
using Ionic.Zip;
using Newtonsoft.Json;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.VisualBasic;

using Microsoft.Practices.EnterpriseLibrary.Data;


namespace TelteZa
{
    public partial class TelteZaClass
    {
        #region "AGEING ACROSS THE YEAR AND NBFC FUNDING<><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><>" 

        /// <summary>
        /// The date is parsed strictly as dd/MM/yyyy outside the try block, so a malformed value
        /// throws to the caller without logging or Kill. On success the reply holds "99", the file
        /// name, the JSON, the switch, audit and print outputs, and the next traded date, with a
        /// trailing tilde.
        /// </summary>
        public string getAgeingAcrossYear(string lcFirmNumber, string lcTransactionDate, string lcClientcode, string lcBranchId, string lcFinancialYear, string lcDataString)
        {
            string lcParam = lcFirmNumber + "," + lcTransactionDate + "," + lcClientcode + "," + lcBranchId + "," + lcFinancialYear + "," + lcDataString;
            WriteMessageLog("Method" + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Parameters : " + lcParam);
            string MyDocPath;
            string lcMsg = "";
            string tableData = "";
            string lcFileName = "";
            DataTable dt = new DataTable();
            string lcQry;
            string lcShowNtsDate;
            int lnAge = 1;
            int lnFirstCol = 5;
            int lnSeconCol = 6;
            int lnThirdCol = 4;
            int lnForthCol = 5;
            int lnFifthCol = 3;
            int lnSixthCol = 4;
            int lnSeventhCol = 2;
            int lnEighthCol = 3;
            int lnNinthCol = 1;
            int lnTenthCol = 2;
            int lnElevenCol = 1;
            int lnTwelveCol = 1;
            int lnMaxTunOverLimit = 1;
            int lnOnlyYear = 0;
            int lnSelfPerDb = 0;
            int lnFt = 0;
            int lnRowCount = 0;
            double lnPreQualify = 0;
            string lcSwitch = "";
            string lcPrint = "";
            string lcSAudit = "";
            int lnNTs;
            DateTime ldTranDate = DateTime.ParseExact(lcTransactionDate, "dd/MM/yyyy", new CultureInfo("en-US"));
            
            try
            {

                //Sql Statement Option History Registration
                lcMsg = OptionHistory(lcFirmNumber, lcClientcode, "Query Data", "Future Purchase Blocked", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);

                // EscapeSqlValue is applied to the firm number before it is placed inside the
                // quoted literal.
                lcQry = "select NTPLUS2AGEING from tblfirmbehaviour where cfirmnumber='" + EscapeSqlValue(lcFirmNumber) + "'";
                WriteMessageLog("Method " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Query " + lcQry);
                dt = oConn.Ld_Datatable(lcQry);
                // A leading "99" means the query ran; anything else leads to the "01~" connection
                // message below.
                if (oConn.gcErrormessage.Substring(0, 2) == "99")
                {
                    // With no tblfirmbehaviour row, lcMsg keeps the OptionHistory result, so a
                    // successful history entry still lets the report run with the default column
                    // values.
                    if (dt != null && dt.Rows.Count == 0)
                    {
                        WriteMessageLog("01~Now Records found in tblfirmbehaviour for the selected firm and financial year");
                    }
                    else
                    {
                        // This overwrites the OptionHistory result, so once a firm row exists the
                        // report goes on whatever that call returned.
                        lcMsg = "99~";
                        // Text that is not a number makes the conversion throw, which the catch
                        // block handles.
                        lnNTs = Convert.ToInt16(dt.Rows[0]["NTPLUS2AGEING"].ToString().Trim());
                        // Flag 1 raises each of the twelve column values by one, e.g. the first
                        // from 5 to 6 and the last from 1 to 2; any other value keeps the
                        // defaults.
                        if (lnNTs == 1)
                        {
                            lnFirstCol = 6;
                            lnSeconCol = 7;
                            lnThirdCol = 5;
                            lnForthCol = 6;
                            lnFifthCol = 4;
                            lnSixthCol = 5;
                            lnSeventhCol = 3;
                            lnEighthCol = 4;
                            lnNinthCol = 2;
                            lnTenthCol = 3;
                            lnElevenCol = 2;
                            lnTwelveCol = 2;
                        }
                    }
                }
                else
                {
                    lcMsg = "01~Could not establish connection to database Data String : " + lcDataString;
                    WriteMessageLog(lcMsg);
                   
                }

                // The else branch covers both the connection message above and a failed
                // OptionHistory when the firm row is missing; both are reported as an
                // option-history error.
                if (lcMsg.Substring(0, 2) == "99")
                {

                    // The report runs for the next traded day; if NextTradedDate returns an "01~"
                    // string instead of a date, ParseExact throws and the catch block replies.
                    lcShowNtsDate = NextTradedDate(ldTranDate, 1);
                    ldTranDate = DateTime.ParseExact(lcShowNtsDate, "dd/MM/yyyy", new CultureInfo("en-US"));
                    dt = newoConn.Ageingacrossyear(ldTranDate, lnFirstCol, lnSeconCol, lnThirdCol, lnAge, lnForthCol, lnFifthCol, lnSixthCol, oConn, lnSeventhCol, lnEighthCol, lnNinthCol, lnTenthCol, lnElevenCol, lnTwelveCol, lnMaxTunOverLimit, lnOnlyYear, lnSelfPerDb, lnFt, out lcSwitch, out lcPrint, lnRowCount, lcClientcode,lnPreQualify,out lcSAudit);
                    lcMsg = oConn.gcErrormessage;
                    if (lcMsg.Substring(0, 2) == "99")
                    {
                        tableData = DataTableToJSONWithJSONNet(dt, null);
                        // Tildes are removed because the reply uses "~" as its field separator,
                        // and any left in would shift the later fields.
                        tableData = tableData.Replace("~", "");

                        // The XML is written with its schema, and fnZipData receives the name
                        // without the .xml extension.
                        lcFileName = "AgeingAcrossYear" + GetRandomFileName();
                        MyDocPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName + ".xml");
                        dt.TableName = "Ldtbl";
                        dt.WriteXml(MyDocPath, XmlWriteMode.WriteSchema);
                        fnZipData(lcFileName);

                        lcMsg = "99~" + lcFileName + "~" + tableData + "~" + lcSwitch + "~" + lcSAudit + "~" + lcPrint + "~" + lcShowNtsDate + "~";


                        WriteMessageLog(lcMsg + Environment.NewLine + "Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Parameters : " + lcParam + Environment.NewLine);
                        Kill(oConn);
                        return lcMsg;
                    }
                    else
                    {
                        lcMsg = "01~Error In Method Call : " + lcMsg.Substring(3);
                        WriteMessageLog(lcMsg);
                        Kill(oConn);
                        return lcMsg;
                    }

                }
                else
                {
                    lcMsg = "01~Error in Option History : " + lcMsg.Substring(3);
                    WriteMessageLog(lcMsg);
                    Kill(oConn);
                    return lcMsg;
                }

            }
            catch (Exception ex)
            {
                lcMsg = "01~Exception Raised~Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Parameters : " + lcParam + Environment.NewLine + "Message : " + ex.Message + Environment.NewLine + "Trace : " + ex.StackTrace + Environment.NewLine;

                WriteMessageLog(lcMsg);
                Kill(oConn);
                return lcMsg;

            }


        }  

        //This method will return oracle next traded date
        public string NextTradedDate(DateTime date, int NoofDays)
        {
            DataTable dt = null;
            string lcParam;
            lcParam = date.ToString() + "," + NoofDays.ToString();
            string lcMsg = "";
            try
            {
                // Sends the date as dd-MMM-yyyy text and gets the result back through to_char as
                // dd/MM/yyyy, the format callers parse.
                dt = oConn.Ld_Datatable("Select to_char(LDBO.fn_nexttradedate('" + date.ToString("dd-MMM-yyyy") + "'," + NoofDays + ",''),'dd/MM/yyyy') from dual");
                lcMsg = oConn.gcErrormessage;
                // On a failed query the raw gcErrormessage is returned in place of a date, and the
                // connection is not killed here.
                if (lcMsg.Substring(0, 2) != "99")
                {
                    WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Parameters : " + lcParam + Environment.NewLine + "Error : " + lcMsg.Substring(3));
                    return lcMsg;
                }
            }
            catch (Exception ex)
            {

                // lcMsg may still be empty when the exception arises, so its prefix is only cut
                // when it is longer than three characters.
                WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Parameters : " + lcParam + Environment.NewLine + "Error : " + (lcMsg.Length > 3 ? lcMsg.Substring(3) : lcMsg) + Environment.NewLine + "Message : " + ex.Message + Environment.NewLine + "Trace : " + ex.StackTrace);
                Kill(oConn);
                return "01~" + ex.Message;
            }

            return dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// Runs Nbfcctrl twice, with lnNBFCSum 1 for the funds summary and 2 for the funds detail.
        /// After both passes, lcResult reads "99~" + summary file + "~" + summary JSON + "~" +
        /// detail file + "~" + detail JSON + "~".
        /// </summary>
        public string getNBFCFuncding(string lcFirmNumber, string lcTodaysDate, string lcClientcode, string lcBranchId, string lcFinancialYear, string lcDataString)
        {

            string lcParam = lcFirmNumber + "," + lcTodaysDate + "," + lcClientcode + "," + lcBranchId + "," + lcFinancialYear + "," + lcDataString;            
            string MyDocPath;
            string lcMsg = "";
            string lcResult;
            string tableData = "";
            string lcFileName = "";
            DataTable dt = new DataTable();
                       
            int lnArg1 = 0;
            int lnArg2 = 0;
            string lcArg3 = "";

            // These parses sit outside the try block, so a malformed date throws to the caller
            // without Kill.
            DateTime VDATE = DateTime.ParseExact(lcTodaysDate, "dd/MM/yyyy", new CultureInfo("en-US"));
            int lnNBFCSum = 1;
            DateTime ldFromDate = DateTime.ParseExact(lcTodaysDate, "dd/MM/yyyy", new CultureInfo("en-US"));
            DateTime ldToDate = DateTime.ParseExact(lcTodaysDate, "dd/MM/yyyy", new CultureInfo("en-US"));

            int lnClickStatus = 0;


            lcResult = "99~";
            try
            {                               

                lcMsg = OptionHistory(lcFirmNumber, lcClientcode, "Query Data", "NBFC Funding - Funds Summary", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                // A failed summary history has no else branch, so that pass is skipped silently
                // and the reply becomes "99~~" followed by the detail file, JSON and a trailing
                // tilde.
                if (lcMsg.Substring(0, 2) == "99")
                {
                    lnNBFCSum = 1;
                    // Both passes use the same zero literals and a single date for value, from and
                    // to dates. Only lnNBFCSum differs between them.
                    dt = newoConn.Nbfcctrl(lnArg1, lnArg2, lcArg3, VDATE, lnNBFCSum, ldFromDate, ldToDate, oConn, lnClickStatus, lcClientcode);
                    lcMsg = oConn.gcErrormessage;
                    if (lcMsg.Substring(0, 2) == "99")
                    {
                        tableData = DataTableToJSONWithJSONNet(dt, null);
                        tableData = tableData.Replace("~", "");

                        lcFileName = "NBFCFunding_1" + GetRandomFileName();
                        MyDocPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName + ".xml");

                        dt.TableName = "Ldtbl";
                        dt.WriteXml(MyDocPath, XmlWriteMode.WriteSchema);
                        fnZipData(lcFileName);
                        lcResult = lcResult + lcFileName + "~" + tableData;
                    }
                    else
                    {
                        // A failed summary query ends the request here, so the detail pass never
                        // runs.
                        lcMsg = "01~Error In Method Call : " + lcMsg.Substring(3);
                        WriteMessageLog(lcMsg);

                        Kill(oConn);
                        return lcMsg;
                    }
                }
                
                lcMsg = OptionHistory(lcFirmNumber, lcClientcode, "Query Data", "NBFC Funding - Funds Detail", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcMsg.Substring(0, 2) == "99")
                {
                    lnNBFCSum = 2;
                    dt = newoConn.Nbfcctrl(lnArg1, lnArg2, lcArg3, VDATE, lnNBFCSum, ldFromDate, ldToDate, oConn, lnClickStatus, lcClientcode);
                    lcMsg = oConn.gcErrormessage;
                    if (lcMsg.Substring(0, 2) == "99")
                    {
                        tableData = DataTableToJSONWithJSONNet(dt, null);
                        tableData = tableData.Replace("~", "");

                        lcFileName = "NBFCFunding_2" + GetRandomFileName();
                        MyDocPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName + ".xml");

                        dt.TableName = "Ldtbl";
                        dt.WriteXml(MyDocPath, XmlWriteMode.WriteSchema);
                        fnZipData(lcFileName);
                        lcResult = lcResult + "~" + lcFileName + "~" + tableData + "~";
                    }
                    else
                    {
                        lcMsg = "01~Error In Method Call : " + lcMsg.Substring(3);
                        WriteMessageLog(lcMsg);

                        Kill(oConn);
                        return lcMsg;
                    }
                }
                else
                {
                    // Returns only the error, discarding any summary result already in lcResult.
                    lcMsg = "01~Error in Option History : " + lcMsg.Substring(3);
                    WriteMessageLog(lcMsg);
                    Kill(oConn);
                    return lcMsg;

                }

            }
            catch (Exception ex)
            {
                lcMsg = "01~Exception Raised~Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Parameters : " + lcParam + Environment.NewLine + "Message : " + ex.Message + Environment.NewLine + "Trace : " + ex.StackTrace + Environment.NewLine;
                WriteMessageLog(lcMsg);

                Kill(oConn);
                return lcMsg;

            }
            Kill(oConn);
            return lcResult;
        }

        #endregion

        #region "CASH AND DERIVATIVE TRADES<><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><><>"

        /// <summary>
        /// lcMenuName must be exactly "Cash" or "Derivative" for the history text, file prefix and
        /// settlement filter to be set. With any other value, the option name and prefix stay empty
        /// and both settlement numbers are passed on.
        /// </summary>
        public string displaytrades(string lcFirmNumber, int lnAngleSelection, string lcTransactionDate, string lcClientcode, string lcOrderType, string lcBranchId, string lcFinancialYear, string lcDataString, string lcMenuName)
        {

            string lcParam;
            lcParam = lcFirmNumber + "," + lnAngleSelection.ToString() + "," + lcTransactionDate + "," + lcClientcode + "," + lcBranchId +
          "," + lcFinancialYear + "," + lcDataString + "," + lcMenuName;
            WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + System.Environment.NewLine + "Parameters : " + lcParam + System.Environment.NewLine);
            dynamic MyResult = "99~";
            XmlDocument MemXmlDoc = new XmlDocument();
            StringWriter MemStr = new StringWriter();
            string lcMsg;
            // Parsed outside the try block, so a malformed date throws to the caller without Kill.
            DateTime ldTransactionDate = DateTime.ParseExact(lcTransactionDate, "dd/MM/yyyy", new CultureInfo("en-US"));
            string lcOptionName = "";
            DataTable dt = new DataTable();

            string lcFileName;
            
            try
            {
                if (lcMenuName == "Cash")
                {
                    lcOptionName = "Cash Transactions for date : " + lcTransactionDate;
                }
                else if (lcMenuName == "Derivative")
                {
                    lcOptionName = "Derivatives Transaction for date : " + lcTransactionDate;
                }
            
                lcMsg = OptionHistory(lcFirmNumber, lcClientcode, "Query Data", lcOptionName, "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);

                if (lcMsg.Substring(0, 2) == "99")
                {
                    string lcSettNoF = string.Empty;
                    string lcSettNo = string.Empty;
                    string lcTable = "";
                    // GetSettleMaster fills both settlement numbers for the date. Cash keeps only
                    // lcSettNoF and Derivative keeps only lcSettNo, so the query filters on one of
                    // them.
                    GetSettleMaster(9, ldTransactionDate, LdUser, out lcSettNoF, out lcSettNo);

                    if (lcMenuName == "Cash")
                    {
                        lcSettNo = "";
                        lcTable = "CashTrades";
                    }
                    else if (lcMenuName == "Derivative")
                    {
                        lcSettNoF = "";
                        lcTable = "DerivativeTrades";
                    }

                    dt = newoConn.cashplusfotransaction(lnAngleSelection, lcClientcode, "", "", "","","", lcSettNoF, lcSettNo, oConn,0,"", lcOrderType);
                    // MyResult takes the full gcErrormessage, so a successful reply starts with
                    // that message rather than a bare "99~".
                    MyResult = oConn.gcErrormessage;
                    if (oConn.gcErrormessage.Substring(0, 2) == "99")
                    {

                        // The JSON comes from the table as returned; only the XML copy goes
                        // through GetNullFilledDataTableForXML.
                        string tableData = DataTableToJSONWithJSONNet(dt, null);
                        dt = GetNullFilledDataTableForXML(dt);
                        lcFileName = lcTable + GetRandomFileName();
                        string MyDocPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName + ".xml");
                        dt.TableName = "Trades";
                        // Written without a schema, and the connection is disconnected before
                        // FormatXml and zipping, which work on the file alone.
                        dt.WriteXml(MyDocPath);
                        dt = null;
                        oConnDisconnnect();

                        FormatXml(MyDocPath);

                        // A zip failure is only logged, so the reply still reports success with
                        // the file name.
                        try
                        {                                                        
                            fnZipData(lcFileName);

                        }
                        catch (Exception ex)
                        {
                            oConnDisconnnect();
                            WriteMessageLog(ex.StackTrace + Environment.NewLine + ex.Message);
                            
                        }
                        Kill(oConn);
                        return MyResult + "~" + lcFileName + "~" + tableData;

                    }
                    else
                    {
                        // Any failed query gives this no-trades message, and the real cause goes
                        // only to the log.
                        MyResult = "01~Trades does not exists for the Date : " + lcTransactionDate + ", Please enter correct Transacion Date";
                        WriteMessageLog("Error Message :" + oConn.gcErrormessage.Substring(3));
                        Kill(oConn);
                        return MyResult;
                    }

                }
                else
                {
                    // When option history fails, its "01~" message is returned.
                    oConnDisconnnect();

                    Kill(oConn);
                    return lcMsg;
                }
            }
            catch (Exception ex)
            {
                // On an exception the "01~" message built into MyResult is sent back.
                oConnDisconnnect();
                // If the exception comes before the query, MyResult is still "99~", so the reply
                // reads "01~" + message + "99~".
                MyResult = "01~" + ex.Message + MyResult;
                Kill(oConn);
                return MyResult;
            }

        }


        #endregion
    }
}
