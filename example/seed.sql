-- Sample data for the example: a worker, three articles with barcodes, and one supplier
-- delivery with two open receipts.
INSERT INTO dbo."Korisnici" ("login", "phash", "ime", "privID")
VALUES ('magacioner', '8AA87050051EFE26091A13DBFDF901C6', 'Petar Petrović', 1);

INSERT INTO dbo."JediniceMere" ("sifraJM") VALUES ('KOM'), ('KG');

INSERT INTO dbo."Artikli" ("artikal", "opis", "bjmID", "faktorp", "adrpolice", "netoMasa")
SELECT v.artikal, v.opis, j."jmID", v.faktorp, v.adrpolice, v.masa
FROM (VALUES ('A-1001', 'Šraf M6x40', 'KOM', 10.0, 'R01-02', 0.010),
             ('A-1002', 'Podloška M6', 'KOM', 50.0, 'R01-03', 0.002),
             ('A-2001', 'Cement 25 kg', 'KG', 25.0, 'P04-01', 25.000)) AS v(artikal, opis, jm, faktorp, adrpolice, masa)
JOIN dbo."JediniceMere" j ON j."sifraJM" = v.jm;

INSERT INTO dbo."BarKodovi" ("artID", "barkod", "jmID")
SELECT a."artID", v.barkod, a."bjmID"
FROM (VALUES ('A-1001', '8600123400017'), ('A-1002', '8600123400024'), ('A-2001', '8600123400031')) AS v(artikal, barkod)
JOIN dbo."Artikli" a ON a."artikal" = v.artikal;

INSERT INTO dbo."PrijemiIsporukeDob" ("brojIsporukeDob") VALUES ('ISP-2026-0042');
INSERT INTO dbo."PrijemiSignalling" ("brojPrijema", "stID") VALUES ('PR-0042-1', 1), ('PR-0042-2', 1);
INSERT INTO dbo."PrijemiHederi" ("prID", "imeDobavljaca", "brojDobavljaca", "brojIsporukeDob", "priDobID")
SELECT s."prID", 'Metalprom d.o.o.', 'D-17', 'ISP-2026-0042', d."priDobID"
FROM dbo."PrijemiSignalling" s, dbo."PrijemiIsporukeDob" d
WHERE s."brojPrijema" LIKE 'PR-0042-%' AND d."brojIsporukeDob" = 'ISP-2026-0042';

INSERT INTO dbo."PrijemiRazmena" ("prID", "brReda", "artID", "jmID", "potrebno")
SELECT s."prID", v.red, a."artID", a."bjmID", v.potrebno
FROM (VALUES ('PR-0042-1', 1, 'A-1001', 20.0), ('PR-0042-1', 2, 'A-1002', 100.0),
             ('PR-0042-2', 1, 'A-2001', 50.0)) AS v(broj, red, artikal, potrebno)
JOIN dbo."PrijemiSignalling" s ON s."brojPrijema" = v.broj
JOIN dbo."Artikli" a ON a."artikal" = v.artikal;
