-- Stand-in for the CDSL depository database's own logic that the SQL on the CDSL login calls.
-- Nothing is needed: that SQL (GetInitSettings, SingleLoginAccess, CheckAccess "CDSL") names only the tables
-- of db/dpcdsl.sql and functions MariaDB has in sql_mode=ORACLE (nvl, min, max, like ... escape).
SET sql_mode=ORACLE;
