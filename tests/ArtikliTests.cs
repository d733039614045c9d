/*
 * Exercises article lookup, the database maintenance checks and the barcode cross-reference
 * classes against rows each test writes itself. Each test adds its own units, articles, barcodes
 * and documents through TestDb.Add, reads them back through the class under test, and compares the
 * ids those inserts returned. The receipt and order tests load a barcode cache for only some of
 * the documents and check that barcodes of the documents left out stay outside the cache.
 */
using System;
using System.Linq;
using SolviTec;
using SolviTec.CrossReference;
using SolviTec.SELVAROArtikli;
using SolviTec.Utils;
using Xunit;

namespace MSW.Tests
{
    public class ArtikliTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test method, so every test starts with
        /// TestDb.UsePreferences.
        /// </summary>
        public ArtikliTests() { TestDb.UsePreferences(); }

        /// <summary>
        /// Adds one article whose base unit is jm, plus one barcode row per given string in that
        /// same unit; with no strings the article has no barcodes. Returns the added article so
        /// callers can use its artID.
        /// </summary>
        static Artikli NoviArtikal(JediniceMere jm, params string[] barkodovi)
        {
            var art = TestDb.Add(new Artikli { artikal = TestDb.Unique("A"), opis = "Artikal", bjmID = jm.jmID });
            foreach (string b in barkodovi) TestDb.Add(new BarKodovi { artID = art.artID, barkod = b, jmID = jm.jmID });
            return art;
        }

        [Fact]
        public void LookupArtikalReturnsTheArticleOrNull()
        {
            var jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("K") });
            var art = TestDb.Add(new Artikli { artikal = TestDb.Unique("A"), opis = "Vijak M6", bjmID = jm.jmID, faktorp = 10, adrpolice = "A-01-02", netoMasa = 0.25m });

            // lookupArtikal maps the article row into an ArtikalData; for -1, which names no
            // article, it returns null rather than an empty object.
            ArtikalData d = ArtikalLookup.lookupArtikal(art.artID);
            Assert.Equal(art.artikal, d.artikal);
            Assert.Equal("Vijak M6", d.opis);
            Assert.Equal(jm.jmID, d.bjmID);
            Assert.Equal(10m, d.faktorp);
            Assert.Equal("A-01-02", d.adrpolice);
            Assert.Null(ArtikalLookup.lookupArtikal(-1));
        }

        [Fact]
        public void CheckDatabaseConnectionAndDatabaseList()
        {
            using (var maint = new DataBaseMaint())
            {
                Exception ex;
                // The out parameter carries the failure: it is null after the good connection and
                // set after the one below with only the password changed, which returns false
                // instead of throwing.
                Assert.True(maint.CheckDatabaseConnection(Preferences.dBaddr, Preferences.dBuser, Preferences.dBpass, Preferences.dBname, out ex));
                Assert.Null(ex);
                Assert.False(maint.CheckDatabaseConnection(Preferences.dBaddr, Preferences.dBuser, "pogresna", Preferences.dBname, out ex));
                Assert.NotNull(ex);
                // GetDatabaseList takes no database name; the configured one must be among those
                // it lists.
                Assert.Contains(Preferences.dBname, maint.GetDatabaseList(Preferences.dBaddr, Preferences.dBuser, Preferences.dBpass));
            }
        }

        [Fact]
        public void GetBarcodeRefAndFindBarcodeForArtIDReadTheDatabase()
        {
            var jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("K") });
            string b1 = TestDb.Unique("B"), b2 = TestDb.Unique("B");
            var art = NoviArtikal(jm, b1, b2);
            using (var acr = new PrijemiACR())
            {
                // getBarcodeRef looks the string up in the database; a hit fills artID, jmID and
                // barkod, while an unknown string still returns an object, with gotBarkod false.
                BarcodeCrossRef r = acr.getBarcodeRef(b2);
                Assert.True(r.gotBarkod);
                Assert.Equal(art.artID, r.artID);
                Assert.Equal(jm.jmID, r.jmID);
                Assert.Equal(b2, r.barkod);
                var nepoznat = acr.getBarcodeRef(TestDb.Unique("X"));
                Assert.False(nepoznat.gotBarkod);

                // findBarcodeForArtID returns every barcode of the article; both sides are sorted
                // because the row order is not asserted. For an id with no rows it returns null,
                // not an empty list.
                var svi = acr.findBarcodeForArtID(art.artID);
                Assert.Equal(new[] { b1, b2 }.OrderBy(x => x), svi.Select(x => x.barkod).OrderBy(x => x));
                Assert.All(svi, x => { Assert.Equal(art.artID, x.artID); Assert.Equal(jm.jmID, x.jmID); });
                // The same barcode row must carry the same barkodID in both look-ups.
                Assert.Equal(r.barkodID, svi.Single(x => x.barkod == b2).barkodID);
                Assert.Null(acr.findBarcodeForArtID(-1));
            }
        }

        [Fact]
        public void PrijemiLoadBarcodeCacheHoldsTheBarcodesOfTheReceiptLines()
        {
            var jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("K") });
            // van belongs to a third receipt whose id is never passed to loadBarcodeCache.
            string b1 = TestDb.Unique("B"), b2 = TestDb.Unique("B"), b3 = TestDb.Unique("B"), van = TestDb.Unique("B");
            var a1 = NoviArtikal(jm, b1, b2);
            var a2 = NoviArtikal(jm, b3);
            var a3 = NoviArtikal(jm, van);
            var pr1 = TestDb.Add(new PrijemiSignalling { brojPrijema = TestDb.Unique("P"), stID = 1,
                PrijemiRazmena = { new PrijemiRazmena { brReda = 1, artID = a1.artID, jmID = jm.jmID, potrebno = 5 } } });
            var pr2 = TestDb.Add(new PrijemiSignalling { brojPrijema = TestDb.Unique("P"), stID = 1,
                PrijemiRazmena = { new PrijemiRazmena { brReda = 1, artID = a2.artID, jmID = jm.jmID, potrebno = 1 } } });
            TestDb.Add(new PrijemiSignalling { brojPrijema = TestDb.Unique("P"), stID = 1,
                PrijemiRazmena = { new PrijemiRazmena { brReda = 1, artID = a3.artID, jmID = jm.jmID, potrebno = 1 } } });

            using (var acr = new PrijemiACR())
            {
                // Only pr1 and pr2 are loaded, so the cache takes b1 and b2 of a1 and b3 of a2: 3
                // entries, counted per barcode, not per article.
                acr.loadBarcodeCache(new[] { pr1.prID, pr2.prID });
                Assert.Equal(3, acr.BarkodCache.Count);
                Assert.Equal(a1.artID, acr.getArtikalID(b1));
                Assert.Equal(a1.artID, acr.getArtikalID(b2));
                Assert.Equal(a2.artID, acr.getArtikalID(b3));
                // getArtikalID answers from the cache alone, so van gives null even though its row
                // exists.
                Assert.Null(acr.getArtikalID(van));
                // a barcode outside the cache is still found in the database
                Assert.Equal(a3.artID, acr.getBarcodeRef(van).artID);
            }
        }

        [Fact]
        public void PorudzbineLoadBarcodeCacheHoldsTheBarcodesOfTheOrderLines()
        {
            var jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("K") });
            string b1 = TestDb.Unique("B"), b2 = TestDb.Unique("B"), van = TestDb.Unique("B");
            var a1 = NoviArtikal(jm, b1);
            var a2 = NoviArtikal(jm, b2);
            var a3 = NoviArtikal(jm, van);
            var p1 = TestDb.Add(new PorudzbineSignalling { brojPorudzbine = TestDb.Unique("N"), stID = 1, PorudzbineRazmena = {
                new PorudzbineRazmena { brReda = 1, artID = a1.artID, jmID = jm.jmID, trazeno = 2 },
                new PorudzbineRazmena { brReda = 2, artID = a1.artID, jmID = jm.jmID, trazeno = 3 },
                new PorudzbineRazmena { brReda = 3, artID = a2.artID, jmID = jm.jmID, trazeno = 1 } } });
            TestDb.Add(new PorudzbineSignalling { brojPorudzbine = TestDb.Unique("N"), stID = 1, PorudzbineRazmena = {
                new PorudzbineRazmena { brReda = 1, artID = a3.artID, jmID = jm.jmID, trazeno = 1 } } });

            using (var acr = new PorudzbineACR())
            {
                // Only p1 is loaded. Its three lines name a1 twice and a2 once, yet the count is
                // 2: there is one entry per barcode, so a1's single barcode b1 is held once.
                acr.loadBarcodeCache(new[] { p1.pID });
                Assert.Equal(2, acr.BarkodCache.Count);
                Assert.Equal(a1.artID, acr.getArtikalID(b1));
                Assert.Equal(a2.artID, acr.getArtikalID(b2));
                // van sits on the second order, which is never loaded.
                Assert.Null(acr.getArtikalID(van));
            }
        }
    }
}
