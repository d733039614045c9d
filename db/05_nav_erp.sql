-- Stand-in for the ERP's (NAV) own tables, holding only what the master-data procedures of
-- db/90_nav.sql read: a maker's description and a vendor's name, by their codes.
CREATE SCHEMA IF NOT EXISTS nav;

CREATE TABLE nav."ManufacturerDescription" (
    "Code"          varchar(20)  NOT NULL PRIMARY KEY,
    "Description"   varchar(250)
);

CREATE TABLE nav."Vendor" (
    "No_"           varchar(20)  NOT NULL PRIMARY KEY,
    "Name"          varchar(100) NOT NULL
);
