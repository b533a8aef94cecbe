-- The SQL Server database of the batch, XML and truncate jobs, in MariaDB's dialect.
CREATE DATABASE IF NOT EXISTS NorthWind;
USE NorthWind;
CREATE TABLE IF NOT EXISTS Person (PersonId int, PersonName varchar(100));
DELIMITER //
-- Inserts each Person of GetXml's document: <PersonData><Person><PersonId>..<PersonName>..
CREATE OR REPLACE PROCEDURE sp_InsertByXML(strXML varchar(4000))
BEGIN
	DECLARE i int DEFAULT 1;
	WHILE i <= ExtractValue(strXML, 'count(/PersonData/Person)') DO
		INSERT INTO Person VALUES (ExtractValue(strXML, '/PersonData/Person[$i]/PersonId'),
			ExtractValue(strXML, '/PersonData/Person[$i]/PersonName'));
		SET i = i + 1;
	END WHILE;
END//
