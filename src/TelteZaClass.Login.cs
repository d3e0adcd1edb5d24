/*
 * Verifies mobile login requests against one of three back-office databases and builds a delimited
 * reply string. Its first two characters give the status: 99 for success and 01 for failure on
 * most paths. CheckAccess picks the database from the software code and runs string-built SQL
 * through ConnectDatabase readers. For LD users it hands the pipe-separated login string to
 * LD_LoginCheck, which works through the shared oConn field via Initconnection and Ld_Datatable
 * and calls SetPassword on a first login. The objUser and oConn fields are shared by these
 * methods, so each overwrites objUser and most paths pass oConn to Kill before returning.
 * ReadLicense checks a license file line by line, and the two static helpers escape LIKE patterns
 * and mask the password segment before logging.
 */
using System;
using Model;
using LdCDSLDAL;
using System.Data;
using System.Text;
using clientlevel;
using System.Reflection;
using System.IO;
using Newtonsoft.Json;
using System.Linq;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;

namespace TelteZa
{
    public partial class TelteZaClass
    {
        /// <summary>
        /// CCMM Method for User Verification
        /// </summary>
        public string CheckAccess(
            string lcSoftware, string lcUserId, string lcPassword, string lcConnectTo,
            short lnFirmNumber, long lnDpid, string lcFirmNumber, string p_SQL, bool isFingerPrint, short lnNumberOfAttempts = 0)
        {
            // Checks the user against the LD, NSDL or CDSL database chosen by lcSoftware and
            // returns one reply string; on the LD path the result of LD_LoginCheck and lcFolder
            // are appended. The order of the software tests matters: LD must match exactly, then
            // any value containing NSDL, then any containing CDSL. A code containing both NSDL and
            // CDSL therefore takes the NSDL path.
            string lcReturn = "";
            System.Text.StringBuilder loSb = new StringBuilder();
            string lcQuery = "";
            string lcLoginCheck = "";
            string lcAshorePrefix = "";
            // p_SQL is pipe-separated: index 0 is the firm number, 1 the client code, 2 the
            // password, 3 the connect target and 4 the year value. A null p_SQL throws here,
            // before the try block, so the caller receives the exception; too few segments throws
            // later inside the try and becomes an 01~Error reply.
            string[] lcLoginParts = p_SQL.Split('|');
            string lcFolder = "";
            System.Data.Common.DbDataReader loReader = null;

            // Builds the log text with the direct password replaced by asterisks and the login
            // string passed through MaskLoginPassword, so neither password is written by
            // WriteMessageLog.
            string lcParameters = lcSoftware + " " + lcUserId + " " + "****" + " " + lcConnectTo + " "
                                            + System.Convert.ToString(lnFirmNumber) + " " + System.Convert.ToString(lnDpid) + " "
                                            + lcFirmNumber + " " + MaskLoginPassword(p_SQL) + " " + System.Convert.ToString(lnNumberOfAttempts) + " "
                                            + isFingerPrint.ToString();

            WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name
                            + System.Environment.NewLine + "Parameters : " + lcParameters + System.Environment.NewLine);

            try
            {
                if (lcSoftware == "LD")
                {
                    // Replaces the shared objUser field with LD credentials; the connect target
                    // comes from the login string, whereas SetPassword uses the stored
                    // lcLDDataString.
                    objUser = new UserObject();
                    objUser.UserName = lcLDUserName;
                    objUser.Password = lcLDPassword;
                    objUser.ConnectTo = lcLoginParts[3];
                    ConnectDatabase loConnectDatabase = new ConnectDatabase(objUser);
                    DataTable loDataTable = null;
                    if (loConnectDatabase.ConnectToDatabase())
                    {

                        // First gate: counts clemaildetail rows for the user and firm, and a count
                        // of zero ends the call with 01~Invalid User ID before any password check.
                        // Values go through EscapeSqlValue because they sit inside quoted
                        // literals.
                        lcQuery = "select count(*) from clemaildetail ";
                        lcQuery = lcQuery + "where clemaildetail.oowncode='" + EscapeSqlValue(lcUserId) + "' ";
                        lcQuery = lcQuery + "and FIRMNUMBER = '" + EscapeSqlValue(lcFirmNumber) + "'";
                        WriteMessageLog("Query 1 " + lcQuery);
                        loDataTable = loConnectDatabase.GetData(lcQuery);
                        loReader = loConnectDatabase.GetDataReader(lcQuery);
                        string lcFirmPassword = string.Empty;
                        if (loReader.HasRows)
                        {
                            loReader.Read();
                            lcReturn = loReader[0].ToString();
                            if (lcReturn == "0")
                            {
                                lcReturn = "01~Invalid User ID";
                                Kill(oConn);
                                return lcReturn;
                            }
                            // Fingerprint logins skip CheckAccountStatus and the attempt counter
                            // entirely, so only the user-count check above applies to them.
                            if (!isFingerPrint)
                            {
                                // The first two characters of the CheckAccountStatus reply choose
                                // the path: 01 ends the call with its text, 98 enters the attempt
                                // counter and 99 resets the counter. Any other code falls through
                                // to the firm lookup. Substring(0, 2) throws on a reply shorter
                                // than two characters, which the outer catch turns into an
                                // 01~Error reply.
                                lcReturn = CheckAccountStatus(lcUserId, lcPassword, true, lcFirmNumber);
                                if (lcReturn.Substring(0, 2) == "01")
                                {
                                    Kill(oConn);
                                    return lcReturn;
                                }
                                else if (lcReturn.Substring(0, 2) == "98")
                                {
                                    // On a 98 code, reads the remaining attempts from
                                    // tblmobilelogin. When the client has no row there, nothing is
                                    // updated and execution continues to the firm lookup.
                                    lcQuery = "select tblmobilelogin.nattemptsleft from tblmobilelogin ";
                                    lcQuery = lcQuery + "where tblmobilelogin.cclientcode= '" + EscapeSqlValue(lcUserId) + "' ";
                                    WriteMessageLog("Query 2" + lcQuery);
                                    loReader = loConnectDatabase.GetDataReader(lcQuery);
                                    if (loReader.HasRows)
                                    {
                                        loReader.Read();
                                        // The remaining count is taken minus one. Trace: with 1
                                        // left the result is 0, so npasswordattempt is set to -1
                                        // and CMOBILEPASSWORD is cleared here. The decrement below
                                        // then brings nattemptsleft to 0, and the blocked message
                                        // is returned.
                                        if ((Convert.ToInt16(loReader[0].ToString()) - 1) == 0)
                                        {
                                            lcQuery = "Update tblmobilelogin Set npasswordattempt = " + (-1) + ", CMOBILEPASSWORD ='' WHERE cclientcode = '" + EscapeSqlValue(lcUserId) + "' ";
                                            try
                                            {
                                                loConnectDatabase.ExecuteQuery(lcQuery);
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure in either update ends the call with an
                                                // 01 reply carrying the exception text, which is
                                                // also logged with the query.
                                                lcReturn = "01~Exception :" + ex.Message + "~" + ex.StackTrace;
                                                WriteMessageLog(lcReturn + System.Environment.NewLine + "Euery : " + lcQuery);
                                                Kill(oConn);
                                                return lcReturn;
                                            }
                                        }
                                        else if ((Convert.ToInt16(loReader[0].ToString()) - 1) < 0)
                                        {
                                            lcReturn = "01~You have reached your maximum login limit, due to security reason your account has been blocked. You can try to login tomorrow with your password. If you want to unblock your account, kindly verify your identity in Unblock my account section.";
                                            Kill(oConn);
                                            return lcReturn;
                                        }
                                        // Reached for any count of 1 or more. The decrement runs
                                        // in the database, but the message below still uses the
                                        // value read before it. Trace: 3 left gives 01~Invalid
                                        // Password, Attempts Left 2.
                                        lcQuery = "Update tblmobilelogin Set nattemptsleft = nattemptsleft - 1 WHERE cclientcode = '" + EscapeSqlValue(lcUserId) + "' ";
                                        try
                                        {
                                            loConnectDatabase.ExecuteQuery(lcQuery);
                                            if ((Convert.ToInt16(loReader[0].ToString()) - 1) != 0)
                                            {
                                                lcReturn = "01~Invalid Password, Attempts Left " + Convert.ToString(Convert.ToInt16(loReader[0].ToString()) - 1);
                                            }
                                            else
                                            {
                                                lcReturn = "01~You have reached your maximum login limit, due to security reason your account has been blocked. You can try to login tomorrow with your password. If you want to unblock your account, kindly verify your identity in Unblock my account section.";
                                            }
                                            Kill(oConn);
                                            return lcReturn;
                                        }
                                        catch (Exception ex)
                                        {
                                            lcReturn = "01~Exception :" + ex.Message + "~" + ex.StackTrace;
                                            WriteMessageLog(lcReturn + System.Environment.NewLine + "Euery : " + lcQuery);
                                            Kill(oConn);
                                            return lcReturn;
                                        }
                                    }
                                }
                                else if (lcReturn.Substring(0, 2) == "99")
                                {
                                    // On a 99 code the failure counter is reset to 0 and the
                                    // remaining attempts to 5, the same starting values
                                    // SetPassword inserts for a new row.
                                    lcQuery = "Update tblmobilelogin Set NPASSWORDATTEMPT=0, nattemptsleft = 5 WHERE cclientcode = '" + EscapeSqlValue(lcUserId) + "' ";
                                    try
                                    {
                                        loConnectDatabase.ExecuteQuery(lcQuery);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed reset is logged but does not return. The firm
                                        // query below overwrites this text when it finds a row.
                                        lcReturn = "01~Message : Could Not Update New Password ... ~" + Environment.NewLine + "Exception :" + ex.Message + "~" + ex.StackTrace;
                                        WriteMessageLog(lcReturn);
                                    }
                                }
                            }
                        }
                        // Builds the success reply from the firm name, firm code and year of the
                        // matching setup row, giving the shape 99|name~code~year|prefix|. Only the
                        // first row is read.
                        lcQuery = "select tblfirmcreation.cfirmname,tblfirmcreation.cfirmcode,tblsetupparameters.cfayear from tblfirmcreation,tblsetupparameters ";
                        lcQuery += "where tblfirmcreation.cuserfirmcode=tblsetupparameters.cfirmnumber ";
                        lcQuery = lcQuery + "and tblsetupparameters.cfirmnumber = '" + EscapeSqlValue(lcFirmNumber) + "'";
                        loReader = loConnectDatabase.GetDataReader(lcQuery);
                        if (loReader.HasRows)
                        {
                            loReader.Read();
                            lcReturn = "99|" + loReader[0].ToString().Trim() +
                                        "~" + loReader[1].ToString().Trim() +
                                        "~" + loReader[2].ToString().Trim() +
                                        "|" + lcAshorePrefix +
                                        "|";
                        }
                        // Appends the terminal code for the user and firm, followed by a pipe.
                        // When no row exists the reply ends after the prefix segment.
                        lcQuery = "select ldfibs.ctermcode ";
                        lcQuery += "from ldfibs ";
                        lcQuery = lcQuery + "where ldfibs.oowncode = '" + EscapeSqlValue(lcUserId) + "' ";
                        lcQuery = lcQuery + "and ldfibs.firmnumber = '" + EscapeSqlValue(lcFirmNumber) + "' ";
                        loReader = loConnectDatabase.GetDataReader(lcQuery);
                        if (loReader.HasRows)
                        {
                            loReader.Read();
                            string tsql = string.Empty;
                            lcReturn += loReader[0].ToString().Trim() + "|";
                        }
                        loReader = null;
                    }
                    else
                    {
                        // A failed connection still falls through to LD_LoginCheck below, so its
                        // result is appended to this message.
                        lcReturn = "01~Could not Connect to LD Database";
                    }
                    loConnectDatabase = null;
                    // LD_LoginCheck works through oConn, independent of loConnectDatabase. An 01
                    // reply replaces the whole result. Any other code is appended after lcReturn
                    // at the end, for example a 99 reply after the firm and terminal segments.
                    lcLoginCheck = LD_LoginCheck(p_SQL);
                    if (lcLoginCheck.Substring(0, 2) == "01")
                    {
                        Kill(oConn);
                        return lcLoginCheck;
                    }
                }
                else if (lcSoftware.Contains("NSDL"))
                {
                    // The NSDL path uses stored NSDL credentials and connect string, and matches
                    // the user id against the client BO id for the numeric firm number.
                    objUser = new UserObject();
                    objUser.UserName = lcLdNSDLUserName;
                    objUser.Password = lcLdNSDLPassword;
                    objUser.ConnectTo = lcLDNSDLDataString;
                    ConnectDatabase loConnectDatabase = new ConnectDatabase(objUser);
                    if (loConnectDatabase.ConnectToDatabase())
                    {
                        lcQuery = "select tblclmast.cclientname ";
                        lcQuery += "from tblclmast ";
                        // lnFirmNumber is a short and is concatenated unquoted as a number.
                        lcQuery = lcQuery + "where tblclmast.nfirmnumber = " + lnFirmNumber + " ";
                        lcQuery = lcQuery + "and tblclmast.cclientboid= '" + EscapeSqlValue(lcUserId) + "' ";
                        loReader = loConnectDatabase.GetDataReader(lcQuery);
                        if (loReader.HasRows)
                        {
                            loReader.Read();
                            // An empty client name gives 01~Invalid User Id. The password check
                            // below still runs but overwrites the reply only on a mismatch, so a
                            // matching password keeps the invalid-id text.
                            if (!string.IsNullOrEmpty(loReader[0].ToString().Trim()))
                            {
                                lcReturn = "99~" + loReader[0].ToString().Trim();
                            }
                            else
                            {
                                lcReturn = "01~Invalid User Id, Access Denied";
                            }
                            // Decrypts the stored password in the database with fn_decrypt. The
                            // key is the configured key joined with the first eight characters of
                            // the BO id, and the result is trimmed and upper-cased. The comparison
                            // below is exact and untrimmed, so the supplied password must already
                            // be upper case to match.
                            lcQuery = "Select trim(upper(dpnsdl.fn_decrypt(cpassword,'" + EscapeSqlValue(lcLdNSDLPasswordKey) + "' || substr(tblclbackoffdetails.cclientboid,1,8)))) As cpassword ";
                            lcQuery += "from tblclbackoffdetails ";
                            lcQuery = lcQuery + "where tblclbackoffdetails.nfirmnumber= " + lnFirmNumber + " ";
                            lcQuery = lcQuery + "and tblclbackoffdetails.cclientboid='" + EscapeSqlValue(lcUserId) + "'";
                            loReader = loConnectDatabase.GetDataReader(lcQuery);
                            if (loReader.HasRows)
                            {
                                loReader.Read();
                                if (lcPassword != loReader[0].ToString().Trim())
                                {
                                    lcReturn = "01~Invalid Password, Access Denied";
                                }
                            }
                            else
                            {
                                // A client with a master row but no back-office row is reported as
                                // not found, replacing any name already set.
                                lcReturn = "01~User Details not Found, Access Denied";
                            }
                        }
                        else
                        {
                            lcReturn = "01~User Details not Found, Access Denied";
                        }
                        loReader = null;
                    }
                }
                else if (lcSoftware.Contains("CDSL"))
                {
                    objUser = new UserObject();
                    objUser.UserName = lcLdCDSLUserName;
                    objUser.Password = lcLdCDSLPassword;
                    objUser.ConnectTo = lcLDCDSLDataString;
                    ConnectDatabase loConnectDatabase = new ConnectDatabase(objUser);
                    // Logs the CDSL user name and connect target, with the password shown as
                    // asterisks.
                    WriteMessageLog("UserName = " + lcLdCDSLUserName + "Pasword = " + "****" + "ConnectTo = " + lcLDCDSLDataString);
                    if (loConnectDatabase.ConnectToDatabase())
                    {
                        WriteMessageLog("Database Connected ...");
                        // A Y anywhere in lcSoftware selects the multi-firm lookup. It returns one
                        // row per firm where the active client's BO id ends with lcUserId, ordered
                        // by firm number.
                        if (lcSoftware.Contains("Y"))
                        {
                            lcQuery = "with clfirm as ";
                            lcQuery += "(select distinct tblclmast.nfirmnumber,tblclmast.cclientname, tblclbackoffdetails.cpassword ";
                            lcQuery += "from tblclmast, tblclbackoffdetails ";
                            // The user id is first escaped for LIKE, so backslash, percent and
                            // underscore match literally under the backslash escape clause, and is
                            // then escaped for the quoted literal. The leading % makes this a
                            // suffix match; for example, user 1_2 becomes 1\_2 and matches only BO
                            // ids ending in 1_2.
                            lcQuery = lcQuery + "where tblclmast.cclientboid like '%" + EscapeSqlValue(EscapeLikeText(lcUserId)) + "' escape '\\' ";
                            lcQuery += "and tblclmast.cclientstatus='A' ";
                            lcQuery += "and tblclmast.nfirmnumber = tblclbackoffdetails.nfirmnumber ";
                            lcQuery += "and tblclmast.cclientboid = tblclbackoffdetails.cclientboid )";
                            lcQuery += "select tblcompany.ndpid, tblcompany.nfirmnumber, clfirm.cclientname, clfirm.cpassword ";
                            lcQuery += "from clfirm, tblcompany ";
                            lcQuery += "where clfirm.nfirmnumber = tblcompany.nfirmnumber ";
                            lcQuery += "order by nfirmnumber ";
                            WriteMessageLog("Query : " + lcQuery);
                        }
                        else
                        {
                            // Single-firm lookup: returns the client name and stored password for
                            // the exact BO id and firm number.
                            lcQuery = "select tblclmast.cclientname, tblclbackoffdetails.cpassword ";
                            lcQuery += "from tblclmast, tblclbackoffdetails ";
                            lcQuery = lcQuery + "where tblclmast.nfirmnumber = " + lnFirmNumber + " ";
                            lcQuery = lcQuery + "and tblclmast.cclientboid= '" + EscapeSqlValue(lcUserId) + "' ";
                            lcQuery += "and tblclmast.nfirmnumber = tblclbackoffdetails.nfirmnumber ";
                            lcQuery += "and tblclmast.cclientboid = tblclbackoffdetails.cclientboid ";
                        }
                        loReader = loConnectDatabase.GetDataReader(lcQuery);
                        if (loReader.HasRows)
                        {
                            if (lcSoftware.Contains("Y"))
                            {
                                // Each row contributes ndpid, firm number and client name; the
                                // password column is only compared, never copied. Trace: a row of
                                // 120, 3, ABC gives 120*3|ABC~, and a second row of 121, 7, ABC
                                // makes it 120*3|ABC~121*7|ABC~.
                                while (loReader.Read())
                                {
                                    for (int lncnt = 0; lncnt <= (loReader.FieldCount - 1); lncnt++)
                                    {
                                        if (lncnt == 3)
                                        {
                                            // A mismatch on any row resets lcReturn to the
                                            // invalid-password text, discarding rows already
                                            // added. Later rows are still appended after it.
                                            if (lcPassword.Trim() != loReader[lncnt].ToString().Trim())
                                            {
                                                lcReturn = "01~Invalid Password, Access Denied";
                                            }
                                        }
                                        // The separator depends on the column index: * after
                                        // column 0, | after column 1 and nothing after column 2.
                                        // Column 3 is skipped below.
                                        string sColumnSeparator = (lncnt == 3) ? "" : (lncnt == 0) ? "*" : (lncnt == 1) ? "|" : "";
                                        if (lncnt != 3)
                                        {
                                            lcReturn = lcReturn + loReader[lncnt].ToString() + sColumnSeparator;
                                        }
                                    }
                                    lcReturn += "~";
                                }
                                // The 99~ prefix is added only when no row failed the password
                                // test, giving 99~120*3|ABC~ for a single matching row.
                                if (!lcReturn.Contains("01~"))
                                {
                                    lcReturn = "99~" + lcReturn;
                                }
                            }
                            else
                            {
                                loReader.Read();
                                // Single-firm mode compares the untrimmed supplied password with
                                // the trimmed stored one, then requires a non-empty client name
                                // for success.
                                if (lcPassword != loReader[1].ToString().Trim())
                                {
                                    lcReturn = "01~Invalid Password, Access Denied";
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(loReader[0].ToString().Trim()))
                                    {
                                        lcReturn = "99~" + loReader[0].ToString().Trim();
                                    }
                                    else
                                    {
                                        lcReturn = "01~Invalid User Id, Access Denied";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No matching row, in either mode, gives the not-found reply.
                            lcReturn = "01~User Details not Found, Access Denied";
                        }
                        WriteMessageLog("String : " + lcReturn);
                        loReader = null;
                    }
                }
                else
                {
                    // A software code matching none of LD, NSDL or CDSL returns a bare No
                    // Connection string with no status prefix.
                    Kill(oConn);
                    return "No Connection";
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any branch, including short status strings or missing login
                // segments, become an 01~Error reply and fall through to the common return below.
                lcReturn = "01~Error : " + ex.Message + " Trace : " + ex.StackTrace;
            }
            Kill(oConn);
            // lcLoginCheck is set only on the LD path, so the other paths return lcReturn alone.
            return (lcReturn + lcLoginCheck + lcFolder);
        }


        /// <summary>
        /// LD Method for User Verification
        /// </summary>
        public string LD_LoginCheck(string p_SQL)
        {
            // Verifies an LD login from the pipe-separated string and builds the welcome reply. It
            // holds the status code, then segments for login history, account text, head-office
            // address, year dates and birth date. All queries run through oConn, whose
            // gcErrormessage carries the status of the last Ld_Datatable call, so each result is
            // checked through that field rather than the returned table.
            string lcReturn = null;
            string lcReturnString = null;
            string lcProcstring = "01~";
            // Masked copy of the login string, used in every error message so the password segment
            // is not written to the log.
            string lcLogWhenError = MaskLoginPassword(p_SQL);
            string lcLastlogin = "";
            DataTable loDataTable = new DataTable();
            string lcFirmAddress = "";
            lcReturn = "01~Invalid Username and Password";
            try
            {
                string[] lcSplitString = p_SQL.Split('|');
                // Opens the oConn connection for firm index 0, year index 4 and connect target
                // index 3; only a reply starting with 99 continues.
                lcReturn = Initconnection(lcSplitString[0], lcSplitString[4], "", lcSplitString[3]);
                if (lcReturn.Substring(0, 2) == "99")
                {
                    string lcSql;
                    // Fetches the account text: the trimmed prefix and account, joined with tildes
                    // to the terminal code and branch code, for example Mr 1001~T1~B1. The (+)
                    // marks make the clemaildetail join optional, while the acname join is
                    // required.
                    lcSql = "select trim(initcap(acname.prefix)) || ' ' || trim(ldfibs.Fibsacct)||'~'||trim(ldfibs.ctermcode)||'~'||trim(ldfibs.brcode) from ldfibs ldfibs,clemaildetail clemaildetail, accountaddressdetail acname where ldfibs.firmnumber='" + EscapeSqlValue(lcSplitString[0]) + "' ";
                    lcSql = lcSql + "and ldfibs.oowncode='" + EscapeSqlValue(lcSplitString[1]) + "' ";
                    lcSql += "and ldfibs.oowncode=clemaildetail.oowncode (+) and ldfibs.firmnumber=clemaildetail.firmnumber (+) ";
                    lcSql += "and ldfibs.oowncode=acname.oowncode and ldfibs.firmnumber=acname.firmnumber ";
                    lcSql = lcSql + "and ldfibs.firmnumber = '" + EscapeSqlValue(lcSplitString[0]) + "'";
                    loDataTable = oConn.Ld_Datatable(lcSql);
                    lcReturn = oConn.gcErrormessage;
                    if (lcReturn.Substring(0, 2) == "99")
                    {
                        if (loDataTable != null)
                        {
                            if (loDataTable.Rows.Count > 0)
                            {
                                lcReturnString = loDataTable.Rows[0][0].ToString();
                                // The first four characters of the year segment are parsed as a
                                // number, and values below 2012 skip login history and first-login
                                // handling. A segment shorter than four characters or non-numeric
                                // throws into the catch below.
                                if (Convert.ToInt32(lcSplitString[4].Substring(0, 4)) < 2012)
                                {
                                    lcProcstring = "|" + lcReturnString + "|";
                                }
                                else
                                {
                                    // Reads the last login time, formatted day-month-year with a
                                    // 12-hour clock, and the cLastlogin flag for the client. The
                                    // birth-date check later compares parts of the first five
                                    // characters of this text.
                                    lcSql = "Select to_char(tblmobilelogin.dLogindate,'DD-MM-YYYY HH:MI:SSPM'), tblmobilelogin.cLastlogin from tblmobilelogin where ";
                                    lcSql = lcSql + "trim(tblmobilelogin.cclientcode)='" + EscapeSqlValue(lcSplitString[1].Trim()) + "' ";
                                    loDataTable = oConn.Ld_Datatable(lcSql);
                                    lcReturn = oConn.gcErrormessage;
                                    if (lcReturn.Substring(0, 2) == "99")
                                    {
                                        if (loDataTable != null)
                                        {
                                            if (loDataTable.Rows.Count > 0)
                                            {
                                                lcLastlogin = loDataTable.Rows[0][0].ToString();
                                                // A flag of N means the row exists but the client
                                                // has not logged in yet, so the reply says first
                                                // login and the flag is set to Y with the current
                                                // time. Otherwise the previous time is reported and
                                                // only the time is updated.
                                                if (loDataTable.Rows[0][1].ToString() == "N")
                                                {
                                                    lcProcstring = "This is Your First Login|" + lcReturnString + "|";
                                                    lcSql = "Update tblmobilelogin set cLastlogin = 'Y', dLogindate=sysdate where trim(cclientcode)='" + EscapeSqlValue(lcSplitString[1]) + "'";
                                                    loDataTable = oConn.Ld_Datatable(lcSql);
                                                }
                                                else
                                                {
                                                    lcProcstring = "Last Login as on : " + loDataTable.Rows[0][0].ToString() + "|" + lcReturnString + "|";
                                                    lcSql = "Update tblmobilelogin set dLogindate=sysdate where trim(cclientcode)='" + EscapeSqlValue(lcSplitString[1].Trim()) + "'";
                                                    loDataTable = oConn.Ld_Datatable(lcSql);
                                                }
                                            }
                                            else
                                            {
                                                // With no tblmobilelogin row, SetPassword checks the
                                                // supplied password against clemaildetail and
                                                // inserts the row. Its 01 reply ends the call, and
                                                // any other reply becomes the start of lcProcstring.
                                                lcProcstring = SetPassword(lcSplitString[0], lcSplitString[1].Trim(), lcSplitString[2].Trim(), lcReturnString);
                                                if (lcProcstring.Substring(0, 2) == "01")
                                                {
                                                    Kill(oConn);
                                                    return lcProcstring;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A null table is handled the same way as an empty
                                            // one.
                                            lcProcstring = SetPassword(lcSplitString[0], lcSplitString[1].Trim(), lcSplitString[2].Trim(), lcReturnString);
                                            if (lcProcstring.Substring(0, 2) == "01")
                                            {
                                                Kill(oConn);
                                                return lcProcstring;
                                            }
                                        }
                                    }
                                }
                                // Re-runs Initconnection and takes its status as lcReturn, which
                                // gates the address, setup-date and birth-date steps below. On the
                                // first-login path SetPassword has already passed oConn to Kill
                                // before this point.
                                lcReturn = Initconnection(lcSplitString[0], lcSplitString[4], "", lcSplitString[3]);
                                WriteMessageLog("LD Login Check Query Result init : " + oConn.gcErrormessage + " = " + lcReturn);
                                lcSql = "select trim(cAddress1)||'~'||trim(cAddress2)||'~'||trim(cAddress3)||'~'||trim(cTelephonenumber)||'~'||trim(cFaxnumber)||'~'||trim(cEmailid)||'~'||trim(cRegaddress1)||'~'||trim(cRegaddress2)||'~'||trim(cRegaddress3)||'~'||trim(cTechTelNumber)||'~'||trim(cTechEmailid)||'~'||trim(cCusttelNumber)||'~'||trim(cCustemailid)||'~'||trim(cComplianceofficer)||'~'||trim(cComplianceemailid)||'~'||trim(cCompliancecontact) as STR1 from tblfirmcreation where trim(Cuserfirmcode)='" + EscapeSqlValue(lcSplitString[0].Trim()) + "'";
                                loDataTable = oConn.Ld_Datatable(lcSql);
                                if (lcReturn.Substring(0, 2) == "99" && loDataTable != null)
                                {
                                    lcFirmAddress = loDataTable.Rows[0][0].ToString().Replace(",,", "");
                                }
                                else
                                {
                                    WriteMessageLog("LD Login Check Query Result Error 3 : " + oConn.gcErrormessage.ToString());
                                }


                                lcSql = "select trim(Address1)||'~'||trim(Address2)||'~'||trim(Address3)||'~'||trim(Tel1) as STR1 from branch where firmnumber='" + EscapeSqlValue(lcSplitString[0]) + "' and Branchcode='" + EscapeSqlValue(lcReturnString.Split('~').GetValue(2).ToString()) + "'";


                                loDataTable = oConn.Ld_Datatable(lcSql);
                                if (lcReturn.Substring(0, 2) == "99" && loDataTable != null && loDataTable.Rows.Count > 0)
                                {
                                    lcFirmAddress = lcFirmAddress + "~" + loDataTable.Rows[0][0].ToString().Replace(",,", "");
                                }
                                // Appends the head-office branch address: parts are trimmed,
                                // joined by two spaces and a comma, and any ,, is removed. If the
                                // branch row is missing, nothing is added.
                                lcSql = "select trim(ADDRESS1)||'  ,'||trim(ADDRESS2)||'  ,'||trim(ADDRESS3) from branch where firmnumber='" + EscapeSqlValue(lcSplitString[0]) + "' and Branchcode='H.O.'";
                                loDataTable = oConn.Ld_Datatable(lcSql);
                                if (lcReturn.Substring(0, 2) == "99")
                                {
                                    if (loDataTable != null && loDataTable.Rows.Count > 0)
                                    {
                                        lcProcstring = lcProcstring + loDataTable.Rows[0][0].ToString().Replace(",,", "");
                                    }
                                }

                                // Closes the address segment even when no address was found, so
                                // the setup dates always start a new pipe segment.
                                lcProcstring = lcProcstring + "|";

                                // Appends six dates for the year and firm, each as dd/MM/yyyy
                                // joined with tildes, read from the first row of the result.
                                lcSql = "Select to_char(dldstartdate,'dd/MM/yyyy')||'~'||to_char(dldenddate,'dd/MM/yyyy')||'~'||to_char(dfinancialstartdate,'dd/MM/yyyy')||'~'||to_char(dfinancialenddate,'dd/MM/yyyy')||'~'||to_char(dglobalstartdate,'dd/MM/yyyy')||'~'||to_char(dglobalenddate,'dd/MM/yyyy') ";
                                lcSql += "from tblSetupparameters where  cfayear='" + EscapeSqlValue(lcSplitString[4]) + "' and  cFirmnumber='" + EscapeSqlValue(lcSplitString[0]) + "'";
                                loDataTable = oConn.Ld_Datatable(lcSql);
                                if (lcReturn.Substring(0, 2) == "99")
                                {
                                    if (loDataTable != null)
                                    {
                                        lcProcstring = lcProcstring + loDataTable.Rows[0][0].ToString();
                                    }
                                }
                            }
                            else
                            {
                                // No account row exists for the client and firm, so both the
                                // status and the text report invalid credentials. Because lcReturn
                                // starts with 01, the birth-date step adds nothing and the reply
                                // is 01~Invalid Username and Password 1.
                                lcReturn = "01~Invalid Username and Password 1";
                                lcProcstring = "Invalid Username and Password 1";
                            }

                            // Reads the client's birth date as dd/MM/yyyy and appends it after a
                            // tilde. An empty result still adds the tilde, so the field count
                            // stays fixed.
                            lcSql = "Select to_char(TBLCLIENTUCCDETAIL.DDATEOFBIRTH,'dd/MM/yyyy') from TBLCLIENTUCCDETAIL where TBLCLIENTUCCDETAIL.CFIRMNUMBER = '" + EscapeSqlValue(lcSplitString[0]) + "' and TBLCLIENTUCCDETAIL.CCLIENTCODE = '" + EscapeSqlValue(lcSplitString[1].Trim()) + "'";

                            try
                            {
                                loDataTable = oConn.Ld_Datatable(lcSql);
                                if (lcReturn.Substring(0, 2) == "99")
                                {
                                    if (loDataTable != null)
                                    {
                                        if (loDataTable.Rows.Count == 0)
                                        {
                                            lcProcstring = lcProcstring + "~";
                                        }
                                        else
                                        {
                                            lcProcstring = lcProcstring + "~" + loDataTable.Rows[0][0].ToString();
                                            // Both strings put the day in positions 0-1 and the
                                            // month in 3-4, since one is dd/MM/yyyy and the other
                                            // DD-MM-YYYY. When day and month match, OptionHistory
                                            // is called with a Date Of Birth Details entry.
                                            // lcLastlogin is empty when no history row was read,
                                            // so the length check skips the test.
                                            if (!string.IsNullOrEmpty(loDataTable.Rows[0][0].ToString()) && lcLastlogin.Length >= 5)
                                            {
                                                if (loDataTable.Rows[0][0].ToString().Substring(0, 2) == lcLastlogin.Substring(0, 2)
                                                    && loDataTable.Rows[0][0].ToString().Substring(3, 2) == lcLastlogin.Substring(3, 2))
                                                {
                                                    OptionHistory(lcSplitString[0], lcSplitString[1], "Query Data",
                                                                "Date Of Birth Details", "0", "5", "", lcSplitString[3], lcSplitString[4], "");
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // A failure here replaces the whole reply with an 01 exception
                                // text.
                                lcProcstring = "01~Method Check Access , Exception in selecting DOB : ~" + Environment.NewLine + "Exception : " + ex.Message + "~" + ex.StackTrace;
                                WriteMessageLog(lcProcstring);
                                Kill(oConn);
                                return lcProcstring;
                            }
                        }
                        else
                        {
                            // A null account table gives status 03 rather than 01. CheckAccess
                            // does not treat this as a failure and appends 03~Invalid Username and
                            // Password 2 to its own reply.
                            lcReturn = "03~Invalid Username and Password 2";
                            lcProcstring = "Invalid Username and Password 2";
                            WriteMessageLog("2" + lcProcstring);
                        }
                    }
                    else
                    {
                        loDataTable = null;
                        // Reformats the status of the failed query by inserting a tilde after the
                        // two-character code, then adds the method name and masked parameters.
                        // Trace: a status 01abc becomes 01~abc~ followed by those lines.
                        lcReturn = lcReturn.Substring(0, 2) + "~" + lcReturn.Substring(2) + "~" + Environment.NewLine + "Internal Method Ld_DataTable : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcLogWhenError + Environment.NewLine;
                        WriteMessageLog(lcReturn);
                        Kill(oConn);
                        return lcReturn;
                    }
                }
                else
                {
                    loDataTable = null;
                    lcReturn = lcReturn.Substring(0, 2) + "~" + lcReturn.Substring(2) + "~" + Environment.NewLine + "Internal Method Initconnection : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcLogWhenError + Environment.NewLine;
                    WriteMessageLog(lcReturn);
                    Kill(oConn);
                    return lcReturn;
                }
                Kill(oConn);
                // Keeps the first three characters of the status, normally 99~, and appends the
                // built segments. lcReturn here is the status of the second Initconnection, not of
                // the account query.
                return (lcReturn.Substring(0, 3) + lcProcstring);
            }
            catch (Exception ex)
            {
                lcReturn = "01~Exception Raised~Method : " + MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Parameters : " + lcLogWhenError
                            + Environment.NewLine + "Message : " + ex.Message + Environment.NewLine + "Trace : " + ex.StackTrace + Environment.NewLine;
                WriteMessageLog(lcReturn);
                Kill(oConn);
                return lcReturn;
            }
        }

        /// <summary>
        /// Method to Set password for first time login for LD Users
        /// </summary>
        private string SetPassword(string lcFirmNumber, string lcClientCode, string lcPassword, string lcClName)
        {
            // Handles a first LD login by checking the supplied password against the client-level
            // password in clemaildetail. On a match it inserts a tblmobilelogin row with 5
            // attempts left, no failed attempts, last-login flag Y and the current time, storing
            // that same password as CMOBILEPASSWORD. The read uses its own ConnectDatabase with
            // the stored LD connect string, while the insert goes through oConn.Ld_Datatable.
            string lcFirmPassword = "";
            string lcReturn = "";
            DbDataReader loReader = null;
            string lcQuery = "select clemaildetail.cclientlevelpassword from clemaildetail ";
            lcQuery = lcQuery + "where clemaildetail.oowncode='" + EscapeSqlValue(lcClientCode) + "' ";
            lcQuery = lcQuery + "and FIRMNUMBER = '" + EscapeSqlValue(lcFirmNumber) + "'";
            objUser = new UserObject();
            objUser.UserName = lcLDUserName;
            objUser.Password = lcLDPassword;
            objUser.ConnectTo = lcLDDataString;
            ConnectDatabase loConnectDatabase = new ConnectDatabase(objUser);
            if (loConnectDatabase.ConnectToDatabase())
            {
                loReader = loConnectDatabase.GetDataReader(lcQuery);
                if (loReader.HasRows)
                {
                    loReader.Read();
                    lcFirmPassword = loReader[0].ToString();
                }
                // Both sides are trimmed before comparing. When clemaildetail has no row, the
                // stored value is left unchanged from its initial value.
                if (lcFirmPassword.Trim() != lcPassword.Trim())
                {
                    lcReturn = "01~Invalid Password";
                }
                else
                {
                    // This reply has no status prefix, so LD_LoginCheck's 01 test passes it
                    // through and it becomes the start of the login segments.
                    lcReturn = "This is Your First Login|" + lcClName + "|";
                    string lcInserttblmobilelogin = "Insert into tblmobilelogin (cclientcode,dLogindate,cLastlogin,nattemptsleft,npasswordattempt,CMOBILEPASSWORD) values";
                    lcInserttblmobilelogin = lcInserttblmobilelogin + "('" + EscapeSqlValue(lcClientCode) + "',sysdate,'Y',5,0,'" + EscapeSqlValue(lcFirmPassword) + "')";
                    DataTable loDataTable = new DataTable();
                    loDataTable = oConn.Ld_Datatable(lcInserttblmobilelogin);
                }
            }
            else
            {
                // The connection-failure text also lacks the 01 prefix, so LD_LoginCheck continues
                // with it as the login segment.
                lcReturn = "Could not Connecto to LD Database";
            }
            // oConn is passed to Kill even though this method's own read used loConnectDatabase.
            Kill(oConn);
            return lcReturn;
        }

        /// <summary>
        /// Method to Verify LD License 
        /// </summary>
        public string ReadLicense(DataTable loDataTable, string lcTodaysDate)
        {
            // Checks the LdMobile.Lic file in the application base directory by passing each line,
            // with the supplied table and date, to LDMobilePolicy.Apex_Decrypt. Each line
            // overwrites the previous result, so the reply is that of the last line, and an empty
            // file returns null. Failures are marked by a leading Er with no tilde, unlike the
            // login replies.
            LDMobilePolicy loLdMobilePolicy = new LDMobilePolicy();
            string lcReturn = null;
            StreamReader objReader = null;
            string lcLicenseFile = "";
            string lcLine = "";
            // The file path is built by joining BaseDirectory and the file name with a backslash
            // separator.
            lcLicenseFile = AppDomain.CurrentDomain.BaseDirectory + "\\LdMobile.Lic";
            try
            {
                if (File.Exists(lcLicenseFile))
                {
                    objReader = new StreamReader(lcLicenseFile);
                    while (true)
                    {
                        lcLine = objReader.ReadLine();
                        if (lcLine == null)
                        {
                            break;
                        }
                        else
                        {
                            lcReturn = loLdMobilePolicy.Apex_Decrypt(lcLine, loDataTable, lcTodaysDate);
                        }
                    }
                    objReader.Close();
                    objReader = null;
                    return lcReturn;
                }
                else
                {
                    lcReturn = "ErLicense Not Found";
                    return lcReturn;
                }
            }
            catch (Exception oneX)
            {
                // Any exception while reading or checking gives Er plus the message, which is
                // returned below.
                lcReturn = "ErCan not Validate License" + oneX.Message.ToString();
            }

            return lcReturn;
        }

        /// <summary>
        /// Escapes a value for a LIKE pattern that uses backslash as the escape character. The
        /// backslash is doubled first, so the escapes added for percent and underscore are not
        /// doubled again. Trace: a_b%c becomes a\_b\%c and a\b becomes a\\b; null is returned as
        /// null.
        /// </summary>
        private static string EscapeLikeText(string lcValue)
        {
            return lcValue == null ? null : lcValue.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }

        /// <summary>
        /// Returns the login string with its third pipe segment, the password, replaced by four
        /// asterisks. Trace: F|C|pw|DB|Y becomes F|C|****|DB|Y. A string with two or fewer segments
        /// is rejoined unchanged, and null or empty input is returned as it is.
        /// </summary>
        private static string MaskLoginPassword(string lcLoginString)
        {
            if (string.IsNullOrEmpty(lcLoginString))
            {
                return lcLoginString;
            }
            string[] lcParts = lcLoginString.Split('|');
            if (lcParts.Length > 2)
            {
                lcParts[2] = "****";
            }
            return string.Join("|", lcParts);
        }
    }
}
