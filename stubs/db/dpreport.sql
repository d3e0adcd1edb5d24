-- Stand-ins for Oracle built-ins that MariaDB 10.11 lacks and the DP report SQL uses.
SET sql_mode=ORACLE;
DELIMITER $$
CREATE OR REPLACE FUNCTION to_number(p_text VARCHAR2) RETURN NUMBER AS
BEGIN
  RETURN CAST(p_text AS DECIMAL(38,10));
END $$
DELIMITER ;
