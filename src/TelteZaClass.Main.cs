/*
 * Holds the settings and shared helpers that the other parts of this class rely on. The
 * constructor copies appSettings values into the public fields by reflection. Initconnection then
 * opens a fresh OracleConnection into oConn, which RunLdCommand, OptionHistory and setDirectLimit
 * use and Kill closes. Results are strings whose first two characters are a status code, "99" for
 * success or "01" for failure, followed by "~" and any message, so callers test Substring(0, 2).
 * Failures are logged to TelteZa.log in the application base directory and returned rather than
 * thrown, except in fnZipData, FormatXml and GetSettleMaster, whose exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml;
using clientlevel;
using Ionic.Zip;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;

namespace TelteZa
{
    /// <summary>
    /// Main part of the class: settings, the LD connection, logging and file helpers.
    /// </summary>
    public partial class TelteZaClass
    {
        /// <summary>
        /// Each public field's name is also the appSettings key the constructor reads it from, so
        /// renaming a field changes which key fills it.
        /// </summary>
        public string lcLDDataString, lcLDUserName, lcLDPassword;
        public string lcLDCDSLDataString, lcLdCDSLUserName, lcLdCDSLPassword;
        public string lcLDNSDLDataString, lcLdNSDLUserName, lcLdNSDLPassword, lcLdNSDLPasswordKey;
        public string lcBELMERADataString, lcBelmeRaUserName, lcBelmeRaPassword;
        public string lcCCMDataString, lcDate, gcMultipleDP;
        public string lcURL, lcFirstTimeLoginPrompt, lcRakshakString, lcLdMobileVersion, lcLDContact, lcLDEmail;
        public string lcPaymentRequest, lcUseUnlockAccount, lcUseSingleLogin, lcImageFile, lcMenuNames;
        public string lcProxyIP, lcProxyUserName, lcProxyUserPassword;
        /// <summary>
        /// The only int setting; Convert.ChangeType parses its text, so a non-numeric value makes
        /// the constructor throw.
        /// </summary>
        public int lnProxyPort;
        private static readonly Random RandomNumber = new Random();

        /// <summary>
        /// Fills each settings field from the appSettings key of the field's own name.
        /// </summary>
        public TelteZaClass()
        {
            // GetFields with no binding flags returns only public fields, so private ones such as
            // RandomNumber are never set from configuration.
            foreach (FieldInfo loField in typeof(TelteZaClass).GetFields())
            {
                // A missing key gives null and leaves the field at its default, null for strings
                // and 0 for lnProxyPort; an empty value is still copied as an empty string.
                string lcValue = ConfigurationManager.AppSettings[loField.Name];
                if (lcValue != null && (loField.FieldType == typeof(string) || loField.FieldType == typeof(int)))
                {
                    loField.SetValue(this, Convert.ChangeType(lcValue, loField.FieldType));
                }
            }
            // Must follow the loop, because LdUser takes the user name, password and data string
            // that the loop has just filled.
            LdUser = new UserObject { UserName = lcLDUserName, Password = lcLDPassword, ConnectTo = lcLDDataString };
            newoConn = new clientlevel.Thinclientlevel.Clientlogin();
        }

        /// <summary>
        /// Appends one line per call, prefixed with the local time as day/month/year and 24-hour
        /// time. Any I/O failure is swallowed, so logging cannot break the operation being logged.
        /// </summary>
        public void WriteMessageLog(string lcMessage)
        {
            try
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelteZa.log"), DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + lcMessage + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A null wrapper or null connection is a no-op, so callers can call Kill on every exit
        /// path; the wrapper itself stays assigned.
        /// </summary>
        public void Kill(Cliole loConn)
        {
            if (loConn != null && loConn.gcConn != null)
            {
                loConn.gcConn.Close();
            }
        }

        public void oConnDisconnnect()
        {
            Kill(oConn);
        }

        /// <summary>
        /// Opens the LD login on the caller's data string into oConn.
        /// </summary>
        public string Initconnection(string lcFirmNumber, string lcFinancialYear, string lcBranchId, string lcDataString)
        {
            try
            {
                // Closes any earlier connection before oConn is replaced, so the old one is not
                // left open.
                Kill(oConn);
                oConn = new Cliole();
                oConn.gcConn = new OracleConnection("User Id=" + lcLDUserName + ";Password=" + lcLDPassword + ";Data Source=" + lcDataString);
                oConn.gcConn.Open();
                // "99" marks the wrapper as ready until RunLdCommand overwrites the field with an
                // error.
                oConn.gcErrormessage = "99";
                return "99~";
            }
            catch (Exception ex)
            {
                WriteMessageLog("Initconnection failed for " + lcDataString + " : " + ex.Message);
                // On failure oConn still refers to the new, unopened wrapper, and the caller
                // receives "01~" plus the driver's message.
                return "01~" + ex.Message;
            }
        }

        /// <summary>
        /// Opens the LD connection and records the option the app used.
        /// </summary>
        public string OptionHistory(string lcFirmNumber, string lcClientCode, string lcOptionType, string lcOptionName, string lcFlag1, string lcFlag2, string lcSource, string lcDataString, string lcFinancialYear, string lcBranchId)
        {
            string lcReturn = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
            // A connection error is returned unchanged, "01~" prefix included.
            if (lcReturn.Substring(0, 2) != "99")
            {
                return lcReturn;
            }
            // Placeholders bind by position to the unnamed parameters RunLdCommand adds, so the
            // argument order must match the column list. Zero or more rows counts as success; -1
            // returns the error stored in oConn.gcErrormessage.
            return RunLdCommand("insert into tbloptionhistory (cfirmnumber,cclientcode,coptiontype,coptionname,cflag1,cflag2,csource,cfinancialyear,cbranchid,dcreated) "
                + "values (:CFIRMNUMBER,:CCLIENTCODE,:COPTIONTYPE,:COPTIONNAME,:CFLAG1,:CFLAG2,:CSOURCE,:CFINANCIALYEAR,:CBRANCHID,sysdate)",
                lcFirmNumber, lcClientCode, lcOptionType, lcOptionName, lcFlag1, lcFlag2, lcSource, lcFinancialYear, lcBranchId) >= 0 ? "99~" : oConn.gcErrormessage;
        }

        /// <summary>
        /// Runs a statement on oConn with its values bound in order; answers the rows changed, or -1 with oConn.gcErrormessage set.
        /// </summary>
        private int RunLdCommand(string lcSql, params object[] loValues)
        {
            try
            {
                // Needs a connection opened by a successful Initconnection.
                OracleCommand loCmd = new OracleCommand(lcSql, oConn.gcConn);
                foreach (object loValue in loValues)
                {
                    // Each parameter carries only a value, with no name or type, so the driver
                    // infers the type from the value and binds by position.
                    loCmd.Parameters.Add(new OracleParameter { Value = loValue });
                }
                // Returns the number of rows affected, for example 1 when one client row was
                // updated.
                return loCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The stored text keeps the "01~" prefix, so callers can return it as it is.
                oConn.gcErrormessage = "01~" + ex.Message;
                WriteMessageLog(lcSql + " : " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Json.NET writes a DataTable as an array of objects, one per row, keyed by column name.
        /// </summary>
        public string DataTableToJSONWithJSONNet(DataTable loTable, object loSettings = null)
        {
            return JsonConvert.SerializeObject(loTable);
        }

        public string GetRandomFileName()
        {
            return getFileName();
        }

        /// <summary>
        /// Zips Download\name.xml into Download\name.zip.
        /// </summary>
        public string fnZipData(string lcFileName)
        {
            // lcFileName is a bare name without extension. For "abc", Download\abc.xml in the
            // application base directory is zipped into Download\abc.zip and the method returns
            // "99~abc.zip".
            string lcPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName);
            using (ZipFile loZip = new ZipFile())
            {
                // The empty directory argument stores the file at the root of the archive instead
                // of under its full path.
                loZip.AddFile(lcPath + ".xml", "");
                loZip.Save(lcPath + ".zip");
            }
            return "99~" + lcFileName + ".zip";
        }

        /// <summary>
        /// Re-indents the XML file in place.
        /// </summary>
        public void FormatXml(string lcXmlFilePath)
        {
            // PreserveWhitespace stays false, so whitespace between elements is dropped on load
            // and the saved layout is the one Save writes. A malformed file throws on Load, before
            // Save, and the original is left unchanged.
            XmlDocument loDocument = new XmlDocument();
            loDocument.Load(lcXmlFilePath);
            loDocument.Save(lcXmlFilePath);
        }

        /// <summary>
        /// Reads the settlement numbers running on the date: cash ones into lcSettNoF, F&amp;O ones into lcSettNo,
        /// each as a quoted, comma-separated list.
        /// </summary>
        public void GetSettleMaster(int nRetvalue, DateTime ldDate, UserObject loUser, out string lcSettNoF, out string lcSettNo, string lcType = "", int ln1 = 0, int ln2 = 0, string lc1 = "", string lc2 = "")
        {
            List<string> loCash = new List<string>();
            List<string> loDerivative = new List<string>();
            // Opens its own connection from loUser instead of using oConn, so an open LD
            // connection is not disturbed.
            using (OracleConnection loConnection = new OracleConnection("User Id=" + loUser.UserName + ";Password=" + loUser.Password + ";Data Source=" + loUser.ConnectTo))
            {
                loConnection.Open();
                // A settlement counts when the date falls within its start and end dates, both
                // inclusive. Ordering by number keeps each list ascending.
                OracleCommand loCmd = new OracleCommand("select csegment, csettlementno from settlementmaster where :DDATE between dstartdate and denddate order by csettlementno", loConnection);
                // .Date drops the time of day, so a time after midnight does not push the value
                // past an end date stored as midnight.
                loCmd.Parameters.Add(new OracleParameter { ParameterName = "DDATE", Value = ldDate.Date });
                using (var loReader = loCmd.ExecuteReader())
                {
                    // Segment "C" goes to the cash list and every other segment to the derivative
                    // list. Each number is quoted, with any embedded quote doubled, so A1 becomes
                    // 'A1', ready for an SQL IN list.
                    while (loReader.Read())
                    {
                        (loReader.GetString(0) == "C" ? loCash : loDerivative).Add("'" + loReader.GetString(1).Replace("'", "''") + "'");
                    }
                }
            }
            // When no rows match, both outputs are empty strings, not null.
            lcSettNoF = string.Join(",", loCash);
            lcSettNo = string.Join(",", loDerivative);
        }

        /// <summary>
        /// Adds the received amount to the client's direct limit.
        /// </summary>
        public string setDirectLimit(string lcClientCode, double lnAmount, string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString)
        {
            string lcReturn = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
            if (lcReturn.Substring(0, 2) == "99")
            {
                // Adds lnAmount to the existing nlimit. A client with no tbldirectlimit row
                // updates nothing and is reported; no row is inserted.
                int lnRows = RunLdCommand("update tbldirectlimit set nlimit = nlimit + :NAMOUNT where cfirmnumber = :CFIRMNUMBER and cclientcode = :CCLIENTCODE", lnAmount, lcFirmnumber, lcClientCode);
                // More than 0 rows means success, 0 means no row for the client, and -1 passes on
                // the stored error. For example, client C1 without a row gives "01~No Direct Limit
                // for Client C1~".
                lcReturn = lnRows > 0 ? "99~" : lnRows == 0 ? "01~No Direct Limit for Client " + lcClientCode + "~" : oConn.gcErrormessage;
            }
            // Runs on both paths, including after Initconnection failed.
            Kill(oConn);
            return lcReturn;
        }
    }
}
