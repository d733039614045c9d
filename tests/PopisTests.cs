/*
 * Integration tests for AktivniPopisi and PopisChangePoller. AktivniPopisi keeps the active counts
 * in ListaPopisa and a current count, trenutniPopis, with its lines and stations, and its sync
 * methods fold in rows written elsewhere. PopisChangePoller raises gotChanges as such rows appear.
 * Helpers write articles, stations and count lines straight to the database, and the tests then
 * check both the in-memory lists and the stored rows. Tests that read lines or stations set
 * trenutniPopis first. Each AktivniPopisi and each poller is disposed at the end of its test.
 */
using System;
using System.Linq;
using SolviTec;
using SolviTec.Popis;
using Xunit;

namespace MSW.Tests
{
    public class PopisTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so TestDb.UsePreferences runs before every
        /// test.
        /// </summary>
        public PopisTests() { TestDb.UsePreferences(); }

        /// <summary>
        /// Adds a count through dodajNoviPopis and finds it in ListaPopisa by its unique name. This
        /// relies on dodajNoviPopis putting the new count straight into the list.
        /// </summary>
        static PopisiAgregat NoviPopis(AktivniPopisi ap, string lokacija = "Magacin 1")
        {
            string naziv = TestDb.Unique("Popis");
            ap.dodajNoviPopis(naziv, lokacija);
            return ap.ListaPopisa.Single(p => p.popis.naziv == naziv);
        }

        /// <summary>
        /// adr and adr2 become adrpolice and adrpolice2. Lines counted at these addresses come back
        /// with adrStatus 1 and 2, and lines at any other address come back with 255.
        /// </summary>
        static Artikli NoviArtikal(string adr, string adr2)
        {
            var jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("J") });
            return TestDb.Add(new Artikli { artikal = TestDb.Unique("A"), opis = "Kutija", bjmID = jm.jmID, adrpolice = adr, adrpolice2 = adr2 });
        }

        /// <summary>
        /// sttpID defaults to 2. A station created with sttpID 1 is left out of getStanice.
        /// </summary>
        static Stanice NovaStanica(byte sttpID = 2)
        {
            return TestDb.Add(new Stanice { nazivStanice = TestDb.Unique("T"), sttpID = sttpID });
        }

        /// <summary>A counted line as a handheld terminal writes it, from its own connection.</summary>
        static int Linija(int popID, int artID, string adr, decimal? kol, short? stnID = null, byte zstID = 4)
        {
            // The CASTs fix the types of @p3 and @p5 whether a value or a null is passed, and the
            // OUTPUT clause returns the new popaID as the scalar.
            return (int)TestDb.Scalar("INSERT INTO PopisiLinijeZadaci ([popID], [artID], adrpolice, kolicina, tzapoceto, [stnID], [zstID]) " +
                "OUTPUT inserted.[popaID] VALUES (@p0, @p1, @p2, CAST(@p3 AS decimal(18,3)), @p4, CAST(@p5 AS smallint), @p6)", popID, artID, adr, kol, DateTime.Now, stnID, zstID);
        }

        [Fact]
        public void DodajNoviPopisGaStavljaNaListu()
        {
            using (var ap = new AktivniPopisi())
            {
                var pa = NoviPopis(ap, "Hala B");
                Assert.Equal("Hala B", pa.popis.lokacija);
                // A new count starts with stID 1 and no lines.
                Assert.Equal(1, pa.popis.stID);
                Assert.Equal(0, pa.brojLinijaPopisa);

                // dodajNoviPopis throws ArgumentException with exactly these messages for a
                // whitespace-only name and for a null location.
                var x = Assert.Throws<ArgumentException>(() => ap.dodajNoviPopis("  ", "Hala B"));
                Assert.Equal("Obavezno je navesti naziv dokumenata.", x.Message);
                x = Assert.Throws<ArgumentException>(() => ap.dodajNoviPopis(TestDb.Unique("P"), null));
                Assert.Equal("Obavezno je uneti lokaciju.", x.Message);
            }
        }

        [Fact]
        public void ListaPopisaDrziAktivnePopiseSaCiframa()
        {
            var art = NoviArtikal("A1", "B1");
            using (var ap = new AktivniPopisi())
            {
                var pa = NoviPopis(ap);
                var zatvoren = NoviPopis(ap);
                // l1 at task status 2 and l2 at task status 4 give minZstatus 2 and maxZstatus 4.
                // minZversion and maxZversion carry the version bytes of the line holding each
                // extreme. Setting stID 4 on the other count drops it on refresh.
                int l1 = Linija(pa.popis.popID, art.artID, "A1", 3, zstID: 2);
                int l2 = Linija(pa.popis.popID, art.artID, "A1", 4, zstID: 4);
                TestDb.Scalar("UPDATE Popisi SET [stID] = 4 WHERE [popID] = @p0", zatvoren.popis.popID);

                ap.osveziListuPopisa();
                Assert.DoesNotContain(ap.ListaPopisa, p => p.popis.popID == zatvoren.popis.popID);
                pa = ap.ListaPopisa.Single(p => p.popis.popID == pa.popis.popID);
                Assert.Equal(2, pa.brojLinijaPopisa);
                Assert.Equal((byte)2, pa.minZstatus);
                Assert.Equal((byte)4, pa.maxZstatus);
                Assert.Equal((byte[])TestDb.Scalar("SELECT version FROM PopisiLinijeZadaci WHERE [popaID] = @p0", l1), pa.minZversion);
                Assert.Equal((byte[])TestDb.Scalar("SELECT version FROM PopisiLinijeZadaci WHERE [popaID] = @p0", l2), pa.maxZversion);
                var ids = ap.ListaPopisa.Select(p => p.popis.popID).ToList();
                // ListaPopisa is ordered by ascending popID.
                Assert.Equal(ids.OrderBy(i => i), ids);
            }
        }

        [Fact]
        public void IzmeniIBrisiPopis()
        {
            var art = NoviArtikal("A1", null);
            var st = NovaStanica();
            using (var ap = new AktivniPopisi())
            {
                var pa = NoviPopis(ap);
                int popID = pa.popis.popID;
                ap.izmeniPopis(popID, "Novi naziv", "Hala C");
                Assert.Equal("Hala C", TestDb.Scalar("SELECT lokacija FROM Popisi WHERE [popID] = @p0", popID));
                Assert.Equal("Novi naziv", ap.ListaPopisa.Single(p => p.popis.popID == popID).popis.naziv);

                // Unlike dodajNoviPopis, izmeniPopis throws a plain Exception whose message
                // contains, rather than equals, the validation text. A null id is refused the same
                // way.
                var x = Assert.Throws<Exception>(() => ap.izmeniPopis(popID, " ", "Hala C"));
                Assert.Contains("Obavezno je navesti naziv dokumenata.", x.Message);
                x = Assert.Throws<Exception>(() => ap.izmeniPopis(null, "Naziv", "Hala C"));
                Assert.Contains("ID dokumenata nije dostavljen.", x.Message);

                // the count goes with its lines and stations
                Linija(popID, art.artID, "A1", 2, st.stnID);
                TestDb.Add(new PopisiStanice { popID = popID, stnID = st.stnID, dodeljen = DateTime.Now });
                // brisiPopis(null) must return without throwing. The real delete removes the count
                // from Popisi and from ListaPopisa even though it still has a line and a station
                // assignment.
                ap.brisiPopis(null);
                ap.brisiPopis(popID);
                Assert.Null(TestDb.Scalar("SELECT [popID] FROM Popisi WHERE [popID] = @p0", popID));
                Assert.DoesNotContain(ap.ListaPopisa, p => p.popis.popID == popID);
            }
        }

        [Fact]
        public void ZakljuciPopisGaPredajeNavu()
        {
            var a1 = NoviArtikal("A1", "B1");
            var a2 = NoviArtikal("C1", null);
            var st = NovaStanica();
            using (var ap = new AktivniPopisi())
            {
                var pa = NoviPopis(ap);
                int popID = pa.popis.popID;
                // Worked totals: a1 at A1 gets 3 + 4.5 = 7.5, a1 at X9 gets 2, and a2 at C1 gets
                // 5. The a2 line with a null quantity adds nothing to the 5 and produces no row of
                // its own, so three rows are handed over.
                Linija(popID, a1.artID, "A1", 3, st.stnID);
                Linija(popID, a1.artID, "A1", 4.5m, st.stnID);
                Linija(popID, a1.artID, "X9", 2, st.stnID);
                Linija(popID, a2.artID, "C1", 5, st.stnID);
                Linija(popID, a2.artID, "C1", null, st.stnID);

                ap.zakljuciPopis(pa);
                // After zakljuciPopis the count has stID 5, and the calls below are refused.
                Assert.Equal((byte)5, Convert.ToByte(TestDb.Scalar("SELECT [stID] FROM Popisi WHERE [popID] = @p0", popID)));
                Assert.Equal(3, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM NAV_PopisiPredaja WHERE [popID] = @p0", popID)));
                Assert.Equal(7.5m, TestDb.Scalar("SELECT kolicina FROM NAV_PopisiPredaja WHERE [popID] = @p0 AND artikal = @p1 AND adrpolice = 'A1'", popID, a1.artikal));
                Assert.Equal(5m, TestDb.Scalar("SELECT kolicina FROM NAV_PopisiPredaja WHERE [popID] = @p0 AND artikal = @p1", popID, a2.artikal));

                // handed over: no more edits, deletion or a second hand-over
                var x = Assert.Throws<Exception>(() => ap.izmeniPopis(popID, "Drugi", "Hala"));
                Assert.Contains("već poslat u NAVision", x.Message);
                x = Assert.Throws<Exception>(() => ap.brisiPopis(popID));
                Assert.Contains("već poslat u NAVision", x.Message);
                // A second zakljuciPopis fails with a message starting with this text and writes
                // nothing, so the row count stays 3. The unchanged name confirms that izmeniPopis
                // was refused too.
                x = Assert.Throws<Exception>(() => ap.zakljuciPopis(pa));
                Assert.StartsWith("Pojavio se problem prilikom predaje", x.Message);
                Assert.Equal(3, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM NAV_PopisiPredaja WHERE [popID] = @p0", popID)));
                Assert.Equal(pa.popis.naziv, TestDb.Scalar("SELECT naziv FROM Popisi WHERE [popID] = @p0", popID));
            }
        }

        [Fact]
        public void StaniceSeDodeljujuPopisu()
        {
            var st = NovaStanica();
            var racunar = NovaStanica(1);
            using (var ap = new AktivniPopisi())
            {
                var pa = NoviPopis(ap);
                var drugi = NoviPopis(ap);
                var predat = NoviPopis(ap);
                // pa is re-read so the test works on the instance now held in ListaPopisa after
                // two more counts were added.
                pa = ap.ListaPopisa.Single(p => p.popis.popID == pa.popis.popID);
                // st is assigned to two other counts, and one of them is then set to stID 5.
                // dokumenata counts only the other one, giving 1.
                TestDb.Add(new PopisiStanice { popID = drugi.popis.popID, stnID = st.stnID, dodeljen = DateTime.Now },
                           new PopisiStanice { popID = predat.popis.popID, stnID = st.stnID, dodeljen = DateTime.Now });
                TestDb.Scalar("UPDATE Popisi SET [stID] = 5 WHERE [popID] = @p0", predat.popis.popID);
                ap.trenutniPopis = pa;

                var sa = ap.getStanice().Single(s => s.stnID == st.stnID);
                Assert.DoesNotContain(ap.getStanice(), s => s.stnID == racunar.stnID);
                Assert.False(sa.dodeljena);
                Assert.Equal(1, sa.dokumenata);

                // Activation is read back from pa.stanice, where dokumenata becomes 2. Activating
                // the same station a second time throws.
                ap.actDeactStanicu(true, sa);
                sa = pa.stanice.Single(s => s.stnID == st.stnID);
                Assert.True(sa.dodeljena);
                Assert.False(sa.nepoznateAdrese);
                Assert.Equal(2, sa.dokumenata);
                var x = Assert.Throws<Exception>(() => ap.actDeactStanicu(true, sa));
                Assert.Contains("već dodeljen", x.Message);

                // The flag is stored in the nepAdrese column of the PopisiStanice row as well as
                // on the in-memory station.
                ap.postaviNepoznateAdrese(true, sa);
                Assert.True(pa.stanice.Single(s => s.stnID == st.stnID).nepoznateAdrese);
                Assert.Equal(true, TestDb.Scalar("SELECT [nepAdrese] FROM PopisiStanice WHERE [popID] = @p0 AND [stnID] = @p1", pa.popis.popID, st.stnID));

                // Deactivation drops dokumenata back to 1. After that, a second deactivation
                // throws, and so does setting unknown addresses on the inactive station.
                ap.actDeactStanicu(false, sa);
                sa = pa.stanice.Single(s => s.stnID == st.stnID);
                Assert.False(sa.dodeljena);
                Assert.Equal(1, sa.dokumenata);
                x = Assert.Throws<Exception>(() => ap.actDeactStanicu(false, sa));
                Assert.Contains("ne postoji na listi", x.Message);
                x = Assert.Throws<Exception>(() => ap.postaviNepoznateAdrese(true, sa));
                Assert.Contains("Popis nije aktivan na datoj stanici.", x.Message);
            }
        }

        [Fact]
        public void LinijePopisaPoAdresi()
        {
            var art = NoviArtikal("A1", "B2");
            var st = NovaStanica();
            using (var ap = new AktivniPopisi())
            {
                var pa = NoviPopis(ap);
                int prim = Linija(pa.popis.popID, art.artID, "A1", 3, st.stnID);
                int sek = Linija(pa.popis.popID, art.artID, "B2", 4, st.stnID);
                int nep = Linija(pa.popis.popID, art.artID, "C3", 5, st.stnID);
                ap.trenutniPopis = pa;

                // The three lines sit at the primary address, the secondary address and an
                // unlisted address, giving adrStatus 1, 2 and 255 with the matching text, plus
                // station name and id.
                var linije = ap.getLinijePopisa();
                Assert.Equal(3, linije.Count);
                var l = linije.Single(i => i.popaID == prim);
                Assert.Equal((byte)1, l.adrStatus);
                Assert.Equal("Primarna", l.adrStatusString);
                Assert.Equal(art.artikal, l.artikal);
                Assert.Equal(3m, l.kolicina);
                Assert.Equal(st.nazivStanice, l.stanica);
                Assert.Equal(st.stnID, l.stnID);
                Assert.Equal(2, linije.Single(i => i.popaID == sek).adrStatus);
                Assert.Equal("Sekundarna", linije.Single(i => i.popaID == sek).adrStatusString);
                Assert.Equal(255, linije.Single(i => i.popaID == nep).adrStatus);
                Assert.Equal("Nepoznata", linije.Single(i => i.popaID == nep).adrStatusString);
            }
        }

        [Fact]
        public void SyncPopisaLinijaIStanica()
        {
            var art = NoviArtikal("A1", "B2");
            var st = NovaStanica();
            using (var ap = new AktivniPopisi())
            {
                var pa = NoviPopis(ap);
                var zatvoren = NoviPopis(ap);
                var obrisan = NoviPopis(ap);
                pa = ap.ListaPopisa.Single(p => p.popis.popID == pa.popis.popID);
                ap.trenutniPopis = pa;
                int l1 = Linija(pa.popis.popID, art.artID, "A1", 3, st.stnID);
                // Loading the lines now puts the object prva into pa.linije, which the sync below
                // must update in place.
                ap.getLinijePopisa();

                // written elsewhere: a new count, a closed count, a new and a changed line, a station
                var novi = TestDb.Add(new Popisi { naziv = TestDb.Unique("Popis"), lokacija = "Hala", stID = 1, tzapoceto = DateTime.Now });
                TestDb.Scalar("UPDATE Popisi SET [stID] = 4 WHERE [popID] = @p0", zatvoren.popis.popID);
                // The first argument lists changed popIDs: the count added elsewhere is brought
                // in, and the one whose stID became 4 is dropped.
                ap.syncPopise(new[] { zatvoren.popis.popID, novi.popID }, ap.ListaPopisa.Count);
                Assert.Contains(ap.ListaPopisa, p => p.popis.popID == novi.popID);
                Assert.DoesNotContain(ap.ListaPopisa, p => p.popis.popID == zatvoren.popis.popID);

                int l2 = Linija(pa.popis.popID, art.artID, "B2", 4, st.stnID);
                int tudja = Linija(novi.popID, art.artID, "A1", 1, st.stnID);
                TestDb.Scalar("UPDATE PopisiLinijeZadaci SET kolicina = 8 WHERE [popaID] = @p0", l1);
                var prva = pa.linije.Single(i => i.popaID == l1);
                // The ids include tudja, which belongs to another count, so only two lines are
                // kept. l1 is updated in the same object, so prva shows 8. l2 is added with its
                // address status and station filled in.
                ap.syncPopisLinije(new[] { l1, l2, tudja }, null);
                Assert.Equal(2, pa.linije.Count);
                Assert.Equal(8m, prva.kolicina);
                var druga = pa.linije.Single(i => i.popaID == l2);
                Assert.Equal(2, druga.adrStatus);
                Assert.Equal(st.nazivStanice, druga.stanica);

                // fewer lines than the current count shows: its lines are read again
                TestDb.Scalar("DELETE FROM PopisiLinijeZadaci WHERE [popaID] = @p0", l2);
                ap.syncPopisLinije(null, pa.linije.Count - 1);
                Assert.Equal(new[] { l1 }, pa.linije.Select(i => i.popaID));

                TestDb.Add(new PopisiStanice { popID = pa.popis.popID, stnID = st.stnID, dodeljen = DateTime.Now });
                // With both arguments null, the new assignment is picked up and the station shows
                // as assigned on the current count.
                ap.syncPopiseStanice(null, null);
                Assert.True(pa.stanice.Single(s => s.stnID == st.stnID).dodeljena);

                // fewer counts than listed: the list is read again
                TestDb.Scalar("DELETE FROM Popisi WHERE [popID] = @p0", obrisan.popis.popID);
                // obrisan disappears, while novi, which the earlier sync brought in, stays.
                ap.syncPopise(null, ap.ListaPopisa.Count - 1);
                Assert.DoesNotContain(ap.ListaPopisa, p => p.popis.popID == obrisan.popis.popID);
                Assert.Contains(ap.ListaPopisa, p => p.popis.popID == novi.popID);
            }
        }

        [Fact]
        public void NoviPopisIzSyncaOstavljaTrenutniUpotrebljiv()
        {
            var st = NovaStanica();
            using (var ap = new AktivniPopisi())
            {
                var pa = NoviPopis(ap);
                ap.trenutniPopis = pa;
                var novi = TestDb.Add(new Popisi { naziv = TestDb.Unique("Popis"), lokacija = "Hala", stID = 1, tzapoceto = DateTime.Now });
                // After syncPopise brings in a count from elsewhere, pa as trenutniPopis must
                // still accept station activation and closing. Activation shows in pa.stanice, and
                // closing sets stID 5.
                ap.syncPopise(new[] { novi.popID }, ap.ListaPopisa.Count);
                Assert.Contains(ap.ListaPopisa, p => p.popis.popID == novi.popID);

                ap.actDeactStanicu(true, ap.getStanice().Single(s => s.stnID == st.stnID));
                Assert.True(pa.stanice.Single(s => s.stnID == st.stnID).dodeljena);
                ap.zakljuciPopis(pa);
                Assert.Equal((byte)5, Convert.ToByte(TestDb.Scalar("SELECT [stID] FROM Popisi WHERE [popID] = @p0", pa.popis.popID)));
            }
        }

        [Fact]
        public void PollerJavljaLinijuSaTerminala()
        {
            var art = NoviArtikal("A1", null);
            var st = NovaStanica();
            var pop = TestDb.Add(new Popisi { naziv = TestDb.Unique("Popis"), lokacija = "Hala", stID = 1, tzapoceto = DateTime.Now });
            // The BlockingCollection lets the test wait for raised events with TryTake timeouts:
            // 2.5 s where none may come, 10 s where one must.
            var dogadjaji = new System.Collections.Concurrent.BlockingCollection<PopisChangeArgs>();
            using (var poller = new PopisChangePoller(true, true, true, true, 1))
            {
                Action uObradi = null;
                // The handler takes uObradi and clears it before invoking it. A hook set by the
                // test therefore runs inside exactly one handler call, before that call's event is
                // queued.
                poller.gotChanges += (s, e) => { var a = uObradi; uObradi = null; a?.Invoke(); dogadjaji.Add(e); };
                poller.startPolling();
                PopisChangeArgs e1;
                // With nothing written yet, no event may arrive within 2.5 s.
                Assert.False(dogadjaji.TryTake(out e1, 2500));

                int popaID = Linija(pop.popID, art.artID, "A1", 6, st.stnID);
                Assert.True(dogadjaji.TryTake(out e1, 10000));
                // changeFlags is exactly popisilinije, popaIDs holds only the new line, and
                // PLlinecount equals the row count of the whole table.
                Assert.Equal(PopisChangePoller.CHANGED_ENTITY.popisilinije, e1.changeFlags);
                Assert.Equal(new[] { popaID }, e1.popaIDs);
                Assert.Equal(Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM PopisiLinijeZadaci")), e1.PLlinecount);

                TestDb.Add(new PopisiStanice { popID = pop.popID, stnID = st.stnID, dodeljen = DateTime.Now });
                Assert.True(dogadjaji.TryTake(out e1, 10000));
                // The assignment raises popisistanice with a single popstIDs entry carrying this
                // popID and stnID.
                Assert.Equal(PopisChangePoller.CHANGED_ENTITY.popisistanice, e1.changeFlags);
                var ps = Assert.Single(e1.popstIDs);
                Assert.Equal(pop.popID, ps.popID);
                Assert.Equal(st.stnID, ps.stnID);

                // A line added while the handler runs comes on the next cycle.
                int druga = 0;
                uObradi = () => druga = Linija(pop.popID, art.artID, "A1", 2, st.stnID);
                // The location change raises popisi, and during that handler the hook adds druga.
                // The next event is popisilinije with only druga, and then nothing more arrives
                // for 2.5 s.
                TestDb.Scalar("UPDATE Popisi SET [lokacija] = 'Magacin' WHERE [popID] = @p0", pop.popID);
                Assert.True(dogadjaji.TryTake(out e1, 10000));
                Assert.Equal(PopisChangePoller.CHANGED_ENTITY.popisi, e1.changeFlags);
                Assert.True(dogadjaji.TryTake(out e1, 10000));
                Assert.Equal(PopisChangePoller.CHANGED_ENTITY.popisilinije, e1.changeFlags);
                Assert.Equal(new[] { druga }, e1.popaIDs);
                Assert.False(dogadjaji.TryTake(out e1, 2500));
            }
        }
    }
}
