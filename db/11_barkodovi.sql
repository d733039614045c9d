-- Barcode look-ups of the cross references (ActiveCrossReference): one barcode with its article and
-- unit (all NULL when unknown), and every barcode of an article.
CREATE FUNCTION dbo."MSW_P_FindBarcode"("barkod" varchar, OUT "barkodID" integer, OUT "artID" integer, OUT "jmID" smallint)
LANGUAGE sql STABLE AS $$
    SELECT b."barkodID", b."artID", b."jmID" FROM dbo."BarKodovi" b
    WHERE b."barkod" = "MSW_P_FindBarcode"."barkod" ORDER BY b."barkodID" LIMIT 1;
$$;

CREATE FUNCTION dbo."MSW_P_FindBarcodesByArtID"("artID" integer)
RETURNS SETOF dbo."BarKodovi" LANGUAGE sql STABLE AS $$
    SELECT b.* FROM dbo."BarKodovi" b WHERE b."artID" = "MSW_P_FindBarcodesByArtID"."artID" ORDER BY b."barkodID";
$$;
