-- CDSL depository database (login cdsl, lcLDCDSLDataString): the tables and columns that the SQL on this
-- login reads: GetInitSettings and SingleLoginAccess (TelteZaClass.InitSettingsSingleLogin.cs), CheckAccess "CDSL" (TelteZaClass.Login.cs).
SET sql_mode=ORACLE;

-- DP firms (one per DP ID).
CREATE TABLE IF NOT EXISTS tblcompany (
    nfirmnumber  number(10),
    ndpid        number(10),
    ccompanyname varchar2(100)
);

-- Financial years of each firm.
CREATE TABLE IF NOT EXISTS tblsetup (
    nfirmnumber     number(10),
    cfinancialyear  varchar2(20)
);

-- Firm parameters: cmultipledp 'Y' when the firm runs several DP IDs.
CREATE TABLE IF NOT EXISTS tblparameter (
    nfirmnumber  number(10),
    cmultipledp  varchar2(1)
);

-- Client (beneficial owner) master: cclientstatus 'A' = active, cldclientcode = LD back office client code.
CREATE TABLE IF NOT EXISTS tblclmast (
    nfirmnumber    number(10),
    cclientboid    varchar2(16),
    cclientname    varchar2(100),
    cclientstatus  varchar2(2),
    cldclientcode  varchar2(20)
);

-- Client's back office (mobile) password.
CREATE TABLE IF NOT EXISTS tblclbackoffdetails (
    nfirmnumber  number(10),
    cclientboid  varchar2(16),
    cpassword    varchar2(100)
);
