-- Sample rows for a start against Peers (stubs/start.sh): two stores, and for store 9000 the IMS
-- web service and the printer that Peers stands in for.
INSERT INTO RetailStore (lRetailStoreID) VALUES (101);
INSERT INTO RetailStore (lRetailStoreID) VALUES (102);
INSERT INTO WebServiceConfig (lRetailStoreID, szWSName, szHostName, bActive) VALUES (9000, 'IMSWebService', 'http://localhost:8081/ims', -1);
INSERT INTO WebServiceConfig (lRetailStoreID, szWSName, szHostName, bActive) VALUES (9000, 'CartridgeURL', 'http://localhost:8082/consumables', -1);
