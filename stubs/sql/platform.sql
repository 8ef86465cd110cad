-- Stand-in for the Welririx platform: the default database WELRIRIX with the Oracle names that
-- MariaDB lacks, the data dictionary, the asset-type table and the address map.
CREATE DATABASE IF NOT EXISTS WELRIRIX;
USE WELRIRIX;
SET sql_mode = '';

DROP FUNCTION IF EXISTS to_date;
CREATE FUNCTION to_date(s VARCHAR(64), fmt VARCHAR(64)) RETURNS DATETIME DETERMINISTIC
  RETURN STR_TO_DATE(s, '%d/%m/%Y');

DROP FUNCTION IF EXISTS TO_NCHAR;
CREATE FUNCTION TO_NCHAR(s TEXT) RETURNS TEXT CHARSET utf8mb4 DETERMINISTIC
  RETURN CONVERT(s USING utf8mb4);

CREATE OR REPLACE VIEW ALL_TAB_COLUMNS AS
  SELECT UPPER(TABLE_SCHEMA) AS OWNER, UPPER(TABLE_NAME) AS TABLE_NAME,
         UPPER(COLUMN_NAME) AS COLUMN_NAME, UPPER(DATA_TYPE) AS DATA_TYPE
  FROM information_schema.COLUMNS;

-- Tables by product family and CommonID. The component class is CLASSNAME, else the moniker.
-- FILTER is a condition the SQL generator adds wherever the table is used (e.g. leaving out a
-- placeholder row), written with the table's name as its alias.
CREATE OR REPLACE TABLE DD_TABLES (
  PRODUCTFAMILY VARCHAR(60) NOT NULL, COMMONID VARCHAR(60) NOT NULL, NAME VARCHAR(60) NOT NULL,
  OWNER VARCHAR(60), MONIKER VARCHAR(128), CLASSNAME VARCHAR(128), FILTER VARCHAR(200));

-- Column CommonIDs that differ from the physical name (TABLECOMMONID '*': any table that has
-- NAME), the ID columns that LoadByID matches, and foreign keys (FKEY: the moniker less
-- "Welririx.").
CREATE OR REPLACE TABLE DD_COLUMNS (
  PRODUCTFAMILY VARCHAR(60) NOT NULL, TABLECOMMONID VARCHAR(60) NOT NULL, COMMONID VARCHAR(60) NOT NULL,
  NAME VARCHAR(60) NOT NULL, ISID CHAR(1) DEFAULT 'N', FKEY VARCHAR(128), FKEYCOLNAME VARCHAR(60));

INSERT INTO DD_COLUMNS (PRODUCTFAMILY, TABLECOMMONID, COMMONID, NAME) VALUES
  ('*', '*', 'AssetKey', 'COMPKEY'), ('*', '*', 'AssetType', 'COMPTYPE'),
  ('*', '*', 'ID', 'UNITID'), ('*', '*', 'ID2', 'UNITID2'),
  ('*', '*', 'ParallelLineNumber', 'PARLINENO'), ('*', '*', 'ExpireDate', 'EXPDATE'),
  ('*', '*', 'ExpireDateTime', 'EXPDATE'), ('*', '*', 'UnitIDType', 'UNITTYPE1'),
  ('*', '*', 'UnitID2Type', 'UNITTYPE2'), ('*', '*', 'UnitIDAsset', 'UNITKEY1'),
  ('*', '*', 'UnitID2Asset', 'UNITKEY2'), ('*', '*', 'ServiceStatus', 'SERVSTAT');

-- Asset types: class 1 point, 2 line with two end assets, 3 segment.
CREATE OR REPLACE TABLE ASSETTYPES (
  COMPTYPE INT PRIMARY KEY, ASSETCLASS INT NOT NULL, TABLENAME VARCHAR(60) NOT NULL, MONIKER VARCHAR(128) NOT NULL);

-- The address map. REQUIREDFOR lists the address types (A, R, I) that need the field; coordinates
-- come last.
CREATE OR REPLACE TABLE ADDRESSMAP (
  CULTURE VARCHAR(10) NOT NULL, SEQ INT NOT NULL, GISFIELD VARCHAR(60) NOT NULL,
  PRIMARYFIELDTYPE VARCHAR(40) NOT NULL, ISCODE CHAR(1) DEFAULT 'N', REQUIREDFOR VARCHAR(3) DEFAULT '',
  WELRIRIXCOMMONID VARCHAR(60) NOT NULL, WELRIRIXDBCOLUMN VARCHAR(60) NOT NULL, MIRRORCOLUMN VARCHAR(60) NOT NULL);
