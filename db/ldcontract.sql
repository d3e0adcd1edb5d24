-- Digital contract database (login digital, one per financial year in DigitalConnectionString): the table
-- that sendDigitalContracts (TelteZaClass.ContractMail.cs) and viewDigitalContracts (TelteZaClass.ContractsOffersShortTerm.cs) read.
SET sql_mode=ORACLE;

-- Contract notes: pscannedimage is the zip file (holding the note as .pdf/.htm/.html) named cfilename,
-- e.g. CN_20240215_C1_R9.zip.
CREATE TABLE IF NOT EXISTS tblscannedimage (
    cfirmnumber    varchar2(10),
    cclientcode    varchar2(20),
    cfilename      varchar2(200),
    pscannedimage  blob
);
