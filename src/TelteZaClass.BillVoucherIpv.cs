/*
 * Serves client bill, voucher, narration and in-person-verification requests, each returning a
 * tilde-separated string that starts with "99" on success or with another code such as "01".
 * getClientBill sends voucher numbers starting with RE, PY or JV to getVoucherDetails. Other
 * requests load bill rows through newoConn, with oConn passed into every data call. For PDF menus
 * the bill rows and their supporting tables go out through the FinalDS out parameter. For other
 * menus each row is turned into signed debit or credit lines and returned as JSON.
 * getVoucherDetails runs its narrations through getcbjodetails when the header's type is 1. IPVOtp
 * checks pending and active status before sending a code from NextSecureNumber. Every data step
 * follows a call to Initconnection, and success is judged by a "99" prefix on the returned message
 * or on oConn.gcErrormessage.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.Security.Cryptography;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Oracle.ManagedDataAccess.Client;
using System.Globalization;
using System.Web;
using clientlevel;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Data.SqlClient;
using Model;
using clientlevel.Thinclientlevel;

namespace TelteZa
{
    public partial class TelteZaClass
    {
        /// <summary>
        /// Shared by every method here: it is handed to each newoConn data call, and its
        /// gcErrormessage is read afterwards, where a "99" prefix means the call succeeded.
        /// </summary>
        public Cliole oConn;        
        /// <summary>
        /// Supplies the report queries (getBilldata, getClientprintinformation,
        /// getbillsummaryinformation and others), always called with oConn as the connection
        /// argument.
        /// </summary>
        public Clientlogin newoConn;

        /// <summary>
        /// Both out parameters are given empty objects first, so callers receive non-null values
        /// even on an early error return. The result is "99~" for PDF menus, with the data in
        /// FinalDS, or "99~ ~ ~&lt;json&gt;" otherwise, or an "01~" or database message on failure.
        /// </summary>
        public string getClientBill(string lcFirmNumber, string lcUserName, string lcPassword, string lcDataString, string lcFinancialYear, string lcBranchId, string lcClientCode, string VoucherNumber, string Exchange, string Booktype, int Settlement, string TransactionDate, int tnProductcode, string lcMenuName, out DataSet FinalDS, out DataTable dtVoucher)
        {
            string Msg = "";
            DataTable dt = new DataTable();
            string spData = string.Empty;
            FinalDS = new DataSet();
            dtVoucher = new DataTable();
            try
            {
                // A voucher whose first two characters are RE, PY or JV is shown as a voucher, not
                // as a bill. A non-blank number shorter than two characters makes Substring throw,
                // and the catch turns that into an "01~" reply.
                if (!string.IsNullOrWhiteSpace(VoucherNumber) && (VoucherNumber.Substring(0, 2) == "RE" || VoucherNumber.Substring(0, 2) == "PY" || VoucherNumber.Substring(0, 2) == "JV"))
                {
                    spData = OptionHistory(lcFirmNumber, lcClientCode, "Main Report", "Voucher  - " + VoucherNumber, "0", "5", "Mobile", lcDataString, lcFinancialYear, lcBranchId);
                    return getVoucherDetails(lcFirmNumber, lcUserName, lcPassword, lcDataString, lcFinancialYear, lcBranchId, VoucherNumber, out dtVoucher, lcMenuName);
                }

                // The bill view needs all four keys: voucher number, exchange, book type and a
                // positive settlement. Missing any of them falls through to the "Record not
                // available for Zooming" reply.
                if (!string.IsNullOrWhiteSpace(VoucherNumber) && !string.IsNullOrWhiteSpace(Exchange) && !string.IsNullOrWhiteSpace(Booktype) && Settlement > 0)
                {
                    spData = OptionHistory(lcFirmNumber, lcClientCode, "Main Report", "Client Bill Zoom - " + VoucherNumber, "0", "5", "Mobile", lcDataString, lcFinancialYear, lcBranchId);

                    int Printed = 0;
                    string lcExchCode = Exchange;
                    int lnMainBranchCode = 0;
                    string lcBooktype = Booktype;
                    int lnRowOption = Settlement;
                    int fnSetl = Settlement;
                    int nRepType = 0;
                    int nRepOrder = 1;
                    int lnPrintNetBrkg = 0;
                    string tcClientCodes = lcClientCode;
                    string tcBranchCode = "";


                    // Four filter fragments for the debit and credit bill tables and their Fo
                    // counterparts. The text values are escaped and the settlement is inserted as
                    // a bare number. For example, exchange E, book type B and settlement 12 give "
                    // And ( (Dbill.Exchcode='E'  And Dbill.Egroup='B' and Dbill.Vallan=12)  )".
                    string DrCrMarker = " And ( (Dbill.Exchcode='" + EscapeSqlValue(Exchange) + "'  And Dbill.Egroup='" + EscapeSqlValue(Booktype) + "' and Dbill.Vallan=" + Settlement + ")  )";
                    string DrCrMarker1 = " And ( (Fodbill.Exchcode='" + EscapeSqlValue(Exchange) + "'  And Fodbill.Egroup='" + EscapeSqlValue(Booktype) + "' and Fodbill.Vallan=" + Settlement + ")  )";
                    string CrDrMarker = " And ( (Cbill.Exchcode='" + EscapeSqlValue(Exchange) + "'  And Cbill.Egroup='" + EscapeSqlValue(Booktype) + "' and Cbill.Vallan=" + Settlement + ")  )";
                    string CrDrMarker1 = " And ( (Focbill.Exchcode='" + EscapeSqlValue(Exchange) + "'  And Focbill.Egroup='" + EscapeSqlValue(Booktype) + "' and Focbill.Vallan=" + Settlement + ")  )";

                    int lnContractVerified = 0;
                    // Both range ends come from the same TransactionDate, so the bill query covers
                    // a single day. ParseExact throws for anything other than a dd/MM/yyyy string,
                    // and the catch reports that as "01~".
                    DateTime fbclientcontractedatefrom = System.DateTime.ParseExact(TransactionDate, "dd/MM/yyyy", new CultureInfo("en-GB"));
                    DateTime fbclientcontractedateto = System.DateTime.ParseExact(TransactionDate, "dd/MM/yyyy", new CultureInfo("en-GB"));
                    Msg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                    dt = newoConn.getBilldata(Printed, lcExchCode, lnMainBranchCode, lcBooktype, lnRowOption, fnSetl, nRepType, nRepOrder, lnPrintNetBrkg, tcClientCodes, oConn, tcBranchCode, false, DrCrMarker, DrCrMarker1, CrDrMarker, CrDrMarker1, lnContractVerified, fbclientcontractedatefrom, fbclientcontractedateto);

                    // A non-"99" message from the bill query is returned unchanged to the caller.
                    // A message shorter than two characters would make Substring throw instead.
                    if (oConn.gcErrormessage.Substring(0, 2) != "99")
                        return oConn.gcErrormessage;

                    if (lcMenuName.ToUpper().Contains("PDF"))
                    {
                        // Initconnection is called again before each newoConn call on this path,
                        // as it is before the first one.
                        Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                        DataTable dtbranch = newoConn.getClientprintinformation(oConn, "and Ldfibs.Oowncode = '" + EscapeSqlValue(lcClientCode) + "'", 1, 0,0);

                        if (oConn.gcErrormessage.Substring(0, 2) != "99")
                            return oConn.gcErrormessage;

                        if (dtbranch != null && dtbranch.Rows.Count > 0)
                        {
                            // The client print columns are renamed to OOWNCODE, FIBSACCT, BRCODE,
                            // FAMILY, CCITY and CCORRCITY before the table is added to FinalDS.
                            // This is done only when rows exist. If any source column is missing,
                            // the indexer returns null and the rename throws.
                            dtbranch.Columns["CCLIENTCODE"].ColumnName = "OOWNCODE";
                            dtbranch.Columns["CCLIENTNAME"].ColumnName = "FIBSACCT";
                            dtbranch.Columns["CBRANCHCODE"].ColumnName = "BRCODE";
                            dtbranch.Columns["CFAMILYCODE"].ColumnName = "FAMILY";
                            dtbranch.Columns["CITY"].ColumnName = "CCITY";
                            dtbranch.Columns["CITY1"].ColumnName = "CCORRCITY";


                        }
                        // Reads each exchange code with its registration number for the firm and
                        // financial year. The result is added to FinalDS as the "Exch" table.
                        DataTable dtExech = LD_DataTable(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString, "select tblexchangeparameters.cexchangecode as EXCHANGE,tblexchangeparameters.CSEBIREGISTRATIONNUMBER as SEBINO  from tblexchangeparameters where cfirmnumber='" + EscapeSqlValue(lcFirmNumber) + "' and cfayear='" + EscapeSqlValue(lcFinancialYear) + "'");
                        if (oConn.gcErrormessage.Substring(0, 2) != "99")
                            return oConn.gcErrormessage;

                        Msg = Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                        DataTable dtbillsuminfo = newoConn.getbillsummaryinformation(4, lcClientCode, oConn);
                        if (oConn.gcErrormessage.Substring(0, 2) != "99")
                            return oConn.gcErrormessage;

                        // One summary row is built from the request itself: the bill number is
                        // VoucherNumber, the bill date is the parsed TransactionDate, and
                        // NLEDBALANCE is always 0.
                        DataTable dtbillsum = new DataTable();
                        dtbillsum.Columns.Add("OOWNCODE");
                        dtbillsum.Columns.Add("CEXCHCODE");
                        dtbillsum.Columns.Add("CBOOKTYPECODE");
                        dtbillsum.Columns.Add("NSETTLEMENT", System.Type.GetType("System.Decimal"));
                        dtbillsum.Columns.Add("BILLNUMBER");
                        dtbillsum.Columns.Add("BILLDATE", System.Type.GetType("System.DateTime"));
                        dtbillsum.Columns.Add("NLEDBALANCE", System.Type.GetType("System.Decimal"));
                        DataRow drbsum = dtbillsum.NewRow();
                        drbsum["OOWNCODE"] = lcClientCode;
                        drbsum["CEXCHCODE"] = Exchange;
                        drbsum["CBOOKTYPECODE"] = Booktype;
                        drbsum["NSETTLEMENT"] = Settlement;
                        drbsum["BILLNUMBER"] = VoucherNumber;
                        drbsum["BILLDATE"] = fbclientcontractedatefrom;
                        drbsum["NLEDBALANCE"] = 0;
                        dtbillsum.Rows.Add(drbsum);

                        // The names are set before copying, so the copies in FinalDS are called
                        // Exch, billsumInfo and billsum, while the branch and bill tables keep
                        // their own names.
                        dtExech.TableName = "Exch";
                        dtbillsuminfo.TableName = "billsumInfo";
                        dtbillsum.TableName = "billsum";

                        // Tables are added in a fixed order (branch, bill, Exch, billsumInfo,
                        // billsum), and FinalDS.Tables indexes follow that order. Copies are
                        // added, so FinalDS owns its tables.
                        FinalDS.Tables.Add(dtbranch.Copy());
                        FinalDS.Tables.Add(dt.Copy());
                        FinalDS.Tables.Add(dtExech.Copy());
                        FinalDS.Tables.Add(dtbillsuminfo.Copy());
                        FinalDS.Tables.Add(dtbillsum.Copy());



                        // No JSON travels on this path; the caller reads the report data from
                        // FinalDS.
                        return "99~";
                    }
                    else
                    {
                        // Five working columns turn each row's separate debit and credit fields
                        // into one signed line. RowId fixes the final order.
                        dt.Columns.Add("DrCrQty", typeof(double));
                        dt.Columns.Add("DrCrRate", typeof(double));
                        dt.Columns.Add("DrCrAmount", typeof(double));
                        dt.Columns.Add("DrCrMarker", typeof(string));
                        dt.Columns.Add("RowId", typeof(int));

                        // An empty clone with the same columns. It collects the extra debit line
                        // made for every row that has both a credit and a debit side.
                        DataTable tmpdt = dt.Clone();

                        // Numbering works like this. Each row gets the current id. A split row's
                        // debit copy takes id+1. The id++ at the end of the loop then moves past
                        // both. For example, row A with both sides gets RowId 0 and its debit copy
                        // 1, and the next row B gets 2.
                        int id = 0;
                        foreach (DataRow dr in dt.Rows)
                        {
                            dr["RowId"] = id;

                            // A row counts as two-sided when it has a positive amount or quantity
                            // on both the credit and the debit side. The original row becomes the
                            // credit line and a copy becomes the debit line.
                            if ((Convert.ToDouble(dr["NCRAMOUNT"]) > 0 || Convert.ToDouble(dr["NCRQUANTITY"]) > 0) && (Convert.ToDouble(dr["NDRAMOUNT"]) > 0 || Convert.ToDouble(dr["NDRQUANTITY"]) > 0))
                            {
                                DataRow tmpdr = tmpdt.NewRow();
                                // The copy is taken before any DrCr column is filled, so its DrCr
                                // fields start empty and are then set from the debit side.
                                tmpdr.ItemArray = dr.ItemArray;
                                // Credit lines are negated, rate included. For example, credit
                                // quantity 10, rate 250 and amount 2500 become -10, -250 and
                                // -2500, while debit lines keep their positive values.
                                dr["DrCrQty"] = Convert.ToDouble(dr["NCRQUANTITY"]) * -1;
                                dr["DrCrRate"] = Convert.ToDouble(dr["NCRRATE"]) * -1;
                                dr["DrCrAmount"] = Convert.ToDouble(dr["NCRAMOUNT"]) * -1;
                                dr["DrCrMarker"] = Convert.ToString(dr["CCRMARKER"]);

                                tmpdr["DrCrQty"] = Convert.ToDouble(dr["NDRQUANTITY"]);
                                tmpdr["DrCrRate"] = Convert.ToDouble(dr["NDRRATE"]);
                                tmpdr["DrCrAmount"] = Convert.ToDouble(dr["NDRAMOUNT"]);
                                tmpdr["DrCrMarker"] = Convert.ToString(dr["CDRMARKER"]);
                                tmpdr["RowId"] = id = id + 1;

                                tmpdt.Rows.Add(tmpdr);

                                WriteMessageLog("Client bill " + dr["DrCrQty"]);
                            }
                            else
                            {
                                if (Convert.ToDouble(dr["NCRAMOUNT"]) > 0)
                                {
                                    dr["DrCrQty"] = Convert.ToDouble(dr["NCRQUANTITY"]) * -1;
                                    dr["DrCrRate"] = Convert.ToDouble(dr["NCRRATE"]) * -1;
                                    dr["DrCrAmount"] = Convert.ToDouble(dr["NCRAMOUNT"]) * -1;
                                    dr["DrCrMarker"] = Convert.ToString(dr["CCRMARKER"]);
                                }
                                else
                                {
                                    dr["DrCrQty"] = Convert.ToDouble(dr["NDRQUANTITY"]);
                                    dr["DrCrRate"] = Convert.ToDouble(dr["NDRRATE"]);
                                    dr["DrCrAmount"] = Convert.ToDouble(dr["NDRAMOUNT"]);
                                    dr["DrCrMarker"] = Convert.ToString(dr["CDRMARKER"]);
                                }
                            }
                            id++;
                        }
                        // The tables have no primary key, so Merge appends the debit copies rather
                        // than matching them. Sorting the default view by RowId and calling
                        // ToTable puts each debit copy directly after its credit row.
                        dt.Merge(tmpdt);
                        dt.AcceptChanges();
                        dt.DefaultView.Sort = "RowId";
                        dt = dt.DefaultView.ToTable();
                        // The sorted bill is also saved as Clientbill.xml in the download folder
                        // when it has rows. The reply carries two blank fields before the JSON.
                        DataTableToXml(dt, "Clientbill", true);
                        return "99~ ~ ~" + DataTableToJSONWithJSONNet(dt);
                    }
                }
                return "01~Record not available for Zooming";
            }
            catch (Exception Ex)
            {
                WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "  " + Ex.Message + " = " + Ex.StackTrace);
                return "01~" + Ex.Message;
            }
        }

        /// <summary>
        /// Returns "99~&lt;header json&gt;~&lt;line json&gt;~" and also passes the line table out
        /// through dtVoucher. Menus containing "~PDF" get an empty string and an empty dtVoucher
        /// before any query runs.
        /// </summary>
        public string getVoucherDetails(string lcFirmNumber, string lcUserName, string lcPassword, string lcDataString, string lcFinancialYear, string lcBranchId, string VoucherNumber, out DataTable dtVoucher, string lcMenuName)
        {
            DataTable vDataTable = new DataTable();
            string response = string.Empty;
            string spData = string.Empty;
            dtVoucher = new DataTable();

            string selectstmt;

            try
            {
                if (lcMenuName.ToUpper().Contains("~PDF"))
                {
                    return "";
                }
                Initconnection(lcFirmNumber, lcFinancialYear, lcBranchId, lcDataString);
                // The default header query, for receipts and payments, joins Cashrpmain with the
                // product and entry-purpose tables. JV numbers replace it with a Journal query
                // that aliases its columns to the same names, so later code reads both the same
                // way.
                selectstmt = "select Cashrpmain.Cbnumber,to_char(Cashrpmain.Cbdate,'dd/mm/yyyy') as VoucherDate,Cashrpmain.Branchcode,Cashrpmain.Exchange,' ' as Booktype,' ' as Settlement,tblproduct.cproductdescription, Cashrpmain.Cboowncode as CashBank,Cashrpmain.Cheque as Cheque,Cashrpmain.Cacceptedmode as PayMode,tblfinentrypurpose.cpurpose as cpurpose, Cashrpmain.Ncashbanktype as Ncashbanktype from Cashrpmain Cashrpmain,tblproduct tblproduct,tblfinentrypurpose tblfinentrypurpose where Cashrpmain.Firmnumber='" + EscapeSqlValue(lcFirmNumber) + "' and Cashrpmain.cbnumber='" + EscapeSqlValue(VoucherNumber) + "' and tblproduct.cfirmnumber = Cashrpmain.Firmnumber and tblproduct.nproductcode=Cashrpmain.Nproductcode" +
                    " and tblfinentrypurpose.ncode = Cashrpmain.Npurpose";
                if (VoucherNumber.Substring(0, 2) == "JV")
                {

                    selectstmt = "select Journal.Jvnumber as Cbnumber,to_char(Journal.Jvdate,'dd/mm/yyyy') as VoucherDate,Journal.Branchcode,Journal.Exchange,Journal.Booktype as Booktype,Journal.Vallan as Settlement,tblproduct.cproductdescription,Journal.Nincomeflag as CashBank,' ' as Cheque,' ' as PayMode,Journal.Chsnsaccode as cpurpose,Journal.Njournaltype  as Ncashbanktype from Journal Journal,tblproduct tblproduct Where Journal.Firmnumber='" + EscapeSqlValue(lcFirmNumber) + "' and Journal.Jvnumber='" + EscapeSqlValue(VoucherNumber) + "' and tblproduct.cfirmnumber = Journal.Firmnumber and tblproduct.nproductcode=Journal.Nproductcode";
                }
                vDataTable = oConn.Ld_Datatable(selectstmt);

                // A voucher with no header row stops here, before any line query runs.
                if (vDataTable == null || vDataTable.Rows.Count == 0) return "01~Voucher details does not exist";
                // For journals this column is Journal.Njournaltype, aliased to Ncashbanktype. The
                // cast unboxes, so it succeeds only when the value comes back as a boxed Int16.
                short lnCBType = (short)vDataTable.Rows[0]["Ncashbanktype"];
                spData = DataTableToJSONWithJSONNet(vDataTable);

                // Only the first letter is tested here. R and P read Cashrepa lines, and every
                // other prefix, JV included, reads Journdc lines.
                if (VoucherNumber.Substring(0, 1) == "R" || VoucherNumber.Substring(0, 1) == "P")
                {
                    selectstmt = " Select Cashrepa.Cboowncode as AccountCode,Ldfibs.Fibsacct as AccountName,";
                    selectstmt += "      Cashrepa.Cbpos as DRCR,Decode(Cashrepa.Cbdebit,0,'0',Cashrepa.Cbdebit) as DrAmount,Decode(Cashrepa.Cbcredit,0,'0',Cashrepa.Cbcredit) as CrAmount,";
                    selectstmt += "      Cashrepa.cBankCode as cBankCode,Cashrepa.Cheque as Cheque,Cashrepa.Bankaccountnumber as Account, ";
                    selectstmt += "      Cashrepa.Cbdesc1 as Narration,Cashrepa.Cbdesc2 as Narration2,Cashrepa.Cbdesc3 as Narration3,Cashrepa.Cbdesc4 as Narration4,Cashrepa.jorder as Temp, ";
                    selectstmt += "      ldfibs.code as code,bank.fibsacct as BankName,Cashrepa.cmakerchequer as cmakerchequer,Cashrepa.centrypassed as centrypassed,Cashrepa.Cbnumber as CBnumber,Cashrepa.Cbdate as CBDate,Cashrepa.cutrnumber as cutrnumber ";
                    selectstmt += @"  from Cashrepa Cashrepa,ldfibs ldfibs,Bank Bank ";
                    selectstmt = selectstmt + " where Ldfibs.firmnumber='" + EscapeSqlValue(lcFirmNumber) + "' and Cashrepa.firmnumber=Ldfibs.firmnumber ";
                    // Recpay must match the voucher's first letter, R or P, so receipt and payment
                    // lines that share a number stay apart.
                    selectstmt = selectstmt + @"   and Cashrepa.Cbnumber='" + EscapeSqlValue(VoucherNumber) + "' and Cashrepa.Recpay='" + EscapeSqlValue(VoucherNumber.Substring(0, 1)) + "' and Cashrepa.Cboowncode=ldfibs.oowncode ";
                    // The first four characters of lcFinancialYear go into the SQL unquoted, so
                    // they must be digits for the query to parse.
                    selectstmt = selectstmt + @"   and Cashrepa.nfinancialyear=" + lcFinancialYear.Substring(0, 4) + " ";
                    // The (+) marks are Oracle outer joins. Lines with no bank account are still
                    // returned, with a null BankName.
                    selectstmt = selectstmt + @"   and Cashrepa.cBankCode=Bank.oowncode(+) and Cashrepa.firmnumber=Bank.firmnumber(+)  ";
                    selectstmt = selectstmt + @" order by Cashrepa.jorder";
                }
                else
                {
                    // Journal lines are joined to their Journal header and to the ledger, and both
                    // tables are filtered by the same four-character year.
                    selectstmt = " select Journdc.Jvoowncode as AccountCode,Ldfibs.fibsacct as AccountName,";
                    selectstmt += " Journdc.Jvpos as DRCR,Decode(Journdc.Jvdebit,0,'0',Journdc.Jvdebit) as DrAmount,Decode(Journdc.Jvcredit,0,'0',Journdc.Jvcredit) as CrAmount,";
                    selectstmt += " ' ' as cBankCode,' ' as Cheque,' ' as Account, Journal.nEntrytype as nEntrytype, ";
                    selectstmt += " Journdc.JVDESC1 as Narration,Journdc.JVDESC2 as Narration2,Journdc.JVDESC3 as Narration3,Journdc.JVDESC4 as Narration4,Journdc.Jorder  as Temp,ldfibs.code as code,' ' as BankName,Journal.Njournaltype as Njournaltype,Journal.Branchcode as Branchcode,Journdc.Jvnumber as CBnumber,Journdc.Jvdate as CBDate,journdc.cinvoicenumber as cinvoicenumber,journdc.dinvoicedate as dinvoicedate from Journdc Journdc,Journal Journal,";
                    selectstmt = selectstmt + " ldfibs ldfibs where Ldfibs.firmnumber='" + EscapeSqlValue(lcFirmNumber) + "' and Journdc.firmnumber=Ldfibs.firmnumber ";
                    selectstmt += @" and Journal.Firmnumber = journdc.firmnumber and journdc.jvnumber=Journal.Jvnumber ";
                    selectstmt = selectstmt + @"   and Journdc.nfinancialyear=" + lcFinancialYear.Substring(0, 4) + " ";
                    selectstmt = selectstmt + @"   and Journal.nfinancialyear=" + lcFinancialYear.Substring(0, 4) + " ";
                    selectstmt = selectstmt + @" and Journdc.jvnumber in ('" + EscapeSqlValue(VoucherNumber) + "') and Journdc.Jvoowncode=ldfibs.oowncode ";
                    selectstmt += @" order by Journdc.jvnumber,journdc.jorder";
                }

                vDataTable = oConn.Ld_Datatable(selectstmt);
                foreach (DataRow drw in vDataTable.Rows)
                {

                    // Narrations are passed through getcbjodetails only when the header's type
                    // value is 1. All other vouchers return their narration text unchanged.
                    if (lnCBType == 1)
                    {
                        drw["Narration"] = getcbjodetails(drw["Narration"].ToString(), 0);
                        drw["Narration2"] = getcbjodetails(drw["Narration2"].ToString(), 0);
                        drw["Narration3"] = getcbjodetails(drw["Narration3"].ToString(), 0);
                        drw["Narration4"] = getcbjodetails(drw["Narration4"].ToString(), 0);
                        // The row's edits are committed so the changed narration is not left
                        // pending in the table handed to dtVoucher.
                        drw.AcceptChanges();
                    }
                }
                dtVoucher = vDataTable;
                return "99~" + spData + "~" + DataTableToJSONWithJSONNet(vDataTable) + "~";
            }
            catch (Exception Ex)
            {
                WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "  " + Ex.Message + " = " + Ex.StackTrace);
                return "01~" + Ex.Message;
            }
        }

        /// <summary>
        /// Fills four bytes from the system cryptographic generator, reads them as an unsigned
        /// integer and folds that into the width of the range. The result lies from minValue up to
        /// maxValue - 1. For example, with (1, 1000000) a raw value of 2000005 gives 2000005 %
        /// 999999 = 7, and the result is 8. Equal bounds make the modulo divide by zero.
        /// </summary>
        private static int NextSecureNumber(int minValue, int maxValue)
        {
            byte[] buffer = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            uint value = BitConverter.ToUInt32(buffer, 0);
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }

        #region DataTable to XML

        /// <summary>
        /// Create Xml file from DataTable
        /// </summary>
        public void DataTableToXml(DataTable dataTable, string FileName, bool NullChk = true)
        {
            // With NullChk on, only a non-null table with rows is written. With it off, the table
            // is always written, so a null table throws. Either way the table is renamed "Ldtbl",
            // the schema is included, and an existing file of the same name is replaced.
            if (NullChk && dataTable != null && dataTable.Rows.Count > 0)
            {
                dataTable.TableName = "Ldtbl";
                dataTable.WriteXml(string.Format("{0}{1}.xml", getDownloadPath(), FileName), XmlWriteMode.WriteSchema);
            }
            else if (!NullChk)
            {
                dataTable.TableName = "Ldtbl";
                dataTable.WriteXml(string.Format("{0}{1}.xml", getDownloadPath(), FileName), XmlWriteMode.WriteSchema);
            }
        }

        /// <summary>
        /// Get Xml download path
        /// </summary>
        public string getDownloadPath()
        {
            // The trailing backslash lets callers append a bare file name directly.
            return string.Format(@"{0}Download\", AppDomain.CurrentDomain.BaseDirectory);
        }

        #endregion

        #region CBJO

        /// <summary>
        /// Rewrites a narration character by character through two fixed character tables. The
        /// first character of the input picks where the output table starts. Every later character,
        /// upper-cased, is looked up in the second table and replaced by the character at the same
        /// position in the rotated output table. Characters not found pass through unchanged. The
        /// first character itself is never copied into the result, and an empty or null input gives
        /// an empty string.
        /// </summary>
        public string getcbjodetails(string tcLedgerdescription, int tnDatasessionid)
        {
            string b = null;
            string p = null;
            string s = null;
            int i = 0;
            int j = 0;
            int k = 0;
            string c = null;
            int m = 0;
            string q = null;

            if (string.IsNullOrEmpty(tcLedgerdescription))
                return string.Empty;

            p = ("GVM#K5H$D34BU8NCQSJYZL72AXWIOT9RE6F01P_(:*<,-}=!^+.>{/|\\~@)");
            s = ("_$#(:*<,-}=!^+.>{/|\\D~@)HS9F87G03QAZ1B2C4EIJ5KLM6NOPXRTUVWY");
            // InStr is 1-based and returns 0 when the character is absent, so i is either a
            // 1-based position in p or 0.
            i = Microsoft.VisualBasic.Strings.InStr(p, tcLedgerdescription.Substring(0, 1), Microsoft.VisualBasic.CompareMethod.Binary);
            // Doubling p lets a 59-character window that starts near the end still be taken in one
            // Substring. When the first character is not found, p stays doubled and unrotated, so
            // lookups use its leading characters.
            p += p;
            if ((i > 0))
            {
                // For example, a first character found at position 3 of p makes the window start
                // at p's third character, so position 1 of s then maps to that character.
                p = p.Substring((i - 1), 59);
            }

            b = ("");
            // The loop runs k from 1 to length-1, covering every character after the first. A
            // one-character input therefore produces an empty result.
            j = (Microsoft.VisualBasic.Strings.Len(tcLedgerdescription) - 1);
            k = 1;
            while ((k <= j))
            {
                c = Microsoft.VisualBasic.Strings.UCase(tcLedgerdescription.Substring(k, 1));
                m = Microsoft.VisualBasic.Strings.InStr(s, c, Microsoft.VisualBasic.CompareMethod.Binary);
                if ((m != 0))
                {
                    // m is 1-based, hence m - 1. s can hold more characters than the 59-character
                    // window; a match past position 59 would index beyond the window.
                    q = p.Substring((m - 1), 1);
                }
                else
                {
                    q = (c);
                }

                b += q;
                k = (k + 1);
            }

            // The decoded text is returned in proper case, with the first letter of each word
            // capitalised and the rest in lower case.
            b = Microsoft.VisualBasic.Strings.StrConv(b, Microsoft.VisualBasic.VbStrConv.ProperCase, 0);
            return b;
        }
        #endregion

        #region IPV

        // Need to pass the tcClientcode and the following required filter info
        public string IPVStatus(string tcClientcode, string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString)
        {
            string res = string.Empty, lcStatus, strSelect;
            DataTable Dt;
            try
            {

                // Any OptionHistory reply that does not start with "99" is passed straight back,
                // and no query runs.
                lcStatus = OptionHistory(lcFirmnumber, tcClientcode, "Daytoday", "Inperson Verification Status", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcStatus.Substring(0, 2) != "99")
                    return lcStatus;

                // Returns every verification record for the client in the firm, with its mobile
                // number, receipt date, checker details and status.
                strSelect = "select tblipvdetails.cclientcode,tblipvdetails.cmobile,tblipvdetails.ddateofreceipt,tblipvdetails.ccheckername,tblipvdetails.ccheckerremarks,tblipvdetails.dcheckerdate,tblipvdetails.cstatus from tblipvdetails tblipvdetails where tblipvdetails.cfirmnumber='" + EscapeSqlValue(lcFirmnumber) + "' and tblipvdetails.cclientcode='" + EscapeSqlValue(tcClientcode.Trim()) + "'";
                lcStatus = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                WriteMessageLog(strSelect);
                if (lcStatus.Substring(0, 2) != "99")
                    return lcStatus;
                Dt = oConn.Ld_Datatable(strSelect);
                // A null or empty result still gives "99~" followed by whatever
                // DataTableToJSONWithJSONNet makes of it.
                res = "99~" + DataTableToJSONWithJSONNet(Dt);
            }
            catch (Exception Ex)
            {
                WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "  " + Ex.Message + " = " + Ex.StackTrace);
                return "01~" + Ex.Message;
            }
            return res;
        }

        // Need to pass the tcClientcode and the following required filter info
        public string IPVOtp(string tcClientcode, string lcFirmnumber, string lcFinancialYear, string lcBranchId, string lcDataString)
        {
            string lcStatus, strSelect;
            DataTable Dt;
            string email, OTP, mob, SMSres, Emailres;
            try
            {
                // Whatever OptionHistory returns, if it does not start with "99" it is the reply.
                lcStatus = OptionHistory(lcFirmnumber, tcClientcode, "Daytoday", "Inperson Verification OTP Request", "0", "5", "", lcDataString, lcFinancialYear, lcBranchId);
                if (lcStatus.Substring(0, 2) != "99")
                    return lcStatus;

                // A record still marked PENDING blocks a new code until a checker accepts or
                // rejects it.
                strSelect = "select cStatus from tblipvdetails where cfirmnumber='" + EscapeSqlValue(lcFirmnumber) + "' and cClientcode='" + EscapeSqlValue(tcClientcode.Trim()) + "' and cStatus='PENDING'";
                lcStatus = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                WriteMessageLog(strSelect);
                if (lcStatus.Substring(0, 2) != "99")
                    return lcStatus;
                Dt = oConn.Ld_Datatable(strSelect);
                if (Dt != null && Dt.Rows.Count > 0)
                    return "01~You have already uploaded record. Please wait for Rejection or Acceptance for further Information";

                // Joins the address, email and Cldetail tables on the trimmed client code. The
                // first column is the mobile number, the second the email and the third the Active
                // flag, and later code reads them by index.
                strSelect = @"select accountaddressdetail.mobile, clemaildetail.email,Cldetail.Active ";
                strSelect += "from accountaddressdetail, clemaildetail,Cldetail ";
                strSelect += "where accountaddressdetail.firmnumber = '" + EscapeSqlValue(lcFirmnumber) + "' ";
                strSelect += "and trim(accountaddressdetail.oowncode) = '" + EscapeSqlValue(tcClientcode.Trim()) + "' ";
                strSelect += "and Cldetail.firmnumber = accountaddressdetail.firmnumber ";
                strSelect += "and Cldetail.oowncode = accountaddressdetail.oowncode ";
                strSelect += "and accountaddressdetail.firmnumber = clemaildetail.firmnumber ";
                strSelect += "and trim(accountaddressdetail.oowncode) = trim(clemaildetail.oowncode) ";
                strSelect += "and clemaildetail.firmnumber = '" + EscapeSqlValue(lcFirmnumber) + "' ";
                strSelect += "and trim(clemaildetail.oowncode) = '" + EscapeSqlValue(tcClientcode.Trim()) + "'";
                lcStatus = Initconnection(lcFirmnumber, lcFinancialYear, lcBranchId, lcDataString);
                WriteMessageLog(strSelect);
                if (lcStatus.Substring(0, 2) != "99")
                    return lcStatus;
                Dt = oConn.Ld_Datatable(strSelect);
                // Only inactive clients may continue. An Active value of exactly "Y" on the first
                // row ends the request.
                if (Dt != null && Dt.Rows.Count > 0 && Convert.ToString(Dt.Rows[0][2]) == "Y")
                    return "01~This option only for Inactive client to Active it thru IPV system";

                Dt.TableName = "dt";
                // Saves the contact rows to a file named smsaccount in the download folder, with
                // no extension, replacing the previous file.
                Dt.WriteXml(getDownloadPath() + "smsaccount");

                // The request is refused only when both the mobile number and the email are blank.
                if (Dt == null || Dt.Rows.Count == 0 || (string.IsNullOrWhiteSpace(Convert.ToString(Dt.Rows[0][0])) && string.IsNullOrWhiteSpace(Convert.ToString(Dt.Rows[0][1]))))
                    return "01~Client Mobile/Email details does not exist";

                email = Convert.ToString(Dt.Rows[0][1]);
                // The code ranges from 1 to 999999 and is not zero-padded, so it can have fewer
                // than six digits.
                OTP = Convert.ToString(NextSecureNumber(1, 1000000));
                mob = Convert.ToString(Dt.Rows[0][0]);
                SMSres = "99~";
                Emailres = "99~";
                // A channel with no address is skipped and counted as "99~". The request therefore
                // fails only when every channel that was actually tried reports an error.
                if (!string.IsNullOrWhiteSpace(mob))
                    SMSres = sendMessage("SMS", lcFirmnumber, tcClientcode, email, OTP, mob, "IpvOtp");
                if (!string.IsNullOrWhiteSpace(email))
                    Emailres = sendMessage("EMAIL", lcFirmnumber, tcClientcode, email, OTP, mob, "IpvOtp");
                // When both channels fail, their two replies are joined and returned together.
                if (SMSres.Substring(0, 2) != "99" && Emailres.Substring(0, 2) != "99")
                    return SMSres + Emailres;

                // Reply fields, separated by '~', are: the code, the verification questions
                // separated by '|', the accepted document types separated by '|', and the mobile
                // number.
                return "99~" + OTP + "~What is your name ? | What is your Age ? | Where is your birth place ?~PAN Card|Aadhar Card|Voter Id|Passport~" + mob;
            }
            catch (Exception Ex)
            {
                WriteMessageLog("Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "  " + Ex.Message + " = " + Ex.StackTrace);
                return "01~" + Ex.Message;
            }
        }

        #endregion

    }
}
