-- Label declarations of articles: an article has one when it has maker data; its text comes from
-- the article, the maker data, the supplier and the supplier's country.

-- The declaration of one article (no row when it has none); kodJID is returned as asked. Its
-- parameters share names with its columns, so the columns are a row type.
CREATE TYPE dbo."SELVARO_P_GetDeklaracijaByArtID_Result" AS (
    "artID" integer, "artikal" varchar, "opis" varchar, "adrpolice" varchar, "adrpolice2" varchar,
    "ProizvOpis" varchar, "dobavljac" varchar, "drzava" varchar, "kodJID" smallint);

CREATE FUNCTION dbo."SELVARO_P_GetDeklaracijaByArtID"("artID" integer, "kodJID" smallint)
RETURNS SETOF dbo."SELVARO_P_GetDeklaracijaByArtID_Result"
LANGUAGE sql AS $$
    SELECT a."artID", a."artikal", a."opis", a."adrpolice", a."adrpolice2",
           pp."ProizvOpis", d."nazivDobavljaca", dr."nazivDrzave", $2
    FROM dbo."Artikli" a
    JOIN dbo."ProizvodjackiPodaci" pp ON pp."ppodID" = a."ppodID"
    LEFT JOIN dbo."Dobavljaci" d ON d."dobavljacID" = a."dobavljacID"
    LEFT JOIN dbo."Drzave" dr ON dr."drzID" = d."drzID"
    WHERE a."artID" = $1;
$$;

-- The declarations of all articles, one row each, with the article's barcode (of its base unit
-- first), in article code order.
CREATE FUNCTION dbo."SELVARO_P_PribaviDeklZaSveArt"()
RETURNS TABLE("artID" integer, "artikal" varchar, "opis" varchar, "adrpolice" varchar, "adrpolice2" varchar,
              "ProizvOpis" varchar, "nazivDobavljaca" varchar, "nazivDrzave" varchar, "barkod" varchar)
LANGUAGE sql AS $$
    SELECT a."artID", a."artikal", a."opis", a."adrpolice", a."adrpolice2",
           pp."ProizvOpis", d."nazivDobavljaca", dr."nazivDrzave",
           (SELECT b."barkod" FROM dbo."BarKodovi" b
            WHERE b."artID" = a."artID"
            ORDER BY (b."jmID" IS NOT DISTINCT FROM a."bjmID") DESC, b."barkodID"
            LIMIT 1)
    FROM dbo."Artikli" a
    JOIN dbo."ProizvodjackiPodaci" pp ON pp."ppodID" = a."ppodID"
    LEFT JOIN dbo."Dobavljaci" d ON d."dobavljacID" = a."dobavljacID"
    LEFT JOIN dbo."Drzave" dr ON dr."drzID" = d."drzID"
    ORDER BY a."artikal";
$$;

-- Records a declaration printed (or not) for a receipt line: barcode, copies, time and state.
CREATE FUNCTION dbo."SELVARO_P_RegistrujDeklaracijuPrijema"(
    "barkodID" integer DEFAULT NULL, "praID" integer DEFAULT NULL, "kopija" smallint DEFAULT NULL,
    "timestamp" timestamp DEFAULT NULL, "printed" boolean DEFAULT NULL, OUT "dkID" integer)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO dbo."PrijemiDeklaracije" AS x ("barkodID", "praID", "kopija", "timestamp", "printed")
    VALUES ("barkodID", "praID", "kopija", "timestamp", "printed")
    RETURNING x."dkID" INTO "dkID";
END;
$$;
