-- Stand-in for the NSDL depository database's own logic that the SQL on the NSDL login calls:
-- dpnsdl.fn_decrypt (CheckAccess "NSDL", TelteZaClass.Login.cs). The stand-in databases keep passwords plain,
-- so it hands the stored text back unchanged (no cipher). The other functions this login's SQL uses
-- (nvl, trim, upper, substr, ||) are MariaDB's own in sql_mode=ORACLE.
SET sql_mode=ORACLE;

DELIMITER $$
CREATE OR REPLACE FUNCTION fn_decrypt(p_text IN VARCHAR2, p_key IN VARCHAR2) RETURN VARCHAR2 DETERMINISTIC
AS
BEGIN
    RETURN p_text;
END;
$$
DELIMITER ;
