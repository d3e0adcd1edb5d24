-- NSDL depository database (login nsdl, lcLDNSDLDataString): the tables and columns that the SQL on this
-- login reads: GetInitSettings and SingleLoginAccess (TelteZaClass.InitSettingsSingleLogin.cs), CheckAccess "NSDL" (TelteZaClass.Login.cs).
SET sql_mode=ORACLE;

-- DP firms (cdpid is the NSDL DP ID, e.g. IN300123).
CREATE TABLE IF NOT EXISTS tblcompany (
    nfirmnumber  number(10),
    cdpid        varchar2(8),
    ccompanyname varchar2(100)
);

-- Financial years of each firm.
CREATE TABLE IF NOT EXISTS tblsetup (
    nfirmnumber     number(10),
    cfinancialyear  varchar2(20)
);

-- Client (beneficial owner) master: cclientstatus '01' = active, cldclientcode = LD back office client code.
CREATE TABLE IF NOT EXISTS tblclmast (
    nfirmnumber    number(10),
    cclientboid    varchar2(16),
    cclientname    varchar2(100),
    cclientstatus  varchar2(2),
    cldclientcode  varchar2(20)
);

-- Client's back office password, read through dpnsdl.fn_decrypt (stubs/db/dpnsdl.sql).
CREATE TABLE IF NOT EXISTS tblclbackoffdetails (
    nfirmnumber  number(10),
    cclientboid  varchar2(16),
    cpassword    varchar2(100)
);
