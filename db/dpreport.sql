-- DP report database (BELMERA settings): the tables the SQL in src/TelteZaClass.IpvSaveCdslReports.cs reads directly,
-- only the columns it uses.
SET sql_mode=ORACLE;

-- GetHoldingDate: latest holding date of a client (BO id) in a firm.
CREATE TABLE IF NOT EXISTS tblclholdingdatesnew (
    nfirmnumber  number(5),
    cclientboid  varchar2(16),
    dholdingdate date
);

-- GetClientHoldingReportnew / GetClientHoldingReport: last closing date of a firm.
CREATE TABLE IF NOT EXISTS tblparameter (
    nfirmnumber      number(5),
    dlastclosingdate date
);

-- GetClientHoldingReport / GetClientTransactionReport / GetCDSLFinancialStatement: the firm of a DP id
-- (characters 3-8 of the client's BO id).
CREATE TABLE IF NOT EXISTS tblcompany (
    nfirmnumber number(5),
    ndpid       number(10)
);
