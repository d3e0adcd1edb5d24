/*
 * Sends a new password or verification code by SMS or email, and checks and changes mobile login
 * passwords held in tblmobilelogin. ChangePassword maps the terminal code to a client code through
 * GetUserId. When a current password is given, it checks the account with CheckAccountStatus and
 * matches that password before updating tblmobilelogin, and also clemaildetail when
 * SamePwdforCLandMobile is "Y". CheckAccountStatus hands a client without a login row to
 * chkBlankNullPassword, which may create one through Initconnection and oConn. Each method opens a
 * ConnectDatabase from the LD settings through the shared objUser field and calls Kill(oConn) on
 * its exits. Results start with "99", "01", "98" for a wrong password, or "02" from
 * chkBlankNullPassword.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Data.Odbc;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.Security.Cryptography;
using System.Net;
using System.Net.Mail;
using System.Net.Configuration;
using Newtonsoft.Json;
using System.Web.Configuration;
using System.IO;


namespace TelteZa
{
    public partial class TelteZaClass
    {
        /// <summary>
        /// Used before text is logged or returned. Replaces every occurrence of each non-empty
        /// secret with "****"; null or empty secrets are skipped because Replace throws on an empty
        /// or null search string. For example, "x?pwd=ab12" with secret "ab12" becomes
        /// "x?pwd=****".
        /// </summary>
        private static string MaskSecrets(string lcText, params string[] laSecrets)
        {
            if (string.IsNullOrEmpty(lcText) || laSecrets == null)
                return lcText;
            foreach (string lcSecret in laSecrets)
            {
                if (!string.IsNullOrEmpty(lcSecret))
                    lcText = lcText.Replace(lcSecret, "****");
            }
            return lcText;
        }

        /// <summary>
        /// lcSendPwdVia must be exactly "SMS" or "EMAIL", case included. lcNewPassword is the code
        /// placed in the message, and lcMsgBody only chooses between the verification and
        /// password-reset wording.
        /// </summary>
        private string sendMessage(string lcSendPwdVia, string lcFirmNumber, string lcClientCode, string lcEmailId, string lcNewPassword, string lcMobileNo, string lcMsgBody = "")
        {
            string lcQuery = "";
            string lcResult = "";
            string lcSMSURL = "";
            string lcResponse = "";
            string lcSMSUserPwd = "";
            DbDataReader loOraDR = null;
            // Provider number read from tblsmsprovider; it decides how the request URL is laid out
            // below.
            short lnProvider;
            if (lcSendPwdVia == "SMS")
            {
                // objUser is an instance field, rebuilt from the LD settings on every call.
                objUser = new UserObject();
                objUser.UserName = lcLDUserName;
                objUser.Password = lcLDPassword; ;
                objUser.ConnectTo = lcLDDataString;
                ConnectDatabase loConnectDatabase = new ConnectDatabase(objUser);
                if (loConnectDatabase.ConnectToDatabase())
                {
                    lcSMSURL = "";
                    // The provider is the one named in the firm's setup parameters. The firm
                    // number passes through EscapeSqlValue before it is placed inside the quotes.
                    lcQuery = "select * from tblsmsprovider where nsmsprovider in (select nsmsprovider from tblsetupparameters where cfirmnumber='" + EscapeSqlValue(lcFirmNumber) + "')";
                    try
                    {
                        loOraDR = loConnectDatabase.GetDataReader(lcQuery);
                        // With no provider row, the call ends with an "01~" message that is logged
                        // and returned.
                        if (!loOraDR.HasRows)
                        {
                            loOraDR.Close();
                            lcResult = "01~SMS Provider Details not found, Sending SMS Failed...";
                            WriteMessageLog(lcResult);
                            Kill(oConn);
                            return lcResult;
                        }
                        else
                        {
                            // Only the first returned row is used.
                            loOraDR.Read();
                            // A blank or null link counts as missing provider details. A null
                            // column gives an empty string through ToString, so the first test
                            // already catches it.
                            if (loOraDR["CSMSPROVIDERLINK"].ToString().Trim() == "" || string.IsNullOrEmpty(Convert.ToString(loOraDR["CSMSPROVIDERLINK"]).Trim()))
                            {
                                loOraDR.Close();
                                lcResult = "01~SMS Provider Details not found, Sending SMS Failed...";
                                WriteMessageLog(lcResult);
                                Kill(oConn);
                                return lcResult;
                            }
                            // The provider number must parse as a 16-bit integer. This line is
                            // outside the inner try, so a parse failure reaches the outer catch
                            // and is reported as an error fetching provider details.
                            lnProvider = Convert.ToInt16(loOraDR["NSMSPROVIDER"].ToString().Trim());
                            // Kept so MaskSecrets can hide the provider password in the URL before
                            // it is logged or returned.
                            lcSMSUserPwd = Convert.ToString(loOraDR["CSMSUSERPWD"]);
                            // Logs only the client code, not the code being sent.
                            WriteMessageLog("Sending SMS : " + Environment.NewLine + "Code sent in SMS : " + lcClientCode);
                            var sb = new System.Text.StringBuilder();

                            // A non-blank lcMsgBody selects the verification OTP wording,
                            // otherwise the password-reset wording; both end with the Company
                            // setting. %0A is a URL-encoded line break, used because the text
                            // travels in a query string.
                            if (!String.IsNullOrWhiteSpace(lcMsgBody))
                                sb.AppendFormat("Dear Customer,%0AYour Inperson Verification OTP {0} for user id {1} %0ARegards,%0A" + ConfigurationManager.AppSettings["Company"] + "", lcNewPassword, lcClientCode);
                            else
                                sb.AppendFormat("Dear Customer,%0AYour password for LD Mobile Back office has been reset as {0} for user id {1} %0ARegards,%0A" + ConfigurationManager.AppSettings["Company"] + "", lcNewPassword, lcClientCode);
                            try
                            {
                                // Each provider builds its own query string from stored parameter
                                // captions and values, with the message always last. Providers 2,
                                // 5, 4, 6, 7 and 8 and the default replace spaces with %20; 9, 10
                                // and 11 replace "&" with %20 and leave spaces. sb.Replace changes
                                // sb itself, so "Dear Customer" goes out as "Dear%20Customer".
                                if (lnProvider == 2)
                                {
                                    // Provider 2 adds a feedid parameter and names the sender
                                    // senderid.
                                    lcSMSURL = loOraDR["CSMSPROVIDERLINK"].ToString() + "?feedid=" + loOraDR["NFEEDID"]
                                        + "&" + loOraDR["CSMSUSERIDCAPTION"] + "=" + loOraDR["CSMSUSERID"].ToString().Trim()
                                        + "&" + loOraDR["CSMSUSERPWDCAPTION"] + "=" + loOraDR["CSMSUSERPWD"]
                                        + "&" + loOraDR["CPHONENOCAPTION"].ToString().Trim() + "=" + lcMobileNo
                                        + "&senderid=" + loOraDR["CMESSAGESENDER"]
                                        + "&" + loOraDR["CTEXTCAPTION"] + "=" + sb.Replace(" ", "%20");
                                }
                                else if (lnProvider == 5)
                                {
                                    // Provider 5 adds a fixed messagetype=BackOffice parameter and
                                    // names the sender senderid.
                                    lcSMSURL = loOraDR["CSMSPROVIDERLINK"]
                                        + "?" + loOraDR["CSMSUSERIDCAPTION"] + "=" + loOraDR["CSMSUSERID"]
                                        + "&" + loOraDR["CSMSUSERPWDCAPTION"] + "=" + loOraDR["CSMSUSERPWD"]
                                        + "&messagetype=BackOffice"
                                        + "&senderid=" + loOraDR["CMESSAGESENDER"]
                                        + "&" + loOraDR["CTEXTCAPTION"] + "=" + sb.Replace(" ", "%20");
                                }
                                else if (lnProvider == 4 || lnProvider == 6 || lnProvider == 7)
                                {
                                    // Providers 4, 6 and 7 share one layout, with the phone
                                    // caption trimmed and the sender named sender.
                                    lcSMSURL = loOraDR["CSMSPROVIDERLINK"]
                                        + "?" + loOraDR["CSMSUSERIDCAPTION"] + "=" + loOraDR["CSMSUSERID"]
                                        + "&" + loOraDR["CSMSUSERPWDCAPTION"] + "=" + loOraDR["CSMSUSERPWD"]
                                        + "&" + loOraDR["CPHONENOCAPTION"].ToString().Trim() + "=" + lcMobileNo
                                        + "&sender=" + loOraDR["CMESSAGESENDER"]
                                        + "&" + loOraDR["CTEXTCAPTION"] + "=" + sb.Replace(" ", "%20");
                                }
                                else if (lnProvider == 8)
                                {
                                    // Provider 8 trims the mobile number and sends a fixed
                                    // sendercdma value alongside sender.
                                    lcSMSURL = loOraDR["CSMSPROVIDERLINK"]
                                        + "?" + loOraDR["CSMSUSERIDCAPTION"] + "=" + loOraDR["CSMSUSERID"]
                                        + "&" + loOraDR["CSMSUSERPWDCAPTION"] + "=" + loOraDR["CSMSUSERPWD"]
                                        + "&" + loOraDR["CPHONENOCAPTION"] + "=" + lcMobileNo.Trim()
                                        + "&sendercdma=910000000000&sender=" + loOraDR["CMESSAGESENDER"]
                                        + "&" + loOraDR["CTEXTCAPTION"] + "=" + sb.Replace(" ", "%20");
                                }
                                else if (lnProvider == 9)
                                {
                                    // Provider 9 puts 91 in front of the trimmed mobile number and
                                    // names the sender SenderID.
                                    lcSMSURL = loOraDR["CSMSPROVIDERLINK"]
                                        + "?" + loOraDR["CSMSUSERIDCAPTION"] + "=" + loOraDR["CSMSUSERID"]
                                        + "&" + loOraDR["CSMSUSERPWDCAPTION"] + "=" + loOraDR["CSMSUSERPWD"]
                                        + "&" + loOraDR["CPHONENOCAPTION"] + "=91" + lcMobileNo.Trim()
                                        + "&SenderID=" + loOraDR["CMESSAGESENDER"]
                                        + "&" + loOraDR["CTEXTCAPTION"] + "=" + sb.Replace("&", "%20");
                                }
                                else if (lnProvider == 10)
                                {
                                    // Provider 10 adds no "?" after the link, so the stored link
                                    // must already end where the user id caption can follow.
                                    lcSMSURL = loOraDR["CSMSPROVIDERLINK"]
                                        + loOraDR["CSMSUSERIDCAPTION"].ToString() + "=" + loOraDR["CSMSUSERID"]
                                        + "&" + loOraDR["CSMSUSERPWDCAPTION"] + "=" + loOraDR["CSMSUSERPWD"]
                                        + "&" + loOraDR["CPHONENOCAPTION"] + "=" + lcMobileNo.Trim()
                                        + "&senderid=" + loOraDR["CMESSAGESENDER"]
                                        + "&" + loOraDR["CTEXTCAPTION"] + "=" + sb.Replace("&", "%20");
                                }
                                else if (lnProvider == 11)
                                {
                                    // Provider 11 adds a fixed method=SendMessage parameter and
                                    // has no sender parameter.
                                    lcSMSURL = loOraDR["CSMSPROVIDERLINK"]
                                        + "?" + loOraDR["CSMSUSERIDCAPTION"] + "=" + loOraDR["CSMSUSERID"]
                                        + "&" + loOraDR["CSMSUSERPWDCAPTION"] + "=" + loOraDR["CSMSUSERPWD"]
                                        + "&" + loOraDR["CPHONENOCAPTION"] + "=" + lcMobileNo.Trim()
                                        + "&method=SendMessage&" + loOraDR["CTEXTCAPTION"] + "=" + sb.Replace("&", "%20");
                                }
                                else
                                {
                                    // Any other provider number names the sender with from=.
                                    lcSMSURL = loOraDR["CSMSPROVIDERLINK"]
                                        + "?" + loOraDR["CSMSUSERIDCAPTION"] + "=" + loOraDR["CSMSUSERID"]
                                        + "&" + loOraDR["CSMSUSERPWDCAPTION"] + "=" + loOraDR["CSMSUSERPWD"]
                                        + "&from=" + loOraDR["CMESSAGESENDER"]
                                        + "&" + loOraDR["CTEXTCAPTION"] + "=" + sb.Replace(" ", "%20");
                                }

                                // WebRequest.Create picks the handler from the URL scheme. A
                                // malformed URL throws into the catch below, which reports the URL
                                // with secrets masked.
                                WebRequest myReq = WebRequest.Create(lcSMSURL);
                                // A non-empty lcProxyIP routes the request through that proxy with
                                // the configured user. The same credentials are offered for both
                                // Basic and Digest authentication, and local addresses bypass the
                                // proxy.
                                if (lcProxyIP != "")
                                {
                                    NetworkCredential credentials = new NetworkCredential(lcProxyUserName, lcProxyUserPassword);
                                    CredentialCache MyCredentialCache = new CredentialCache();

                                    WebProxy myProxy = new WebProxy(lcProxyIP, lnProxyPort);
                                    MyCredentialCache.Add(myProxy.Address, "Basic", credentials);
                                    MyCredentialCache.Add(myProxy.Address, "Digest", credentials);
                                    myProxy.Credentials = MyCredentialCache;
                                    myProxy.BypassProxyOnLocal = true;
                                    myReq.Proxy = myProxy;
                                    myReq.Credentials = myProxy.Credentials;
                                }
                                // For an HTTP request, an error status raises WebException, which
                                // the catch below turns into an "01~" result.
                                WebResponse wr = myReq.GetResponse();
                                using (StreamReader ioResponse = new StreamReader(wr.GetResponseStream()))
                                {
                                    lcResponse = ioResponse.ReadToEnd();
                                }
                                // The URL is logged only after a response arrives, with the
                                // provider password and the sent code masked.
                                WriteMessageLog("URL : " + MaskSecrets(lcSMSURL, lcSMSUserPwd, lcNewPassword));
                                loOraDR.Close();
                            }
                            catch (Exception ex)
                            {
                                // The error text holds the stack trace, the message and the masked
                                // URL; it is both logged and returned.
                                lcResult = "01~" + ex.StackTrace.Trim() + ex.Message + " SMS String : " + MaskSecrets(lcSMSURL, lcSMSUserPwd, lcNewPassword);
                                WriteMessageLog(lcResult);
                                Kill(oConn);
                                return lcResult;

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The reader may still be open when the failure happens, so it is closed
                        // before returning.
                        if (loOraDR != null)
                            loOraDR.Close();
                        lcResult = "01~Error in fetching SMS Provider Details~" + ex.Message + "~" + ex.StackTrace + " SMS String : " + MaskSecrets(lcSMSURL, lcSMSUserPwd, lcNewPassword);
                        WriteMessageLog(lcResult);
                        Kill(oConn);
                        return lcResult;
                    }
                }
                else
                {
                    Kill(oConn);
                    return "01~Could not Connect to Database, Sending SMS Failed...";
                }
                // Reached only after the provider returned a response without an exception.
                Kill(oConn);
                return "99~Password Sent Successfully... ";
            }
            else if (lcSendPwdVia == "EMAIL")
            {
                WriteMessageLog("Prepaing Email...");
                MailMessage msg = new MailMessage();
                SmtpSection section = null;
                try
                {
                    // Get the current configuration file.
                    System.Configuration.Configuration config;
                    // The SMTP settings come from the application's web.config, opened through the
                    // web configuration manager.
                    config = WebConfigurationManager.OpenWebConfiguration("~/web.config");
                    // Takes the first section of the first section group under system.net, so
                    // mailSettings must come first and smtp must be its first section. Otherwise
                    // the cast throws into the general catch.
                    section = (SmtpSection)config.GetSectionGroup("system.net").SectionGroups[0].Sections[0];
                    // The sender comes from the From appSetting and replaces the file's value. An
                    // empty value stops with an error; a missing key leaves null, which
                    // MailAddress rejects, and the general catch reports it.
                    section.From = ConfigurationManager.AppSettings["From"];
                    if (section.From == "")
                    {
                        lcResult = "01~Email Provider Details not found, Sending Email Failed...";
                        Kill(oConn);
                        return lcResult;
                    }
                    msg.From = new MailAddress(section.From);
                    // With no email id the message has no recipient, and SmtpClient.Send then
                    // throws InvalidOperationException, which the last catch reports.
                    if (!String.IsNullOrEmpty(lcEmailId))
                    {
                        msg.To.Add(new MailAddress(lcEmailId));
                    }

                    WriteMessageLog("Sending Email : " + Environment.NewLine + "Code sent in Email : " + lcClientCode);
                    var mail_message = "This is a system generated email and please do not reply to this mail. Add " + ConfigurationManager.AppSettings["SupportEmail"] + " to your wish list / safe sender list. Else, your mailbox filter or ISP (Internet Service Provider) may stop you from receiving E-mails.";
                    var mail_signature = "For any query, please contact " + ConfigurationManager.AppSettings["Contact"] + " or write us a mail at " + ConfigurationManager.AppSettings["FeedBackEmail"];
                    var sb = new System.Text.StringBuilder();
                    sb.AppendLine("Dear Customer,");
                    sb.AppendLine();
                    sb.AppendLine("Greetings of the day !!");
                    sb.AppendLine();
                    // The same lcMsgBody test as the SMS text chooses between the verification and
                    // password-reset wording.
                    if (!String.IsNullOrWhiteSpace(lcMsgBody))
                        sb.AppendFormat("Inperson Verification OTP {0} for user id  {1}", lcNewPassword, lcClientCode);
                    else
                        sb.AppendFormat("Your password for LD Mobile Back office has been reset as  {0}  for user id  {1}", lcNewPassword, lcClientCode);
                    sb.AppendLine();
                    sb.AppendLine(mail_message);
                    sb.AppendLine();
                    sb.AppendLine(mail_signature);
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.AppendLine("Regards,");
                    sb.AppendLine();
                    sb.AppendLine(ConfigurationManager.AppSettings["Company"]);
                    msg.Subject = "New Password";
                    msg.Body = sb.ToString();

                    msg.IsBodyHtml = false;
                    bool enableEmailSsl = false;
                    // A missing EnableSsl key leaves enableEmailSsl false; otherwise "true" in any
                    // letter case sets it.
                    if (ConfigurationManager.AppSettings["EnableSsl"] == null)
                    {

                    }
                    else
                    {
                        enableEmailSsl = ConfigurationManager.AppSettings["EnableSsl"].ToLower() == "true";
                    }
                    // Host, port, SSL and credentials all come from the smtp section read above.
                    SmtpClient smtp = new SmtpClient
                    {
                        Host = section.Network.Host,
                        Port = section.Network.Port,
                        EnableSsl = section.Network.EnableSsl,
                        UseDefaultCredentials = false,
                        Credentials = new NetworkCredential(section.Network.UserName, section.Network.Password)
                    };
                    // Asks the server for a delivery notification only when delivery fails.
                    msg.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
                    smtp.Send(msg);
                    Kill(oConn);
                    return "99~Email Sent Successfully... ";
                }
                catch (SmtpFailedRecipientsException ex)
                {
                    // The catch order matters: SmtpFailedRecipientsException derives from
                    // SmtpFailedRecipientException, which derives from SmtpException, so the most
                    // specific type comes first. Each branch returns a prefix naming the exception
                    // type and adds the SMTP user name when the section was read.
                    lcResult = "01 - SmtpFailedRecipientsException~" + ex.StackTrace.Trim() + " " + ex.Message + " " + (section != null ? section.Network.UserName : "");
                    WriteMessageLog(lcResult);
                    Kill(oConn);
                    return lcResult;
                }
                catch (SmtpFailedRecipientException ex)
                {
                    lcResult = "01 - SmtpFailedRecipientException~" + ex.StackTrace.Trim() + " " + ex.Message + " " + (section != null ? section.Network.UserName : "");
                    WriteMessageLog(lcResult);
                    Kill(oConn);
                    return lcResult;
                }
                catch (SmtpException ex)
                {
                    lcResult = "01 - SmtpException~" + ex.StackTrace.Trim() + " " + ex.Message + " " + (section != null ? section.Network.UserName : "");
                    WriteMessageLog(lcResult);
                    Kill(oConn);
                    return lcResult;
                }
                catch (Exception ex)
                {
                    lcResult = "01 - Exception~" + ex.StackTrace.Trim() + " " + ex.Message + " " + (section != null ? section.Network.UserName : "");
                    WriteMessageLog(lcResult);
                    Kill(oConn);
                    return lcResult;
                }
            }
            else
            {
                // Any other channel is only logged, and the empty lcResult is returned.
                WriteMessageLog("Message Send Option : " + lcSendPwdVia);
                Kill(oConn);
                return lcResult;
            }
        }

        /// <summary>
        /// Returns "99" when the mobile login is usable: the account is not locked, a password is
        /// set, and, when lbCheckPassGenStatus is true, lcPassword matches a row that is not
        /// flagged as newly generated. NPASSWORDATTEMPT holds the state: -1 is locked, 1 is a
        /// freshly generated password. A client without a tblmobilelogin row goes to
        /// chkBlankNullPassword, whose result is returned as it is.
        /// </summary>
        private string CheckAccountStatus(string lcClientCode, string lcPassword = "", bool lbCheckPassGenStatus = true, string lcFirmNumber = "")
        {
            // In the log text the password appears only as **** or empty.
            string lcInputParms = lcFirmNumber + "," + lcClientCode + "," + (string.IsNullOrEmpty(lcPassword) ? "" : "****") + "," + lbCheckPassGenStatus;
            string lcQuery = "";
            string lcReason = "";
            DbDataReader loOraDR = null;
            try
            {
                objUser = new UserObject();
                objUser.UserName = lcLDUserName;
                objUser.Password = lcLDPassword; ;
                objUser.ConnectTo = lcLDDataString;
                ConnectDatabase loConnectDatabase = new ConnectDatabase(objUser);
                if (loConnectDatabase.ConnectToDatabase())
                {
                    lcQuery = "select tblmobilelogin.NPASSWORDATTEMPT, tblmobilelogin.CMOBILEPASSWORD ";
                    lcQuery += "from tblmobilelogin ";
                    // rpad to 10 characters matches a blank-padded code column, so "C1" is
                    // compared as "C1" plus eight spaces. Oracle's rpad also cuts longer codes to
                    // 10 characters.
                    lcQuery += "where tblmobilelogin.CCLIENTCODE = rpad('" + EscapeSqlValue(lcClientCode) + "',10,' ') ";
                    loOraDR = loConnectDatabase.GetDataReader(lcQuery);
                    if (loOraDR.HasRows)
                    {
                        loOraDR.Read();
                        // -1 marks a locked account. The value must parse as Int16; if it does
                        // not, the catch below reports an exception.
                        if (Convert.ToInt16(loOraDR[0].ToString()) == -1)
                        {
                            lcReason = "01~Message : Your Account is Locked, Unlock Your Account";
                            loOraDR.Dispose();
                            Kill(oConn);
                            return lcReason;
                        }
                        else if (string.IsNullOrWhiteSpace(loOraDR[1].ToString()))
                        {
                            lcReason = "01~Message : Password Not Set, Set Your Password using Change Password Option";
                            loOraDR.Dispose();
                            Kill(oConn);
                            return lcReason;
                        }
                        else
                        {
                            //Check the Password Generation flag - if set the password will not work
                            if (lbCheckPassGenStatus)
                            {
                                // This query compares trimmed code and password, so surrounding
                                // spaces in the stored values do not matter.
                                lcQuery = "select tblmobilelogin.NPASSWORDATTEMPT, tblmobilelogin.nattemptsleft from tblmobilelogin ";
                                lcQuery += "where trim(tblmobilelogin.cclientcode)= '" + EscapeSqlValue(lcClientCode) + "' ";
                                lcQuery += "and trim(tblmobilelogin.cmobilepassword)= '" + EscapeSqlValue(lcPassword) + "'";
                                loOraDR = loConnectDatabase.GetDataReader(lcQuery);
                                if (loOraDR.HasRows)
                                {
                                    loOraDR.Read();
                                    // 1 means a generated password has not been changed yet, so
                                    // login is refused until it is.
                                    if (Convert.ToInt16(loOraDR[0].ToString()) == 1)
                                    {
                                        lcReason = "01~Message : You have recently generated a new Password, Please change the Password using Change Password Option and Continue to Login";
                                        loOraDR.Dispose();
                                        Kill(oConn);
                                        return lcReason;
                                    }
                                }
                                else
                                {
                                    // No matching row means the password is wrong. "98" sets this
                                    // result apart from the "01" account messages.
                                    lcReason = "98~Entered Password is incorrect";
                                    Kill(oConn);
                                    return lcReason;
                                }

                            }
                            // Reads column 1 of whichever reader is current: CMOBILEPASSWORD when
                            // the check above was skipped, or nattemptsleft when it ran.
                            if (string.IsNullOrWhiteSpace(loOraDR[1].ToString()))
                            {
                                lcReason = "01~Message : Password Not Set, Set Your Password using Change Password Option";
                                loOraDR.Dispose();
                                Kill(oConn);
                                return lcReason;
                            }

                        }
                    }
                    else
                    {
                        Kill(oConn);
                        // Used when the client has no login row, so that a client with a blank
                        // client-level password can have one created.
                        return chkBlankNullPassword(lcClientCode, "", true, lcFirmNumber);
                    }
                }
                else
                {
                    WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcInputParms + Environment.NewLine + Environment.NewLine + "Error : " + lcReason);
                    Kill(oConn);
                    return "01~Could not Connect to Database";
                }
            }
            catch (Exception)
            {
                WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcInputParms + Environment.NewLine + Environment.NewLine + "Error : " + lcReason);
                return "01~ExceptionMethod : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcInputParms + Environment.NewLine + Environment.NewLine + "Error : " + lcReason;
            }
            Kill(oConn);
            // Reached only after every check passed. It is a plain "99" without "~", and
            // ChangePassword compares against exactly that.
            return "99";
        }
        /// <summary>
        /// Handles a client with no mobile login row, based on the client-level password stored in
        /// clemaildetail for the firm. A non-blank stored password returns "02". A blank one
        /// creates a tblmobilelogin row and returns the Password Not Set message, unless a row
        /// already exists, which returns "02". No clemaildetail row, or no database connection,
        /// leaves the result as an empty string.
        /// </summary>
        private string chkBlankNullPassword(string lcClientCode, string lcPassword = "", bool lbCheckPassGenStatus = true, string lcFirmNumber = "")
        {
            string lcInputParms = lcFirmNumber + "," + lcClientCode + "," + (string.IsNullOrEmpty(lcPassword) ? "" : "****") + "," + lbCheckPassGenStatus;
            DbDataReader loOraDR = null;
            string lcQuery = "";
            string lcCountQry = "";
            string lcInsertInMobileLogin = "";
            string result = "";
            // Logged on entry with an empty result, and again before the final return with the
            // result.
            WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcInputParms + Environment.NewLine + Environment.NewLine + "Error : " + result);
            try
            {
                objUser = new UserObject();
                objUser.UserName = lcLDUserName;
                objUser.Password = lcLDPassword; ;
                objUser.ConnectTo = lcLDDataString;
                ConnectDatabase loConnectDatabase = new ConnectDatabase(objUser);
                if (loConnectDatabase.ConnectToDatabase())
                {
                    var dtInsert = new DataTable();
                    string dbpwd = "";
                    // trim() in the query makes a password of spaces only count as blank.
                    lcQuery = "select trim(clemaildetail.cclientlevelpassword) from clemaildetail ";
                    lcQuery += "where clemaildetail.oowncode='" + EscapeSqlValue(lcClientCode) + "' ";
                    lcQuery += "and FIRMNUMBER = '" + EscapeSqlValue(lcFirmNumber) + "'";
                    loOraDR = loConnectDatabase.GetDataReader(lcQuery);
                    if (loOraDR.HasRows)
                    {
                        loOraDR.Read();
                        dbpwd = loOraDR[0].ToString();
                        if (dbpwd == "")
                        {
                            try
                            {
                                lcCountQry = "select count(*) from tblmobilelogin ";
                                lcCountQry += "where tblmobilelogin.cclientcode='" + EscapeSqlValue(lcClientCode) + "' ";
                                loOraDR = loConnectDatabase.GetDataReader(lcCountQry);
                                if (loOraDR.HasRows)
                                {
                                    loOraDR.Read();
                                    // Any existing row for this exact client code, compared
                                    // without trimming, blocks the insert and returns "02".
                                    if (loOraDR[0].ToString() != "0")
                                    {
                                        result = "02";
                                        Kill(oConn);
                                        return result;
                                    }
                                }
                                // The insert runs on oConn, a separate connection that
                                // Initconnection opens on the LD data string with empty year and
                                // branch; it does not use loConnectDatabase.
                                result = Initconnection(lcFirmNumber, "", "", lcLDDataString);
                                if (result.Substring(0, 2) == "99")
                                {
                                    lcInsertInMobileLogin = "Insert into tblmobilelogin (cclientcode,dLogindate,cLastlogin,nattemptsleft,npasswordattempt,CMOBILEPASSWORD) values";
                                    // The new row gets the current time as login date, cLastlogin
                                    // 'Y', 5 attempts left, a zero attempt flag and an empty
                                    // mobile password. CheckAccountStatus later reports that empty
                                    // password as Password Not Set.
                                    lcInsertInMobileLogin += "('" + EscapeSqlValue(lcClientCode) + "',sysdate,'Y',5,0,'')";
                                    dtInsert = oConn.Ld_Datatable(lcInsertInMobileLogin);
                                    result = "01~Message : Password Not Set, Set Your Password using Change Password Option";
                                }
                                else
                                {
                                    result = "01~Could not connect to database";
                                }
                                Kill(oConn);
                                return result;

                            }
                            catch (Exception ex)
                            {
                                // No "~" follows "01" here, so the exception message comes
                                // straight after the code.
                                result = "01" + ex.Message;
                                Kill(oConn);
                                return result;
                            }

                        }
                        else
                        {
                            // A non-blank client-level password gives "02"; the final log and Kill
                            // still run.
                            result = "02";
                        }
                    }
                }
            }
            catch (Exception)
            {
                WriteMessageLog("Error : " + "01~Exception : Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcInputParms);
                return "01~Exception : Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcInputParms;
            }

            WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcInputParms + Environment.NewLine + Environment.NewLine + "Error : " + result);
            Kill(oConn);
            return result;
        }

        /// <summary>
        /// Only lcSoftware "LD" is handled. lcClientCode is passed by ref to GetUserId, so later
        /// steps use whatever code it leaves there, and pcTerminalCode keeps the original for the
        /// log. With a current password, CheckAccountStatus must pass and the password must match
        /// before the update; without one, the new password is written directly. Both paths set
        /// NPASSWORDATTEMPT to 0 and nattemptsleft to 5.
        /// </summary>
        public string ChangePassword(string lcFirmNumber, string lcClientCode, string lcCurPassword, string lcNewPassword, string lcSoftware, string lcConnectTo)
        {
            // When "Y", the client-level password in clemaildetail is kept equal to the new mobile
            // password.
            string lcSamePwdforCLandMobile = ConfigurationManager.AppSettings["SamePwdforCLandMobile"];
            string lcQuery = string.Empty;
            string lcResult = string.Empty;
            string lcDBPwd = "";
            string lcAccountStatus = string.Empty;
            string pcTerminalCode = lcClientCode;
            // Both passwords appear as **** in the log.
            string lcInputParms = lcFirmNumber + "," + lcClientCode + "," + (string.IsNullOrEmpty(lcCurPassword) ? "" : "****") + "," + (string.IsNullOrEmpty(lcNewPassword) ? "" : "****") + "," + lcSoftware + "," + lcConnectTo;
            DbDataReader loOraDR = null;
            WriteMessageLog("Method : " + MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Parameters : " + lcInputParms + Environment.NewLine);

            try
            {
                if (lcSoftware == "LD")
                {
                    objUser = new UserObject();
                    objUser.UserName = lcLDUserName;
                    objUser.Password = lcLDPassword; ;
                    objUser.ConnectTo = lcLDDataString;
                    ConnectDatabase loConnectDatabase = new ConnectDatabase(objUser);
                    if (loConnectDatabase.ConnectToDatabase())
                    {
                        if (!string.IsNullOrWhiteSpace(lcNewPassword))
                        {
                            string lcBranchCode = "";
                            // GetUserId must return exactly "99"; any other result goes back to
                            // the caller unchanged.
                            lcResult = GetUserId(lcFirmNumber, ref lcClientCode, ref lcBranchCode, loConnectDatabase);
                            WriteMessageLog("Terminal Code : " + pcTerminalCode + " LD Client Code : " + lcClientCode + "Result  " + lcResult);
                            if (lcResult != "99")
                            {
                                Kill(oConn);
                                return lcResult;
                            }
                            if (!string.IsNullOrWhiteSpace(lcCurPassword))
                            {
                                // The password check is turned off here (false) because the query
                                // below verifies the current password instead.
                                lcAccountStatus = CheckAccountStatus(lcClientCode, "", false, lcFirmNumber);
                                WriteMessageLog("Account Status " + lcAccountStatus);
                                if (lcAccountStatus != "99")
                                {
                                    Kill(oConn);
                                    return lcAccountStatus;
                                }
                                // Matches the untrimmed client code and password exactly.
                                lcQuery = "select tblmobilelogin.cmobilepassword from tblmobilelogin where tblmobilelogin.cclientcode = '" + EscapeSqlValue(lcClientCode) + "' and tblmobilelogin.cmobilepassword  = '" + EscapeSqlValue(lcCurPassword) + "' ";
                                try
                                {
                                    loOraDR = loConnectDatabase.GetDataReader(lcQuery);
                                    if (loOraDR.HasRows == false)
                                    {
                                        loOraDR.Close();
                                        lcResult = "01~Current Password is Incorrect ";
                                        WriteMessageLog("Error in Change Password : Result : " + lcResult);
                                        Kill(oConn);
                                        return lcResult;
                                    }

                                    loOraDR.Read();
                                    lcDBPwd = loOraDR[0].ToString().Trim();
                                    loOraDR.Close();
                                    // Writes the new password and clears the generated flag and
                                    // attempt count, so CheckAccountStatus no longer reports a
                                    // fresh or locked account.
                                    lcQuery = "Update tblmobilelogin Set cmobilepassword = '" + EscapeSqlValue(lcNewPassword) + "', NPASSWORDATTEMPT=0, nattemptsleft=5 WHERE cclientcode = '" + EscapeSqlValue(lcClientCode) + "' ";
                                    loConnectDatabase.ExecuteQuery(lcQuery);

                                    if (lcSamePwdforCLandMobile == "Y")
                                    {
                                        // Matches on trimmed oowncode with no firm number in the
                                        // condition, so every clemaildetail row with that code is
                                        // updated.
                                        lcQuery = "Update clemaildetail Set clemaildetail.cclientlevelpassword = '" + EscapeSqlValue(lcNewPassword) + "' WHERE trim(clemaildetail.oowncode) = '" + EscapeSqlValue(lcClientCode) + "' ";
                                        loConnectDatabase.ExecuteQuery(lcQuery);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (loOraDR != null)
                                        loOraDR.Close();
                                    lcResult = "01~Change Password Failed... ~" + ex.Message + "~" + ex.StackTrace;
                                    WriteMessageLog("Error in Change Password : " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + "Result : " + lcResult);
                                    // Rethrows to the outer catch, which builds the same message
                                    // again, logs it a second time and returns it.
                                    throw;
                                }
                            }
                            else
                            {
                                // Without a current password the row is matched on trimmed
                                // cclientcode.
                                lcQuery = "Update tblmobilelogin Set cmobilepassword = '" + EscapeSqlValue(lcNewPassword) + "', NPASSWORDATTEMPT=0, nattemptsleft=5 WHERE trim(cclientcode) = '" + EscapeSqlValue(lcClientCode) + "' ";
                                loConnectDatabase.ExecuteQuery(lcQuery);

                                if (lcSamePwdforCLandMobile == "Y")
                                {
                                    lcQuery = "Update clemaildetail Set clemaildetail.cclientlevelpassword = '" + EscapeSqlValue(lcNewPassword) + "' WHERE trim(clemaildetail.oowncode) = '" + EscapeSqlValue(lcClientCode) + "' ";
                                    loConnectDatabase.ExecuteQuery(lcQuery);
                                }
                            }
                            lcResult = "99~Password Changed Successfully... Please login with your New Password";
                        }
                        else
                        {
                            // A blank new password changes nothing.
                            lcResult = "01~Could not Change the Password";
                        }
                    }
                }
                else
                {
                    // Any lcSoftware other than "LD" is rejected.
                    lcResult = "01~ErrorCould not Change the Password ...";
                }
            }
            catch (Exception ex)
            {
                lcResult = "01~Change Password Failed... ~" + ex.Message + "~" + ex.StackTrace;
                WriteMessageLog("Error in Change Password : " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + "Result : " + lcResult);
            }
            // If the LD database could not be reached, lcResult is still empty, so an empty string
            // is returned.
            Kill(oConn);
            return lcResult;
        }
    }
}
