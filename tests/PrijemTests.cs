/*
 * Exercises the receiving workflow of AktivniPrijemi against a live database. Each test builds a
 * fresh delivery with Isporuka, signs a station in as a receiving module, and loads the delivery's
 * receipts with loadOrders. It then books scans, corrections, pallet deductions, suspension or
 * confirmation. Results are checked through the object's state and through direct SQL reads. The
 * constructor points Preferences at the test database before each test, Dispose signs the station
 * out afterwards, and each test disposes its AktivniPrijemi in finally.
 */
using System;
using System.Linq;
using SolviTec;
using SolviTec.AAA;
using SolviTec.CrossReference;
using SolviTec.DataFactories;
using SolviTec.Prijem;
using SolviTec.Retdata;
using Xunit;

namespace MSW.Tests
{
    public class PrijemTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the connection settings are reset before
        /// each one.
        /// </summary>
        public PrijemTests() { TestDb.UsePreferences(); }

        /// <summary>Signs the station out again, so no later test finds one signed in.</summary>
        public void Dispose() { if (AppCredentials.stationID != null) Authorization.TryDeauthorizeStation(); }

        /// <summary>
        /// One supplier delivery with two open receipts: article a on both (p2 brReda 1, p1 brReda 3,
        /// 4 each), article b on p1 (brReda 2, 3); a barcode for a.
        /// </summary>
        class Isporuka
        {
            /// <summary>
            /// Unique values keep this delivery number and barcode from matching rows left by other
            /// tests or earlier runs.
            /// </summary>
            public string broj = TestDb.Unique("I"), barkod = TestDb.Unique("859");
            public Artikli a, b;
            public PrijemiIsporukeDob dob;
            public PrijemiSignalling p1, p2;
            public PrijemiRazmena a1, a2, b1;

            /// <summary>
            /// istiBrojevi makes p2 reuse p1's brojPrijema, the case that loadOrders must refuse.
            /// </summary>
            public Isporuka(bool istiBrojevi = false)
            {
                var jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("K") });
                // faktorp is the quantity booked when a scan gives none: 2 for a, 1 for b, as the
                // scan test checks.
                a = TestDb.Add(new Artikli { artikal = TestDb.Unique("A"), bjmID = jm.jmID, faktorp = 2 });
                b = TestDb.Add(new Artikli { artikal = TestDb.Unique("B"), bjmID = jm.jmID, faktorp = 1 });
                TestDb.Add(new BarKodovi { artID = a.artID, barkod = barkod, jmID = jm.jmID });
                dob = TestDb.Add(new PrijemiIsporukeDob { brojIsporukeDob = broj, vreme = DateTime.Now });
                // Both receipts start at status 1, and p1's tzapoceto is a minute earlier than
                // p2's; getIDsByBrojIsporukeDob is expected to return p1 then p2 without sorting.
                p1 = Prijem(TestDb.Unique("P"), -2);
                p2 = Prijem(istiBrojevi ? p1.brojPrijema : TestDb.Unique("P"), -1);
                // potrebno is 4 on a1 and a2 and 3 on b1; a2 has the lower brReda (1 against 3),
                // so scans of a fill a2 before a1.
                a1 = Linija(p1, 3, a, 4);
                b1 = Linija(p1, 2, b, 3);
                a2 = Linija(p2, 1, a, 4);
            }

            PrijemiSignalling Prijem(string brojPrijema, int minuta)
            {
                return TestDb.Add(new PrijemiSignalling
                {
                    brojPrijema = brojPrijema, stID = 1, tzapoceto = DateTime.Now.AddMinutes(minuta),
                    PrijemiHederi = new PrijemiHederi { brojIsporukeDob = broj, priDobID = dob.priDobID, imeDobavljaca = "Dobavljač" }
                });
            }

            PrijemiRazmena Linija(PrijemiSignalling p, int brReda, Artikli art, decimal potrebno)
            {
                // The line's unit is the article's base unit; bjmID is always set in the
                // constructor, so .Value holds.
                return TestDb.Add(new PrijemiRazmena { prID = p.prID, brReda = brReda, artID = art.artID, jmID = art.bjmID.Value, potrebno = potrebno });
            }

            /// <summary>
            /// Only article a is put on the pallet, so bookings of b on a pallet delivery are
            /// refused.
            /// </summary>
            public Palete Paleta(decimal naPaleti)
            {
                var pl = new Palete { loadNumber = TestDb.Unique("L"), palletReference = TestDb.Unique("R"), priDobID = dob.priDobID };
                pl.PaleteArtikli.Add(new PaleteArtikli { artID = a.artID, potrebno = naPaleti });
                return TestDb.Add(pl);
            }
        }

        /// <summary>
        /// Signs in before constructing, since loadOrders opens document accesses under
        /// Authorization.credentials.stmodLogID.
        /// </summary>
        static AktivniPrijemi SignIn()
        {
            TestDb.SignIn(1, DnevnikTipoviModula.TIPOVIMODULA.Prijem);
            return new AktivniPrijemi();
        }

        /// <summary>
        /// Convert.ToInt32 turns a missing row (null) into 0 but throws on a NULL column value
        /// (DBNull).
        /// </summary>
        static int Int(string sql, params object[] args) { return Convert.ToInt32(TestDb.Scalar(sql, args)); }

        static decimal Primljeno(PrijemiRazmena l)
        {
            // Reads the stored value, because the entity l still holds what was inserted and is
            // never reloaded.
            return Convert.ToDecimal(TestDb.Scalar("SELECT [primljeno] FROM [dbo].[PrijemiRazmena] WHERE [praID] = @p0", l.praID));
        }

        /// <summary>
        /// Statuses seen in these tests: 1 before loading, 2 loaded, 3 suspended by closeOrders, 4
        /// confirmed by zakljuciListe.
        /// </summary>
        static int Status(PrijemiSignalling p) { return Int("SELECT [stID] FROM [dbo].[PrijemiSignalling] WHERE [prID] = @p0", p.prID); }

        /// <summary>potvrdjen of a closed document access (NULL while it is open).</summary>
        static object Zavrsen(int dokLogID)
        {
            // No matching row gives null, so comparing the result with false or true also checks
            // that the access was closed.
            return TestDb.Scalar("SELECT [potvrdjen] FROM [dbo].[DnevnikPristupaDokumentima] WHERE [dokLogID] = @p0 AND [vremeZavrsetka] IS NOT NULL", dokLogID);
        }

        /// <summary>Bookings of a line logged under the access, of the activity, on the pallet (0: none).</summary>
        static int Knjizenja(PrijemiRazmena l, int dokLogID, int tipAktivnosti, int plID = 0)
        {
            // Failed bookings carry a tipGreske and are left out; COALESCE lets plID 0 match
            // bookings made without a pallet.
            return Int("SELECT COUNT(*) FROM [dbo].[DnevnikModifikacijaLinija] WHERE [linID] = @p0 AND [dokLogID] = @p1 AND [tipAktivnosti] = @p2 " +
                "AND [tipGreske] IS NULL AND COALESCE([plID], 0) = @p3", l.praID, dokLogID, tipAktivnosti, plID);
        }

        static decimal Skinuto(Palete pl)
        {
            // Sums deductions over every article on the pallet, giving 0 when nothing was
            // deducted.
            return Convert.ToDecimal(TestDb.Scalar("SELECT COALESCE(SUM(s.[skinuto]), 0) FROM [dbo].[PaleteSkidanja] s " +
                "JOIN [dbo].[PaleteArtikli] a ON a.[plArtID] = s.[plArtID] WHERE a.[plID] = @p0", pl.plID));
        }

        [Fact]
        public void LoadOrdersActivatesTheDeliveryAndFillsItsLines()
        {
            var d = new Isporuka();
            AktivniPrijemi ap = SignIn();
            try
            {
                // The return order of loadOrders is not relied on, so both sides are sorted.
                Assert.Equal(new[] { d.p1.brojPrijema, d.p2.brojPrijema }.OrderBy(s => s), ap.loadOrders(d.broj).OrderBy(s => s));
                Assert.False(ap.postojePalete);
                foreach (PrijemiSignalling p in new[] { d.p1, d.p2 })
                {
                    Assert.Equal(2, Status(p));
                    // The access kept in ap.Prijemi must be the one stored on the receipt and open
                    // under this station's module log.
                    int dokLogID = ap.Prijemi[p.prID].dokLogID.Value;
                    Assert.Equal(dokLogID, Int("SELECT [dokLogID] FROM [dbo].[PrijemiSignalling] WHERE [prID] = @p0", p.prID));
                    Assert.Equal(p.prID, Int("SELECT [dokID] FROM [dbo].[DnevnikPristupaDokumentima] WHERE [dokLogID] = @p0 " +
                        "AND [stmodLogID] = @p1 AND [vremeZavrsetka] IS NULL", dokLogID, Authorization.credentials.stmodLogID));
                }
                // a1, b1 and a2 from both receipts.
                Assert.Equal(3, ap.Linije.Count);
                PrijemKomplet l = ap.Linije.Single(i => i.prijemRed.praID == d.b1.praID);
                Assert.Equal(d.b.artikal, l.art.artikal);
                Assert.Equal(d.b.bjmID, l.jed.jmID);
                Assert.Equal(d.p1.prID, l.prisig.prID);

                Assert.Equal(new[] { d.p1.prID, d.p2.prID }, ap.getIDsByBrojIsporukeDob(d.broj));
                // An unknown delivery gives null, not an empty list.
                Assert.Null(ap.getIDsByBrojIsporukeDob(TestDb.Unique("I")));
                Assert.Equal(new[] { d.p1.prID, d.p2.prID }, ap.getAktivneIDovePrijema().OrderBy(i => i));
                Assert.Equal(new[] { d.p1.brojPrijema, d.p2.brojPrijema }.OrderBy(s => s), ap.getAktivneBrojevePrijema().OrderBy(s => s));
                Assert.Equal(new[] { d.broj }, ap.getAktivneBrojeveIsporukeDob());
                // a2 comes before a1 although it was inserted later, the same order in which scans
                // fill them.
                Assert.Equal(new[] { d.a2.praID, d.a1.praID }, ap.getLinesFormArtNo(d.a.artikal).Select(i => i.prijemRed.praID));
                Assert.Null(ap.getLinesFormArtNo(TestDb.Unique("A")));

                // The row is changed behind ap's back; osveziPodatkeLinije reloads the line, so l
                // then shows 2.
                TestDb.Scalar("UPDATE [dbo].[PrijemiRazmena] SET [primljeno] = 2 WHERE [praID] = @p0", d.b1.praID);
                ap.osveziPodatkeLinije(l);
                Assert.Equal(2m, l.prijemRed.primljeno);
            }
            finally { ap.Dispose(); }
        }

        [Fact]
        public void ADeliveryWithDuplicateReceiptNumbersIsNotLoaded()
        {
            var d = new Isporuka(istiBrojevi: true);
            AktivniPrijemi ap = SignIn();
            try
            {
                // The whole load is refused and the message names the repeated receipt number.
                Exception ex = Assert.Throws<Exception>(() => ap.loadOrders(d.broj));
                Assert.Contains(d.p1.brojPrijema, ex.Message);
                // Neither receipt is marked loaded and ap keeps no receipts or lines, so nothing
                // was partly loaded.
                Assert.Equal(1, Status(d.p1));
                Assert.Equal(1, Status(d.p2));
                Assert.Empty(ap.Prijemi);
                Assert.Empty(ap.Linije);
                Assert.Empty(ap.syncOrders(" "));
            }
            finally { ap.Dispose(); }
        }

        [Fact]
        public void ScansFillTheArticlesLinesInBrRedaOrderAndAreLogged()
        {
            var d = new Isporuka();
            AktivniPrijemi ap = SignIn();
            try
            {
                ap.loadOrders(d.broj);
                // Without a quantity the article's faktorp is booked.
                Rezultat r = ap.ubaciArtikal(d.a.artID);
                Assert.Equal(Rezultat.statusiRezultata.sveOK, r.status);
                // No quantity was given, so a's faktorp of 2 is booked and no override is flagged.
                Assert.Equal(2m, r.kolicina);
                Assert.False(r.overrideFaktoraPorudzbine);
                Assert.Equal(d.a2.praID, ((PrijemKomplet)r.podatak).prijemRed.praID);
                // An explicit quantity sets overrideFaktoraPorudzbine; a2 now holds 2 + 2 = 4, its
                // full potrebno.
                r = ap.ubaciArtikal(d.a.artID, 2);
                Assert.True(r.overrideFaktoraPorudzbine);
                // a2 (brReda 1) is full, so the next goes to a1 (brReda 3); what fits nowhere is refused.
                Assert.Equal(Rezultat.statusiRezultata.sveOK, ap.ubaciArtikal(d.a.artID, 3).status);
                // Trace: a1 holds 3 of 4 and a2 is full, so 2 fits nowhere and nothing is saved;
                // a1 stays at 3.
                Assert.Equal(Rezultat.statusiRezultata.previseJeSkinuto, ap.ubaciArtikal(d.a.artID, 2).status);
                Assert.Equal(4m, Primljeno(d.a2));
                Assert.Equal(3m, Primljeno(d.a1));

                // A barcode scan.
                var acr = new PrijemiACR();
                // The cache is built for the active receipts only, and getArtikalID maps a barcode
                // to its article, or null if it is unknown.
                acr.loadBarcodeCache(ap.getAktivneIDovePrijema().ToArray());
                int? artID = acr.getArtikalID(d.barkod);
                Assert.Equal(d.a.artID, artID);
                Assert.Null(acr.getArtikalID(TestDb.Unique("0")));
                // This fills a1 to 4.
                Assert.Equal(Rezultat.statusiRezultata.sveOK, ap.ubaciArtikal(artID.Value, 1).status);
                Assert.Equal(4m, Primljeno(d.a1));

                // b's faktorp of 1 is booked on b1.
                Assert.Equal(Rezultat.statusiRezultata.sveOK, ap.ubaciArtikalByArtNo(d.b.artikal).status);
                Assert.Equal(1m, Primljeno(d.b1));
                Assert.Equal(Rezultat.statusiRezultata.greska, ap.ubaciArtikalByArtNo(TestDb.Unique("A")).status);
                // An unknown article number or article ID gives greska.
                Assert.Equal(Rezultat.statusiRezultata.greska, ap.ubaciArtikal(-1).status);

                int tip = (int)DnevnikTipoviAktivnosti.TIPAKTIVNOSTI.PotvrdaAktivneStavkePrijemaMSW;
                // Each line logs two bookings under its own receipt's access, a2 as 2 + 2 and a1
                // as 3 + 1; the refused scan is not logged.
                Assert.Equal(2, Knjizenja(d.a2, ap.Prijemi[d.p2.prID].dokLogID.Value, tip));
                Assert.Equal(2, Knjizenja(d.a1, ap.Prijemi[d.p1.prID].dokLogID.Value, tip));
                // The maximum is 4 and not the largest booked quantity of 3, so vrednost holds the
                // line's total after each booking.
                Assert.Equal(4m, Convert.ToDecimal(TestDb.Scalar("SELECT MAX([vrednost]) FROM [dbo].[DnevnikModifikacijaLinija] WHERE [linID] = @p0 AND [tipAktivnosti] = @p1", d.a1.praID, tip)));

                // Only b1 still lacks anything.
                var nedostaje = ap.listaNedostajucih();
                // a1 and a2 are full; b1 has 1 of 3, so 2 is missing.
                Assert.Equal(d.b1.praID, nedostaje.Single().praID);
                Assert.Equal(2m, nedostaje.Single().nedostaje);
            }
            finally { ap.Dispose(); }
        }

        [Fact]
        public void CorrectionsStayBetweenZeroAndPotrebnoAndSeeOtherStationsChanges()
        {
            var d = new Isporuka();
            AktivniPrijemi ap = SignIn();
            try
            {
                ap.loadOrders(d.broj);
                PrijemKomplet l = ap.Linije.Single(i => i.prijemRed.praID == d.a1.praID);
                // Corrections are relative: 0 + 3 = 3.
                Assert.Equal(Rezultat.statusiRezultata.sveOK, ap.azurirajArtikal(l, 3).status);
                // 3 - 4 would go below zero.
                Assert.Equal(Rezultat.statusiRezultata.nemoguceOduzeti, ap.azurirajArtikal(l, -4).status);
                // 3 + 2 = 5 is over potrebno 4; both refused corrections leave 3 and only the good
                // one is logged.
                Assert.Equal(Rezultat.statusiRezultata.previseJeSkinuto, ap.azurirajArtikal(l, 2).status);
                Assert.Equal(3m, Primljeno(d.a1));
                Assert.Equal(1, Knjizenja(d.a1, ap.Prijemi[d.p1.prID].dokLogID.Value, (int)DnevnikTipoviAktivnosti.TIPAKTIVNOSTI.Azuriranje_kolicine_artikla));

                // Another station changed primljeno: nothing is saved, the line shows its value.
                using (MSWEntities drugi = ModelFactory.getMSWModel())
                {
                    // A second context saves primljeno = 1 as another station would.
                    drugi.PrijemiRazmena.Find(d.a1.praID).primljeno = 1;
                    drugi.SaveChanges();
                }
                // The conflict is on primljeno itself, so the -1 is dropped and l is reloaded to
                // the stored 1.
                Assert.Equal(Rezultat.statusiRezultata.podatakJeAzurirao, ap.azurirajArtikal(l, -1).status);
                Assert.Equal(1m, l.prijemRed.primljeno);
                Assert.Equal(1m, Primljeno(d.a1));

                // Another station changed something else on the line: the correction is retried.
                using (MSWEntities drugi = ModelFactory.getMSWModel())
                {
                    // Only odstampano changes this time, so the conflict does not touch primljeno.
                    drugi.PrijemiRazmena.Find(d.a1.praID).odstampano = 1;
                    drugi.SaveChanges();
                }
                // The correction is reapplied on the fresh row: 1 + 2 = 3.
                Assert.Equal(Rezultat.statusiRezultata.sveOK, ap.azurirajArtikal(l, 2).status);
                Assert.Equal(3m, Primljeno(d.a1));
            }
            finally { ap.Dispose(); }
        }

        [Fact]
        public void OnAPalletDeliveryScansNeedTheActivePalletAndDeductFromIt()
        {
            var d = new Isporuka();
            // The pallet holds 3 of article a.
            Palete pl = d.Paleta(3);
            AktivniPrijemi ap = SignIn();
            try
            {
                ap.loadOrders(d.broj);
                Assert.True(ap.postojePalete);
                PrijemKomplet l = ap.Linije.Single(i => i.prijemRed.praID == d.a2.praID);
                // With pallets on the delivery, all three booking paths refuse until a pallet is
                // active, and nothing is saved.
                Assert.Equal(Rezultat.statusiRezultata.potrebnoAktiviratiPaletu, ap.ubaciArtikal(d.a.artID).status);
                Assert.Equal(Rezultat.statusiRezultata.potrebnoAktiviratiPaletu, ap.ubaciArtikalByArtNo(d.a.artikal).status);
                Assert.Equal(Rezultat.statusiRezultata.potrebnoAktiviratiPaletu, ap.azurirajArtikal(l, 1).status);
                Assert.Equal(0m, Primljeno(d.a2));

                ap.ucitajPaletu(pl.plID);
                // Activating a pallet that is already active throws.
                Assert.Throws<Exception>(() => ap.ucitajPaletu(pl.plID));
                // The booking deducts the same 2 from the pallet, and its log row carries the
                // pallet's plID.
                Assert.Equal(Rezultat.statusiRezultata.sveOK, ap.ubaciArtikal(d.a.artID, 2).status);
                Assert.Equal(2m, Skinuto(pl));
                Assert.Equal(1, Knjizenja(d.a2, ap.Prijemi[d.p2.prID].dokLogID.Value,
                    (int)DnevnikTipoviAktivnosti.TIPAKTIVNOSTI.PotvrdaAktivneStavkePrijemaMSW, pl.plID));
                // One is left on the pallet.
                Assert.Equal(Rezultat.statusiRezultata.greskaAzuriranjaPaleta, ap.ubaciArtikal(d.a.artID, 2).status);

                ap.zatvoriPaletu();
                Assert.Null(ap.Paleta);
                // A pallet can also be found by its loadNumber and palletReference.
                ap.ucitajPaletu(pl.loadNumber, pl.palletReference);
                Assert.Equal(pl.plID, ap.Paleta.plID);
                Assert.Equal(Rezultat.statusiRezultata.sveOK, ap.ubaciArtikal(d.a.artID, 1).status);
                // 2 + 1 = 3, everything that was on the pallet.
                Assert.Equal(3m, Skinuto(pl));
                // The pallet is empty, and b is not on it: both refused, the lines left unsaved.
                Assert.Equal(Rezultat.statusiRezultata.greskaAzuriranjaPaleta, ap.ubaciArtikal(d.a.artID, 1).status);
                Assert.Equal(Rezultat.statusiRezultata.greskaAzuriranjaPaleta, ap.ubaciArtikal(d.b.artID, 1).status);

                // Suspending closes the pallet; the refused bookings were never saved.
                ap.closeOrders();
                Assert.Null(ap.Paleta);
                Assert.Equal(3m, Primljeno(d.a2));
                Assert.Equal(0m, Primljeno(d.b1));
                Assert.Equal(3m, Skinuto(pl));
            }
            finally { ap.Dispose(); }
        }

        [Fact]
        public void ARefusedPalletBookingOrCorrectionIsNotSavedWithTheNextBooking()
        {
            var d = new Isporuka();
            Palete pl = d.Paleta(3);
            AktivniPrijemi ap = SignIn();
            try
            {
                ap.loadOrders(d.broj);
                ap.ucitajPaletu(pl.plID);
                PrijemKomplet la2 = ap.Linije.Single(i => i.prijemRed.praID == d.a2.praID);
                PrijemKomplet la1 = ap.Linije.Single(i => i.prijemRed.praID == d.a1.praID);
                // 4 is over the 3 on the pallet: the booking of a2 and its correction are refused.
                Assert.Equal(Rezultat.statusiRezultata.greskaAzuriranjaPaleta, ap.ubaciArtikal(d.a.artID, 4).status);
                Assert.Equal(Rezultat.statusiRezultata.greskaAzuriranjaPaleta, ap.azurirajArtikal(la2, 4).status);
                Assert.Equal(0m, la2.prijemRed.primljeno);

                // A good booking of another line saves that line alone.
                Assert.Equal(Rezultat.statusiRezultata.sveOK, ap.azurirajArtikal(la1, 1).status);
                Assert.Equal(0m, la2.prijemRed.primljeno);
                Assert.Equal(0m, Primljeno(d.a2));
                Assert.Equal(1m, Primljeno(d.a1));
                Assert.Equal(1m, Skinuto(pl));

                // Another station changed something else on a1: the retried correction is deducted once.
                TestDb.Scalar("UPDATE [dbo].[PrijemiRazmena] SET [odstampano] = 1 WHERE [praID] = @p0", d.a1.praID);
                // After the retry, a1 holds 1 + 1 = 2 and the pallet deduction is 2, so the
                // retried save deducts only once.
                Assert.Equal(Rezultat.statusiRezultata.sveOK, ap.azurirajArtikal(la1, 1).status);
                Assert.Equal(2m, Primljeno(d.a1));
                Assert.Equal(2m, Skinuto(pl));
            }
            finally { ap.Dispose(); }
        }

        [Fact]
        public void CloseOrdersSuspendsAndZakljuciListeConfirms()
        {
            var d = new Isporuka();
            AktivniPrijemi ap = SignIn();
            try
            {
                ap.loadOrders(d.broj);
                int prvi = ap.Prijemi[d.p1.prID].dokLogID.Value;
                // A put-away station took p1 meanwhile: the suspension is saved on the retry.
                TestDb.Scalar("UPDATE [dbo].[PrijemiSignalling] SET [zstID] = 1 WHERE [prID] = @p0", d.p1.prID);
                ap.closeOrders();
                Assert.Equal(3, Status(d.p1));
                Assert.Equal(3, Status(d.p2));
                // The first access is closed unconfirmed, and ap is emptied.
                Assert.Equal(false, Zavrsen(prvi));
                Assert.Empty(ap.Prijemi);
                Assert.Empty(ap.Linije);

                // A suspended delivery is loaded again under a new access.
                ap.loadOrders(d.broj);
                int[] logovi = { ap.Prijemi[d.p1.prID].dokLogID.Value, ap.Prijemi[d.p2.prID].dokLogID.Value };
                Assert.NotEqual(prvi, logovi[0]);
                Assert.Equal(2, Status(d.p1));
                // An edit of a line that was not booked is undone, not saved with the confirmation.
                ap.Linije.Single(i => i.prijemRed.praID == d.a1.praID).prijemRed.primljeno = 2;
                ap.zakljuciListe();
                // zakljuciListe undoes the unbooked change, so the stored value stays 0 while both
                // receipts reach status 4.
                Assert.Equal(0m, Primljeno(d.a1));
                Assert.Equal(4, Status(d.p1));
                Assert.Equal(4, Status(d.p2));
                // Disposing closes both new accesses as confirmed without changing the receipt
                // status.
                ap.Dispose();
                Assert.All(logovi, id => Assert.Equal(true, Zavrsen(id)));
                Assert.Equal(4, Status(d.p1));

                // Closed receipts are not loaded again.
                ap = new AktivniPrijemi();
                // The station is still signed in, yet confirmed receipts give an empty load.
                Assert.Empty(ap.loadOrders(d.broj));
            }
            finally { ap.Dispose(); }
        }
    }
}
