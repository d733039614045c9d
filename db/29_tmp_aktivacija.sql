-- Document access: a new entry in DnevnikPristupaDokumentima for a document activated under an
-- open module log; dokLogID stays NULL otherwise.
CREATE FUNCTION dbo."MSW_P_ZavediPristupDokumentuAktivaciju"("stmodLogID" integer, "dokID" integer, OUT "dokLogID" integer)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO dbo."DnevnikPristupaDokumentima" ("stmodLogID", "dokID")
    SELECT m."stmodLogID", "MSW_P_ZavediPristupDokumentuAktivaciju"."dokID"
    FROM dbo."DnevnikPrijavaModula" m
    WHERE m."stmodLogID" = "MSW_P_ZavediPristupDokumentuAktivaciju"."stmodLogID" AND m."vremeOdjave" IS NULL
    RETURNING "DnevnikPristupaDokumentima"."dokLogID" INTO "dokLogID";
END;
$$;
