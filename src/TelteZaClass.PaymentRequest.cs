/*
 * Serves a client's payment-request screen. One method gathers the client's bank accounts,
 * profile, accepted payment modes, the firm's 'H.O.' bank code and payment requests into one
 * tilde-separated reply. Another validates a pipe-separated record, writes it to an XML file and
 * passes it to the save routine. Every method first gets a status from Initconnection or
 * OptionHistory and goes on only when that status starts with "99". Each database step is checked
 * through oConn.gcErrormessage, and the reply begins with "99~" on success or "01~" on failure.
 * Most methods end by calling oConnDisconnnect and Kill on oConn, so each call sets up its own
 * connection before it queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.IO;
using clientlevel;
using System.Data;
using System.Globalization;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Net.Mail;
using System.Web;
using System.Net.NetworkInformation;
using System.Xml.XPath;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;

namespace TelteZa
{
    public partial class TelteZaClass
    {
        /// <summary>
        /// Runs five lookups in a fixed order and joins their JSON into one reply. A failing lookup
        /// is logged but does not stop the later ones. Each failure overwrites lcTokenNo, so only
        /// the last error is returned, and the success reply is built only if no step failed.
        /// </summary>
        public string getClientBankDetails(string lcFirmNumber, string lcFinancialYear, string lcBranchId, string lcClientcode, string lcLoginDate, string lcStartdate, string lcEnddate, string lcDataString)
        {
            string lcTokenNo, lcErrormsg;
            string lcInParameterList, lcBankData, lcProfileData, lcPayMode, lcBankCode;
            DataTable mytable = new DataTable();
            StringBuilder lcBuilder = new StringBuilder();
            int NoDaysAdd, NoAddDue;
            String lcPayRequestData = "";
            DateTime ldLoginMinDate, ldBulkContFrom;
            DayOfWeek loDayOfWeek;

            lcInParameterList = lcFirmNumber + "," + lcFinancialYear + "," + lcBranchId + "," + lcClientcode + "," + lcLoginDate + "," + lcStartdate + "," + lcEnddate + "," + lcDataString;
            WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Parameters : " + lcInParameterList);
            lcTokenNo = "";
            lcErrormsg = "";
            lcBankData = "";
            lcProfileData = "";
            lcPayMode = "";
            lcBankCode = "";


            try
            {
                // Sets up oConn for this firm, year and branch; every query below uses it.
                lcErrormsg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);

                // The status is a two-character code followed by text; only "99" counts as
                // success, and the rest of the text (from index 2) is the error message.
                if (lcErrormsg.Substring(0, 2) == "99")
                {
                    #region "Client Bank Details......"

                    // The client's accounts come from two tables, Clientbank and Accountbank,
                    // merged with union all so that rows found in both are kept twice.
                    lcBuilder.Append("With Bank as  ");
                    lcBuilder.Append("(Select Clientbank.Bankcode as Bankcode, Clientbank.Bankname as Bankname, Clientbank.BankAccountNumber as BankAccountNumber, '' as CIFSCCODE,Clientbank.oowncode as oowncode from Clientbank  ");
                    lcBuilder.Append("where Clientbank.firmnumber = '" + EscapeSqlValue(lcFirmNumber) + "' and Clientbank.oowncode = '" + EscapeSqlValue(lcClientcode) + "' ");
                    lcBuilder.Append("union all ");
                    lcBuilder.Append("Select Accountbank.Bankcode as Bankcode, Accountbank.Bankname as Bankname, Accountbank.Acnumber as BankAccountNumber, '' as CIFSCCODE,Accountbank.oowncode as oowncode from Accountbank  ");
                    lcBuilder.Append("where Accountbank.firmnumber = '" + EscapeSqlValue(lcFirmNumber) + "' and Accountbank.oowncode = '" + EscapeSqlValue(lcClientcode) + "')  ");
                    // Grouping on every column collapses those duplicates and counts them. An
                    // account present in both tables gets Cnt 2 and is sorted before one found in
                    // only one table (Cnt 1).
                    lcBuilder.Append("select Bankcode, Bankname,BankAccountNumber,CIFSCCODE,oowncode,count(*) as Cnt from Bank group by Bankcode, Bankname,BankAccountNumber,CIFSCCODE,oowncode having count(*) > 0 ");
                    lcBuilder.Append("order by Cnt desc ");

                    mytable = oConn.Ld_Datatable(lcBuilder.ToString());
                    // Ld_Datatable reports its outcome through oConn.gcErrormessage rather than by
                    // throwing, so the status is read right after each call.
                    lcErrormsg = oConn.gcErrormessage;

                    if (oConn.gcErrormessage.Substring(0, 2) == "99")
                    {
                        lcBankData = DataTableToJSONWithJSONNet(mytable, null);
                    }
                    else
                    {
                        lcTokenNo = "01~Error in Client Bank Query in Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Error : " + lcErrormsg.Substring(2);
                        WriteMessageLog(lcTokenNo);
                    }
                    #endregion

                    #region "Profile Details......"
                    // A fresh builder is needed because each query text is built from scratch.
                    lcBuilder = new StringBuilder();

                    lcBuilder.Append("Select Ldfibs.cTermcode, Accountaddressdetail.ADDRESS1, Accountaddressdetail.ADDRESS2, Accountaddressdetail.ADDRESS3, ");
                    lcBuilder.Append("       Accountaddressdetail.City, Accountaddressdetail.Pincode, Accountaddressdetail.Country, Accountaddressdetail.tel1, ");
                    lcBuilder.Append("       Accountaddressdetail.tel2, Accountaddressdetail.tel3, Accountaddressdetail.Mobile, Accountaddressdetail.cState, ");
                    lcBuilder.Append("       Accountaddressdetail.Pangir, To_Char(tblClientuccdetail.dDateofBirth, 'dd/MM/yyyy') as dDateofBirth, ");
                    lcBuilder.Append("       Clemaildetail.Email, Ldfibs.code, accountgensplit.Cstatus ");
                    lcBuilder.Append("  from Ldfibs Ldfibs, Accountaddressdetail Accountaddressdetail, ");
                    lcBuilder.Append("       tblClientuccdetail tblClientuccdetail, Clemaildetail Clemaildetail, ");
                    lcBuilder.Append("       accountgensplit accountgensplit ");
                    lcBuilder.Append(" Where ldfibs.firmnumber = '" + EscapeSqlValue(lcFirmNumber) + "' ");
                    lcBuilder.Append("       and Ldfibs.Oowncode = '" + EscapeSqlValue(lcClientcode) + "'");
                    // The (+) markers are Oracle outer joins, so the client's Ldfibs row is
                    // returned even when address, UCC, email or status rows are missing; those
                    // columns then come back as nulls.
                    lcBuilder.Append("       and Ldfibs.firmnumber = Accountaddressdetail.firmnumber(+) ");
                    lcBuilder.Append("       and Ldfibs.Oowncode = Accountaddressdetail.Oowncode(+) ");
                    lcBuilder.Append("       and Ldfibs.firmnumber = tblClientuccdetail.cfirmnumber(+) ");
                    lcBuilder.Append("       and Ldfibs.Oowncode = tblClientuccdetail.cClientcode(+) ");
                    lcBuilder.Append("       and Ldfibs.firmnumber = accountgensplit.firmnumber(+) ");
                    lcBuilder.Append("       and Ldfibs.Oowncode = accountgensplit.oowncode(+) ");
                    lcBuilder.Append("       and Ldfibs.firmnumber = Clemaildetail.firmnumber(+) ");
                    lcBuilder.Append("       and Ldfibs.Oowncode = Clemaildetail.Oowncode(+)");
                    mytable = oConn.Ld_Datatable(lcBuilder.ToString());
                    lcErrormsg = oConn.gcErrormessage;

                    if (oConn.gcErrormessage.Substring(0, 2) == "99")
                    {

                        lcProfileData = DataTableToJSONWithJSONNet(mytable, null);
                    }
                    else
                    {
                        lcTokenNo = "01~Profile Query Error in Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Error : " + lcErrormsg.Substring(2);
                        WriteMessageLog(lcTokenNo);
                    }

                    #endregion

                    #region "Payment Mode Details......"
                    lcBuilder = new StringBuilder();
                    // Lists every payment mode flagged nvisible = 1; this query does not depend on
                    // the firm or client.
                    lcBuilder.Append("select cacceptedmode as str1 ");
                    lcBuilder.Append(" from tblpaymodelookup tblpaymodelookup ");
                    lcBuilder.Append(" where tblpaymodelookup.nvisible = 1");
                    mytable = oConn.Ld_Datatable(lcBuilder.ToString());
                    lcErrormsg = oConn.gcErrormessage;

                    if (oConn.gcErrormessage.Substring(0, 2) == "99")
                    {
                        lcPayMode = DataTableToJSONWithJSONNet(mytable, null);
                        mytable = null;
                    }
                    else
                    {
                        lcTokenNo = "01~Payment Mode Error in Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Error : " + lcErrormsg.Substring(2);
                        WriteMessageLog(lcTokenNo);
                    }
                    #endregion

                    #region "Firm Branch Details......"
                    lcBuilder = new StringBuilder();
                    lcBuilder.Append("select cBankcode ");
                    lcBuilder.Append("  from tblBankBranchReq tblBankBranchReq ");
                    lcBuilder.Append(" where tblBankBranchReq.Cfirmnumber = '" + EscapeSqlValue(lcFirmNumber) + "' ");
                    // AppendFormat with no arguments appends the text as it stands; only the
                    // branch coded 'H.O.' is selected.
                    lcBuilder.AppendFormat("   and tblBankBranchReq.cBankbranchcode='H.O.'");
                    mytable = oConn.Ld_Datatable(lcBuilder.ToString());
                    lcErrormsg = oConn.gcErrormessage;

                    if (oConn.gcErrormessage.Substring(0, 2) == "99")
                    {
                        lcBankCode = DataTableToJSONWithJSONNet(mytable, null);
                        mytable = null;
                    }
                    else
                    {
                        lcTokenNo = "01~Firm Branch Query Error in Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Error : " + lcErrormsg.Substring(2);
                        WriteMessageLog(lcTokenNo);
                    }

                    #endregion

                    #region "Payment Request........"

                    // Weekday defaults: the minimum date is the next day and the bulk-from date is
                    // two days ahead, e.g. Monday gives Tuesday and Wednesday.
                    NoDaysAdd = 1; NoAddDue = 2;
                    // The login date must be exactly dd/MM/yyyy; any other form throws and is
                    // answered by the catch below as an "01~Exception" reply.
                    DateTime ldLoginDate = DateTime.ParseExact(lcLoginDate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));
                    loDayOfWeek = ldLoginDate.DayOfWeek;
                    // Traced: Friday gives Saturday and Tuesday, Saturday gives Tuesday and
                    // Wednesday, and Sunday gives Tuesday and Wednesday.
                    if (loDayOfWeek == DayOfWeek.Friday)
                    {
                        NoDaysAdd = 1; NoAddDue = 4;
                    }
                    else if (loDayOfWeek == DayOfWeek.Saturday)
                    {
                        NoDaysAdd = 3; NoAddDue = 4;
                    }
                    else if (loDayOfWeek == DayOfWeek.Sunday)
                    {
                        NoDaysAdd = 2; NoAddDue = 3;
                    }

                    ldLoginMinDate = ldLoginDate.AddDays(NoDaysAdd);
                    ldBulkContFrom = ldLoginDate.AddDays(NoAddDue);

                    // Paymentrequest receives oConn and leaves its outcome in
                    // oConn.gcErrormessage, which is tested next.
                    mytable = newoConn.Paymentrequest(ldLoginDate, ldLoginMinDate, ldBulkContFrom, oConn, lcClientcode);

                    if (oConn.gcErrormessage.Substring(0, 2) == "99")
                    {
                        lcPayRequestData = DataTableToJSONWithJSONNet(mytable, null);
                    }
                    else
                    {
                        lcTokenNo = "01~Payment Request Client Level Method Call Error in Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Error : " + oConn.gcErrormessage.Substring(2);
                        WriteMessageLog(lcTokenNo);
                    }
                    #endregion
                    // The fields are joined in this order: bank, payment requests, profile, pay
                    // modes, bank code. This differs from the order they were fetched in, and any
                    // reader of the reply depends on it.
                    if (lcTokenNo == "")
                        lcTokenNo = "99~" + lcBankData + "~" + lcPayRequestData + "~" + lcProfileData + '~' + lcPayMode + "~" + lcBankCode;
                }
                else
                {
                    lcTokenNo = "01~Init Connection Error in Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Error : " + lcErrormsg.Substring(2);
                    WriteMessageLog(lcTokenNo);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a status shorter than two characters, ends here with
                // the message and stack trace in the reply.
                lcTokenNo = "01~Exception in Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Message : " + ex.Message + "~Error Trace : " + ex.StackTrace;
                WriteMessageLog(lcTokenNo);
            }

            return lcTokenNo;
        }

        /// <summary>
        /// Record fields by index: 0 token, 1 bank code, 2 client code, 3 amount, 4 payment mode, 5
        /// account number, 7 firm bank, 8 IFSC code. Index 6 is not read.
        /// </summary>
        public string setPayementDetails(string lcFirmNumber, string lcFinancialYear, string lcBranchId, string lcDataString, string lcRecordString, string lcMenuName)
        {
            String lcQuery = null;
            DataTable dtPayRequest = null;

            // Empty fields are kept, so positions stay fixed; "a||c" gives three fields with an
            // empty middle one.
            string[] lcSplitRecordString = (lcRecordString ?? "").Split(new string[] { "|" }, StringSplitOptions.None);
            String lcTokenNo = "", lcTokenNoNew = "";
            String lcInParameters = lcFirmNumber + " " + lcFinancialYear + " " + lcBranchId + " " + lcDataString + " " + lcRecordString;
            WriteMessageLog(MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Parameters : " + lcInParameters);

            bool lbSaved = true;
            if (string.IsNullOrEmpty(lcRecordString))
            {
                lcTokenNo = "01~Record String is Empty";
                WriteMessageLog(MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Message : " + lcTokenNo);
                return lcTokenNo;
            }
            else
            {
                try
                {
                    // Field 2 is read before any length check. A record with fewer than three
                    // fields throws and is answered by the catch as "01~" plus the message.
                    lcTokenNoNew = OptionHistory(lcFirmNumber, lcSplitRecordString[2], "Query Data", "Save Payment Request Details", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);

                    // Any non-"99" status from OptionHistory is returned to the caller unchanged.
                    if (lcTokenNoNew.Substring(0, 2) != "99")
                    {
                        oConnDisconnnect();
                        Kill(oConn);
                        return lcTokenNoNew;
                    }
                    else
                    {
                        // The blank-field checks run only when at least six fields are present;
                        // shorter records skip them and fail later on the missing indexes.
                        if (lcSplitRecordString.Length >= 6)
                        {
                            if (string.IsNullOrWhiteSpace(lcSplitRecordString[5]))
                            {
                                lcTokenNo += "01~Invalid Account Number !!!" + Environment.NewLine;
                            }
                            if (string.IsNullOrWhiteSpace(lcSplitRecordString[1]))
                            {
                                // Only the first message carries the "01" prefix. With a blank
                                // account number and bank code, the result is "01~Invalid Account
                                // Number !!!" followed by "~Invalid Bank Code !!!".
                                lcTokenNo += (lcTokenNo == "" ? "01" : "") + "~Invalid Bank Code !!!" + Environment.NewLine;
                            }

                            if (string.IsNullOrWhiteSpace(lcSplitRecordString[4]))
                            {
                                lcTokenNo += (lcTokenNo == "" ? "01" : "") + "~Invalid Payment Mode !!!" + Environment.NewLine;
                            }
                        }

                        // Any validation message blocks the save, and those messages are returned
                        // as they stand.
                        if (string.IsNullOrWhiteSpace(lcTokenNo))
                        {
                            // The table name dtPymtReq and these column names end up in the XML
                            // handed to PaymentReq_Save.
                            dtPayRequest = new DataTable { TableName = "dtPymtReq" };
                            dtPayRequest.Columns.AddRange(new DataColumn[] {new DataColumn("Token", typeof(int)),
                                                                             new DataColumn("BankCode", typeof(string)),
                                                                             new DataColumn("ClientCode", typeof(string)),
                                                                             new DataColumn("ReceivedAmt", typeof(double)),
                                                                             new DataColumn("FirmBank", typeof(string)),
                                                                             new DataColumn("PaymentMode", typeof(string)),
                                                                             new DataColumn("BankAccNumber", typeof(string)),
                                                                             new DataColumn("NIntraDay", typeof(int)),
                                                                             new DataColumn("cIfsccode", typeof(string)),
                                                                             new DataColumn("nSource", typeof(int))});
                            DataRow drPayRequest = dtPayRequest.NewRow();

                            drPayRequest["Token"] = Convert.ToDouble(lcSplitRecordString[0]);
                            drPayRequest["BankCode"] = lcSplitRecordString[1];
                            drPayRequest["ClientCode"] = lcSplitRecordString[2];
                            // The text amount is stored in a double column, so a non-numeric
                            // amount throws and is reported by the catch.
                            drPayRequest["ReceivedAmt"] = lcSplitRecordString[3];
                            drPayRequest["FirmBank"] = lcSplitRecordString[7];
                            drPayRequest["PaymentMode"] = lcSplitRecordString[4];
                            drPayRequest["BankAccNumber"] = lcSplitRecordString[5];
                            drPayRequest["NIntraDay"] = 0;
                            drPayRequest["cIfsccode"] = lcSplitRecordString[8];
                            drPayRequest["nSource"] = 2;
                            dtPayRequest.Rows.Add(drPayRequest);

                            // Remove nulls from dtPayRequest
                            dtPayRequest = GetNullFilledDataTableForXML(dtPayRequest);

                            // Create UniqueFileName
                            String lcPayrequnique = "PayReq" + GetRandomFileName();
                            // GetRandomFileName gives a per-call name, so concurrent requests
                            // write to different files under the Download folder of the
                            // application base directory.
                            String lcXmlFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcPayrequnique + ".xml");
                            // The destination folder is passed with a trailing backslash.
                            String lcDestPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download") + "\\";
                            // WriteSchema embeds the column types in the file along with the row
                            // data.
                            dtPayRequest.WriteXml(lcXmlFilePath, XmlWriteMode.WriteSchema);

                            lcTokenNoNew = OptionHistory(lcFirmNumber, lcSplitRecordString[2], "Query Data", "Save Payment Request Details", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);

                            // Calling Payment Request Dal for Save

                            lbSaved = newoConn.PaymentReq_Save(lcXmlFilePath, lcDestPath, 0, lcBranchId, oConn, lcSplitRecordString[2]);
                            // PaymentReq_Save answers with a bool; its detail is not in the reply,
                            // which is one of two fixed messages.
                            if (lbSaved == false)
                            {
                                lcTokenNo = "01~Could not Save the Payment Request Entry";
                                WriteMessageLog(lcTokenNo);
                            }
                            else
                            {
                                lcTokenNo = "99~Payment Request Entry Saved Successfully";
                            }

                            dtPayRequest = null;

                            Kill(oConn);
                        }
                        oConnDisconnnect();
                        Kill(oConn);
                        return lcTokenNo;
                    }
                }
                catch (Exception ex)
                {
                    // The connection is closed before the message is returned. The log entry
                    // includes the full record string for tracing.
                    oConnDisconnnect();
                    WriteMessageLog("Payrequniq : " + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + "Query : " + lcQuery + Environment.NewLine + "Record String : " + lcRecordString);
                    Kill(oConn);
                    return "01~" + ex.Message;
                }
                finally
                {
                }
            }
        }
        
       
        /// <summary>
        /// Looks for requests by this client on the given date that are still marked
        /// crequestprocessed = 'N'. It is private, so the web handler, which only lists public
        /// methods, cannot call it.
        /// </summary>
        private string CheckPaymentRequestStatus(string lcFirmNumber, string lcFinancialYear, string lcBranchId, string lcClientcode, string lcRequestDate, string lcDataString)
        {
            string lcInParameterList, lcQuery, lcToken, lcErrormsg, lcRequestStatus;
            DateTime ldRequestDate;
            DataTable mytable = new DataTable();
            lcInParameterList = "Firm Number : " + lcFirmNumber + " Financial Year : " + lcFinancialYear + " Client Code : " + lcClientcode + " Branch Id : " + lcBranchId + " Request Date : " + lcRequestDate;
            WriteMessageLog("Method : Payment Request Parameters : " + lcInParameterList);
            lcQuery = "";
            lcToken = "";
            lcErrormsg = "";
            lcRequestStatus = "";
            // Parsed before the try, so a badly formatted date throws to the caller instead of
            // producing an "01~" reply.
            ldRequestDate = DateTime.ParseExact(lcRequestDate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));
            try
            {
                lcToken = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);

                if (lcToken.Substring(0, 2) == "99")
                {
                    #region "Initial Check"
                    lcQuery = "select tblpayrequest.crequestprocessed from tblpayrequest ";
                    lcQuery = lcQuery + "where tblpayrequest.cclientcode ='" + EscapeSqlValue(lcClientcode) + "' ";
                    // The date goes into the SQL as the caller's dd/MM/yyyy text, read by to_date
                    // with the matching mask.
                    lcQuery = lcQuery + "and tblpayrequest.drequestdate = to_date('" + lcRequestDate + "' ,'dd/MM/YYYY') ";
                    lcQuery += "and tblpayrequest.crequestprocessed = 'N'";

                    mytable = oConn.Ld_Datatable(lcQuery);

                    lcErrormsg = oConn.gcErrormessage;
                    if (lcErrormsg.Substring(0, 2) == "99")
                    {
                        if (mytable !=null)
                        {
                            if (mytable.Rows.Count > 0)
                            {
                                // Keeps the crequestprocessed value of the first matching row;
                                // with no rows it stays empty.
                                lcRequestStatus = mytable.Rows[0][0].ToString();
                            }
                        }
                    }
                    #endregion
                }
                else
                {
                    oConnDisconnnect();
                    Kill(oConn);
                    return lcToken;
                }
            }
            catch (Exception ex)
            {
                oConnDisconnnect();
                lcErrormsg = "01~Payrequniq : " + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + "Query : " + lcQuery + Environment.NewLine + "Record String : " + lcInParameterList;
                WriteMessageLog(lcErrormsg);
                Kill(oConn);
                return lcErrormsg;
            }

            Kill(oConn);
            // Once the connection and query path complete, the reply is the bare "99" without a
            // tilde or data.
            return "99";
        }

        /// <summary>
        /// Returns the client's contracts between two dates as JSON, after OptionHistory has
        /// recorded the view and confirmed the connection.
        /// </summary>
        public string getDigitalContractsLookup(string lcFirmNumber, string lcClientCode, string lcStartDate, string lcEndDate, string lcMenuName, string lcFinancialYear, string lcBranchId, string lcDataString)
        {
            string lcToken = "", lcToken1 = "";
            DataTable dt;

            // Both dates must be dd/MM/yyyy. These parses are outside the try, so bad input throws
            // to the caller.
            DateTime ldStartDate = DateTime.ParseExact(lcStartDate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));
            DateTime ldEnddate = DateTime.ParseExact(lcEndDate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));

            string lcInParameterList = lcFirmNumber + "," + lcClientCode + "," + lcStartDate + "," + lcEndDate + "," + lcMenuName + "," + lcFinancialYear + "," + lcDataString + "," + lcBranchId + "," + lcDataString;
            WriteMessageLog("In Parameter List " + lcInParameterList);
            try
            {
                lcToken = OptionHistory(lcFirmNumber, lcClientCode, "Query Data", "View Digital Contract", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);

                if (lcToken.Substring(0, 2) == "99")
                {
                    StringBuilder lcBuilder = new StringBuilder();
                    lcBuilder.Append("Select Distinct Contract.Exchange,");
                    lcBuilder.Append("                Exgroup.Booktype,");
                    lcBuilder.Append("                Contract.Vallan,");
                    lcBuilder.Append("                Contract.Contract,");
                    lcBuilder.Append("                Contract.ContractDate as ContDate,");
                    // cSelect is the constant 'N' on every row.
                    lcBuilder.Append("                'N' as cSelect,");
                    lcBuilder.Append("                Tblproduct.Cproductdescription as ProdDesc,");
                    lcBuilder.Append("                Tblproduct.NPRODUCTCODE as ProdCd");
                    lcBuilder.Append("  From Exgroup, Contract, Tblproduct");
                    lcBuilder.Append(" where Contract.Firmnumber = '" + EscapeSqlValue(lcFirmNumber) + "' ");
                    lcBuilder.Append("   and Contract.Code = '" + EscapeSqlValue(lcClientCode) + "' ");
                    // The bounds are inclusive on both ends, and the rows are sorted by contract
                    // date.
                    lcBuilder.Append("   and Contract.Contractdate >= to_date('" + ldStartDate.ToString("dd/MMM/yyyy") + "', 'dd/mm/yyyy')");
                    lcBuilder.Append("   and Contract.Contractdate <= to_date('" + ldEnddate.ToString("dd/MMM/yyyy") + "', 'dd/mm/yyyy')");
                    lcBuilder.Append("   and Tblproduct.cFirmnumber = Contract.Firmnumber");
                    lcBuilder.Append("   and Contract.Nproductcode = Tblproduct.NPRODUCTCODE");
                    lcBuilder.Append("   and Contract.Exchange = Exgroup.Code");
                    lcBuilder.Append("   and Contract.Egroup = Exgroup.Groupcode");
                    // Contracts whose number starts with '-' are left out.
                    lcBuilder.Append("   and substr(Contract, 1, 1) <> '-'");
                    lcBuilder.Append(" Order By ContDate");
                    WriteMessageLog("Query : " + lcBuilder.ToString());
                    dt = oConn.Ld_Datatable(lcBuilder.ToString());

                    if (oConn.gcErrormessage.Substring(0, 2) == "99")
                    {
                        // An empty result is reported as "01~" rather than as an empty JSON array.
                        if (dt.Rows.Count == 0)
                        {
                            lcToken1 = "01~Contract Details Not Found";
                        }
                        else
                        {
                            lcToken1 = "99~" + DataTableToJSONWithJSONNet(dt, null);
                        }
                    }
                    else
                    {
                        lcToken1 = "01~" + oConn.gcErrormessage.Substring(2);
                        WriteMessageLog(lcToken1);
                    }
                }
                else
                {
                    // The OptionHistory message is passed on without its original status code,
                    // under an "01~" prefix.
                    lcToken1 = "01~" + lcToken.Substring(2);
                    WriteMessageLog(lcToken1);
                }

            }
            catch (Exception ex)
            {
                oConnDisconnnect();

                lcToken1 = "01~Exception in method getDigitalContractlookup, ERROR  : " + ex.Message + " Trace : " + ex.StackTrace;
                WriteMessageLog(lcToken1);
            }
            // Runs on every path, including after the catch.
            oConnDisconnnect();
            Kill(oConn);
            return lcToken1;
        }

        /// <summary>
        /// Fetches the client's email address and returns "99~" followed by it, or "01~" with a
        /// message. It is private, so the web handler cannot reach it.
        /// </summary>
        private string getEmailId(string lcFirmNumber, string lcFinancialYear, string lcBranchId, string lcClientCode, string lcDataString)
        {
            string lcToken1 = "";
            string lcToken = "";
            string EmailId = "";

            // When this status does not start with "99", neither branch below runs and the method
            // returns an empty string.
            lcToken = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);

            if (lcToken.Substring(0, 2) == "99")
            {
                DataTable dt;
                string lcQuery;
                lcQuery = "select clemaildetail.email ";
                lcQuery += "from clemaildetail ";
                lcQuery = lcQuery + "Where clemaildetail.firmnumber = '" + EscapeSqlValue(lcFirmNumber) + "' ";
                // Both sides are trimmed, so stored codes with padding still match the client
                // code.
                lcQuery = lcQuery + "and trim(clemaildetail.oowncode) = '" + EscapeSqlValue(lcClientCode.Trim()) + "'";
                dt = oConn.Ld_Datatable(lcQuery);

                if (oConn.gcErrormessage.Substring(0, 2) == "99")
                {
                    // A null table skips this branch and fails on the row access below; since
                    // there is no try here, the exception goes to the caller.
                    if (dt != null && dt.Rows.Count == 0)
                    {
                        lcToken1 = "01~Email Id Not found in Database.";
                        WriteMessageLog(lcToken1);
                    }
                    else
                    {
                        lcToken1 = "99~";
                        // Only the first row's address is used when the client has several.
                        EmailId = dt.Rows[0]["email"].ToString().Trim();
                    }
                }
                else
                {
                    lcToken1 = "01~Could not establish connection to database Data String : " + lcDataString;
                    WriteMessageLog(lcToken1);
                }
            }
            Kill(oConn);
            return lcToken1 + EmailId;
        }
    }
}
