-- Change polling of orders, their headers, lines and task lines (task assignment for picking):
-- the baseline of maximum row versions and row counts, then the GetChanged procedures.

-- Maximum version and row count of each polled table; an empty table gives version 0 and count 0.
CREATE FUNCTION dbo."SELVARO_P_S_PorHedLinZad_getMaxV"(
    "pollPorudzbine" boolean DEFAULT false, "pollHederi" boolean DEFAULT false,
    "pollRazmena" boolean DEFAULT false, "pollZadaciLinije" boolean DEFAULT false,
    OUT "vPorudzbine" bytea, OUT "vHederi" bytea, OUT "vRazmena" bytea, OUT "vZadaciLinije" bytea,
    OUT "lcPorudzbine" integer, OUT "lcHederi" integer, OUT "lcRazmena" integer, OUT "lcZadaciLinije" integer)
LANGUAGE plpgsql AS $$
DECLARE
    nula CONSTANT bytea := '\x0000000000000000';
BEGIN
    IF "pollPorudzbine" THEN
        SELECT coalesce(max(t."version"), nula), count(*)::integer INTO "vPorudzbine", "lcPorudzbine"
            FROM dbo."PorudzbineSignalling" t;
    END IF;
    IF "pollHederi" THEN
        SELECT coalesce(max(t."version"), nula), count(*)::integer INTO "vHederi", "lcHederi"
            FROM dbo."PorudzbineHederi" t;
    END IF;
    IF "pollRazmena" THEN
        SELECT coalesce(max(t."version"), nula), count(*)::integer INTO "vRazmena", "lcRazmena"
            FROM dbo."PorudzbineRazmena" t;
    END IF;
    IF "pollZadaciLinije" THEN
        SELECT coalesce(max(t."version"), nula), count(*)::integer INTO "vZadaciLinije", "lcZadaciLinije"
            FROM dbo."PorudzbineZadaciLinije" t;
    END IF;
END;
$$;

-- Each GetChanged procedure returns the ids of the rows changed after @vthreshold (all rows when
-- it is null), then the current row count.
CREATE FUNCTION dbo."SELVARO_P_S_GetChanged_Porudzbine"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    ids refcursor;
    cnt refcursor;
BEGIN
    OPEN ids FOR SELECT t."pID" FROM dbo."PorudzbineSignalling" t
        WHERE t."version" > coalesce("vthreshold", '\x'::bytea) ORDER BY t."pID";
    RETURN NEXT ids;
    OPEN cnt FOR SELECT count(*)::integer FROM dbo."PorudzbineSignalling";
    RETURN NEXT cnt;
END;
$$;

CREATE FUNCTION dbo."SELVARO_P_S_GetChanged_PorudzbineHederi"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    ids refcursor;
    cnt refcursor;
BEGIN
    OPEN ids FOR SELECT t."pID" FROM dbo."PorudzbineHederi" t
        WHERE t."version" > coalesce("vthreshold", '\x'::bytea) ORDER BY t."pID";
    RETURN NEXT ids;
    OPEN cnt FOR SELECT count(*)::integer FROM dbo."PorudzbineHederi";
    RETURN NEXT cnt;
END;
$$;

CREATE FUNCTION dbo."SELVARO_P_S_GetChanged_PorudzbineRazmena"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    ids refcursor;
    cnt refcursor;
BEGIN
    OPEN ids FOR SELECT t."paID" FROM dbo."PorudzbineRazmena" t
        WHERE t."version" > coalesce("vthreshold", '\x'::bytea) ORDER BY t."paID";
    RETURN NEXT ids;
    OPEN cnt FOR SELECT count(*)::integer FROM dbo."PorudzbineRazmena";
    RETURN NEXT cnt;
END;
$$;

CREATE FUNCTION dbo."SELVARO_P_S_GetChanged_PorudzbineZadaci"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    ids refcursor;
    cnt refcursor;
BEGIN
    OPEN ids FOR SELECT t."paID" FROM dbo."PorudzbineZadaciLinije" t
        WHERE t."version" > coalesce("vthreshold", '\x'::bytea) ORDER BY t."paID";
    RETURN NEXT ids;
    OPEN cnt FOR SELECT count(*)::integer FROM dbo."PorudzbineZadaciLinije";
    RETURN NEXT cnt;
END;
$$;
