-- LD back-office database (Oracle schema LDBO), MariaDB stand-in in sql_mode=ORACLE.
-- The tables and columns that the SQL in src/*.cs reads or writes on the LD login (oConn.Ld_Datatable,
-- LD_DataTable, new OracleCommand(.., oConn.gcConn), ConnectDatabase on lcLDUserName/lcLDPassword),
-- in their plainest form: only the columns that SQL names, no keys. Re-runnable.
-- Database-side logic (to_date, initcap, trunc, ldbo.fn_*, sequences, pk_cashbank) is in stubs/db/ldbo.sql.
SET sql_mode=ORACLE;

-- client master (login, names, branch): TelteZaClass.InitSettingsSingleLogin.cs, Login.cs, DeliveryNotionalSpanPortfolio.cs, ReceiptChat.cs, BillVoucherIpv.cs, PaymentRequest.cs
CREATE TABLE IF NOT EXISTS ldfibs (
    firmnumber varchar2(20),
    oowncode varchar2(20),
    ctermcode varchar2(20),
    fibsacct varchar2(100),
    brcode varchar2(10),
    code varchar2(20)
);

-- client e-mail and client-level password: TelteZaClass.InitSettingsSingleLogin.cs, Login.cs, Password.cs, BillVoucherIpv.cs, PaymentRequest.cs
-- (password compared case-sensitively, as Oracle does)
CREATE TABLE IF NOT EXISTS clemaildetail (
    firmnumber varchar2(20),
    oowncode varchar2(20),
    email varchar2(100),
    cclientlevelpassword varchar2(50) COLLATE utf8mb4_bin
);

-- mobile app login state: TelteZaClass.InitSettingsSingleLogin.cs, Login.cs, Password.cs
CREATE TABLE IF NOT EXISTS tblmobilelogin (
    cclientcode varchar2(20),
    dlogindate date,
    clastlogin varchar2(1),
    nattemptsleft number(3),
    npasswordattempt number(3),
    cmobilepassword varchar2(50) COLLATE utf8mb4_bin
);

-- client address: Login.cs (initcap(prefix)), BillVoucherIpv.cs, PaymentRequest.cs
CREATE TABLE IF NOT EXISTS accountaddressdetail (
    firmnumber varchar2(20),
    oowncode varchar2(20),
    prefix varchar2(10),
    address1 varchar2(100),
    address2 varchar2(100),
    address3 varchar2(100),
    city varchar2(50),
    pincode varchar2(10),
    country varchar2(50),
    cstate varchar2(50),
    tel1 varchar2(30),
    tel2 varchar2(30),
    tel3 varchar2(30),
    mobile varchar2(20),
    pangir varchar2(10)
);

-- client status: PaymentRequest.cs (profile)
CREATE TABLE IF NOT EXISTS accountgensplit (
    firmnumber varchar2(20),
    oowncode varchar2(20),
    cstatus varchar2(20)
);

-- client F&O margin account: FinancialStatement.cs
CREATE TABLE IF NOT EXISTS accountgensub (
    firmnumber varchar2(20),
    oowncode varchar2(20),
    clifomarac varchar2(20)
);

-- client active flag: BillVoucherIpv.cs (IPVOtp)
CREATE TABLE IF NOT EXISTS cldetail (
    firmnumber varchar2(20),
    oowncode varchar2(20),
    active varchar2(1)
);

-- client UCC details (date of birth): Login.cs, PaymentRequest.cs
CREATE TABLE IF NOT EXISTS tblclientuccdetail (
    cfirmnumber varchar2(20),
    cclientcode varchar2(20),
    ddateofbirth date
);

-- client bank accounts: ReceiptChat.cs, PaymentRequest.cs
CREATE TABLE IF NOT EXISTS clientbank (
    firmnumber varchar2(20),
    oowncode varchar2(20),
    bankcode varchar2(20),
    bankname varchar2(100),
    bankaccountnumber varchar2(30),
    bankaccounttype varchar2(20),
    cifsccode varchar2(20)
);

-- account bank accounts: PaymentRequest.cs
CREATE TABLE IF NOT EXISTS accountbank (
    firmnumber varchar2(20),
    oowncode varchar2(20),
    bankcode varchar2(20),
    bankname varchar2(100),
    acnumber varchar2(30)
);

-- firm's bank ledgers: ReceiptChat.cs, BillVoucherIpv.cs
CREATE TABLE IF NOT EXISTS bank (
    firmnumber varchar2(20),
    oowncode varchar2(20),
    fibsacct varchar2(100),
    catombankcode varchar2(20)
);

-- firm branches: Login.cs
CREATE TABLE IF NOT EXISTS branch (
    firmnumber varchar2(20),
    branchcode varchar2(10),
    address1 varchar2(100),
    address2 varchar2(100),
    address3 varchar2(100),
    tel1 varchar2(30)
);

-- firm creation: TelteZaClass.InitSettingsSingleLogin.cs, Login.cs, CompanyForm10.cs, GlobalOutstanding.cs, FinancialStatement.cs, DeliveryNotionalSpanPortfolio.cs, InvestorWise.cs
CREATE TABLE IF NOT EXISTS tblfirmcreation (
    cuserfirmcode varchar2(20),
    cfirmcode varchar2(20),
    cfirmname varchar2(100),
    cshortname varchar2(20),
    caddress1 varchar2(100),
    caddress2 varchar2(100),
    caddress3 varchar2(100),
    cregaddress1 varchar2(100),
    cregaddress2 varchar2(100),
    cregaddress3 varchar2(100),
    ctelephonenumber varchar2(30),
    cfaxnumber varchar2(30),
    cemailid varchar2(100),
    ctechtelnumber varchar2(30),
    ctechemailid varchar2(100),
    ccusttelnumber varchar2(30),
    ccustemailid varchar2(100),
    ccomplianceofficer varchar2(100),
    ccomplianceemailid varchar2(100),
    ccompliancecontact varchar2(30),
    cbackupreminder varchar2(1),
    cstartfinancialyear varchar2(4),
    cendfinancialyear varchar2(4),
    cdatadrive varchar2(10),
    cdatadirectory varchar2(200),
    cconnection varchar2(200),
    cdatasourcename varchar2(100),
    cdatastore varchar2(100),
    ncommodity number(1),
    nignorerisktrade number(1),
    nignoreriskfinancial number(1),
    nignoreriskbeneficiary number(1),
    nignoremasterpickup number(1),
    nnbfcfirm number(1),
    nclientlevel number(1),
    nignoreterminalpickup number(1)
);

-- firm operators per financial year: CompanyForm10.cs, GlobalOutstanding.cs, FinancialStatement.cs, DeliveryNotionalSpanPortfolio.cs, InvestorWise.cs
CREATE TABLE IF NOT EXISTS tblfirmoper (
    cfirmnumber varchar2(20),
    coperator varchar2(10),
    cldfy varchar2(10)
);

-- firm setup per financial year: TelteZaClass.InitSettingsSingleLogin.cs, ContractsOffersShortTerm.cs, Login.cs, Password.cs, CompanyForm10.cs, GlobalOutstanding.cs, FinancialStatement.cs, DeliveryNotionalSpanPortfolio.cs, InvestorWise.cs
CREATE TABLE IF NOT EXISTS tblsetupparameters (
    cfirmnumber varchar2(20),
    cfayear varchar2(10),
    cbackupdrive varchar2(10),
    crundate varchar2(10),
    cruntime varchar2(10),
    chelpon varchar2(20),
    ccity varchar2(50),
    cjurisdiction varchar2(100),
    ccontractbillheader varchar2(200),
    ctradetimeprint varchar2(1),
    dfinancialstartdate date,
    dfinancialenddate date,
    cprt80132 varchar2(1),
    dldstartdate date,
    dldenddate date,
    cdosprintout varchar2(1),
    cpangir varchar2(10),
    clastpage varchar2(1),
    cfinstatement1 varchar2(250),
    cfinstatement2 varchar2(250),
    cfinstatement3 varchar2(250),
    cfinstatement4 varchar2(250),
    cfinstatement5 varchar2(250),
    cfinstatement6 varchar2(250),
    cfinstatement7 varchar2(250),
    cfinstatement8 varchar2(250),
    cspecial varchar2(1),
    caspemail varchar2(100),
    cnewversion varchar2(1),
    cdmarksame varchar2(1),
    croundoffnetamount varchar2(1),
    cturnoverbrokjv varchar2(1),
    cexcludeauction varchar2(1),
    ccontractgenerationatend varchar2(1),
    chdfcepay varchar2(1),
    cignoreprodr varchar2(1),
    cmarginacrosscompanies varchar2(1),
    chyperthreadedmode varchar2(1),
    cwebsite varchar2(100),
    callowspecialjv varchar2(1),
    cpoastockacrosscompanies varchar2(1),
    cpartnershipfirm varchar2(1),
    cldcdslbackoffice varchar2(1),
    cldnsdlbackoffice varchar2(1),
    cbillabove10000 varchar2(1),
    cdemstatement1 varchar2(250),
    cdemstatement2 varchar2(250),
    cdemstatement3 varchar2(250),
    cdemstatement4 varchar2(250),
    cproductseperatebrokerage varchar2(1),
    nnbfcnetworth number(18,2),
    nnbfcclientlimit number(18,2),
    nnbfcminimumbalance number(18,2),
    nnbfcbreakupvalue number(18,2),
    cnfdstarttime varchar2(8),
    cnfdendtime varchar2(8),
    dglobalstartdate date,
    dglobalenddate date,
    casiansegmentaccount varchar2(20),
    cchangemasteracctposting varchar2(1),
    cmaintainscripwisecharges varchar2(1),
    cemailid varchar2(100),
    cinstitutionbrokercode varchar2(20),
    cstppathforft varchar2(200),
    cstppathfornsdl varchar2(200),
    cstppathfornseit varchar2(200),
    ccountryname varchar2(50),
    nallowmultilogin number(1),
    nallowsinglesignon number(1),
    nallowsinglesession number(1),
    nsmsprovider number(5),
    casianfosegmentaccount varchar2(20),
    casiancursegmentaccount varchar2(20),
    ckracompanycode varchar2(20),
    cmarstatement1 varchar2(250),
    cmarstatement2 varchar2(250),
    cmarstatement3 varchar2(250),
    cmarstatement4 varchar2(250),
    cmarstatement5 varchar2(250),
    comgeobrokeracronym varchar2(20),
    cstppathforderft varchar2(200),
    cstppathfordernsdl varchar2(200),
    cstppathfordernseit varchar2(200),
    cstppathforomgeoder varchar2(200),
    cstppathforomgeocash varchar2(200),
    comgeomachineid varchar2(50),
    cnsdlkracompanycode varchar2(20),
    cdotexkracompanycode varchar2(20),
    cpathforcams varchar2(200),
    ccinnumber varchar2(30),
    cdelrequestendtime varchar2(8),
    cchequepath varchar2(200),
    cneftpath varchar2(200),
    ctransferpath varchar2(200),
    cficode varchar2(20),
    cregioncode varchar2(20),
    cbranchcode varchar2(10),
    cipvorgcode varchar2(20),
    cempcode varchar2(20),
    nsebimtfnetworth number(18,2)
);

-- firm behaviour (T+2 ageing flag): AgeingFundingTrades.cs
CREATE TABLE IF NOT EXISTS tblfirmbehaviour (
    cfirmnumber varchar2(20),
    ntplus2ageing number(1)
);

-- contract logo and special message: CompanyForm10.cs, GlobalOutstanding.cs, FinancialStatement.cs, DeliveryNotionalSpanPortfolio.cs, InvestorWise.cs
CREATE TABLE IF NOT EXISTS tblhtmlimage (
    cfirmnumber varchar2(20),
    pcontractlogoimage blob,
    cspecialmessage varchar2(1000)
);

-- SMS gateway settings: Password.cs (select *)
CREATE TABLE IF NOT EXISTS tblsmsprovider (
    nsmsprovider number(5),
    csmsproviderlink varchar2(500),
    nfeedid number(20),
    csmsuseridcaption varchar2(50),
    csmsuserid varchar2(100),
    csmsuserpwdcaption varchar2(50),
    csmsuserpwd varchar2(100),
    cphonenocaption varchar2(50),
    cmessagesender varchar2(50),
    ctextcaption varchar2(50)
);

-- holidays: ContractsOffersShortTerm.cs (select *), ldbo.fn_nexttradedate / fn_lasttradedate
CREATE TABLE IF NOT EXISTS tblholidaymaster (
    cfirmnumber varchar2(20),
    dholiday date
);

-- exchanges of the firm: FinancialStatement.cs, ReceiptChat.cs
CREATE TABLE IF NOT EXISTS exchange (
    firmnumber varchar2(20),
    code varchar2(10)
);

-- exchange parameters: FinancialStatement.cs, DeliveryNotionalSpanPortfolio.cs, BillVoucherIpv.cs
CREATE TABLE IF NOT EXISTS tblexchangeparameters (
    cfirmnumber varchar2(20),
    cfayear varchar2(10),
    cexchangecode varchar2(10),
    coperation varchar2(1),
    csebiregistrationnumber varchar2(30),
    cbookequalbrokerage varchar2(1),
    cmembershipcode varchar2(20)
);

-- exchange groups (book types): PaymentRequest.cs
CREATE TABLE IF NOT EXISTS exgroup (
    code varchar2(10),
    groupcode varchar2(10),
    booktype varchar2(10)
);

-- products: BillVoucherIpv.cs, PaymentRequest.cs
CREATE TABLE IF NOT EXISTS tblproduct (
    cfirmnumber varchar2(20),
    nproductcode number(5),
    cproductdescription varchar2(100)
);

-- contract notes: PaymentRequest.cs (getDigitalContractsLookup)
CREATE TABLE IF NOT EXISTS contract (
    firmnumber varchar2(20),
    code varchar2(20),
    exchange varchar2(10),
    egroup varchar2(10),
    vallan number(10),
    contract varchar2(20),
    contractdate date,
    nproductcode number(5)
);

-- cash/bank voucher header and lines: BillVoucherIpv.cs (ncashbanktype and njournaltype are read as short, which ODP.NET
-- gives for a NUMBER of up to 4 digits: smallint here)
CREATE TABLE IF NOT EXISTS cashrpmain (
    firmnumber varchar2(20),
    cbnumber varchar2(20),
    cbdate date,
    branchcode varchar2(10),
    exchange varchar2(10),
    cboowncode varchar2(20),
    cheque varchar2(20),
    cacceptedmode varchar2(20),
    ncashbanktype smallint,
    nproductcode number(5),
    npurpose number(5)
);

CREATE TABLE IF NOT EXISTS cashrepa (
    firmnumber varchar2(20),
    nfinancialyear number(4),
    cbnumber varchar2(20),
    cbdate date,
    recpay varchar2(1),
    jorder number(5),
    cboowncode varchar2(20),
    cbpos varchar2(2),
    cbdebit number(18,2),
    cbcredit number(18,2),
    cbankcode varchar2(20),
    cheque varchar2(20),
    bankaccountnumber varchar2(30),
    cbdesc1 varchar2(100),
    cbdesc2 varchar2(100),
    cbdesc3 varchar2(100),
    cbdesc4 varchar2(100),
    cmakerchequer varchar2(1),
    centrypassed varchar2(1),
    cutrnumber varchar2(30)
);

-- purposes of finance entries: BillVoucherIpv.cs
CREATE TABLE IF NOT EXISTS tblfinentrypurpose (
    ncode number(5),
    cpurpose varchar2(100)
);

-- journal voucher header and lines: BillVoucherIpv.cs
CREATE TABLE IF NOT EXISTS journal (
    firmnumber varchar2(20),
    nfinancialyear number(4),
    jvnumber varchar2(20),
    jvdate date,
    branchcode varchar2(10),
    exchange varchar2(10),
    booktype varchar2(10),
    vallan number(10),
    nincomeflag number(1),
    chsnsaccode varchar2(20),
    njournaltype smallint,
    nentrytype number(2),
    nproductcode number(5)
);

CREATE TABLE IF NOT EXISTS journdc (
    firmnumber varchar2(20),
    nfinancialyear number(4),
    jvnumber varchar2(20),
    jvdate date,
    jorder number(5),
    jvoowncode varchar2(20),
    jvpos varchar2(2),
    jvdebit number(18,2),
    jvcredit number(18,2),
    jvdesc1 varchar2(100),
    jvdesc2 varchar2(100),
    jvdesc3 varchar2(100),
    jvdesc4 varchar2(100),
    cinvoicenumber varchar2(30),
    dinvoicedate date
);

-- Atom payment gateway settings: ReceiptChat.cs (secrets read through ldbo.fn_getuniqueno)
CREATE TABLE IF NOT EXISTS tblatompaymentgateway (
    cfirmnumber varchar2(20),
    cmerchantid varchar2(50),
    ntransactionamt number(18,2),
    cloginid varchar2(50),
    cpassword varchar2(200),
    cproductid varchar2(50),
    ccurrency varchar2(10),
    cchannelid varchar2(20),
    csignature_request varchar2(500),
    csignature_response varchar2(500),
    cdiscriminator varchar2(20),
    curl varchar2(500),
    cupdatedirectlimit varchar2(1),
    cvoucherseries varchar2(10),
    cexchangecode varchar2(10)
);

-- client chat requests and replies: ReceiptChat.cs (ntokennumber from ldbo.SQ_clientrequestdetails)
CREATE TABLE IF NOT EXISTS tblclientrequestdetails (
    cfirmnumber varchar2(20),
    cclientcode varchar2(20),
    ntokennumber number(18),
    nparenttokennumber number(18),
    cmobile varchar2(20),
    nimeinumber number(20),
    ddateofreceipt date,
    csendermessage varchar2(4000),
    psenderimage blob,
    cfilename varchar2(200),
    dreturndate date,
    creturnmessage varchar2(4000),
    preturnimage blob,
    crmfilename varchar2(200),
    cstatus varchar2(20)
);

-- in-person verification requests: BillVoucherIpv.cs, IpvSaveCdslReports.cs (a saved request waits as PENDING until checked)
CREATE TABLE IF NOT EXISTS tblipvdetails (
    cfirmnumber varchar2(20),
    cclientcode varchar2(20),
    cmobile varchar2(20),
    cquestions varchar2(4000),
    pvideoclip blob,
    cdocumenttype varchar2(50),
    puploadeddoc blob,
    cimagefiletype varchar2(10),
    ddateofreceipt date,
    ccheckername varchar2(100),
    ccheckerremarks varchar2(500),
    dcheckerdate date,
    cstatus varchar2(20) DEFAULT 'PENDING'
);

-- payment modes shown in the app: PaymentRequest.cs
CREATE TABLE IF NOT EXISTS tblpaymodelookup (
    cacceptedmode varchar2(20),
    nvisible number(1)
);

-- firm's bank per branch: PaymentRequest.cs
CREATE TABLE IF NOT EXISTS tblbankbranchreq (
    cfirmnumber varchar2(20),
    cbankbranchcode varchar2(10),
    cbankcode varchar2(20)
);

-- client payment requests: PaymentRequest.cs (written by Clientlogin.PaymentReq_Save)
CREATE TABLE IF NOT EXISTS tblpayrequest (
    cclientcode varchar2(20),
    drequestdate date,
    crequestprocessed varchar2(1),
    ntoken number(10),
    cbankcode varchar2(20),
    namount number(15,2),
    cfirmbank varchar2(20),
    cpaymentmode varchar2(20),
    cbankaccnumber varchar2(30),
    cifsccode varchar2(20),
    cbranchid varchar2(20)
);

-- tables of the class's own new code (TelteZaClass.Main.cs)
-- OptionHistory: one row per option the app used
CREATE TABLE IF NOT EXISTS tbloptionhistory (
    cfirmnumber varchar2(20),
    cclientcode varchar2(20),
    coptiontype varchar2(50),
    coptionname varchar2(200),
    cflag1 varchar2(10),
    cflag2 varchar2(10),
    csource varchar2(20),
    cfinancialyear varchar2(10),
    cbranchid varchar2(20),
    dcreated date
);

-- setDirectLimit: the client's direct limit
CREATE TABLE IF NOT EXISTS tbldirectlimit (
    cfirmnumber varchar2(20),
    cclientcode varchar2(20),
    nlimit number(18,2)
);

-- GetSettleMaster: settlements running on a date, csegment 'C' cash, 'F' F&O
CREATE TABLE IF NOT EXISTS settlementmaster (
    csegment varchar2(1),
    csettlementno varchar2(20),
    dstartdate date,
    denddate date
);
