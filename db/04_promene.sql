-- Change polling shared by the pollers. Every GetChanged procedure returns two result sets: the
-- ids of the rows changed after @vthreshold (all rows when it is null), then the current row count.

-- Those two result sets for one table: its rows whose version is above vthreshold, as the select
-- list kolone gives their ids and in that order, then the table's row count.
CREATE FUNCTION dbo."IzmenjeniRedovi"("tabela" text, "kolone" text, "vthreshold" bytea)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    ids refcursor;
    cnt refcursor;
BEGIN
    OPEN ids FOR EXECUTE format('SELECT %s FROM dbo.%I WHERE "version" > $1 ORDER BY %s', "kolone", "tabela", "kolone")
        USING coalesce("vthreshold", '\x'::bytea);
    RETURN NEXT ids;
    OPEN cnt FOR EXECUTE format('SELECT count(*)::integer FROM dbo.%I', "tabela");
    RETURN NEXT cnt;
END;
$$;

-- Stations, for the count and put-away pollers.
CREATE FUNCTION dbo."MSW_P_S_GetChanged_Stanice"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE sql AS $$ SELECT dbo."IzmenjeniRedovi"('Stanice', '"stnID"::integer', $1) $$;
