/*
 * Produces a global net outstanding report for one client and writes it to an XML file, returning
 * the file's path or an error string. It logs the parameters, records a history entry, looks up
 * the client's name and terminal code, and maps the menu and method type to a numeric method code.
 * That code and the charge selection decide which of three data routines fills the report table.
 * It then loads firm setup parameters, the contract logo and a pipe-joined company details string,
 * and saves the table with its schema. Every query phase follows an Initconnection call, and each
 * checks oConn.gcErrormessage: a message starting with "99" lets the method continue, and any
 * other message is returned unchanged.
 */
using System;
using System.Text;
using System.Data;
using System.IO;

namespace TelteZa
{
    public partial class TelteZaClass
    {

        #region Global outstanding

        /// <summary>
        /// Returns the XML path on success or an error message otherwise; loLogo, loCompanyDetails,
        /// lcClientName and lcTerminalCode are filled along the way. Dates must be passed as
        /// "dd/MM/yyyy" text.
        /// </summary>
        public string getGlobalOutstanding(int lnEntireExch, string lcExchangecode, int lnEntireBookType, string lcBookTypeCode,
                                                    int lnStartSettlement, int lnEndSettlement, string ldStartdate, string ldEnddate, int lnIgnoreFirmnumber,
                                                    string lcMethodType, int lnDatasessionid, string lcBackend, string lcDbfalias, string lcClientcode,
                                                    string lcSubString, int lnIgnoreExchange, string lcHavingfilter, string lcTransactionType, bool lbIgnorebroughtfowrward,
                                                    string lcChargeSelection, string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString,
                                                    string lcMenuName, string lcJasonOutput,
                                                    out System.IO.MemoryStream loLogo, out string loCompanyDetails, out string tcDLLError, out string lcClientName, out string lcTerminalCode)
        {

            // A comma-joined copy of most arguments, used only in the log lines; lcBranchId,
            // lcDataString and lcJasonOutput are not part of it.
            string lcParameter = "" + lnEntireExch + "," + lcExchangecode + "," + lnEntireBookType + "," + lcBookTypeCode + "," + lnStartSettlement + ","
                                    + lnEndSettlement + "," + ldStartdate + "," + ldEnddate + "," + lnIgnoreFirmnumber + "," + lcMethodType + "," + lnDatasessionid + "," + lcBackend +
                                    "," + lcDbfalias + "," + lcClientcode + "," + lcSubString + "," + lnIgnoreExchange + "," + lcHavingfilter + "," + lcTransactionType +
                                    "," + lbIgnorebroughtfowrward + "," + lcChargeSelection + "," + lcMenuName + "," + lcFinancialYear + "," + lcFirmnumber;
            WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Parameters : " + lcParameter);

            DataTable dtCompanyDetails = null;
            DataTable dtData = null;
            DataTable dtFirmBroker = null;
            DataTable dtClient = null;
            DataTable dtLogo = null;
            tcDLLError = "";
            loLogo = null;
            loCompanyDetails = null;
            string error = "";
            StringBuilder lcQuery = new StringBuilder();

            // These initial values are replaced by the ParseExact results below.
            DateTime ldPosdate = new DateTime();
            DateTime ldStartdateNew = new DateTime();
            DateTime ldEnddateNew = new DateTime();


            // These values are never reassigned in this method, so the data routines always
            // receive 0, empty strings and false for them.
            int lnYear = 0;
            string lcDbfName = "";
            string lcProdGroupCode = "";
            string lcProductGroupCode = "";
            int lnSecondYear = 0;

            // Set from the menu name and method type below; it stays 0 when neither menu name
            // matches.
            int lnGMethodType = 0;
            bool tbAvgCashPosition = false;

            // Parsing happens before the try block, so a date that does not match "dd/MM/yyyy"
            // throws FormatException to the caller instead of becoming an error string. The
            // position date and the range end are both taken from ldEnddate.
            ldPosdate = DateTime.ParseExact(ldEnddate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));
            ldStartdateNew = DateTime.ParseExact(ldStartdate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));
            ldEnddateNew = DateTime.ParseExact(ldEnddate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));
            // Out parameters must be assigned on every path, so both start empty and are filled
            // only after a successful client lookup.
            lcClientName = "";
            lcTerminalCode = "";

            try
            {
                // Records a history entry for this request against the firm and client. The
                // returned message is not checked, because error is reassigned by the next call.
                error = OptionHistory(lcFirmnumber, lcClientcode, "Query Data", lcMenuName + " - PDF", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);

                tcDLLError = "";
                loLogo = null;
                loCompanyDetails = null;

                // The message Initconnection returns is not checked; each phase relies on
                // oConn.gcErrormessage after its own query instead.
                error = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);

                // Filters the client lookup on Oowncode, with the client code passed through
                // EscapeSqlValue so a quote in it cannot end the SQL literal.
                dtClient = newoConn.getClientprintinformation(oConn, "and Ldfibs.Oowncode = '" + EscapeSqlValue(lcClientcode) + "'", 1, 0, 0);
                error = oConn.gcErrormessage;

                // Substring(0, 2) throws if the message is shorter than two characters; that
                // exception is handled by the catch block below.
                if (error.Substring(0, 2) != "99")
                {
                    WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "~" + Environment.NewLine + "Parameters : " + lcParameter + Environment.NewLine + "Error : " + error);
                    lcClientName = "";
                    lcTerminalCode = "";
                    return error;
                }

                // When no client row matches, the name and terminal code stay empty and the report
                // still goes ahead.
                if (dtClient.Rows.Count > 0)
                {
                    lcClientName = dtClient.Rows[0]["CCLIENTNAME"].ToString();
                    lcTerminalCode = dtClient.Rows[0]["CTERMCODE"].ToString();
                }

                error = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                // Each "Include Charges" method type maps to the same code as its plain form, so
                // the code alone does not carry the charge choice. For example, "Options Closing
                // Include Charges" under the derivative menu gives 32, the same as "Options
                // Closing". Any other menu name leaves the code at 0.
                if (lcMenuName == "LD Global Cash Net Outstanding")
                {
                    switch (lcMethodType)
                    {
                        case "Cumulative":
                            lnGMethodType = 1;
                            break;
                        case "Details":
                            lnGMethodType = 15;
                            break;
                        case "Cost-Basis":
                            lnGMethodType = 2;
                            break;

                        case "Cumulative Include Charges":
                            lnGMethodType = 1;
                            break;
                        case "Details Include Charges":
                            lnGMethodType = 15;
                            break;
                        case "Cost-Basis Include Charges":
                            lnGMethodType = 2;
                            break;

                        default:
                            lnGMethodType = 0;
                            break;
                    }
                }
                else if (lcMenuName == "LD Global Derivative Net OS")
                {
                    switch (lcMethodType)
                    {
                        case "Cumulative":
                            lnGMethodType = 42;
                            break;

                        case "Options Closing":
                            lnGMethodType = 32;
                            break;

                        case "Cost-Basis":
                            lnGMethodType = 4;
                            break;

                        case "Expiry-Expired":
                            lnGMethodType = 20;
                            break;

                        case "Cumulative Include Charges":
                            lnGMethodType = 42;
                            break;

                        case "Options Closing Include Charges":
                            lnGMethodType = 32;
                            break;

                        case "Cost-Basis Include Charges":
                            lnGMethodType = 4;
                            break;

                        case "Expiry-Expired Include Charges":
                            lnGMethodType = 20;
                            break;

                        default:
                            lnGMethodType = 0;
                            break;
                    }
                }

                // "Separately" selects globalnetoutstandingposition, and any other value selects
                // globalnetoutstandingposition_incl. Cost-Basis types bypass both and call
                // geteachtranprofitloss with identical arguments in either branch, so for them the
                // charge selection makes no difference.
                if (lcChargeSelection == "Separately")
                {
                    if (lcMethodType == "Cost-Basis" || lcMethodType == "Cost-Basis Include Charges")
                    {
                        dtData = newoConn.geteachtranprofitloss(lnEntireExch, lcExchangecode, lnEntireBookType, lcBookTypeCode, lnStartSettlement, lnEndSettlement, ldStartdateNew,
                            ldEnddateNew, lnIgnoreFirmnumber, lnGMethodType, lnDatasessionid, lcBackend, lcClientcode, lcSubString, lcHavingfilter, oConn, lcFirmnumber,
                            lnSecondYear, ldPosdate, tbAvgCashPosition);
                    }
                    else
                    {
                        dtData = newoConn.globalnetoutstandingposition(lnEntireExch, lcExchangecode, lnEntireBookType, lcBookTypeCode, lnStartSettlement, lnEndSettlement,
                                                    ldStartdateNew, ldEnddateNew, lnIgnoreFirmnumber, lnGMethodType, lnDatasessionid, lcBackend, lcDbfName, lcSubString,
                                                    lnIgnoreExchange, lcHavingfilter, lcTransactionType, lbIgnorebroughtfowrward, lcClientcode, lnYear, lnSecondYear,
                                                    ldPosdate, lcFirmnumber, oConn, lcProdGroupCode, lcProductGroupCode);
                    }
                }
                else
                {
                    if (lcMethodType == "Cost-Basis" || lcMethodType == "Cost-Basis Include Charges")
                    {
                        dtData = newoConn.geteachtranprofitloss(lnEntireExch, lcExchangecode, lnEntireBookType, lcBookTypeCode, lnStartSettlement, lnEndSettlement, ldStartdateNew,
                            ldEnddateNew, lnIgnoreFirmnumber, lnGMethodType, lnDatasessionid, lcBackend, lcClientcode, lcSubString, lcHavingfilter, oConn, lcFirmnumber,
                            lnSecondYear, ldPosdate, tbAvgCashPosition);
                    }
                    else
                    {
                        dtData = newoConn.globalnetoutstandingposition_incl(lnEntireExch, lcExchangecode, lnEntireBookType, lcBookTypeCode, lnStartSettlement, lnEndSettlement,
                                                    ldStartdateNew, ldEnddateNew, lnIgnoreFirmnumber, lnGMethodType, lnDatasessionid, lcBackend, lcDbfName, lcSubString,
                                                    lnIgnoreExchange, lcHavingfilter, lcTransactionType, lbIgnorebroughtfowrward, lcClientcode, lnYear, lnSecondYear,
                                                    ldPosdate, lcFirmnumber, oConn, lcProdGroupCode, lcProductGroupCode);
                    }
                }

                // This return does not write a log entry, and the client name and terminal code
                // keep the values found earlier.
                error = oConn.gcErrormessage;
                if (error.Substring(0, 2) != "99") return error;

                error = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                lcQuery = new StringBuilder();
                // Reads the firm's TBLSETUPPARAMETERS row. Only the success of this query decides
                // whether the logo, company details and XML steps run.
                lcQuery.Append(" Select CFIRMNUMBER as FIRM_CODE, CBACKUPDRIVE as BACKUPDRIVE, CRUNDATE as RUNDATE, CRUNTIME as RUNTIME, ");
                lcQuery.Append(" CHELPON as HELPON, CCITY as CITY, CJURISDICTION as JURISDICTION, CCONTRACTBILLHEADER as CONTBILLHEAD, CTRADETIMEPRINT as TRADETIMEPRINT, ");
                lcQuery.Append(" DFINANCIALSTARTDATE as FINSTARTDATE, DFINANCIALENDDATE as FINENDDATE, CPRT80132 as PRT80132, DLDSTARTDATE as LDSTARTDATE, ");
                lcQuery.Append(" DLDENDDATE as LDENDDATE, CDOSPRINTOUT as DOSPRINTOUT, CFAYEAR as FAYEAR, CPANGIR as PANGIR, CLASTPAGE as LLASTPAGE, ");
                lcQuery.Append(" CFINSTATEMENT1, CFINSTATEMENT2, CFINSTATEMENT3, CFINSTATEMENT4, CFINSTATEMENT5, CSPECIAL as LSPECIAL, ");
                lcQuery.Append(" CASPEMAIL, CNEWVERSION as LNEWVERSION, CFINSTATEMENT6, CFINSTATEMENT7, CFINSTATEMENT8, CDMARKSAME as LDMARKSAME, ");
                lcQuery.Append(" CROUNDOFFNETAMOUNT as LROUNDOFFNETAMOUNT, CTURNOVERBROKJV as LTURNOVERBROKJV, CEXCLUDEAUCTION as LEXCLUDEAUCTION, ");
                lcQuery.Append(" CCONTRACTGENERATIONATEND as LCONTRACTGENERATIONATEND, CHDFCEPAY, CIGNOREPRODR as LIGNOREPRODR, ");
                lcQuery.Append(" CMARGINACROSSCOMPANIES as LMARGINACROSSCOMPANIES, CHYPERTHREADEDMODE as LHYPERTHREADEDMODE, ");
                lcQuery.Append(" CWEBSITE, CALLOWSPECIALJV as LALLOWSPECIALJV, CPOASTOCKACROSSCOMPANIES as LPOASTOCKACROSSCOMPANIES, ");
                lcQuery.Append(" CPARTNERSHIPFIRM as LPARTNERSHIPFIRM, CLDCDSLBACKOFFICE as LLDCDSLBACKOFFICE, CLDNSDLBACKOFFICE as LLDNSDLBACKOFFICE, ");
                lcQuery.Append(" CBILLABOVE10000 as LBILLABOVE10000, CDEMSTATEMENT1, CDEMSTATEMENT2, CDEMSTATEMENT3, CPRODUCTSEPERATEBROKERAGE as LPRODUCTSEPERATEBROKERAGE, NNBFCNETWORTH, ");
                lcQuery.Append(" NNBFCCLIENTLIMIT, NNBFCMINIMUMBALANCE, NNBFCBREAKUPVALUE, CNFDSTARTTIME, CNFDENDTIME, DGLOBALSTARTDATE, ");
                lcQuery.Append(" DGLOBALENDDATE, CASIANSEGMENTACCOUNT, CCHANGEMASTERACCTPOSTING as LCHANGEMASTERACCTPOSTING, CMAINTAINSCRIPWISECHARGES as LMAINTAINSCRIPWISECHARGES, ");
                lcQuery.Append(" CEMAILID, CINSTITUTIONBROKERCODE, CSTPPATHFORFT, CSTPPATHFORNSDL, CSTPPATHFORNSEIT, CCOUNTRYNAME, NALLOWMULTILOGIN, NALLOWSINGLESIGNON, ");
                lcQuery.Append(" NALLOWSINGLESESSION, NSMSPROVIDER, CASIANFOSEGMENTACCOUNT, CASIANCURSEGMENTACCOUNT, CKRACOMPANYCODE, CMARSTATEMENT1, ");
                lcQuery.Append(" CMARSTATEMENT2, CMARSTATEMENT3, CMARSTATEMENT4, CMARSTATEMENT5, COMGEOBROKERACRONYM, CSTPPATHFORDERFT, CSTPPATHFORDERNSDL, CSTPPATHFORDERNSEIT, ");
                lcQuery.Append(" CSTPPATHFOROMGEODER, CSTPPATHFOROMGEOCASH, COMGEOMACHINEID, CNSDLKRACOMPANYCODE, CDOTEXKRACOMPANYCODE, CPATHFORCAMS, ");
                lcQuery.Append(" CCINNUMBER, CDELREQUESTENDTIME, CCHEQUEPATH, CNEFTPATH, CTRANSFERPATH, CFICODE, CREGIONCODE, CBRANCHCODE, CIPVORGCODE, CEMPCODE, CDEMSTATEMENT4, ");
                lcQuery.AppendFormat(" NSEBIMTFNETWORTH From TBLSETUPPARAMETERS TBLSETUPPARAMETERS Where TBLSETUPPARAMETERS.cFirmnumber = '{0}' ", EscapeSqlValue(lcFirmnumber));

                dtFirmBroker = oConn.Ld_Datatable(lcQuery.ToString());
                error = oConn.gcErrormessage;

                // If the setup query fails, control falls to the else branch and the error is
                // returned with no file written.
                if (oConn.gcErrormessage.Substring(0, 2) == "99")
                {

                    // Loads the contract logo blob and special message for the firm.
                    string lcSQLImage = " Select pContractLogoImage as pContractLogoImage,  cSpecialMessage as SPECIALMSG from tblhtmlimage tblhtmlimage Where cFirmnumber='" + EscapeSqlValue(lcFirmnumber) + "'";
                    dtLogo = oConn.Ld_Datatable(lcSQLImage);
                    error = oConn.gcErrormessage;
                    if (oConn.gcErrormessage.Substring(0, 2) == "99")
                    {
                        if (dtLogo != null && dtLogo.Rows.Count > 0)
                        {
                            // The alias is pContractLogoImage, but DataRow lookup by name falls
                            // back to a case-insensitive match, so "PCONTRACTLOGOIMAGE" finds it.
                            // The "as byte[]" cast yields null for a DBNull value, so a missing
                            // logo leaves loLogo null.
                            byte[] byteImage = dtLogo.Rows[0]["PCONTRACTLOGOIMAGE"] as byte[];
                            if (byteImage != null && byteImage.Length > 0)
                            {
                                // After Write, the stream's Position is at the end of the data, so
                                // a reader of loLogo must seek back to zero before reading.
                                MemoryStream ms = new MemoryStream();
                                ms.Write(byteImage, 0, byteImage.Length);
                                loLogo = ms;
                            }
                        }


                        lcQuery = new StringBuilder();
                        // Joins firm name, addresses, website, email, registered addresses, fax,
                        // telephone, compliance details, the five cMarStatement fields, CIN and
                        // PAN into one '|'-separated value, in that order. A consumer splits it by
                        // position, so the field order here must be kept.
                        lcQuery.Append(" Select trim(tblFirmcreation.Cfirmname)||'|'|| trim(tblFirmcreation.cAddress1)||'|'|| trim(tblFirmcreation.cAddress2)||'|'||");
                        lcQuery.Append(" trim(tblFirmcreation.cAddress3)||'|'|| trim(tblSetupparameters.cWebsite)||'|'|| ");
                        lcQuery.Append(" trim(tblSetupparameters.cEmailid)||'|'|| trim(tblFirmcreation.cRegAddress1)||'|'||");
                        lcQuery.Append(" trim(tblFirmcreation.cRegAddress2)||'|'|| trim(tblFirmcreation.cRegAddress3)||'|'||");
                        lcQuery.Append(" trim(tblFirmcreation.cFaxNumber)||'|'||trim(tblFirmcreation.cTelephoneNumber)||'|'||");
                        lcQuery.Append(" trim(tblFirmcreation.cComplianceofficer)||'|'||trim(tblFirmcreation.cComplianceemailid)||'|'||trim(tblFirmcreation.ccompliancecontact)||'|'||");
                        lcQuery.Append(" trim(tblSetupparameters.cMarStatement1)||'|'||trim(tblSetupparameters.cMarStatement2)||'|'||trim(tblSetupparameters.cMarStatement3)||'|'||trim(tblSetupparameters.cMarStatement4)||'|'||trim(tblSetupparameters.cMarStatement5)||'|'||");
                        lcQuery.Append(" trim(tblsetupparameters.cCinnumber)||'|'||trim(tblsetupparameters.Cpangir)");
                        lcQuery.Append(" from tblFirmcreation tblFirmcreation, tblSetupparameters tblSetupparameters,tblFirmoper tblFirmoper ");
                        lcQuery.AppendFormat(" Where tblFirmcreation.cUserFirmCode = '{0}'", EscapeSqlValue(lcFirmnumber));
                        lcQuery.Append(" and tblFirmcreation.cUserFirmcode = tblSetupparameters.cFirmnumber ");
                        lcQuery.Append(" and tblFirmoper.cFirmnumber=tblFirmcreation.cUserFirmcode ");
                        // Rows are restricted to the "LDBO" operator and to the requested
                        // financial year, in both tblFirmoper and tblSetupparameters.
                        lcQuery.AppendFormat(" and tblFirmoper.cOperator ='{0}' and tblFirmoper.cLdfy = '{1}'", "LDBO", EscapeSqlValue(lcFinancialYear));
                        lcQuery.AppendFormat(" and tblSetupparameters.cFayear = '{0}'", EscapeSqlValue(lcFinancialYear));

                        dtCompanyDetails = oConn.Ld_Datatable(lcQuery.ToString());
                        error = oConn.gcErrormessage;
                        // When the query succeeds but returns no row, a string of pipes only is
                        // used so consumers still get empty fields. When the query fails,
                        // loCompanyDetails stays null and the XML is still written.
                        if (oConn.gcErrormessage.Substring(0, 2) == "99")
                        {
                            if (dtCompanyDetails != null && dtCompanyDetails.Rows.Count > 0)
                                loCompanyDetails = dtCompanyDetails.Rows[0][0].ToString();
                            else
                                loCompanyDetails = "|||||||||||||||||||||";
                        }
                    }
                    // When the logo query fails, the company details step is skipped, but the
                    // report file is still produced. A null dtData makes Tables.Add throw, and the
                    // catch block below turns that into an error string.
                    DataSet ds = new DataSet();
                    ds.Tables.Add(dtData);
                    // Renaming sets the name on dtData itself, and "GT" becomes the element name
                    // in the XML.
                    ds.Tables[0].TableName = "GT";
                    // A new GUID in the name keeps concurrent calls from overwriting each other's
                    // files. The Download folder under the application base directory must already
                    // exist, or WriteXml throws.
                    string xmlFileName = "GlobalCash_" + System.Guid.NewGuid().ToString() + ".xml";
                    string xmlPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", xmlFileName);
                    // WriteSchema embeds the column definitions, so a reader can rebuild the
                    // column types when loading the file back.
                    ds.WriteXml(xmlPath, XmlWriteMode.WriteSchema);
                    return xmlPath;
                }
                else
                    return error;
            }
            catch (Exception ex)
            {
                // Any exception in the try block, including failed data calls and a short error
                // message, ends here. The connection is disconnected, and the client outputs are
                // cleared. loLogo and loCompanyDetails keep whatever values were already assigned.
                oConnDisconnnect();
                // The result starts with "01~" and adds the exception message, the stack trace and
                // the last error message seen.
                error = "01~Exception Error" + ex.Message + " " + ex.StackTrace + " " + error;
                WriteMessageLog("Exception ERROR : " + error);
                lcClientName = "";
                lcTerminalCode = "";
                return error;
            }

        }
        #endregion

    }
}
