-- MSW views (PostgreSQL 15). Computed columns are cast to the type the EF model reads.
SET client_encoding = 'UTF8';

-- Receipt lines with what each still lacks (potrebno - primljeno).
CREATE VIEW dbo."MSW_VW_PrijemiKomplet" AS
SELECT r."praID",
       r."prID",
       s."brojPrijema",
       s."stID",
       h."brojIsporukeDob",
       r."brReda",
       r."artID",
       a."artikal",
       a."opis",
       j."sifraJM",
       r."potrebno",
       r."primljeno",
       (r."potrebno" - r."primljeno")::numeric(18,3) AS "nedostaje"
FROM dbo."PrijemiRazmena" r
JOIN dbo."PrijemiSignalling" s ON s."prID" = r."prID"
LEFT JOIN dbo."PrijemiHederi" h ON h."prID" = r."prID"
JOIN dbo."Artikli" a ON a."artID" = r."artID"
JOIN dbo."JediniceMere" j ON j."jmID" = r."jmID";

-- Handheld stations with the counts (not yet handed over) assigned to them; one row per
-- station and count, one row with an empty count for a station without any.
CREATE VIEW dbo."MSW_VW_Stanice_Popisi" AS
SELECT st."stnID",
       st."nazivStanice",
       ps."popID",
       ps."nepAdrese",
       ps."dodeljen"
FROM dbo."Stanice" st
LEFT JOIN (dbo."PopisiStanice" ps
           JOIN dbo."Popisi" p ON p."popID" = ps."popID" AND p."stID" < 5)
       ON ps."stnID" = st."stnID"
WHERE st."sttpID" = 2;

-- Order lines that have a task, with its station and the article data used for picking slots.
CREATE VIEW dbo."MSW_VW_ZadaciKomplet" AS
SELECT r."paID",
       r."pID",
       z."stnID",
       a."adrpolice",
       r."trazeno",
       a."netoMasa",
       a."faktorp",
       r."brReda",
       r."artID",
       a."artikal",
       a."opis",
       z."zstID",
       z."pikirano"
FROM dbo."PorudzbineRazmena" r
JOIN dbo."Artikli" a ON a."artID" = r."artID"
JOIN dbo."PorudzbineZadaciLinije" z ON z."paID" = r."paID";

-- Order lines with what is still to separate (trazeno - odvojeno) and still to print
-- (odvojeno - odstampano).
CREATE VIEW dbo."SELVARO_VW_PorudzbineKomplet" AS
SELECT r."paID",
       r."pID",
       s."brojPorudzbine",
       s."stID",
       r."brReda",
       r."artID",
       a."artikal",
       a."opis",
       j."sifraJM",
       a."adrpolice",
       r."trazeno",
       r."odvojeno",
       r."odstampano",
       (r."trazeno" - r."odvojeno")::numeric(18,3) AS "nedostaje",
       (r."odvojeno" - r."odstampano")::numeric(18,3) AS "neodstampano"
FROM dbo."PorudzbineRazmena" r
JOIN dbo."PorudzbineSignalling" s ON s."pID" = r."pID"
JOIN dbo."Artikli" a ON a."artID" = r."artID"
JOIN dbo."JediniceMere" j ON j."jmID" = r."jmID";

-- One row per received receipt line with the declaration data of its article and whether and
-- when a declaration was printed for it.
CREATE VIEW dbo."SELVARO_VW_PrijemiDeklaracije" AS
SELECT r."praID",
       r."prID",
       r."artID",
       a."artikal",
       a."opis",
       coalesce(bd."barkod",
                (SELECT b."barkod"
                 FROM dbo."BarKodovi" b
                 WHERE b."artID" = r."artID"
                 ORDER BY (b."jmID" = r."jmID") DESC, b."barkodID"
                 LIMIT 1)) AS "barkod",
       a."adrpolice",
       a."adrpolice2",
       pp."ProizvOpis",
       d."nazivDobavljaca",
       dr."nazivDrzave",
       EXISTS (SELECT 1 FROM dbo."PrijemiDeklaracije" x
               WHERE x."praID" = r."praID" AND x."printed") AS "printed",
       coalesce(dk."timestamp", r."tlastchange") AS "timestamp"
FROM dbo."PrijemiRazmena" r
JOIN dbo."Artikli" a ON a."artID" = r."artID"
LEFT JOIN dbo."ProizvodjackiPodaci" pp ON pp."ppodID" = a."ppodID"
LEFT JOIN dbo."Dobavljaci" d ON d."dobavljacID" = a."dobavljacID"
LEFT JOIN dbo."Drzave" dr ON dr."drzID" = d."drzID"
LEFT JOIN LATERAL (SELECT x."timestamp", x."barkodID"
                   FROM dbo."PrijemiDeklaracije" x
                   WHERE x."praID" = r."praID"
                   ORDER BY x."timestamp" DESC, x."dkID" DESC
                   LIMIT 1) dk ON true
LEFT JOIN dbo."BarKodovi" bd ON bd."barkodID" = dk."barkodID"
WHERE r."primljeno" > 0;

-- Stations with the receipts assigned to them whose put-away is not finished, and the supplier
-- delivery of each receipt; one row with an empty receipt for a station without any.
CREATE VIEW dbo."SELVARO_VW_Stanice_Prijemi" AS
SELECT st."stnID",
       st."nazivStanice",
       st."sttpID",
       ps."prID",
       h."priDobID",
       ps."vreme"
FROM dbo."Stanice" st
LEFT JOIN (dbo."PrijemiStanice" ps
           JOIN dbo."PrijemiSignalling" s ON s."prID" = ps."prID"
                                        AND (s."zstID" IS NULL OR s."zstID" < 4))
       ON ps."stnID" = st."stnID"
LEFT JOIN dbo."PrijemiHederi" h ON h."prID" = ps."prID";

-- Put-away overview: one row per receipt with received and put-away totals.
CREATE VIEW dbo."SELVARO_VW_Ulaganja" AS
SELECT s."prID",
       s."brojPrijema",
       h."brojIsporukeDob",
       h."priDobID",
       s."stID",
       s."zstID",
       count(r."praID")::integer AS "linija",
       coalesce(sum(r."primljeno"), 0)::numeric(18,3) AS "primljeno",
       coalesce(sum(u."ulozeno"), 0)::numeric(18,3) AS "ulozeno",
       (coalesce(sum(r."primljeno"), 0) - coalesce(sum(u."ulozeno"), 0))::numeric(18,3) AS "zaUlaganje"
FROM dbo."PrijemiSignalling" s
LEFT JOIN dbo."PrijemiHederi" h ON h."prID" = s."prID"
LEFT JOIN dbo."PrijemiRazmena" r ON r."prID" = s."prID"
LEFT JOIN (SELECT z."praID", sum(z."kolicina") AS "ulozeno"
           FROM dbo."PrijemiZadaciLinije" z
           GROUP BY z."praID") u ON u."praID" = r."praID"
GROUP BY s."prID", s."brojPrijema", h."brojIsporukeDob", h."priDobID", s."stID", s."zstID";

-- Put-away entries: one row per put-away task line.
CREATE VIEW dbo."SELVARO_VW_Ulaganja_DML" AS
SELECT z."przaID",
       r."prID",
       z."praID",
       r."artID",
       a."artikal",
       a."opis",
       z."stnID",
       st."nazivStanice",
       z."kolicina",
       z."adrpolice",
       z."vreme"
FROM dbo."PrijemiZadaciLinije" z
JOIN dbo."PrijemiRazmena" r ON r."praID" = z."praID"
JOIN dbo."Artikli" a ON a."artID" = r."artID"
LEFT JOIN dbo."Stanice" st ON st."stnID" = z."stnID";

-- Open receipt lines and order lines that still lack quantity, counted per article
-- (T: P = receipts, O = orders).
CREATE VIEW dbo."vNedostajuciArtikli" AS
SELECT a."artikal" AS "art", 'P'::varchar(1) AS "T", count(*)::integer AS "cnt"
FROM dbo."PrijemiRazmena" r
JOIN dbo."PrijemiSignalling" s ON s."prID" = r."prID"
JOIN dbo."Artikli" a ON a."artID" = r."artID"
WHERE s."stID" < 4 AND r."potrebno" > r."primljeno"
GROUP BY a."artikal"
UNION ALL
SELECT a."artikal", 'O'::varchar(1), count(*)::integer
FROM dbo."PorudzbineRazmena" r
JOIN dbo."PorudzbineSignalling" s ON s."pID" = r."pID"
JOIN dbo."Artikli" a ON a."artID" = r."artID"
WHERE s."stID" < 4 AND r."trazeno" > r."odvojeno"
GROUP BY a."artikal";

-- ERP (NAV) exchange: the warehouse's own data read back under the ERP's field names.

CREATE VIEW dbo."vNAV_PrijemHederi" AS
SELECT s."prID",
       s."brojPrijema"     AS "No_",
       h."imeDobavljaca"   AS "Buy_from_Vendor_Name",
       h."brojDobavljaca"  AS "Buy_from_Vendor_No_",
       h."brojIsporukeDob" AS "Vendor_Shipment_No_",
       h."datumknj"        AS "Posting_Date",
       h."grupaknj"        AS "Vendor_Posting_Group"
FROM dbo."PrijemiSignalling" s
JOIN dbo."PrijemiHederi" h ON h."prID" = s."prID";

CREATE VIEW dbo."vNAV_PrijemiStatusi" AS
SELECT s."prID",
       s."brojPrijema"     AS "No_",
       h."imeDobavljaca"   AS "Buy_from_Vendor_Name",
       h."brojDobavljaca"  AS "Buy_from_Vendor_No_",
       h."datumknj"        AS "Posting_Date",
       h."grupaknj"        AS "Vendor_Posting_Group",
       s."tzapoceto"       AS "Time_Started",
       CASE WHEN s."stID" >= 4
            THEN (SELECT max(r."tlastchange") FROM dbo."PrijemiRazmena" r WHERE r."prID" = s."prID")
       END                 AS "Time_Complete",
       s."stID"            AS "Status_ID",
       st."status"
FROM dbo."PrijemiSignalling" s
LEFT JOIN dbo."PrijemiHederi" h ON h."prID" = s."prID"
JOIN dbo."Statusi" st ON st."stID" = s."stID"
WHERE s."tzapoceto" IS NOT NULL;

CREATE VIEW dbo."vNAV_PrijemiLinije" AS
SELECT r."praID",
       r."prID",
       s."brojPrijema"     AS "oNo_",
       r."brReda"          AS "Line_No_",
       a."artikal"         AS "No_",
       j."sifraJM",
       r."potrebno"        AS "Qty__to_Receive",
       r."primljeno"       AS "Received_Qty",
       s."tzapoceto"       AS "Time_Started",
       CASE WHEN r."primljeno" >= r."potrebno" THEN r."tlastchange" END AS "Time_Complete",
       s."stID"            AS "StatusID",
       st."status"
FROM dbo."PrijemiRazmena" r
JOIN dbo."PrijemiSignalling" s ON s."prID" = r."prID"
JOIN dbo."Artikli" a ON a."artID" = r."artID"
JOIN dbo."JediniceMere" j ON j."jmID" = r."jmID"
JOIN dbo."Statusi" st ON st."stID" = s."stID"
WHERE s."tzapoceto" IS NOT NULL;

CREATE VIEW dbo."vNAV_PorudzbineHederi" AS
SELECT s."pID",
       s."brojPorudzbine"  AS "No_",
       h."imeKupca"        AS "Sell_to_Name",
       h."brojKupca"       AS "Sell_to_Customer_No_",
       h."imeIsporuke"     AS "Ship_to_Name",
       h."adresaIsporuke"  AS "Ship_to_Address",
       h."imeIsporuke2"    AS "Ship_to_Name_2",
       h."adresaIsporuke2" AS "Ship_to_Address_2",
       h."gradIsporuke"    AS "Ship_to_City",
       h."postBrIsporuke"  AS "Ship_to_Post_Code",
       h."datumknj"        AS "Posting_Date",
       h."grupaknj"        AS "Customer_Posting_Group",
       h."rokIsporuke"     AS "T_Delivery_Period"
FROM dbo."PorudzbineSignalling" s
JOIN dbo."PorudzbineHederi" h ON h."pID" = s."pID";

CREATE VIEW dbo."vNAV_PorudzbineStatusi" AS
SELECT s."pID",
       s."brojPorudzbine"  AS "No_",
       h."imeKupca"        AS "Sell_to_Name",
       h."brojKupca"       AS "Sell_to_Customer_No_",
       h."imeIsporuke"     AS "Ship_to_Name",
       h."adresaIsporuke"  AS "Ship_to_Address",
       h."imeIsporuke2"    AS "Ship_to_Name_2",
       h."adresaIsporuke2" AS "Ship_to_Address_2",
       h."gradIsporuke"    AS "Ship_to_City",
       h."postBrIsporuke"  AS "Ship_to_Post_Code",
       h."datumknj"        AS "Posting_Date",
       h."grupaknj"        AS "Customer_Posting_Group",
       h."rokIsporuke"     AS "T_Delivery_Period",
       s."tzapoceto"       AS "Time_Started",
       CASE WHEN s."stID" >= 4
            THEN (SELECT max(r."tlastchange") FROM dbo."PorudzbineRazmena" r WHERE r."pID" = s."pID")
       END                 AS "Time_Complete",
       s."stID"            AS "Status_ID",
       st."status"
FROM dbo."PorudzbineSignalling" s
LEFT JOIN dbo."PorudzbineHederi" h ON h."pID" = s."pID"
JOIN dbo."Statusi" st ON st."stID" = s."stID";

CREATE VIEW dbo."vNAV_PorudzbineLinije" AS
SELECT r."paID",
       r."pID",
       s."brojPorudzbine"  AS "oNo_",
       r."brReda"          AS "Line_No_",
       a."artikal"         AS "No_",
       j."sifraJM",
       r."trazeno"         AS "Qty__to_Ship",
       r."odvojeno"        AS "Shipped_Qty",
       s."tzapoceto"       AS "Time_Started",
       CASE WHEN r."odvojeno" >= r."trazeno" THEN r."tlastchange" END AS "Time_Complete",
       s."stID"            AS "StatusID",
       st."status"
FROM dbo."PorudzbineRazmena" r
JOIN dbo."PorudzbineSignalling" s ON s."pID" = r."pID"
JOIN dbo."Artikli" a ON a."artID" = r."artID"
JOIN dbo."JediniceMere" j ON j."jmID" = r."jmID"
JOIN dbo."Statusi" st ON st."stID" = s."stID";
