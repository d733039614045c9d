-- Station and worker sign-in: stations by their GUID, workers by login, MD5 hex of the
-- password and privilege, each sign-in kept in the activity logs (db/03_logs.sql).

-- Records a new station, or gives the stnID of the station that already has this GUID.
CREATE FUNCTION dbo."ZavediNovuStanicu"("stationGUID" uuid, "computerName" varchar, "nazivStanice" varchar,
    "sttpID" tinyint, OUT "stnID" smallint)
LANGUAGE plpgsql AS $$
BEGIN
    SELECT s."stnID" INTO "stnID" FROM dbo."Stanice" s WHERE s."stationGUID" = "ZavediNovuStanicu"."stationGUID";
    IF "stnID" IS NULL THEN
        INSERT INTO dbo."Stanice" ("nazivStanice", "sttpID", "computerName", "stationGUID")
        VALUES ("ZavediNovuStanicu"."nazivStanice", "ZavediNovuStanicu"."sttpID", "ZavediNovuStanicu"."computerName",
                "ZavediNovuStanicu"."stationGUID")
        RETURNING "Stanice"."stnID" INTO "stnID";
    END IF;
END;
$$;

-- Signs a station of this GUID and type in: its data and a new station activity log.
-- All outputs stay NULL for an unknown station.
CREATE FUNCTION dbo."AuthStanicu"("stationGUID" uuid, "sttpID" tinyint, OUT "stnID" smallint,
    OUT "computerName" varchar, OUT "nazivStanice" varchar, OUT "stnACTlogID" integer)
LANGUAGE plpgsql AS $$
BEGIN
    SELECT s."stnID", s."computerName", s."nazivStanice" INTO "stnID", "computerName", "nazivStanice"
    FROM dbo."Stanice" s
    WHERE s."stationGUID" = "AuthStanicu"."stationGUID" AND s."sttpID" = "AuthStanicu"."sttpID";
    IF "stnID" IS NOT NULL THEN
        INSERT INTO dbo."DnevnikAktivnostiStanica" ("stnID") VALUES ("stnID")
        RETURNING "DnevnikAktivnostiStanica"."stnACTlogID" INTO "stnACTlogID";
    END IF;
END;
$$;

CREATE FUNCTION dbo."StationNameChange"("stnID" smallint, "computerName" varchar, "nazivStanice" varchar)
RETURNS void LANGUAGE sql AS $$
    UPDATE dbo."Stanice" SET "computerName" = $2, "nazivStanice" = $3 WHERE "stnID" = $1;
$$;

-- Closes the station's open activity log with the workers and modules still open under it;
-- logoutOK is false when that log is not open.
CREATE FUNCTION dbo."DeauthStanicu"("stnID" smallint, "stnACTlogID" integer, OUT "logoutOK" boolean)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE dbo."DnevnikAktivnostiStanica" d SET "vremeOdjave" = localtimestamp
    WHERE d."stnACTlogID" = "DeauthStanicu"."stnACTlogID" AND d."stnID" = "DeauthStanicu"."stnID" AND d."vremeOdjave" IS NULL;
    "logoutOK" := FOUND;
    UPDATE dbo."DnevnikPrijavaModula" m SET "vremeOdjave" = localtimestamp
    FROM dbo."DnevnikPrijavaStanica" k
    WHERE m."stkLogID" = k."stkLogID" AND k."stnACTlogID" = "DeauthStanicu"."stnACTlogID" AND m."vremeOdjave" IS NULL;
    UPDATE dbo."DnevnikPrijavaStanica" k SET "vremeOdjave" = localtimestamp
    WHERE k."stnACTlogID" = "DeauthStanicu"."stnACTlogID" AND k."vremeOdjave" IS NULL;
END;
$$;

-- Checks login, password hash and privilege (the worker's privilege must reach the one asked
-- for). On a signed-in station the worker's open log there is given, or a new one is opened.
-- All outputs stay NULL when the check fails.
CREATE FUNCTION dbo."AuthUser"("login" varchar, "phash" varchar, "privID" tinyint, "stnACTlogID" integer,
    OUT "uID" smallint, OUT "ime" varchar, OUT "stkLogID" integer)
LANGUAGE plpgsql AS $$
BEGIN
    SELECT k."uID", k."ime" INTO "uID", "ime" FROM dbo."Korisnici" k
    WHERE k."login" = "AuthUser"."login" AND upper(k."phash") = upper("AuthUser"."phash")
      AND k."privID"::integer >= "AuthUser"."privID"::integer;
    IF "uID" IS NULL OR "AuthUser"."stnACTlogID" IS NULL THEN
        RETURN;
    END IF;
    SELECT k."stkLogID" INTO "stkLogID" FROM dbo."DnevnikPrijavaStanica" k
    WHERE k."stnACTlogID" = "AuthUser"."stnACTlogID" AND k."uID" = "AuthUser"."uID" AND k."vremeOdjave" IS NULL;
    IF "stkLogID" IS NULL THEN
        INSERT INTO dbo."DnevnikPrijavaStanica" ("stnACTlogID", "uID", "privID")
        VALUES ("AuthUser"."stnACTlogID", "AuthUser"."uID", "AuthUser"."privID")
        RETURNING "DnevnikPrijavaStanica"."stkLogID" INTO "stkLogID";
    END IF;
END;
$$;

-- Closes the worker's open log on the station, with the modules still open under it.
CREATE FUNCTION dbo."DeauthUser"("uID" smallint, "stkLogID" integer, "stnACTlogID" integer, OUT "logoutOK" boolean)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE dbo."DnevnikPrijavaStanica" k SET "vremeOdjave" = localtimestamp
    WHERE k."stkLogID" = "DeauthUser"."stkLogID" AND k."uID" = "DeauthUser"."uID"
      AND k."stnACTlogID" = "DeauthUser"."stnACTlogID" AND k."vremeOdjave" IS NULL;
    "logoutOK" := FOUND;
    UPDATE dbo."DnevnikPrijavaModula" m SET "vremeOdjave" = localtimestamp
    WHERE m."stkLogID" = "DeauthUser"."stkLogID" AND m."vremeOdjave" IS NULL;
END;
$$;

-- Opens a module under an open worker log; stmodLogID stays NULL otherwise.
CREATE FUNCTION dbo."AuthModul"("stkLogID" integer, "logApModID" smallint, OUT "stmodLogID" integer)
LANGUAGE plpgsql AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM dbo."DnevnikPrijavaStanica" k
               WHERE k."stkLogID" = "AuthModul"."stkLogID" AND k."vremeOdjave" IS NULL) THEN
        INSERT INTO dbo."DnevnikPrijavaModula" ("stkLogID", "logApModID")
        VALUES ("AuthModul"."stkLogID", "AuthModul"."logApModID")
        RETURNING "DnevnikPrijavaModula"."stmodLogID" INTO "stmodLogID";
    END IF;
END;
$$;

CREATE FUNCTION dbo."DeauthModul"("stmodLogID" integer, "stkLogID" integer, "logApModID" smallint, OUT "logoutOK" boolean)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE dbo."DnevnikPrijavaModula" m SET "vremeOdjave" = localtimestamp
    WHERE m."stmodLogID" = "DeauthModul"."stmodLogID" AND m."stkLogID" = "DeauthModul"."stkLogID"
      AND m."logApModID" = "DeauthModul"."logApModID" AND m."vremeOdjave" IS NULL;
    "logoutOK" := FOUND;
END;
$$;
