/*
 * Drives the order-picking session class against the test database. Each test seeds two orders
 * with Orders, opens an AktivnePorudzbine in a using block, calls loadOrders, and then scans,
 * updates baskets, resets, lists or closes. The static helpers read committed values back with raw
 * SQL through TestDb.Scalar, so the assertions check what reached the database rather than the
 * in-memory lines. Direct UPDATE, INSERT and DELETE statements play the part of another station
 * changing rows between two session calls. TestDb.Unique names keep rows from different tests
 * apart.
 */
using System;
using System.Linq;
using SolviTec;
using SolviTec.AAA;
using SolviTec.CrossReference;
using SolviTec.Porudzbine;
using SolviTec.Retdata;
using Xunit;
using R = SolviTec.Retdata.Rezultat.statusiRezultata;

namespace MSW.Tests
{
    public class PorudzbineTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so TestDb.UsePreferences runs before every
        /// test and each one starts on the settings TestDb points at.
        /// </summary>
        public PorudzbineTests() { TestDb.UsePreferences(); }

        /// <summary>
        /// The one basket Orders seeds, on P2's line. Tests compare its display form K007 and pass
        /// it as the basket argument of scans and basket updates.
        /// </summary>
        const short Korpa = 7;

        // Two orders sharing article A: P1 with A (brReda 1, trazeno 2) and B (brReda 2, trazeno 4),
        // P2 with A (brReda 3, trazeno 3) held in basket 7 (inkol 2); every line has a task line.
        sealed class Data
        {
            public Artikli a, b;
            public PorudzbineSignalling p1, p2;
            public PorudzbineRazmena p1a, p1b, p2a;
            public string barkodB;
            /// <summary>
            /// A new array of both order numbers is built on each read; most tests pass it to
            /// loadOrders.
            /// </summary>
            public string[] brojevi => new[] { p1.brojPorudzbine, p2.brojPorudzbine };
        }

        /// <summary>
        /// Builds an unsaved line in the article's base unit with a started task line attached.
        /// brReda decides which line of the same article a scan fills first: brReda 1 on P1 takes
        /// scans before brReda 3 on P2.
        /// </summary>
        static PorudzbineRazmena Line(int brReda, Artikli art, decimal trazeno)
        {
            return new PorudzbineRazmena { brReda = brReda, artID = art.artID, jmID = art.bjmID.Value, trazeno = trazeno,
                PorudzbineZadaciLinije = new PorudzbineZadaciLinije { tlzapoceta = DateTime.Now } };
        }

        /// <summary>
        /// Signs in before seeding because the basket row takes its station ID from AppCredentials,
        /// and the loading test checks access-log rows against the signed-in stmodLogID. B gets
        /// faktorp 2, so a scan of B with no quantity books two units, while A books one.
        /// </summary>
        static Data Orders()
        {
            TestDb.SignIn(2, DnevnikTipoviModula.TIPOVIMODULA.Odvajanje);
            var jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("K") });
            var d = new Data();
            d.a = TestDb.Add(new Artikli { artikal = TestDb.Unique("A"), faktorp = 1, adrpolice = "B-02", bjmID = jm.jmID });
            d.b = TestDb.Add(new Artikli { artikal = TestDb.Unique("B"), faktorp = 2, adrpolice = "A-01", bjmID = jm.jmID });
            d.p1a = Line(1, d.a, 2); d.p1b = Line(2, d.b, 4); d.p2a = Line(3, d.a, 3);
            d.p1 = TestDb.Add(new PorudzbineSignalling { brojPorudzbine = TestDb.Unique("P"), stID = 1, PorudzbineRazmena = { d.p1a, d.p1b } });
            d.p2 = TestDb.Add(new PorudzbineSignalling { brojPorudzbine = TestDb.Unique("P"), stID = 1, PorudzbineRazmena = { d.p2a } });
            // Only P2/A can be picked from basket 7, and at most its inkol of 2 units.
            TestDb.Add(new PorudzbineZadaciLinijeKorpe { kpID = Korpa, paID = d.p2a.paID, stnID = AppCredentials.stationID.Value, inkol = 2, vreme = DateTime.Now });
            // A barcode for B alone, found later through the PorudzbineACR cache built from the
            // loaded orders.
            d.barkodB = TestDb.Unique("8600");
            TestDb.Add(new BarKodovi { artID = d.b.artID, barkod = d.barkodB, jmID = jm.jmID });
            return d;
        }

        static decimal Dec(string sql, params object[] args) { return Convert.ToDecimal(TestDb.Scalar(sql, args)); }
        static int Int(string sql, params object[] args) { return Convert.ToInt32(TestDb.Scalar(sql, args)); }
        /// <summary>
        /// col names another decimal column of the same line to read, as the packing test does with
        /// odstampano.
        /// </summary>
        static decimal Odvojeno(PorudzbineRazmena l, string col = "odvojeno") { return Dec("SELECT [" + col + "] FROM [dbo].[PorudzbineRazmena] WHERE [paID] = @p0", l.paID); }
        static decimal Outkol(PorudzbineRazmena l) { return Dec("SELECT [outkol] FROM [dbo].[PorudzbineZadaciLinijeKorpe] WHERE [paID] = @p0", l.paID); }
        static int Status(PorudzbineSignalling p) { return Int("SELECT [stID] FROM [dbo].[PorudzbineSignalling] WHERE [pID] = @p0", p.pID); }
        /// <summary>
        /// Single throws unless the line is loaded exactly once, so every lookup also checks that
        /// loadOrders took the line.
        /// </summary>
        static LinijaPorudzbineKomplet Linija(AktivnePorudzbine ap, PorudzbineRazmena l) { return ap.Linije.Single(i => i.porudzbinaRed.paID == l.paID); }
        /// <summary>The access log entry: potvrdjen as 1/0, or -1 while it is still open.</summary>
        static int Pristup(int? dokLogID)
        {
            return Int("SELECT CASE WHEN [vremeZavrsetka] IS NULL THEN -1 WHEN [potvrdjen] = 1 THEN 1 ELSE 0 END FROM [dbo].[DnevnikPristupaDokumentima] WHERE [dokLogID] = @p0", dokLogID);
        }
        static void NovaKorpa(short kpID, PorudzbineRazmena l)
        {
            // Adds a basket row with inkol 5 and outkol 0 straight into the table, so the session
            // only learns of it through azurirajStanjePikova or a scan that reloads the line.
            TestDb.Scalar("INSERT INTO [dbo].[PorudzbineZadaciLinijeKorpe] ([kpID], [paID], [stnID], [inkol], [outkol], [vreme]) VALUES (@p0, @p1, @p2, 5, 0, GETDATE())",
                kpID, l.paID, AppCredentials.stationID);
        }
        static int Korpe(params PorudzbineRazmena[] l)
        {
            // Only the first and last arguments are bound. One line counts its own baskets, and
            // two lines count both.
            return Int("SELECT COUNT(*) FROM [dbo].[PorudzbineZadaciLinijeKorpe] WHERE [paID] IN (@p0, @p1)", l[0].paID, l[l.Length - 1].paID);
        }
        static int LogCount(PorudzbineRazmena l, int tipAktivnosti, bool greska)
        {
            // greska selects rows marked tipGreske 1. In the picking test these come from scans
            // refused or moved off a full line, while booked scans leave unmarked rows.
            return Int("SELECT COUNT(*) FROM [dbo].[DnevnikModifikacijaLinija] WHERE [linID] = @p0 AND [tipAktivnosti] = @p1 AND "
                + (greska ? "[tipGreske] = 1" : "[tipGreske] IS NULL"), l.paID, tipAktivnosti);
        }

        [Fact]
        public void LoadsActivatesAndLogsOrdersThenClosesThem()
        {
            // prazna asks for 0 units and zatvorena has status 4. Neither may appear in the active
            // list.
            var d = Orders();
            var prazna = TestDb.Add(new PorudzbineSignalling { brojPorudzbine = TestDb.Unique("P"), stID = 1, PorudzbineRazmena = { Line(1, d.a, 0) } });
            var zatvorena = TestDb.Add(new PorudzbineSignalling { brojPorudzbine = TestDb.Unique("P"), stID = 4, PorudzbineRazmena = { Line(1, d.a, 1) } });
            using (var ap = new AktivnePorudzbine())
            {
                var aktivne = ap.pribaviListuAktivnihPorudzbina().Select(p => p.pID).ToList();
                Assert.True(aktivne.Contains(d.p1.pID) && aktivne.Contains(d.p2.pID));
                Assert.False(aktivne.Contains(prazna.pID) || aktivne.Contains(zatvorena.pID));

                // loadOrders skips the closed order and the unknown number and returns only the
                // numbers it loaded.
                var ucitane = ap.loadOrders(new[] { d.p1.brojPorudzbine, d.p2.brojPorudzbine, zatvorena.brojPorudzbine, "nepostoji" });
                Assert.Equal(d.brojevi.OrderBy(s => s), ucitane.OrderBy(s => s));
                Assert.Equal(2, ap.Porudzbine.Count);
                foreach (var p in new[] { d.p1, d.p2 })
                {
                    // Loading moves each order to status 2 and opens one access-log row for it,
                    // tied to the signed-in module log and with no end time yet.
                    Assert.Equal(2, Status(p));
                    Assert.Equal(1, Int("SELECT COUNT(*) FROM [dbo].[DnevnikPristupaDokumentima] WHERE [dokLogID] = @p0 AND [dokID] = @p1 AND [stmodLogID] = @p2 AND [vremeZavrsetka] IS NULL",
                        ap.Porudzbine[p.pID].dokLogID, p.pID, Authorization.credentials.stmodLogID));
                }
                // The closed order's status is left at 4.
                Assert.Equal(4, Status(zatvorena));

                // Both lines of P1 plus the one of P2.
                Assert.Equal(3, ap.Linije.Count);
                var l = Linija(ap, d.p2a);
                Assert.Equal(d.a.artikal, l.artikal.artikal);
                Assert.Equal(d.a.bjmID, l.jedm.jmID);
                Assert.Equal(d.p2.pID, l.porudzbinaSig.pID);
                // The basket shows as K, three digits and a trailing space. P1/A has no basket
                // rows at all.
                Assert.Equal("K007 ", l.korpeIDstring);
                Assert.Empty(Linija(ap, d.p1a).PZKorpe);

                // The log IDs are copied first because closeOrders empties Porudzbine. Afterwards
                // both orders sit at status 3 and their access rows are ended unconfirmed.
                var logIDs = ap.Porudzbine.Values.Select(p => p.dokLogID).ToList();
                ap.closeOrders();
                Assert.Empty(ap.Porudzbine);
                Assert.Empty(ap.Linije);
                Assert.Equal(3, Status(d.p1));
                Assert.Equal(3, Status(d.p2));
                Assert.All(logIDs, id => Assert.Equal(0, Pristup(id)));
            }
        }

        [Fact]
        public void PicksInBrRedaOrderUpToTrazenoAndLogsEachScan()
        {
            var d = Orders();
            using (var ap = new AktivnePorudzbine())
            {
                ap.loadOrders(d.brojevi);
                // A null quantity books faktorp 1 onto the lowest-brReda line with room, P1/A, and
                // returns that line as podatak.
                var r = ap.skiniArtikal(d.a.artID, null, null);
                Assert.Equal(R.sveOK, r.status);
                Assert.Equal(1m, r.kolicina);
                Assert.Same(Linija(ap, d.p1a), r.podatak);
                Assert.Equal(R.sveOK, ap.skiniArtikal(d.a.artID, 1, null).status);
                // P1's line is full: the scan is logged there as an overflow and booked on P2's line.
                r = ap.skiniArtikal(d.a.artID, 1, null);
                Assert.Equal(R.sveOK, r.status);
                Assert.Same(Linija(ap, d.p2a), r.podatak);
                // Too much for every line: refused, logged, nothing saved.
                r = ap.skiniArtikal(d.a.artID, 5, null);
                Assert.Equal(R.previseArtikala, r.status);
                Assert.Equal(2m, Odvojeno(d.p1a));
                Assert.Equal(1m, Odvojeno(d.p2a));
                Assert.Equal(2, LogCount(d.p1a, 1, false));
                Assert.Equal(2, LogCount(d.p1a, 1, true));
                Assert.Equal(1, LogCount(d.p2a, 1, true));
                // Scan log rows carry the access-log ID opened for the order when it was loaded.
                Assert.Equal(ap.Porudzbine[d.p1.pID].dokLogID, Int("SELECT MAX([dokLogID]) FROM [dbo].[DnevnikModifikacijaLinija] WHERE [linID] = @p0 AND [tipAktivnosti] = 1", d.p1a.paID));

                // By article number (one unit of faktorp 2), and by a barcode of the loaded orders.
                Assert.Equal(R.sveOK, ap.skiniArtikalByArtNo(d.b.artikal, null, null).status);
                Assert.Equal(R.nemaArtikla, ap.skiniArtikalByArtNo("nepostoji", null, null).status);
                using (var acr = new PorudzbineACR())
                {
                    // The cache is given the IDs of the loaded orders, and the barcode lookup
                    // returns B's artID.
                    acr.loadBarcodeCache(ap.getAktivneIDovePorudzbina().ToArray());
                    int? artID = acr.getArtikalID(d.barkodB);
                    Assert.Equal(d.b.artID, artID);
                    Assert.Equal(R.sveOK, ap.skiniArtikal(artID.Value, null, null).status);
                }
                // 2 from the article-number scan plus 2 from the barcode scan fill P1/B to its 4,
                // so one more unit of B is refused.
                Assert.Equal(4m, Odvojeno(d.p1b));
                Assert.Equal(R.previseArtikala, ap.skiniArtikal(d.b.artID, null, null).status);

                // A change from another station is reloaded and the scan booked on top of it.
                TestDb.Scalar("UPDATE [dbo].[PorudzbineRazmena] SET [odvojeno] = 2 WHERE [paID] = @p0", d.p2a.paID);
                r = ap.skiniArtikal(d.a.artID, 1, null);
                Assert.Equal(R.sveOK, r.status);
                Assert.Same(Linija(ap, d.p2a), r.podatak);
                Assert.Equal(3m, Odvojeno(d.p2a));
            }
        }

        [Fact]
        public void PicksFromABasketOnlyWhatItHolds()
        {
            var d = Orders();
            using (var ap = new AktivnePorudzbine())
            {
                // faktorp is cleared before loading, so the loaded B carries no factor.
                TestDb.Scalar("UPDATE [dbo].[Artikli] SET [faktorp] = NULL WHERE [artID] = @p0", d.b.artID);
                ap.loadOrders(d.brojevi);
                // B has no faktorp: a scan without a quantity has none to book.
                Assert.Equal(R.nemoguceOduzeti, ap.skiniArtikal(d.b.artID, null, null).status);
                // Basket 7 holds only P2/A, so B cannot be taken from it.
                Assert.Equal(R.artikalNePripadaPromeni, ap.skiniArtikal(d.b.artID, 1, Korpa).status);
                // Line P2/A has room for 3, the basket holds 2; P1/A has room but is not in the basket.
                Assert.Equal(R.nemaArtikalaUKorpi, ap.skiniArtikal(d.a.artID, 3, Korpa).status);
                // The refused scan booked nothing.
                Assert.Equal(0m, Odvojeno(d.p2a));
                Assert.Equal(R.sveOK, ap.skiniArtikal(d.a.artID, 1, Korpa).status);
                // After a change of the line at another station the scan is retried on fresh values.
                TestDb.Scalar("UPDATE [dbo].[PorudzbineRazmena] SET [odvojeno] = 0 WHERE [paID] = @p0", d.p2a.paID);
                Assert.Equal(R.sveOK, ap.skiniArtikal(d.a.artID, 1, Korpa).status);
                // Refused because both units in the basket are already out, although the line
                // still has room for 2.
                Assert.Equal(R.nemaArtikalaUKorpi, ap.skiniArtikal(d.a.artID, 1, Korpa).status);
                Assert.Equal(0m, Odvojeno(d.p1a));
                Assert.Equal(1m, Odvojeno(d.p2a));
                // outkol counts both basket scans, while the line shows 1 because the external
                // reset touched only odvojeno.
                Assert.Equal(2m, Outkol(d.p2a));
                // Each basket scan writes a DnevnikKorpi row with delta 1. The row of the latest
                // scan is linked through its redmodLogID and has vrednost 1.
                int redmodLogID = Int("SELECT MAX([redmodLogID]) FROM [dbo].[DnevnikModifikacijaLinija] WHERE [linID] = @p0 AND [tipAktivnosti] = 1", d.p2a.paID);
                Assert.Equal(2, Int("SELECT COUNT(*) FROM [dbo].[DnevnikKorpi] WHERE [paID] = @p0 AND [korpaID] = @p1 AND [deltavrednost] = 1", d.p2a.paID, Korpa));
                Assert.Equal(1, Int("SELECT COUNT(*) FROM [dbo].[DnevnikKorpi] WHERE [redmodLogID] = @p0 AND [vrednost] = 1", redmodLogID));
            }
        }

        [Fact]
        public void ResetsSavesClosesAndDetachesOrders()
        {
            var d = Orders();
            using (var ap = new AktivnePorudzbine())
            {
                ap.loadOrders(d.brojevi);
                // P1/A gets 2, P1/B one scan of faktorp 2, and P2/A stays at 0.
                ap.skiniArtikal(d.a.artID, 2, null);
                ap.skiniArtikal(d.b.artID, null, null);
                // P1/A was printed at another station meanwhile: the reset is retried, each line logged with its own delta.
                TestDb.Scalar("UPDATE [dbo].[PorudzbineRazmena] SET [odstampano] = 1 WHERE [paID] = @p0", d.p1a.paID);
                // The reset still brings every line to 0 although P1/A changed underneath. Each
                // line gets a tipAktivnosti 2 row with the negative of what was picked, and
                // untouched P2/A still gets one.
                ap.resetKolicina();
                Assert.Equal(0m, Odvojeno(d.p1a));
                Assert.Equal(-2m, Dec("SELECT [deltavrednost] FROM [dbo].[DnevnikModifikacijaLinija] WHERE [linID] = @p0 AND [tipAktivnosti] = 2", d.p1a.paID));
                Assert.Equal(-2m, Dec("SELECT [deltavrednost] FROM [dbo].[DnevnikModifikacijaLinija] WHERE [linID] = @p0 AND [tipAktivnosti] = 2", d.p1b.paID));
                Assert.Equal(1, LogCount(d.p2a, 2, false));

                // saveChanges writes a value set directly on the in-memory line.
                Linija(ap, d.p1b).porudzbinaRed.odvojeno = 3;
                ap.saveChanges();
                Assert.Equal(3m, Odvojeno(d.p1b));
                // After another connection changes the row, saving the stale line throws and the
                // other connection's 1 stays.
                TestDb.Scalar("UPDATE [dbo].[PorudzbineRazmena] SET [odvojeno] = 1 WHERE [paID] = @p0", d.p1b.paID);
                Linija(ap, d.p1b).porudzbinaRed.odvojeno = 4;
                Assert.Throws<Exception>(() => ap.saveChanges());
                Assert.Equal(1m, Odvojeno(d.p1b));

                // An unknown number must pass without throwing.
                ap.zakljuciListu("nepostoji");
                int? dokLogID1 = ap.Porudzbine[d.p1.pID].dokLogID;
                // Concluding moves P1 to status 4, ends its access row confirmed, and drops it
                // from the session and from the active list.
                ap.zakljuciListu(d.p1.brojPorudzbine);
                Assert.Equal(4, Status(d.p1));
                Assert.Equal(1, Pristup(dokLogID1));
                Assert.Equal(new[] { d.p2.pID }, ap.Porudzbine.Keys.ToArray());
                Assert.DoesNotContain(ap.pribaviListuAktivnihPorudzbina(), p => p.pID == d.p1.pID);
                // Called with only P2 left, and it must not throw.
                ap.azurirajStanjePikova();

                int? dokLogID2 = ap.Porudzbine[d.p2.pID].dokLogID;
                // Detaching returns P2 to status 3 and ends its access row unconfirmed.
                ap.detachOrder(ap.Porudzbine[d.p2.pID]);
                Assert.Empty(ap.Porudzbine);
                Assert.Equal(3, Status(d.p2));
                Assert.Equal(0, Pristup(dokLogID2));

                // Detached P2 loads again while concluded P1 does not. Reloading opens a new
                // access-log row, and the pID overload then concludes it.
                Assert.Equal(new[] { d.p2.brojPorudzbine }, ap.loadOrders(d.brojevi));
                Assert.NotEqual(dokLogID2, ap.Porudzbine[d.p2.pID].dokLogID);
                ap.zakljuciListu(d.p2.pID);
                Assert.Equal(4, Status(d.p2));
                Assert.Empty(ap.Porudzbine);
            }
        }

        [Fact]
        public void ListsMissingAndPackingItemsOverTheView()
        {
            var d = Orders();
            using (var ap = new AktivnePorudzbine())
            {
                ap.loadOrders(d.brojevi);
                // P1/A ends at 1 of 2, P1/B at 2 of 4 (an explicit quantity is not multiplied by
                // faktorp), and P2/A at 0 of 3, so all three lines are short.
                ap.skiniArtikal(d.a.artID, 1, null);
                ap.skiniArtikal(d.b.artID, 2, null);

                var nedostaje = ap.listaNedostajucih();
                Assert.Equal(3, nedostaje.Count);
                // P1/B is first, short by 4 - 2 = 2.
                Assert.Equal(d.p1b.paID, nedostaje[0].paID);
                Assert.Equal(2m, nedostaje[0].nedostaje);
                // Grouped by order, P1's group has two rows. A pID list limits the result to those
                // orders.
                var poListama = ap.listaNedostajucihPoListama();
                Assert.Equal(2, poListama.Count);
                Assert.Equal(2, poListama.Single(g => g[0].pID == d.p1.pID).Count);
                Assert.Equal(d.p2a.paID, ap.listaNedostajucihPoListama(new[] { d.p2.pID }).Single().Single().paID);

                // false lists picked lines not yet printed, P1/A and P1/B in one group. true lists
                // all three lines.
                var pakovanje = ap.listaZaPakovanjePoListama(false);
                Assert.Equal(new[] { d.p1a.paID, d.p1b.paID }, pakovanje.Single().Select(v => v.paID).OrderBy(i => i).ToArray());
                Assert.Equal(3, ap.listaZaPakovanjePoListama(true).Sum(g => g.Count));
                // Confirming copies the picked amount into odstampano, 2 on P1/B. With nothing
                // left unprinted the list is null, not empty.
                ap.potvrdiOstampano(pakovanje.Single());
                Assert.Equal(2m, Odvojeno(d.p1b, "odstampano"));
                Assert.Null(ap.listaZaPakovanjePoListama(false));

                // P1/A reaches 1+1=2, P2/A 0+3=3 and P1/B 2+2=4. With nothing missing, both lists
                // come back null.
                ap.skiniArtikal(d.a.artID, 1, null);
                ap.skiniArtikal(d.a.artID, 3, null);
                ap.skiniArtikal(d.b.artID, 2, null);
                Assert.Null(ap.listaNedostajucih());
                Assert.Null(ap.listaNedostajucihPoListama());
            }
        }

        [Fact]
        public void PickedQuantitiesAndBasketsArriveFromAnotherConnection()
        {
            var d = Orders();
            using (var ap = new AktivnePorudzbine())
            {
                ap.loadOrders(d.brojevi);
                Assert.Equal(0m, ap.pribaviPikirano(d.p1a.paID));
                // The first refresh fills pikirano and returns true. A second one with no change
                // returns false.
                Assert.True(ap.azurirajStanjePikova());
                Assert.Equal(0m, Linija(ap, d.p1b).pikirano.kolicina);
                Assert.False(ap.azurirajStanjePikova());

                TestDb.Scalar("UPDATE [dbo].[PorudzbineZadaciLinije] SET [pikirano] = 1.5 WHERE [paID] = @p0", d.p1a.paID);
                // The refresh replaces the changed line's pikirano object but keeps P1/B's
                // instance, so unchanged lines are left as they are.
                var p1b = Linija(ap, d.p1b).pikirano;
                Assert.True(ap.azurirajStanjePikova());
                Assert.Equal(1.5m, Linija(ap, d.p1a).pikirano.kolicina);
                Assert.Same(p1b, Linija(ap, d.p1b).pikirano);
                Assert.Equal(1.5m, ap.pribaviPikirano(d.p1a.paID));
                Assert.False(ap.azurirajStanjePikova());

                // A new basket on one line and a moved basket on another come with their task lines.
                NovaKorpa(8, d.p1a);
                TestDb.Scalar("UPDATE [dbo].[PorudzbineZadaciLinijeKorpe] SET [inkol] = 3 WHERE [paID] = @p0", d.p2a.paID);
                TestDb.Scalar("UPDATE [dbo].[PorudzbineZadaciLinije] SET [pikirano] = [pikirano] + 1 WHERE [paID] IN (@p0, @p1)", d.p1a.paID, d.p2a.paID);
                Assert.True(ap.azurirajStanjePikova());
                Assert.Equal("K008 ", Linija(ap, d.p1a).korpeIDstring);
                Assert.Equal(3m, Linija(ap, d.p2a).PZKorpe.Single().inkol);
                // A line whose baskets are gone is emptied.
                TestDb.Scalar("DELETE FROM [dbo].[PorudzbineZadaciLinijeKorpe] WHERE [paID] = @p0", d.p1a.paID);
                // pikirano goes back to 0 as well, and the refresh still reports a change.
                TestDb.Scalar("UPDATE [dbo].[PorudzbineZadaciLinije] SET [pikirano] = 0 WHERE [paID] = @p0", d.p1a.paID);
                Assert.True(ap.azurirajStanjePikova());
                Assert.Empty(Linija(ap, d.p1a).PZKorpe);
            }
        }

        [Fact]
        public void ABasketFromAnotherStationIsPickedFromChangedAndUnlinked()
        {
            var d = Orders();
            using (var ap = new AktivnePorudzbine())
            {
                ap.loadOrders(d.brojevi);
                Assert.True(ap.azurirajStanjePikova());
                // Basket 9 with inkol 5 is added to P1/A. The next refresh shows it as K009.
                NovaKorpa(9, d.p1a);
                TestDb.Scalar("UPDATE [dbo].[PorudzbineZadaciLinije] SET [pikirano] = 1 WHERE [paID] = @p0", d.p1a.paID);
                Assert.True(ap.azurirajStanjePikova());
                Assert.Equal("K009 ", Linija(ap, d.p1a).korpeIDstring);

                // Another station puts one more into the basket: the scan is retried on fresh line and basket values.
                TestDb.Scalar("UPDATE [dbo].[PorudzbineZadaciLinijeKorpe] SET [inkol] = 6 WHERE [paID] = @p0", d.p1a.paID);
                // The basket now holds 6. One unit brings the line and the basket's outkol to 1.
                Assert.Equal(R.sveOK, ap.skiniArtikal(d.a.artID, 1, 9).status);
                Assert.Equal(1m, Odvojeno(d.p1a));
                Assert.Equal(1m, Outkol(d.p1a));
                // azurirajKorpu adds 2 to outkol, giving 3.
                Assert.Equal(R.sveOK, ap.azurirajKorpu(d.p1a.paID, 2, 9).status);
                Assert.Equal(3m, Outkol(d.p1a));
                // Removes basket 9 both from the line in memory and from the table.
                ap.deaktivirajkorpu(9);
                Assert.Empty(Linija(ap, d.p1a).PZKorpe);
                Assert.Equal(0, Korpe(d.p1a));
            }
        }

        [Fact]
        public void UpdatesAndUnlinksBaskets()
        {
            var d = Orders();
            using (var ap = new AktivnePorudzbine())
            {
                ap.loadOrders(d.brojevi);
                // Basket 7 holds 2, so -1 and 3 are refused. Basket 99 and paID -1 are not in the
                // session.
                Assert.Equal(R.nemaArtikalaUKorpi, ap.azurirajKorpu(d.p2a.paID, -1, Korpa).status);
                Assert.Equal(R.nemaArtikalaUKorpi, ap.azurirajKorpu(d.p2a.paID, 3, Korpa).status);
                Assert.Equal(R.artikalNePripadaPromeni, ap.azurirajKorpu(d.p2a.paID, 1, 99).status);
                Assert.Equal(R.artikalNePripadaPromeni, ap.azurirajKorpu(-1, 1, Korpa).status);
                Assert.Equal(R.sveOK, ap.azurirajKorpu(d.p2a.paID, 2, Korpa).status);
                Assert.Equal(2m, Outkol(d.p2a));

                ap.deaktivirajkorpu(Korpa);
                Assert.Empty(Linija(ap, d.p2a).PZKorpe);
                Assert.Equal(0, Korpe(d.p2a));

                // After basket 7 is gone, basket 9 goes onto all three lines.
                foreach (var l in new[] { d.p1a, d.p1b, d.p2a }) NovaKorpa(9, l);
                // Only baskets on P1's lines are removed, and P2/A keeps its basket 9.
                ap.deaktivirajSvekorpe(d.p1.brojPorudzbine);
                Assert.Equal(0, Korpe(d.p1a, d.p1b));
                Assert.Equal(1, Korpe(d.p2a));
            }
        }
    }
}
