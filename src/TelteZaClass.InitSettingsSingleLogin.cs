/*
 * Prepares a mobile client's start-up data and checks its logins against up to three back-end
 * databases, each described by a connect string and credential fields held on the class.
 * GetInitSettings creates working folders and probes each configured database in turn. It captures
 * firm details as XML, checks a license and joins everything into one pipe-delimited reply.
 * SingleLoginAccess resolves the user through GetUserId and checks the password and attempt
 * counters on the first database. It then gathers the user's account identifiers from the other
 * two databases. Replies that start with "01~" report an error, and GetUserId signals success with
 * "99".
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Ionic.Zip;
using System.Net.Mail;
using System.Net.Mime;
using System.Web.UI.WebControls;

namespace TelteZa
{
    public partial class TelteZaClass
    {
        /// <summary>
        /// Replaced before every connection in both public methods, so after a call it holds the
        /// credentials of the last database tried, not the first.
        /// </summary>
        public UserObject objUser;
        /// <summary>
        /// Set only by GetInitSettings, and only when the first connect string is non-blank; it
        /// keeps pointing at that first user object after objUser is replaced.
        /// </summary>
        public UserObject LdUser;
        public UserObject LdDigital;        
        /// <summary>
        /// Returns "OK" when the data file exists in the bin folder under the application base
        /// directory, otherwise an "01~" message; the file is only checked for existence, never
        /// opened.
        /// </summary>
        public string CheckSingleLogin()
        {
            string lcFDbPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\bin\\LdMobileLogin.mdb";
            string lcFConnStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + lcFDbPath + ";";
            if (!File.Exists(lcFDbPath))
            {
                return "01~App Data File Missing ...";
            }
            return "OK";
        }

        /// <summary>
        /// lcFilePath is the folder that must contain firm.xml, which is read only when the first
        /// database connects. The reply is either an early "01~" error, the license result when it
        /// does not start with "Ok", or the full pipe-joined settings string.
        /// </summary>
        public string GetInitSettings(string lcFilePath)
        {
            WriteMessageLog("Get Init Settings Called ... 1");            
            // Each of the four working folders is created only when absent;
            // Directory.CreateDirectory would also succeed on an existing folder, so the Exists
            // check just skips a call.
            if (System.IO.Directory.Exists(System.AppDomain.CurrentDomain.BaseDirectory + @"\Download") == false)
            {
                System.IO.Directory.CreateDirectory(System.AppDomain.CurrentDomain.BaseDirectory + @"\Download");
            }

            //LD Contract Note Directory Existence Checking...
            if (System.IO.Directory.Exists(System.AppDomain.CurrentDomain.BaseDirectory + @"\Contract") == false)
            {
                System.IO.Directory.CreateDirectory(System.AppDomain.CurrentDomain.BaseDirectory + @"\Contract");
            }

            //Report Directory Existence Checking...
            if (System.IO.Directory.Exists(System.AppDomain.CurrentDomain.BaseDirectory + @"\pdfReports") == false)
            {
                System.IO.Directory.CreateDirectory(System.AppDomain.CurrentDomain.BaseDirectory + @"\pdfReports");
            }

            //DPM Form 10 Directory Existence Checking...
            if (System.IO.Directory.Exists(System.AppDomain.CurrentDomain.BaseDirectory + @"\Form10DB") == false)
            {
                System.IO.Directory.CreateDirectory(System.AppDomain.CurrentDomain.BaseDirectory + @"\Form10DB");
            }

            
            // Each of these stays empty unless the connect string, user and password are all
            // non-blank, then becomes "connect~user~password", for example "DS1~u1~p1", and is
            // copied into the reply as is.
            string lcLDString = "";
            string lcCDSLString = "";
            string lcNSDLString = "";
            if (!string.IsNullOrWhiteSpace(lcLDDataString) && !string.IsNullOrWhiteSpace(lcLDUserName) && !string.IsNullOrWhiteSpace(lcLDPassword))
            {
                lcLDString = lcLDDataString + "~" + lcLDUserName + "~" + lcLDPassword;
            }
            if (!string.IsNullOrWhiteSpace(lcLDCDSLDataString) && !string.IsNullOrWhiteSpace(lcLdCDSLUserName) && !string.IsNullOrWhiteSpace(lcLdCDSLPassword))
            {
                lcCDSLString = lcLDCDSLDataString + "~" + lcLdCDSLUserName + "~" + lcLdCDSLPassword;
            }
            if (!string.IsNullOrWhiteSpace(lcLDNSDLDataString) && !string.IsNullOrWhiteSpace(lcLdNSDLUserName) && !string.IsNullOrWhiteSpace(lcLdNSDLPassword))
            {
                lcNSDLString = lcLDNSDLDataString + "~" + lcLdNSDLUserName + "~" + lcLdNSDLPassword;                
            }
            // Stays null unless the first database connects, and ReadLicense receives it either
            // way.
            System.Data.DataTable oTb = null;
            string lcDpFirmList = string.Empty;
            // Despite the names, these writers receive each database's firm-detail XML on success
            // or a "Could not connect" line on failure, and all three are embedded in the reply.
            System.IO.StringWriter errMessage = new System.IO.StringWriter();
            System.IO.StringWriter errCDSLMessage = new System.IO.StringWriter();
            System.IO.StringWriter errNSDLMessage = new System.IO.StringWriter();
            System.IO.StringWriter sess_Info = new System.IO.StringWriter();
            System.Data.Common.DbDataReader MyDataReader = null;
            WriteMessageLog("Get Init Settings Called ... 2");
            //Checking LD Connect String If not found return Message
            try
            {
                if (!string.IsNullOrWhiteSpace(lcLDDataString))
                {
                    objUser = new UserObject();
                    objUser.UserName = lcLDUserName;
                    objUser.Password = lcLDPassword;
                    objUser.ConnectTo = lcLDDataString;
                    ConnectDatabase Conn = new ConnectDatabase(objUser);
                    LdUser = objUser;
                    // A failed connection only writes a message; processing still moves on to the
                    // next database rather than returning.
                    if (Conn.ConnectToDatabase())
                    {
                        System.Text.StringBuilder lcSql;
                        System.Data.DataTable oTb1 = null;
                        string lcFileName1 = "firm.xml";
                        lcSql = new System.Text.StringBuilder();
                        // Returns the database's current date twice, as dd/mm/yyyy and with the
                        // time; only the first column is kept in lcDate, which feeds ReadLicense
                        // and the reply. If this block does not run, lcDate keeps whatever value
                        // it already held.
                        lcSql.AppendLine(" select to_char(sysdate,'dd/mm/yyyy'), to_char(sysdate,'dd/mm/yyyy hh24:mi:ss') ");
                        lcSql.AppendLine(" from dual ");
                        oTb1 = Conn.GetData(lcSql.ToString());
                        lcDate = oTb1.Rows[0][0].ToString();
                        // DataTable.ReadXml cannot infer a schema, so the columns and table name
                        // are declared first; the row elements in firm.xml must be named
                        // firmdetail to load into this table.
                        oTb = new System.Data.DataTable();
                        oTb.Columns.Add("firm_code");
                        oTb.Columns.Add("data_drive");
                        oTb.Columns.Add("directry");
                        oTb.Columns.Add("fayear");
                        oTb.Columns.Add("connection");                        
                        oTb.Columns.Add("datasourcename");
                        oTb.Columns.Add("firm_name");
                        oTb.Columns.Add("lwanenabled");
                        oTb.Columns.Add("cservicename");
                        oTb.TableName = "firmdetail";
                        oTb.ReadXml(lcFilePath + @"\" + lcFileName1);
                        // The true argument writes the schema together with the data, so the reply
                        // carries a self-describing table.
                        oTb.WriteXml(errMessage, true);
                    }
                    else
                    {
                        errMessage.WriteLine("Could not connect to LD Database");
                        WriteMessageLog("Could not connect to LD DatabaseLD Connect String : " + lcLDDataString);
                    }
                }
                else
                {
                    // A single space still counts as blank for IsNullOrWhiteSpace, so later checks
                    // treat the first database as not configured.
                    lcLDDataString = " ";
                }
                // Exceptions from the second and third databases are caught by their own handlers,
                // so one failing source does not stop the other or the license check.
                try
                {
                    //Checking LDCDSL Connect String If not found return Message
                    if (!string.IsNullOrWhiteSpace(lcLDCDSLDataString))
                    {                        
                        objUser = new UserObject();
                        objUser.UserName = lcLdCDSLUserName;
                        objUser.Password = lcLdCDSLPassword;
                        objUser.ConnectTo = lcLDCDSLDataString;
                        ConnectDatabase Conn = new ConnectDatabase(objUser);
                        if (Conn.ConnectToDatabase())
                        {
                            System.Text.StringBuilder oSb = new System.Text.StringBuilder();
                            System.Data.DataTable oTb2 = new System.Data.DataTable();
                            // The subquery keeps the smallest firm number among parameter rows
                            // whose flag equals the highest flag value. Because 'Y' sorts after
                            // 'N', any 'Y' row wins. For example, rows (1,N), (2,Y) and (3,Y) give
                            // firm 2 with flag Y. The outer query pairs that firm with every setup
                            // year, newest first.
                            oSb.AppendFormat("select tempfirm.nfirmnumber, tblcompany.ndpid, tblcompany.ccompanyname, tempfirm.cmultipledp, tblsetup.cfinancialyear ");
                            oSb.AppendFormat("from tblcompany, tblsetup, ");
                            oSb.AppendFormat("(select min(nfirmnumber) as nfirmnumber, nvl(min(cmultipledp),'N') as cmultipledp ");
                            oSb.AppendFormat("from tblparameter t ");
                            oSb.AppendFormat("where nvl(t.cmultipledp,'N') = ");
                            oSb.AppendFormat("(select max(nvl(m.cmultipledp, 'N')) as cmultipledp from tblparameter m)) tempfirm ");
                            oSb.AppendFormat("where tblcompany.nfirmnumber = tempfirm.nfirmnumber ");
                            oSb.AppendFormat("and tblcompany.nfirmnumber = tblsetup.nfirmnumber ");
                            oSb.AppendFormat("order by tblsetup.cfinancialyear desc ");
                            oTb2 = Conn.GetData(oSb.ToString());
                            oTb2.TableName = "CdslFirmdetail";
                            oTb2.WriteXml(errCDSLMessage, true);

                            // Reset on every call and set to "Y" only when the selected firm's
                            // flag is Y.
                            gcMultipleDP = "N";

                            // All rows come from the same selected firm, so they share one flag;
                            // the break makes the company list build once at most.
                            for (int lnRow = 0; lnRow <= oTb2.Rows.Count - 1; lnRow++)
                            {
                                if (oTb2.Rows[lnRow]["cmultipledp"].ToString() == "Y")
                                {
                                    gcMultipleDP = "Y";
                                    string lcQuery;
                                    lcQuery = "select tblcompany.ndpid, tblcompany.nfirmnumber from tblcompany order by nfirmnumber";
                                    // Every company is appended as "dpid~firm*", for example
                                    // "12~1*34~2*", with a trailing asterisk after the last row
                                    // too.
                                    MyDataReader = Conn.GetDataReader(lcQuery);
                                    if (MyDataReader.HasRows)
                                    {
                                        while (MyDataReader.Read())
                                        {
                                            for (int i = 0; i <= MyDataReader.FieldCount - 1; i++)
                                            {
                                                string sep = (i == MyDataReader.FieldCount - 1) ? "" : "~";
                                                lcDpFirmList = lcDpFirmList + MyDataReader[i].ToString() + sep;
                                            }
                                            lcDpFirmList = lcDpFirmList + "*";
                                        }
                                    }
                                    break;
                                }
                            }
                            
                        }
                        else
                        {
                            errCDSLMessage.WriteLine("Could not connect to LDCDSL Database");
                            WriteMessageLog("Could not connect to DPCDSL DatabaseCDSL Connect String : " + lcLDCDSLDataString);
                        }
                    }
                    else
                    {
                        lcLDCDSLDataString = "";
                    }
                }
                catch (Exception ox)
                {
                    // The class field is overwritten with "Er" plus the message and trace.
                    // SingleLoginAccess then sees a non-blank value and tries to connect with this
                    // text.
                    lcLDCDSLDataString = "Er" + ox.Message + ox.StackTrace;
                }                
                // Filled by reference from the Login call and only written to the log.
                string lcCreateLoginMob = "";
                try
                {
                    //Checking LDNSDL Connect String If not found return Message
                    if (!string.IsNullOrWhiteSpace(lcLDNSDLDataString))
                    {
                        // Login runs before the connection is opened, and its result does not
                        // decide whether the connection is attempted.
                        ldNSDLDLL.Class.Utility.APC_Login _ObjNSDLLogin = new ldNSDLDLL.Class.Utility.APC_Login();
                        _ObjNSDLLogin.Login(lcLdNSDLUserName, lcLdNSDLPassword, lcLDNSDLDataString, "ASPClient", 2, ref lcCreateLoginMob);
                        WriteMessageLog("NSDL Login : " + lcCreateLoginMob);
                        objUser = new UserObject();
                        objUser.UserName = lcLdNSDLUserName;
                        objUser.Password = lcLdNSDLPassword;
                        objUser.ConnectTo = lcLDNSDLDataString;
                        ConnectDatabase Conn = new ConnectDatabase(objUser);
                        if (Conn.ConnectToDatabase())
                        {

                            System.Text.StringBuilder oSb = new System.Text.StringBuilder();
                            System.Data.DataTable oTb2 = new System.Data.DataTable();
                            // Lists every company and financial year pair, newest year first, and
                            // all of it goes into the NSDL part of the reply as XML.
                            oSb.AppendFormat(" select tblcompany.ccompanyname,tblsetup.cfinancialyear,tblcompany.cdpid,tblcompany.nfirmnumber ");
                            oSb.AppendFormat(" from tblcompany,tblsetup where ");
                            oSb.AppendFormat(" tblcompany.nfirmnumber = tblsetup.nfirmnumber ");
                            oSb.AppendFormat(" order by tblsetup.cfinancialyear desc ");
                            oTb2 = Conn.GetData(oSb.ToString());
                            oTb2.TableName = "NsdlFirmdetail";
                            oTb2.WriteXml(errNSDLMessage, true);
                        }
                        else
                        {
                            errNSDLMessage.WriteLine("Could not connect to LDNSDL Database");
                            WriteMessageLog("Could not connect to DPNSDL DatabaseNSDL Connect String : " + lcLDNSDLDataString);
                        }
                    }
                    else
                    {
                        lcLDNSDLDataString = "";
                    }
                }
                catch (Exception)
                {
                    // The exception detail is dropped and only "Er" remains, which later blank
                    // checks treat as a configured connect string.
                    lcLDNSDLDataString = "Er";
                }
            }
            catch (Exception ex)
            {
                // Only exceptions from the first database block reach this point, and they end the
                // call before the license check and Kill.
                return "01~Error : " + ex.Message + Environment.NewLine + ex.StackTrace;
            }
            // lcNonLd is always true, so the license check always runs.
            bool lcNonLd = true;
            if (lcNonLd)
            {
                var lcReadLicense = ReadLicense(oTb,lcDate);
                // The comparison is case-sensitive and needs at least two characters; any reply
                // not starting with "Ok" becomes the whole result.
                if (lcReadLicense.Substring(0,2) != "Ok")
                {
                    return lcReadLicense;
                }
            }
            // Acts on the class field oConn, not on the local connections opened above.
            Kill(oConn);
            // Fields are split by "|" and must be read by position. An empty field follows the
            // date, and the NSDL section, marked "*NSDL*", comes before the CDSL one, the reverse
            // of the order in which they were probed.
            return lcURL + "|" + lcLDString + "|" + lcCDSLString + "|" + lcNSDLString + "|" + lcDate + "||" + errMessage.ToString() + "|*NSDL*|" + errNSDLMessage.ToString() + "|*CDSL*|" + errCDSLMessage.ToString() + "|" + lcFirstTimeLoginPrompt + "|" + lcRakshakString + "|" + lcLdMobileVersion + "|" + lcLDContact + "|" + lcLDEmail + "|" + lcPaymentRequest + "|" + lcUseUnlockAccount + "|" + lcUseSingleLogin + "|" + lcImageFile + "|" + lcMenuNames + "|" + lcCCMDataString;
        }

        
        /// <summary>
        /// Returns an "01~" message on any failure. On success it returns the firm line, the
        /// term-code line and the LD_LoginCheck result, followed by the "|*CDSL*|" and "|*NSDL*|"
        /// sections. isFingerPrint skips the password check and attempt counting.
        /// </summary>
        public string SingleLoginAccess(string lcFirmNumber, string lcUserId, string lcPassword, string lcConnectTo, string p_sql, bool isFingerPrint = false)
        {
            // The password is replaced by asterisks before the parameters are logged.
            string lcParameters = lcFirmNumber + "," + lcUserId + "," + "*****" + "," + lcConnectTo + "," + p_sql + "," + isFingerPrint;
            WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcParameters + Environment.NewLine);
            string lcOut = "";
            string lcLoginCheck = "";
            string lcLdOut = "";
            System.Text.StringBuilder lcSql = new System.Text.StringBuilder();
            string lcQuery = "";
            System.Data.Common.DbDataReader MyReader = null;
            try
            {
                // The user and password come from the class fields, but the connect string comes
                // from the argument.
                objUser = new UserObject();
                objUser.UserName = lcLDUserName;
                objUser.Password = lcLDPassword;
                objUser.ConnectTo = lcConnectTo;
                ConnectDatabase Conn = new ConnectDatabase(objUser);
                System.Data.DataTable oTb = null;
                if (Conn.ConnectToDatabase())
                {
                    // GetUserId may rewrite lcUserId from a term code to an own code and patch
                    // p_sql to match; every later query uses the rewritten value. Any result other
                    // than "99" is already an error reply.
                    lcOut = GetUserId(lcFirmNumber, ref lcUserId, ref p_sql, Conn);
                    if (lcOut != "99")
                    {
                        return lcOut;
                    }
                    // oTb and the reader both run the same count query, and only the reader's
                    // value is used to decide.
                    MyReader = null; lcQuery = "select count(*) from clemaildetail ";
                    lcQuery = lcQuery + "where clemaildetail.oowncode='" + EscapeSqlValue(lcUserId) + "' ";
                    lcQuery = lcQuery + "and FIRMNUMBER = '" + EscapeSqlValue(lcFirmNumber) + "'";
                    oTb = Conn.GetData(lcQuery);
                    MyReader = Conn.GetDataReader(lcQuery);
                    if (MyReader.HasRows)
                    {
                        MyReader.Read();
                        lcLdOut = MyReader[0].ToString();
                        if (lcLdOut == "0")
                        {
                            lcLdOut = "01~Invalid User ID";
                            return lcLdOut;
                        }
                        if (!isFingerPrint)
                        {
                            // An "01" prefix is returned as is, "98" is handled as a wrong
                            // password and "99" as success. Any other prefix falls through with no
                            // change to the counters.
                            lcLdOut = CheckAccountStatus(lcUserId, lcPassword, true, lcFirmNumber);
                            if (lcLdOut.Substring(0, 2) == "01")
                            {
                                return lcLdOut;
                            }
                            else if (lcLdOut.Substring(0, 2) == "98")
                            {
                                lcQuery = "select tblmobilelogin.nattemptsleft from tblmobilelogin ";
                                lcQuery = lcQuery + "where tblmobilelogin.cclientcode= '" + EscapeSqlValue(lcUserId) + "' ";
                                MyReader = Conn.GetDataReader(lcQuery);

                                // If the user has no row in this table, no counter changes and
                                // execution carries on to the firm lookup below.
                                if (MyReader.HasRows)
                                {
                                    MyReader.Read();
                                    // Worked cases: 3 left gives a decrement to 2 and "Attempts
                                    // Left 2"; 1 left clears the mobile password, sets the attempt
                                    // marker to -1, decrements to 0 and returns the blocked
                                    // message; 0 left returns the blocked message with no update.
                                    if (Convert.ToInt16(MyReader[0].ToString()) - 1 == 0)
                                    {
                                        lcQuery = "Update tblmobilelogin Set npasswordattempt =  - 1, CMOBILEPASSWORD ='' WHERE cclientcode = '" + EscapeSqlValue(lcUserId) + "' ";
                                        try
                                        {
                                            Conn.ExecuteQuery(lcQuery);
                                        }
                                        catch (Exception ex)
                                        {
                                            string lcError = "01~Exception :" + ex.Message + "~" + ex.StackTrace;
                                            WriteMessageLog(lcError + Environment.NewLine + "Euery : " + lcQuery);
                                            return lcError;
                                        }
                                    }
                                    else if (Convert.ToInt16(MyReader[0].ToString()) - 1 < 0)
                                    {
                                        lcLdOut = "01~You have reached your maximum login limit, due to security reason your account has been blocked. You can try to login tomorrow with your password. If you want to unblock your account, kindly verify your identity in Unblock my account section.";
                                        return lcLdOut;
                                    }
                                    // This decrement also runs after the zero-attempts update
                                    // above, so it applies on every wrong password except when
                                    // attempts were already at zero.
                                    lcQuery = "Update tblmobilelogin Set nattemptsleft = nattemptsleft - 1 WHERE cclientcode = '" + EscapeSqlValue(lcUserId) + "' ";
                                    try
                                    {
                                        Conn.ExecuteQuery(lcQuery);
                                        // MyReader still holds the value read before the update,
                                        // so the count shown is that value minus one.
                                        if (Convert.ToInt16(MyReader[0].ToString()) - 1 != 0)
                                        {
                                            lcLdOut = "01~Invalid Password, Attempts Left " + Convert.ToString(Convert.ToInt16(MyReader[0].ToString()) - 1);
                                        }
                                        else
                                        {
                                            lcLdOut = "01~You have reached your maximum login limit, due to security reason your account has been blocked. You can try to login tomorrow with your password. If you want to unblock your account, kindly verify your identity in Unblock my account section.";
                                        }
                                        return lcLdOut;
                                    }
                                    catch (Exception ex)
                                    {
                                        string lcError = "01~Exception :" + ex.Message + "~" + ex.StackTrace;
                                        WriteMessageLog(lcError + Environment.NewLine + "Euery : " + lcQuery);
                                        return lcError;
                                    }
                                }
                            }
                            else if (lcLdOut.Substring(0, 2) == "99")
                            {
                                // A correct password resets the counters to zero used and five
                                // left. If the update fails, the message is only logged, and
                                // lcLdOut is overwritten below when a firm row exists.
                                lcQuery = "Update tblmobilelogin Set NPASSWORDATTEMPT=0, nattemptsleft = 5 WHERE cclientcode = '" + EscapeSqlValue(lcUserId) + "' ";
                                try
                                {
                                    Conn.ExecuteQuery(lcQuery);
                                }
                                catch (Exception ex)
                                {
                                    lcLdOut = "01~Message : Could Not Update New Password ... ~" + Environment.NewLine + "Exception :" + ex.Message + "~" + ex.StackTrace;
                                    WriteMessageLog(lcLdOut);
                                }
                            }
                        }                       
                    }                    
                    // Builds "99|name~code~year|", for example "99|Acme~AC~2023|", from the firm
                    // matching lcFirmNumber; with no match, lcLdOut keeps its earlier value.
                    lcQuery = "select tblfirmcreation.cfirmname,tblfirmcreation.cfirmcode,tblsetupparameters.cfayear from tblfirmcreation,tblsetupparameters ";
                    lcQuery += "where tblfirmcreation.cuserfirmcode=tblsetupparameters.cfirmnumber ";
                    lcQuery = lcQuery + "and tblsetupparameters.cfirmnumber = '" + EscapeSqlValue(lcFirmNumber) + "'";
                    MyReader = Conn.GetDataReader(lcQuery);
                    if (MyReader.HasRows)
                    {
                        MyReader.Read();
                        lcLdOut = "99" + "|" + MyReader[0].ToString().Trim() + "~" + MyReader[1].ToString().Trim() + "~" + MyReader[2].ToString().Trim() + "|";
                        WriteMessageLog("Firm Creattion String : " + lcLdOut);
                    }                    
                    // Appends "termcode~userid|" for the resolved user, giving for example
                    // "99|Acme~AC~2023|T01~U123|".
                    lcQuery = "select ldfibs.ctermcode ";
                    lcQuery += "from ldfibs ";
                    lcQuery = lcQuery + "where ldfibs.oowncode = '" + EscapeSqlValue(lcUserId) + "' ";
                    lcQuery = lcQuery + "and ldfibs.firmnumber = '" + EscapeSqlValue(lcFirmNumber) + "' ";
                    MyReader = Conn.GetDataReader(lcQuery);
                    if (MyReader.HasRows)
                    {
                        MyReader.Read();
                        string lcTermCode = string.Empty;
                        lcLdOut = lcLdOut + MyReader[0].ToString().Trim() + "~" + lcUserId + "|";
                    }
                    MyReader = null;
                }
                else
                {
                    // On connection failure the method does not return; it goes on to
                    // LD_LoginCheck, and this message starts the final reply.
                    lcLdOut = "01~Could not Connect to LD Database";
                }
            }
            catch (Exception ex)
            {
                lcLoginCheck = "01~Error : " + ex.Message + " Trace : " + ex.StackTrace;
                WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Exception Message : " + ex.Message + Environment.NewLine + "Exception Trace : " + ex.StackTrace);
                return lcLoginCheck;
            }            
                // Receives p_sql as possibly rewritten by GetUserId, and an "01" prefix ends the
                // call here.
                lcLoginCheck = LD_LoginCheck(p_sql);
                if (lcLoginCheck.Substring(0, 2) == "01")
                {
                    return lcLoginCheck;
                }                
                //CDSL COdeing START FOR NEW PROCESS
                System.Text.StringBuilder sql; 
                string lcCdslRow = "";
                string lcCdslOut = "";
                string lcCdslMessage = "";
                string lcClientBOIDs = "";
                // Never assigned below, so the last field of each CDSL row is empty.
                string lcMultipleDP = "";
                System.Data.DataTable dtCdslFirm = new System.Data.DataTable();
                System.Data.DataTable dtCdslClient = new System.Data.DataTable();                
                try
                {
                    //Checking LDCDSL Connect String If not found return Message
                    if (!string.IsNullOrWhiteSpace(lcLDCDSLDataString))
                    {                        
                        objUser = new UserObject();
                        objUser.UserName = lcLdCDSLUserName;
                        objUser.Password = lcLdCDSLPassword;
                        objUser.ConnectTo = lcLDCDSLDataString;
                        ConnectDatabase Conn = new ConnectDatabase(objUser);
                        if (Conn.ConnectToDatabase())
                        {
                            lcQuery = "select tblclmast.nfirmnumber,tblclmast.cclientboid, tblclmast.cclientname ";
                            lcQuery += "from tblclmast ";
                            lcQuery += "where tblclmast.cclientstatus ='A' ";
                            lcQuery = lcQuery + "and tblclmast.cldclientcode = '" + EscapeSqlValue(lcUserId) + "'";

                            dtCdslClient = Conn.GetData(lcQuery);
                            // All active accounts of the user are joined with "*", for example
                            // "BO1*BO2", with no separator after the last one.
                            for (int lnRow = 0; lnRow < dtCdslClient.Rows.Count; lnRow++)
                            {
                                string sep1 = (lnRow == dtCdslClient.Rows.Count - 1) ? "" : "*";
                                lcClientBOIDs = lcClientBOIDs + dtCdslClient.Rows[lnRow][1].ToString() + sep1; //Gets Client BO ID of logged in user
                            }
                            sql = new System.Text.StringBuilder();
                            // Selects firms the same way as in GetInitSettings but without the
                            // setup join, so there is one row per matching company.
                            sql.AppendFormat("select tempfirm.nfirmnumber, tblcompany.ndpid, tblcompany.ccompanyname, tempfirm.cmultipledp ");
                            sql.AppendFormat("from tblcompany, ");
                            sql.AppendFormat("(select min(nfirmnumber) as nfirmnumber, nvl(min(cmultipledp), 'N') as cmultipledp ");
                            sql.AppendFormat("from tblparameter t ");
                            sql.AppendFormat("where nvl(t.cmultipledp, 'N') = ");
                            sql.AppendFormat("(select max(nvl(m.cmultipledp, 'N')) as cmultipledp from tblparameter m)) tempfirm ");
                            sql.AppendFormat("where tblcompany.nfirmnumber = tempfirm.nfirmnumber ");
                            dtCdslFirm = Conn.GetData(sql.ToString());
                            dtCdslFirm.TableName = "CdslFirmdetail";
                            for (int lnRow = 0; lnRow < dtCdslFirm.Rows.Count; lnRow++)
                            {
                                lcCdslRow = "";
                                for (int i = 0; i <= dtCdslFirm.Columns.Count - 1; i++)
                                {
                                    string sep = (i == dtCdslFirm.Columns.Count - 1) ? "" : "~";
                                    lcCdslRow = lcCdslRow + dtCdslFirm.Rows[lnRow][i].ToString() + sep;

                                }
                                string sep1 = (lnRow == dtCdslFirm.Rows.Count - 1) ? "" : "|";
                                // Each row becomes "firm~dpid~name~flag~BOIDs~" and rows are
                                // joined with "|", for example "2~12~Acme~Y~BO1*BO2~".
                                lcCdslOut = lcCdslOut + lcCdslRow + "~" + lcClientBOIDs + "~" + lcMultipleDP + sep1;
                            }                            
                        }
                        else
                        {
                            // CDSL messages here and in the handler below go only to the log, and
                            // the reply then carries an empty CDSL section.
                            lcCdslMessage = "Message : Could not connect to DPCDSL DatabaseCDSL Connect String : " + lcLDCDSLDataString;
                            WriteMessageLog(lcCdslMessage);
                        }
                    }
                    else
                    {
                        lcCdslMessage = "Message : CDSL Connect String is missing ";
                        WriteMessageLog(lcCdslMessage);
                    }
                }
                catch (Exception ox)
                {
                    lcCdslMessage = "01~Method : SingleLoginAccess " + Environment.NewLine + "Message : " + ox.Message + Environment.NewLine + "Error Trace : " + ox.StackTrace;
                    WriteMessageLog(lcCdslMessage);
                }
                //CDSL CODING END                
                //NSDL CODING STARTED
                string lcNsdlRow = "";
                string lcNsdlMessage = "";
                string lcFirmClientBOID = "";
                string lcFirmClientName = "";
                string lcNsdlOut = "";
                // Convert.ToInt16 below throws on non-numeric text or values above 32767, and the
                // handler at the end of this block catches it.
                int lnClientFirmNumber = 1;
                System.Data.DataTable dtNsdlFirm = new System.Data.DataTable();
                //Checking LDNSDL Connect String If not found return Message
                try
                {
                    if (!string.IsNullOrWhiteSpace(lcLDNSDLDataString))
                    {                       
                        objUser = new UserObject();
                        objUser.UserName = lcLdNSDLUserName;
                        objUser.Password = lcLdNSDLPassword;
                        objUser.ConnectTo = lcLDNSDLDataString;
                        ConnectDatabase Conn = new ConnectDatabase(objUser);

                        if (Conn.ConnectToDatabase())
                        {
                            lcQuery = "select tblclmast.nfirmnumber,tblclmast.cclientboid, tblclmast.cclientname ";
                            lcQuery += "from tblclmast ";
                            // Unlike the CDSL lookup, this one uses status '01' and reads only the
                            // first matching row, so a single account and name is kept.
                            lcQuery += "where tblclmast.cclientstatus ='01' ";
                            lcQuery = lcQuery + "and tblclmast.cldclientcode = '" + EscapeSqlValue(lcUserId) + "'";
                            MyReader = Conn.GetDataReader(lcQuery);
                            if (MyReader.HasRows)
                            {
                                MyReader.Read();
                                lnClientFirmNumber = Convert.ToInt16(MyReader[0].ToString().Trim());
                                lcFirmClientBOID = MyReader[1].ToString().Trim();
                                lcFirmClientName = MyReader[2].ToString().Trim();
                            }
                            System.Text.StringBuilder sql_mssql = new System.Text.StringBuilder();
                            // Every company row gets the same account and name appended, for
                            // example "1~IN30~Acme~BOID~Name|2~IN31~Beta~BOID~Name".
                            sql_mssql.AppendFormat("select tblcompany.nfirmnumber, tblcompany.cdpid, tblcompany.ccompanyname  ");
                            sql_mssql.AppendFormat("from tblcompany ");
                            dtNsdlFirm = Conn.GetData(sql_mssql.ToString());
                            dtNsdlFirm.TableName = "nsdlFirmdetail";
                            for (int lnRow = 0; lnRow < dtNsdlFirm.Rows.Count; lnRow++)
                            {
                                lcNsdlRow = "";
                                for (int i = 0; i <= dtNsdlFirm.Columns.Count - 1; i++)
                                {
                                    string sep = (i == dtNsdlFirm.Columns.Count - 1) ? "" : "~";
                                    lcNsdlRow = lcNsdlRow + dtNsdlFirm.Rows[lnRow][i].ToString() + sep;

                                }
                                string sep1 = (lnRow == dtNsdlFirm.Rows.Count - 1) ? "" : "|";
                                lcNsdlOut = lcNsdlOut + lcNsdlRow + "~" + lcFirmClientBOID + "~" + lcFirmClientName + sep1;
                            }
                        }
                        else
                        {
                            lcNsdlMessage = "Message : Could not connect to DPNSDL DatabaseNSDL Connect String : " + lcLDNSDLDataString;
                            WriteMessageLog(lcNsdlMessage);
                        }
                    }
                    else
                    {
                        lcNsdlMessage = "Message : NSDL Connect String is missing ";
                        WriteMessageLog(lcNsdlMessage);
                    }
                }
                catch (Exception ox)
                {
                    lcNsdlMessage = "01~Method : SingleLoginAccess " + Environment.NewLine + "Message : " + ox.Message + Environment.NewLine + "Error Trace : " + ox.StackTrace;
                    WriteMessageLog(lcNsdlMessage);
                }
                //NSDL CODING ENDED                
                Kill(oConn);
                // lcLdOut already ends with "|", so the LD_LoginCheck result follows directly, and
                // each section stays empty when its database was skipped or failed.
                lcOut = lcLdOut + lcLoginCheck + "|*CDSL*|" + lcCdslOut + "|*NSDL*|" + lcNsdlOut;
                return lcOut;            
        }

        /// <summary>
        /// Tries the given id first as a term code and then as an own code. It returns "99" when
        /// either lookup finds a row, otherwise an "01~" message. lcUserId and p_sql are changed
        /// only when the term-code lookup succeeds.
        /// </summary>
        private string GetUserId(string lcFirmNumber, ref string lcUserId, ref string p_sql, ConnectDatabase Conn)
        {
            var _ParamString = lcFirmNumber + "," + lcUserId + "," + p_sql;
            WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + _ParamString + Environment.NewLine); 
            string lcOut = "";
            string lcQuery = "";
            System.Data.Common.DbDataReader MyReader = null;
            lcQuery = "select ldfibs.oowncode ";
            lcQuery += "from ldfibs ";
            // Both sides of this comparison are trimmed, so padded term codes still match, and the
            // first matching own code replaces lcUserId.
            lcQuery = lcQuery + "where trim(ldfibs.ctermcode) = '" + EscapeSqlValue(lcUserId) + "' ";
            lcQuery = lcQuery + "and trim(ldfibs.firmnumber) = '" + EscapeSqlValue(lcFirmNumber) + "' ";
            MyReader = Conn.GetDataReader(lcQuery);
            if (MyReader.HasRows)
            {
                MyReader.Read();
                lcUserId = MyReader[0].ToString().Trim();
                if (p_sql != "")
                {
                    // p_sql must have at least six "|" parts, or indexing throws into the caller's
                    // handler. Part 1 is swapped for the resolved id and parts after the sixth are
                    // dropped, so "a|T01|c|d|e|f" becomes "a|U123|c|d|e|f".
                    string[] lcLoginParts = p_sql.Split('|');
                    p_sql = lcLoginParts[0] + "|" + lcUserId + "|" + lcLoginParts[2] + "|" + lcLoginParts[3] + "|" + lcLoginParts[4] + "|" + lcLoginParts[5];
                }
            }
            else
            {

                // Fallback that treats the input as an own code without trimming; it only checks
                // that a row exists and leaves lcUserId unchanged.
                lcQuery = "select ldfibs.ctermcode ";
                lcQuery += "from ldfibs ";
                lcQuery = lcQuery + "where ldfibs.oowncode = '" + EscapeSqlValue(lcUserId) + "' ";
                lcQuery = lcQuery + "and ldfibs.firmnumber = '" + EscapeSqlValue(lcFirmNumber) + "' ";
                MyReader = Conn.GetDataReader(lcQuery);
                if (!MyReader.HasRows)
                {
                    lcOut = "01~Message : Invalid User ID ";
                    WriteMessageLog(lcOut + Environment.NewLine + "Euery : " + lcQuery);
                    return lcOut;
                }
            }
            // Called only on the success path and acts on oConn, while the Conn passed in stays
            // open for the caller's further queries.
            Kill(oConn);
            return "99";
        }
    }
}
