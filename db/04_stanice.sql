-- Change polling of stations, shared by the count and put-away pollers. Like every GetChanged
-- procedure it returns two result sets: the ids of the rows changed after @vthreshold (all rows
-- when it is null), then the current row count.
CREATE FUNCTION dbo."MSW_P_S_GetChanged_Stanice"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    ids refcursor;
    cnt refcursor;
BEGIN
    OPEN ids FOR SELECT s."stnID"::integer FROM dbo."Stanice" s
        WHERE s."version" > coalesce("vthreshold", '\x'::bytea) ORDER BY s."stnID";
    RETURN NEXT ids;
    OPEN cnt FOR SELECT count(*)::integer FROM dbo."Stanice";
    RETURN NEXT cnt;
END;
$$;
