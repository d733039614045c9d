/*
 * Exercises the put-away side against a test database. PrimljenaIsporuka writes a delivery with
 * two closed receipts, two handheld stations and three put-away rows. Each test then reads that
 * delivery back through AktivnaUlaganja or watches it change through UlaganjeChangePoller.
 * AktivnaUlaganja keeps a list of deliveries that osveziListuUlaganja reloads. Its per-delivery
 * calls (stations, lines, overviews) act on trenutnoUlaganje and return null while it is unset.
 * Every record name comes from TestDb.Unique, so each test finds its own delivery by number among
 * whatever else the database holds.
 */
using System;
using System.Linq;
using System.Threading;
using SolviTec;
using SolviTec.Ulaganje;
using Xunit;

namespace MSW.Tests
{
    public class UlaganjeTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so TestDb.UsePreferences runs before every
        /// test and ahead of any database access below.
        /// </summary>
        public UlaganjeTests() { TestDb.UsePreferences(); }

        /// <summary>A supplier delivery with two closed receipts (one line each), two handheld
        /// stations and three put-away task lines written by the handhelds.</summary>
        class Isporuka
        {
            /// <summary>
            /// Supplier delivery number; the put-away list exposes it as brojIsporukeDobavljaca,
            /// and NadjiUListi searches by it.
            /// </summary>
            public string broj;
            public PrijemiIsporukeDob pd;
            /// <summary>
            /// Index k of prijemi matches index k of linije, because each receipt gets exactly one
            /// line.
            /// </summary>
            public PrijemiSignalling[] prijemi = new PrijemiSignalling[2];
            public PrijemiRazmena[] linije = new PrijemiRazmena[2];
            public Stanice st1, st2;
            public Artikli art;
        }

        /// <summary>
        /// Receipts get stID 4 and a start time plus a header pointing at the delivery. The first
        /// test shows that a delivery whose only receipt has stID 2 and no start time stays out of
        /// the list.
        /// </summary>
        static Isporuka PrimljenaIsporuka()
        {
            var i = new Isporuka { broj = TestDb.Unique("ISP") };
            var jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("K") });
            // adrpolice and adrpolice2 are the article's two shelf addresses. The put-away rows
            // use A-01-02 and B-03-04, which match them, and C-09-09, which matches neither.
            i.art = TestDb.Add(new Artikli { artikal = TestDb.Unique("A"), opis = "Vijak M6", bjmID = jm.jmID, faktorp = 10, adrpolice = "A-01-02", adrpolice2 = "B-03-04", netoMasa = 0.25m });
            i.pd = TestDb.Add(new PrijemiIsporukeDob { brojIsporukeDob = i.broj, vreme = DateTime.Now });
            for (int k = 0; k < 2; k++)
            {
                i.prijemi[k] = TestDb.Add(new PrijemiSignalling { brojPrijema = TestDb.Unique("PR"), stID = 4, tzapoceto = DateTime.Now });
                TestDb.Add(new PrijemiHederi { prID = i.prijemi[k].prID, brojIsporukeDob = i.broj, priDobID = i.pd.priDobID, imeDobavljaca = "Dobavljač" });
                // Each line needs 20 and received 18, so 2 remain unreceived and 18 are to be put
                // away.
                i.linije[k] = TestDb.Add(new PrijemiRazmena { prID = i.prijemi[k].prID, brReda = 10000, artID = i.art.artID, jmID = jm.jmID, potrebno = 20, primljeno = 18 });
            }
            i.st1 = TestDb.Add(new Stanice { nazivStanice = TestDb.Unique("MT"), sttpID = 2 });
            i.st2 = TestDb.Add(new Stanice { nazivStanice = TestDb.Unique("MT"), sttpID = 2 });
            Ulozi(i.linije[0].praID, i.st1.stnID, 5, "A-01-02");
            Ulozi(i.linije[0].praID, i.st2.stnID, 3, "C-09-09");
            Ulozi(i.linije[1].praID, i.st1.stnID, 18, "B-03-04");
            return i;
        }

        /// <summary>A put-away task line as a handheld writes it.</summary>
        static void Ulozi(int praID, short stnID, decimal kolicina, string adresa)
        {
            // The row is written with raw SQL and GETDATE(), so vreme is a database-side
            // timestamp; prelgedKompletDML later returns it.
            TestDb.Scalar("INSERT INTO PrijemiZadaciLinije ([praID], [stnID], [kolicina], [adrpolice], [vreme]) VALUES (@p0, @p1, @p2, @p3, GETDATE())", praID, stnID, kolicina, adresa);
        }

        /// <summary>
        /// Reloads first so rows written since the last call are counted. It yields null when the
        /// delivery is not listed, and SingleOrDefault throws if the number appears twice.
        /// </summary>
        static UlaganjeAgregat NadjiUListi(AktivnaUlaganja au, string broj)
        {
            au.osveziListuUlaganja();
            return au.ListaUlaganja.SingleOrDefault(u => u.brojIsporukeDobavljaca == broj);
        }

        [Fact]
        public void ListaDrziPrimljenuIsporukuSaPrijemimaAZakljucenjeJeUklanja()
        {
            var i = PrimljenaIsporuka();
            // A receipt for a different delivery with stID 2 and no start time; it must not appear
            // in the list.
            var otvoren = TestDb.Add(new PrijemiSignalling { brojPrijema = TestDb.Unique("PR"), stID = 2 });
            string brojOtvorene = TestDb.Unique("ISP");
            var pdOtvorena = TestDb.Add(new PrijemiIsporukeDob { brojIsporukeDob = brojOtvorene, vreme = DateTime.Now });
            TestDb.Add(new PrijemiHederi { prID = otvoren.prID, brojIsporukeDob = brojOtvorene, priDobID = pdOtvorena.priDobID });

            using (var au = new AktivnaUlaganja())
            {
                UlaganjeAgregat ul = NadjiUListi(au, i.broj);
                Assert.NotNull(ul);
                Assert.Null(au.ListaUlaganja.FirstOrDefault(u => u.brojIsporukeDobavljaca == brojOtvorene));
                Assert.Equal(i.pd.priDobID, ul.PriDobID);
                // Both receipts of the delivery sit under one aggregate, which enumerates as
                // receipt/header pairs.
                Assert.Equal(i.prijemi.Select(p => p.prID).OrderBy(x => x), ul.Select(p => p.prijem.prID).OrderBy(x => x));
                Assert.All(ul, p => Assert.Equal(i.pd.priDobID, p.heder.priDobID));
                Assert.Equal(2, ul.brojLinija);
                var la = ul.AgregatiLinija.Single(l => l.praID == i.linije[0].praID);
                Assert.Equal(i.art.artikal, la.artikalno);
                // 8 is 5 + 3 from the two stations. neulozeno is 18 received − 8 = 10 and
                // neprimljeno is 20 − 18 = 2. ukupnoAdresaUL counts the two addresses A-01-02 and
                // C-09-09.
                Assert.Equal(8m, la.ulozeno);
                Assert.Equal(10m, la.neulozeno);
                Assert.Equal(2m, la.neprimljeno);
                Assert.Equal(2, la.ukupnoAdresaUL);
                Assert.Equal(new[] { i.st1.stnID, i.st2.stnID }.OrderBy(x => x), la.stanice.OrderBy(x => x));
                Assert.Equal(0m, ul.AgregatiLinija.Single(l => l.praID == i.linije[1].praID).neulozeno);

                // A refresh shows what the handhelds put away meanwhile.
                Ulozi(i.linije[0].praID, i.st1.stnID, 2, "A-01-02");
                ul = NadjiUListi(au, i.broj);
                Assert.Equal(10m, ul.AgregatiLinija.Single(l => l.praID == i.linije[0].praID).ulozeno);

                au.trenutnoUlaganje = ul;
                // Closing moves both receipts to zstID 4, and the next reload no longer lists the
                // delivery.
                au.zakljuciUlaganje(ul);
                Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM PrijemiSignalling WHERE [zstID] = 4 AND [prID] IN (@p0, @p1)", i.prijemi[0].prID, i.prijemi[1].prID)));
                Assert.Null(NadjiUListi(au, i.broj));
            }
        }

        [Fact]
        public void StanicaSeDodeljujeIUklanja()
        {
            var i = PrimljenaIsporuka();
            var racunar = TestDb.Add(new Stanice { nazivStanice = TestDb.Unique("PC"), sttpID = 1 });
            using (var au = new AktivnaUlaganja())
            {
                // With no current delivery the station list is null, not empty.
                Assert.Null(au.pribaviStanice());
                au.trenutnoUlaganje = NadjiUListi(au, i.broj);

                var stanice = au.pribaviStanice();
                // Only handheld stations (sttpID 2) are offered; the PC with sttpID 1 is left out.
                Assert.DoesNotContain(stanice, s => s.stnID == racunar.stnID);
                var sa = stanice.Single(s => s.stnID == i.st1.stnID);
                Assert.False(sa.dodeljena);
                Assert.Equal(0, sa.dokumenata);

                // Assigning writes one PrijemiStanice row per receipt (2 here) and moves both
                // receipts to zstID 1. The in-memory entry then reads as assigned with dokumenata
                // 1, and the other handheld stays unassigned.
                au.actDeactStanicu(true, sa);
                Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM PrijemiStanice WHERE [stnID] = @p0", i.st1.stnID)));
                Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM PrijemiSignalling WHERE [zstID] = 1 AND [prID] IN (@p0, @p1)", i.prijemi[0].prID, i.prijemi[1].prID)));
                var dodeljena = au.trenutnoUlaganje.stanice.Single(s => s.stnID == i.st1.stnID);
                Assert.True(dodeljena.dodeljena);
                Assert.Equal(1, dodeljena.dokumenata);
                Assert.False(au.trenutnoUlaganje.stanice.Single(s => s.stnID == i.st2.stnID).dodeljena);

                // Unassigning deletes those rows again and updates the in-memory entry the same
                // way.
                au.actDeactStanicu(false, dodeljena);
                Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM PrijemiStanice WHERE [stnID] = @p0", i.st1.stnID)));
                Assert.False(au.trenutnoUlaganje.stanice.Single(s => s.stnID == i.st1.stnID).dodeljena);
            }
        }

        [Fact]
        public void LinijeIPreglediTrenutneIsporuke()
        {
            var i = PrimljenaIsporuka();
            using (var au = new AktivnaUlaganja())
            {
                // Both calls need a current delivery and return null without one.
                Assert.Null(au.pribaviListuLinijaZaStanice());
                Assert.Null(au.prelgedUlaganja());
                au.trenutnoUlaganje = NadjiUListi(au, i.broj);

                var sve = au.pribaviListuLinijaZaStanice();
                // One row per put-away row, so 3: two for station 1 and one for station 2.
                Assert.Equal(3, sve.Count);
                var l = sve.Single(x => x.stnID == i.st2.stnID);
                Assert.Equal(i.linije[0].praID, l.praID);
                Assert.Equal(i.prijemi[0].brojPrijema, l.brojPrijema);
                Assert.Equal(i.st2.nazivStanice, l.stationName);
                Assert.Equal(3m, l.ulozeno);
                // C-09-09 is neither of the article's addresses and reads N. Station 1's rows, at
                // the article's own addresses A-01-02 and B-03-04, read 1 and 2.
                Assert.Equal("N", l.ulAdresaStatus);
                Assert.Equal(new[] { "1", "2" }, sve.Where(x => x.stnID == i.st1.stnID).Select(x => x.ulAdresaStatus).OrderBy(x => x));

                var jedna = au.pribaviListuLinijaZaStanicu(i.st1.stnID);
                Assert.Equal(2, jedna.Count);
                Assert.All(jedna, x => Assert.Equal(i.st1.stnID, x.stnID));

                // The DML view covers the same put-away rows, matched by przaID, adding article,
                // station and address detail.
                var unosi = au.prelgedKompletDML();
                Assert.Equal(sve.Select(x => x.przaID).OrderBy(x => x), unosi.Select(x => x.przaID).OrderBy(x => x));
                var unos = unosi.Single(x => x.stnID == i.st2.stnID);
                Assert.Equal(new object[] { i.prijemi[0].prID, i.linije[0].praID, i.art.artID, i.art.artikal, "Vijak M6", i.st2.nazivStanice, 3m, "C-09-09" },
                    new object[] { unos.prID, unos.praID, unos.artID, unos.artikal, unos.opis, unos.nazivStanice, unos.kolicina, unos.adrpolice });
                // vreme was set by GETDATE() at insert, so it must be recent.
                Assert.True(unos.vreme > DateTime.Now.AddMinutes(-5));

                // Per receipt: 18 received on its one line, 5 + 3 and 18 put away.
                var pregled = au.prelgedUlaganja().OrderBy(x => x.prID == i.prijemi[1].prID).ToList();
                // Ordering by the boolean key puts receipt 0 (false) before receipt 1 (true), so
                // the expected arrays line up with prijemi.
                Assert.Equal(i.prijemi.Select(p => p.prID), pregled.Select(x => x.prID));
                Assert.Equal(i.prijemi.Select(p => p.brojPrijema), pregled.Select(x => x.brojPrijema));
                // stID is compared as a byte, so the boxed types must match exactly. Each receipt
                // has 1 line with 18 received.
                Assert.All(pregled, x => Assert.Equal(new object[] { i.broj, i.pd.priDobID, (byte)4, 1, 18m }, new object[] { x.brojIsporukeDob, x.priDobID, x.stID, x.linija, x.primljeno }));
                Assert.Equal(new[] { 8m, 18m }, pregled.Select(x => x.ulozeno));
                Assert.Equal(new[] { 10m, 0m }, pregled.Select(x => x.zaUlaganje));
            }
        }

        [Fact]
        public void PollerJavljaLinijuUlozenuSaDrugeVezeINistaKadNemaPromena()
        {
            var i = PrimljenaIsporuka();
            UlaganjeChangeArgs dobijeno = null;
            var stiglo = new ManualResetEventSlim(false);
            // The test thread is blocked in Wait when gotChanges fires, so the handler runs on
            // another thread. It runs uObradi at most once, because it swaps the delegate out
            // before invoking it.
            using (var poller = new UlaganjeChangePoller(true, true, true, true, 1))
            {
                Action uObradi = null;
                poller.gotChanges += (s, e) => { var a = uObradi; uObradi = null; a?.Invoke(); dobijeno = e; stiglo.Set(); };
                poller.startPolling();
                // Data present before startPolling is the baseline and raises nothing.
                Assert.False(stiglo.Wait(2500));

                // A handheld takes the receipt into work and puts goods away, in one transaction.
                // The other receipt, taken into work while the handler runs, comes on the next cycle.
                uObradi = () => TestDb.Scalar("UPDATE PrijemiSignalling SET [zstID] = 2 WHERE [prID] = @p0", i.prijemi[0].prID);
                TestDb.Scalar("BEGIN TRANSACTION; UPDATE PrijemiSignalling SET [zstID] = 2 WHERE [prID] = @p0; " +
                    "INSERT INTO PrijemiZadaciLinije ([praID], [stnID], [kolicina], [adrpolice], [vreme]) VALUES (@p1, @p2, 1, 'B-03-04', GETDATE()); COMMIT TRANSACTION",
                    i.prijemi[1].prID, i.linije[1].praID, i.st2.stnID);
                Assert.True(stiglo.Wait(5000));
                Assert.Equal(UlaganjeChangePoller.CHANGED_ENTITY.prijemi | UlaganjeChangePoller.CHANGED_ENTITY.prijemilinije, dobijeno.changeFlags);
                Assert.Equal(new[] { i.linije[1].praID }, dobijeno.praIDs);
                Assert.Equal(new[] { i.prijemi[1].prID }, dobijeno.prIDs);
                Assert.Equal(new[] { i.broj }, dobijeno.brojeviIspDob);
                // The update made inside the handler arrives alone on the next cycle, so a change
                // made while the handler runs is not lost.
                stiglo.Reset();
                Assert.True(stiglo.Wait(5000));
                Assert.Equal(UlaganjeChangePoller.CHANGED_ENTITY.prijemi, dobijeno.changeFlags);
                Assert.Equal(new[] { i.prijemi[0].prID }, dobijeno.prIDs);

                // With nothing changed, no further event arrives within 2.5 seconds.
                stiglo.Reset();
                Assert.False(stiglo.Wait(2500));
            }
        }
    }
}
