-- Stand-in tables read (and, for the two save methods, written) by stubs/Clientlogin.cs, the plain
-- stand-in for the back office's report engine clientlevel.Thinclientlevel.Clientlogin. One table per
-- method, named after it: the columns it filters on plus the columns its callers read. Dates are plain
-- dates (no time part). Loaded into database ldbo.
SET sql_mode=ORACLE;

CREATE TABLE IF NOT EXISTS ageingacrossyear (
  cclientcode varchar2(20), ddate date, cclientname varchar2(100),
  nbalance number(15,2), nage1 number(15,2), nage2 number(15,2), nage3 number(15,2), nage4 number(15,2), nage5 number(15,2));

CREATE TABLE IF NOT EXISTS clientmaster (
  cclientcode varchar2(20), cclientname varchar2(100), cpanno varchar2(20), cemailid varchar2(100), cmobileno varchar2(20),
  caddress1 varchar2(100), caddress2 varchar2(100), caddress3 varchar2(100), ccity varchar2(50), cpincode varchar2(10),
  cbranchcode varchar2(20));

CREATE TABLE IF NOT EXISTS nbfcctrl (
  cclientcode varchar2(20), ddate date, nnbfcsum number(2), cparticulars varchar2(100), namount number(15,2));

CREATE TABLE IF NOT EXISTS netfinaldelivery (
  cclientcode varchar2(20), ddate date, cscripcode varchar2(20), cscripname varchar2(100), cisincode varchar2(20),
  nquantity number(15,3), ndeliveredqty number(15,3), npendingqty number(15,3));

CREATE TABLE IF NOT EXISTS offerforbuymarketinstruction (
  cclientcode varchar2(20), dpoadate date, cscripcode varchar2(20), cdpcode varchar2(20), cdpid varchar2(20),
  cisincode varchar2(20), cscripname varchar2(100), cbranchcode varchar2(20),
  nstkavailable number(15,3), nrequestedqty number(15,3), nstkpickup number(15,3), cstatus varchar2(10));

CREATE TABLE IF NOT EXISTS paymentrequest (
  cclientcode varchar2(20), ddate date, cdescription varchar2(100), namount number(15,2));

-- OOWNCODE is the client code (CompanyForm10.cs renames it to CCLIENTCODE itself).
CREATE TABLE IF NOT EXISTS sttcalculation (
  oowncode varchar2(20), ddate date, cexchange varchar2(10), nvallan number(10), nturnover number(15,2), nsttamount number(15,2));

-- Queried as Sauda (cash) and FOSauda (F&O); EXCHCODE/EGROUP/VALLAN are what the callers' fragments test.
CREATE TABLE IF NOT EXISTS cashplusfonetoutstandingposition (
  cclientcode varchar2(20), exchcode varchar2(10), egroup varchar2(10), vallan number(10),
  cscripcode varchar2(20), cscripname varchar2(100), nbuyqty number(15,3), nbuyamount number(15,2),
  nsellqty number(15,3), nsellamount number(15,2), nnetqty number(15,3), nnetamount number(15,2));

-- CSEGMENT 'C' = cash (settlement numbers of lcSettNoF), 'F' = F&O (settlement numbers of lcSettNo).
CREATE TABLE IF NOT EXISTS cashplusfotransaction (
  cclientcode varchar2(20), csegment varchar2(1), csettlementno varchar2(20), ddate date,
  cscripcode varchar2(20), cscripname varchar2(100), cbuysell varchar2(1), nquantity number(15,3), nrate number(15,4),
  namount number(15,2));

-- Queried as Dbill; EXCHCODE/EGROUP/VALLAN are what the caller's fragment tests.
CREATE TABLE IF NOT EXISTS getbilldata (
  cclientcode varchar2(20), ddate date, exchcode varchar2(10), egroup varchar2(10), vallan number(10),
  cscripname varchar2(100),
  ncrquantity number(15,3) DEFAULT 0, ncrrate number(15,4) DEFAULT 0, ncramount number(15,2) DEFAULT 0, ccrmarker varchar2(5),
  ndrquantity number(15,3) DEFAULT 0, ndrrate number(15,4) DEFAULT 0, ndramount number(15,2) DEFAULT 0, cdrmarker varchar2(5));

-- Queried as Ldfibs; OOWNCODE (the client code, tested by the callers' fragments) comes back as CCLIENTCODE.
CREATE TABLE IF NOT EXISTS getclientprintinformation (
  oowncode varchar2(20), cclientname varchar2(100), ctermcode varchar2(20), cbranchcode varchar2(20), cfamilycode varchar2(20),
  address1 varchar2(100), address2 varchar2(100), address3 varchar2(100), city varchar2(50),
  ccorraddress1 varchar2(100), ccorraddress2 varchar2(100), ccorraddress3 varchar2(100), city1 varchar2(50),
  ncorrpincode number(6), ccorrstate varchar2(50), ccorrcountry varchar2(50));

-- Queried as tblClientactivate.
CREATE TABLE IF NOT EXISTS getclientsegactivate (
  cclientcode varchar2(20), dactivationdate date, cexchangecode varchar2(10), csegment varchar2(20), cstatus varchar2(10));

CREATE TABLE IF NOT EXISTS getclientspanmargin (
  cclientcode varchar2(20), ddate date, cexchangecode varchar2(10),
  nspanmargin number(15,2), nexposuremargin number(15,2), ntotalmargin number(15,2));

CREATE TABLE IF NOT EXISTS getcompanylisttable (
  cscripcode varchar2(20), cscripname varchar2(100), cisincode varchar2(20));

-- Queried as Ledger; VOUCHER, BOOKTYPE and FIRMNUMBER are what the callers' fragments test
-- (VOUCHER and BOOKTYPE come back as CVOUCHER and CBOOKTYPE).
CREATE TABLE IF NOT EXISTS getfinancialstatement (
  firmnumber varchar2(10), cclientcode varchar2(20), ddtoftran date, voucher varchar2(20),
  ndamount number(15,2), ncamount number(15,2), cdescript varchar2(200), cexchange varchar2(10), booktype varchar2(10),
  nvallan number(10), cspecial varchar2(10), ccheque varchar2(20), cbankcode varchar2(20));

CREATE TABLE IF NOT EXISTS getsettlementmaster (
  ddate date, exchcode varchar2(10), groupcode varchar2(10), vallan number(10));

CREATE TABLE IF NOT EXISTS getbillsummaryinformation (
  cclientcode varchar2(20), cexchcode varchar2(10), cbooktypecode varchar2(10), nsettlement number(10),
  nbillamount number(15,2), nledbalance number(15,2));

CREATE TABLE IF NOT EXISTS geteachtranprofitloss (
  cclientcode varchar2(20), cscripcode varchar2(20), cscripname varchar2(100), nquantity number(15,3),
  dpurchasedate date, npurchavg number(15,4), dsaledate date, nsalesavg number(15,4), nnaverage number(15,4),
  ncutoffrate number(15,4), ncharges number(15,2), nerrorflag number(1));

CREATE TABLE IF NOT EXISTS getglobalportfolio (
  cclientcode varchar2(20), ddate date, cscripcode varchar2(20), cscripname varchar2(100), nquantity number(15,3),
  navgrate number(15,4), nclosingrate number(15,4), nvalue number(15,2), nprofitloss number(15,2));

CREATE TABLE IF NOT EXISTS getsetupparameters (
  cfirmnumber varchar2(10), cexchangecode varchar2(10), csegment varchar2(20), cdescription varchar2(100));

CREATE TABLE IF NOT EXISTS globalnetoutstandingposition (
  cclientcode varchar2(20), ddate date, cexchangecode varchar2(10), cbooktype varchar2(10), nsettlement number(10),
  cscripcode varchar2(20), cscripname varchar2(100), nbuyqty number(15,3), nbuyamount number(15,2),
  nsellqty number(15,3), nsellamount number(15,2), nnetqty number(15,3), nnetamount number(15,2), nclosingrate number(15,4));

CREATE TABLE IF NOT EXISTS globalnetoutstandingposition_incl (
  cclientcode varchar2(20), ddate date, cexchangecode varchar2(10), cbooktype varchar2(10), nsettlement number(10),
  cscripcode varchar2(20), cscripname varchar2(100), nbuyqty number(15,3), nbuyamount number(15,2),
  nsellqty number(15,3), nsellamount number(15,2), nnetqty number(15,3), nnetamount number(15,2), nclosingrate number(15,4));
