/*
 * Handles contract-note retrieval, offer-for-buy lists and saves, and short-term/long-term gains
 * reports, each returning a "99~" or "01~" string. viewDigitalContracts takes a financial-year key
 * from each selected contract date and finds the matching database in a '|'-separated app setting.
 * It then loads a stored zip from tblscannedimage, extracts its note into the Contract folder
 * under a time-stamped name and returns that name. The offer methods wrap newoConn calls; saving
 * passes them a temporary one-row XML file. getShortTermLongTerm normalises the report's columns,
 * saves a string-typed XML copy and zips it. Most paths end with Kill(oConn), and many also call
 * oConnDisconnnect.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Data.Common;
using System.Configuration;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections.Generic;
using System.IO;
using System.Web;
using clientlevel;
using System.Net.Mail;
using System.Text;
using System.Collections;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Globalization;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Security;
using Model;
using System.Linq;
using Ionic.Zip;
using System.Reflection;
using Newtonsoft.Json;
namespace TelteZa
{
    public partial class TelteZaClass
    {
        /// <summary>
        /// lcSelctedList holds '|'-separated entries, each split on '~'. Field 0 goes into the
        /// file-name pattern and field 5 is the contract date in dd/MM/yyyy form. The loop stops at
        /// the first empty entry. The method returns as soon as one note has been found and
        /// extracted.
        /// </summary>
        public string viewDigitalContracts(string lcFirmNumber, string lcClientCode, string lcContractDate, string lcTerminalCode, string lcBranchId
            , string lcFinancialYear, string lcDataString, string lcSelctedList, string lcMenuName)
        {
            string lcDigitalUserName = ConfigurationManager.AppSettings["DigitalUserName"];
            string lcDigitalPassword = ConfigurationManager.AppSettings["DigitalPassword"];
            string lcDigitalConnectionString = ConfigurationManager.AppSettings["DigitalConnectionString"];
            // Each '|' entry must contain the financial-year key somewhere in its text and hold
            // the connection string as its second '*'-separated field.
            string[] tempConStr = lcDigitalConnectionString.Split('|');
            string lcReturn = "", lcContractPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract");
            string lcOraConnStr = "", lcFilePath = "", lcFileName = "", lcPdfName = "", lcHtmName = "", lcParam = "", lcTempConName = "";
            DataTable ldt = null;
            string[] lcAngle = lcSelctedList.Split('|');
            string[] lcTmp;
            string lcOptionAccessResponse = "", lcYearKey = "";
            bool lbNotFound = true;
            int lnI;
            // Collected only to be written into the exception message in the outer catch.
            lcParam = lcFirmNumber + "," + lcClientCode + "," + lcContractDate + "," + lcTerminalCode + "," + lcBranchId + ","
                    + lcFinancialYear + "," + lcDataString + "," + lcSelctedList + "," + lcReturn;
            lcOptionAccessResponse = OptionHistory(lcFirmNumber, lcClientCode, "Query Data", "View Digital Contract", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
            
            try
            {
                for (lnI=0;lnI<lcAngle.Count();lnI++)
                {
                    if (lcAngle[lnI]=="")
                    {
                        break;
                    }
                    lcTmp = lcAngle[lnI].Split('~');

                    // Parsing throws for any date not in dd/MM/yyyy form, and the outer catch
                    // turns that into an "01~Exception Raised" reply.
                    DateTime ldContractDate = DateTime.ParseExact(lcTmp[5], "dd/MM/yyyy", new CultureInfo("en-US"));

                    StringBuilder lcSql = new StringBuilder();
                    // Matches stored files whose names start with CN_, the yyyyMMdd date and the
                    // client code, followed by the entry's field 0, MER or COMM_MER. It also
                    // matches MER names that carry the terminal code, and names with the client
                    // code placed before the date.
                    lcSql.AppendFormat(" select pscannedimage,cFilename from tblscannedimage where cClientcode='{0}' and ", EscapeSqlValue(lcClientCode));
                    lcSql.AppendFormat(" cFirmnumber='{0}' and ", EscapeSqlValue(lcFirmNumber));
                    lcSql.AppendFormat("  ( ");
                    lcSql.AppendFormat("  cFilename like 'CN_{0}_{1}_{2}%' or ",ldContractDate.ToString("yyyyMMdd"),EscapeSqlValue(lcClientCode),EscapeSqlValue(lcTmp[0]));
                    lcSql.AppendFormat("  cFilename like 'CN_{0}_{1}_MER%'  Or ", ldContractDate.ToString("yyyyMMdd"), EscapeSqlValue(lcClientCode));
                    lcSql.AppendFormat("  cFilename like 'CN_{0}_{1}_MER%'  Or ", ldContractDate.ToString("yyyyMMdd"), EscapeSqlValue(lcTerminalCode));
                    lcSql.AppendFormat("  cFilename like 'CN_{0}_{1}_COMM_MER%'  Or ", ldContractDate.ToString("yyyyMMdd"), EscapeSqlValue(lcClientCode));
                    lcSql.AppendFormat("  cFilename like 'CN_{0}_{1}_COMM_MER%'  Or ", ldContractDate.ToString("yyyyMMdd"), EscapeSqlValue(lcTerminalCode));
                    lcSql.AppendFormat("  cFilename like 'CN_{1}_{0}_{2}%' Or ", ldContractDate.ToString("yyyyMMdd"), EscapeSqlValue(lcClientCode),EscapeSqlValue(lcTmp[0]));
                    lcSql.AppendFormat("  cFilename like 'CN_{0}_{1}_{2}%' ", ldContractDate.ToString("yyyyMMdd"), EscapeSqlValue(lcClientCode), EscapeSqlValue(lcTmp[0]));
                    lcSql.AppendFormat("  ) ");

                    // Characters 3-4 of the date are the month and 8-9 the two-digit year. January
                    // to March belong to the year that began in the previous calendar year. For
                    // example, two-digit year 24 gives key "2324" for a February date and "2425"
                    // for a June date.
                    if (Convert.ToInt16(lcTmp[5].Substring(3, 2)) >= 1 && Convert.ToInt16(lcTmp[5].Substring(3, 2)) <= 3)
                    {
                        lcYearKey = (Convert.ToInt16(lcTmp[5].Substring(8, 2)) - 1).ToString() + lcTmp[5].Substring(8, 2);
                    }
                    else
                    {
                        lcYearKey = lcTmp[5].Substring(8, 2) + (Convert.ToInt16(lcTmp[5].Substring(8, 2)) + 1).ToString();
                    }

                    lcOraConnStr = "";
                    // The loop does not break, so when several entries contain the key the last
                    // one wins.
                    for (int lnCount = 0; lnCount < tempConStr.Count(); lnCount++)
                    {
                        if (tempConStr[lnCount].Contains(lcYearKey))
                        {
                            lcTmp = tempConStr[lnCount].Split('*');
                            lcOraConnStr = lcTmp[1];
                        }
                    }

                    // A year with no configured database is logged and skipped, and the next
                    // selected entry is tried.
                    if (lcOraConnStr == "" )
                    {
                        WriteMessageLog("Method View Digital Contract, Database connection not found for  : " + lcYearKey + "-" + lcTempConName);
                        continue;
                    }

                    // The digital-database credentials come from app settings and only the
                    // connection target changes per year.
                    LdDigital = new UserObject();
                    LdDigital.UserName = lcDigitalUserName;
                    LdDigital.Password = lcDigitalPassword;
                    LdDigital.ConnectTo = lcOraConnStr;

                    ConnectDatabase connDBDigital = null;

                    try
                    {
                        // A constructor failure is logged and the loop moves on. A false return
                        // from ConnectToDatabase also skips the entry, without logging and without
                        // changing lcReturn.
                        connDBDigital = new ConnectDatabase(LdDigital);
                    }
                    catch (Exception)
                    {
                        WriteMessageLog("Method View Digital Contract, Digital Database Connection failed for : " + lcOraConnStr);
                        continue;
                    }

                    if (connDBDigital.ConnectToDatabase())
                    {
                        ldt = connDBDigital.GetData(lcSql.ToString());
                        WriteMessageLog("Query : "+lcSql.ToString());
                        if (ldt != null && ldt.Rows.Count != 0)
                        {
                            lbNotFound = false;
                            // Only the first matching row is used, even when the query returns
                            // several.
                            byte[] contractNote = ldt.Rows[0]["pscannedimage"] as byte[];

                            //save a file out
                            if (contractNote != null && contractNote.Length > 0 && !string.IsNullOrWhiteSpace(Convert.ToString(ldt.Rows[0]["cFilename"])))
                            {
                                // The blob is written to the Contract folder under its stored
                                // name, replacing any file already there, and is then opened as a
                                // zip.
                                lcFilePath = lcContractPath + "\\" + Convert.ToString(ldt.Rows[0]["cFilename"]);
                                lcFileName = Convert.ToString(ldt.Rows[0]["cFilename"]);
                                // Candidate entry names come from the text before the first dot of
                                // the stored name. For example, CN_A.zip gives CN_A.pdf,
                                // CN_A.pdf.pdf, CN_A.htm and the others below. A stored name
                                // without a dot makes IndexOf return -1 and Substring throw.
                                lcPdfName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + ".pdf";
                                string lcPdfPdfName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + ".pdf.pdf";
                                lcHtmName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + ".htm";
                                string lcHtmHtmName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + ".htm.htm";
                                string lcHtmlName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + ".html";
                                string lcHtmlHtmlName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + ".html.html";
                                FileStream fs = new FileStream(lcFilePath, FileMode.Create, FileAccess.ReadWrite);

                                fs.Write(contractNote, 0, contractNote.Length);
                                fs.Close();
                                fs = null;
                                string lcZipFile;
                                try
                                {
                                    string lcExtractedPath, lcRenamedPath;
                                    string lcZipPathDownload = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract");
                                    // lcFilePath is already a full path, and Path.Combine returns
                                    // the last rooted argument, so lcZipFile equals lcFilePath.
                                    lcZipFile = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFilePath);
                                    using (ZipFile zip = Ionic.Zip.ZipFile.Read(lcZipFile))
                                    {
                                        // Each entry that exists is extracted, replacing any
                                        // earlier copy, and moved to a name with a
                                        // yyyyMMddHHmmssffffff stamp so repeat requests do not
                                        // clash. A doubled extension collapses to one; for
                                        // example, CN_A.pdf.pdf becomes CN_A<stamp>.pdf. When
                                        // several entries exist, lcFileName keeps the last one in
                                        // the order pdf.pdf, pdf, htm.htm, htm, html.html, html.
                                        if (zip.ContainsEntry(lcPdfPdfName))
                                        {
                                            zip.ExtractSelectedEntries("name = "+ lcPdfPdfName,null, lcZipPathDownload, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                            lcExtractedPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcPdfPdfName);
                                            lcFileName = lcPdfPdfName.Replace(".pdf.pdf", ".pdf");
                                            lcFileName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".pdf";
                                            lcRenamedPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);
                                            System.IO.File.Move(lcExtractedPath, lcRenamedPath);
                                        }
                                        if (zip.ContainsEntry(lcPdfName))
                                        {
                                            zip.ExtractSelectedEntries("name = " + lcPdfName, null, lcZipPathDownload, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                            lcExtractedPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcPdfName);
                                            lcFileName = lcPdfName.Substring(0, lcPdfName.IndexOf(".")) + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".pdf";
                                            lcRenamedPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);
                                            System.IO.File.Move(lcExtractedPath, lcRenamedPath);
                                        }
                                        if (zip.ContainsEntry(lcHtmHtmName))
                                        {
                                            zip.ExtractSelectedEntries("name = " + lcHtmHtmName, null, lcZipPathDownload, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);

                                            lcExtractedPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcHtmHtmName);
                                            lcFileName = lcHtmHtmName.Replace(".htm.htm", ".htm");
                                            lcFileName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".htm";
                                            lcRenamedPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);

                                            System.IO.File.Move(lcExtractedPath, lcRenamedPath);
                                        }
                                        if (zip.ContainsEntry(lcHtmName))
                                        {
                                            zip.ExtractSelectedEntries("name = " + lcHtmName, null, lcZipPathDownload, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);

                                            lcExtractedPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcHtmName);
                                            lcFileName = lcHtmName.Substring(0, lcHtmName.IndexOf(".")) + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".htm";
                                            lcRenamedPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);

                                            System.IO.File.Move(lcExtractedPath, lcRenamedPath);
                                        }
                                        if (zip.ContainsEntry(lcHtmlHtmlName))
                                        {
                                            zip.ExtractSelectedEntries("name = " + lcHtmlHtmlName, null, lcZipPathDownload, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);

                                            lcExtractedPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcHtmlHtmlName);
                                            lcFileName = lcHtmlHtmlName.Replace(".html.html", ".html");
                                            lcFileName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".html";
                                            lcRenamedPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);

                                            System.IO.File.Move(lcExtractedPath, lcRenamedPath);
                                        }
                                        if (zip.ContainsEntry(lcHtmlName))
                                        {
                                            zip.ExtractSelectedEntries("name = " + lcHtmlName, null, lcZipPathDownload, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                            lcExtractedPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcHtmlName);
                                            lcFileName = lcHtmlName.Substring(0, lcHtmlName.IndexOf(".")) + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".html";
                                            lcRenamedPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);

                                            System.IO.File.Move(lcExtractedPath, lcRenamedPath);
                                        }
                                    }
                                    // The extracted zip is deleted from disk once its entries have
                                    // been moved.
                                    System.IO.File.Delete(lcZipFile);
                                    // If no candidate entry existed, lcFileName still equals the
                                    // stored name, which signals that nothing usable was
                                    // extracted.
                                    lcReturn = lcFileName == Convert.ToString(ldt.Rows[0]["cFilename"]) ? "01~Digital Contract Note Was Not Properly Saved in Database." : "99~" + lcFileName;
                                    Kill(oConn);
                                    return lcReturn;
                                }
                                catch (Exception ex)
                                {
                                    // Any failure while opening, extracting or moving ends the
                                    // whole request with the error and its stack trace, without
                                    // trying further entries.
                                    Kill(oConn);
                                    oConnDisconnnect();
                                    lcReturn = "01~" + ex.Message + System.Environment.NewLine + ex.StackTrace;
                                    WriteMessageLog(lcReturn);
                                    return lcReturn;
                                }
                            }
                            else
                            {
                                lcReturn = "01~Digital Contract Note Was Not Properly Saved in Database.";
                                WriteMessageLog(lcReturn);
                            }
                        }
                        else
                        {
                            // When no row matched, the reply uses oConn's message with its
                            // two-character code removed, or a not-found text when that message is
                            // null. The loop then tries the next entry.
                            if (oConn.gcErrormessage != null)
                            {
                                lcReturn = "01~" + oConn.gcErrormessage.Substring(2);
                                WriteMessageLog(lcReturn);
                            }
                            else
                            {
                                lcReturn = "01~Digital Contract Note not found ";
                                WriteMessageLog(lcReturn);
                            }
                        }
                    }

                }

            }

            catch (Exception ex)
            {
                oConnDisconnnect();
                lcReturn = "01~Exception Raised~" + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + System.Environment.NewLine + "Parameters : " + lcParam + 
                    System.Environment.NewLine + "Message : " + ex.Message + System.Environment.NewLine + "Trace : " + ex.StackTrace + System.Environment.NewLine;
                WriteMessageLog(lcReturn);
                Kill(oConn);
                return lcReturn;
            }
            oConnDisconnnect();
            // lbNotFound is cleared only when some entry's query returned rows, so this text
            // replaces lcReturn only when no query matched anything.
            if(lbNotFound)
            {
                lcReturn = "01~Digital Contract Note not found ";
            }
            Kill(oConn);
            return lcReturn;
        }

        /// <summary>
        /// Replies "99~&lt;json&gt;~&lt;date or time from getDelEndTime&gt;" when OptionHistory
        /// starts with "99". Otherwise it returns OptionHistory's reply, or oConn's message when
        /// the list is null.
        /// </summary>
        public string getCompanyListable(string lcFirmNumber, string lcClientCode, string lcMenuName, string lcDataString, string lcFinancialYear, string lcBranchId)
        {
            string lcParam = lcFirmNumber + "," + lcClientCode + "," + lcMenuName + "," + lcDataString + "," + lcFinancialYear + "," + lcBranchId;
            WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + System.Environment.NewLine+
                "Parameters : "+lcParam+System.Environment.NewLine);
            string lcReturn = "";
            DataTable ldtable = null;
            string lcEndTime = "";
            try
            {
                    lcReturn = OptionHistory(lcFirmNumber, lcClientCode, "Query Data", "Get Offer For Buy/Sell", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                    if (lcReturn.Substring(0, 2) == "99")
                    {
                        ldtable = newoConn.getCompanyListtable(1, 0, "", "",oConn);
                        if (ldtable != null)
                        {
                            lcEndTime = getDelEndTime(lcFirmNumber, lcFinancialYear);
                            lcReturn = "99~" + DataTableToJSONWithJSONNet(ldtable, null) + "~" + lcEndTime;
                        }
                        else
                        {
                            lcReturn = oConn.gcErrormessage;
                        }
                    }
            }
            catch (Exception ex)
            {
                oConnDisconnnect();
                lcReturn = "01~Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + System.Environment.NewLine
                    + "Error Message : " + ex.Message + System.Environment.NewLine + "Stack Trace : " + ex.StackTrace;
                WriteMessageLog(lcReturn);
                Kill(oConn);
                return lcReturn;
            }
            Kill(oConn);
            return lcReturn;
        }
        /// <summary>
        /// On a holiday in tblHolidaymaster, returns the date that fn_nexttradedate gives for
        /// today. Otherwise it compares the current time with the configured cDelrequestendtime.
        /// Past the cut-off, it returns fn_nexttradedate for today. Before the cut-off, or when no
        /// cut-off is set, it returns fn_nexttradedate for yesterday. An empty string is returned
        /// only when that last query gives nothing.
        /// </summary>
        private string getDelEndTime(string lcFirmNumber, string lcFinancialYear)
        {
            string lcSQL = "Select * From tblHolidaymaster tblHolidaymaster Where cfirmnumber='" + EscapeSqlValue(lcFirmNumber) + "' and tblHolidaymaster.dHoliday=trunc(sysdate)";
            DataTable ldt = oConn.Ld_Datatable(lcSQL);
            if (ldt != null && ldt.Rows.Count > 0)
            {
                lcSQL = "select to_char(LDBO.fn_nexttradedate(to_char(sysdate, 'ddMonyyyy'), 1, 0),'dd/MM/yyyy') from dual";
                ldt = oConn.Ld_Datatable(lcSQL);
                if (ldt != null && ldt.Rows.Count > 0)
                {
                    Kill(oConn);
                    return Convert.ToString(ldt.Rows[0][0]);
                }
            }

            // Ordering the union by its constant second column puts the setup cut-off in row 0 and
            // the current time, with the next date, in row 1.
            lcSQL = string.Format("select cDelrequestendtime,1,' ' from tblsetupparameters where cfirmnumber='{0}' and cFayear='{1}' " +
                  "union all Select to_char(Sysdate,'HH24:MI:SS') as cDate,2,to_char(LDBO.fn_nexttradedate(to_char(sysdate,'ddMonyyyy'),1,0),'dd/MM/yyyy')  From Dual order by 2", EscapeSqlValue(lcFirmNumber),
                  EscapeSqlValue(lcFinancialYear));
            ldt = oConn.Ld_Datatable(lcSQL);
            // Both values are plain HH:MM:SS text, so Convert.ToDateTime puts them on the same day
            // and the comparison is a time-of-day test. For example, cut-off 15:00:00 and now
            // 16:30:00 take this branch.
            if (ldt != null && ldt.Rows.Count > 1 && !string.IsNullOrWhiteSpace(Convert.ToString(ldt.Rows[0][0]))
                && Convert.ToDateTime( ldt.Rows[1][0])> Convert.ToDateTime(ldt.Rows[0][0]))
            {
                Kill(oConn);
                return Convert.ToString(ldt.Rows[1][2]);
            }
            else
            {
                lcSQL = "select to_char(LDBO.fn_nexttradedate(to_char(sysdate-1, 'ddMonyyyy'), 1, 0),'dd/MM/yyyy') from dual";
                ldt = oConn.Ld_Datatable(lcSQL);
                if (ldt != null && ldt.Rows.Count > 0)
                {
                    // Kill(oConn) runs here only when the returned date differs from today's date.
                    if (Convert.ToString(ldt.Rows[0][0])!= DateTime.Today.ToString("dd/MM/yyyy"))
                        Kill(oConn);
                    return Convert.ToString(ldt.Rows[0][0]);
                }
                    else
                {
                    oConnDisconnnect();
                    Kill(oConn);
                    return "";
                }
            }
        }
        /// <summary>
        /// Returns "99~&lt;json&gt;" from Offerforbuymarketinstruction, or oConn's message when it
        /// returns null. A malformed lcPoaDate throws before the try block, so it reaches the
        /// caller instead of becoming an "01~" reply.
        /// </summary>
        public string getOfferForBuyMktInst(string lcFirmNumber, string lcClientCode, string lcScripCode, string lcPoaDate, string lcMenuName, string lcDataString
            , string lcFinancialYear, string lcBranchId)
        {
            string lcParam = lcFirmNumber + "," + lcClientCode + "," + lcPoaDate + "," + lcMenuName + "," + lcDataString + "," + lcFinancialYear + "," + lcBranchId;
            WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + System.Environment.NewLine +
                "Parameters : " + lcParam + System.Environment.NewLine);
            string lcReturn = "";
            DateTime ldPOADate = DateTime.ParseExact(lcPoaDate,"dd/MM/yyyy", new CultureInfo("en-US"));
            DataTable ldtable = null;
            try
            {
                lcReturn = OptionHistory(lcFirmNumber, lcClientCode, "Query Data", "Offer For Buy/Sell Save", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcReturn.Substring(0, 2) == "99")
                {
                    ldtable = newoConn.Offerforbuymarketinstruction(ldPOADate, lcScripCode, oConn, lcClientCode);
                    if (ldtable != null)
                    {
                        lcReturn = "99~" + DataTableToJSONWithJSONNet(ldtable, null);
                    }
                    else
                    {
                        lcReturn = oConn.gcErrormessage;
                        WriteMessageLog(lcReturn);
                    }
                }
                
            }
            catch (Exception ex)
            {
                oConnDisconnnect();
                lcReturn = "01~Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name +
                    System.Environment.NewLine
                    + "Error Message : " + ex.Message + System.Environment.NewLine + "Stack Trace : " + ex.StackTrace;
                WriteMessageLog(lcReturn);
            }
            oConnDisconnnect();
            Kill(oConn);
            return lcReturn;
        }

        /// <summary>
        /// lcData must hold '~'-separated values in the order of lcKey. Positions 7 to 9
        /// (available, requested and picked-up quantities) are double columns, so each needs
        /// numeric text; a blank value there throws. More than eleven values overflow the row,
        /// while fewer leave the remaining columns DBNull.
        /// </summary>
        public string setOfferForBuyMktInst(string lcFirmNumber, string lcClientCode, string lcPoaDate, string lcMenuName, string lcDataString, string lcFinancialYear,
            string lcBranchId,string lcData)
        {
            string lcParam = lcFirmNumber + "," + lcClientCode + "," + lcPoaDate + "," + lcMenuName + "," + lcDataString + "," + lcFinancialYear + "," + lcBranchId + "," + lcData;
            WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + System.Environment.NewLine +
                "Parameters : " + lcParam + System.Environment.NewLine);
            string lcReturn = "";
            DateTime ldPOADate = DateTime.ParseExact(lcPoaDate, "dd/MM/yyyy", new CultureInfo("en-US"));
            DataTable ldt = null;
            bool lbReturn = false;
            // A temporary XML file in the base directory carries the single row to
            // setOfferforbuyupdate. It is deleted right after that call returns, whatever the
            // result.
            string lcFileName = AppDomain.CurrentDomain.BaseDirectory + "OfferForBuy" + GetRandomFileName() + ".xml";
            string lcKey = "cClientcode~cScripcode~cDpcode~cDpid~cIsincode~cScripname~cBranchcode~nStkavailable~nRequestedQty~nStkpickup~cStatus";
            string[] arrKeys = lcKey.Split('~');


            string[] arrValues = lcData.Split('~');
            try
            {
                lcReturn = OptionHistory(lcFirmNumber, lcClientCode, "Query Data", "Save Offer For Buy/Sell", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcReturn.Substring(0, 2) == "99")
                {
                    ldt = new DataTable();
                    for (int i = 0; i < arrKeys.Count(); i++)
                    {
                        switch (i)
                        {
                            case 7:
                            case 8:
                            case 9:
                                ldt.Columns.Add(arrKeys[i].Trim(), typeof(double));
                                break;
                            default:
                                ldt.Columns.Add(arrKeys[i].Trim());
                                break;
                        }
                    }
                    ldt.Rows.Add();
                    for (int i = 0; i < arrValues.Count(); i++)
                    {
                        ldt.Rows[0][i] = arrValues[i].Trim();
                    }
                    ldt.TableName = "tblCstdTrdRq";
                    ldt.WriteXml(lcFileName, XmlWriteMode.WriteSchema);
                    lbReturn = newoConn.setOfferforbuyupdate(lcFileName, oConn, ldPOADate);
                    File.Delete(lcFileName);
                    
                    if (lbReturn)
                    {
                        lcReturn = "99~Record Saved Successfully";
                    }
                    else
                    {
                        lcReturn = oConn.gcErrormessage;
                        WriteMessageLog(lcReturn);
                    }
                }
                
            }
            catch (Exception ex)
            {
                lcReturn = "01~Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name +
                    System.Environment.NewLine
                    + "Error Message : " + ex.Message + System.Environment.NewLine + "Stack Trace : " + ex.StackTrace;
                WriteMessageLog(lcReturn);
            }
            oConnDisconnnect();
            Kill(oConn);
            return lcReturn;
        }
        /// <summary>
        /// Returns "99~&lt;zip name&gt;~&lt;json&gt;~&lt;income-tax note or 00&gt;~" when the
        /// report loads. Failures are returned as oConn's message or an "01~" text.
        /// </summary>
        public string getShortTermLongTerm(string lcFirmNumber, string ldStartdate, string ldEnddate, string lcIncludeCharges, int lnAngleselection, string lcClientcode,
            string lcBranchId, string lcFinancialYear, string lcDataString, string lcMenuName)
        {

            string lcParam = ldStartdate + "," + ldEnddate + "," + lnAngleselection + "," + lcClientcode + "," + lcBranchId + "," + lcFinancialYear + "," + lcDataString + "," + lcMenuName;

            string lcReturn = "";
            DataTable apdt = new DataTable();
            DataTable ldtable = new DataTable();

            DateTime ldStartdate1 = new DateTime();
            DateTime ldEndtdate1 = new DateTime();
            DateTime ldEnddateorg = new DateTime();


            int lnIsIncludeChages = (lcIncludeCharges == "Y") ? 0 : 1;

            // All three dates are parsed before the try block, so a bad date string throws to the
            // caller.
            ldStartdate1 = DateTime.ParseExact(ldStartdate, "dd/MM/yyyy", new CultureInfo("en-US"));
            ldEndtdate1 = DateTime.ParseExact(ldEnddate, "dd/MM/yyyy", new CultureInfo("en-US"));
            ldEnddateorg = DateTime.ParseExact(ldEnddate, "dd/MM/yyyy", new CultureInfo("en-US"));

            try
            {
                lcReturn=OptionHistory(lcFirmNumber, lcClientcode, "Query Data", "Get Short Term/Long Term", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);

                if (lcReturn.Substring(0, 2) == "99")
                {
                    ldtable = newoConn.geteachtranprofitloss(1,"", 1,"",0,9999999, ldStartdate1, ldEndtdate1, 0, lnAngleselection, 1,"Oracle",
                        lcClientcode,"","", oConn,"",0,ldEnddateorg,false);
                    // Any non-"99" message from the report call is returned as is, without
                    // disconnecting or calling Kill.
                    if(oConn.gcErrormessage.Substring(0,2)!="99")
                    {
                        return oConn.gcErrormessage;
                    }
                    // Different report shapes are brought to one column set. The average columns
                    // are renamed, NCUTOFFRATE is added when missing, and NCHARGES is added with 0
                    // in every row.
                    if (ldtable.Columns.Contains("NPURCHAVG"))
                    {
                        ldtable.Columns["NPURCHAVG"].ColumnName = "NPAVERAGE";
                    }
                    if (ldtable.Columns.Contains("NSALESAVG"))
                    {
                        ldtable.Columns["NSALESAVG"].ColumnName = "NSAVERAGE";
                    }
                    if (ldtable.Columns.Contains("NNAVERAGE"))
                    {
                        ldtable.Columns["NNAVERAGE"].ColumnName = "NNETAVERAGE";
                    }
                    if(!ldtable.Columns.Contains("NCUTOFFRATE"))
                    {
                        ldtable.Columns.Add("NCUTOFFRATE");
                    }
                    if (!ldtable.Columns.Contains("NCHARGES"))
                    {
                        ldtable.Columns.Add("NCHARGES");
                        foreach (DataRow ldRow in ldtable.Rows)
                        {
                            ldRow["NCHARGES"] = 0;
                        }
                    }
                    string lcIncomTax = "00";
                    // A single row with NERRORFLAG equal to "1" replaces the "00" note with the
                    // income-tax warning.
                    if (ldtable.Columns.Contains("NERRORFLAG"))
                    {
                        foreach (DataRow ldRow in ldtable.Rows)
                        {
                            if (ldRow["NERRORFLAG"].ToString() == "1")
                            {
                                lcIncomTax = "This report cannot be submitted to the Income Tax authorities for TAX purpose because the opening records are incorrect as a result of which the sell date is less than the purchase date.";
                                break;
                            }
                        }
                    }
                        lcReturn = oConn.gcErrormessage;
                    if (lcReturn.Substring(0, 2) == "99")
                    {
                        string lcFileName = "ShortTermLongTerm" + GetRandomFileName();
                        // Tildes are stripped from the JSON so it cannot break the tilde-separated
                        // reply.
                        lcReturn = DataTableToJSONWithJSONNet(ldtable, null).Replace("~","");
                        // The XML copy uses string columns with DBNull turned into empty strings.
                        // It is written to the download folder as table "GT" and then zipped by
                        // fnZipData under the same base name.
                        ldtable = GetNullFilledDataTableForXML(ldtable);
                        string lcFileNameWithPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName + ".xml");
                        ldtable.TableName = "GT";
                        ldtable.WriteXml(lcFileNameWithPath);
                        ldtable = null;
                        fnZipData(lcFileName);
                        lcReturn = "99~" + lcFileName + "~" + lcReturn + "~"+ lcIncomTax+"~";
                        lcParam = lcReturn + System.Environment.NewLine + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + System.Environment.NewLine
                            + "Parameters : " + lcParam + System.Environment.NewLine;
                        WriteMessageLog(lcParam);                      
                        Kill(oConn);
                        return lcReturn;
                    }
                    else
                    {
                        oConnDisconnnect();
                        // Substring(3) drops the two-character code and its separator; for
                        // example, "01~X" leaves "X".
                        lcReturn = "01~Error In Method Call : " + lcReturn.Substring(3);
                        WriteMessageLog(lcReturn);
                        Kill(oConn);
                        return lcReturn;
                    }
                }
                // Reached only when the OptionHistory reply does not start with "99".
                oConnDisconnnect();
                lcReturn = "01~Error in Option History : " + lcReturn.Substring(3);
                WriteMessageLog(lcReturn);
                Kill(oConn);
                return lcReturn;
            }
            catch (Exception ex)
            {
                oConnDisconnnect();
                lcReturn = "01~Exception Raised~" + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + System.Environment.NewLine +
                    "Parameters : " + lcParam + System.Environment.NewLine + "Message : " + ex.Message + System.Environment.NewLine + "Trace : "
                    + ex.StackTrace + System.Environment.NewLine;
                WriteMessageLog(lcReturn);

                Kill(oConn);
                return lcReturn;

            }
        }
    }
}
