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

-- The GetChanged procedures (their two result sets: dbo."IzmenjeniRedovi", db/04_promene.sql).
CREATE FUNCTION dbo."SELVARO_P_S_GetChanged_Porudzbine"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE sql AS $$ SELECT dbo."IzmenjeniRedovi"('PorudzbineSignalling', '"pID"', $1) $$;

CREATE FUNCTION dbo."SELVARO_P_S_GetChanged_PorudzbineHederi"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE sql AS $$ SELECT dbo."IzmenjeniRedovi"('PorudzbineHederi', '"pID"', $1) $$;

CREATE FUNCTION dbo."SELVARO_P_S_GetChanged_PorudzbineRazmena"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE sql AS $$ SELECT dbo."IzmenjeniRedovi"('PorudzbineRazmena', '"paID"', $1) $$;

CREATE FUNCTION dbo."SELVARO_P_S_GetChanged_PorudzbineZadaci"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE sql AS $$ SELECT dbo."IzmenjeniRedovi"('PorudzbineZadaciLinije', '"paID"', $1) $$;
