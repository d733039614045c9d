-- Inventory counts: the hand-over of a closed count to the ERP, and the change polling of counts,
-- count stations and count lines (PopisChangePoller).

-- What the ERP takes over from a count: the counted quantity per article and shelf address.
CREATE TABLE dbo."NAV_PopisiPredaja" (
    "popID"         integer       NOT NULL REFERENCES dbo."Popisi" ("popID"),
    "artikal"       varchar(20)   NOT NULL,
    "adrpolice"     varchar(20),
    "kolicina"      numeric(18,3) NOT NULL,
    "predato"       timestamp     NOT NULL DEFAULT localtimestamp
);
CREATE INDEX "IX_NAV_PopisiPredaja_popID" ON dbo."NAV_PopisiPredaja" ("popID");

-- Hands a count over: its counted lines summed per article and address. A count that is not
-- there or was already handed over (stID 5) is refused; the caller sets stID 5 afterwards.
CREATE FUNCTION dbo."MSW_P_S_ZakljuciPopis_NAV"("popID" integer)
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    PERFORM 1 FROM dbo."Popisi" p WHERE p."popID" = "MSW_P_S_ZakljuciPopis_NAV"."popID" AND p."stID" < 5;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Popis (%) ne postoji ili je već predat u NAV.', "MSW_P_S_ZakljuciPopis_NAV"."popID";
    END IF;
    INSERT INTO dbo."NAV_PopisiPredaja" ("popID", "artikal", "adrpolice", "kolicina")
    SELECT l."popID", a."artikal", l."adrpolice", sum(l."kolicina")
    FROM dbo."PopisiLinijeZadaci" l
    JOIN dbo."Artikli" a ON a."artID" = l."artID"
    WHERE l."popID" = "MSW_P_S_ZakljuciPopis_NAV"."popID" AND l."kolicina" IS NOT NULL
    GROUP BY l."popID", a."artikal", l."adrpolice";
END;
$$;

-- The poller's baseline: for each polled set its highest rowversion (eight zero bytes when it is
-- empty) and its row count; counts are counted while active (stID below 4), as the list holds them.
CREATE FUNCTION dbo."MSW_P_S_PopPopsPoplStn_getMaxV"(
    "pollPopisi" boolean DEFAULT false, "pollPopisiStanice" boolean DEFAULT false,
    "pollLinijePopisa" boolean DEFAULT false, "pollStanice" boolean DEFAULT false,
    OUT "vPopisi" bytea, OUT "vPopisiStanice" bytea, OUT "vLinijePopisa" bytea, OUT "vStanice" bytea,
    OUT "lcPopisi" integer, OUT "lcPopisiStanice" integer, OUT "lcLinijePopisa" integer, OUT "lcStanice" integer)
LANGUAGE plpgsql AS $$
DECLARE
    nula CONSTANT bytea := '\x0000000000000000';
BEGIN
    IF "pollPopisi" THEN
        SELECT coalesce(max(p."version"), nula) INTO "vPopisi" FROM dbo."Popisi" p;
        SELECT count(*)::integer INTO "lcPopisi" FROM dbo."Popisi" p WHERE p."stID" < 4;
    END IF;
    IF "pollPopisiStanice" THEN
        SELECT coalesce(max(s."version"), nula), count(*)::integer INTO "vPopisiStanice", "lcPopisiStanice"
        FROM dbo."PopisiStanice" s;
    END IF;
    IF "pollLinijePopisa" THEN
        SELECT coalesce(max(l."version"), nula), count(*)::integer INTO "vLinijePopisa", "lcLinijePopisa"
        FROM dbo."PopisiLinijeZadaci" l;
    END IF;
    IF "pollStanice" THEN
        SELECT coalesce(max(s."version"), nula), count(*)::integer INTO "vStanice", "lcStanice"
        FROM dbo."Stanice" s;
    END IF;
END;
$$;

-- GetChanged procedures: the ids of the rows changed after @vthreshold (all rows when it is
-- null), then the row count that getMaxV gives for the same set.
CREATE FUNCTION dbo."MSW_P_S_GetChanged_Popisi"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
    ids refcursor;
    cnt refcursor;
BEGIN
    OPEN ids FOR SELECT p."popID" FROM dbo."Popisi" p
        WHERE p."version" > coalesce("vthreshold", '\x'::bytea) ORDER BY p."popID";
    RETURN NEXT ids;
    OPEN cnt FOR SELECT count(*)::integer FROM dbo."Popisi" p WHERE p."stID" < 4;
    RETURN NEXT cnt;
END;
$$;

CREATE FUNCTION dbo."MSW_P_S_GetChanged_PopisiStanice"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE sql AS $$ SELECT dbo."IzmenjeniRedovi"('PopisiStanice', '"popID", "stnID"', $1) $$;

CREATE FUNCTION dbo."MSW_P_S_GetChanged_PopisiLinijeZadaci"("vthreshold" bytea DEFAULT NULL)
RETURNS SETOF refcursor LANGUAGE sql AS $$ SELECT dbo."IzmenjeniRedovi"('PopisiLinijeZadaci', '"popaID"', $1) $$;
