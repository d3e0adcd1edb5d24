-- Stand-ins for the database-side logic that the LD back-office SQL in src/ calls and no table holds:
-- the Oracle built-ins MariaDB 10.11 lacks in sql_mode=ORACLE (to_date, trunc of a date, initcap) and the
-- back office's own objects (ldbo.fn_nexttradedate, LDBO.fn_lasttradedate, ldbo.fn_getLastvouchernumber,
-- ldbo.fn_getuniqueno, ldbo.SQ_clientrequestdetails, ldbo.pk_cashbank.sp_cashbank), each in its plainest form.
-- Loaded after db/ldbo.sql with `mysql -uroot ldbo < stubs/db/ldbo.sql`; re-runnable.
SET sql_mode=ORACLE;

-- The vouchers that pk_cashbank.sp_cashbank is given (its stand-in only records them).
CREATE TABLE IF NOT EXISTS cashbankvoucher (
    cfirmnumber varchar2(20),
    cfinancialyear varchar2(10),
    cvouchernumber varchar2(20),
    ccashbankmain varchar2(4000),
    ccashbankdetail varchar2(4000),
    cuseraction varchar2(1),
    ccheckermaker varchar2(1),
    pimage blob,
    dcreated date
);

-- Chat token numbers (tblclientrequestdetails.ntokennumber).
CREATE SEQUENCE IF NOT EXISTS sq_clientrequestdetails START WITH 1 INCREMENT BY 1 NOCACHE;

DELIMITER $$

-- Oracle to_date(text, format): the text read by the Oracle format (DD, MM, MON, MONTH, YYYY, RRRR, YY, RR,
-- HH24, HH12, HH, MI, SS, AM/PM); month names are accepted wherever a month is, as Oracle does, and any of
-- - / . , separates. A null format reads the usual forms (14-Dec-2025, 14Dec2025, 14/12/2025, 2025-12-14,
-- each with an optional hh24:mi:ss). Null or blank text gives null; text that does not read gives null.
-- Only the two-argument form exists: MariaDB 10.11 stored functions take a fixed number of arguments.
CREATE OR REPLACE FUNCTION to_date(p_text VARCHAR2, p_format VARCHAR2) RETURN DATE AS
    v_text VARCHAR2(100);
    v_format VARCHAR2(100);
    v_date DATE;
BEGIN
    IF p_text IS NULL OR trim(p_text) = '' THEN
        RETURN NULL;
    END IF;
    v_text := upper(trim(p_text));
    v_text := replace(replace(replace(replace(replace(replace(v_text,
        'JANUARY', '01'), 'FEBRUARY', '02'), 'MARCH', '03'), 'APRIL', '04'), 'JUNE', '06'), 'JULY', '07');
    v_text := replace(replace(replace(replace(replace(v_text,
        'AUGUST', '08'), 'SEPTEMBER', '09'), 'OCTOBER', '10'), 'NOVEMBER', '11'), 'DECEMBER', '12');
    v_text := replace(v_text, 'SEPT', '09');
    v_text := replace(replace(replace(replace(replace(replace(v_text,
        'JAN', '01'), 'FEB', '02'), 'MAR', '03'), 'APR', '04'), 'MAY', '05'), 'JUN', '06');
    v_text := replace(replace(replace(replace(replace(replace(v_text,
        'JUL', '07'), 'AUG', '08'), 'SEP', '09'), 'OCT', '10'), 'NOV', '11'), 'DEC', '12');
    v_text := replace(replace(replace(v_text, '/', '-'), '.', '-'), ',', '-');
    IF p_format IS NULL OR trim(p_format) = '' THEN
        v_date := str_to_date(v_text, '%d-%m-%Y %H:%i:%s');
        IF v_date IS NULL THEN
            v_date := str_to_date(v_text, '%Y-%m-%d %H:%i:%s');
        END IF;
        IF v_date IS NULL THEN
            v_date := str_to_date(v_text, '%d%m%Y %H:%i:%s');
        END IF;
        RETURN v_date;
    END IF;
    v_format := upper(trim(p_format));
    v_format := replace(replace(replace(v_format, '/', '-'), '.', '-'), ',', '-');
    v_format := replace(replace(v_format, 'MONTH', 'MM'), 'MON', 'MM');
    v_format := replace(replace(replace(replace(replace(v_format,
        'YYYY', '%Y'), 'RRRR', '%Y'), 'HH24', '%H'), 'HH12', '%h'), 'HH', '%h');
    v_format := replace(replace(replace(replace(replace(replace(replace(replace(v_format,
        'MI', '%i'), 'SS', '%s'), 'MM', '%m'), 'DD', '%d'), 'YY', '%y'), 'RR', '%y'), 'AM', '%p'), 'PM', '%p');
    RETURN str_to_date(v_text, v_format);
END;
$$

-- Oracle trunc(date): the date at midnight.
CREATE OR REPLACE FUNCTION trunc(p_date DATE) RETURN DATE AS
BEGIN
    RETURN date(p_date);
END;
$$

-- Oracle initcap(text): each word's first letter upper case, the rest lower case (words are runs of
-- letters and digits).
CREATE OR REPLACE FUNCTION initcap(p_text VARCHAR2) RETURN VARCHAR2 AS
    v_result VARCHAR2(4000) := '';
    v_char VARCHAR2(1);
    v_inword NUMBER(1) := 0;
BEGIN
    IF p_text IS NULL THEN
        RETURN NULL;
    END IF;
    FOR i IN 1 .. char_length(p_text) LOOP
        v_char := substr(p_text, i, 1);
        IF v_inword = 1 THEN
            v_result := v_result || lower(v_char);
        ELSE
            v_result := v_result || upper(v_char);
        END IF;
        IF v_char REGEXP '[[:alnum:]]' THEN
            v_inword := 1;
        ELSE
            v_inword := 0;
        END IF;
    END LOOP;
    RETURN v_result;
END;
$$

-- ldbo.fn_nexttradedate(date text, n, exchange): the n-th trading day after the date (n = 0: the date
-- itself). Trading days are Monday to Friday that are not in tblholidaymaster. The date comes as text
-- (14Dec2025, 14-Dec-2025); the third argument (0 or '') is not used.
CREATE OR REPLACE FUNCTION fn_nexttradedate(p_date VARCHAR2, p_days NUMBER, p_exchange VARCHAR2) RETURN DATE AS
    v_date DATE;
    v_left NUMBER(10);
    v_holidays NUMBER(10);
BEGIN
    v_date := date(to_date(p_date, NULL));
    IF v_date IS NULL THEN
        RETURN NULL;
    END IF;
    v_left := nvl(p_days, 0);
    WHILE v_left > 0 LOOP
        v_date := adddate(v_date, 1);
        SELECT count(*) INTO v_holidays FROM tblholidaymaster WHERE date(dholiday) = date(v_date);
        IF dayofweek(v_date) NOT IN (1, 7) AND v_holidays = 0 THEN
            v_left := v_left - 1;
        END IF;
    END LOOP;
    RETURN v_date;
END;
$$

-- LDBO.fn_lasttradedate(firm, date text, n, exchange): the n-th trading day before the date (n = 0: the
-- date itself). Trading days are Monday to Friday that are not the firm's holidays in tblholidaymaster.
-- The fourth argument ('') is not used.
CREATE OR REPLACE FUNCTION fn_lasttradedate(p_firmnumber VARCHAR2, p_date VARCHAR2, p_days NUMBER, p_exchange VARCHAR2) RETURN DATE AS
    v_date DATE;
    v_left NUMBER(10);
    v_holidays NUMBER(10);
BEGIN
    v_date := date(to_date(p_date, NULL));
    IF v_date IS NULL THEN
        RETURN NULL;
    END IF;
    v_left := nvl(p_days, 0);
    WHILE v_left > 0 LOOP
        v_date := subdate(v_date, 1);
        SELECT count(*) INTO v_holidays FROM tblholidaymaster
         WHERE cfirmnumber = p_firmnumber AND date(dholiday) = date(v_date);
        IF dayofweek(v_date) NOT IN (1, 7) AND v_holidays = 0 THEN
            v_left := v_left - 1;
        END IF;
    END LOOP;
    RETURN v_date;
END;
$$

-- ldbo.fn_getLastvouchernumber(firm, financial year, series, type 'RE'): the number the next voucher of
-- that type and series takes, i.e. one more than the last one booked. SetReceiptEntry (ReceiptChat.cs) builds the
-- voucher number as the type and series padded to 7 characters followed by this number in 7 digits
-- ("REAB   0000042"); the booked ones are those recorded by pk_cashbank.sp_cashbank.
CREATE OR REPLACE FUNCTION fn_getLastvouchernumber(p_firmnumber VARCHAR2, p_financialyear VARCHAR2, p_series VARCHAR2, p_type VARCHAR2) RETURN NUMBER AS
    v_prefix VARCHAR2(7);
    v_last NUMBER(10);
BEGIN
    v_prefix := substr(rpad(p_type || p_series, 7, ' '), 1, 7);
    SELECT nvl(max(CAST(substr(cvouchernumber, 8) AS DECIMAL(10, 0))), 0) INTO v_last
      FROM cashbankvoucher
     WHERE cfirmnumber = p_firmnumber AND cfinancialyear = p_financialyear
       AND substr(cvouchernumber, 1, 7) = v_prefix;
    RETURN v_last + 1;
END;
$$

-- ldbo.fn_getuniqueno(key, stored value): the back office's decryption of the gateway secrets. The
-- stand-in databases keep them plain, so the value comes back unchanged.
CREATE OR REPLACE FUNCTION fn_getuniqueno(p_key VARCHAR2, p_value VARCHAR2) RETURN VARCHAR2 AS
BEGIN
    RETURN p_value;
END;
$$

-- ldbo.pk_cashbank.sp_cashbank: books a cash/bank voucher from its main and detail records ("~"-separated
-- fields, each record ended by "|"). The stand-in records the voucher in cashbankvoucher.
CREATE OR REPLACE PACKAGE pk_cashbank AS
    PROCEDURE sp_cashbank(icfirmnumber IN VARCHAR2, icfinancialyear IN VARCHAR2, iccashbankvouchernumber IN VARCHAR2,
                          iccashbankmain IN VARCHAR2, iccashbankdetail IN VARCHAR2, icuseraction IN VARCHAR2,
                          iccheckermaker IN VARCHAR2, ibimage IN BLOB);
END;
$$

CREATE OR REPLACE PACKAGE BODY pk_cashbank AS
    PROCEDURE sp_cashbank(icfirmnumber IN VARCHAR2, icfinancialyear IN VARCHAR2, iccashbankvouchernumber IN VARCHAR2,
                          iccashbankmain IN VARCHAR2, iccashbankdetail IN VARCHAR2, icuseraction IN VARCHAR2,
                          iccheckermaker IN VARCHAR2, ibimage IN BLOB) AS
    BEGIN
        INSERT INTO cashbankvoucher (cfirmnumber, cfinancialyear, cvouchernumber, ccashbankmain, ccashbankdetail,
                                     cuseraction, ccheckermaker, pimage, dcreated)
        VALUES (icfirmnumber, icfinancialyear, iccashbankvouchernumber, iccashbankmain, iccashbankdetail,
                icuseraction, iccheckermaker, ibimage, sysdate);
    END;
END;
$$

DELIMITER ;
