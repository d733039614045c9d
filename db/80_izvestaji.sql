-- Worker activity reports and live worker state, computed from the activity logs (db/03_logs.sql)
-- and the documents they name: receipts (modules 1, 4), orders (2, 3) and counts (5).

-- The document accesses of a comma-separated list of dokLogIDs, with their module and station.
CREATE FUNCTION dbo."MSW_REP_Pristupi"("dokLogIDs" text)
RETURNS TABLE ("dokLogID" integer, "dokID" integer, "logApModID" smallint, "stnID" smallint)
LANGUAGE sql STABLE AS $$
    SELECT d."dokLogID", d."dokID", m."logApModID", a."stnID"
    FROM dbo."DnevnikPristupaDokumentima" d
    JOIN dbo."DnevnikPrijavaModula" m ON m."stmodLogID" = d."stmodLogID"
    JOIN dbo."DnevnikPrijavaStanica" k ON k."stkLogID" = m."stkLogID"
    JOIN dbo."DnevnikAktivnostiStanica" a ON a."stnACTlogID" = k."stnACTlogID"
    WHERE d."dokLogID" = ANY (string_to_array($1, ',')::integer[]);
$$;

-- Stations of the type signed in now, each with the worker logged in there and the module open.
CREATE FUNCTION dbo."MSW_REP_StaniceStanjeSummary"("sttpID" smallint, "privID" smallint)
RETURNS TABLE ("stnID" smallint, "nazivStanice" varchar(50), "stnACTlogID" integer, "das_version" bytea,
    "stkLogID" integer, "uName" varchar(100), "uID" smallint, "dps_version" bytea,
    "stmodLogID" integer, "logApModID" smallint, "nazivModula" varchar(50), "dpm_version" bytea)
LANGUAGE sql STABLE AS $$
    SELECT s."stnID", s."nazivStanice", a."stnACTlogID", a."version", k."stkLogID", u."ime", k."uID", k."version",
           m."stmodLogID", m."logApModID", t."nazivModula", m."version"
    FROM dbo."Stanice" s
    JOIN LATERAL (SELECT * FROM dbo."DnevnikAktivnostiStanica" a WHERE a."stnID" = s."stnID" AND a."vremeOdjave" IS NULL
                  ORDER BY a."stnACTlogID" DESC LIMIT 1) a ON true
    LEFT JOIN LATERAL (SELECT * FROM dbo."DnevnikPrijavaStanica" k WHERE k."stnACTlogID" = a."stnACTlogID"
                       AND k."vremeOdjave" IS NULL ORDER BY k."stkLogID" DESC LIMIT 1) k ON true
    LEFT JOIN dbo."Korisnici" u ON u."uID" = k."uID"
    LEFT JOIN LATERAL (SELECT * FROM dbo."DnevnikPrijavaModula" m WHERE m."stkLogID" = k."stkLogID"
                       AND m."vremeOdjave" IS NULL ORDER BY m."stmodLogID" DESC LIMIT 1) m ON true
    LEFT JOIN dbo."DnevnikTipoviModula" t ON t."logApModID" = m."logApModID"
    WHERE s."sttpID" = $1
    ORDER BY s."nazivStanice", s."stnID";
$$;

-- The highest versions of the station, worker and module logs: the station list moved when one did.
CREATE FUNCTION dbo."MSW_REP_PromeneListeStanica"()
RETURNS TABLE ("dasV" bytea, "dpsV" bytea, "dpmV" bytea)
LANGUAGE sql STABLE AS $$
    SELECT (SELECT max("version") FROM dbo."DnevnikAktivnostiStanica"),
           (SELECT max("version") FROM dbo."DnevnikPrijavaStanica"),
           (SELECT max("version") FROM dbo."DnevnikPrijavaModula");
$$;

-- The highest version of the module log's open document accesses.
CREATE FUNCTION dbo."MSW_REP_DPD_version_by_stmodlogID"("stmodLogID" integer)
RETURNS SETOF bytea LANGUAGE sql STABLE AS $$
    SELECT max(d."version") FROM dbo."DnevnikPristupaDokumentima" d
    WHERE d."stmodLogID" = $1 AND d."vremeZavrsetka" IS NULL;
$$;

-- The receipts the module log has open (status below maxStID), with their delivery.
CREATE FUNCTION dbo."MSW_REP_DPD_Cekeri_SUM_Prijem"("maxStID" smallint, "stmodLogID" integer)
RETURNS TABLE ("dokLogID" integer, "dokID" integer, "version" bytea, "vreme" timestamp, "stmodLogID" integer,
    "parentID" integer, "brojDokumenta" varchar(50), "brojGrupeDokumenata" varchar(35), "priDobID" integer)
LANGUAGE sql STABLE AS $$
    SELECT d."dokLogID", d."dokID", d."version", d."vremeAktivacije", d."stmodLogID", h."priDobID",
           p."brojPrijema", h."brojIsporukeDob", h."priDobID"
    FROM dbo."DnevnikPristupaDokumentima" d
    JOIN dbo."PrijemiSignalling" p ON p."prID" = d."dokID"
    LEFT JOIN dbo."PrijemiHederi" h ON h."prID" = p."prID"
    WHERE d."stmodLogID" = $2 AND d."vremeZavrsetka" IS NULL AND p."stID" < $1
    ORDER BY p."brojPrijema";
$$;

CREATE FUNCTION dbo."MSW_REP_DPD_Pikeri_SUM_Ulaganje"("maxStID" smallint, "stmodLogID" integer)
RETURNS TABLE ("dokLogID" integer, "dokID" integer, "version" bytea, "vreme" timestamp, "stmodLogID" integer,
    "parentID" integer, "brojDokumenta" varchar(50), "brojGrupeDokumenata" varchar(35), "priDobID" integer)
LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo."MSW_REP_DPD_Cekeri_SUM_Prijem"($1, $2);
$$;

-- The orders the module log has open (status below maxStID).
CREATE FUNCTION dbo."MSW_REP_DPD_Pikeri_SUM_Odvajanje"("maxStID" smallint, "stmodLogID" integer)
RETURNS TABLE ("dokLogID" integer, "dokID" integer, "version" bytea, "vreme" timestamp, "stmodLogID" integer,
    "parentID" integer, "brojDokumenta" varchar(50))
LANGUAGE sql STABLE AS $$
    SELECT d."dokLogID", d."dokID", d."version", d."vremeAktivacije", d."stmodLogID", NULL::integer, p."brojPorudzbine"
    FROM dbo."DnevnikPristupaDokumentima" d
    JOIN dbo."PorudzbineSignalling" p ON p."pID" = d."dokID"
    WHERE d."stmodLogID" = $2 AND d."vremeZavrsetka" IS NULL AND p."stID" < $1
    ORDER BY p."brojPorudzbine";
$$;

CREATE FUNCTION dbo."MSW_REP_DPD_Cekeri_SUM_Izdavanje"("maxStID" smallint, "stmodLogID" integer)
RETURNS TABLE ("dokLogID" integer, "dokID" integer, "version" bytea, "vreme" timestamp, "stmodLogID" integer,
    "parentID" integer, "brojDokumenta" varchar(50))
LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo."MSW_REP_DPD_Pikeri_SUM_Odvajanje"($1, $2);
$$;

-- The counts the module log has open (status below maxStID).
CREATE FUNCTION dbo."MSW_REP_DPD_Pikeri_SUM_Popis"("maxStID" smallint, "stmodLogID" integer)
RETURNS TABLE ("dokLogID" integer, "dokID" integer, "version" bytea, "vreme" timestamp, "stmodLogID" integer,
    "parentID" integer, "brojDokumenta" varchar(50))
LANGUAGE sql STABLE AS $$
    SELECT d."dokLogID", d."dokID", d."version", d."vremeAktivacije", d."stmodLogID", NULL::integer, left(p."naziv", 50)
    FROM dbo."DnevnikPristupaDokumentima" d
    JOIN dbo."Popisi" p ON p."popID" = d."dokID"
    WHERE d."stmodLogID" = $2 AND d."vremeZavrsetka" IS NULL AND p."stID" < $1
    ORDER BY p."naziv";
$$;

-- The highest version of the accesses' line changes, and of the put-away lines of their receipts
-- (module 4) and the lines of their counts (module 5). Every DML summary gives it as its version.
CREATE FUNCTION dbo."MSW_REP_DML_MAXv"("dokLogIDs" text)
RETURNS SETOF bytea LANGUAGE sql STABLE AS $$
    WITH d AS (SELECT * FROM dbo."MSW_REP_Pristupi"($1))
    SELECT greatest(
        (SELECT max(l."version") FROM dbo."DnevnikModifikacijaLinija" l JOIN d ON d."dokLogID" = l."dokLogID"),
        (SELECT max(z."version") FROM dbo."PrijemiZadaciLinije" z JOIN dbo."PrijemiRazmena" r ON r."praID" = z."praID"
         WHERE r."prID" IN (SELECT "dokID" FROM d WHERE "logApModID" = 4)),
        (SELECT max(z."version") FROM dbo."PopisiLinijeZadaci" z
         WHERE z."popID" IN (SELECT "dokID" FROM d WHERE "logApModID" = 5)));
$$;

-- Picking progress of the accesses' orders: first and last line change, picked of asked, lines.
CREATE FUNCTION dbo."MSW_REP_DML_Pikeri_SUM_Odvajanje"("dokLogIDs" text)
RETURNS TABLE ("minvr" timestamp, "maxvr" timestamp, "pikirano" numeric(18,3), "trazeno" numeric(18,3),
    "verzija" bytea, "broj" integer)
LANGUAGE sql STABLE AS $$
    WITH d AS (SELECT * FROM dbo."MSW_REP_Pristupi"($1))
    SELECT l."minvr", l."maxvr", r."pikirano", r."trazeno", (SELECT dbo."MSW_REP_DML_MAXv"($1)), r."broj"
    FROM (SELECT min(l."vreme") AS "minvr", max(l."vreme") AS "maxvr"
          FROM dbo."DnevnikModifikacijaLinija" l JOIN d ON d."dokLogID" = l."dokLogID") l,
         (SELECT sum(r."odvojeno") AS "pikirano", sum(r."trazeno") AS "trazeno", count(*)::integer AS "broj"
          FROM dbo."PorudzbineRazmena" r WHERE r."pID" IN (SELECT "dokID" FROM d)) r;
$$;

CREATE FUNCTION dbo."MSW_REP_DML_Cekeri_SUM_Izdavanje"("dokLogIDs" text)
RETURNS TABLE ("minvr" timestamp, "maxvr" timestamp, "odvojeno" numeric(18,3), "trazeno" numeric(18,3),
    "verzija" bytea, "broj" integer)
LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo."MSW_REP_DML_Pikeri_SUM_Odvajanje"($1);
$$;

-- Receiving at the station: first and last line change, and what it received (refused scans left out).
CREATE FUNCTION dbo."MSW_REP_DML_Cekeri_SUM_Prijem"("dokLogIDs" text, "stnID" smallint)
RETURNS TABLE ("minvreme" timestamp, "maxvreme" timestamp, "primljeno" numeric(18,3), "version" bytea)
LANGUAGE sql STABLE AS $$
    SELECT min(l."vreme"), max(l."vreme"), sum(l."deltavrednost") FILTER (WHERE l."tipGreske" IS NULL),
           (SELECT dbo."MSW_REP_DML_MAXv"($1))
    FROM dbo."DnevnikModifikacijaLinija" l JOIN dbo."MSW_REP_Pristupi"($1) d ON d."dokLogID" = l."dokLogID"
    WHERE d."stnID" = $2;
$$;

-- The accesses' receipts: received and needed, and the most that one station received on them
-- under the accesses open now.
CREATE FUNCTION dbo."MSW_REP_DML_Cekeri_TOTAL_Prijem"("dokLogIDs" text)
RETURNS TABLE ("primljeno" numeric(18,3), "maxpr" numeric(18,3), "potrebno" numeric(18,3))
LANGUAGE sql STABLE AS $$
    WITH p AS (SELECT DISTINCT "dokID" FROM dbo."MSW_REP_Pristupi"($1)),
    s AS (SELECT sum(l."deltavrednost") AS "primljeno"
          FROM dbo."DnevnikPristupaDokumentima" d
          JOIN dbo."DnevnikPrijavaModula" m ON m."stmodLogID" = d."stmodLogID" AND m."logApModID" = 1
          JOIN dbo."DnevnikPrijavaStanica" k ON k."stkLogID" = m."stkLogID"
          JOIN dbo."DnevnikAktivnostiStanica" a ON a."stnACTlogID" = k."stnACTlogID"
          JOIN dbo."DnevnikModifikacijaLinija" l ON l."dokLogID" = d."dokLogID" AND l."tipGreske" IS NULL
          WHERE d."dokID" IN (SELECT "dokID" FROM p) AND d."vremeZavrsetka" IS NULL
          GROUP BY a."stnID")
    SELECT sum(r."primljeno"), (SELECT max("primljeno") FROM s), sum(r."potrebno")
    FROM dbo."PrijemiRazmena" r WHERE r."prID" IN (SELECT "dokID" FROM p);
$$;

-- Put-away at the station on the accesses' receipts: first and last line, quantity, lines.
CREATE FUNCTION dbo."MSW_REP_DML_Pikeri_SUM_Ulaganje"("dokLogIDs" text, "stnID" smallint)
RETURNS TABLE ("minvreme" timestamp, "maxvreme" timestamp, "ulozeno" numeric(18,3), "verzija" bytea, "broj" integer)
LANGUAGE sql STABLE AS $$
    SELECT min(z."vreme"), max(z."vreme"), sum(z."kolicina"), (SELECT dbo."MSW_REP_DML_MAXv"($1)), count(*)::integer
    FROM dbo."PrijemiZadaciLinije" z JOIN dbo."PrijemiRazmena" r ON r."praID" = z."praID"
    WHERE z."stnID" = $2 AND r."prID" IN (SELECT "dokID" FROM dbo."MSW_REP_Pristupi"($1));
$$;

-- Put away on the accesses' receipts in all, and the most one station put away on them.
CREATE FUNCTION dbo."MSW_REP_DML_Pikeri_TOTAL_Prijem"("dokLogIDs" text)
RETURNS TABLE ("ulozeno" numeric(18,3), "maxul" numeric(18,3))
LANGUAGE sql STABLE AS $$
    SELECT sum(s."ulozeno"), max(s."ulozeno")
    FROM (SELECT sum(z."kolicina") AS "ulozeno"
          FROM dbo."PrijemiZadaciLinije" z JOIN dbo."PrijemiRazmena" r ON r."praID" = z."praID"
          WHERE r."prID" IN (SELECT "dokID" FROM dbo."MSW_REP_Pristupi"($1))
          GROUP BY z."stnID") s;
$$;

-- Counting at the station on the accesses' counts: first and last line, quantity, lines.
CREATE FUNCTION dbo."MSW_REP_DML_Pikeri_SUM_Popis"("dokLogIDs" text, "stnID" smallint)
RETURNS TABLE ("minvreme" timestamp, "maxvreme" timestamp, "popisano" numeric(18,3), "verzija" bytea, "broj" integer)
LANGUAGE sql STABLE AS $$
    SELECT min(z."tzapoceto"), max(z."tzapoceto"), sum(z."kolicina"), (SELECT dbo."MSW_REP_DML_MAXv"($1)), count(*)::integer
    FROM dbo."PopisiLinijeZadaci" z
    WHERE z."stnID" = $2 AND z."popID" IN (SELECT "dokID" FROM dbo."MSW_REP_Pristupi"($1));
$$;

-- The most one station counted on the accesses' counts.
CREATE FUNCTION dbo."MSW_REP_DML_Pikeri_TOTAL_Popis"("dokLogIDs" text)
RETURNS TABLE ("maxpopisano" numeric(18,3))
LANGUAGE sql STABLE AS $$
    SELECT max(s."popisano")
    FROM (SELECT sum(z."kolicina") AS "popisano" FROM dbo."PopisiLinijeZadaci" z
          WHERE z."popID" IN (SELECT "dokID" FROM dbo."MSW_REP_Pristupi"($1)) GROUP BY z."stnID") s;
$$;

-- Work per worker, document and module of the given modules, from the line changes made between
-- startDate and endDate: first and last change, quantity and mass booked (refused scans left out).
-- A NULL filter takes all. The line is a receipt line (modules 1, 4), an order line (2, 3) or a
-- count line (5).
CREATE FUNCTION dbo."MSW_REP_SUM_Rada"("uID" smallint, "startDate" timestamp, "endDate" timestamp,
    "logApModID" smallint, "moduli" smallint[])
RETURNS TABLE ("dokID" integer, "logApModID" smallint, "maxversion" bytea, "minvreme" timestamp, "maxvreme" timestamp,
    "uID" smallint, "uName" varchar(100), "dokument" varchar(50), "vrednost" numeric(18,3), "ukupnaMasa" numeric(18,3))
LANGUAGE sql STABLE AS $$
    SELECT d."dokID", m."logApModID", max(l."version"), min(l."vreme"), max(l."vreme"), k."uID", u."ime",
           left(coalesce(pr."brojPrijema", po."brojPorudzbine", pp."naziv"), 50),
           sum(l."deltavrednost") FILTER (WHERE l."tipGreske" IS NULL),
           sum(l."deltavrednost" * art."netoMasa") FILTER (WHERE l."tipGreske" IS NULL)
    FROM dbo."DnevnikModifikacijaLinija" l
    JOIN dbo."DnevnikPristupaDokumentima" d ON d."dokLogID" = l."dokLogID"
    JOIN dbo."DnevnikPrijavaModula" m ON m."stmodLogID" = d."stmodLogID"
    JOIN dbo."DnevnikPrijavaStanica" k ON k."stkLogID" = m."stkLogID"
    JOIN dbo."Korisnici" u ON u."uID" = k."uID"
    LEFT JOIN dbo."PrijemiSignalling" pr ON m."logApModID" IN (1, 4) AND pr."prID" = d."dokID"
    LEFT JOIN dbo."PorudzbineSignalling" po ON m."logApModID" IN (2, 3) AND po."pID" = d."dokID"
    LEFT JOIN dbo."Popisi" pp ON m."logApModID" = 5 AND pp."popID" = d."dokID"
    LEFT JOIN dbo."PrijemiRazmena" ra ON pr."prID" IS NOT NULL AND ra."praID" = l."linID"
    LEFT JOIN dbo."PorudzbineRazmena" pa ON po."pID" IS NOT NULL AND pa."paID" = l."linID"
    LEFT JOIN dbo."PopisiLinijeZadaci" pl ON pp."popID" IS NOT NULL AND pl."popaID" = l."linID"
    LEFT JOIN dbo."Artikli" art ON art."artID" = coalesce(ra."artID", pa."artID", pl."artID")
    WHERE m."logApModID" = ANY ($5) AND m."logApModID" = coalesce($4, m."logApModID")
      AND k."uID" = coalesce($1, k."uID")
      AND l."vreme" >= coalesce($2, l."vreme") AND l."vreme" <= coalesce($3, l."vreme")
    GROUP BY d."dokID", m."logApModID", k."uID", u."ime", pr."brojPrijema", po."brojPorudzbine", pp."naziv"
    ORDER BY min(l."vreme");
$$;

-- Receiving and issuing work.
CREATE FUNCTION dbo."SELVARO_REP_SUM_Cekeri"("uID" smallint, "startDate" timestamp, "endDate" timestamp, "logApModID" smallint)
RETURNS TABLE ("dokID" integer, "logApModID" smallint, "maxversion" bytea, "minvreme" timestamp, "maxvreme" timestamp,
    "uID" smallint, "uName" varchar(100), "dokument" varchar(50), "vrednost" numeric(18,3), "ukupnaMasa" numeric(18,3))
LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo."MSW_REP_SUM_Rada"($1, $2, $3, $4, ARRAY[1, 2]::smallint[]);
$$;

-- Separation, put-away and count work.
CREATE FUNCTION dbo."SELVARO_REP_SUM_Pikeri"("uID" smallint, "startDate" timestamp, "endDate" timestamp, "logApModID" smallint)
RETURNS TABLE ("dokID" integer, "logApModID" smallint, "maxversion" bytea, "minvreme" timestamp, "maxvreme" timestamp,
    "uID" smallint, "uName" varchar(100), "dokument" varchar(50), "vrednost" numeric(18,3), "ukupnaMasa" numeric(18,3))
LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo."MSW_REP_SUM_Rada"($1, $2, $3, $4, ARRAY[3, 4, 5]::smallint[]);
$$;
