-- Stand-in tables read by the DP report layer stand-in (stubs/Reports.cs, DAL.Reports.*): one table per
-- report, holding the rows the report hands back.
SET sql_mode=ORACLE;

-- ReportHoldingDAL.MobileHolding / GetClientHoldingReport: a client's holding on a date.
CREATE TABLE IF NOT EXISTS rptclientholding (
    nfirmnumber  number(5),
    cclientid    varchar2(16),
    dholdingdate date,
    cisincode    varchar2(12),
    cisinname    varchar2(100),
    nqty         number(18,3),
    nrate        number(18,4),
    namt         number(18,2)
);

-- ReportHoldingDAL.MobCompanyDet: the firm's company details.
CREATE TABLE IF NOT EXISTS rptcompanydetail (
    nfirmnumber  number(5),
    ccompanyname varchar2(100),
    caddress     varchar2(250),
    cphone       varchar2(50),
    cemail       varchar2(100)
);

-- ReportTranStDAL.GetClientTranStReport: a client's depository transactions.
CREATE TABLE IF NOT EXISTS rptclienttransaction (
    nfirmnumber      number(5),
    cclientid        varchar2(16),
    dtransactiondate date,
    cisincode        varchar2(12),
    cisinname        varchar2(100),
    cnarration       varchar2(250),
    ncreditqty       number(18,3),
    ndebitqty        number(18,3)
);

-- ReportFinancialStDAL.GetClientFinancialStReport: a client's bill / ledger entries.
CREATE TABLE IF NOT EXISTS rptclientfinancial (
    nfirmnumber  number(5),
    cclientid    varchar2(16),
    dvoucherdate date,
    cparticulars varchar2(250),
    ndebit       number(18,2),
    ncredit      number(18,2)
);
