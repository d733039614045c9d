-- Put-away change polling: maximum versions and row counts of receipts, receipt headers, receipt
-- stations, put-away task lines and stations, and the GetChanged procedures of the first four.

-- The maximum version and row count of each polled table (pollPrijemi covers receipts and headers);
-- the outputs of a table that is not polled stay NULL.
CREATE FUNCTION dbo."MSW_P_S_PriPriSPrilStn_getMaxV"(
    "pollPrijemi" boolean, "pollPrijemiStanice" boolean, "pollLinijePrijema" boolean, "pollStanice" boolean,
    OUT "vPrijemi" bytea, OUT "vPrijemiHederi" bytea, OUT "vPrijemiStanice" bytea, OUT "vLinijePrijema" bytea,
    OUT "vStanice" bytea, OUT "lcPrijemi" integer, OUT "lcPrijemiHederi" integer, OUT "lcPrijemiStanice" integer,
    OUT "lcLinijePrijema" integer, OUT "lcStanice" integer)
LANGUAGE plpgsql AS $$
BEGIN
    IF "pollPrijemi" THEN
        SELECT max(s."version"), count(*)::integer INTO "vPrijemi", "lcPrijemi" FROM dbo."PrijemiSignalling" s;
        SELECT max(h."version"), count(*)::integer INTO "vPrijemiHederi", "lcPrijemiHederi" FROM dbo."PrijemiHederi" h;
    END IF;
    IF "pollPrijemiStanice" THEN
        SELECT max(ps."version"), count(*)::integer INTO "vPrijemiStanice", "lcPrijemiStanice" FROM dbo."PrijemiStanice" ps;
    END IF;
    IF "pollLinijePrijema" THEN
        SELECT max(z."version"), count(*)::integer INTO "vLinijePrijema", "lcLinijePrijema" FROM dbo."PrijemiZadaciLinije" z;
    END IF;
    IF "pollStanice" THEN
        SELECT max(st."version"), count(*)::integer INTO "vStanice", "lcStanice" FROM dbo."Stanice" st;
    END IF;
END;
$$;

-- Receipts changed after @vthreshold (all when it is null) with the supplier delivery number of
-- their header (receipts without one are left out), then the receipt count.
CREATE FUNCTION dbo."MSW_P_S_GetChanged_Prijemi"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    ids refcursor;
    cnt refcursor;
BEGIN
    OPEN ids FOR SELECT s."prID", h."brojIsporukeDob" FROM dbo."PrijemiSignalling" s
        JOIN dbo."PrijemiHederi" h ON h."prID" = s."prID"
        WHERE s."version" > coalesce("vthreshold", '\x'::bytea) AND h."brojIsporukeDob" IS NOT NULL
        ORDER BY s."prID";
    RETURN NEXT ids;
    OPEN cnt FOR SELECT count(*)::integer FROM dbo."PrijemiSignalling";
    RETURN NEXT cnt;
END;
$$;

-- Receipt headers changed after @vthreshold with their supplier delivery number, then the header count.
CREATE FUNCTION dbo."MSW_P_S_GetChanged_PrijemiHederi"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    ids refcursor;
    cnt refcursor;
BEGIN
    OPEN ids FOR SELECT h."prID", h."brojIsporukeDob" FROM dbo."PrijemiHederi" h
        WHERE h."version" > coalesce("vthreshold", '\x'::bytea) AND h."brojIsporukeDob" IS NOT NULL
        ORDER BY h."prID";
    RETURN NEXT ids;
    OPEN cnt FOR SELECT count(*)::integer FROM dbo."PrijemiHederi";
    RETURN NEXT cnt;
END;
$$;

-- Receipt and station pairs changed after @vthreshold, then the pair count.
CREATE FUNCTION dbo."MSW_P_S_GetChanged_PrijemiStanice"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE sql AS $$ SELECT dbo."IzmenjeniRedovi"('PrijemiStanice', '"prID", "stnID"', $1) $$;

-- The receipt lines (praID) whose put-away task lines changed after @vthreshold, then the task
-- line count.
CREATE FUNCTION dbo."MSW_P_S_GetChanged_PrijemiZadaciLinije"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    ids refcursor;
    cnt refcursor;
BEGIN
    OPEN ids FOR SELECT DISTINCT z."praID" FROM dbo."PrijemiZadaciLinije" z
        WHERE z."version" > coalesce("vthreshold", '\x'::bytea) ORDER BY z."praID";
    RETURN NEXT ids;
    OPEN cnt FOR SELECT count(*)::integer FROM dbo."PrijemiZadaciLinije";
    RETURN NEXT cnt;
END;
$$;
