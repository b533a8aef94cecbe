-- The Oracle user's schema for the ODP.NET job, in Oracle's syntax as MariaDB runs it.
SET sql_mode=ORACLE;
CREATE TABLE IF NOT EXISTS Person (PersonId NUMBER, PersonName VARCHAR2(100));
DELIMITER /
CREATE OR REPLACE PROCEDURE sp_InsertByODPNET(PersonId IN NUMBER, PersonName IN VARCHAR2) AS
BEGIN
	INSERT INTO Person VALUES (PersonId, PersonName);
END;
/
