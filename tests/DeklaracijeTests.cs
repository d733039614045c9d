/*
 * Builds articles with maker data, a supplier and its country, and receipt lines, then checks how
 * AktivneDeklaracijePrijema assembles declarations from them. It checks declarations filtered by
 * time and print state, held in a per-article cache keyed by artID, and gathered as one list of
 * every article. A print registered for a receipt line moves its article from the unprinted lists
 * to the printed ones and writes a row to PrijemiDeklaracije. Cached entries are tied to the
 * kodJID and tipID they were loaded with; a lookup with other values evicts the entry, and the
 * next combined lookup loads and caches the new one. Articles without maker data get no
 * declaration at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolviTec;
using SolviTec.SELVAROArtikli;
using Xunit;
using Vrem = SolviTec.SELVAROArtikli.AktivneDeklaracije.klasifPoVrem;
using Stp = SolviTec.SELVAROArtikli.AktivneDeklaracije.klasifPoStanjuStp;

namespace MSW.Tests
{
    public class DeklaracijeTests
    {
        public DeklaracijeTests() { TestDb.UsePreferences(); }

        /// <summary>
        /// An article with maker data (unless told otherwise), a supplier from a country, and two
        /// barcodes: one of another unit, then one of its base unit.
        /// </summary>
        static Artikli Article(out BarKodovi baseBarcode, bool withMaker = true)
        {
            // There are two units per article: jm is the base unit, and other only carries the
            // first barcode.
            var jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("K") });
            var other = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("P") });
            // Country and supplier are inserted with raw SQL, where OUTPUT inserted returns the
            // new identity that Convert.ToInt32 turns into the id.
            int drzID = Convert.ToInt32(TestDb.Scalar(
                "INSERT INTO Drzave ([nazivDrzave]) OUTPUT inserted.[drzID] VALUES (@p0)", "Srbija"));
            int dobID = Convert.ToInt32(TestDb.Scalar(
                "INSERT INTO Dobavljaci ([nazivDobavljaca], [drzID]) OUTPUT inserted.[dobavljacID] VALUES (@p0, @p1)",
                "Fabrika doo", drzID));
            // Without maker data, ppodID stays null, and such an article appears in neither the
            // lists nor the cache.
            int? ppodID = withMaker ? TestDb.Add(new ProizvodjackiPodaci { ProizvKod = "PK", ProizvOpis = "Za drvo" }).ppodID : (int?)null;
            var art = TestDb.Add(new Artikli { artikal = TestDb.Unique("A"), opis = "Vijak M6", bjmID = jm.jmID,
                                               adrpolice = "A-01", adrpolice2 = "2", dobavljacID = dobID, ppodID = ppodID });
            // The other unit's barcode goes in first. A barkodstr equal to baseBarcode then shows
            // that the base unit's barcode is chosen, not simply the first one added.
            TestDb.Add(new BarKodovi { artID = art.artID, barkod = TestDb.Unique("O"), jmID = other.jmID });
            baseBarcode = TestDb.Add(new BarKodovi { artID = art.artID, barkod = TestDb.Unique("B"), jmID = jm.jmID });
            return art;
        }

        /// <summary>A received line of the article on a new receipt, last changed at the given time.</summary>
        static PrijemiRazmena Receive(Artikli art, DateTime changed)
        {
            var pr = TestDb.Add(new PrijemiSignalling { brojPrijema = TestDb.Unique("PR"), stID = 1 });
            // Each call makes its own receipt, so one article can have lines on several receipts;
            // every line is fully received, 5 of 5.
            return TestDb.Add(new PrijemiRazmena { prID = pr.prID, brReda = 10000, artID = art.artID, jmID = art.bjmID.Value,
                                                   potrebno = 5, primljeno = 5, tlastchange = changed });
        }

        static DeklaracijaData Find(List<DeklaracijaData> list, Artikli art)
        {
            // A null list counts as empty. SingleOrDefault throws if the article is listed twice,
            // so every use also checks that an article appears at most once.
            return (list ?? new List<DeklaracijaData>()).SingleOrDefault(d => d.artID == art.artID);
        }

        [Fact]
        public void KlasifikatorListsReceivedArticlesByPrintStateAndTime()
        {
            BarKodovi bkToday, bkOld;
            var today = Article(out bkToday);
            var old = Article(out bkOld);
            // today is received on two receipts, yet it must show up only once in each list.
            var line = Receive(today, DateTime.Now);
            Receive(today, DateTime.Now);
            Receive(old, DateTime.Now.AddDays(-3));

            using (var dekl = new AktivneDeklaracijePrijema())
            {
                // Only the first of today's two lines is registered as printed, with one copy.
                dekl.registrujDeklaraciju(new DeklaracijaData { praID = line.praID, brojKopija = 1, odstampana = true });

                var sve = dekl.getDeklaracijaByKlasifikator(Vrem.sve, Stp.sve);
                var d = Find(sve, today);
                Assert.NotNull(d);
                Assert.Equal("Vijak M6", d.artikal);
                Assert.Equal(today.artikal, d.artikalno);
                Assert.Equal(bkToday.barkod, d.barkodstr);
                Assert.Equal("A-01", d.brojPolice);
                Assert.Equal("2", d.brojPolice2);
                Assert.Equal("Za drvo", d.primena);
                Assert.Equal("Fabrika doo", d.proizvodjac);
                Assert.Equal("Srbija", d.zemlja);
                Assert.NotNull(Find(sve, old));
                // ordinal numbers the returned rows 0, 1, 2 and so on, in list order.
                Assert.Equal(Enumerable.Range(0, sve.Count).Cast<int?>(), sve.Select(x => x.ordinal));

                var printed = dekl.getDeklaracijaByKlasifikator(Vrem.sve, Stp.odstampano);
                Assert.NotNull(Find(printed, today));
                Assert.Null(Find(printed, old));

                // old's line last changed three days ago, so old drops out of danas.
                var danas = dekl.getDeklaracijaByKlasifikator(Vrem.danas, Stp.sve);
                Assert.NotNull(Find(danas, today));
                Assert.Null(Find(danas, old));

                // trenutno answers from the cache only.
                Assert.Null(dekl.getDeklaracijaByKlasifikator(Vrem.trenutno, Stp.sve));
                dekl.loadDeklaracijeCache(new[] { old.artID });
                var cached = dekl.getDeklaracijaByKlasifikator(Vrem.trenutno, Stp.sve);
                // After the cache is loaded with old only, trenutno returns just old.
                Assert.Equal(new[] { old.artID }, cached.Select(x => x.artID));
                Assert.Equal("Za drvo", cached[0].primena);
            }
        }

        [Fact]
        public void RegisteredPrintTurnsItsArticlePrinted()
        {
            BarKodovi bk;
            var art = Article(out bk);
            // The line is three days old, so the article starts outside danas and outside the
            // printed list.
            var line = Receive(art, DateTime.Now.AddDays(-3));

            using (var dekl = new AktivneDeklaracijePrijema())
            {
                Assert.NotNull(Find(dekl.getDeklaracijaByKlasifikator(Vrem.sve, Stp.neodstampano), art));
                Assert.Null(Find(dekl.getDeklaracijaByKlasifikator(Vrem.sve, Stp.odstampano), art));
                Assert.Null(Find(dekl.getDeklaracijaByKlasifikator(Vrem.danas, Stp.sve), art));

                // This time the barcode id and three copies are passed along with the line.
                dekl.registrujDeklaraciju(new DeklaracijaData { bkID = bk.barkodID, praID = line.praID, brojKopija = 3, odstampana = true });

                Assert.Null(Find(dekl.getDeklaracijaByKlasifikator(Vrem.sve, Stp.neodstampano), art));
                Assert.NotNull(Find(dekl.getDeklaracijaByKlasifikator(Vrem.sve, Stp.odstampano), art));
                // Once printed, the article is listed under danas with odstampano, although its
                // line last changed three days ago.
                Assert.NotNull(Find(dekl.getDeklaracijaByKlasifikator(Vrem.danas, Stp.odstampano), art));
            }
            // The registration is stored as one row holding the line, the barcode, 3 copies and
            // printed set.
            Assert.Equal(1, Convert.ToInt32(TestDb.Scalar(
                "SELECT count(*) FROM PrijemiDeklaracije WHERE [praID] = @p0 AND [barkodID] = @p1 AND kopija = 3 AND printed = @p2",
                line.praID, bk.barkodID, true)));
        }

        [Fact]
        public void CacheAnswersAndEvictsOnADifferentCode()
        {
            BarKodovi bk;
            var art = Article(out bk);

            using (var dekl = new AktivneDeklaracijePrijema())
            {
                dekl.loadDeklaracijeCache(new[] { art.artID });
                // Null kodJID and tipID match the entry loadDeklaracijeCache made, so the cache
                // answers.
                var cached = dekl.getDeklaracijaByArtIDFromCache(art.artID, null, null);
                Assert.NotNull(cached);
                Assert.Equal(art.artikal, cached.artikalno);
                Assert.Equal("Vijak M6", cached.artikal);
                Assert.Equal("A-01", cached.brojPolice);
                Assert.Equal("Za drvo", cached.primena);
                Assert.Equal("Fabrika doo", cached.proizvodjac);
                Assert.Equal("Srbija", cached.zemlja);
                // getDeklaracijaByArtID hands back the very same cached object when the codes
                // match.
                Assert.Same(cached, dekl.getDeklaracijaByArtID(art.artID, null, null));

                // The database answers anew without replacing the cached entry.
                var fromDb = dekl.getDeklaracijaByArtIDFromDB(art.artID, 7, null);
                Assert.NotSame(cached, fromDb);
                // The fresh database result carries the kodJID it was asked for, while the cache
                // keeps the entry made with null.
                Assert.Equal((short?)7, fromDb.kodJID);
                Assert.Same(cached, dekl.DeklaracijeCache[art.artID]);

                // A different code evicts the entry; the next look-up loads and caches that code.
                Assert.Null(dekl.getDeklaracijaByArtIDFromCache(art.artID, 7, null));
                Assert.False(dekl.DeklaracijeCache.ContainsKey(art.artID));
                // After the eviction, the combined lookup reads the database and caches the result
                // under the new codes, so the cache lookup with 7 and 2 returns that same object.
                var reloaded = dekl.getDeklaracijaByArtID(art.artID, 7, 2);
                Assert.Equal((short?)7, reloaded.kodJID);
                Assert.Equal((short?)2, reloaded.tipID);
                Assert.Same(reloaded, dekl.getDeklaracijaByArtIDFromCache(art.artID, 7, 2));
            }
        }

        [Fact]
        public void AllArticlesListHasEachArticleWithItsBaseUnitBarcode()
        {
            BarKodovi bk, bkNone;
            var art = Article(out bk);
            var none = Article(out bkNone, withMaker: false);

            using (var dekl = new AktivneDeklaracijePrijema())
            {
                var all = dekl.getSveDeklaracijePoArtiklima();
                var d = Find(all, art);
                Assert.NotNull(d);
                Assert.Equal(bk.barkod, d.barkodstr);
                Assert.Equal("Za drvo", d.primena);
                Assert.Equal("Srbija", d.zemlja);
                // The article without maker data is left out of the full list.
                Assert.Null(Find(all, none));
                Assert.Equal(Enumerable.Range(0, all.Count).Cast<int?>(), all.Select(x => x.ordinal));
            }
        }

        [Fact]
        public void ArticleWithoutDeclarationAnswersNull()
        {
            BarKodovi bk;
            var none = Article(out bk, withMaker: false);

            using (var dekl = new AktivneDeklaracijePrijema())
            {
                // Neither the article without maker data nor the missing id -1 adds an entry, and
                // the unknown id does not make the load throw.
                dekl.loadDeklaracijeCache(new[] { none.artID, -1 });
                Assert.Empty(dekl.DeklaracijeCache);
                // With nothing cached, the combined lookup goes on to the database and still gets
                // null for both ids.
                Assert.Null(dekl.getDeklaracijaByArtID(none.artID, null, null));
                Assert.Null(dekl.getDeklaracijaByArtID(-1, null, null));
            }
        }
    }
}
