/*
 * Exercises order picking against the test database. NovaPorudzbina writes an order with five
 * lines over four articles, and AktivniZadaci loads the order list and one current order. Slots
 * (MSlot) group the current order's lines by address prefix, split or kind. procesuirajRaspodelu
 * spreads each slot's lines over stations as rows of PorudzbineZadaciLinije, which Stanica reads
 * back per order line. Calls that act on an order need ucitajPorudzbinu first. dodeliNaIzvrsenje
 * then needs every line distributed and none already in execution. The last tests cover
 * syncPorudzbine and ZadaciChangePoller's change reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SolviTec;
using SolviTec.Porudzbine;
using SolviTec.Zadaci;
using Xunit;

namespace MSW.Tests
{
    public class ZadaciTests
    {
        /// <summary>
        /// Runs before every test, since xUnit makes a new instance per test.
        /// </summary>
        public ZadaciTests() { TestDb.UsePreferences(); }

        // Lines (address, faktorp, net mass, trazeno): A-01 1/2/3 = 3 picks; B-01 10/8/25 = 3 picks;
        // B-02 5/1/10 = 2 picks; C-01 1/3/4 = 4 picks; and A-01 again with trazeno 0.
        static PorudzbineSignalling NovaPorudzbina(byte stID, out int[] paIDs)
        {
            var jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("K") });
            Func<string, decimal, decimal, Artikli> art = (adr, fp, masa) => TestDb.Add(new Artikli
                { artikal = TestDb.Unique("Z"), opis = adr, bjmID = jm.jmID, faktorp = fp, adrpolice = adr, netoMasa = masa });
            Artikli a = art("A-01", 1, 2), b1 = art("B-01", 10, 8), b2 = art("B-02", 5, 1), c = art("C-01", 1, 3);
            var p = new PorudzbineSignalling { brojPorudzbine = TestDb.Unique("P"), stID = stID };
            int red = 0;
            // Net mass per line is trazeno × article mass: 3×2=6, 25×8=200, 10×1=10, 4×3=12, and 0
            // for the last line, 228 in all.
            foreach (var l in new[] { Tuple.Create(a, 3m), Tuple.Create(b1, 25m), Tuple.Create(b2, 10m), Tuple.Create(c, 4m), Tuple.Create(a, 0m) })
                p.PorudzbineRazmena.Add(new PorudzbineRazmena { brReda = ++red, artID = l.Item1.artID, jmID = jm.jmID, trazeno = l.Item2 });
            TestDb.Add(p);
            // Read after TestDb.Add so the ids are the stored ones. In brReda order, pa[4] is the
            // second A-01 line, the one with trazeno 0.
            paIDs = p.PorudzbineRazmena.OrderBy(l => l.brReda).Select(l => l.paID).ToArray();
            return p;
        }

        static PorudzbineZadaciAgregat Ucitaj(AktivniZadaci z, int pID)
        {
            // Makes the listed order current and returns that list entry rather than a fresh read.
            PorudzbineZadaciAgregat agr = z.pribaviListuPorudzbina().Single(i => i.porudzbina.pID == pID);
            z.ucitajPorudzbinu(agr.porudzbina);
            return agr;
        }

        static object Stanica(int paID)
        {
            // Yields null when the line has no task row and DBNull.Value when the row exists
            // without a station; the assertions tell these two apart.
            return TestDb.Scalar("SELECT [stnID] FROM [dbo].[PorudzbineZadaciLinije] WHERE [paID] = @p0", paID);
        }

        [Fact]
        public void OrderListAndOneOrderCountLinesPicksAndMass()
        {
            int[] pa;
            var p = NovaPorudzbina(2, out pa);
            var nova = NovaPorudzbina(1, out pa);
            // Only p gets a header, and the list shows its grupaknj as grupa.
            TestDb.Add(new PorudzbineHederi { pID = p.pID, grupaknj = "VELEPRODAJA" });
            using (var z = new AktivniZadaci())
            {
                // No order is loaded yet, so there is no status to report.
                Assert.Null(z.dobaviMaxStatus());
                var lista = z.pribaviListuPorudzbina();
                Assert.Equal("VELEPRODAJA", lista.Single(i => i.porudzbina.pID == p.pID).grupa);
                // The order with stID 1 is neither listed nor fetched by id; the one with stID 2
                // is.
                Assert.DoesNotContain(lista, i => i.porudzbina.pID == nova.pID);
                Assert.Null(z.pribaviPorudzbinu(nova.pID));
                // The list entry and a direct fetch must agree. There are 4 lines because the
                // zero-quantity line is not counted, 12 picks (3 + 3 + 2 + 4) and 228 mass. With
                // no task rows the order reads as Nov and has unassigned lines.
                foreach (var agr in new[] { lista.Single(i => i.porudzbina.pID == p.pID), z.pribaviPorudzbinu(p.pID) })
                {
                    Assert.Equal(4, agr.linija);
                    Assert.Equal(12m, agr.pikova);
                    Assert.Equal(228m, agr.ukMasa);
                    Assert.Null(agr.minStatus);
                    Assert.False(agr.imaZadataka);
                    Assert.True(agr.imaNedodeljenih);
                    Assert.Equal("Nov", agr.status);
                }
                Ucitaj(z, p.pID);
                Assert.Equal(p.pID, z.currentP.pID);
                // Loading sets currentP, and the max status then reads 0 although no task rows
                // exist yet.
                Assert.Equal(0, z.dobaviMaxStatus());
            }
        }

        [Fact]
        public void SlotsTakeLinesByPrefixAndWeightAndFilter()
        {
            int[] pa;
            var p = NovaPorudzbina(2, out pa);
            // C-01's article has lost its address: its line goes to the slot without a prefix.
            TestDb.Scalar("UPDATE [dbo].[Artikli] SET [adrpolice] = NULL WHERE [artID] = (SELECT [artID] FROM [dbo].[PorudzbineRazmena] WHERE [paID] = @p0)", pa[3]);
            using (var z = new AktivniZadaci())
            {
                Ucitaj(z, p.pID);
                // The six-argument AddSlot takes a description; the five-argument one has none.
                // Prefixed slots take lines whose address starts with the prefix. O has no prefix
                // and receives the address-less line. T (total) and P (preostalo) each count all
                // four lines.
                MSlot sA = z.AddSlot("A", "Regal A", "A-", MSlot.MSLOTTIP.magacin, MSlot.MPODELA.komplet, null);
                // Bl and Bg share the prefix B- and split it at 5 into lower and upper. B-02, with
                // unit mass 1, goes to Bl and B-01, with unit mass 8, goes to Bg.
                MSlot sBl = z.AddSlot("Bl", "B-", MSlot.MSLOTTIP.magacin, MSlot.MPODELA.donji, 5m);
                MSlot sBg = z.AddSlot("Bg", "B-", MSlot.MSLOTTIP.magacin, MSlot.MPODELA.gornji, 5m);
                MSlot sD = z.AddSlot("D", "D-", MSlot.MSLOTTIP.magacin, MSlot.MPODELA.komplet, null);
                MSlot sO = z.AddSlot("O", null, MSlot.MSLOTTIP.magacin, MSlot.MPODELA.komplet, null);
                MSlot sT = z.AddSlot("T", null, MSlot.MSLOTTIP.total, MSlot.MPODELA.komplet, null);
                MSlot sP = z.AddSlot("P", null, MSlot.MSLOTTIP.preostalo, MSlot.MPODELA.komplet, null);
                // A second A slot comes back as a new object but is not registered: GetSlot still
                // yields sA, and the count of seven below has no eighth.
                Assert.NotSame(sA, z.AddSlot("A", "A-", MSlot.MSLOTTIP.magacin, MSlot.MPODELA.komplet, null));
                Assert.Same(sA, z.GetSlot("A"));
                Assert.Equal("Regal A", sA.Opis);

                // Only pa[0] lands in A. pa[4], also at A-01 but with trazeno 0, is in no slot,
                // which is why T counts 4.
                Assert.Equal(new[] { pa[0] }, sA.formirajListu().Select(l => l.paID));
                Assert.Equal(new[] { pa[2] }, sBl.formirajListu().Select(l => l.paID));
                Assert.Equal(new[] { pa[1] }, sBg.formirajListu().Select(l => l.paID));
                Assert.Equal(new[] { pa[3] }, sO.formirajListu().Select(l => l.paID));
                Assert.Equal(4, sT.Artikala);
                Assert.Equal(4, sP.Artikala);
                Assert.Equal(0, sD.Artikala);
                // Bg holds B-01 alone: 25 at faktorp 10 gives 3 picks, and 25 × 8 gives 200 mass.
                Assert.Equal(3m, sBg.Pikova);
                Assert.Equal(200m, sBg.NetoMasa);
                Assert.Equal(12m, sT.Pikova);
                Assert.Empty(sA.Zadaci);

                var promene = new List<string>();
                sT.PropertyChanged += (s, e) => promene.Add(e.PropertyName);
                // Refresh raises PropertyChanged, including for Artikala.
                sT.Refresh();
                Assert.Contains("Artikala", promene);
                // zadaciStanice has one entry per handheld station in the whole table plus a
                // trailing entry without a station. None has picks before distribution.
                int stanica = Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM [dbo].[Stanice] WHERE [sttpID] = 2"));
                Assert.Equal(stanica + 1, sT.zadaciStanice.Count);
                Assert.True(sT.zadaciStanice.All(i => i.pikova == null));
                Assert.Null(sT.zadaciStanice.Last().stanica);

                // MSLOTTIP.none and MPODELA.none match anything: all seven slots, five of them
                // magacin, and only Bl as donji.
                Assert.Equal(7, z.GetSlots(MSlot.MSLOTTIP.none, MSlot.MPODELA.none).Length);
                Assert.Equal(5, z.GetSlots(MSlot.MSLOTTIP.magacin, MSlot.MPODELA.none).Length);
                Assert.Equal(new[] { sBl }, z.GetSlots(MSlot.MSLOTTIP.none, MSlot.MPODELA.donji));
                // The extra true leaves out D, which holds no lines. After D is removed, the plain
                // call returns the same two slots.
                Assert.Equal(new[] { sA, sO }, z.GetSlots(MSlot.MSLOTTIP.magacin, MSlot.MPODELA.komplet, true));
                z.RemoveSlot(sD);
                Assert.Null(z.GetSlot("D"));
                Assert.Equal(new[] { sA, sO }, z.GetSlots(MSlot.MSLOTTIP.magacin, MSlot.MPODELA.komplet));

                // A donji slot without a split value is accepted here and rejected only when its
                // list is built.
                MSlot los = z.AddSlot("X", "X-", MSlot.MSLOTTIP.magacin, MSlot.MPODELA.donji, null);
                Assert.Equal("Slot nije ispravno konfigurisan.", Assert.Throws<Exception>(() => los.formirajListu()).Message);
                z.ClearSlots();
                // After ClearSlots, GetSlots returns null rather than an empty array.
                Assert.Null(z.GetSlots(MSlot.MSLOTTIP.none, MSlot.MPODELA.none));
                sT.Dispose();
                sP.Dispose();
            }
        }

        [Fact]
        public void DistributionOverTwoStationsThenHandOverRemoveAndReset()
        {
            int[] pa;
            var p = NovaPorudzbina(2, out pa);
            var st1 = TestDb.Add(new Stanice { nazivStanice = TestDb.Unique("S"), sttpID = 2 });
            var st2 = TestDb.Add(new Stanice { nazivStanice = TestDb.Unique("S"), sttpID = 2 });
            using (var z = new AktivniZadaci())
            {
                // Without a loaded order, hand-over fails with this message first.
                Assert.Equal("Nije odabrana aktivna porudžbina.", Assert.Throws<Exception>(() => z.dodeliNaIzvrsenje()).Message);
                Ucitaj(z, p.pID);
                MSlot sB = z.AddSlot("B", "Regal B", "B-", MSlot.MSLOTTIP.magacin, MSlot.MPODELA.komplet, null);
                MSlot sO = z.AddSlot("O", "Ostalo", null, MSlot.MSLOTTIP.magacin, MSlot.MPODELA.komplet, null);
                // Slots alone are not enough; every line must have a station before hand-over.
                Assert.Equal("Nisu raspodeljene sve linije.", Assert.Throws<Exception>(() => z.dodeliNaIzvrsenje()).Message);
                // Stations are taken from this instance's _svestanice rather than from the objects
                // TestDb returned.
                Stanice s1 = z._svestanice.Single(s => s.stnID == st1.stnID), s2 = z._svestanice.Single(s => s.stnID == st2.stnID);
                var stanice = new List<ZadaciStanice> { new ZadaciStanice { stanica = s1 }, new ZadaciStanice { stanica = s2 } };

                // B: 3 + 2 picks, 3 for each station; the rest: 3 + 4 picks, 4 for each station.
                z.procesuirajRaspodelu(stanice);
                // In B, pa[1] (3 picks) goes to s1 and pa[2] (2 picks) to s2. In O, pa[0] and
                // pa[3] both go to s1, so O has one station entry with 3 + 4 = 7 picks. pa[4] gets
                // no task row.
                Assert.Equal(new object[] { s1.stnID, s1.stnID, s2.stnID, s1.stnID, null }, pa.Select(Stanica));
                Assert.Equal(new[] { s1.stnID, s2.stnID }, sB.zadaciStanice.Select(i => i.stanica.stnID));
                Assert.Equal(new decimal?[] { 3, 2 }, sB.zadaciStanice.Select(i => i.pikova));
                Assert.Equal(new decimal?[] { 200, 10 }, sB.zadaciStanice.Select(i => i.netoMasa));
                Assert.Equal(7m, sO.zadaciStanice.Single().pikova);
                var agr = z.pribaviPorudzbinu(p.pID);
                Assert.True(agr.imaZadataka);
                Assert.Equal((byte?)0, agr.maxStatus);

                // Hand-over moves the task lines to status 1.
                z.dodeliNaIzvrsenje();
                Assert.Equal(1, z.dobaviMaxStatus());
                Assert.Equal(1, Convert.ToInt32(TestDb.Scalar("SELECT MIN([zstID]) FROM [dbo].[PorudzbineZadaciLinije] WHERE [paID] = @p0", pa[2])));
                // Sets the status that dobaviMaxStatus reads. With it above 0, a new hand-over is
                // refused.
                z.resetujStanjaZadataka(2);
                Assert.Equal(2, z.dobaviMaxStatus());
                Assert.Equal("Neke ili sve linije porudžbine su već na izvršenju.", Assert.Throws<Exception>(() => z.dodeliNaIzvrsenje()).Message);
                z.resetujStanjaZadataka(0);
                Assert.Equal(0, z.dobaviMaxStatus());

                // Taking station 1 off slot B moves its lines to station 2; slot O goes to no station.
                z.ukloniZadatke(sB, sB.zadaciStanice.First(i => i.stanica.stnID == s1.stnID));
                // An entry without a station leaves O's task rows in place with stnID DBNull.
                z.procesuirajRaspodelu(new List<MSlot> { sO }, new List<ZadaciStanice> { new ZadaciStanice() });
                Assert.Equal(new object[] { DBNull.Value, s2.stnID, s2.stnID, DBNull.Value, null }, pa.Select(Stanica));

                // With false, all four task lines come back in pa order, with slot description,
                // picks and mass (3×2, 25×8, 10×1, 4×3).
                var pregled = z.pregledKomplet(false);
                Assert.Equal(pa.Take(4), pregled.Select(i => i.paID));
                Assert.Equal(new[] { "Ostalo", "Regal B", "Regal B", "Ostalo" }, pregled.Select(i => i.slot));
                Assert.Equal(new int?[] { 3, 3, 2, 4 }, pregled.Select(i => i.pikova));
                Assert.Equal(new decimal?[] { 6, 200, 10, 12 }, pregled.Select(i => i.ukMasa));
                // With true, only lines without a station come back, here O's pa[0] and pa[3].
                var rucno = z.pregledKomplet(true);
                Assert.Equal(new[] { pa[0], pa[3] }, rucno.Select(i => i.paID));
                Assert.Equal("C-01", rucno[1].adrpolice);

                // Deletes every task row of the order, resets the status to 0 and clears the
                // slots' task lists.
                z.ukloniSveZadatke();
                Assert.All(pa, id => Assert.Null(Stanica(id)));
                Assert.Equal(0, z.dobaviMaxStatus());
                Assert.Empty(sB.Zadaci);
                Assert.Empty(z.pregledKomplet(false));

                // A task line taken off elsewhere: the distribution says it failed, and the next one is saved.
                z.procesuirajRaspodelu(stanice);
                // With pa[1]'s task row deleted outside the instance, the next distribution
                // throws. The one after that succeeds and restores the first assignment.
                TestDb.Scalar("DELETE FROM [dbo].[PorudzbineZadaciLinije] WHERE [paID] = @p0", pa[1]);
                Assert.ThrowsAny<Exception>(() => z.procesuirajRaspodelu(stanice));
                z.procesuirajRaspodelu(stanice);
                Assert.Equal(new object[] { s1.stnID, s1.stnID, s2.stnID, s1.stnID, null }, pa.Select(Stanica));
            }
        }

        [Fact]
        public void SyncPorudzbineAddsDropsAndRefetchesOrders()
        {
            int[] pa;
            var p1 = NovaPorudzbina(2, out pa);
            using (var z = new AktivniZadaci())
            {
                // The returned list is live: syncPorudzbine adds and drops entries in this same
                // object.
                var lista = z.pribaviListuPorudzbina();
                z.ucitajPorudzbinu(lista.Single(i => i.porudzbina.pID == p1.pID).porudzbina);
                var p2 = NovaPorudzbina(3, out pa);
                var poruke = new List<object>();
                // The confirmation records its first argument, which the assertion shows is the
                // order id, and always answers true.
                AktivniZadaci.SyncConfirmation conf = (e, m, o) => { poruke.Add(e); return true; };

                // A new order with stID 3 is added without asking for confirmation.
                z.syncPorudzbine(new[] { p2.pID }, int.MaxValue, conf);
                Assert.Contains(lista, i => i.porudzbina.pID == p2.pID);
                Assert.Empty(poruke);

                TestDb.Scalar("UPDATE [dbo].[PorudzbineSignalling] SET [stID] = 4 WHERE [pID] = @p0", p1.pID);
                // The loaded order now has stID 4. Sync asks once about p1.pID and, once
                // confirmed, drops it from the list.
                z.syncPorudzbine(new[] { p1.pID }, int.MaxValue, conf);
                Assert.Equal(new object[] { p1.pID }, poruke);
                Assert.DoesNotContain(lista, i => i.porudzbina.pID == p1.pID);

                var p3 = NovaPorudzbina(2, out pa);
                // Null ids with 0 still pick up the new order p3.
                z.syncPorudzbine(null, 0, conf);
                Assert.Contains(lista, i => i.porudzbina.pID == p3.pID);
            }
        }

        [Fact]
        public void PollerReportsChangedOrderLinesAndTasksAfterItsBaseline()
        {
            int[] pa;
            var p = NovaPorudzbina(2, out pa);
            // A task row exists before polling starts, so its later deletion counts as a change.
            TestDb.Scalar("INSERT INTO [dbo].[PorudzbineZadaciLinije] ([paID], [zstID]) VALUES (@p0, 0)", pa[0]);
            var dogadjaji = new List<ZadaciChangeArgs>();
            var stigao = new AutoResetEvent(false);
            // Disposal sits in finally, so polling stops even when an assertion fails.
            var poller = new ZadaciChangePoller(true, true, true, 1);
            Action uObradi = null;
            // The handler runs on the poller's thread while the test waits, hence the lock around
            // dogadjaji; uObradi runs at most once.
            poller.gotChanges += (s, e) => { var a = uObradi; uObradi = null; a?.Invoke(); lock (dogadjaji) dogadjaji.Add(e); stigao.Set(); };
            try
            {
                poller.startPolling();
                // Rows present at start are the baseline and raise nothing.
                Assert.False(stigao.WaitOne(2500));

                // One changed order line gives only the linije flag and its paID, with null pIDs
                // and zpaIDs, plus the total PorudzbineRazmena row count.
                TestDb.Scalar("UPDATE [dbo].[PorudzbineRazmena] SET [trazeno] = 7 WHERE [paID] = @p0", pa[1]);
                Assert.True(stigao.WaitOne(10000));
                ZadaciChangeArgs e1;
                lock (dogadjaji) e1 = dogadjaji.Single();
                Assert.Equal(ZadaciChangePoller.CHANGED_ENTITY.linije, e1.changeFlags);
                Assert.Equal(new[] { pa[1] }, e1.paIDs);
                Assert.Null(e1.pIDs);
                Assert.Null(e1.zpaIDs);
                Assert.Equal(Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM [dbo].[PorudzbineRazmena]")), e1.PLlinecount);
                Assert.False(stigao.WaitOne(2500));

                // A deleted task line leaves no newer version; the lower row count reports it.
                int zadataka = Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM [dbo].[PorudzbineZadaciLinije]"));
                // zpaIDs stays null, and PZlinecount dropping by one is the only trace of the
                // deletion.
                TestDb.Scalar("DELETE FROM [dbo].[PorudzbineZadaciLinije] WHERE [paID] = @p0", pa[0]);
                Assert.True(stigao.WaitOne(10000));
                ZadaciChangeArgs e2;
                lock (dogadjaji) e2 = dogadjaji.Last();
                Assert.Equal(ZadaciChangePoller.CHANGED_ENTITY.zadaci, e2.changeFlags);
                Assert.Null(e2.zpaIDs);
                Assert.Equal(zadataka - 1, e2.PZlinecount);

                // While stopped, the poller reports nothing for a change to the order's stID, and
                // the count stays at two events.
                poller.stopPolling();
                TestDb.Scalar("UPDATE [dbo].[PorudzbineSignalling] SET [stID] = 3 WHERE [pID] = @p0", p.pID);
                Assert.False(stigao.WaitOne(2500));
                lock (dogadjaji) Assert.Equal(2, dogadjaji.Count);

                // Started again, the poller reports the next change, and a line changed while its
                // handler runs comes on the next cycle.
                poller.startPolling();
                // Set before the triggering update, so the handler for the pa[1] change writes
                // pa[0]; that write arrives as a separate later event.
                uObradi = () => TestDb.Scalar("UPDATE [dbo].[PorudzbineRazmena] SET [trazeno] = 9 WHERE [paID] = @p0", pa[0]);
                TestDb.Scalar("UPDATE [dbo].[PorudzbineRazmena] SET [trazeno] = 8 WHERE [paID] = @p0", pa[1]);
                Assert.True(stigao.WaitOne(10000));
                lock (dogadjaji) Assert.Equal(new[] { pa[1] }, dogadjaji.Last().paIDs);
                Assert.True(stigao.WaitOne(10000));
                lock (dogadjaji) Assert.Equal(new[] { pa[0] }, dogadjaji.Last().paIDs);
            }
            finally
            {
                // Called twice in a row, so a second Dispose must not throw.
                poller.Dispose();
                poller.Dispose();
            }
        }
    }
}
