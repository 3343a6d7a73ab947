-- TPAdmin database: the tables and columns that AutoCheckDailyService reads.
CREATE TABLE RetailStore (
    lRetailStoreID INTEGER PRIMARY KEY
);

-- bActive = -1 marks an active row.
CREATE TABLE WebServiceConfig (
    lRetailStoreID INTEGER NOT NULL,
    szWSName VARCHAR(50) NOT NULL,
    szHostName VARCHAR(255),
    bActive INTEGER NOT NULL DEFAULT 0
);
