/*
 * Serves company header data and two per-client report exports for one firm and financial year.
 * Each public method runs SQL through the shared oConn field and treats a status in
 * oConn.gcErrormessage whose first two characters are "99" as success. Any other status is logged
 * and thrown, returned as the result text, or copied into an out parameter. getCompanyLogo and
 * getCompanyDetails return the header pieces directly. getForm10DBDetails and getShortLongDetails
 * get report rows from the newoConn helpers, repeat the same logo and company queries into out
 * parameters, and write the rows as an XML file with its schema under the application's Download
 * folder, returning the file path. Parameter values spliced into the SQL text built here go
 * through EscapeSqlValue.
 */
using System;
using System.IO;
using System.Data;
using System.Text;



namespace TelteZa
{
 public partial class TelteZaClass
   {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example
        /// ab'c becomes ab''c. Null passes through as null, and string concatenation then puts
        /// nothing between the quotes.
        /// </summary>
        private static string EscapeSqlValue(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

        /// <summary>
        /// Returns the firm's logo bytes from tblhtmlimage as a new MemoryStream. It returns null
        /// when the query finds no row, or when the first row's image column is empty or not a byte
        /// array. Unlike the other methods here, a failed query is logged and thrown rather than
        /// returned as text.
        /// </summary>
        public System.IO.MemoryStream getCompanyLogo(string lcFirmNumber , string lcFinancialYear, string lcBranchId, string lcDataString)
        {
            // The return value of Initconnection is not examined; success is judged only by
            // oConn.gcErrormessage after the query.
            string result = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);

            string lcLogoSql = @" Select pContractLogoImage as pContractLogoImage, 
                        cSpecialMessage as SPECIALMSG from tblhtmlimage tblhtmlimage Where cFirmnumber='" + EscapeSqlValue(lcFirmNumber) + "'";

            DataTable loLogoview = oConn.Ld_Datatable(lcLogoSql);
            // The status text starts with a two-character code, and "99" means success.
            // Substring(0, 2) throws if the text is shorter than two characters.
            if (this.oConn.gcErrormessage.Substring(0, 2) != "99")
            {
                // Substring(3) drops the code and its separator, so a status of 01~table missing
                // puts only table missing into the log and the exception.
                string lcErrorMessage = "01~Method Call : InitConnection After Getting Branch Code" + Environment.NewLine +
                                        "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + Environment.NewLine +
                                        "Error Message : " + this.oConn.gcErrormessage.Substring(3);
                this.WriteMessageLog(lcErrorMessage);
                throw new Exception(lcErrorMessage);
            }
            if (loLogoview != null && loLogoview.Rows.Count > 0)
            {
                // The column is read by its upper-case name. DataTable falls back to a
                // case-insensitive match by name, so the alias pContractLogoImage is found.
                byte[] loLogodata = loLogoview.Rows[0]["PCONTRACTLOGOIMAGE"] as byte[];
                if (loLogodata != null && loLogodata.Length > 0)
                {
                    MemoryStream ms = new MemoryStream();
                    // Write leaves Position at the end of the bytes, so a consumer reads from the
                    // start only after resetting Position or by calling ToArray.
                    ms.Write(loLogodata, 0, loLogodata.Length);
                    return ms;
                }


            }
            return null;
        }

        /// <summary>
        /// Returns one pipe-joined string from the first row, so callers split on '|' and read
        /// fields by position. The fields come in this order: firm name, three addresses, website,
        /// e-mail, three registered addresses, fax, telephone, the three compliance columns,
        /// cMarStatement1 to 5, cCinnumber and Cpangir.
        /// </summary>
        public string getCompanyDetails(string lcFirmNumber, string lcFinancialYear, string lcBranchId, string lcDataString)
        {
            // Placeholder returned when the query succeeds with no rows. It holds only separators,
            // so splitting on '|' gives all-empty fields instead of a shorter array.
            string lcReturnValue = "|||||||||||||||||||||";
            
                string result = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);

                StringBuilder loSelQuery = new StringBuilder();
                loSelQuery.Append(" Select trim(tblFirmcreation.Cfirmname)||'|'|| trim(tblFirmcreation.cAddress1)||'|'|| trim(tblFirmcreation.cAddress2)||'|'||");
                loSelQuery.Append(" trim(tblFirmcreation.cAddress3)||'|'|| trim(tblSetupparameters.cWebsite)||'|'|| ");
                loSelQuery.Append(" trim(tblSetupparameters.cEmailid)||'|'|| trim(tblFirmcreation.cRegAddress1)||'|'||");
                loSelQuery.Append(" trim(tblFirmcreation.cRegAddress2)||'|'|| trim(tblFirmcreation.cRegAddress3)||'|'||");
                loSelQuery.Append(" trim(tblFirmcreation.cFaxNumber)||'|'||trim(tblFirmcreation.cTelephoneNumber)||'|'||");
                loSelQuery.Append(" trim(tblFirmcreation.cComplianceofficer)||'|'||trim(tblFirmcreation.cComplianceemailid)||'|'||trim(tblFirmcreation.ccompliancecontact)||'|'||");
                loSelQuery.Append(" trim(tblSetupparameters.cMarStatement1)||'|'||trim(tblSetupparameters.cMarStatement2)||'|'||trim(tblSetupparameters.cMarStatement3)||'|'||trim(tblSetupparameters.cMarStatement4)||'|'||trim(tblSetupparameters.cMarStatement5)||'|'||");
                loSelQuery.Append(" trim(tblsetupparameters.cCinnumber)||'|'||trim(tblsetupparameters.Cpangir)");
                loSelQuery.Append(" from tblFirmcreation tblFirmcreation, tblSetupparameters tblSetupparameters,tblFirmoper tblFirmoper ");
                // Rows must match on firm code across all three tables. tblFirmoper must hold a
                // row for operator LDBO with cLdfy equal to the financial year, and the setup row
                // must be for the same year. Any missing link yields no row, and the method
                // returns the placeholder.
                loSelQuery.AppendFormat(" Where tblFirmcreation.cUserFirmCode = '{0}'", EscapeSqlValue(lcFirmNumber));
                loSelQuery.Append(" and tblFirmcreation.cUserFirmcode = tblSetupparameters.cFirmnumber ");
                loSelQuery.Append(" and tblFirmoper.cFirmnumber=tblFirmcreation.cUserFirmcode ");
                loSelQuery.AppendFormat(" and tblFirmoper.cOperator ='{0}' and tblFirmoper.cLdfy = '{1}'", "LDBO", EscapeSqlValue(lcFinancialYear));
                loSelQuery.AppendFormat(" and tblSetupparameters.cFayear = '{0}'", EscapeSqlValue(lcFinancialYear));

                // A failed query returns its error status; an empty result returns the
                // placeholder.
                DataTable loComapnyDetails = oConn.Ld_Datatable(loSelQuery.ToString());
                if (oConn.gcErrormessage.Substring(0, 2) != "99") return oConn.gcErrormessage;

                if (loComapnyDetails!=null && loComapnyDetails.Rows.Count>0)
                    lcReturnValue = loComapnyDetails.Rows[0][0].ToString();
            return lcReturnValue;
        }

        /// <summary>
        /// Builds the Form 10 DB dataset (client, STT and setup tables) for one client and writes
        /// it to an XML file under the Download folder. It returns the file path or an error text.
        /// The logo, company details and membership code are returned through out
        /// parameters when their queries succeed.
        /// </summary>
        public string getForm10DBDetails(string lcFirmNumber,string lcFinancialYear, string lcBranchId,string lcClientcode, string lcLoginDate,string lcStartDate,string lcEndDate,string lcExchangeOperation, string lcDataString,string lcMenuName,out MemoryStream loLogo,out string loCompanyDetails , out string tcMemberCode, out string tcDLLError)
        {
                DataSet loDataSet = null;
                DataTable loEsetup = null;
                DataTable loclient = null;
                DataTable loSTT = null;
                DataTable loLogoview = null;
                DataTable loCompany = null;
                DataTable loMembershipCode = null;
                string lcErrormsg = "";
                string lcSql = string.Empty;
                StringBuilder loSelQuery = new StringBuilder();
                DateTime loFromdate;
                DateTime loTodate;

                // Built once and reused in the entry log below and in the catch block's error
                // text.
                string lcMethodParameter = lcFirmNumber + "," +
                                                                    lcFinancialYear + "," +
                                                                    lcBranchId + "," +
                                                                    lcClientcode  + "," +
                                                                    lcLoginDate + "," +
                                                                    lcStartDate + "," + 
                                                                    lcEndDate +  "," + 
                                                                    lcExchangeOperation + "," + 
                                                                    lcDataString + lcMenuName;


                this.WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + Environment.NewLine +
                                            "Parameters : " + lcMethodParameter + Environment.NewLine);

                // C# requires out parameters to be set before any normal return. These defaults
                // hold for every early return below, including the STT and member-code failures.
                tcDLLError = "";
                tcMemberCode = "";
                loLogo = null;
                loCompanyDetails = null;
                // ParseExact accepts only the exact dd/MM/yyyy pattern with two-digit day and
                // month. These calls sit outside the try, so a malformed date throws a
                // FormatException to the caller instead of coming back as an error text.
                loFromdate = DateTime.ParseExact(lcStartDate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));
                loTodate = DateTime.ParseExact(lcEndDate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));


                try
                {
                    tcDLLError = "";
                    tcMemberCode = "";

                    loLogo = null;
                    loCompanyDetails = null;
                    int tnstype = 5;
                    // Records this query in the option history. The returned text is not checked
                    // before the report work starts.
                    string lcResult = OptionHistory(lcFirmNumber, lcClientcode, "Query Data", "View Form 10 DB", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);

                    // No Initconnection call comes before this one in this method, so the STT
                    // calculation runs on oConn as it is already set up on this instance. tnstype
                    // is fixed at 5 here.
                    loSTT = newoConn.Sttcalculation(tnstype, lcClientcode, loFromdate, loTodate, oConn, lcExchangeOperation);
                    lcErrormsg = oConn.gcErrormessage;

                    // An STT failure ends the method. The connection is released through Kill, and
                    // the raw status, code included, becomes the result.
                    if (lcErrormsg.Substring(0, 2) != "99")
                    {
                        Kill(oConn);
                        return lcErrormsg;
                    }
                int intInclCharges = 23;
                int tnSettType = 0;

                int lnstt = 0;
                // Limits the client print query to this one client's code, escaped as a SQL
                // literal.
                string tcWhereClause = " and Ldfibs.Oowncode = '" + EscapeSqlValue(lcClientcode) + "'";

                // Initconnection is repeated before each later query phase, each time with the
                // same firm, year, branch and data string.
                lcResult = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);


                loclient = newoConn.getClientprintinformation(this.oConn, tcWhereClause, intInclCharges, tnSettType, lnstt);
            
                    lcErrormsg = oConn.gcErrormessage;

                    // A client-query failure does not stop the method. tcDLLError gets the status
                    // text without its code, the member-code lookup is skipped, and execution goes
                    // on to the setup query.
                    if (this.oConn.gcErrormessage.Substring(0, 2) != "99")
                    {
                        tcDLLError = this.oConn.gcErrormessage.Substring(3);
                    }
                    else
                    {
                        lcResult = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                        // getMemberShipCode returns SQL text for the exchange operation and firm.
                        // This method runs it and reads CMEMBERCODE from the first row.
                        string lcMemberCodeSql = getMemberShipCode(lcExchangeOperation, lcFirmNumber);

                            loMembershipCode = this.oConn.Ld_Datatable(lcMemberCodeSql);
                            lcErrormsg = this.oConn.gcErrormessage;

                            // A member-code failure ends the method after Kill. It returns the
                            // status without its code, while the other failure returns in this
                            // method keep the code.
                            if (this.oConn.gcErrormessage.Substring(0, 2) != "99")
                            {
                                tcDLLError = this.oConn.gcErrormessage.Substring(3);
                                Kill(oConn);
                                return tcDLLError;
                            }
                            if (loMembershipCode != null && loMembershipCode.Rows.Count > 0)
                            {
                                // When the lookup succeeds with no rows, tcMemberCode keeps its
                                // empty-string default.
                                tcMemberCode = loMembershipCode.Rows[0]["CMEMBERCODE"].ToString();
                            }
                        }
                lcResult = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                

                loSelQuery = new StringBuilder();
                loSelQuery.Append(" Select CFIRMNUMBER as FIRM_CODE, CBACKUPDRIVE as BACKUPDRIVE, CRUNDATE as RUNDATE, CRUNTIME as RUNTIME, ");
                loSelQuery.Append(" CHELPON as HELPON, CCITY as CITY, CJURISDICTION as JURISDICTION, CCONTRACTBILLHEADER as CONTBILLHEAD, CTRADETIMEPRINT as TRADETIMEPRINT, ");
                loSelQuery.Append(" DFINANCIALSTARTDATE as FINSTARTDATE, DFINANCIALENDDATE as FINENDDATE, CPRT80132 as PRT80132, DLDSTARTDATE as LDSTARTDATE, ");
                loSelQuery.Append(" DLDENDDATE as LDENDDATE, CDOSPRINTOUT as DOSPRINTOUT, CFAYEAR as FAYEAR, CPANGIR as PANGIR, CLASTPAGE as LLASTPAGE, ");
                loSelQuery.Append(" CFINSTATEMENT1, CFINSTATEMENT2, CFINSTATEMENT3, CFINSTATEMENT4, CFINSTATEMENT5, CSPECIAL as LSPECIAL, ");
                loSelQuery.Append(" CASPEMAIL, CNEWVERSION as LNEWVERSION, CFINSTATEMENT6, CFINSTATEMENT7, CFINSTATEMENT8, CDMARKSAME as LDMARKSAME, ");
                loSelQuery.Append(" CROUNDOFFNETAMOUNT as LROUNDOFFNETAMOUNT, CTURNOVERBROKJV as LTURNOVERBROKJV, CEXCLUDEAUCTION as LEXCLUDEAUCTION, ");
                loSelQuery.Append(" CCONTRACTGENERATIONATEND as LCONTRACTGENERATIONATEND, CHDFCEPAY, CIGNOREPRODR as LIGNOREPRODR, ");
                loSelQuery.Append(" CMARGINACROSSCOMPANIES as LMARGINACROSSCOMPANIES, CHYPERTHREADEDMODE as LHYPERTHREADEDMODE, ");
                loSelQuery.Append(" CWEBSITE, CALLOWSPECIALJV as LALLOWSPECIALJV, CPOASTOCKACROSSCOMPANIES as LPOASTOCKACROSSCOMPANIES, ");
                loSelQuery.Append(" CPARTNERSHIPFIRM as LPARTNERSHIPFIRM, CLDCDSLBACKOFFICE as LLDCDSLBACKOFFICE, CLDNSDLBACKOFFICE as LLDNSDLBACKOFFICE, ");
                loSelQuery.Append(" CBILLABOVE10000 as LBILLABOVE10000, CDEMSTATEMENT1, CDEMSTATEMENT2, CDEMSTATEMENT3, CPRODUCTSEPERATEBROKERAGE as LPRODUCTSEPERATEBROKERAGE, NNBFCNETWORTH, ");
                loSelQuery.Append(" NNBFCCLIENTLIMIT, NNBFCMINIMUMBALANCE, NNBFCBREAKUPVALUE, CNFDSTARTTIME, CNFDENDTIME, DGLOBALSTARTDATE, ");
                loSelQuery.Append(" DGLOBALENDDATE, CASIANSEGMENTACCOUNT, CCHANGEMASTERACCTPOSTING as LCHANGEMASTERACCTPOSTING, CMAINTAINSCRIPWISECHARGES as LMAINTAINSCRIPWISECHARGES, ");
                loSelQuery.Append(" CEMAILID, CINSTITUTIONBROKERCODE, CSTPPATHFORFT, CSTPPATHFORNSDL, CSTPPATHFORNSEIT, CCOUNTRYNAME, NALLOWMULTILOGIN, NALLOWSINGLESIGNON, ");
                loSelQuery.Append(" NALLOWSINGLESESSION, NSMSPROVIDER, CASIANFOSEGMENTACCOUNT, CASIANCURSEGMENTACCOUNT, CKRACOMPANYCODE, CMARSTATEMENT1, ");
                loSelQuery.Append(" CMARSTATEMENT2, CMARSTATEMENT3, CMARSTATEMENT4, CMARSTATEMENT5, COMGEOBROKERACRONYM, CSTPPATHFORDERFT, CSTPPATHFORDERNSDL, CSTPPATHFORDERNSEIT, ");
                loSelQuery.Append(" CSTPPATHFOROMGEODER, CSTPPATHFOROMGEOCASH, COMGEOMACHINEID, CNSDLKRACOMPANYCODE, CDOTEXKRACOMPANYCODE, CPATHFORCAMS, ");
                loSelQuery.Append(" CCINNUMBER, CDELREQUESTENDTIME, CCHEQUEPATH, CNEFTPATH, CTRANSFERPATH, CFICODE, CREGIONCODE, CBRANCHCODE, CIPVORGCODE, CEMPCODE, CDEMSTATEMENT4, ");
                loSelQuery.AppendFormat(" NSEBIMTFNETWORTH From TBLSETUPPARAMETERS TBLSETUPPARAMETERS Where TBLSETUPPARAMETERS.cFirmnumber = '{0}' ", EscapeSqlValue(lcFirmNumber));

                // The Esetup table carries the firm's setup columns, many renamed by alias, into
                // the XML alongside the client and STT rows.
                loEsetup = oConn.Ld_Datatable(loSelQuery.ToString());
                lcErrormsg = this.oConn.gcErrormessage;
                // The XML is produced only when the setup query succeeds. When it fails, the
                // method returns the query's error status.
                if (this.oConn.gcErrormessage.Substring(0, 2) == "99")
                {
                    string loLogoSql = @" Select pContractLogoImage as pContractLogoImage, 
                        cSpecialMessage as SPECIALMSG from tblhtmlimage tblhtmlimage Where cFirmnumber='" + EscapeSqlValue(lcFirmNumber) + "'";

                    // The logo and company-details queries only fill out parameters. A failed logo
                    // query leaves both outs null, skips the company query and still writes the
                    // XML.
                    loLogoview = oConn.Ld_Datatable(loLogoSql);
                    lcErrormsg = this.oConn.gcErrormessage;
                    if (this.oConn.gcErrormessage.Substring(0, 2) == "99" )
                    {

                        if (loLogoview != null && loLogoview.Rows.Count > 0)
                        {

                            byte[] loLogodata = loLogoview.Rows[0]["PCONTRACTLOGOIMAGE"] as byte[];
                            if (loLogodata != null && loLogodata.Length > 0)
                            {
                                MemoryStream ms = new MemoryStream();
                                ms.Write(loLogodata, 0, loLogodata.Length);
                                loLogo = ms;
                            }
                        }
                        loSelQuery = new StringBuilder();
                        loSelQuery.Append(" Select trim(tblFirmcreation.Cfirmname)||'|'|| trim(tblFirmcreation.cAddress1)||'|'|| trim(tblFirmcreation.cAddress2)||'|'||");
                        loSelQuery.Append(" trim(tblFirmcreation.cAddress3)||'|'|| trim(tblSetupparameters.cWebsite)||'|'|| ");
                        loSelQuery.Append(" trim(tblSetupparameters.cEmailid)||'|'|| trim(tblFirmcreation.cRegAddress1)||'|'||");
                        loSelQuery.Append(" trim(tblFirmcreation.cRegAddress2)||'|'|| trim(tblFirmcreation.cRegAddress3)||'|'||");
                        loSelQuery.Append(" trim(tblFirmcreation.cFaxNumber)||'|'||trim(tblFirmcreation.cTelephoneNumber)||'|'||");
                        loSelQuery.Append(" trim(tblFirmcreation.cComplianceofficer)||'|'||trim(tblFirmcreation.cComplianceemailid)||'|'||trim(tblFirmcreation.ccompliancecontact)||'|'||");
                         loSelQuery.Append(" trim(tblSetupparameters.cMarStatement1)||'|'||trim(tblSetupparameters.cMarStatement2)||'|'||trim(tblSetupparameters.cMarStatement3)||'|'||trim(tblSetupparameters.cMarStatement4)||'|'||trim(tblSetupparameters.cMarStatement5)||'|'||");
                        loSelQuery.Append(" trim(tblsetupparameters.cCinnumber)||'|'||trim(tblsetupparameters.Cpangir)");
                        loSelQuery.Append(" from tblFirmcreation tblFirmcreation, tblSetupparameters tblSetupparameters,tblFirmoper tblFirmoper ");
                        loSelQuery.AppendFormat(" Where tblFirmcreation.cUserFirmCode = '{0}'", EscapeSqlValue(lcFirmNumber));
                        loSelQuery.Append(" and tblFirmcreation.cUserFirmcode = tblSetupparameters.cFirmnumber ");
                        loSelQuery.Append(" and tblFirmoper.cFirmnumber=tblFirmcreation.cUserFirmcode ");
                        loSelQuery.AppendFormat(" and tblFirmoper.cOperator ='{0}' and tblFirmoper.cLdfy = '{1}'", "LDBO", EscapeSqlValue(lcFinancialYear));
                        loSelQuery.AppendFormat(" and tblSetupparameters.cFayear = '{0}'", EscapeSqlValue(lcFinancialYear));

                        // The same pipe-joined company query as getCompanyDetails. It runs only
                        // when the logo query succeeded.
                        loCompany = oConn.Ld_Datatable(loSelQuery.ToString());
                        lcErrormsg = this.oConn.gcErrormessage;
                        if (this.oConn.gcErrormessage.Substring(0, 2) == "99")
                        {
                            // On success with no rows, the out parameter gets the separator-only
                            // placeholder. It stays null if this query fails.
                            if (loCompany != null && loCompany.Rows.Count > 0)
                                loCompanyDetails = loCompany.Rows[0][0].ToString();
                            else
                                loCompanyDetails = "|||||||||||||||||||||";
                        }
                    }

                    // Renames the STT client column to CCLIENTCODE so it matches the Client
                    // table's key column used by the relation below.
                    if (loSTT.Columns.Contains("OOWNCODE"))
                        loSTT.Columns["OOWNCODE"].ColumnName = "CCLIENTCODE";
                    if (loSTT.Columns.Contains("NVALLAN") & tnstype == 2)
                        loSTT.Columns["NVALLAN"].ColumnName = "VALLAN";

                    // These names become the element names in the written XML and the keys used to
                    // look the tables up in the DataSet.
                    loclient.TableName = "Client";
                    loSTT.TableName = "STT";
                    loEsetup.TableName = "Esetup";

                    loDataSet = new DataSet();
                    // Copies are added because a DataTable already owned by another DataSet cannot
                    // be added to a second one. Copying works whichever way the helpers built
                    // their tables.
                    loDataSet.Tables.Add(loclient.Copy());
                    loDataSet.Tables.Add(loSTT.Copy());
                    loDataSet.Tables.Add(loEsetup.Copy());

                    DataColumn[] pkc = new DataColumn[1];
                    // Setting the key requires unique, non-null CCLIENTCODE values in Client. A
                    // duplicate or a null throws, and the catch block returns the error text.
                    pkc[0] = loDataSet.Tables["Client"].Columns["CCLIENTCODE"];
                    loDataSet.Tables["Client"].PrimaryKey = pkc;
                    // Tables[0] and Tables[1] are Client and STT by insertion order, and both must
                    // have a CCLIENTCODE column. By default, adding the relation also adds a
                    // foreign-key constraint. An STT row whose CCLIENTCODE has no Client row
                    // therefore makes Relations.Add throw into the catch block.
                    DataRelation loMainRelation = new DataRelation("loMainRelation",
                                                                          loDataSet.Tables[0].Columns["CCLIENTCODE"],
                                                                          loDataSet.Tables[1].Columns["CCLIENTCODE"]);

                    loDataSet.Relations.Add(loMainRelation);

                    // A fresh GUID on each call keeps repeated or concurrent requests from
                    // overwriting each other's files.
                    string lcFileName = "STT_" + Guid.NewGuid().ToString() + ".xml";
                    string sPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Download",lcFileName);
                    // WriteSchema puts the schema inline so a reader can restore the column types
                    // and the relation. The Download folder must already exist, or WriteXml throws
                    // into the catch block.
                    loDataSet.WriteXml(sPath, XmlWriteMode.WriteSchema);

                    // Kill runs on the success path as well, so oConn is released before the path
                    // is returned.
                    Kill(oConn);
                    return sPath;
                }
                else
                {
                    Kill(oConn);
                    return lcErrormsg;
                }
            }
            catch (Exception ex)
            {
                    this.oConnDisconnnect();
                    // The 01~ prefix marks the text as a failure to callers that compare its first
                    // two characters with 99. The text carries the exception message, the stack
                    // trace, the last query status and the logged parameter list.
                    lcErrormsg = "01~Exception Error" + ex.Message + " " + ex.StackTrace+ " " +lcErrormsg + System.Environment.NewLine +
                                 "Parameters : " + lcMethodParameter;
                    this.WriteMessageLog("Form 10 DB Exception : " + lcErrormsg);
                    Kill(oConn);
                    return lcErrormsg;
            }
        }

        /// <summary>
        /// Writes each transaction's profit and loss for one client, as table tblSL, to an XML file
        /// under the Download folder. It returns the path or an error text.
        /// tnIncludeCharges is passed both as the cheque-charge flag and as the cess flag.
        /// </summary>
        public string getShortLongDetails(string lcFirmNumber, string lcFinancialYear, string lcBranchId, string lcClientcode,
            string lcLoginDate, string lcStartdate, string lcEnddate, int tnIncludeCharges,string lcDataString, out MemoryStream loLogo, out string loCompanyDetails ,out string tcDLLError)
        {
            DataTable dtRecords = null;            
            DataTable loEsetup = null;
            DataTable loLogoview = null;
            DataTable loCompany = null;

            tcDLLError = "";

            loLogo = null;
            loCompanyDetails = null;

            string lcErrorMessage = "";
            string lcResult;
            string lcSql = string.Empty;
            StringBuilder loSelQuery = new StringBuilder();

            try
            {
                tcDLLError = "";
                loLogo = null;
                loCompanyDetails = null;

                // Here the connection is opened before the report call, and the date parsing sits
                // inside the try. A malformed date therefore comes back as an 01~ error text
                // rather than an exception.
                lcResult = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                string lcrec = lcClientcode + "," + lcBranchId + ";";

                DateTime fdtrd = new DateTime();
                DateTime ltdtrd = new DateTime();
                DateTime ltdtld = new DateTime();
                // The locals below are fixed arguments for geteachtranprofitloss. Only the client
                // code, the two dates, tnIncludeCharges and oConn come from the caller.
                int tnIchq = tnIncludeCharges;
                string tcType = "Oracle";
                int tlsave = 1;
                int tnIcess = tnIncludeCharges;
                string tcwhereclause = "";
                int tnIscrp = 1;
                string tctablename = "";
                int tlOsl = 1;
                string tcRecord = "";
                int tnstt = 0;
                int tnrec = 9999999;
                int tnSettType = 0;
                string lcRecords = "";
                string tcSeries = "";
                bool tluptomaxinterim = false;
                int tnMain = 0;

                fdtrd = DateTime.ParseExact(lcStartdate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));
                ltdtrd = DateTime.ParseExact(lcEnddate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));
                // ltdtld is parsed from the end date, the same as ltdtrd, so the report's two
                // end-date arguments always match.
                ltdtld = DateTime.ParseExact(lcEnddate, "dd/MM/yyyy", new System.Globalization.CultureInfo("en-US"));

                lcResult = OptionHistory(lcFirmNumber, lcClientcode, "Query Data", "Short Term/Long Term - PDF", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
               
                // Gets one profit-and-loss row per transaction for this client. This returned
                // table is the one written to the XML file.
                dtRecords = newoConn.geteachtranprofitloss(tnIscrp, tctablename, tlOsl, tcRecord, tnstt,
                                                                                 tnrec, fdtrd, ltdtrd, tnSettType, tnIchq, tlsave, tcType,
                                                                                 lcClientcode, lcRecords, tcSeries, oConn, tcwhereclause,
                                                                                 tnMain, ltdtld, tluptomaxinterim);
                lcErrorMessage = oConn.gcErrormessage;

                // A report failure returns the raw status, code included, without running the
                // setup, logo or company queries.
                if (lcErrorMessage.Substring(0, 2) != "99")
                {
                    return lcErrorMessage;
                }
                else
                {
                    lcResult = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId,lcDataString);
                    loSelQuery = new StringBuilder();
                    loSelQuery.Append(" Select CFIRMNUMBER as FIRM_CODE, CBACKUPDRIVE as BACKUPDRIVE, CRUNDATE as RUNDATE, CRUNTIME as RUNTIME, ");
                    loSelQuery.Append(" CHELPON as HELPON, CCITY as CITY, CJURISDICTION as JURISDICTION, CCONTRACTBILLHEADER as CONTBILLHEAD, CTRADETIMEPRINT as TRADETIMEPRINT, ");
                    loSelQuery.Append(" DFINANCIALSTARTDATE as FINSTARTDATE, DFINANCIALENDDATE as FINENDDATE, CPRT80132 as PRT80132, DLDSTARTDATE as LDSTARTDATE, ");
                    loSelQuery.Append(" DLDENDDATE as LDENDDATE, CDOSPRINTOUT as DOSPRINTOUT, CFAYEAR as FAYEAR, CPANGIR as PANGIR, CLASTPAGE as LLASTPAGE, ");
                    loSelQuery.Append(" CFINSTATEMENT1, CFINSTATEMENT2, CFINSTATEMENT3, CFINSTATEMENT4, CFINSTATEMENT5, CSPECIAL as LSPECIAL, ");
                    loSelQuery.Append(" CASPEMAIL, CNEWVERSION as LNEWVERSION, CFINSTATEMENT6, CFINSTATEMENT7, CFINSTATEMENT8, CDMARKSAME as LDMARKSAME, ");
                    loSelQuery.Append(" CROUNDOFFNETAMOUNT as LROUNDOFFNETAMOUNT, CTURNOVERBROKJV as LTURNOVERBROKJV, CEXCLUDEAUCTION as LEXCLUDEAUCTION, ");
                    loSelQuery.Append(" CCONTRACTGENERATIONATEND as LCONTRACTGENERATIONATEND, CHDFCEPAY, CIGNOREPRODR as LIGNOREPRODR, ");
                    loSelQuery.Append(" CMARGINACROSSCOMPANIES as LMARGINACROSSCOMPANIES, CHYPERTHREADEDMODE as LHYPERTHREADEDMODE, ");
                    loSelQuery.Append(" CWEBSITE, CALLOWSPECIALJV as LALLOWSPECIALJV, CPOASTOCKACROSSCOMPANIES as LPOASTOCKACROSSCOMPANIES, ");
                    loSelQuery.Append(" CPARTNERSHIPFIRM as LPARTNERSHIPFIRM, CLDCDSLBACKOFFICE as LLDCDSLBACKOFFICE, CLDNSDLBACKOFFICE as LLDNSDLBACKOFFICE, ");
                    loSelQuery.Append(" CBILLABOVE10000 as LBILLABOVE10000, CDEMSTATEMENT1, CDEMSTATEMENT2, CDEMSTATEMENT3, CPRODUCTSEPERATEBROKERAGE as LPRODUCTSEPERATEBROKERAGE, NNBFCNETWORTH, ");
                    loSelQuery.Append(" NNBFCCLIENTLIMIT, NNBFCMINIMUMBALANCE, NNBFCBREAKUPVALUE, CNFDSTARTTIME, CNFDENDTIME, DGLOBALSTARTDATE, ");
                    loSelQuery.Append(" DGLOBALENDDATE, CASIANSEGMENTACCOUNT, CCHANGEMASTERACCTPOSTING as LCHANGEMASTERACCTPOSTING, CMAINTAINSCRIPWISECHARGES as LMAINTAINSCRIPWISECHARGES, ");
                    loSelQuery.Append(" CEMAILID, CINSTITUTIONBROKERCODE, CSTPPATHFORFT, CSTPPATHFORNSDL, CSTPPATHFORNSEIT, CCOUNTRYNAME, NALLOWMULTILOGIN, NALLOWSINGLESIGNON, ");
                    loSelQuery.Append(" NALLOWSINGLESESSION, NSMSPROVIDER, CASIANFOSEGMENTACCOUNT, CASIANCURSEGMENTACCOUNT, CKRACOMPANYCODE, CMARSTATEMENT1, ");
                    loSelQuery.Append(" CMARSTATEMENT2, CMARSTATEMENT3, CMARSTATEMENT4, CMARSTATEMENT5, COMGEOBROKERACRONYM, CSTPPATHFORDERFT, CSTPPATHFORDERNSDL, CSTPPATHFORDERNSEIT, ");
                    loSelQuery.Append(" CSTPPATHFOROMGEODER, CSTPPATHFOROMGEOCASH, COMGEOMACHINEID, CNSDLKRACOMPANYCODE, CDOTEXKRACOMPANYCODE, CPATHFORCAMS, ");
                    loSelQuery.Append(" CCINNUMBER, CDELREQUESTENDTIME, CCHEQUEPATH, CNEFTPATH, CTRANSFERPATH, CFICODE, CREGIONCODE, CBRANCHCODE, CIPVORGCODE, CEMPCODE, CDEMSTATEMENT4, ");
                    loSelQuery.AppendFormat(" NSEBIMTFNETWORTH From TBLSETUPPARAMETERS TBLSETUPPARAMETERS Where TBLSETUPPARAMETERS.cFirmnumber = '{0}' ", EscapeSqlValue(lcFirmNumber));
                    
                    // The setup table is loaded only to test the status, since its contents are
                    // never written. The XML therefore depends only on the setup query succeeding;
                    // a failure returns the query's error status.
                    loEsetup = oConn.Ld_Datatable(loSelQuery.ToString());
                    lcErrorMessage = this.oConn.gcErrormessage;
                    if (this.oConn.gcErrormessage.Substring(0, 2) == "99")
                    {
                        string loLogoSql = @" Select pContractLogoImage as pContractLogoImage, 
                        cSpecialMessage as SPECIALMSG from tblhtmlimage tblhtmlimage Where cFirmnumber='" + EscapeSqlValue(lcFirmNumber) + "'";

                        // As in getForm10DBDetails, a failed logo query leaves both outs null and
                        // skips the company query, but the XML is still written.
                        loLogoview = oConn.Ld_Datatable(loLogoSql);
                        lcErrorMessage = this.oConn.gcErrormessage;
                        if (this.oConn.gcErrormessage.Substring(0, 2) == "99")
                        {
                            //Storing the Image to the memory stream
                            if (loLogoview != null && loLogoview.Rows.Count > 0)
                            {

                                byte[] loLogodata = loLogoview.Rows[0]["PCONTRACTLOGOIMAGE"] as byte[];
                                if (loLogodata != null && loLogodata.Length > 0)
                                {
                                    MemoryStream ms = new MemoryStream();
                                    ms.Write(loLogodata, 0, loLogodata.Length);
                                    loLogo = ms;
                                }
                            }
                           
                            loSelQuery = new StringBuilder();
                            loSelQuery.Append(" Select trim(tblFirmcreation.Cfirmname)||'|'|| trim(tblFirmcreation.cAddress1)||'|'|| trim(tblFirmcreation.cAddress2)||'|'||");
                            loSelQuery.Append(" trim(tblFirmcreation.cAddress3)||'|'|| trim(tblSetupparameters.cWebsite)||'|'|| ");
                            loSelQuery.Append(" trim(tblSetupparameters.cEmailid)||'|'|| trim(tblFirmcreation.cRegAddress1)||'|'||");
                            loSelQuery.Append(" trim(tblFirmcreation.cRegAddress2)||'|'|| trim(tblFirmcreation.cRegAddress3)||'|'||");
                            loSelQuery.Append(" trim(tblFirmcreation.cFaxNumber)||'|'||trim(tblFirmcreation.cTelephoneNumber)||'|'||");
                            loSelQuery.Append(" trim(tblFirmcreation.cComplianceofficer)||'|'||trim(tblFirmcreation.cComplianceemailid)||'|'||trim(tblFirmcreation.ccompliancecontact)||'|'||");
                             loSelQuery.Append(" trim(tblSetupparameters.cMarStatement1)||'|'||trim(tblSetupparameters.cMarStatement2)||'|'||trim(tblSetupparameters.cMarStatement3)||'|'||trim(tblSetupparameters.cMarStatement4)||'|'||trim(tblSetupparameters.cMarStatement5)||'|'||");
                           loSelQuery.Append(" trim(tblsetupparameters.cCinnumber)||'|'||trim(tblsetupparameters.Cpangir)");
                            loSelQuery.Append(" from tblFirmcreation tblFirmcreation, tblSetupparameters tblSetupparameters,tblFirmoper tblFirmoper ");
                            loSelQuery.AppendFormat(" Where tblFirmcreation.cUserFirmCode = '{0}'", EscapeSqlValue(lcFirmNumber));
                            loSelQuery.Append(" and tblFirmcreation.cUserFirmcode = tblSetupparameters.cFirmnumber ");
                            loSelQuery.Append(" and tblFirmoper.cFirmnumber=tblFirmcreation.cUserFirmcode ");
                            loSelQuery.AppendFormat(" and tblFirmoper.cOperator ='{0}' and tblFirmoper.cLdfy = '{1}'", "LDBO", EscapeSqlValue(lcFinancialYear));
                            loSelQuery.AppendFormat(" and tblSetupparameters.cFayear = '{0}'", EscapeSqlValue(lcFinancialYear));                            

                            loCompany = oConn.Ld_Datatable(loSelQuery.ToString());
                            lcErrorMessage = this.oConn.gcErrormessage;
                        if (this.oConn.gcErrormessage.Substring(0, 2) == "99")
                        {
                            if (loCompany != null && loCompany.Rows.Count > 0)
                                loCompanyDetails = loCompany.Rows[0][0].ToString();
                            else
                                loCompanyDetails = "|||||||||||||||||||||";
                        }
                    }
                        // Runs whether or not the logo and company queries succeeded. The table
                        // name becomes the row element name in the XML.
                        dtRecords.TableName = "tblSL";

                        string lcFileName = "ShortTerm_" + Guid.NewGuid().ToString() + ".xml";
                        string sPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", lcFileName);

                        // Writes only this table's rows, with an inline schema. A missing Download
                        // folder throws into the catch block.
                        dtRecords.WriteXml(sPath, XmlWriteMode.WriteSchema);

                        return sPath;
                    }
                    else
                    {
                        return lcErrorMessage;
                    }
                }

            }
            catch (Exception ex)
            {
                this.oConnDisconnnect();

                // Uses the same 01~ failure prefix as getForm10DBDetails but leaves out the
                // parameter list, and it does not call Kill.
                lcErrorMessage = "01~Exception Error" + ex.Message + " " + ex.StackTrace + " " + lcErrorMessage;
                this.WriteMessageLog("Exception ERROR : " + lcErrorMessage);
                return lcErrorMessage;
            }
        }
    }
}
