/*
 * Saves in-person verification requests and builds holding, transaction and financial-statement
 * reports for a single client. For a verification, IPVSave decodes the base64 video and document,
 * writes them under the Download folder through GetIPVDownloadFilePath, and inserts a row with
 * both as BLOBs on oConn.gcConn. The report methods connect with the configured account held in
 * the shared objUser field, read a closing date or a firm number, and fill a criteria object with
 * a one-client range. They then call a report DAL class, write the returned DataSet to Download as
 * XML and call fnZipData. Answers are "99~..." on success and "01~..." on failure; the report
 * methods return null when an exception is caught.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Data.Common;
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using System.Linq;
using System.Security.Cryptography;
using System.Linq.Expressions;
using System.Reflection;
using Ionic.Zip;
using System.Globalization;
using Model.Reports;

namespace TelteZa
{
    public partial class TelteZaClass
    {
        /// <summary>
        /// Works in a fixed order: OptionHistory, then the file writes, then Initconnection, then
        /// the insert. Files written before a later step throws stay on disk. Each media pair is
        /// handled only when both its content and its file name are non-blank; otherwise its BLOB
        /// stays null.
        /// </summary>
        public string IPVSave(string tcClientcode, string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString, string cMobile, string cQuestions, string pVedioclip, string pVedioclipFileName, string cDocumenttype, string pUploadeddoc, string pUploadeddocFileName)
        {
            string lcResult = string.Empty;
            try
            {
                byte[] loVideo = null;
                byte[] loUploadedDoc = null;
                string lcInitConn = OptionHistory(lcFirmnumber, tcClientcode, "Daytoday", "Inperson Verification Saved", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                // OptionHistory must answer with a "99" prefix before anything is written; any
                // other answer is handed back unchanged. A result shorter than two characters
                // throws here, inside the try, so it is answered "01~" by the catch below.
                if (lcInitConn.Substring(0, 2) != "99") return lcInitConn;
                if (!string.IsNullOrWhiteSpace(pVedioclip) && !string.IsNullOrWhiteSpace(pVedioclipFileName))
                {
                    // Any text that is not valid base64 makes FromBase64String throw, and the
                    // catch answers "01~" with that message.
                    loVideo = System.Convert.FromBase64String(pVedioclip);
                    // The video is saved under the caller's file name exactly as given, inside the
                    // Download folder.
                    File.WriteAllBytes(GetIPVDownloadFilePath(pVedioclipFileName), loVideo);
                }
                if (!string.IsNullOrWhiteSpace(pUploadeddoc) && !string.IsNullOrWhiteSpace(pUploadeddocFileName))
                {
                    loUploadedDoc = System.Convert.FromBase64String(pUploadeddoc);
                    // The document file name is prefixed with the client code, so "C001" and
                    // "pan.jpg" become "C001pan.jpg", which keeps clients' documents apart.
                    File.WriteAllBytes(GetIPVDownloadFilePath(tcClientcode + pUploadeddocFileName), loUploadedDoc);
                }
                lcInitConn = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                // A failed connection is rethrown with Initconnection's text, so the caller gets
                // that text behind "01~". For example, "02~x" comes back as "01~02~x".
                if (lcInitConn.Substring(0, 2) != "99") throw new System.Exception(lcInitConn);
                // The extension is taken only after the document file is written, so the file
                // keeps its full name while the row stores just ".jpg" for "pan.jpg". A
                // whitespace-only name is stored unchanged.
                if (!string.IsNullOrWhiteSpace(pUploadeddocFileName))
                    pUploadeddocFileName = System.IO.Path.GetExtension(pUploadeddocFileName);
                string lcQry;
                // The receipt date comes from the database clock, and the checker remark starts as
                // a single space. The checker date is built from an empty string, so both checker
                // fields wait for a later step.
                lcQry = "Insert into tblipvdetails (cfirmnumber,cClientCode,cmobile,cQuestions,pVideoclip,cDocumenttype,pUploadeddoc,ddateofreceipt,ccheckerremarks,dcheckerdate,cimagefiletype) ";
                lcQry += "Values (:CFIRMNUMBER,:CCLIENTCODE,:CMOBILE,:CQUESTIONS,:LBVEDIO,:CDOCUMENTTYPE,:LBUPLOADDOC,sysdate,' ',to_date(''),:CIMAGEFILETYPE)";
                OracleCommand odCommand = null;
                OracleParameter odParameter = null;
                odCommand = new OracleCommand(lcQry, oConn.gcConn);
                // ODP.NET binds by position unless BindByName is set. The two BLOB parameters are
                // added last but sit in the middle of the VALUES list, so positional binding would
                // pair them with the wrong columns.
                odCommand.BindByName = true;
                // A null argument is sent as DBNull, so the column gets a database NULL rather
                // than a missing parameter.
                odCommand.Parameters.Add("CFIRMNUMBER", OracleDbType.Varchar2).Value = (object)lcFirmnumber ?? DBNull.Value;
                odCommand.Parameters.Add("CCLIENTCODE", OracleDbType.Varchar2).Value = (object)tcClientcode ?? DBNull.Value;
                odCommand.Parameters.Add("CMOBILE", OracleDbType.Varchar2).Value = (object)cMobile ?? DBNull.Value;
                odCommand.Parameters.Add("CQUESTIONS", OracleDbType.Varchar2).Value = (object)cQuestions ?? DBNull.Value;
                odCommand.Parameters.Add("CDOCUMENTTYPE", OracleDbType.Varchar2).Value = (object)cDocumenttype ?? DBNull.Value;
                odCommand.Parameters.Add("CIMAGEFILETYPE", OracleDbType.Varchar2).Value = (object)pUploadeddocFileName ?? DBNull.Value;
                // The BLOB parameters are built by hand to set OracleDbType.Blob. When no video or
                // document was sent, their Value stays null.
                odParameter = new OracleParameter();
                odParameter.OracleDbType = OracleDbType.Blob;
                odParameter.ParameterName = "LBVEDIO";
                odParameter.Value = loVideo;
                odCommand.Parameters.Add(odParameter);
                OracleParameter odParameter1 = null;
                odParameter1 = new OracleParameter();
                odParameter1.OracleDbType = OracleDbType.Blob;
                odParameter1.ParameterName = "LBUPLOADDOC";
                odParameter1.Value = loUploadedDoc;
                odCommand.Parameters.Add(odParameter1);
                // The stacked using blocks dispose the command and both BLOB parameters once the
                // insert has run, even if it throws.
                using (odCommand)
                using (odParameter)
                using (odParameter1)
                {
                    int lnRows = odCommand.ExecuteNonQuery();
                }
                lcResult = "99~" + "IPV Request has been register successfully";
            }
            catch (System.Exception err)
            {
                // Every failure in the try, including a short OptionHistory answer, bad base64, a
                // rejected file name or an insert error, is logged with the method name and stack
                // trace. It is then answered as "01~" plus the exception message.
                WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "  " + err.Message + " = " + err.StackTrace);
                return "01~" + err.Message;
            }
            return lcResult;
        }

        /// <summary>
        /// Resolves a file name to a full path inside the Download folder under the application
        /// base directory, and throws for any name that resolves elsewhere.
        /// </summary>
        private static string GetIPVDownloadFilePath(string tcFileName)
        {
            // GetFullPath normalises the folder, including its trailing separator, so the prefix
            // test below compares like with like.
            string lcFolder = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + @"Download\");
            string lcPath = Path.GetFullPath(lcFolder + tcFileName);
            // With base "C:\app\", "a.mp4" gives "C:\app\Download\a.mp4" and passes. "..\a.mp4"
            // resolves to "C:\app\a.mp4" and fails the prefix test. A name that resolves to the
            // folder itself fails the length test.
            if (!lcPath.StartsWith(lcFolder, StringComparison.OrdinalIgnoreCase) || lcPath.Length == lcFolder.Length)
                throw new System.Exception("Invalid file name : " + tcFileName);
            return lcPath;
        }

        /// <summary>
        /// Returns "99~" with the latest holding date for a firm and client as dd/mm/yyyy, or
        /// "01~Date Not Found". This method logs in with the caller's own credentials, not the
        /// configured account. If the connection fails, only a log line is written and an empty
        /// string is returned.
        /// </summary>
        public string GetHoldingDate(string p_LoginName, string p_Password, int p_nfirmnumber, string p_cClientCode)
        {
            // The password is replaced by asterisks so it never reaches the message log.
            String lcParam = p_LoginName + "," + "*****" + "," + p_nfirmnumber + "," + p_cClientCode;
            WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Parameters : " + lcParam);
            string lcResult = "";
            String lcHoldingDate = "";
            // This assigns the shared objUser field. Any later user of that field on this instance
            // sees these credentials.
            objUser = new UserObject();
            objUser.UserName = p_LoginName;
            objUser.Password = p_Password;
            objUser.ConnectTo = lcBELMERADataString;
            ConnectDatabase oConnect = new ConnectDatabase(objUser);
            DbDataReader loReader = null;
            if (oConnect.ConnectToDatabase())
            {
                try
                {
                    // MAX with no GROUP BY yields one row even when nothing matches, with a NULL
                    // value. That case arrives as an empty string and is answered "Date Not Found"
                    // below. The client code goes through EscapeSqlValue; the firm number is an
                    // int and is concatenated directly.
                    String lcSql = "select to_char(max(dholdingdate),'dd/mm/yyyy') ";
                    lcSql += "from tblclholdingdatesnew ";
                    lcSql += "where tblclholdingdatesnew.nfirmnumber = " + p_nfirmnumber;
                    lcSql += "and tblclholdingdatesnew.cclientboid = '" + EscapeSqlValue(p_cClientCode) + "'";

                    loReader = oConnect.GetDataReader(lcSql);
                    if (loReader.HasRows)
                    {
                        loReader.Read();
                        lcHoldingDate = loReader[0].ToString();
                        if (lcHoldingDate == "")
                        {
                            lcResult = "01~" + "Date Not Found";
                        }
                        else
                        {
                            lcResult = "99~" + lcHoldingDate;
                        }
                    }
                    else
                    {
                        lcResult = "01~" + "Date Not Found";
                    }
                    loReader.Close();

                }
                catch (System.Exception exc)
                {
                    // On an exception the caller receives the message and the full stack trace
                    // inside the "01~" text, and the same text is logged.
                    lcResult = "01~" + "Exception in Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Message : " + exc.Message + "~" + "Error Trace : " + exc.StackTrace;
                    WriteMessageLog(lcResult);
                }
            }
            else
            {
                WriteMessageLog("Could not connect to DPCDSL DatabaseCDSL");
            }
            return lcResult;
        }

        /// <summary>
        /// Builds a holding report for one client as of the caller's date and returns the JSON from
        /// MobileHolding as it is. Any exception, including a date not in dd/MM/yyyy form, is
        /// logged and makes the method return null.
        /// </summary>
        public string GetClientHoldingReportnew(string p_LoginName, string p_Password, int p_nfirmnumber, string p_cHoldingdate, bool p_bShowValue, string p_cClientCode, string p_cFinancialyear)
        {
            // This local UserSC, with the encrypted password, is what the DAL receives. It is
            // separate from the this.objUser field, a UserObject used only for the direct
            // connection below.
            Model.Authentication.UserSC objUser = new Model.Authentication.UserSC();
            String lcResult = "";
            string lcHoldingDate = "";
            string lcJSON = "";
            String lcParam = p_LoginName + "," + "*****" + "," + p_nfirmnumber + "," + p_cHoldingdate + "," + p_bShowValue + "," + p_cClientCode + "," + p_cFinancialyear;
            WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + System.Environment.NewLine + "Parameters : " + lcParam);
            objUser.DataString = lcBELMERADataString;
            objUser.LoginName = p_LoginName;
            objUser.Password = Model.EncryptionUtility.Encrypt(p_Password);
            Model.Reports.HoldingSC objHolding = new Model.Reports.HoldingSC();
            DataSet loHoldingTable = new DataSet();
            DbDataReader loReader = null;
            DateTime lCompanyHoldingDate;
            lCompanyHoldingDate = new DateTime();

            DateTime lHoldingDate;
            lHoldingDate = new DateTime();

            WriteMessageLog("Step : " + 1);
            DAL.Reports.ReportHoldingDAL objHoldingReport = new DAL.Reports.ReportHoldingDAL(objUser);
            WriteMessageLog("Step : " + 2);
            try
            {

                // The caller's date must match dd/MM/yyyy exactly. ParseExact throws otherwise,
                // and the catch turns that into null.
                lHoldingDate = DateTime.ParseExact(p_cHoldingdate, "dd/MM/yyyy", new CultureInfo("en-US"));
                // The shared field is replaced with the configured account, so the closing-date
                // query does not depend on the caller's login.
                this.objUser = new UserObject();
                this.objUser.UserName = lcBelmeRaUserName;
                this.objUser.Password = lcBelmeRaPassword;
                this.objUser.ConnectTo = lcBELMERADataString;
                ConnectDatabase oConnect = new ConnectDatabase(this.objUser);
                if (oConnect.ConnectToDatabase())
                {
                    string lcSql = "select to_char(max(dlastclosingdate),'dd/mm/yyyy') ";
                    lcSql += "from tblparameter ";
                    lcSql += "where tblparameter.nfirmnumber = " + p_nfirmnumber;

                    loReader = oConnect.GetDataReader(lcSql);
                    if (loReader.HasRows)
                    {
                        loReader.Read();
                        lcHoldingDate = loReader[0].ToString();
                        if (lcHoldingDate == "")
                        {
                            lcResult = "01~" + "Date Not Found";
                        }
                        // An empty value is not parsed; the date is set from the caller's below.
                        else
                            lCompanyHoldingDate = DateTime.ParseExact(lcHoldingDate, "dd/MM/yyyy", new CultureInfo("en-US"));
                        loReader.Close();
                    }
                    else
                    {
                        lcResult = "01~" + "Date Not Found";
                    }
                    // The closing date read from tblparameter is only logged here before being
                    // replaced.
                    WriteMessageLog("Step : 3 Holding Date : " + lCompanyHoldingDate.ToString());

                    lCompanyHoldingDate = DateTime.ParseExact(p_cHoldingdate, "dd/MM/yyyy", new CultureInfo("en-US"));
                }

                // The criteria cover one client, since the from and to client IDs are the same
                // code. All exclude and include filters are off, and the firm is the caller's
                // p_nfirmnumber.
                objHolding.NFIRMNUMBER = p_nfirmnumber;
                objHolding.IsClientList = false;
                objHolding.ExcludeDigital = false;
                objHolding.ExcludeEasy = false;
                objHolding.ExcludePoa = false;
                objHolding.IncludeDigital = false;
                objHolding.IncludeEasy = false;
                objHolding.IncludePoa = false;
                objHolding.IsLedgerBalance = false;
                objHolding.IsNoholding = false;
                objHolding.IsPermanentAddress = false;
                objHolding.ShowPledgeHolding = false;
                objHolding.SHOWVALUATION = p_bShowValue;
                objHolding.CBRANCHCODE = "";
                objHolding.CFROMCLIENTID = p_cClientCode;
                objHolding.CTOCLIENTID = p_cClientCode;
                objHolding.CFROMCLIENTNAME = "";
                objHolding.CTOCLIENTNAME = "";
                objHolding.UDSClients = "";
                // If the connection failed, lCompanyHoldingDate still holds DateTime's default
                // minimum value and is passed on as the market date.
                objHolding.DMARKETDATE = lCompanyHoldingDate;
                objHolding.CEXCHANGE = "11";
                objHolding.CFROMFAMILYCODE = "";
                objHolding.CTOFAMILYCODE = "";
                objHolding.FinancialYear = p_cFinancialyear;
                objHolding.FiredFrom = "Mobile";
                objHolding.DFROMDATE = lHoldingDate;
                objHolding.LocalOutputFolder = "";
                // DataReader output makes MobileHolding return a JSON string directly, with no
                // file written.
                objHolding.REPORTOUTPUTTYPE = ReportOutputType.DataReader;
                objHolding.ALPHA = false;
                objHolding.CODE = true;
                objHolding.NONE = false;
                objHolding.cHoldnm = "HoldingNew";
                objHolding.ISNEWRATE = true;
                WriteMessageLog("Step : " + 4);
                objHoldingReport = new DAL.Reports.ReportHoldingDAL(objUser);
                lcJSON = objHoldingReport.MobileHolding(objHolding);
            }
            catch (System.Exception exc)
            {
                lcResult = "01~" + "Error : " + exc.Message + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name;
                WriteMessageLog("Exception : " + exc.StackTrace + " " + exc.Message);
                objHoldingReport = null;
                return null;
            }
            return lcJSON;
        }

        /// <summary>
        /// Builds the holding report for one client as an XML DataSet. It fills the ref outputs,
        /// writes and zips a copy under Download, and returns "99~file~json~total". Any caught
        /// exception returns null; the ref outputs are assigned only on the success path.
        /// </summary>
        public string GetClientHoldingReport(string p_LoginName, string p_Password, int p_nfirmnumber, string p_cHoldingdate, bool p_bShowValue, string p_cClientCode, string p_cFinancialyear, ref DataSet loCDSLHolding, ref DataTable loCompanyDetails, ref string lcReportNote, ref string lcCDSLDataString)
        {
            Model.Authentication.UserSC objUser = new Model.Authentication.UserSC();
            String lcResult = "";
            string lcHoldingDate = "";
            string lcJSON = "";
            // The firm number defaults to 1 and stays 1 when the connection fails or the lookup
            // finds no row.
            int lnfirmnumber = 1;
            String lcParam = p_LoginName + "," + "*****" + "," + p_nfirmnumber + "," + p_cHoldingdate + "," + p_bShowValue + "," + p_cClientCode + "," + p_cFinancialyear;
            WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcParam);
            objUser.DataString = lcBELMERADataString;
            objUser.LoginName = p_LoginName;
            objUser.Password = Model.EncryptionUtility.Encrypt(p_Password);
            // The data string is handed back through the ref parameter before any work, so the
            // caller gets it even when the method returns null.
            lcCDSLDataString = lcBELMERADataString;

            Model.Reports.HoldingSC objHolding = new Model.Reports.HoldingSC();
            DataSet loHoldingTable = new DataSet();
            DbDataReader loReader = null;
            DateTime lCompanyHoldingDate;
            lCompanyHoldingDate = new DateTime();
            DateTime lHoldingDate;
            lHoldingDate = new DateTime();

            WriteMessageLog("Step : " + 1);
            DAL.Reports.ReportHoldingDAL objHoldingReport = new DAL.Reports.ReportHoldingDAL(objUser);
            WriteMessageLog("Step : " + 2);
            try
            {

                lHoldingDate = DateTime.ParseExact(p_cHoldingdate, "dd/MM/yyyy", new CultureInfo("en-US"));
                this.objUser = new UserObject();
                this.objUser.UserName = lcBelmeRaUserName;
                this.objUser.Password = lcBelmeRaPassword;
                this.objUser.ConnectTo = lcBELMERADataString;
                ConnectDatabase oConnect = new ConnectDatabase(this.objUser);
                if (oConnect.ConnectToDatabase())
                {
                    string lcSql = "select to_char(max(dlastclosingdate),'dd/mm/yyyy') ";
                    lcSql += "from tblparameter ";
                    lcSql += "where tblparameter.nfirmnumber = " + p_nfirmnumber;

                    loReader = oConnect.GetDataReader(lcSql);
                    if (loReader.HasRows)
                    {
                        loReader.Read();
                        lcHoldingDate = loReader[0].ToString();
                        if (lcHoldingDate == "")
                        {
                            lcResult = "01~" + "Date Not Found";
                        }
                        else
                            lCompanyHoldingDate = DateTime.ParseExact(lcHoldingDate, "dd/MM/yyyy", new CultureInfo("en-US"));
                        loReader.Close();
                    }
                    else
                    {
                        lcResult = "01~" + "Date Not Found";
                    }
                    WriteMessageLog("Step : 3 Holding Date : " + lCompanyHoldingDate.ToString());

                    // From here only the caller's date is used as the market date, as in
                    // GetClientHoldingReportnew.
                    lCompanyHoldingDate = DateTime.ParseExact(p_cHoldingdate, "dd/MM/yyyy", new CultureInfo("en-US"));

                    //Now get the firm number
                    lcSql = "select tblcompany.nfirmnumber from tblcompany where tblcompany.ndpid = to_number(substr('" + EscapeSqlValue(p_cClientCode) + "',3,6))";
                    // Oracle's SUBSTR is 1-based, so characters 3 to 8 of the client code are
                    // matched as a number against ndpid. For "AB123456XXXX" that is "123456", then
                    // 123456.
                    loReader = oConnect.GetDataReader(lcSql);
                    if (loReader.HasRows)
                    {
                        loReader.Read();
                        // Convert.ToInt16 throws for a value above 32767 or a non-numeric value.
                        // Here that happens inside the try, so the method returns null.
                        lnfirmnumber = Convert.ToInt16(loReader[0].ToString());
                        if (lnfirmnumber == 0)
                        {
                            lcResult = "01~" + "Date Not Found";
                        }
                        loReader.Close();
                    }
                    else
                    {
                        lcResult = "01~" + "Date Not Found";
                    }
                }

                // The report uses the firm found from the client code. p_nfirmnumber only chose
                // the tblparameter row above.
                objHolding.NFIRMNUMBER = lnfirmnumber;
                objHolding.IsClientList = false;
                objHolding.ExcludeDigital = false;
                objHolding.ExcludeEasy = false;
                objHolding.ExcludePoa = false;
                objHolding.IncludeDigital = false;
                objHolding.IncludeEasy = false;
                objHolding.IncludePoa = false;
                objHolding.IsLedgerBalance = false;
                objHolding.IsNoholding = false;
                objHolding.IsPermanentAddress = false;
                objHolding.ShowPledgeHolding = false;
                objHolding.SHOWVALUATION = p_bShowValue;
                objHolding.CBRANCHCODE = "";
                objHolding.CFROMCLIENTID = p_cClientCode;
                objHolding.CTOCLIENTID = p_cClientCode;
                objHolding.CFROMCLIENTNAME = "";
                objHolding.CTOCLIENTNAME = "";
                objHolding.UDSClients = "";
                objHolding.DMARKETDATE = lCompanyHoldingDate;
                objHolding.CEXCHANGE = "11";
                objHolding.CFROMFAMILYCODE = "";
                objHolding.CTOFAMILYCODE = "";
                objHolding.FinancialYear = p_cFinancialyear;
                objHolding.FiredFrom = "Mobile";
                objHolding.DFROMDATE = lHoldingDate;
                objHolding.LocalOutputFolder = "";
                // XMLDataset output makes the DAL return a DataSet. Its table at index 1 holds the
                // rows used below, so a DataSet with fewer than two tables throws.
                objHolding.REPORTOUTPUTTYPE = ReportOutputType.XMLDataset;
                objHolding.ALPHA = false;
                objHolding.CODE = true;
                objHolding.NONE = false;
                objHolding.cHoldnm = "HoldingNew";
                objHolding.ISNEWRATE = true;

                objHoldingReport = new DAL.Reports.ReportHoldingDAL(objUser);
                loHoldingTable = objHoldingReport.GetClientHoldingReport(objHolding);
                // Company details are read for the looked-up firm and handed back through the ref
                // parameter, alongside the full holding DataSet.
                loCompanyDetails = objHoldingReport.MobCompanyDet(lnfirmnumber);
                loCDSLHolding = loHoldingTable;
                lcJSON = DataTableToJSONWithJSONNet(loHoldingTable.Tables[1], null);
                string lcFileName = "ClHolding" + GetRandomFileName();
                DataTable loHoldTable;
                // The total is summed from the null-filled copy of table 1. The JSON was built
                // from the original table.
                loHoldTable = GetNullFilledDataTableForXML(loHoldingTable.Tables[1]);

                double lnHoldValue = 0;
                for (int i = 0; i < loHoldTable.Rows.Count; i++)
                {
                    if (!string.IsNullOrEmpty(loHoldTable.Rows[i]["NAMT"].ToString()))
                    {
                        lnHoldValue = lnHoldValue + Convert.ToDouble(loHoldTable.Rows[i]["NAMT"]);
                    }
                }
                // The whole DataSet is written with its schema to Download\<name>.xml, and
                // fnZipData then receives the same base name.
                loHoldingTable.WriteXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName + ".xml"), XmlWriteMode.WriteSchema);
                fnZipData(lcFileName);
                objHoldingReport = null;
                loHoldingTable = null;
                lcResult = "99";
                objHoldingReport = null;
                // The result is four "~"-separated parts: the status, the base file name, the JSON
                // of table 1 and the summed NAMT value.
                lcResult = lcResult + "~" + lcFileName + "~" + lcJSON + "~" + lnHoldValue.ToString();
            }
            catch (Model.CustomException e)
            {
                // A DAL CustomException and any other exception are both logged and make the
                // method return null.
                lcResult = "01~" + "DAL Error : " + e.FaultDetail.ExceptionStackTrace.ToString() + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name;
                WriteMessageLog("Custom Exception : " + e.StackTrace + " " + e.Message);
                objHoldingReport = null;
                return null;
            }
            catch (System.Exception exc)
            {
                lcResult = "01~" + "Error : " + exc.Message + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name;
                WriteMessageLog("Exception : " + exc.StackTrace + " " + exc.Message);
                objHoldingReport = null;
                return null;
            }
            return lcResult;
        }

        /// <summary>
        /// Builds a transaction statement for one client between two dd/MM/yyyy dates. It writes
        /// and zips an XML copy under Download and returns "99~file~json", or null if an exception
        /// is caught inside the try.
        /// </summary>
        public string GetClientTransactionReport(string p_LoginName, string p_Password, int p_nfirmnumber, string p_cTransactionDateFrom, string p_cTransactionDateTo, string p_cClientCode, string p_cFinancialyear)
        {
            Model.Authentication.UserSC objUser = new Model.Authentication.UserSC();
            String lcResult = "";
            int lnfirmnumber = 1;

            objUser.DataString = lcBELMERADataString;
            objUser.LoginName = p_LoginName;
            objUser.Password = Model.EncryptionUtility.Encrypt(p_Password);

            Model.Reports.TransactionSC objTran = new Model.Reports.TransactionSC();
            DataSet loTranTable = new DataSet();
            DbDataReader loReader = null;
            DateTime lTranFromDate;
            lTranFromDate = new DateTime();
            DateTime lTranToDate;
            lTranToDate = new DateTime();

            // The firm lookup runs before the try block. A connection error or an Int16 overflow
            // here reaches the caller as an exception instead of null.
            this.objUser = new UserObject();
            this.objUser.UserName = lcBelmeRaUserName;
            this.objUser.Password = lcBelmeRaPassword;
            this.objUser.ConnectTo = lcBELMERADataString;
            ConnectDatabase oConnect = new ConnectDatabase(this.objUser);
            if (oConnect.ConnectToDatabase())
            {
                //Now get the firm number
                String lcSql = "select tblcompany.nfirmnumber from tblcompany where tblcompany.ndpid = to_number(substr('" + EscapeSqlValue(p_cClientCode) + "',3,6))";
                loReader = oConnect.GetDataReader(lcSql);
                if (loReader.HasRows)
                {
                    loReader.Read();
                    lnfirmnumber = Convert.ToInt16(loReader[0].ToString());
                    if (lnfirmnumber == 0)
                    {
                        lcResult = "01~" + "Date Not Found";
                    }
                    loReader.Close();
                }
                else
                {
                    lcResult = "01~" + "Date Not Found";
                }
            }


            DAL.Reports.ReportTranStDAL objTranReport = new DAL.Reports.ReportTranStDAL(objUser);
            try
            {
                // Both dates must match dd/MM/yyyy exactly; a mismatch throws and makes the method
                // return null.
                lTranFromDate = DateTime.ParseExact(p_cTransactionDateFrom, "dd/MM/yyyy", new CultureInfo("en-US"));
                lTranToDate = DateTime.ParseExact(p_cTransactionDateTo, "dd/MM/yyyy", new CultureInfo("en-US"));

                // The criteria cover one client and the looked-up firm (1 when none was found).
                // AllHolding and EntireIsin are set with empty ISIN bounds, so no ISIN range
                // narrows the statement.
                objTran.NFIRMNUMBER = lnfirmnumber;
                objTran.IsClientList = false;
                objTran.ExcludeDigital = false;
                objTran.ExcludeEasy = false;
                objTran.IncludeDigital = false;
                objTran.IncludeEasy = false;
                objTran.IsLedgerBalance = false;
                objTran.IsPermanentAddress = false;
                objTran.CBRANCHCODE = "";
                objTran.CFROMCLIENTID = p_cClientCode;
                objTran.CTOCLIENTID = p_cClientCode;
                objTran.CFROMCLIENTNAME = "";
                objTran.CTOCLIENTNAME = "";
                objTran.UDSClients = "";
                objTran.CFROMFAMILYCODE = "";
                objTran.CTOFAMILYCODE = "";
                objTran.FinancialYear = p_cFinancialyear;
                objTran.AllHolding = true;
                objTran.EntireIsin = true;
                objTran.FromIsin = "";
                objTran.ToIsin = "";
                objTran.DFROMDATE = lTranFromDate;
                objTran.DTODATE = lTranToDate;
                objTran.IsPermanentAddress = false;
                objTran.REPORTOUTPUTTYPE = ReportOutputType.XMLDataset;
                objTran.ALPHA = false;
                objTran.CODE = true;
                objTran.NONE = false;

                objTranReport = new DAL.Reports.ReportTranStDAL(objUser);
                loTranTable = objTranReport.GetClientTranStReport(objTran);
                // Table 1 of the returned DataSet is serialised to JSON, so the DAL result needs
                // at least two tables.
                string lcJSON = DataTableToJSONWithJSONNet(loTranTable.Tables[1], null);
                string lcFileName = "ClientTran" + GetRandomFileName();
                DataTable loTranTB;
                loTranTB = GetNullFilledDataTableForXML(loTranTable.Tables[1]);
                // The full DataSet is written with its schema under Download with the "ClientTran"
                // prefix and then zipped.
                loTranTable.WriteXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName + ".xml"), XmlWriteMode.WriteSchema);
                fnZipData(lcFileName);
                objTranReport = null;
                loTranTable = null;
                lcResult = "99";
                objTranReport = null;
                // The result is three "~"-separated parts: the status, the base file name and the
                // JSON.
                lcResult = lcResult + "~" + lcFileName + "~" + lcJSON;
            }
            catch (Model.CustomException e)
            {
                lcResult = "01~" + "DAL Error : " + e.FaultDetail.ExceptionStackTrace.ToString() + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name;
                WriteMessageLog(e.Message + Environment.NewLine + e.StackTrace);
                objTranReport = null;
                return null;
            }
            catch (System.Exception exc)
            {
                lcResult = "01~" + "Error : " + exc.Message + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name;
                WriteMessageLog(exc.Message + Environment.NewLine + exc.StackTrace + Environment.NewLine + lcResult);
                objTranReport = null;
                return null;
            }
            return lcResult;
        }

        /// <summary>
        /// Builds a financial statement for one client between two dd/MM/yyyy dates in the same way
        /// as GetClientTransactionReport. It uses FinancialSC and ReportFinancialStDAL and returns
        /// "99~file~json", or null if an exception is caught inside the try.
        /// </summary>
        public string GetCDSLFinancialStatement(string p_LoginName, string p_Password, int p_nfirmnumber, string p_cTransactionDateFrom, string p_cTransactionDateTo, string p_cClientCode, string p_cFinancialyear)
        {
            Model.Authentication.UserSC objUser = new Model.Authentication.UserSC();

            String lcResult = "";
            int lnfirmnumber = 1;

            objUser.DataString = lcBELMERADataString;
            objUser.LoginName = p_LoginName;
            objUser.Password = Model.EncryptionUtility.Encrypt(p_Password);

            Model.Reports.FinancialSC objTran = new Model.Reports.FinancialSC();
            DataSet loTranTable = new DataSet();
            DbDataReader loReader = null;
            DateTime lTranFromDate;
            lTranFromDate = new DateTime();
            DateTime lTranToDate;
            lTranToDate = new DateTime();

            this.objUser = new UserObject();
            this.objUser.UserName = lcBelmeRaUserName;
            this.objUser.Password = lcBelmeRaPassword;
            this.objUser.ConnectTo = lcBELMERADataString;
            ConnectDatabase oConnect = new ConnectDatabase(this.objUser);
            if (oConnect.ConnectToDatabase())
            {
                //Now get the firm number
                String lcSql = "select tblcompany.nfirmnumber from tblcompany where tblcompany.ndpid = to_number(substr('" + EscapeSqlValue(p_cClientCode) + "',3,6))";
                loReader = oConnect.GetDataReader(lcSql);
                if (loReader.HasRows)
                {
                    loReader.Read();
                    lnfirmnumber = Convert.ToInt16(loReader[0].ToString());
                    if (lnfirmnumber == 0)
                    {
                        lcResult = "01~" + "Date Not Found";
                    }
                    loReader.Close();
                }
                else
                {
                    lcResult = "01~" + "Date Not Found";
                }
            }


            DAL.Reports.ReportFinancialStDAL objTranReport = new DAL.Reports.ReportFinancialStDAL(objUser);
            try
            {
                lTranFromDate = DateTime.ParseExact(p_cTransactionDateFrom, "dd/MM/yyyy", new CultureInfo("en-US"));
                lTranToDate = DateTime.ParseExact(p_cTransactionDateTo, "dd/MM/yyyy", new CultureInfo("en-US"));

                // The criteria cover one client and the looked-up firm, with an empty special note
                // and no digital filters.
                objTran.NFIRMNUMBER = lnfirmnumber;
                objTran.ExcludeDigital = false;
                objTran.IncludeDigital = false;
                objTran.CBRANCHCODE = "";
                objTran.CFROMCLIENTID = p_cClientCode;
                objTran.CTOCLIENTID = p_cClientCode;
                objTran.CFROMCLIENTNAME = "";
                objTran.CTOCLIENTNAME = "";
                objTran.UDSClients = "";
                objTran.CFROMFAMILYCODE = "";
                objTran.CTOFAMILYCODE = "";
                objTran.FinancialYear = p_cFinancialyear;
                objTran.DFROMDATE = lTranFromDate;
                objTran.DTODATE = lTranToDate;
                objTran.REPORTOUTPUTTYPE = ReportOutputType.XMLDataset;
                objTran.CSpecialNote = "";
                objTran.ALPHA = false;
                objTran.CODE = true;
                objTran.NONE = false;

                objTranReport = new DAL.Reports.ReportFinancialStDAL(objUser);
                // Table 1 of the returned DataSet feeds the JSON, and the full DataSet is written
                // and zipped under the "ClientFin" prefix.
                loTranTable = objTranReport.GetClientFinancialStReport(objTran);
                string lcJSON = DataTableToJSONWithJSONNet(loTranTable.Tables[1], null);
                string lcFileName = "ClientFin" + GetRandomFileName();
                DataTable loTranTB;
                loTranTB = GetNullFilledDataTableForXML(loTranTable.Tables[1]);
                loTranTable.WriteXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName + ".xml"), XmlWriteMode.WriteSchema);
                fnZipData(lcFileName);
                objTranReport = null;
                loTranTable = null;
                lcResult = "99";
                objTranReport = null;
                lcResult = lcResult + "~" + lcFileName + "~" + lcJSON;
            }
            catch (Model.CustomException e)
            {
                // A DAL CustomException and any other exception are both logged and make the
                // method return null.
                lcResult = "01~" + "DAL Error : " + e.FaultDetail.ExceptionStackTrace.ToString() + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name;
                WriteMessageLog(e.Message + Environment.NewLine + e.StackTrace);
                objTranReport = null;
                return null;
            }
            catch (System.Exception exc)
            {
                lcResult = "01~" + "Error : " + exc.Message + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name;
                WriteMessageLog(exc.Message + Environment.NewLine + exc.StackTrace + Environment.NewLine + lcResult);
                objTranReport = null;
                return null;
            }
            return lcResult;
        }

    }
}
