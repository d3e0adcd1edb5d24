/*
 * Serves client requests for bank and payment gateway details, receipt vouchers, and chat messages
 * keyed by token numbers, and returns each result as a tilde-separated string: "99~" on success,
 * "01~" on failure. Most public methods first log the call through OptionHistory and stop unless
 * its reply starts with "99". They then run SQL through LD_DataTable, which reopens the shared
 * oConn connection and throws on any non-"99" status, so failures land in each method's catch
 * block. Attachment bytes are written to disk only through GetFilePathInFolder, which keeps every
 * resolved path inside its target folder. Several methods call Kill on oConn in both catch and
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Oracle.ManagedDataAccess.Client;

namespace TelteZa
{
    public partial class TelteZaClass
    {
        #region "Based on client code And Firmnumber get the bank account details and return it as json"
        /// <summary>
        /// Returns "99~bankJson~id~gatewayJson". The first part is the client's bank account rows,
        /// the second is a new GUID with its dashes removed (32 hex characters), and the third is
        /// the firm's gateway settings rows. A non-"99" OptionHistory reply is returned unchanged,
        /// and a firm with no gateway row gets "01~Atom Payment Gateway details does not exist".
        /// </summary>
        public string getPayClientBankDetails(string tcClientcode, string lcFirmnumber,string lcFinancialYear,string lcBranchId,string lcDataString,string Dummy)        
        {
            DataTable ldt_Bank = new DataTable();
            string lcSqlcomm = string.Empty;
            try
            {
                string lcErrormessage = OptionHistory(lcFirmnumber, tcClientcode, "Daytoday    ", "Get Bank Details", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                // Substring(0, 2) needs a reply of at least two characters. A shorter reply throws
                // here and ends in the catch block.
                if (lcErrormessage.Substring(0, 2) != "99") return lcErrormessage;
        
                // The client's Ctermcode picks the Ldfibs row. Its Oowncode joins to Clientbank,
                // and each Clientbank.Bankcode joins to Bank.Oowncode, all within one firm. A
                // client with three accounts therefore gives three rows.
                lcSqlcomm = "select Clientbank.Bankcode,Clientbank.Bankname,Clientbank.Bankaccountnumber,Clientbank.Bankaccounttype,Clientbank.Cifsccode,Bank.Catombankcode from "
                   + "Ldfibs Ldfibs,Clientbank Clientbank, Bank Bank where Ldfibs.Firmnumber = '" + EscapeSqlValue(lcFirmnumber) + "' and Ldfibs.Ctermcode='" + EscapeSqlValue(tcClientcode) + "'"
                   + " and  Clientbank.Firmnumber=Ldfibs.Firmnumber and Ldfibs.Oowncode=Clientbank.Oowncode"
                   + " and Bank.Firmnumber = Ldfibs.Firmnumber and Bank.Oowncode = Clientbank.Bankcode";

                ldt_Bank = LD_DataTable(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString, lcSqlcomm);

                // Reads the firm's exchange codes. The switch below hands them to SelectExch with
                // "MCX" for one firm number and "NSE" for eight others; any other firm leaves
                // nExchFetch at 0.
                lcSqlcomm = "select code from exchange where firmnumber='" + EscapeSqlValue(lcFirmnumber) + "'";
                DataTable ldt_Exch = LD_DataTable(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString, lcSqlcomm);
                int nExchFetch = 0;

                switch (lcFirmnumber)
                {
                    case "SOLVEMEX-00001":
                        nExchFetch = SelectExch(ldt_Exch, "MCX");
                        break;
                    case "SYNERO-00001": case "GEPLFIN-01": case "NBS-000001": case "NBC-000001": case "NDF-000001": case "SOV-000001": case "BEB-000001": case "BFA-000001":
                        nExchFetch = SelectExch(ldt_Exch, "NSE");
                        break;

                }

                // key is inlined as a literal into all three ldbo.fn_getuniqueno calls in the
                // query built below.
                string key = "YOUR_GATEWAY_DECRYPTION_KEY";
                lcSqlcomm = " Select distinct TblAtompaymentgateway.Cfirmnumber as Cfirmnumber,TblAtompaymentgateway.Cmerchantid as Cmerchantid,";
                lcSqlcomm += "TblAtompaymentgateway.Ntransactionamt as Ntransactionamt,TblAtompaymentgateway.Cloginid as Cloginid,";
                // nvl(trim(x), ' ') maps both null and all-blank values to a single space. Such
                // values are returned as stored, and only non-blank values go through
                // ldbo.fn_getuniqueno with key. The same rule applies to both signature columns.
                lcSqlcomm += "case when nvl(trim(TblAtompaymentgateway.Cpassword), ' ') = ' ' then TblAtompaymentgateway.Cpassword else ldbo.fn_getuniqueno('" + key + "', TblAtompaymentgateway.Cpassword) end As Cpassword, ";
                lcSqlcomm += "TblAtompaymentgateway.Cproductid as Cproductid,TblAtompaymentgateway.Ccurrency as Ccurrency,TblAtompaymentgateway.Cchannelid as Cchannelid, ";
                lcSqlcomm += "case when nvl(trim(TblAtompaymentgateway.Csignature_Request), ' ') = ' ' then TblAtompaymentgateway.Csignature_Request else ldbo.fn_getuniqueno('" + key + "', TblAtompaymentgateway.Csignature_Request) end As Csignature_Request, ";
                lcSqlcomm += "case when nvl(trim(TblAtompaymentgateway.Csignature_Response), ' ') = ' ' then TblAtompaymentgateway.Csignature_Response else ldbo.fn_getuniqueno('" + key + "', TblAtompaymentgateway.Csignature_Response) end As Csignature_Response, ";
                lcSqlcomm += "TblAtompaymentgateway.Cdiscriminator as Cdiscriminator, ";
                lcSqlcomm += "TblAtompaymentgateway.CURL as CURL, ";
                lcSqlcomm += "TblAtompaymentgateway.CUPDATEDIRECTLIMIT as CUPDATEDIRECTLIMIT, ";
                lcSqlcomm += "TblAtompaymentgateway.CVOUCHERSERIES as CVOUCHERSERIES, TblAtompaymentgateway.cExchangecode";
                lcSqlcomm += "   from TblAtompaymentgateway TblAtompaymentgateway ";
                lcSqlcomm += "    where TblAtompaymentgateway.Cfirmnumber='" + EscapeSqlValue(lcFirmnumber) + "' ";

                DataTable ldt_AtomPayGway = LD_DataTable(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString, lcSqlcomm);
                // An empty bank table is still returned as JSON, but a missing gateway row stops
                // the call.
                if (ldt_AtomPayGway == null || ldt_AtomPayGway.Rows.Count == 0) return "01~Atom Payment Gateway details does not exist";

                return "99~" + DataTableToJSONWithJSONNet(ldt_Bank ) + "~" + Guid.NewGuid().ToString().Replace("-", "") + "~" + DataTableToJSONWithJSONNet(ldt_AtomPayGway );
            }
            catch (Exception ex)
            {
                // This catch returns only the exception message, with no "01~" prefix.
                Kill(oConn);
                return ex.Message;
            }
        }
        #endregion

        #region "Get Narration from webconfig AtomRecNarr provided number against count is one."
        /// <summary>
        /// Builds the setting name by appending the number, so getNarration(3) reads
        /// "AtomRecNarr3". A missing or blank setting yields a single space, so the tilde-separated
        /// field it fills is never empty.
        /// </summary>
        private string getNarration(Int16 NarrCode)
        {
            if (!String.IsNullOrWhiteSpace(System.Configuration.ConfigurationManager.AppSettings["AtomRecNarr"+ NarrCode])) 
                return System.Configuration.ConfigurationManager.AppSettings["AtomRecNarr"+ NarrCode ];
            else return " ";
        }

        #endregion

        #region "Ledger Voucher Setentry For Receipt"
        /// <summary>
        /// Posts one receipt voucher by calling ldbo.pk_cashbank.sp_cashbank with a header string
        /// and a detail string, then runs setDirectLimit for the same client and amount. On success
        /// it returns setDirectLimit's reply with the voucher number appended. Any exception
        /// returns "01~Exception in Method : ..." with the message and stack trace.
        /// </summary>
        public string SetReceiptEntry( string ClientCode,string Exchange,string BankTranId,string Bankcode,string AccountNo,string AccountType, double Amount,string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString,string AtomBankTranId, string AtomMerchId)
        {
            DbCommand objCmd = null;
            Database db = null;
            string strReturn = null;
            string strCashBank = string.Empty;
            string strCashBankdet = string.Empty;
            try
            {
                string lcErrormessage = OptionHistory(lcFirmnumber, ClientCode, "Daytoday    ", "Atom Save Receipt Entry", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                string CpNumber = string.Empty;
                // The voucher series comes from the gcVoucherSeries setting; LdVoucherSeries
                // prefixes it with "RE" to form the voucher number's text part.
                string Voucherseries = System.Configuration.ConfigurationManager.AppSettings["gcVoucherSeries"];
                string lcBankCode = System.Configuration.ConfigurationManager.AppSettings["AtomBankCode"];
                string LdVoucherSeries = "RE" + Voucherseries;
                DataTable ldt_Voucherno = new DataTable();
                string lcBranchcodeName = "";
                string lcClientBranchName = string.Empty;

                // Selecting from dual returns one row with one column: the value of
                // ldbo.fn_getLastvouchernumber for this firm, year, series and type 'RE'.
                string lcSqlcomm = " select ldbo.fn_getLastvouchernumber('" + EscapeSqlValue(lcFirmnumber) + "','" + EscapeSqlValue(lcFinancialYear) + "','" + Voucherseries + "','RE') from dual";
                ldt_Voucherno = LD_DataTable(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString, lcSqlcomm);

                // Looks up the client's branch code using the upper-cased client code. If no row
                // matches, lcBranchcodeName stays empty.
                DataTable ldt_Brcode = LD_DataTable(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString, "Select Brcode From Ldfibs Where Firmnumber='" + EscapeSqlValue(lcFirmnumber) + "' and Oowncode='" + EscapeSqlValue(ClientCode.ToUpper ()) + "'");
                if (ldt_Brcode != null && ldt_Brcode.Rows.Count > 0) lcBranchcodeName = ldt_Brcode.Rows[0][0].ToString();

                // Pads or truncates the prefix to exactly 7 characters, then zero-pads the number
                // on the left to 7. With series "A" and number 42 this gives "REA    " + "0000042"
                // = "REA    0000042". A number longer than 7 digits is kept whole. If no row comes
                // back, the call stops before anything is posted.
                if (ldt_Voucherno != null && ldt_Voucherno.Rows.Count > 0)
                    CpNumber = string.Format("{0}{1}", LdVoucherSeries.PadRight(7, ' ').Substring(0, 7), ldt_Voucherno.Rows[0][0].ToString().PadLeft(7, '0'));
                else return "01~Voucher Series not available in Webconfig";

                // Header record, fields separated by "~" and ended with "|". It holds today's date
                // in both dd/MM/yyyy and yyyyMMdd form, the voucher number, the bank code from the
                // AtomBankCode setting, the exchange, the branch and the amount marked "Dr".
                // Amount is written in double's default string form.
                strCashBank = DateTime.Today.ToString("dd/MM/yyyy") + "~" + CpNumber + "~" + lcBankCode + "~" + Exchange + "~" + lcBranchcodeName + "~ ~" + Amount
                            + "~Dr~R~N~" + DateTime.Today.ToString("yyyyMMdd") + "~0~0~N~N~0~0~0~NEFT~H.O.~1~0~|";

                // Detail record crediting the client ("Cr") with the same amount.
                // lcClientBranchName is still empty at this point. The two gateway identifiers go
                // into the narration text, followed by narrations 3 and 4 from settings and the
                // bank transaction id.
                strCashBankdet = ClientCode + "~0~" + Amount + "~Cr~R~" + lcClientBranchName + "~" + Bankcode + "~" + AccountNo
                               + "~Amt Rcd From Atom Tx " + AtomBankTranId + "~ With Bank Ref " + AtomMerchId
                               + "~" + getNarration(3) + "~" + getNarration(4) + "~1~N~" + BankTranId + "~|";

                // Action "I" and checker-maker "N" are passed to the procedure unchanged.
                string lcAction = "I", lcCheckMaker = "N";
                byte[] Ibimage = null;

                // Builds a separate Database from the lcLDUserName and lcLDPassword fields. This
                // path does not use oConn, which LD_DataTable uses.
                objUser = new UserObject() { UserName = lcLDUserName, Password = lcLDPassword, ConnectTo = lcDataString };
                db = new ConnectDatabase(objUser).GetDatabase(objUser);

                objCmd = db.GetStoredProcCommand("ldbo.pk_cashbank.sp_cashbank");
                db.AddInParameter(objCmd, "icfirmnumber", DbType.String, lcFirmnumber);
                db.AddInParameter(objCmd, "icfinancialyear", DbType.String, lcFinancialYear);
                db.AddInParameter(objCmd, "iccashbankvouchernumber", DbType.String, CpNumber);
                db.AddInParameter(objCmd, "iccashbankmain", DbType.String, strCashBank);
                db.AddInParameter(objCmd, "iccashbankdetail", DbType.String, strCashBankdet);
                db.AddInParameter(objCmd, "icuseraction", DbType.String, lcAction);
                db.AddInParameter(objCmd, "iccheckermaker", DbType.String, lcCheckMaker);
                ((OracleCommand)objCmd).Parameters.Add("ibimage", OracleDbType.Blob, Ibimage, ParameterDirection.Input);
                // If the procedure throws, setDirectLimit is never reached and the catch reports
                // the failure.
                db.ExecuteNonQuery(objCmd);

                lcErrormessage = OptionHistory(lcFirmnumber, ClientCode, "Daytoday    ", "Atom Save Receipt Entry - Voucher - " + CpNumber, "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                
                //Direct Limit Update Process Start
                    strReturn = setDirectLimit(ClientCode, Amount, lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                // The voucher number is appended straight onto setDirectLimit's reply, with no
                // separator added here.
                WriteMessageLog("Setreceipt " + strReturn + " " + CpNumber);
                strReturn = strReturn + CpNumber;
            }
            catch (Exception ex)
            {

                // Both record strings are logged with the error; they are still empty if the
                // failure came before they were built.
                strReturn = "01~Exception in Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine +
                            "Message : " + ex.Message + "~Error Trace : " + ex.StackTrace;

                WriteMessageLog(strReturn + Environment.NewLine + strCashBank + Environment.NewLine + strCashBankdet);
                return strReturn;
            }

            finally
            {
                // Only the command is disposed here; db is left as is.
                if (objCmd != null)
                    objCmd.Dispose();

            }
            return strReturn;
        }

        #endregion

        #region "To get data from LD query and return it as Datatable"
        /// <summary>
        /// Every call reopens the connection through Initconnection, runs lcQuery through
        /// oConn.Ld_Datatable, and then checks oConn.gcErrormessage. Either step reporting anything
        /// other than "99" throws, so callers get an exception rather than an empty table.
        /// ChatCloseStatus also sends an UPDATE through here.
        /// </summary>
        public DataTable LD_DataTable(string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString, string lcQuery)
        {
            DataTable ldt_DT = new DataTable();

            string lcErrormessage = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
            if (lcErrormessage.Substring(0, 2) != "99") throw new Exception(lcErrormessage);

            ldt_DT = oConn.Ld_Datatable(lcQuery);

            lcErrormessage = oConn.gcErrormessage;

            if (oConn.gcErrormessage.Substring(0, 2) != "99") throw new Exception(lcErrormessage);
            return ldt_DT;

        }
        #endregion


        #region "Build the full path of a file inside the given folder"
        /// <summary>
        /// Makes the folder absolute with exactly one trailing separator, appends the name and
        /// normalizes the result. Any path that leaves the folder, or is the folder itself, throws
        /// ArgumentException. For example, folder "C:\App\Download" with name "..\web.config"
        /// resolves to "C:\App\web.config". That path does not start with "C:\App\Download\", so it
        /// is rejected. The prefix test ignores case.
        /// </summary>
        private static string GetFilePathInFolder(string lcFolder, string lcFileName)
        {
            string lcBase = System.IO.Path.GetFullPath(lcFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string lcFull = System.IO.Path.GetFullPath(lcBase + lcFileName);
            if (!lcFull.StartsWith(lcBase, StringComparison.OrdinalIgnoreCase) || lcFull.Length == lcBase.Length)
                throw new ArgumentException("Invalid file name : " + lcFileName);
            return lcFull;
        }
        #endregion

        #region "Generate chat TokenNumber"
        /// <summary>
        /// Draws the next value of sequence ldbo.SQ_clientrequestdetails and returns it as "99~n".
        /// SendChatMessage later uses this value as the parent token of a conversation. The finally
        /// block runs Kill on success too.
        /// </summary>
        public string generateChatToken(string tcClientcode, string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString)
        {
            DataTable ldt_Token = new DataTable();
            string lcSqlcomm = string.Empty;
            try
            {
                string lcErrormessage = OptionHistory(lcFirmnumber, tcClientcode, "Daytoday    ", "Generate Token No for Chat", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcErrormessage.Substring(0, 2) != "99") return lcErrormessage;


                lcSqlcomm = "select ldbo.SQ_clientrequestdetails.nextval from dual";
                ldt_Token = LD_DataTable(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString, lcSqlcomm);

                if (ldt_Token != null && ldt_Token.Rows.Count > 0)
                    return "99~" + Convert.ToString(ldt_Token.Rows[0][0]);

            }
            catch (Exception ex)
            {
                Kill(oConn);
                return "01~" + ex.Message;
            }
            finally
            {
                Kill(oConn);
            }

            // Reached only when the sequence query returned no rows.
            return "01~Token not generated";
        }
        #endregion

        #region "getFileName by using RandomNumber and UTC timeofday"
        /// <summary>
        /// Joins the random number to the UTC time of day with the colons and dot removed, with no
        /// separator between them. For 4821 at 13:05:09.1234567 the result is "4821" + "130509" +
        /// "1234567" = "48211305091234567".
        /// </summary>
        public string getFileName()
        {
            return String.Format("{0}{1}", RandomNumber.Next(1, 1000000), Convert.ToString(DateTime.UtcNow.TimeOfDay).Replace(":", "").Replace(".", ""));
        }
        #endregion

        #region "Close Chat Status"
        /// <summary>
        /// Marks as CLOSED only the row whose ntokennumber equals the given token for this firm and
        /// client. Reply rows, which carry other token numbers, are left unchanged. The update runs
        /// through LD_DataTable, and "99~" is returned even when no row matched.
        /// </summary>
        public string ChatCloseStatus(string lcClientcode, long nTokenNumber, string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString)
        {
            DataTable ldt_Chat = new DataTable();
            string lcSqlcomm = string.Empty;
            string lcReturnMessage = "99~";
            try
            {
                string lcErrormessage = OptionHistory(lcFirmnumber, lcClientcode, "Query Data", "Chat Closed for the Token No : " + nTokenNumber, "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcErrormessage.Substring(0, 2) != "99") return lcErrormessage;


                lcSqlcomm = "update tblclientrequestdetails set cStatus = 'CLOSED' Where cFirmnumber='" + EscapeSqlValue(lcFirmnumber) + "' and cClientcode='" + EscapeSqlValue(lcClientcode) + "' and ntokennumber = " + nTokenNumber + " ";
                ldt_Chat = LD_DataTable(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString, lcSqlcomm);

            }
            catch (Exception ex)
            {
                Kill(oConn);
                WriteMessageLog(ex.Message + " - " + ex.StackTrace);
                return "01~" + ex.Message;
            }
            finally
            {
                Kill(oConn);
            }

            return lcReturnMessage;
        }
        #endregion

        #region "Get the chat details for the perticular client code and tokennumber"
        /// <summary>
        /// "Summary" lists conversation starters, meaning rows whose token equals their parent
        /// token, newest first. Any other ReportType returns the conversation under nTokenNumber as
        /// JSON, writing its attachments to disk first.
        /// </summary>
        public string getChatDetails(string tcClientcode, long nTokenNumber, string ReportType, string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString)
        {
            DataTable ldt_Chat = new DataTable();
            string lcSqlcomm = string.Empty;
            string lcErrormessage = string.Empty;
            try
            {
                lcErrormessage = OptionHistory(lcFirmnumber, tcClientcode, "Daytoday    ", "Generate Token No for Chat", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcErrormessage.Substring(0, 2) != "99") return lcErrormessage;

                
                if (ReportType == "Summary")
                {
                    lcSqlcomm = "select tblclientrequestdetails.ntokennumber,tblclientrequestdetails.csendermessage,tblclientrequestdetails.ddateofreceipt,tblclientrequestdetails.cFilename as cFilename,tblclientrequestdetails.cStatus as cStatus from tblclientrequestdetails tblclientrequestdetails where tblclientrequestdetails.cfirmnumber='" + EscapeSqlValue(lcFirmnumber) + "' and tblclientrequestdetails.cclientcode='" + EscapeSqlValue(tcClientcode) + "' and tblclientrequestdetails.ntokennumber=tblclientrequestdetails.nparenttokennumber Order by tblclientrequestdetails.ntokennumber desc";
                }
                else
                {
                    // Inside this branch ReportType is never "Summary", so each conditional adds
                    // the child filter: parent equals nTokenNumber and token differs from it.
                    // Client text becomes 'CL' rows. Reply text, reply date, cRMfilename and
                    // preturnimage become 'RM' rows under the same aliases. "order by 1,2" sorts
                    // by token and then flag, so a token's CL row comes before its RM row.
                    lcSqlcomm = "select tblclientrequestdetails.ntokennumber as ntokennumber, 'CL' as Flag, tblclientrequestdetails.nparenttokennumber as nparenttokennumber, tblclientrequestdetails.cmobile as cmobile,tblclientrequestdetails.nimeinumber as nimeinumber,nvl(tblclientrequestdetails.csendermessage,' ') as csendermessage,tblclientrequestdetails.ddateofreceipt as ddateofreceipt,nvl(tblclientrequestdetails.cfilename,' ') as cfilename,tblclientrequestdetails.psenderimage as psenderimage,tblclientrequestdetails.cstatus as  cstatus from tblclientrequestdetails where cfirmnumber='" + EscapeSqlValue(lcFirmnumber) + "' and tblclientrequestdetails.cclientcode='" + EscapeSqlValue(tcClientcode) + "' "
                              + (ReportType == "Summary" ? "  and tblclientrequestdetails.ntokennumber=tblclientrequestdetails.nparenttokennumber  " : " and tblclientrequestdetails.nparenttokennumber=" + nTokenNumber + "  and tblclientrequestdetails.ntokennumber!=" + nTokenNumber + "")
                              +" union all  select tblclientrequestdetails.ntokennumber as ntokennumber,'RM' as Flag, tblclientrequestdetails.nparenttokennumber as nparenttokennumber,tblclientrequestdetails.cmobile as cmobile,tblclientrequestdetails.nimeinumber as nimeinumber,nvl(tblclientrequestdetails.creturnmessage,' ') as csendermessage,tblclientrequestdetails.dreturndate as ddateofreceipt,nvl(tblclientrequestdetails.cRMfilename,' ') as cfilename,tblclientrequestdetails.preturnimage as psenderimage,tblclientrequestdetails.cstatus as cstatus from tblclientrequestdetails where cfirmnumber='" + EscapeSqlValue(lcFirmnumber) + "' and tblclientrequestdetails.cclientcode='" + EscapeSqlValue(tcClientcode) + "' "
                              + (ReportType == "Summary" ? "  and tblclientrequestdetails.ntokennumber=tblclientrequestdetails.nparenttokennumber  " : " and tblclientrequestdetails.nparenttokennumber=" + nTokenNumber + "  and tblclientrequestdetails.ntokennumber!=" + nTokenNumber + "") 
                              +" and tblclientrequestdetails.dreturndate > '01-Jan-0001' order by 1,2 ";
                }

                ldt_Chat = LD_DataTable(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString, lcSqlcomm);

                // 'RM' rows expose preturnimage under the alias psenderimage, so reply attachments
                // are written by the same loop. A row is written only when its file name is
                // non-blank and its bytes are non-empty.
                if (ReportType != "Summary")
                {
                    var lcFilepath = FolderCreater(AppDomain.CurrentDomain.BaseDirectory + "ChatFiles");

                    var file = string.Empty;

                    foreach (DataRow dr in ldt_Chat.Rows)
                    {
                        if (!String.IsNullOrWhiteSpace(Convert.ToString(dr["cFilename"])))
                        {
                            var loBytes = dr["psenderimage"] as byte[];
                            if (loBytes != null && loBytes.Length > 0)
                            {
                                // The stored file name goes through GetFilePathInFolder, so a name
                                // pointing outside ChatFiles throws and the call returns "01~".
                                file = GetFilePathInFolder(lcFilepath, Convert.ToString(dr["cFilename"]));
                                // FileMode.Create replaces any existing file with the same name.
                                System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                                stream.Write(loBytes, 0, loBytes.Length);
                                stream.Close();
                                stream = null;


                            }
                        }
                    }
                    // Drops the blob column so the JSON carries file names but not the raw bytes.
                    if (ldt_Chat.Columns.Contains("psenderimage")) ldt_Chat.Columns.Remove("psenderimage");
                    ldt_Chat.AcceptChanges();
                }


                return "99~" + DataTableToJSONWithJSONNet(ldt_Chat);

            }
            catch (Exception ex)
            {
                Kill(oConn);
                WriteMessageLog(ex.Message + " - " + ex.StackTrace);
                return "01~" + ex.Message;
            }
            finally
            {
                Kill(oConn);
            }
        }
        #endregion

        #region "Create Folder to save images or PDF files"
        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders. The path is returned
        /// unchanged.
        /// </summary>
        public string FolderCreater(string fileFolderPath)
        {
            if (!System.IO.Directory.Exists(fileFolderPath))
            {
                System.IO.Directory.CreateDirectory(fileFolderPath);
            }
            return fileFolderPath;
        }
        #endregion

        #region "General method convert base64 to file"

        /// <summary>
        /// Decodes the base64 text and writes it under the Download folder of the application base
        /// directory, replacing any file with that name. Bad base64 (FormatException), a name
        /// outside the folder, or a missing Download folder each return "01~" with the message.
        /// </summary>
        public string UploadData(string lcBase64,string lcFileName)
        {
            WriteMessageLog("Start uploaded");
            string lcReturnMessage = "99~File has been Uploaded";
             try
            {

                byte[] loBytes = System.Convert.FromBase64String(lcBase64);

                System.IO.File.WriteAllBytes(GetFilePathInFolder(AppDomain.CurrentDomain.BaseDirectory + "Download", lcFileName), loBytes);


            }
            catch (Exception ex)
            {
                WriteMessageLog(ex.Message + " - " + ex.StackTrace);
                return "01~" + ex.Message;
            }
            return lcReturnMessage;
        }
        #endregion

        #region "General method convert base64 to file"

        /// <summary>
        /// Same steps and failure cases as UploadData. Only the success text and the logged method
        /// name differ.
        /// </summary>
        public string ConvertBase64toFile(string lcBase64, string lcFileName)
        {
            WriteMessageLog("Start uploaded");
            string lcReturnMessage = "99~File has been Upload Successfully";
            try
            {

                byte[] loBytes = System.Convert.FromBase64String(lcBase64);

                System.IO.File.WriteAllBytes(GetFilePathInFolder(AppDomain.CurrentDomain.BaseDirectory + "Download", lcFileName), loBytes);


            }
            catch (Exception ex)
            {
                WriteMessageLog("Method " + MethodBase.GetCurrentMethod().Name + ex.Message + " - " + ex.StackTrace);
                return "01~" + ex.Message;
            }
            return lcReturnMessage;
        }
        #endregion


        #region "Save chat messages sent by the client or replied to the client"
        /// <summary>
        /// Inserts one message row, optionally with an attachment saved under Download and stored
        /// as a blob. The first message for a token reuses that token as its own number. For
        /// example, with token 501 from generateChatToken, the first call finds no child rows and
        /// stores token 501 with parent 501, which matches the Summary filter. A later call finds
        /// that row and stores the next sequence value, such as 502, with parent 501.
        /// </summary>
        public string SendChatMessage(string tcClientcode, string lcFirmnumber, long ntokennumber, string cmobile, string nimeinumber,
            string csendermessage, string AttachmentUrl, string lcBase64, string CalledBy,
             string lcFinancialYear, string lcBranchId, string lcDataString)
        {
            DataTable ldt_Chat = new DataTable();
            string lcSqlcomm = string.Empty;
            string lcReturnMessage = "99~";
            string lcNewToken = "";
            try
            {
                WriteMessageLog("sendchatmsg start " + 1);

                byte[] loBytes = null;


                string lcErrormessage = OptionHistory(lcFirmnumber, tcClientcode, "Daytoday    ", "Generate Token No for Chat", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcErrormessage.Substring(0, 2) != "99") return lcErrormessage;

                WriteMessageLog("sendchatmsg start " + 2);

                lcNewToken = "ldbo.SQ_clientrequestdetails.nextval";

                // This lookup filters by firm and parent token only, not by client code.
                lcSqlcomm = "select tblclientrequestdetails.ntokennumber as ntokennumber from tblclientrequestdetails where cfirmnumber='" + EscapeSqlValue(lcFirmnumber) + "' and nparenttokennumber=" + ntokennumber + "";
                ldt_Chat = LD_DataTable(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString, lcSqlcomm);
                // lcNewToken is spliced into the INSERT as SQL text. It holds either the literal
                // nextval expression, so the database draws the number, or the given token as
                // digits.
                if (ldt_Chat == null || ldt_Chat.Rows.Count == 0) //no reply hence new parent tokenumber will be new token number else parenttokennumber
                    lcNewToken = Convert.ToString(ntokennumber);

                string lcFileName = " ";

                // An attachment is saved only when both the base64 text and the name are
                // non-blank. Otherwise cFilename gets a single space and the blob is null.
                if (!String.IsNullOrWhiteSpace(lcBase64) && !String.IsNullOrWhiteSpace(AttachmentUrl))
                {
                    lcFileName = AttachmentUrl;
                    loBytes = System.Convert.FromBase64String(lcBase64);

                    System.IO.File.WriteAllBytes(GetFilePathInFolder(AppDomain.CurrentDomain.BaseDirectory + "Download", AttachmentUrl), loBytes);
                }


                WriteMessageLog("sendchatmsg start 3 - " + lcNewToken);
                // Reopens the connection because the insert runs directly on oConn.gcConn rather
                // than through LD_DataTable.
                lcErrormessage = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                if (lcErrormessage.Substring(0, 2) != "99") throw new Exception(lcErrormessage);

                // "Client" writes the blob and text into the sender columns; any other CalledBy
                // value writes them into the return columns.
                var lcSaveToColumn = (CalledBy == "Client" ? "psenderimage,csendermessage" : "preturnimage,creturnmessage");

                // ddateofreceipt is always sysdate. to_date('') sets dreturndate to null, because
                // Oracle treats an empty string as null.
                lcSqlcomm = "Insert into tblclientrequestdetails (cfirmnumber,cClientCode,ntokennumber,cmobile,nimeinumber,ddateofreceipt,dreturndate,nparenttokennumber," + lcSaveToColumn + ",cFilename) "
                          + "Values ('" + EscapeSqlValue(lcFirmnumber) + "','" + EscapeSqlValue(tcClientcode) + "'," + lcNewToken + ",'" + EscapeSqlValue(cmobile) + "','" + EscapeSqlValue(nimeinumber) + "',sysdate,to_date('')," + ntokennumber + ",:LBIMAGE,'" + EscapeSqlValue(csendermessage) + "','" + EscapeSqlValue(lcFileName) + "')";

                WriteMessageLog("sendchatmsg start 4 " + lcSqlcomm);

                OracleCommand objCmd = null;
                OracleParameter olParam = null;

                // The attachment bytes are bound to :LBIMAGE as a blob parameter rather than
                // spliced into the SQL text.
                objCmd = new OracleCommand(lcSqlcomm, oConn.gcConn);
                olParam = new OracleParameter();
                olParam.OracleDbType = OracleDbType.Blob;
                olParam.ParameterName = "LBIMAGE";
                olParam.Value = loBytes;
                objCmd.Parameters.Add(olParam);

                // The row count is only logged; "99~" is returned whenever no exception occurs.
                int lnRowCount = objCmd.ExecuteNonQuery();
                WriteMessageLog("sendchatmsg = " + lnRowCount);
            }
            catch (Exception ex)
            {
                Kill(oConn);
                WriteMessageLog(ex.Message + " - " + ex.StackTrace);
                return "01~" + ex.Message;
            }
            finally
            {
                Kill(oConn);
               
            }
            return lcReturnMessage ;
        }
        #endregion


    }
}
