-- Document access and line change logging (db/03_logs.sql): a document activated in a module,
-- then confirmed or suspended, and each change of a line's value made meanwhile.

-- Opens an access of a document (receipt prID, order pID, ...) under an open module log;
-- dokLogID stays NULL otherwise.
CREATE FUNCTION dbo."MSW_P_ZavediPristupDokumentuAktivaciju"("stmodLogID" integer, "dokID" integer,
    OUT "dokLogID" integer)
LANGUAGE plpgsql AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM dbo."DnevnikPrijavaModula" m
               WHERE m."stmodLogID" = "MSW_P_ZavediPristupDokumentuAktivaciju"."stmodLogID" AND m."vremeOdjave" IS NULL) THEN
        INSERT INTO dbo."DnevnikPristupaDokumentima" ("stmodLogID", "dokID")
        VALUES ("MSW_P_ZavediPristupDokumentuAktivaciju"."stmodLogID", "MSW_P_ZavediPristupDokumentuAktivaciju"."dokID")
        RETURNING "DnevnikPristupaDokumentima"."dokLogID" INTO "dokLogID";
    END IF;
END;
$$;

-- Closes an open access as confirmed (potvrdjen true) or suspended (false); logoutOK is false
-- (dokID NULL) when it is not open.
CREATE FUNCTION dbo."ZatvoriPristupDokumentu"("dokLogID" integer, "potvrdjen" boolean, OUT "logoutOK" boolean,
    OUT "dokID" integer)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE dbo."DnevnikPristupaDokumentima" d SET "vremeZavrsetka" = localtimestamp, "potvrdjen" = $2
    WHERE d."dokLogID" = $1 AND d."vremeZavrsetka" IS NULL
    RETURNING d."dokID" INTO "dokID";
    "logoutOK" := FOUND;
END;
$$;

CREATE FUNCTION dbo."MSW_P_ZavediPristupDokumentuPotvrdu"("dokLogID" integer, OUT "logoutOK" boolean, OUT "dokID" integer)
LANGUAGE sql AS $$ SELECT * FROM dbo."ZatvoriPristupDokumentu"($1, true) $$;

CREATE FUNCTION dbo."MSW_P_ZavediPristupDokumentuSuspenziju"("dokLogID" integer, OUT "logoutOK" boolean, OUT "dokID" integer)
LANGUAGE sql AS $$ SELECT * FROM dbo."ZatvoriPristupDokumentu"($1, false) $$;

-- Logs a change of a receipt line's value (new value, change, pallet, note, error type).
CREATE FUNCTION dbo."MSW_P_ZavediPromenuVrednostiLinije"("dokLogID" integer, "tipAktivnosti" smallint, "praID" integer,
    "vrednost" numeric(18,3), "deltavrednost" numeric(18,3), "plID" integer, "napomena" varchar(250),
    "tipGreske" smallint, OUT "redmodLogID" integer)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO dbo."DnevnikModifikacijaLinija" ("dokLogID", "tipAktivnosti", "linID", "vrednost", "deltavrednost",
        "plID", "napomena", "tipGreske")
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8)
    RETURNING "DnevnikModifikacijaLinija"."redmodLogID" INTO "redmodLogID";
END;
$$;
