/*
 * Drives receiving and picking through AktivniPrijemi and AktivnePorudzbine, then checks the two
 * kinds of reports built from the resulting logs. The activity summaries, CekerActivitySummary and
 * PikerActivitySummary, group a worker's scanned quantity, net mass and time per document. They
 * are narrowed by user, period and module before LoadData runs. The state managers list each
 * signed-in station with its worker, module, open documents and progress; refreshData updates the
 * same RadnikData objects, and noviPodaci is raised only when something changed. Each test signs a
 * station in through TestDb.SignIn, and Dispose signs it out afterwards.
 */
using System;
using System.Linq;
using System.Threading;
using SolviTec;
using SolviTec.AAA;
using SolviTec.LogStateReports;
using SolviTec.Porudzbine;
using SolviTec.Prijem;
using Xunit;
using M = SolviTec.DnevnikTipoviModula.TIPOVIMODULA;
using R = SolviTec.Retdata.Rezultat.statusiRezultata;

namespace MSW.Tests
{
    public class IzvestajiTests : IDisposable
    {
        public IzvestajiTests() { TestDb.UsePreferences(); }

        /// <summary>Signs the station out again, so later tests find it no longer signed in.</summary>
        public void Dispose() { if (AppCredentials.stationID != null && AppCredentials.stnACTlogID != null) Authorization.TryDeauthorizeStation(); }

        /// <summary>
        /// Articles a (netoMasa 0.5) and b (netoMasa 2), and a document with a line of 4 a and a line
        /// of 2 b: a receipt of a supplier delivery, or an order.
        /// </summary>
        sealed class Dokument
        {
            /// <summary>
            /// Only the fields of the chosen kind are filled, dob and prijem for a receipt and
            /// porudzbina for an order; the rest stay null.
            /// </summary>
            public Artikli a, b;
            public PrijemiIsporukeDob dob;
            public PrijemiSignalling prijem;
            public PorudzbineSignalling porudzbina;

            public Dokument(bool prijem)
            {
                var jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("K") });
                a = TestDb.Add(new Artikli { artikal = TestDb.Unique("A"), bjmID = jm.jmID, faktorp = 1, netoMasa = 0.5m, adrpolice = "A-01" });
                b = TestDb.Add(new Artikli { artikal = TestDb.Unique("B"), bjmID = jm.jmID, faktorp = 1, netoMasa = 2m, adrpolice = "A-02" });
                if (prijem)
                {
                    // The delivery comes first because the receipt's header copies its number and
                    // id, and loadOrders later finds the receipt by that number.
                    dob = TestDb.Add(new PrijemiIsporukeDob { brojIsporukeDob = TestDb.Unique("I"), vreme = DateTime.Now });
                    this.prijem = TestDb.Add(new PrijemiSignalling
                    {
                        brojPrijema = TestDb.Unique("P"), stID = 1, tzapoceto = DateTime.Now,
                        PrijemiHederi = new PrijemiHederi { brojIsporukeDob = dob.brojIsporukeDob, priDobID = dob.priDobID }
                    });
                    // The lines are added separately with prID set, after the receipt has its id;
                    // they ask for 4 of a and 2 of b, 6 in all.
                    TestDb.Add(new PrijemiRazmena { prID = this.prijem.prID, brReda = 1, artID = a.artID, jmID = jm.jmID, potrebno = 4 },
                        new PrijemiRazmena { prID = this.prijem.prID, brReda = 2, artID = b.artID, jmID = jm.jmID, potrebno = 2 });
                }
                else
                    porudzbina = TestDb.Add(new PorudzbineSignalling
                    {
                        brojPorudzbine = TestDb.Unique("O"), stID = 1,
                        PorudzbineRazmena = { Linija(1, a, 4), Linija(2, b, 2) }
                    });
            }

            static PorudzbineRazmena Linija(int brReda, Artikli art, decimal trazeno)
            {
                // Each order line gets its own task line with a start time of now.
                return new PorudzbineRazmena { brReda = brReda, artID = art.artID, jmID = art.bjmID.Value, trazeno = trazeno,
                    PorudzbineZadaciLinije = new PorudzbineZadaciLinije { tlzapoceta = DateTime.Now } };
            }
        }

        /// <summary>
        /// Picks this station's row; Single fails the test if the list holds none or more than one.
        /// </summary>
        static RadnikData Stanica(RadniciStanjeManager m) { return m.ListaRadnika.Single(i => i.stnID == AppCredentials.stationID); }

        /// <summary>
        /// Rounds to two places for the percentage asserts, so 66.666… becomes 66.67; a null
        /// progress throws from Value.
        /// </summary>
        static decimal Procenat(decimal? p) { return Math.Round(p.Value, 2); }

        /// <summary>The station signs out: the next refresh drops it from the list.</summary>
        static void SignOutLeavesTheList(RadniciStanjeManager m)
        {
            // The id is read first because signing out clears AppCredentials.stationID.
            short stnID = AppCredentials.stationID.Value;
            Assert.True(Authorization.TryDeauthorizeStation());
            m.refreshData();
            Assert.DoesNotContain(m.ListaRadnika, i => i.stnID == stnID);
        }

        [Fact]
        public void ReceivingShowsInTheCheckerSummaryNarrowedByUserDateAndModule()
        {
            var d = new Dokument(prijem: true);
            TestDb.SignIn(1, M.Prijem);
            short uID = Authorization.credentials.uID;
            string ime = Authorization.credentials.username;
            int dokLogID;
            var ap = new AktivniPrijemi();
            try
            {
                ap.loadOrders(d.dob.brojIsporukeDob);
                // dokLogID is read while the receipt is still loaded, because the log rows below
                // are found by it.
                dokLogID = ap.Prijemi[d.prijem.prID].dokLogID.Value;
                // 3 of a and 2 of b are received: 5 pieces, and 3 × 0.5 + 2 × 2 = 5.5 of net mass.
                Assert.Equal(R.sveOK, ap.ubaciArtikal(d.a.artID, 3).status);
                Assert.Equal(R.sveOK, ap.ubaciArtikal(d.b.artID, 2).status);
            }
            finally { ap.Dispose(); }
            // The scans were an hour ago, 7:30 apart.
            DateTime t0 = DateTime.Now.AddHours(-1);
            // Drops the sub-second ticks, so 10:15:30.7 becomes 10:15:30. The times written and
            // the periods built from t0 then fall on whole seconds, and the expected durations
            // come out exact.
            t0 = t0.AddTicks(-(t0.Ticks % TimeSpan.TicksPerSecond));
            // Lines of article a get time t0 and lines of b get t0 + 450 s, which gives the
            // document its 450 s span.
            TestDb.Scalar("UPDATE [dbo].[DnevnikModifikacijaLinija] SET [vreme] = CASE WHEN [linID] IN (SELECT [praID] FROM [dbo].[PrijemiRazmena] " +
                "WHERE [artID] = @p1) THEN @p2 ELSE @p3 END WHERE [dokLogID] = @p0", dokLogID, d.a.artID, t0, t0.AddSeconds(450));

            var s = new CekerActivitySummary { Filter_UID = uID, Filter_StartDate = t0.AddMinutes(-1), Filter_EndDate = DateTime.Now, Filter_VrstaModula = M.SVI };
            // Setting M.SVI stores null, which leaves the module unfiltered.
            Assert.Null(s.Filter_VrstaModula);
            s.LoadData();
            RadnikActivitySummaryData r = Assert.Single(s);
            Assert.Equal(d.prijem.prID, r.DokID);
            Assert.Equal(d.prijem.brojPrijema, r.Dokument);
            Assert.Equal("Prijem", r.NazivModula);
            Assert.Equal(uID, r.UID);
            Assert.Equal(5m, r.Kolicina);
            Assert.Equal(5.5m, r.Masa);
            // Trajanje is the span between the document's first and last change, here 450 s.
            Assert.Equal(TimeSpan.FromSeconds(450), r.Trajanje);
            Assert.Equal(1m, s.BrojDokumenata);
            Assert.Equal(5m, s.UkupnaKolicina);
            Assert.Equal(5.5m, s.UkupnaMasa);
            Assert.Equal(TimeSpan.FromSeconds(450), s.UkupnoTrajanje);
            Assert.Equal(new[] { ime }, s.Korisnici);
            // The module choices are M.SVI followed by the module of the loaded rows, here only
            // Prijem.
            Assert.Equal(new M?[] { M.SVI, M.Prijem }, s.OdaberiviModuli);

            // The period takes only the changes made in it.
            s.Filter_EndDate = t0.AddSeconds(1);
            s.Filter_VrstaModula = M.Prijem;
            s.LoadData();
            // Only the change at t0 falls before t0 + 1 s, which is the 3 of a; with a single
            // change the duration is zero.
            Assert.Equal(3m, Assert.Single(s).Kolicina);
            Assert.Equal(TimeSpan.Zero, s.UkupnoTrajanje);

            s.Filter_StartDate = t0.AddDays(-2);
            s.Filter_EndDate = t0.AddDays(-1);
            s.LoadData();
            Assert.Empty(s);
            Assert.Equal(0m, s.BrojDokumenata);
            Assert.Equal(0m, s.UkupnaMasa);
            // With no rows, the totals are 0 and the user string is empty, not null.
            Assert.Equal("", s.KorisniciSTR);

            // Without dates no period applies, but Izdavanje still excludes the receipt.
            s.Filter_StartDate = s.Filter_EndDate = null;
            s.Filter_VrstaModula = M.Izdavanje;
            s.LoadData();
            Assert.Empty(s);

            s.Filter_VrstaModula = M.SVI;
            // Assigning the null read back keeps the module filter off.
            s.Filter_VrstaModula = s.Filter_VrstaModula;
            // A new worker who scanned nothing yields no rows.
            s.Filter_UID = Convert.ToInt16(TestDb.Scalar("SELECT [uID] FROM [dbo].[Korisnici] WHERE [login] = @p0", TestDb.AddWorker(1)));
            s.LoadData();
            Assert.Empty(s);

            s.Filter_UID = null;
            s.LoadData();
            // Without a user filter, other workers' rows may appear too, so only this one is
            // looked for.
            Assert.Contains(s, i => i.DokID == d.prijem.prID && i.UID == uID);
        }

        [Fact]
        public void PickingShowsInThePickerSummaryWithoutRefusedScans()
        {
            var d = new Dokument(prijem: false);
            TestDb.SignIn(2, M.Odvajanje);
            short uID = Authorization.credentials.uID;
            using (var ap = new AktivnePorudzbine())
            {
                ap.loadOrders(new[] { d.porudzbina.brojPorudzbine });
                // 3 of a and 2 of b are picked: 5 pieces and 5.5 of mass.
                Assert.Equal(R.sveOK, ap.skiniArtikal(d.a.artID, 3, null).status);
                Assert.Equal(R.sveOK, ap.skiniArtikal(d.b.artID, 2, null).status);
                // With 3 of the 4 a taken, 5 more would exceed the order. The scan is refused as
                // previseArtikala and does not enter the summary.
                Assert.Equal(R.previseArtikala, ap.skiniArtikal(d.a.artID, 5, null).status);
            }

            // Only the user filter is set; with no dates or module, the summary takes all of this
            // user's picking.
            var s = new PikerActivitySummary { Filter_UID = uID };
            s.LoadData();
            RadnikActivitySummaryData r = Assert.Single(s);
            Assert.Equal(d.porudzbina.pID, r.DokID);
            Assert.Equal(d.porudzbina.brojPorudzbine, r.Dokument);
            // LogApModID holds the module as its short value.
            Assert.Equal((short)M.Odvajanje, r.LogApModID);
            Assert.Equal(5m, r.Kolicina);
            Assert.Equal(5.5m, r.Masa);
            Assert.True(r.MinVreme <= r.MaxVreme);
            Assert.Equal(new M?[] { M.SVI, M.Odvajanje }, s.OdaberiviModuli);

            s.Filter_VrstaModula = M.Ulaganje;
            s.LoadData();
            Assert.Empty(s);

            // Picking is not the checkers' work.
            var c = new CekerActivitySummary { Filter_UID = uID };
            c.LoadData();
            Assert.Empty(c);
        }

        [Fact]
        public void CheckerStateShowsTheReceivingStationAndRefreshesOnANewScan()
        {
            var d = new Dokument(prijem: true);
            TestDb.SignIn(1, M.Prijem);
            var ap = new AktivniPrijemi();
            var m = new CekerStanjeManager();
            try
            {
                ap.loadOrders(d.dob.brojIsporukeDob);
                ap.ubaciArtikal(d.a.artID, 3);
                m.LoadData();
                RadnikData r = Stanica(m);
                Assert.Equal(AppCredentials.stationName, r.NazivStanice);
                Assert.Equal(AppCredentials.stnACTlogID, r.stnACTlogID);
                Assert.Equal(Authorization.credentials.username, r.Korisnik);
                Assert.Equal(Authorization.credentials.uID, r.UID);
                Assert.Equal(AppCredentials.stkLogId, r.stkLogID);
                Assert.Equal(Authorization.credentials.stmodLogID, r.stmodLogID);
                Assert.Equal("Prijem", r.NazivModula);
                PikerPristupDokumentu dok = Assert.Single(r.Dokumenti);
                Assert.Equal(d.prijem.prID, dok.DokID);
                Assert.Equal(d.prijem.brojPrijema, dok.BrojDokumenta);
                // IdGrupeDokumenata is the supplier delivery's id, and DokTitle is its number.
                Assert.Equal(d.dob.priDobID, dok.IdGrupeDokumenata);
                Assert.Equal(d.dob.brojIsporukeDob, r.DokTitle);
                // 3 of 6 received, all of them on this station.
                Assert.Equal(50m, Procenat(r.Preostalo));
                Assert.Equal(100m, Procenat(r.SubPreostalo));
                Assert.NotNull(r.PrvaPromenaLinija);

                int novi = 0;
                // The first refresh may report data, so the counter is reset after it; a refresh
                // with nothing new must not raise noviPodaci.
                m.noviPodaci += (o, e) => novi++;
                m.refreshData();
                novi = 0;
                m.refreshData();
                Assert.Equal(0, novi);
                // One more b makes 4 of 6, or 66.67 %. The value is read from r, the object
                // fetched earlier, which the refresh updated in place.
                ap.ubaciArtikal(d.b.artID, 1);
                m.refreshData();
                Assert.Equal(1, novi);
                Assert.Equal(66.67m, Procenat(r.Preostalo));
                m.refreshData();
                Assert.Equal(1, novi);

                // On the timer a scan is seen within a tick or two.
                var stigli = new ManualResetEventSlim();
                m.noviPodaci += (o, e) => stigli.Set();
                // After startRefresh the scan is made, and the test waits up to 10 s for
                // noviPodaci raised from the timer. stopRefresh ends the timer before the asserts.
                m.startRefresh();
                ap.ubaciArtikal(d.b.artID, 1);
                Assert.True(stigli.Wait(10000));
                m.stopRefresh();
                // 5 of 6 received is 83.33 %.
                Assert.Equal(83.33m, Procenat(r.Preostalo));
                SignOutLeavesTheList(m);
                // Disposing empties ListaRadnika; the finally block then disposes it a second
                // time.
                m.Dispose();
                Assert.Empty(m.ListaRadnika);
            }
            finally { m.Dispose(); ap.Dispose(); }
        }

        [Fact]
        public void PickerStateFollowsScansClosedOrdersAndAWorkerWhoLeft()
        {
            var d = new Dokument(prijem: false);
            TestDb.SignIn(2, M.Odvajanje);
            var ap = new AktivnePorudzbine();
            using (var m = new PikerStanjeManager())
            {
                ap.loadOrders(new[] { d.porudzbina.brojPorudzbine });
                // 3 of the order's 6 pieces are picked, which is 50 %.
                ap.skiniArtikal(d.a.artID, 3, null);
                m.LoadData();
                RadnikData r = Stanica(m);
                Assert.Equal(Authorization.credentials.username, r.Korisnik);
                Assert.Equal("Odvajanje", r.NazivModula);
                Assert.Equal(d.porudzbina.pID, Assert.Single(r.Dokumenti).DokID);
                Assert.Equal(d.porudzbina.brojPorudzbine, r.DokTitle);
                Assert.Equal(50m, Procenat(r.Preostalo));
                // LinijeCount counts the order's two lines.
                Assert.Equal(2, r.LinijeCount);

                int novi = 0;
                m.noviPodaci += (o, e) => novi++;
                m.refreshData();
                novi = 0;
                m.refreshData();
                Assert.Equal(0, novi);
                ap.skiniArtikal(d.b.artID, 1, null);
                m.refreshData();
                Assert.Equal(1, novi);
                Assert.Equal(66.67m, Procenat(r.Preostalo));

                // The orders are put aside: the station has no documents and no progress.
                ap.Dispose();
                // The refresh after the orders are put aside counts as a change, the second one.
                m.refreshData();
                Assert.Equal(2, novi);
                Assert.Null(r.Dokumenti);
                Assert.Null(r.Preostalo);
                Assert.Null(r.LinijeCount);

                // The worker logs out: the station stays signed in, worker and module are cleared.
                int? stnACTlogID = AppCredentials.stnACTlogID;
                Assert.True(Authorization.TryLogout());
                m.refreshData();
                Assert.Equal(3, novi);
                Assert.Equal(stnACTlogID, r.stnACTlogID);
                Assert.Null(r.stkLogID);
                Assert.Null(r.Korisnik);
                Assert.Null(r.UID);
                Assert.Null(r.NazivModula);
                Assert.Null(r.stmodLogID);
                SignOutLeavesTheList(m);
            }
        }

        [Theory]
        [InlineData(1, M.Izdavanje)]
        [InlineData(2, M.Odvajanje)]
        public void IssuingProgressOfAnOrderWithNothingRequestedIsZero(byte sttpID, M modul)
        {
            var d = new Dokument(prijem: false);
            // Every line of the order is set to ask for nothing.
            TestDb.Scalar("UPDATE [dbo].[PorudzbineRazmena] SET [trazeno] = 0 WHERE [pID] = @p0", d.porudzbina.pID);
            TestDb.SignIn(sttpID, modul);
            var ap = new AktivnePorudzbine();
            // Station type 1 is watched by CekerStanjeManager and type 2 by PikerStanjeManager.
            RadniciStanjeManager m = sttpID == 1 ? (RadniciStanjeManager)new CekerStanjeManager() : new PikerStanjeManager();
            try
            {
                ap.loadOrders(new[] { d.porudzbina.brojPorudzbine });
                // With nothing requested, any amount is too many.
                Assert.Equal(R.previseArtikala, ap.skiniArtikal(d.a.artID, 1, null).status);
                m.LoadData();
                // With nothing requested, progress reads 0 rather than null.
                Assert.Equal(0m, Stanica(m).Preostalo);
            }
            finally { m.Dispose(); ap.Dispose(); }
        }

        [Fact]
        public void PutAwayProgressIsTheStationsShareOfTheReceipt()
        {
            var d = new Dokument(prijem: true);
            // A second put-away station, of type 2 like the one signed in.
            var druga = TestDb.Add(new Stanice { nazivStanice = TestDb.Unique("T"), sttpID = 2 });
            TestDb.SignIn(2, M.Ulaganje);
            // Links this module log to the receipt, so the receipt becomes one of this station's
            // documents.
            TestDb.Scalar("INSERT INTO [dbo].[DnevnikPristupaDokumentima] ([stmodLogID], [dokID]) VALUES (@p0, @p1)", Authorization.credentials.stmodLogID, d.prijem.prID);
            // Of the 9 put away on the receipt 4 are this station's, 5 another one's.
            foreach (var u in new[] { new { stnID = AppCredentials.stationID.Value, kolicina = 4m }, new { stnID = druga.stnID, kolicina = 5m } })
                TestDb.Scalar("INSERT INTO [dbo].[PrijemiZadaciLinije] ([praID], [stnID], [kolicina], [adrpolice], [vreme]) SELECT [praID], @p1, @p2, 'A-01', GETDATE() " +
                    "FROM [dbo].[PrijemiRazmena] WHERE [prID] = @p0 AND [brReda] = 1", d.prijem.prID, u.stnID, u.kolicina);
            using (var m = new PikerStanjeManager())
            {
                m.LoadData();
                RadnikData r = Stanica(m);
                Assert.Equal(d.dob.brojIsporukeDob, r.DokTitle);
                // 4 of the 9 pieces is 44.44 %.
                Assert.Equal(44.44m, Procenat(r.Preostalo));
                Assert.Equal(80m, Procenat(r.SubPreostalo));
            }
        }
    }
}
