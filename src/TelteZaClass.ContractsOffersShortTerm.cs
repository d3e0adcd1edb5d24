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
        public string viewDigitalContracts(string lcFirmNumber, string lcClientCode, string lcContractDate, string lcTerminalCode, string lcBranchId
            , string lcFinancialYear, string lcDataString, string lcSelctedList, string lcMenuName)
        {
            string lcDigitalUserName = ConfigurationManager.AppSettings["DigitalUserName"];
            string lcDigitalPassword = ConfigurationManager.AppSettings["DigitalPassword"];
            string lcDigitalConnectionString = ConfigurationManager.AppSettings["DigitalConnectionString"];
            string[] tempConStr = lcDigitalConnectionString.Split('|');
            string lcReturn = "", ldTempPath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract");
            string lcOraConnStr = "", lcFilePath = "", lcFileName = "", lcFileName1 = "", lcFileName2 = "", lcErrorMsg = "", lcParam = "", lcTempConName = "";
            DataTable ldt = null;
            string[] lcAngle = lcSelctedList.Split('|');
            string[] lcTmp;
            string lcOptionAccessResponse = "", lcTemp = "";
            bool ldError = true;
            int lnI;
            lcParam = lcFirmNumber + "," + lcClientCode + "," + lcContractDate + "," + lcTerminalCode + "," + lcBranchId + ","
                    + lcFinancialYear + "," + lcDataString + "," + lcSelctedList + "," + lcReturn;
            lcOptionAccessResponse = ""; ldError = true;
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

                    DateTime dt1 = DateTime.ParseExact(lcTmp[5], "dd/MM/yyyy", new CultureInfo("en-US"));

                    StringBuilder lcSql = new StringBuilder();
                    lcSql.AppendFormat(" select pscannedimage,cFilename from tblscannedimage where cClientcode='{0}' and ", EscapeSqlValue(lcClientCode));
                    lcSql.AppendFormat(" cFirmnumber='{0}' and ", EscapeSqlValue(lcFirmNumber));
                    lcSql.AppendFormat("  ( ");
                    lcSql.AppendFormat("  cFilename like 'CN_{0}_{1}_{2}%' or ",Convert.ToDateTime(dt1).ToString("yyyyMMdd"),EscapeSqlValue(lcClientCode),EscapeSqlValue(lcTmp[0]));
                    lcSql.AppendFormat("  cFilename like 'CN_{0}_{1}_MER%'  Or ", Convert.ToDateTime(dt1).ToString("yyyyMMdd"), EscapeSqlValue(lcClientCode));
                    lcSql.AppendFormat("  cFilename like 'CN_{0}_{1}_MER%'  Or ", Convert.ToDateTime(dt1).ToString("yyyyMMdd"), EscapeSqlValue(lcTerminalCode));
                    lcSql.AppendFormat("  cFilename like 'CN_{0}_{1}_COMM_MER%'  Or ", Convert.ToDateTime(dt1).ToString("yyyyMMdd"), EscapeSqlValue(lcClientCode));
                    lcSql.AppendFormat("  cFilename like 'CN_{0}_{1}_COMM_MER%'  Or ", Convert.ToDateTime(dt1).ToString("yyyyMMdd"), EscapeSqlValue(lcTerminalCode));
                    lcSql.AppendFormat("  cFilename like 'CN_{1}_{0}_{2}%' Or ", Convert.ToDateTime(dt1).ToString("yyyyMMdd"), EscapeSqlValue(lcClientCode),EscapeSqlValue(lcTmp[0]));
                    lcSql.AppendFormat("  cFilename like 'CN_{0}_{1}_{2}%' ", Convert.ToDateTime(dt1).ToString("yyyyMMdd"), EscapeSqlValue(lcClientCode), EscapeSqlValue(lcTmp[0]));
                    lcSql.AppendFormat("  ) ");

                    if (Convert.ToInt16(lcTmp[5].Substring(3, 2)) >= 1 && Convert.ToInt16(lcTmp[5].Substring(3, 2)) <= 3)
                    {
                        lcTemp = (Convert.ToInt16(lcTmp[5].Substring(8, 2)) - 1).ToString() + lcTmp[5].Substring(8, 2);
                    }
                    else
                    {
                        lcTemp = lcTmp[5].Substring(8, 2) + (Convert.ToInt16(lcTmp[5].Substring(8, 2)) + 1).ToString();
                    }

                    lcOraConnStr = "";
                    for (int lnCount = 0; lnCount < tempConStr.Count(); lnCount++)
                    {
                        if (tempConStr[lnCount].Contains(lcTemp))
                        {
                            lcTmp = tempConStr[lnCount].Split('*');
                            lcOraConnStr = lcTmp[1];
                        }
                    }

                    if (lcOraConnStr == "" )
                    {
                        WriteMessageLog("Method View Digital Contract, Database connection not found for  : " + lcTemp + "-" + lcTempConName);
                        continue;
                    }

                    LdDigital = new UserObject();
                    LdDigital.UserName = lcDigitalUserName;
                    LdDigital.Password = lcDigitalPassword;
                    LdDigital.ConnectTo = lcOraConnStr;

                    ConnectDatabase connDBDigital = null;

                    try
                    {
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
                            ldError = false;
                            byte[] contractNote = ldt.Rows[0]["pscannedimage"] as byte[];

                            //save a file out
                            if (contractNote != null && contractNote.Length > 0 && !string.IsNullOrWhiteSpace(Convert.ToString(ldt.Rows[0]["cFilename"])))
                            {
                                lcFilePath = ldTempPath + "\\" + Convert.ToString(ldt.Rows[0]["cFilename"]);
                                lcFileName = Convert.ToString(ldt.Rows[0]["cFilename"]);
                                lcFileName1 = lcFileName.Substring(0, lcFileName.IndexOf(".")) + ".pdf";
                                string lcFileName1a = lcFileName.Substring(0, lcFileName.IndexOf(".")) + ".pdf.pdf";
                                lcFileName2 = lcFileName.Substring(0, lcFileName.IndexOf(".")) + ".htm";
                                string lcFileName2a = lcFileName.Substring(0, lcFileName.IndexOf(".")) + ".htm.htm";
                                string lcFileName2b = lcFileName.Substring(0, lcFileName.IndexOf(".")) + ".html";
                                string lcFileName2c = lcFileName.Substring(0, lcFileName.IndexOf(".")) + ".html.html";
                                FileStream fs = new FileStream(lcFilePath, FileMode.Create, FileAccess.ReadWrite);

                                fs.Write(contractNote, 0, contractNote.Length);
                                fs.Close();
                                fs = null;
                                string lcZipFile;
                                try
                                {
                                    string pdfFilePath, pdfFilePath2;
                                    string lcZipPathDownload = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract");
                                    lcZipFile = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFilePath);
                                    using (ZipFile zip = Ionic.Zip.ZipFile.Read(lcZipFile))
                                    {
                                        if (zip.ContainsEntry(lcFileName1a))
                                        {
                                            zip.ExtractSelectedEntries("name = "+ lcFileName1a,null, lcZipPathDownload, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                            pdfFilePath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName1a);
                                            lcFileName = lcFileName1a.Replace(".pdf.pdf", ".pdf");
                                            lcFileName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".pdf";
                                            pdfFilePath2 = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);
                                            System.IO.File.Move(pdfFilePath, pdfFilePath2);
                                        }
                                        if (zip.ContainsEntry(lcFileName1))
                                        {
                                            zip.ExtractSelectedEntries("name = " + lcFileName1, null, lcZipPathDownload, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                            pdfFilePath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName1);
                                            lcFileName = lcFileName1.Substring(0, lcFileName1.IndexOf(".")) + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".pdf";
                                            pdfFilePath2 = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);
                                            System.IO.File.Move(pdfFilePath, pdfFilePath2);
                                        }
                                        if (zip.ContainsEntry(lcFileName2a))
                                        {
                                            zip.ExtractSelectedEntries("name = " + lcFileName2a, null, lcZipPathDownload, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);

                                            pdfFilePath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName2a);
                                            lcFileName = lcFileName2a.Replace(".htm.htm", ".htm");
                                            lcFileName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".htm";
                                            pdfFilePath2 = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);

                                            System.IO.File.Move(pdfFilePath, pdfFilePath2);
                                        }
                                        if (zip.ContainsEntry(lcFileName2))
                                        {
                                            zip.ExtractSelectedEntries("name = " + lcFileName2, null, lcZipPathDownload, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);

                                            pdfFilePath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName2);
                                            lcFileName = lcFileName2.Substring(0, lcFileName2.IndexOf(".")) + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".htm";
                                            pdfFilePath2 = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);

                                            System.IO.File.Move(pdfFilePath, pdfFilePath2);
                                        }
                                        if (zip.ContainsEntry(lcFileName2c))
                                        {
                                            zip.ExtractSelectedEntries("name = " + lcFileName2c, null, lcZipPathDownload, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);

                                            pdfFilePath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName2c);
                                            lcFileName = lcFileName2c.Replace(".html.html", ".html");
                                            lcFileName = lcFileName.Substring(0, lcFileName.IndexOf(".")) + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".html";
                                            pdfFilePath2 = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);

                                            System.IO.File.Move(pdfFilePath, pdfFilePath2);
                                        }
                                        if (zip.ContainsEntry(lcFileName2b))
                                        {
                                            zip.ExtractSelectedEntries("name = " + lcFileName2b, null, lcZipPathDownload, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                            pdfFilePath = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName2b);
                                            lcFileName = lcFileName2b.Substring(0, lcFileName2b.IndexOf(".")) + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".html";
                                            pdfFilePath2 = System.IO.Path.Combine(@AppDomain.CurrentDomain.BaseDirectory, "Contract", lcFileName);

                                            System.IO.File.Move(pdfFilePath, pdfFilePath2);
                                        }
                                    }
                                    System.IO.File.Delete(lcZipFile);
                                    lcReturn = lcFileName == Convert.ToString(ldt.Rows[0]["cFilename"]) ? "01~Digital Contract Note Was Not Properly Saved in Database." : "99~" + lcFileName;
                                    Kill(oConn);
                                    return lcReturn;
                                }
                                catch (Exception ex)
                                {
                                    Kill(oConn);
                                    oConnDisconnnect();
                                    lcReturn = "01~" + ex.Message.ToString() + System.Environment.NewLine + ex.StackTrace.ToString();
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
                            if (oConn.gcErrormessage != null)
                            {
                                lcReturn = "01~" + (oConn.gcErrormessage.Substring(2));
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
                    System.Environment.NewLine + "Message : " + ex.Message.ToString() + System.Environment.NewLine + "Trace : " + ex.StackTrace.ToString() + System.Environment.NewLine;
                WriteMessageLog(lcReturn);
                Kill(oConn);
                return lcReturn;
            }
            oConnDisconnnect();
            if(ldError)
            {
                lcReturn = "01~Digital Contract Note not found ";
            }
            Kill(oConn);
            return lcReturn;
        }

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
                    + "Error Message : " + ex.Message.ToString() + System.Environment.NewLine + "Stack Trace : " + ex.StackTrace.ToString();
                WriteMessageLog(lcReturn);
                Kill(oConn);
                return lcReturn;
            }
            Kill(oConn);
            return lcReturn;
        }
        private string getDelEndTime(string lcFirmNumber, string lcFinancialYear)
        {
            string lcSQL = "Select * From tblHolidaymaster tblHolidaymaster Where cfirmnumber='" + EscapeSqlValue(lcFirmNumber) + "' and tblHolidaymaster.dHoliday=trunc(sysdate)";
            DataTable ldt = oConn.Ld_Datatable(lcSQL);
            if (ldt != null && ldt.Rows.Count > 0)
            {
                ldt = new DataTable();
                lcSQL = "select to_char(LDBO.fn_nexttradedate(to_char(sysdate, 'ddMonyyyy'), 1, 0),'dd/MM/yyyy') from dual";
                ldt = oConn.Ld_Datatable(lcSQL);
                if (ldt != null && ldt.Rows.Count > 0)
                {
                    Kill(oConn);
                    return Convert.ToString(ldt.Rows[0][0]);
                }
            }

            lcSQL = string.Format("select cDelrequestendtime,1,' ' from tblsetupparameters where cfirmnumber='{0}' and cFayear='{1}' " +
                  "union all Select to_char(Sysdate,'HH24:MI:SS') as cDate,2,to_char(LDBO.fn_nexttradedate(to_char(sysdate,'ddMonyyyy'),1,0),'dd/MM/yyyy')  From Dual order by 2", EscapeSqlValue(lcFirmNumber),
                  EscapeSqlValue(lcFinancialYear));
            ldt = new DataTable();
            ldt = oConn.Ld_Datatable(lcSQL);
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
                    + "Error Message : " + ex.Message.ToString() + System.Environment.NewLine + "Stack Trace : " + ex.StackTrace.ToString();
                WriteMessageLog(lcReturn);
            }
            oConnDisconnnect();
            Kill(oConn);
            return lcReturn;
        }

        public string setOfferForBuyMktInst(string lcFirmNumber, string lcClientCode, string lcPoaDate, string lcMenuName, string lcDataString, string lcFinancialYear,
            string lcBranchId,string lcData)
        {
            string lcParam = lcFirmNumber + "," + lcClientCode + "," + lcPoaDate + "," + lcMenuName + "," + lcDataString + "," + lcFinancialYear + "," + lcBranchId + "," + lcData;
            WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + System.Environment.NewLine +
                "Parameters : " + lcParam + System.Environment.NewLine);
            string lcReturn = "";
            DateTime ldPOADate = DateTime.ParseExact(lcPoaDate, "dd/MM/yyyy", new CultureInfo("en-US"));
            DataTable ldt = null;
            DataSet ldData = null;
            bool lbReturn = false;
            string lcFileName = AppDomain.CurrentDomain.BaseDirectory + "OfferForBuy" + GetRandomFileName() + ".xml";
            string keys = "cClientcode~cScripcode~cDpcode~cDpid~cIsincode~cScripname~cBranchcode~nStkavailable~nRequestedQty~nStkpickup~cStatus";
            string lcKey = keys;
            string[] arrKeys = lcKey.Split('~');


            string[] arrValues = lcData.Split('~');
            try
            {
                lcReturn = OptionHistory(lcFirmNumber, lcClientCode, "Query Data", "Save Offer For Buy/Sell", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcReturn.Substring(0, 2) == "99")
                {
                    ldt = new DataTable();
                    ldt.Rows.Add();
                    ldt = new DataTable();
                    for (int i = 0; i < arrKeys.Count(); i++)
                    {
                        switch (i)
                        {
                            case 7:
                            case 8:
                            case 9:
                                ldt.Columns.Add(arrKeys[i].ToString().Trim(), typeof(double));
                                break;
                            default:
                                ldt.Columns.Add(arrKeys[i].ToString().Trim());
                                break;
                        }
                    }
                    ldt.Rows.Add();
                    for (int i = 0; i < arrValues.Count(); i++)
                    {
                        ldt.Rows[0][i] = arrValues[i].ToString().Trim();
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
                    + "Error Message : " + ex.Message.ToString() + System.Environment.NewLine + "Stack Trace : " + ex.StackTrace.ToString();
                WriteMessageLog(lcReturn);
            }
            oConnDisconnnect();
            Kill(oConn);
            return lcReturn;
        }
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

            String lcReporttype = "Actdbf";
            String lcDbtype = "Oracle";
            int lnReportnumber = 1;
            int lnReportingbyint = 0;

            int lnIsIncludeChages = (lcIncludeCharges == "Y") ? 0 : 1;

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
                    if(oConn.gcErrormessage.Substring(0,2)!="99")
                    {
                        return oConn.gcErrormessage;
                    }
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
                        lcReturn = DataTableToJSONWithJSONNet(ldtable, null).ToString().Replace("~","");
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
                        lcReturn = "01~Error In Method Call : " + lcReturn.Substring(3);
                        WriteMessageLog(lcReturn);
                        Kill(oConn);
                        return lcReturn;
                    }
                }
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
                    "Parameters : " + lcParam + System.Environment.NewLine + "Message : " + ex.Message.ToString() + System.Environment.NewLine + "Trace : "
                    + ex.StackTrace.ToString() + System.Environment.NewLine;
                WriteMessageLog(lcReturn);

                Kill(oConn);
                return lcReturn;

            }
        }
    }
}
