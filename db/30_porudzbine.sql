-- Order picking: the line, basket and document-access logs of a picking station, the unlinking
-- of an order's baskets, and the picked quantities and baskets read back from the put-away side.

-- Logs a change of an order line's value (linID = paID); tipGreske set where it was refused.
CREATE FUNCTION dbo."SELVARO_P_ZavediPromenuVrednostiLinije"("dokLogID" integer, "tipAktivnosti" smallint,
    "paID" integer, "vrednost" numeric(18,3), "deltavrednost" numeric(18,3), "korpaID" smallint,
    "napomena" varchar, "tipGreske" smallint, OUT "redmodLogID" integer)
LANGUAGE sql AS $$
    INSERT INTO dbo."DnevnikModifikacijaLinija" ("dokLogID", "tipAktivnosti", "linID", "vrednost", "deltavrednost",
        "korpaID", "napomena", "tipGreske")
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8)
    RETURNING "redmodLogID";
$$;

-- Logs a change of a basket's quantity under the line change it belongs to.
CREATE FUNCTION dbo."SELVARO_P_ZavediPromenuKorpeKolicine"("redmodLogID" integer, "paID" integer, "korpaID" smallint,
    "tipAktivnosti" smallint, "tipGreske" smallint, "vrednost" numeric(18,3), "deltavrednost" numeric(18,3),
    OUT "korpaLogID" integer)
LANGUAGE sql AS $$
    INSERT INTO dbo."DnevnikKorpi" ("redmodLogID", "paID", "korpaID", "tipAktivnosti", "tipGreske", "vrednost", "deltavrednost")
    VALUES ($1, $2, $3, $4, $5, $6, $7)
    RETURNING "korpaLogID";
$$;

-- Closes an open document access as confirmed / suspended, as for receipts (db/20_prijem.sql).
CREATE FUNCTION dbo."SELVARO_P_ZavediPristupDokumentuPotvrdu"("dokLogID" integer, OUT "logoutOK" boolean, OUT "dokID" integer)
LANGUAGE sql AS $$ SELECT * FROM dbo."ZatvoriPristupDokumentu"($1, true) $$;

CREATE FUNCTION dbo."SELVARO_P_ZavediPristupDokumentuSuspenziju"("dokLogID" integer, OUT "logoutOK" boolean, OUT "dokID" integer)
LANGUAGE sql AS $$ SELECT * FROM dbo."ZatvoriPristupDokumentu"($1, false) $$;

-- Unlinks (removes) every basket of the order's lines.
CREATE FUNCTION dbo."SELVARO_P_RazveziKorpeBypID"("pID" integer, "stmodLogID" integer)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM dbo."PorudzbineZadaciLinijeKorpe" k
    USING dbo."PorudzbineRazmena" r
    WHERE r."paID" = k."paID" AND r."pID" = $1;
$$;

-- Picked quantities of the given orders' task lines changed after minV (all when it is NULL).
CREATE FUNCTION dbo."SELVARO_P_GetPikiraneVrednosti"("minV" bytea DEFAULT NULL, "pIDs" integer[] DEFAULT NULL)
RETURNS TABLE ("paID" integer, "pikirano" numeric(18,3), "verzija" bytea)
LANGUAGE sql AS $$
    SELECT z."paID", z."pikirano", z."version"
    FROM dbo."PorudzbineZadaciLinije" z
    JOIN dbo."PorudzbineRazmena" r ON r."paID" = z."paID"
    WHERE r."pID" = ANY ($2) AND z."version" > coalesce($1, '\x'::bytea)
    ORDER BY z."version";
$$;

-- The lowest rowversion and the number of the baskets of an order line.
CREATE FUNCTION dbo."SELVARO_P_GetKorpeVersionByPaID"("paID" integer, OUT "PKversion" bytea, OUT "PLineCount" integer)
LANGUAGE sql AS $$
    SELECT min(k."version"), count(*)::integer FROM dbo."PorudzbineZadaciLinijeKorpe" k WHERE k."paID" = $1;
$$;

-- The baskets of an order line.
CREATE FUNCTION dbo."SELVARO_P_GetPorudzbineZadatkeLinijeKorpeByPaID"("paID" integer)
RETURNS TABLE ("kpID" smallint, "paID" integer, "stnID" smallint, "inkol" numeric(18,3), "outkol" numeric(18,3),
    "vreme" timestamp, "version" bytea)
LANGUAGE sql AS $$
    SELECT k."kpID", k."paID", k."stnID", k."inkol", k."outkol", k."vreme", k."version"
    FROM dbo."PorudzbineZadaciLinijeKorpe" k WHERE k."paID" = $1 ORDER BY k."kpID";
$$;
