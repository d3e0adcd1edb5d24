/*
 * Sends clients their contract notes, or a Form 10 DB file, by email. For contract notes, each
 * selected record picks a financial-year database from configuration. It then queries stored note
 * archives by file-name pattern and writes the first match into the application's Contract folder.
 * SendEmail then opens every archive there whose name carries the client code, extracts its pdf,
 * htm and html entries under timestamped names, attaches them, sends, and deletes that client's
 * files. The Form 10 DB path skips the database and attaches one named file from the Form10DB
 * folder. Results are strings whose first two characters are a status, "99" for success and "01"
 * for failure, and the public methods call Kill(oConn) before each of their return statements.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.Configuration;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using System.Net.Mail;
using System.Configuration;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using Newtonsoft.Json;
using System.Net.Configuration;
using System.Globalization;
using System.Linq;
using Ionic.Zip;

namespace TelteZa
{
    public partial class TelteZaClass
    {
        /// <summary>
        /// Takes a '|'-separated list of records, each a '~'-separated set of fields: index 0 is
        /// matched in note file names, index 4 names the note in results, and index 5 is a
        /// dd/MM/yyyy date. Saved notes and missing notes are collected in two comma lists, and
        /// which of them are non-empty decides the final message and whether mail is sent.
        /// </summary>
        public string sendDigitalContracts(string lcFirmNumber, string lcClientCode, string lcContractDate, string lcTerminalCode,
                                           string lcBranchId, string lcFinancialYear, string lcDataString, string lcSelctedList,  string lcMenuName)
        {
            string userId = System.Configuration.ConfigurationManager.AppSettings["DigitalUserName"];
            string password = System.Configuration.ConfigurationManager.AppSettings["DigitalPassword"];
            string connectionString = System.Configuration.ConfigurationManager.AppSettings["DigitalConnectionString"];
            // Each '|' entry of this setting is expected to hold a voucher code and, after a '*',
            // the connection string for that year; the loop below selects an entry by substring
            // match on the code.
            var strConnect = connectionString.Split('|');
            string CNPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract");
            string lcConnectionString = "";
            string lcVoucherNo = "";
            string lcFilePath = "";
            string lcResult = "";
            string lcEmailid = "";
            string lcNotFoundFile = "";
            string lcFileName = "";
            DataTable dtContractNote = null;
            string[] lcClientData = lcSelctedList.Split('|');
            string lcLogParameters = lcFirmNumber + "," + lcClientCode + "," + lcContractDate + "," + lcTerminalCode + "," +
                                 lcBranchId + "," + lcFinancialYear + "," + lcDataString + "," + lcSelctedList + ","
                                 + lcConnectionString;

            string lcHistoryResult;
            lcHistoryResult = OptionHistory(lcFirmNumber, lcClientCode, "Query Data", "Send Digital Contract", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);

            bool lbResult = true;

            try
            {
                string lcEmailResult;
                // The lookup answers with a two-character status; on "99" the address starts at
                // index 3, after one separator character.
                lcEmailResult = getEmailId(lcFirmNumber, lcFinancialYear, lcBranchId, lcClientCode, lcDataString);// DB call


                // Continue Execution If No extraordinary Results or Exceptions are there
                if (lcEmailResult.Substring(0, 2) == "99")
                {
                    lcEmailid = lcEmailResult.Substring(3);
                    // Splitting on '|' leaves an empty last element when the list ends with '|'.
                    // The first empty element ends the loop, so nothing after it is read.
                    for (int i = 0; i < lcClientData.Count(); i++)
                    {
                        if (lcClientData[i] == "") { break; }

                        string[] lcRecord = lcClientData[i].Split('~');
                        // ParseExact throws on any other date layout, and a record with fewer than
                        // six fields throws on the index. Both end in the outer catch, which
                        // abandons the remaining records.
                        DateTime ldStartDate = DateTime.ParseExact(lcRecord[5], "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));

                        // Client, firm and terminal codes are escaped for the literal SQL text
                        // below; the record code has its single quotes doubled.
                        string lcSafeClientCode = EscapeSqlValue(lcClientCode);
                        string lcSafeFirmNumber = EscapeSqlValue(lcFirmNumber);
                        string lcSafeTerminalCode = EscapeSqlValue(lcTerminalCode);
                        string lcSafeRecordCode = lcRecord[0].Replace("'", "''");

                        StringBuilder sbFileName = new StringBuilder();

                        // Builds one query that matches the stored file name against several
                        // layouts. With date 15/02/2024, client C01 and record R9, the first
                        // pattern is 'CN_20240215_C01_R9%'. The others cover merged notes by
                        // client or terminal, commodity merged notes, and client before date. Only
                        // the first returned row is used later, so when several patterns match,
                        // the database's row order decides which note is saved.
                        sbFileName.AppendFormat(" select pscannedimage,cFilename from tblscannedimage where cClientcode='{0}' and ", lcSafeClientCode);
                        sbFileName.AppendFormat(" cFirmnumber='{0}' and ", lcSafeFirmNumber);
                        sbFileName.AppendFormat("  ( ");
                        sbFileName.AppendFormat("  cFilename like 'CN_{0}_{1}_{2}%' or ", ldStartDate.ToString("yyyyMMdd"), lcSafeClientCode, lcSafeRecordCode);
                        sbFileName.AppendFormat("  cFilename like 'CN_{0}_{1}_MER%'  Or ", ldStartDate.ToString("yyyyMMdd"), lcSafeClientCode);
                        sbFileName.AppendFormat("  cFilename like 'CN_{0}_{1}_MER%'  Or ", ldStartDate.ToString("yyyyMMdd"), lcSafeTerminalCode);
                        sbFileName.AppendFormat("  cFilename like 'CN_{0}_{1}_COMM_MER%'  Or ", ldStartDate.ToString("yyyyMMdd"), lcSafeClientCode);
                        sbFileName.AppendFormat("  cFilename like 'CN_{0}_{1}_COMM_MER%'  Or ", ldStartDate.ToString("yyyyMMdd"), lcSafeTerminalCode);
                        sbFileName.AppendFormat("  cFilename like 'CN_{1}_{0}_{2}%' Or ", ldStartDate.ToString("yyyyMMdd"), lcSafeClientCode, lcSafeRecordCode);
                        sbFileName.AppendFormat("  cFilename like 'CN_{0}_{1}_{2}%' ", ldStartDate.ToString("yyyyMMdd"), lcSafeClientCode, lcSafeRecordCode);
                        sbFileName.AppendFormat("  ) ");

                        // Derives the financial-year code from the record date, where January to
                        // March belong to the year that began the previous April. For 15/02/2024
                        // the two-digit year 24 gives 23 then 24, so "2324"; for 15/07/2024 it
                        // gives "2425".
                        if (Convert.ToInt16(lcRecord[5].Substring(3, 2)) >= 1 && Convert.ToInt16(lcRecord[5].Substring(3, 2)) <= 3)
                        {
                            lcVoucherNo = (Convert.ToInt16(lcRecord[5].Substring(8, 2)) - 1).ToString() + lcRecord[5].Substring(8, 2);
                        }
                        else
                        {
                            lcVoucherNo = lcRecord[5].Substring(8, 2) + (Convert.ToInt16(lcRecord[5].Substring(8, 2)) + 1).ToString();
                        }
                        lcConnectionString = "";
                        // There is no break, so if several configured entries contain the code,
                        // the last one wins.
                        for (int k = 0; k < strConnect.Count(); k++)
                        {
                            if (strConnect[k].Contains(lcVoucherNo))
                            {
                                var strConnectSplit = strConnect[k].Split('*');
                                lcConnectionString = strConnectSplit[1];
                            }
                        }


                        // A year with no configured database is logged and skipped. The record
                        // lands in neither the saved list nor the missing list.
                        if (lcConnectionString == "")
                        {
                            WriteMessageLog("Method Send Digital Contract, Database connection not found for  : " + lcVoucherNo + "-" + lcConnectionString);
                        }
                        else
                        {
                            // LdDigital is an instance field, so after this loop it holds the
                            // settings of the last record that reached this point.
                            LdDigital = new UserObject() { UserName = userId, Password = password, ConnectTo = lcConnectionString };
                            ConnectDatabase objconn;

                            // A constructor failure skips only this record. A false
                            // ConnectToDatabase below likewise leaves the record uncounted and the
                            // result unchanged.
                            try
                            {
                                objconn = new ConnectDatabase(LdDigital);
                            }
                            catch (Exception)
                            {
                                WriteMessageLog("Method Send Digital Contract, Digital Database Connection failed for : " + lcConnectionString);
                                continue;
                            }

                            if (objconn.ConnectToDatabase())
                            {
                                dtContractNote = objconn.GetData(sbFileName.ToString());
                                WriteMessageLog("Query : " + sbFileName.ToString());
                                // Continues only when oConn's message starts with "99". Otherwise
                                // the text after its first two characters becomes the result,
                                // which later branches may replace.
                                if (oConn.gcErrormessage.Substring(0, 2) == "99")
                                {
                                    lbResult = false;
                                    if (dtContractNote != null && dtContractNote.Rows.Count == 0)
                                    {
                                        // Missing notes are joined with commas using field 4, for
                                        // example "N1", then "N1,N2".
                                        lcNotFoundFile = lcNotFoundFile == "" ? lcRecord[4] : lcNotFoundFile + "," + lcRecord[4];
                                        WriteMessageLog(lcResult);
                                        lcResult = "01~Contract Note Not Found in Database";
                                    }
                                    else
                                    {
                                        byte[] fileBytes = dtContractNote.Rows[0]["pscannedimage"] as byte[];

                                        // Requires non-empty bytes and a file name, and the name
                                        // must resolve inside the Contract folder. A stored name
                                        // such as '..\web.config' is refused and counted as
                                        // missing.
                                        if (fileBytes != null && fileBytes.Length > 0 && !string.IsNullOrWhiteSpace(Convert.ToString(dtContractNote.Rows[0]["cFilename"]))
                                            && IsPathWithinFolder(CNPath, CNPath + "\\" + Convert.ToString(dtContractNote.Rows[0]["cFilename"])))
                                        {
                                            lcFilePath = CNPath + "\\" + Convert.ToString(dtContractNote.Rows[0]["cFilename"]);
                                            // FileMode.Create overwrites an existing file of the
                                            // same name, so running again for the same note
                                            // replaces the earlier copy.
                                            System.IO.FileStream fs = new System.IO.FileStream(lcFilePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);

                                            fs.Write(fileBytes, 0, fileBytes.Length);
                                            fs.Close();
                                            fs = null;
                                            // Records that reach here are listed in lcFileName.
                                            // The written archive stays in the folder until
                                            // SendEmail deletes the client's files.
                                            lcFileName = lcFileName == "" ? lcRecord[4] : lcFileName + "," + lcRecord[4];
                                            lcResult = "99~Contract Note Generated successfully";
                                        }
                                        else
                                        {
                                            lcNotFoundFile = lcNotFoundFile == "" ? lcRecord[4] : lcNotFoundFile + "," + lcRecord[4];
                                            WriteMessageLog(lcResult);
                                            lcResult = "01~Contract Note Could not be generated";
                                        }
                                    }
                                }
                                else
                                {
                                    lcResult = "01~" + oConn.gcErrormessage.Substring(2);
                                }
                            }
                        }
                    }
                }
                else
                {
                    lcResult = "01~Could not establish connection to database Data String : " + lcConnectionString;
                    WriteMessageLog(lcResult);

                }
            }
            catch (Exception ex)
            {
                // Any exception in the record loop abandons the remaining records and returns a
                // detailed message without sending mail. Archives already written to the Contract
                // folder stay there.
                oConnDisconnnect();
                lcResult = "01~" + "Exception Raised" + "~" + "Method : " + MethodBase.GetCurrentMethod().Name + "~" + System.Environment.NewLine + "Parameters : " + lcLogParameters + System.Environment.NewLine + "Message : " + ex.Message + System.Environment.NewLine + "Trace : " + ex.StackTrace + System.Environment.NewLine;
                WriteMessageLog(lcResult);
                Kill(oConn);
                return lcResult;
            }
            // Reached after the record loop completes; from here the outcome depends only on the
            // address and the two lists.
            oConnDisconnnect();

            // Send Email to the Client If No Exceptions

            if (lcEmailid == "")
            {
                WriteMessageLog("Email Id Not Found " + lcEmailid);
                lcResult = "01~Email ID not found for Code " + lcClientCode;
            }
            else
            {
                // These four cases are mutually exclusive on whether any note was saved and
                // whether any was missing; mail goes out only when at least one note was saved.
                if (lcFileName != "" && lcNotFoundFile != "")
                { 
                    // SendEmail attaches every Contract file whose name holds the client code
                    // between "_". It does not attach only the notes saved in this call.
                    lcResult = SendEmail(lcEmailid, lcClientCode);
                    // A failed send returns SendEmail's own message at once, without the lists of
                    // notes.
                    if (lcResult.Substring(0, 2) != "99")
                    {
                        WriteMessageLog("Error In Sending Email : " + lcResult);
                        Kill(oConn);
                        return lcResult;
                    }
                    lcResult = "99~Contract Note No." + lcFileName + " sent on " + lcEmailid;
                    // Partial success still reports "99", with the missing notes listed on a
                    // second line.
                    lcResult = lcResult + System.Environment.NewLine +"Contract Note Not Found in Database - "+ lcNotFoundFile;
                }
                if (lcFileName != "" && lcNotFoundFile == "") 
                { 
                    lcResult = SendEmail(lcEmailid, lcClientCode);
                    if (lcResult.Substring(0, 2) != "99")
                    {
                        WriteMessageLog("Error In Sending Email : " + lcResult);
                        Kill(oConn);
                        return lcResult;
                    }
                    lcResult = "99~Contract Note No." + lcFileName + " sent on " + lcEmailid;
                }
                // With no note saved, every earlier per-record message, including a database error
                // from above, is replaced by the same not-found text.
                if (lcFileName == "" && lcNotFoundFile == "")
                {
                    WriteMessageLog("01~Digital Contract Note not found");
                    lcResult = "01~Digital Contract Note not found ";
                }
                if (lcFileName == "" && lcNotFoundFile != "")
                {
                    WriteMessageLog("01~Digital Contract Note not found");
                    lcResult = "01~Digital Contract Note not found ";
                }

            }

            Kill(oConn);
            return lcResult;

        }

        /// <summary>
        /// Emails one prepared Form 10 DB file, named by lcFileName, to the client's address. The
        /// dates, exchange operation and menu name are only written to the log.
        /// </summary>
        public string sendForm10DB(string lcFirmNumber, string lcFinancialYear, string lcBranchId, string lcClientcode, string lcLoginDate,
                                    string lcStartDate, string lcEndDate, string lcExchangeOperation, string lcDataString,string lcFileName,string lcMenuName)
        {

            string lcLogParameters = lcFirmNumber + "," + lcFinancialYear + "," + lcBranchId + "," + lcClientcode + "," + lcLoginDate + "," + lcStartDate + "," + lcEndDate + "," +
                                 lcExchangeOperation + "," + lcDataString + lcMenuName;

                WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + System.Environment.NewLine
                                        + "Parameters : " + lcLogParameters + System.Environment.NewLine);

            string lcResult;

            // The result returned depends only on the email lookup and the send below.
            lcResult = OptionHistory(lcFirmNumber, lcClientcode, "Query Data", "Send Form 10 DB", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);

            string lcEmailResult = getEmailId(lcFirmNumber, lcFinancialYear, lcBranchId, lcClientcode, lcDataString);
  
            // Mail is attempted only when the address lookup reports "99". Otherwise the lookup's
            // failure is returned.
            if (lcEmailResult.Substring(0,2) == "99")
            {
                WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + System.Environment.NewLine
                                        + "Email ID : " + lcEmailResult);
                // A non-empty file name selects SendEmail's Form 10 DB branch. The empty client
                // code makes it report Form 10 DB success and skip deleting Contract files.
                lcResult = SendEmail(lcEmailResult.Substring(3), "",lcFileName);
            }
            else
            {
                lcResult = lcEmailResult;
            }

            WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + System.Environment.NewLine
                                        + "Result : " + lcResult);
            //Close & Disconnect Database Connection Object
            Kill(oConn);
            return lcResult;
            }

        /// <summary>
        /// Builds and sends one plain-text mail. A non-empty lcEmailFileName attaches that file
        /// from the Form10DB folder. Otherwise every archive in the Contract folder whose name has
        /// lcClientCode as an '_'-separated segment is unpacked and its entries attached. Returns
        /// "99~..." on success or "01~..." with the error text, and calls Kill(oConn) itself before
        /// returning.
        /// </summary>
        private string SendEmail(string lcEmailId,string lcClientCode,string lcEmailFileName="")
        {
            string lcFileName = "";
            string lcFileNamepdf = "";
            string lcFileNameHtm = "";
            string lcFileNameHtmhtm = "";
            string lcFileNameHtml = "";
            string lcFileNameHtmlhtml = "";
            string lcStoreFileNameUpdated = "";
            string lcZipEntryName = "";
            string lcZipFileNameTmp = "";
            string lcZipFileName = "";
            string lcResult = "";
            string lcStoreFileName = "";

            string inputFolderPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract");

            MailMessage mM = new MailMessage();
            SmtpSection smtp = null;

            try
            {
                Configuration configurationFile;

                // Reads the SMTP settings from the site's web.config. The first section group
                // under system.net and its first section are cast to SmtpSection, so this depends
                // on mailSettings and smtp coming first there. Another layout throws
                // InvalidCastException, which the catch below turns into an "01" result.
                configurationFile = WebConfigurationManager.OpenWebConfiguration("~/web.config");
                smtp = (SmtpSection)configurationFile.GetSectionGroup("system.net").SectionGroups[0].Sections[0];
                WriteMessageLog("From : " + smtp.From.ToString());

                if (String.IsNullOrEmpty(smtp.From))
                {
                    lcResult = "01~Email Provider Details not found, Sending Email Failed...";
                    WriteMessageLog(lcResult);
                    Kill(oConn);
                    return lcResult;

                }

                // Add Receipient Email
                if (!String.IsNullOrEmpty(lcEmailId))
                {
                    // An empty address adds no recipient, and Send then throws into the catch
                    // below.
                    mM.To.Add(new MailAddress(lcEmailId));
                }

                //Email Content
                if (lcEmailFileName != "")
                {

                    // The support, contact and feedback texts and the signature come from
                    // appSettings; a missing key leaves that part of the body blank.
                    string lcEmailNote = "This is a system generated email and please do not reply to this mail. Add " + ConfigurationManager.AppSettings["SupportEmail"] + " to your wish list / safe sender list. Else, your mailbox filter or ISP (Internet Service Provider) may stop you from receiving E-mails.";
                    string lcContactUs = "For any query, please contact " + ConfigurationManager.AppSettings["Contact"] + " or write us a mail at " + ConfigurationManager.AppSettings["FeedBackEmail"];

                    StringBuilder sb = new StringBuilder();

                    sb.AppendLine("Dear Customer,");
                    sb.AppendLine();
                    sb.AppendLine("Greetings of the day !!");
                    sb.AppendLine();
                    sb.AppendFormat("Please find the attached file(s) of Form 10 DB that you requested for ");
                    sb.AppendLine();
                    sb.AppendLine(lcEmailNote);
                    sb.AppendLine();
                    sb.AppendLine(lcContactUs);
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.AppendLine("Regards,");
                    sb.AppendLine();
                    sb.AppendLine(ConfigurationManager.AppSettings["Company"]);
                    mM.Subject = "Form 10DB";
                    mM.Body = sb.ToString();

                    string lcForm10DBFolder = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Form10DB");
                    string lcFile = lcForm10DBFolder + "\\" + lcEmailFileName;

                    // Refuses a file name that resolves outside the Form10DB folder, such as
                    // '..\web.config'. A name that stays inside but does not exist passes this
                    // check, and the Attachment constructor then throws into the catch below.
                    if (!IsPathWithinFolder(lcForm10DBFolder, lcFile))
                    {
                        lcResult = "01~Form 10 DB file not found, Sending Email Failed...";
                        WriteMessageLog(lcResult);
                        Kill(oConn);
                        return lcResult;
                    }

                    mM.Subject = "Form 10 DB";

                    mM.Attachments.Add(new System.Net.Mail.Attachment(lcFile));
                }
                else
                {
                    string lcEmailNote = "This is a system generated email and please do not reply to this mail. Add " + ConfigurationManager.AppSettings["SupportEmail"] + " to your wish list / safe sender list. Else, your mailbox filter or ISP (Internet Service Provider) may stop you from receiving E-mails.";
                    string lcContactUs = "For any query, please contact " + ConfigurationManager.AppSettings["Contact"] + " or write us a mail at " + ConfigurationManager.AppSettings["FeedBackEmail"];

                    StringBuilder sb = new StringBuilder();

                    sb.AppendLine("Dear Customer,");
                    sb.AppendLine();
                    sb.AppendLine("Greetings of the day !!");
                    sb.AppendLine();
                    sb.AppendFormat("Please find the attached file(s) of a contract that you requested for ");
                    sb.AppendLine();
                    sb.AppendLine(lcEmailNote);
                    sb.AppendLine();
                    sb.AppendLine(lcContactUs);
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.AppendLine("Regards,");
                    sb.AppendLine();
                    sb.AppendLine(ConfigurationManager.AppSettings["Company"]);
                    mM.Subject = "Contract Note";
                    mM.Body = sb.ToString();                   

                    // The folder listing is taken once, before extraction, so files extracted and
                    // renamed in this loop are not themselves opened as archives.
                    var fileList = Directory.GetFiles(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract")).Select(x => Path.GetFileName(x)).ToArray();

                    for (int i = 0; i < fileList.Count(); i++)
                    {
                        lcZipFileName = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract") + "\\" + fileList[i];
                        WriteMessageLog("Setip 1 : " + lcZipFileName);
                        // Open Zip File - lcZipFileName


                        if (fileList[i].Split('_').Contains(lcClientCode.Trim()))
                        {
                            try
                            {
                                // Entry names come from the archive name cut at its first '.',
                                // with .pdf, doubled .pdf.pdf, .htm and .html endings; for
                                // "CN_20240215_C01_R9.zip" the first is "CN_20240215_C01_R9.pdf".
                                // A name without '.' makes Substring throw, and the inner catch
                                // logs it and moves to the next file.
                                lcFileName = fileList[i].Substring(0, fileList[i].IndexOf(".")) + ".pdf";
                                lcFileNamepdf = fileList[i].Substring(0, fileList[i].IndexOf(".")) + ".pdf" + ".pdf";
                                lcFileNameHtm = fileList[i].Substring(0, fileList[i].IndexOf(".")) + ".htm";
                                lcFileNameHtmhtm = fileList[i].Substring(0, fileList[i].IndexOf(".")) + ".htm" + ".htm"; ;
                                lcFileNameHtml = fileList[i].Substring(0, fileList[i].IndexOf(".")) + ".html";
                                lcFileNameHtmlhtml = fileList[i].Substring(0, fileList[i].IndexOf(".")) + ".html" + ".html";
                                lcStoreFileName = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract");
                                // Path.Combine returns its last argument when that argument is
                                // rooted, and lcZipFileName is already a full path, so the value
                                // stays the same.
                                lcZipFileName = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract", lcZipFileName);
                                WriteMessageLog("Setip 2 : " + lcZipFileName.ToUpper());
                                WriteMessageLog("Setip 3 : " + lcFileName);

                                WriteMessageLog("PDF File : " + lcFileName);
                                WriteMessageLog("PDF File : " + lcFileNamepdf);
                                WriteMessageLog("HTM File : " + lcFileNameHtm);
                                WriteMessageLog("HTM File : " + lcFileNameHtmhtm);
                                WriteMessageLog("HTML File : " + lcFileNameHtml);
                                WriteMessageLog("HTML File : " + lcFileNameHtmlhtml);

                                // A matching file that is not a valid zip makes Read throw; the
                                // inner catch logs it and the remaining files are still processed.
                                using (ZipFile zip = Ionic.Zip.ZipFile.Read(lcZipFileName))
                                {
                                    if (zip.ContainsEntry(lcFileName) == true)
                                    {
                                        WriteMessageLog("Setip 4 : " + lcFileName);
                                        // Each entry is extracted into the Contract folder under
                                        // its own name, overwriting any earlier copy. It is then
                                        // moved to a name with the current time appended, so
                                        // repeated runs and later extractions do not collide. In
                                        // the usual layout the new name keeps the client code
                                        // segment, so the cleanup after sending deletes it along
                                        // with the archive.
                                        zip.ExtractSelectedEntries("name = " + lcFileName, null, lcStoreFileName, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                        lcStoreFileNameUpdated = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);
                                        lcZipEntryName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + System.DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".pdf";
                                        lcZipFileNameTmp = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract", lcZipEntryName);

                                        System.IO.File.Move(lcStoreFileNameUpdated, lcZipFileNameTmp);

                                        mM.Attachments.Add(new System.Net.Mail.Attachment(lcZipFileNameTmp));
                                    }

                                    if (zip.ContainsEntry(lcFileNamepdf) == true)
                                    {
                                        WriteMessageLog("Setip 5 : " + lcFileNamepdf);
                                        zip.ExtractSelectedEntries("name = " + lcFileNamepdf, null, lcStoreFileName, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                        lcStoreFileNameUpdated = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileNamepdf);
                                        // For the .pdf.pdf entry, cutting at the first '.' removes
                                        // both endings, so "CN_20240215_C01_R9.pdf.pdf" is stored
                                        // as "CN_20240215_C01_R9" plus the time and a single
                                        // ".pdf".
                                        lcZipEntryName = lcFileNamepdf.Substring(0, lcFileNamepdf.IndexOf(".")) + System.DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".pdf";
                                        lcZipFileNameTmp = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract", lcZipEntryName);

                                        System.IO.File.Move(lcStoreFileNameUpdated, lcZipFileNameTmp);

                                        mM.Attachments.Add(new System.Net.Mail.Attachment(lcZipFileNameTmp));
                                    }

                                    if (zip.ContainsEntry(lcFileNameHtm) == true)
                                    {
                                        WriteMessageLog("Setip 6 : " + lcFileNameHtm);
                                        zip.ExtractSelectedEntries("name = " + lcFileNameHtm, null, lcStoreFileName, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                        lcStoreFileNameUpdated = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileNameHtm);
                                        lcZipEntryName = lcFileNameHtm.Substring(0, lcFileNameHtm.IndexOf(".")) + System.DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".htm";
                                        lcZipFileNameTmp = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract", lcZipEntryName);

                                        System.IO.File.Move(lcStoreFileNameUpdated, lcZipFileNameTmp);

                                        mM.Attachments.Add(new System.Net.Mail.Attachment(lcZipFileNameTmp));
                                    }

                                    if (zip.ContainsEntry(lcFileNameHtml) == true)
                                    {
                                        WriteMessageLog("Setip : 7 " + lcFileNameHtml);
                                        zip.ExtractSelectedEntries("name = " + lcFileNameHtml, null, lcStoreFileName, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                        lcStoreFileNameUpdated = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileNameHtml);
                                        lcZipEntryName = lcFileNameHtml.Substring(0, lcFileNameHtml.IndexOf(".")) + System.DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".html";
                                        lcZipFileNameTmp = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract", lcZipEntryName);

                                        System.IO.File.Move(lcStoreFileNameUpdated, lcZipFileNameTmp);

                                        mM.Attachments.Add(new System.Net.Mail.Attachment(lcZipFileNameTmp));
                                    }

                                }
                            }
                            catch (Exception exFile)
                            {
                                WriteMessageLog("Exception While Unzipping Files :" + System.Environment.NewLine + "Message : " + exFile.Message + System.Environment.NewLine + "Trace : " + exFile.StackTrace + System.Environment.NewLine +
                                    lcFileName + " " + lcFileNamepdf + " " + lcFileNameHtm + " " + lcFileNameHtmhtm + " " + lcFileNameHtml + " " + lcFileNameHtmlhtml + " " + lcStoreFileNameUpdated + " " + lcZipEntryName + " " + lcZipFileNameTmp + " Zip File : " + lcZipFileName);
                            }
                        }
                    }
                }
                WriteMessageLog("Step : 8 ");

                mM.IsBodyHtml = false;

                bool lSsl = false;
                if (ConfigurationManager.AppSettings["EnableSsl"] != null)
                {
                    lSsl = ConfigurationManager.AppSettings["EnableSsl"].ToLower() == "true";
                }

                // Host, port, SSL and credentials all come from the network element of the
                // web.config smtp section.
                SmtpClient sC = new SmtpClient
                {
                    Host = smtp.Network.Host,
                    Port = smtp.Network.Port,
                    EnableSsl = smtp.Network.EnableSsl,
                    UseDefaultCredentials = false,
                    Credentials = new System.Net.NetworkCredential(smtp.Network.UserName, smtp.Network.Password),
                };

                WriteMessageLog("Step : 9 ");
                // Asks the server for a delivery status notice only if delivery fails.
                mM.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;

                // The message and client are disposed before the cleanup below, also when the send
                // fails. This releases the attachments' open file handles, which would otherwise
                // block File.Delete on those files here and in the catch below.
                try
                {
                    sC.Send(mM);
                }
                finally
                {
                    mM.Dispose();
                    sC.Dispose();
                }
                // After disposal the references are dropped and a full collection, with pending
                // finalizers, is forced before the deletions below.
                mM = null;
                sC = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                WriteMessageLog("Step : 10 ");
                // An empty client code marks the Form 10 DB call. Its file in the Form10DB folder
                // is left in place and nothing in Contract is deleted.
                if (lcClientCode == "")
                {
                    WriteMessageLog("Step : 11 ");
                    lcResult = "99~Form 10DB Sent Successfully on your registered email id " + lcEmailId;
                }
                else
                {
                    WriteMessageLog("Step : 11 ");
                    // Deletes every Contract file that has the client code as a segment. This
                    // covers the archives written by sendDigitalContracts, the timestamped
                    // extracted copies, and any earlier leftovers for the same client.
                    var fileList = Directory.GetFiles(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract")).Select(x => Path.GetFileName(x)).ToArray();

                    for (int i = 0; i < fileList.Count(); i++)
                    {
                        lcZipFileName = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract") + "\\" + fileList[i];

                        if (fileList[i].Split('_').Contains(lcClientCode.Trim()))
                        {
                            //Deleting the file
                            File.Delete(lcZipFileName);
                        }
                    }
                    lcResult = "99~Contract Note Sent Successfully on your registered email id " + lcEmailId;
                    WriteMessageLog("Step : 12 "+ lcResult);
                }
            }

            catch (Exception ex)
            {
                var fileList = Directory.GetFiles(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract")).Select(x => Path.GetFileName(x)).ToArray();

                for (int i = 0; i < fileList.Count(); i++)
                {
                    lcZipFileName = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Contract") + "\\" + fileList[i];

                    // The empty-code check keeps the Form 10 DB path, which passes an empty code,
                    // from deleting files in the Contract folder.
                    if (lcClientCode != "" && fileList[i].Split('_').Contains(lcClientCode.Trim()))
                    {
                        //Deleting the file
                        File.Delete(lcZipFileName);
                    }
                }

                // The error text appends all the derived file names, which show the last archive
                // and entry being handled.
                lcResult = "01~Exception in method SenEmail ERROR : " + ex.Message + " Trace : " + ex.StackTrace + lcFileName + " " + lcFileNamepdf + " " + lcFileNameHtm + " " + lcFileNameHtmhtm + " " + lcFileNameHtml + " " + lcFileNameHtmlhtml + " " + lcStoreFileNameUpdated + " " + lcZipEntryName + " " + lcZipFileNameTmp;
                WriteMessageLog(lcResult);
            }
            Kill(oConn);

            return lcResult;
        }

        /// <summary>
        /// Reports whether lcPath resolves inside lcFolder. Both are made absolute, so '..' parts
        /// are resolved first: 'C:\app\Contract\..\web.config' becomes 'C:\app\web.config' and
        /// fails.
        /// </summary>
        private static bool IsPathWithinFolder(string lcFolder, string lcPath)
        {
            // The base always ends in exactly one separator, so a sibling such as
            // 'C:\app\Contract2\x' does not pass as inside 'C:\app\Contract'.
            string lcBase = Path.GetFullPath(lcFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string lcFull = Path.GetFullPath(lcPath);
            // The comparison ignores case, matching Windows file names. A path that GetFullPath
            // rejects throws to the caller, whose catch handles it.
            return lcFull.StartsWith(lcBase, StringComparison.OrdinalIgnoreCase);
        }

    }

    }
