-- Document exchange with the ERP (NAV): receipts, orders and master data brought in under the
-- ERP's field names; the vNAV_* views of 02_views.sql read them back.

-- Receipts. The signal row (PrijemiSignalling) exists already; the header takes its prID.
CREATE FUNCTION dbo."PrijemHeder_INSERT"("prID" integer DEFAULT NULL, "Buy_from_Vendor_Name" varchar DEFAULT NULL,
    "Buy_from_Vendor_No_" varchar DEFAULT NULL, "Vendor_Shipment_No_" varchar DEFAULT NULL,
    "Posting_Date" timestamp DEFAULT NULL, "Vendor_Posting_Group" varchar DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO dbo."PrijemiIsporukeDob" ("brojIsporukeDob")
    SELECT $4 WHERE $4 IS NOT NULL AND NOT EXISTS (SELECT 1 FROM dbo."PrijemiIsporukeDob" WHERE "brojIsporukeDob" = $4);
    INSERT INTO dbo."PrijemiHederi" ("prID", "imeDobavljaca", "brojDobavljaca", "brojIsporukeDob", "datumknj", "grupaknj", "priDobID")
    VALUES ($1, $2, $3, $4, $5, $6, (SELECT min("priDobID") FROM dbo."PrijemiIsporukeDob" WHERE "brojIsporukeDob" = $4));
$$;

CREATE FUNCTION dbo."PrijemHeder_UPDATE"("prID" integer DEFAULT NULL, "Buy_from_Vendor_Name" varchar DEFAULT NULL,
    "Buy_from_Vendor_No_" varchar DEFAULT NULL, "Vendor_Shipment_No_" varchar DEFAULT NULL,
    "Posting_Date" timestamp DEFAULT NULL, "Vendor_Posting_Group" varchar DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO dbo."PrijemiIsporukeDob" ("brojIsporukeDob")
    SELECT $4 WHERE $4 IS NOT NULL AND NOT EXISTS (SELECT 1 FROM dbo."PrijemiIsporukeDob" WHERE "brojIsporukeDob" = $4);
    UPDATE dbo."PrijemiHederi"
    SET "imeDobavljaca" = $2, "brojDobavljaca" = $3, "brojIsporukeDob" = $4, "datumknj" = $5, "grupaknj" = $6,
        "priDobID" = (SELECT min("priDobID") FROM dbo."PrijemiIsporukeDob" WHERE "brojIsporukeDob" = $4)
    WHERE "prID" = $1;
$$;

CREATE FUNCTION dbo."PrijemHeder_DELETE"("prID" integer DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM dbo."PrijemiHederi" WHERE "prID" = $1;
$$;

CREATE FUNCTION dbo."PrijemHeder_SELECT"("prID" integer DEFAULT NULL)
RETURNS SETOF dbo."vNAV_PrijemHederi" LANGUAGE sql AS $$
    SELECT * FROM dbo."vNAV_PrijemHederi" WHERE "prID" = $1;
$$;

-- A receipt line: article by its item number (an unknown one is refused), unit by its code.
CREATE FUNCTION dbo."PrijemLinija_INSERT"("prID" integer DEFAULT NULL, "Line_No_" integer DEFAULT NULL,
    "No_" varchar DEFAULT NULL, "Qty_to_Receive" numeric DEFAULT NULL, "Unit_of_Measure_Code" varchar DEFAULT NULL,
    OUT "praID" integer, OUT "artID" integer, OUT "jmID" smallint)
LANGUAGE plpgsql AS $$
BEGIN
    SELECT a."artID" INTO "artID" FROM dbo."Artikli" a WHERE a."artikal" = "No_";
    IF "artID" IS NULL THEN
        RAISE EXCEPTION 'Artikal % ne postoji.', "No_";
    END IF;
    SELECT j."jmID" INTO "jmID" FROM dbo."JediniceMere" j WHERE j."sifraJM" = "Unit_of_Measure_Code";
    INSERT INTO dbo."PrijemiRazmena" AS r ("prID", "brReda", "artID", "jmID", "potrebno")
    VALUES ("prID", "Line_No_", "artID", "jmID", "Qty_to_Receive")
    RETURNING r."praID" INTO "praID";
END;
$$;

CREATE FUNCTION dbo."PrijemLinija_DELETE"("praID" integer DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM dbo."PrijemiRazmena" WHERE "praID" = $1;
$$;

-- Orders: the signal row (status 1, new) gives the order its pID; START makes it active (2)
-- from now, FINISHED closes it (4).
CREATE FUNCTION dbo."PorudzbinaSignal_INSERT"("brojPorudzbine" varchar DEFAULT NULL, OUT "pID" integer)
LANGUAGE sql AS $$
    INSERT INTO dbo."PorudzbineSignalling" ("brojPorudzbine") VALUES ($1) RETURNING "pID";
$$;

CREATE FUNCTION dbo."PorudzbinaSignal_START"("pID" integer DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE dbo."PorudzbineSignalling" SET "stID" = 2, "tzapoceto" = localtimestamp WHERE "pID" = $1;
$$;

CREATE FUNCTION dbo."PorudzbinaSignal_FINISHED"("pID" integer DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE dbo."PorudzbineSignalling" SET "stID" = 4 WHERE "pID" = $1;
$$;

CREATE FUNCTION dbo."PorudzbinaSignal_DELETE"("pID" integer DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM dbo."PorudzbineSignalling" WHERE "pID" = $1;
$$;

CREATE FUNCTION dbo."PorudzbinaHeder_INSERT"("pID" integer DEFAULT NULL, "Sell_to_Name" varchar DEFAULT NULL,
    "Sell_to_Customer_No_" varchar DEFAULT NULL, "Ship_to_Name" varchar DEFAULT NULL, "Ship_to_Name_2" varchar DEFAULT NULL,
    "Ship_to_Address" varchar DEFAULT NULL, "Ship_to_Address_2" varchar DEFAULT NULL, "Ship_to_City" varchar DEFAULT NULL,
    "Ship_to_Post_Code" varchar DEFAULT NULL, "Posting_Date" timestamp DEFAULT NULL,
    "Customer_Posting_Group" varchar DEFAULT NULL, "T_Delivery_Period" timestamp DEFAULT NULL,
    "Language_Code" varchar DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO dbo."PorudzbineHederi" ("pID", "imeKupca", "brojKupca", "imeIsporuke", "imeIsporuke2", "adresaIsporuke",
        "adresaIsporuke2", "gradIsporuke", "postBrIsporuke", "datumknj", "grupaknj", "rokIsporuke", "jezik")
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13);
$$;

CREATE FUNCTION dbo."PorudzbinaHeder_UPDATE"("pID" integer DEFAULT NULL, "Sell_to_Name" varchar DEFAULT NULL,
    "Sell_to_Customer_No_" varchar DEFAULT NULL, "Ship_to_Name" varchar DEFAULT NULL, "Ship_to_Name_2" varchar DEFAULT NULL,
    "Ship_to_Address" varchar DEFAULT NULL, "Ship_to_Address_2" varchar DEFAULT NULL, "Ship_to_City" varchar DEFAULT NULL,
    "Ship_to_Post_Code" varchar DEFAULT NULL, "Posting_Date" timestamp DEFAULT NULL,
    "Customer_Posting_Group" varchar DEFAULT NULL, "T_Delivery_Period" timestamp DEFAULT NULL,
    "Language_Code" varchar DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE dbo."PorudzbineHederi"
    SET "imeKupca" = $2, "brojKupca" = $3, "imeIsporuke" = $4, "imeIsporuke2" = $5, "adresaIsporuke" = $6,
        "adresaIsporuke2" = $7, "gradIsporuke" = $8, "postBrIsporuke" = $9, "datumknj" = $10, "grupaknj" = $11,
        "rokIsporuke" = $12, "jezik" = $13
    WHERE "pID" = $1;
$$;

CREATE FUNCTION dbo."PorudzbinaHeder_DELETE"("pID" integer DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM dbo."PorudzbineHederi" WHERE "pID" = $1;
$$;

CREATE FUNCTION dbo."PorudzbinaHeder_SELECT"("pID" integer DEFAULT NULL)
RETURNS SETOF dbo."vNAV_PorudzbineHederi" LANGUAGE sql AS $$
    SELECT * FROM dbo."vNAV_PorudzbineHederi" WHERE "pID" = $1;
$$;

-- An order line: as a receipt line.
CREATE FUNCTION dbo."PorudzbinaLinija_INSERT"("pID" integer DEFAULT NULL, "Line_No_" integer DEFAULT NULL,
    "No_" varchar DEFAULT NULL, "Qty_to_Ship" numeric DEFAULT NULL, "Unit_of_Measure_Code" varchar DEFAULT NULL,
    OUT "paID" integer, OUT "artID" integer, OUT "jmID" smallint)
LANGUAGE plpgsql AS $$
BEGIN
    SELECT a."artID" INTO "artID" FROM dbo."Artikli" a WHERE a."artikal" = "No_";
    IF "artID" IS NULL THEN
        RAISE EXCEPTION 'Artikal % ne postoji.', "No_";
    END IF;
    SELECT j."jmID" INTO "jmID" FROM dbo."JediniceMere" j WHERE j."sifraJM" = "Unit_of_Measure_Code";
    INSERT INTO dbo."PorudzbineRazmena" AS r ("pID", "brReda", "artID", "jmID", "trazeno")
    VALUES ("pID", "Line_No_", "artID", "jmID", "Qty_to_Ship")
    RETURNING r."paID" INTO "paID";
END;
$$;

CREATE FUNCTION dbo."PorudzbinaLinija_DELETE"("paID" integer DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM dbo."PorudzbineRazmena" WHERE "paID" = $1;
$$;

-- The quantity picked on an order line (empty while the line has no picking task).
CREATE FUNCTION dbo."PribaviPikiraneKolicine"("paID" integer DEFAULT NULL, OUT "qty" numeric(18,3))
LANGUAGE sql AS $$
    SELECT (SELECT z."pikirano" FROM dbo."PorudzbineZadaciLinije" z WHERE z."paID" = $1);
$$;

-- Master data. Barcodes: an item's cross reference in a unit, changed by its old number.
CREATE FUNCTION dbo."pNAV_mp_CrossReference_INSERT"("Item_No" varchar DEFAULT NULL, "Unit_of_Measure" varchar DEFAULT NULL,
    "Cross_Reference_No_" varchar DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO dbo."BarKodovi" ("artID", "barkod", "jmID")
    VALUES ((SELECT "artID" FROM dbo."Artikli" WHERE "artikal" = $1), $3,
            (SELECT "jmID" FROM dbo."JediniceMere" WHERE "sifraJM" = $2));
$$;

CREATE FUNCTION dbo."pNAV_mp_CrossReference_UPDATE"("Item_No" varchar DEFAULT NULL, "Unit_of_Measure" varchar DEFAULT NULL,
    "OLD_Cross_Reference_No_" varchar DEFAULT NULL, "Cross_Reference_No_" varchar DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE dbo."BarKodovi" b SET "barkod" = $4, "jmID" = j."jmID"
    FROM dbo."Artikli" a, dbo."JediniceMere" j
    WHERE a."artikal" = $1 AND j."sifraJM" = $2 AND b."artID" = a."artID" AND b."barkod" = $3;
$$;

-- An item's (base) unit of measure.
CREATE FUNCTION dbo."pNAV_mp_UnitOfMeasure_UPDATE"("Item_No" varchar DEFAULT NULL, "Code" varchar DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE dbo."Artikli" a SET "bjmID" = j."jmID"
    FROM dbo."JediniceMere" j
    WHERE a."artikal" = $1 AND j."sifraJM" = $2;
$$;

-- Makers and vendors: the key comes in, the rest is read from the ERP's own tables (schema nav).
CREATE FUNCTION dbo."pNAV_mp_ManufacturerDescription_INSERT"("Code" varchar DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO dbo."ProizvodjackiPodaci" ("ProizvKod", "ProizvOpis")
    SELECT m."Code", m."Description" FROM nav."ManufacturerDescription" m WHERE m."Code" = $1;
$$;

CREATE FUNCTION dbo."pNAV_mp_ManufacturerDescription_UPDATE"("Code" varchar DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE dbo."ProizvodjackiPodaci" p SET "ProizvOpis" = m."Description"
    FROM nav."ManufacturerDescription" m
    WHERE m."Code" = $1 AND p."ProizvKod" = $1;
$$;

CREATE FUNCTION dbo."pNAV_mp_Vendor_INSERT"("No" varchar DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO dbo."Dobavljaci" ("brojDobavljaca", "nazivDobavljaca")
    SELECT v."No_", v."Name" FROM nav."Vendor" v WHERE v."No_" = $1;
$$;

CREATE FUNCTION dbo."pNAV_mp_Vendor_UPDATE"("No" varchar DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE dbo."Dobavljaci" d SET "nazivDobavljaca" = v."Name"
    FROM nav."Vendor" v
    WHERE v."No_" = $1 AND d."brojDobavljaca" = $1;
$$;
