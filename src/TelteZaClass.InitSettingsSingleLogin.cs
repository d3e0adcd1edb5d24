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
        public UserObject objUser;
        public UserObject LdUser;
        public UserObject LdDigital;        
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

        public string GetInitSettings(string lcFilePath)
        {
            WriteMessageLog("Get Init Settings Called ... 1");            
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
            System.Data.DataTable oTb = null;
            string lcOut = string.Empty;
            string lcOut1 = string.Empty;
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
                    if (Conn.ConnectToDatabase())
                    {
                        System.Text.StringBuilder lcSql;
                        System.Data.DataTable oTb1 = null;
                        string lcFileName1 = "firm.xml";
                        lcSql = new System.Text.StringBuilder();
                        lcSql.AppendLine(" select to_char(sysdate,'dd/mm/yyyy'), to_char(sysdate,'dd/mm/yyyy hh24:mi:ss') ");
                        lcSql.AppendLine(" from dual ");
                        oTb1 = Conn.GetData(lcSql.ToString());
                        lcDate = oTb1.Rows[0][0].ToString();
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
                    lcLDDataString = " ";
                }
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

                            gcMultipleDP = "N";

                            for (int _Loop = 0; _Loop <= oTb2.Rows.Count - 1; _Loop++)
                            {
                                if (oTb2.Rows[_Loop]["cmultipledp"].ToString() == "Y")
                                {
                                    gcMultipleDP = "Y";
                                    string Line;
                                    Line = "select tblcompany.ndpid, tblcompany.nfirmnumber from tblcompany order by nfirmnumber";
                                    MyDataReader = Conn.GetDataReader(Line);
                                    if (MyDataReader.HasRows)
                                    {
                                        while (MyDataReader.Read())
                                        {
                                            for (int i = 0; i <= MyDataReader.FieldCount - 1; i++)
                                            {
                                                string sep = (i == MyDataReader.FieldCount - 1) ? "" : "~";
                                                lcOut1 = lcOut1 + MyDataReader[i].ToString() + sep;
                                            }
                                            lcOut1 = lcOut1 + "*";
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
                    lcLDCDSLDataString = "Er" + ox.Message.ToString() + ox.StackTrace.ToString();
                }                
                string lcCreateLoginMob = "";
                try
                {
                    //Checking LDNSDL Connect String If not found return Message
                    if (!string.IsNullOrWhiteSpace(lcLDNSDLDataString))
                    {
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
                    lcLDNSDLDataString = "Er";
                }
            }
            catch (Exception ex)
            {
                return "01~Error : " + ex.Message.ToString() + Environment.NewLine + ex.StackTrace.ToString();
            }
            bool lcNonLd = true;
            if (lcNonLd)
            {
                var lcReadLicense = ReadLicense(oTb,lcDate);
                if (lcReadLicense.Substring(0,2) != "Ok")
                {
                    return lcReadLicense;
                }
            }
            Kill(oConn);
            lcOut = lcURL + "|" + lcLDString + "|" + lcCDSLString + "|" + lcNSDLString + "|" + lcDate + "||" + errMessage.ToString() + "|*NSDL*|" + errNSDLMessage.ToString() + "|*CDSL*|" + errCDSLMessage.ToString() + "|" + lcFirstTimeLoginPrompt + "|" + lcRakshakString + "|" + lcLdMobileVersion + "|" + lcLDContact + "|" + lcLDEmail + "|" + lcPaymentRequest + "|" + lcUseUnlockAccount + "|" + lcUseSingleLogin + "|" + lcImageFile + "|" + lcMenuNames + "|" + lcCCMDataString;
            return lcOut;
        }

        
        public string SingleLoginAccess(string lcFirmNumber, string lcUserId, string lcPassword, string lcConnectTo, string p_sql, bool isFingerPrint = false)
        {
            string lcParameters = lcFirmNumber + "," + lcUserId + "," + "*****" + "," + lcConnectTo + "," + p_sql + "," + isFingerPrint;
            WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcParameters + Environment.NewLine);
            string lcOut = "";
            string lcOut1 = "";
            string _Out3 = "";
            System.Text.StringBuilder lcSql = new System.Text.StringBuilder();
            string lcQuery = "";
            System.Data.Common.DbDataReader MyReader = null;
            try
            {
                objUser = new UserObject();
                objUser.UserName = lcLDUserName;
                objUser.Password = lcLDPassword;
                objUser.ConnectTo = lcConnectTo;
                ConnectDatabase Conn = new ConnectDatabase(objUser);
                System.Data.DataTable oTb = null;
                if (Conn.ConnectToDatabase())
                {
                    lcOut = GetUserId(lcFirmNumber, ref lcUserId, ref p_sql, Conn);
                    if (lcOut != "99")
                    {
                        return lcOut;
                    }
                    MyReader = null; lcQuery = "select count(*) from clemaildetail ";
                    lcQuery = lcQuery + "where clemaildetail.oowncode='" + EscapeSqlValue(lcUserId) + "' ";
                    lcQuery = lcQuery + "and FIRMNUMBER = '" + EscapeSqlValue(lcFirmNumber) + "'";
                    oTb = Conn.GetData(lcQuery);
                    MyReader = Conn.GetDataReader(lcQuery);
                    if (MyReader.HasRows)
                    {
                        MyReader.Read();
                        _Out3 = MyReader[0].ToString();
                        if (_Out3 == "0")
                        {
                            _Out3 = "01~Invalid User ID";
                            return _Out3;
                        }
                        if (!isFingerPrint)
                        {
                            _Out3 = CheckAccountStatus(lcUserId, lcPassword, true, lcFirmNumber);
                            if (_Out3.Substring(0, 2) == "01")
                            {
                                return _Out3;
                            }
                            else if (_Out3.Substring(0, 2) == "98")
                            {
                                lcQuery = "select tblmobilelogin.nattemptsleft from tblmobilelogin ";
                                lcQuery = lcQuery + "where tblmobilelogin.cclientcode= '" + EscapeSqlValue(lcUserId) + "' ";
                                MyReader = Conn.GetDataReader(lcQuery);

                                if (MyReader.HasRows)
                                {
                                    MyReader.Read();
                                    if (Convert.ToInt16(MyReader[0].ToString()) - 1 == 0)
                                    {
                                        lcQuery = "Update tblmobilelogin Set npasswordattempt =  - 1, CMOBILEPASSWORD ='' WHERE cclientcode = '" + EscapeSqlValue(lcUserId) + "' ";
                                        try
                                        {
                                            Conn.ExecuteQuery(lcQuery);
                                        }
                                        catch (Exception _Exc)
                                        {
                                            string lcError = "01~Exception :" + _Exc.Message.ToString() + "~" + _Exc.StackTrace.ToString();
                                            WriteMessageLog(lcError + Environment.NewLine + "Euery : " + lcQuery);
                                            return lcError;
                                        }
                                    }
                                    else if (Convert.ToInt16(MyReader[0].ToString()) - 1 < 0)
                                    {
                                        _Out3 = "01~You have reached your maximum login limit, due to security reason your account has been blocked. You can try to login tomorrow with your password. If you want to unblock your account, kindly verify your identity in Unblock my account section.";
                                        return _Out3;
                                    }
                                    lcQuery = "Update tblmobilelogin Set nattemptsleft = nattemptsleft - 1 WHERE cclientcode = '" + EscapeSqlValue(lcUserId) + "' ";
                                    try
                                    {
                                        Conn.ExecuteQuery(lcQuery);
                                        if (Convert.ToInt16(MyReader[0].ToString()) - 1 != 0)
                                        {
                                            _Out3 = "01~Invalid Password, Attempts Left " + Convert.ToString(Convert.ToInt16(MyReader[0].ToString()) - 1);
                                        }
                                        else
                                        {
                                            _Out3 = "01~You have reached your maximum login limit, due to security reason your account has been blocked. You can try to login tomorrow with your password. If you want to unblock your account, kindly verify your identity in Unblock my account section.";
                                        }
                                        return _Out3;
                                    }
                                    catch (Exception _Exc)
                                    {
                                        string lcError = "01~Exception :" + _Exc.Message.ToString() + "~" + _Exc.StackTrace.ToString();
                                        WriteMessageLog(lcError + Environment.NewLine + "Euery : " + lcQuery);
                                        return lcError;
                                    }
                                }
                            }
                            else if (_Out3.Substring(0, 2) == "99")
                            {
                                lcQuery = "Update tblmobilelogin Set NPASSWORDATTEMPT=0, nattemptsleft = 5 WHERE cclientcode = '" + EscapeSqlValue(lcUserId) + "' ";
                                try
                                {
                                    Conn.ExecuteQuery(lcQuery);
                                }
                                catch (Exception _Exc)
                                {
                                    _Out3 = "01~Message : Could Not Update New Password ... ~" + Environment.NewLine + "Exception :" + _Exc.Message.ToString() + "~" + _Exc.StackTrace.ToString();
                                    WriteMessageLog(_Out3);
                                }
                            }
                        }                       
                    }                    
                    lcQuery = "";                    
                    lcQuery = "select tblfirmcreation.cfirmname,tblfirmcreation.cfirmcode,tblsetupparameters.cfayear from tblfirmcreation,tblsetupparameters ";
                    lcQuery += "where tblfirmcreation.cuserfirmcode=tblsetupparameters.cfirmnumber ";
                    lcQuery = lcQuery + "and tblsetupparameters.cfirmnumber = '" + EscapeSqlValue(lcFirmNumber) + "'";
                    MyReader = Conn.GetDataReader(lcQuery);
                    if (MyReader.HasRows)
                    {
                        MyReader.Read();
                        _Out3 = "99" + "|" + MyReader[0].ToString().Trim() + "~" + MyReader[1].ToString().Trim() + "~" + MyReader[2].ToString().Trim() + "|";
                        WriteMessageLog("Firm Creattion String : " + _Out3);
                    }                    
                    lcQuery = "";                    
                    lcQuery = "select ldfibs.ctermcode ";
                    lcQuery += "from ldfibs ";
                    lcQuery = lcQuery + "where ldfibs.oowncode = '" + EscapeSqlValue(lcUserId) + "' ";
                    lcQuery = lcQuery + "and ldfibs.firmnumber = '" + EscapeSqlValue(lcFirmNumber) + "' ";
                    MyReader = Conn.GetDataReader(lcQuery);
                    if (MyReader.HasRows)
                    {
                        MyReader.Read();
                        string lcTermCode = string.Empty;
                        _Out3 = _Out3 + MyReader[0].ToString().Trim() + "~" + lcUserId + "|";
                    }
                    MyReader = null;
                }
                else
                {
                    _Out3 = "01~Could not Connect to LD Database";
                }
            }
            catch (Exception ex)
            {
                lcOut1 = "01~Error : " + ex.Message.ToString() + " Trace : " + ex.StackTrace.ToString();
                WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Exception Message : " + ex.Message.ToString() + Environment.NewLine + "Exception Trace : " + ex.StackTrace.ToString());
                return lcOut1;
            }            
                lcOut1 = LD_LoginCheck(p_sql);
                if (lcOut1.Substring(0, 2) == "01")
                {
                    return lcOut1;
                }                
                //CDSL COdeing START FOR NEW PROCESS
                System.Text.StringBuilder sql; 
                string lcFirmNumber1 = "";
                string lcCdslOut = "";
                string lcFirmDPID1 = "";
                string lcClientBOIDs = "";
                string lcMultipleDP = "";
                System.Data.DataTable lcTb = new System.Data.DataTable();
                System.Data.DataTable lcTb1 = new System.Data.DataTable();                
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
                            lcQuery = "";                            
                            lcQuery = "select tblclmast.nfirmnumber,tblclmast.cclientboid, tblclmast.cclientname ";
                            lcQuery += "from tblclmast ";
                            lcQuery += "where tblclmast.cclientstatus ='A' ";
                            lcQuery = lcQuery + "and tblclmast.cldclientcode = '" + EscapeSqlValue(lcUserId) + "'";

                            lcTb1 = Conn.GetData(lcQuery.ToString());
                            for (int _Loop = 0; _Loop < lcTb1.Rows.Count; _Loop++)
                            {
                                string sep1 = (_Loop == lcTb1.Rows.Count - 1) ? "" : "*";
                                lcClientBOIDs = lcClientBOIDs + lcTb1.Rows[_Loop][1].ToString() + sep1; //Gets Client BO ID of logged in user
                            }
                            sql = new System.Text.StringBuilder();
                            sql.AppendFormat("select tempfirm.nfirmnumber, tblcompany.ndpid, tblcompany.ccompanyname, tempfirm.cmultipledp ");
                            sql.AppendFormat("from tblcompany, ");
                            sql.AppendFormat("(select min(nfirmnumber) as nfirmnumber, nvl(min(cmultipledp), 'N') as cmultipledp ");
                            sql.AppendFormat("from tblparameter t ");
                            sql.AppendFormat("where nvl(t.cmultipledp, 'N') = ");
                            sql.AppendFormat("(select max(nvl(m.cmultipledp, 'N')) as cmultipledp from tblparameter m)) tempfirm ");
                            sql.AppendFormat("where tblcompany.nfirmnumber = tempfirm.nfirmnumber ");
                            lcTb = Conn.GetData(sql.ToString());
                            lcTb.TableName = "CdslFirmdetail";
                            for (int _Loop = 0; _Loop < lcTb.Rows.Count; _Loop++)
                            {
                                lcFirmNumber1 = "";
                                for (int i = 0; i <= lcTb.Columns.Count - 1; i++)
                                {
                                    string sep = (i == lcTb.Columns.Count - 1) ? "" : "~";
                                    lcFirmNumber1 = lcFirmNumber1 + lcTb.Rows[_Loop][i].ToString() + sep;

                                }
                                string sep1 = (_Loop == lcTb.Rows.Count - 1) ? "" : "|";
                                lcCdslOut = lcCdslOut + lcFirmNumber1 + "~" + lcClientBOIDs + "~" + lcMultipleDP + sep1;
                            }                            
                        }
                        else
                        {
                            lcFirmDPID1 = "Message : Could not connect to DPCDSL DatabaseCDSL Connect String : " + lcLDCDSLDataString;
                            WriteMessageLog(lcFirmDPID1);
                        }
                    }
                    else
                    {
                        lcFirmDPID1 = "Message : CDSL Connect String is missing ";
                        WriteMessageLog(lcFirmDPID1);
                    }
                }
                catch (Exception ox)
                {
                    lcFirmDPID1 = "01~Method : SingleLoginAccess " + Environment.NewLine + "Message : " + ox.Message.ToString() + Environment.NewLine + "Error Trace : " + ox.StackTrace.ToString();
                    WriteMessageLog(lcFirmDPID1);
                }
                //CDSL CODING END                
                //NSDL CODING STARTED
                string lcNsdlRow = "";
                string lcNsdlMessage = "";
                string lcFirmClientBOID = "";
                string lcFirmClientName = "";
                string _OutNsdl = "";
                int _Client_Status = 1;
                System.Data.DataTable lcTb2 = new System.Data.DataTable();
                System.Data.DataTable lcTb3 = new System.Data.DataTable();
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
                            lcQuery = "";
                            lcQuery = "select tblclmast.nfirmnumber,tblclmast.cclientboid, tblclmast.cclientname ";
                            lcQuery += "from tblclmast ";
                            lcQuery += "where tblclmast.cclientstatus ='01' ";
                            lcQuery = lcQuery + "and tblclmast.cldclientcode = '" + EscapeSqlValue(lcUserId) + "'";
                            MyReader = Conn.GetDataReader(lcQuery);
                            if (MyReader.HasRows)
                            {
                                MyReader.Read();
                                _Client_Status = Convert.ToInt16(MyReader[0].ToString().Trim());
                                lcFirmClientBOID = MyReader[1].ToString().Trim();
                                lcFirmClientName = MyReader[2].ToString().Trim();
                            }
                            System.Text.StringBuilder sql_mssql = new System.Text.StringBuilder();
                            sql_mssql.AppendFormat("select tblcompany.nfirmnumber, tblcompany.cdpid, tblcompany.ccompanyname  ");
                            sql_mssql.AppendFormat("from tblcompany ");
                            lcTb2 = Conn.GetData(sql_mssql.ToString());
                            lcTb2.TableName = "nsdlFirmdetail";
                            for (int _Loop = 0; _Loop < lcTb2.Rows.Count; _Loop++)
                            {
                                lcNsdlRow = "";
                                for (int i = 0; i <= lcTb2.Columns.Count - 1; i++)
                                {
                                    string sep = (i == lcTb2.Columns.Count - 1) ? "" : "~";
                                    lcNsdlRow = lcNsdlRow + lcTb2.Rows[_Loop][i].ToString() + sep;

                                }
                                string sep1 = (_Loop == lcTb2.Rows.Count - 1) ? "" : "|";
                                _OutNsdl = _OutNsdl + lcNsdlRow + "~" + lcFirmClientBOID + "~" + lcFirmClientName + sep1;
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
                    lcNsdlMessage = "01~Method : SingleLoginAccess " + Environment.NewLine + "Message : " + ox.Message.ToString() + Environment.NewLine + "Error Trace : " + ox.StackTrace.ToString();
                    WriteMessageLog(lcNsdlMessage);
                }
                //NSDL CODING ENDED                
                Kill(oConn);
                lcOut = _Out3 + lcOut1 + "|*CDSL*|" + lcCdslOut + "|*NSDL*|" + _OutNsdl;
                return lcOut;            
        }

        private string GetUserId(string lcFirmNumber, ref string lcUserId, ref string p_sql, ConnectDatabase Conn)
        {
            var _ParamString = lcFirmNumber + "," + lcUserId + "," + p_sql;
            WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + _ParamString + Environment.NewLine); 
            string lcOut = "";
            string lcQuery = "";
            System.Data.Common.DbDataReader MyReader = null;
            lcQuery = "";
            lcQuery = "select ldfibs.oowncode ";
            lcQuery += "from ldfibs ";
            lcQuery = lcQuery + "where trim(ldfibs.ctermcode) = '" + EscapeSqlValue(lcUserId) + "' ";
            lcQuery = lcQuery + "and trim(ldfibs.firmnumber) = '" + EscapeSqlValue(lcFirmNumber) + "' ";
            MyReader = Conn.GetDataReader(lcQuery);
            if (MyReader.HasRows)
            {
                MyReader.Read();
                lcUserId = MyReader[0].ToString().Trim();
                if (p_sql != "")
                {
                    string[] lcArr1 = p_sql.Split('|');
                    p_sql = lcArr1[0] + "|" + lcUserId + "|" + lcArr1[2] + "|" + lcArr1[3] + "|" + lcArr1[4] + "|" + lcArr1[5];
                }
            }
            else
            {

                lcQuery = "";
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
            Kill(oConn);
            return "99";
        }
    }
}
