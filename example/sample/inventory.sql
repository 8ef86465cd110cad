-- Sample inventory for the example: the rows that example/sample/qaqc.xml is compared against
-- and that example/sample/sync.xml repairs.
DELETE FROM PROPERTY.PARCEL;
INSERT INTO PROPERTY.PARCEL (PRCLKEY, PRCLID, OWNER) VALUES
  (1001, 'P-100', 'Smith'), (1002, 'P-101', 'Jones'), (1003, 'P-102', 'Brown'), (1004, 'P-103', 'Green');
DELETE FROM PROPERTY.ADDRESS;
INSERT INTO PROPERTY.ADDRESS (ADDRKEY, ADDRTYPE, STNO, STNAME, STSUB, CITY, STATE, ZIP, GPSX, GPSY) VALUES
  (1001, 'A', '10', 'MAIN', 'ST', 'SPRINGFIELD', 'IL', '62701', 39.78, -89.65),
  (1002, 'A', '12', 'MAIN', 'ST', 'SPRINGFIELD', 'IL', '62701', 39.79, -89.66),
  (1003, 'A', '14', 'ELM', 'AVE', 'SPRINGFIELD', 'IL', '62702', 39.80, -89.67);
DELETE FROM GIS.MIRRUNTIME;
-- A hydrant, the first end asset of the main that example/sample/sync.xml creates.
DELETE FROM ASSETMANAGEMENT.COMPPT;
INSERT INTO ASSETMANAGEMENT.COMPPT (COMPKEY, COMPTYPE, UNITID, MATERIAL) VALUES (1101, 3, 'N-1', 'IRON');
