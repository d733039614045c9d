/*
 * Integration tests that call the MSWEntities stored-procedure functions from
 * ModelFactory.getMSWModel() against the database, then read the results back through views,
 * entity sets and output parameters. Fixture rows such as units, articles and signalling rows are
 * added through TestDb before each context opens. Each scenario runs insert, read, update and
 * delete in that order, and later steps use ids that earlier output parameters returned. Headers
 * are read through the *_SELECT functions and lines and statuses through the vNAV_* views.
 * vNedostajuciArtikli is checked as lines are added, finished or removed.
 */
using System;
using System.Data.Entity.Core.Objects;
using System.Linq;
using SolviTec;
using SolviTec.DataFactories;
using Xunit;

namespace MSW.Tests
{
    public class NavTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so TestDb.UsePreferences runs before every
        /// test method.
        /// </summary>
        public NavTests() { TestDb.UsePreferences(); }

        /// <summary>
        /// Creates a unit and an article whose bjmID points to it. The unit is returned through jm
        /// because the tests pass its sifraJM to the line inserts and compare its jmID with what
        /// the procedures output.
        /// </summary>
        static Artikli NewArticle(out JediniceMere jm)
        {
            jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("K") });
            return TestDb.Add(new Artikli { artikal = TestDb.Unique("A"), opis = "Kutija", bjmID = jm.jmID });
        }

        [Fact]
        public void ReceiptIsBroughtInReadBackUpdatedAndDeleted()
        {
            JediniceMere jm;
            Artikli art = NewArticle(out jm);
            // The signalling row must exist before the header and line inserts, since its prID
            // keys both.
            var sig = TestDb.Add(new PrijemiSignalling { brojPrijema = TestDb.Unique("PR"), stID = 1, tzapoceto = DateTime.Now });
            var datum = new DateTime(2024, 3, 1);

            using (MSWEntities db = ModelFactory.getMSWModel())
            {
                db.PrijemHeder_INSERT(sig.prID, "Dobavljač d.o.o.", "V100", "IS-1", datum, "DOMACI");
                // The line insert fills these output parameters: praID gets the new line id, and
                // artID and jmID get the ids resolved from the article and unit codes. The casts
                // below unbox, so the values must come back as int and short exactly.
                var praID = new ObjectParameter("praID", typeof(int));
                var artID = new ObjectParameter("artID", typeof(int));
                var jmID = new ObjectParameter("jmID", typeof(short));
                db.PrijemLinija_INSERT(sig.prID, 10000, art.artikal, 12.5m, jm.sifraJM, praID, artID, jmID);
                Assert.Equal(art.artID, (int)artID.Value);
                Assert.Equal(jm.jmID, (short)jmID.Value);

                var h = db.PrijemHeder_SELECT(sig.prID).Single();
                // The header's No_ is the brojPrijema of the signalling row, not a value passed to
                // PrijemHeder_INSERT.
                Assert.Equal(sig.brojPrijema, h.No_);
                Assert.Equal("Dobavljač d.o.o.", h.Buy_from_Vendor_Name);
                Assert.Equal("IS-1", h.Vendor_Shipment_No_);
                Assert.Equal(datum, h.Posting_Date);
                // The shipment number also lands in the related PrijemiIsporukeDob row, which is
                // reached from the PrijemiHederi entity.
                Assert.Equal("IS-1", db.PrijemiHederi.Single(x => x.prID == sig.prID).PrijemiIsporukeDob.brojIsporukeDob);

                int pra = (int)praID.Value;
                var l = db.vNAV_PrijemiLinije.Single(x => x.praID == pra);
                Assert.Equal(sig.prID, l.prID);
                Assert.Equal(10000, l.Line_No_);
                Assert.Equal(art.artikal, l.No_);
                Assert.Equal(jm.sifraJM, l.sifraJM);
                Assert.Equal(12.5m, l.Qty__to_Receive);
                // A fresh line has Received_Qty 0, and the 12.5 passed in comes back as
                // Qty__to_Receive.
                Assert.Equal(0m, l.Received_Qty);
                var st = db.vNAV_PrijemiStatusi.Single(x => x.prID == sig.prID);
                // stID 1 on the signalling row shows as Status_ID 1, and Time_Complete stays null.
                Assert.Equal(1, st.Status_ID);
                Assert.Null(st.Time_Complete);
                Assert.Equal("V100", db.vNAV_PrijemHederi.Single(x => x.prID == sig.prID).Buy_from_Vendor_No_);
                // Adding the line lists the article once under T "P". Deleting the line below must
                // remove it again.
                Assert.Equal(1, db.vNedostajuciArtikli.Single(x => x.art == art.artikal && x.T == "P").cnt);

                // The update replaces every field. The null date clears Posting_Date instead of
                // keeping the earlier value.
                db.PrijemHeder_UPDATE(sig.prID, "Novi dobavljač", "V200", "IS-2", null, "INO");
                h = db.PrijemHeder_SELECT(sig.prID).Single();
                Assert.Equal("Novi dobavljač", h.Buy_from_Vendor_Name);
                Assert.Equal("V200", h.Buy_from_Vendor_No_);
                Assert.Null(h.Posting_Date);
                Assert.Equal("INO", h.Vendor_Posting_Group);

                // The line is deleted before the header. Both the line view and
                // vNedostajuciArtikli must lose it.
                db.PrijemLinija_DELETE(pra);
                Assert.False(db.vNAV_PrijemiLinije.Any(x => x.prID == sig.prID));
                Assert.False(db.vNedostajuciArtikli.Any(x => x.art == art.artikal));
                db.PrijemHeder_DELETE(sig.prID);
                Assert.Empty(db.PrijemHeder_SELECT(sig.prID).ToList());
                Assert.False(db.vNAV_PrijemHederi.Any(x => x.prID == sig.prID));
            }
        }

        [Fact]
        public void OrderIsBroughtInStartedFinishedUpdatedAndDeleted()
        {
            JediniceMere jm;
            Artikli art = NewArticle(out jm);
            string broj = TestDb.Unique("PO");
            var rok = new DateTime(2024, 5, 10);

            using (MSWEntities db = ModelFactory.getMSWModel())
            {
                // Unlike a receipt, the order's signalling row comes from PorudzbinaSignal_INSERT,
                // which returns the new pID through an output parameter.
                var pIDp = new ObjectParameter("pID", typeof(int));
                db.PorudzbinaSignal_INSERT(broj, pIDp);
                int pID = (int)pIDp.Value;
                db.PorudzbinaHeder_INSERT(pID, "Kupac", "C10", "Magacin", "Rampa 2", "Ulica 1", "Sprat 3", "Beograd", "11000",
                    new DateTime(2024, 5, 1), "DOMACI", rok, "SRP");
                var paID = new ObjectParameter("paID", typeof(int));
                var artID = new ObjectParameter("artID", typeof(int));
                var jmID = new ObjectParameter("jmID", typeof(short));
                db.PorudzbinaLinija_INSERT(pID, 20000, art.artikal, 7m, jm.sifraJM, paID, artID, jmID);
                Assert.Equal(art.artID, (int)artID.Value);
                Assert.Equal(jm.jmID, (short)jmID.Value);

                // Header arguments map by position, counting pID as the first: the fifth goes to
                // Ship_to_Name_2, the seventh to Ship_to_Address_2, the eighth to Ship_to_City,
                // the ninth to Ship_to_Post_Code, and the twelfth (rok) to T_Delivery_Period.
                var h = db.PorudzbinaHeder_SELECT(pID).Single();
                Assert.Equal(broj, h.No_);
                Assert.Equal("Kupac", h.Sell_to_Name);
                Assert.Equal("Rampa 2", h.Ship_to_Name_2);
                Assert.Equal("Sprat 3", h.Ship_to_Address_2);
                Assert.Equal("11000", h.Ship_to_Post_Code);
                Assert.Equal(rok, h.T_Delivery_Period);
                Assert.Equal("Beograd", db.vNAV_PorudzbineHederi.Single(x => x.pID == pID).Ship_to_City);
                int pa = (int)paID.Value;
                var l = db.vNAV_PorudzbineLinije.Single(x => x.paID == pa);
                // The line view carries the order number as oNo_, taken from the signalling row.
                Assert.Equal(broj, l.oNo_);
                Assert.Equal(20000, l.Line_No_);
                Assert.Equal(7m, l.Qty__to_Ship);
                Assert.Equal(jm.sifraJM, l.sifraJM);
                Assert.Equal(1, db.vNedostajuciArtikli.Single(x => x.art == art.artikal && x.T == "O").cnt);
                // AsNoTracking is needed here and below because the same context re-reads the
                // status row after each procedure. A tracked query would return the entity it
                // already holds, with the old Status_ID.
                Assert.Equal(1, db.vNAV_PorudzbineStatusi.AsNoTracking().Single(x => x.pID == pID).Status_ID);

                // START moves both the order and its line to status 2. FINISHED then moves the
                // order to 4 and removes the article from vNedostajuciArtikli, even though the
                // line still exists.
                db.PorudzbinaSignal_START(pID);
                var st = db.vNAV_PorudzbineStatusi.AsNoTracking().Single(x => x.pID == pID);
                Assert.Equal(2, st.Status_ID);
                Assert.Equal("Kupac", st.Sell_to_Name);
                Assert.Equal(2, db.vNAV_PorudzbineLinije.AsNoTracking().Single(x => x.paID == pa).StatusID);
                db.PorudzbinaSignal_FINISHED(pID);
                Assert.Equal(4, db.vNAV_PorudzbineStatusi.AsNoTracking().Single(x => x.pID == pID).Status_ID);
                Assert.False(db.vNedostajuciArtikli.Any(x => x.art == art.artikal));

                // Null arguments overwrite, so Ship_to_Name and T_Delivery_Period become null
                // rather than keeping their earlier values.
                db.PorudzbinaHeder_UPDATE(pID, "Drugi kupac", "C20", null, null, null, null, "Niš", null, null, null, null, null);
                h = db.PorudzbinaHeder_SELECT(pID).Single();
                Assert.Equal("Drugi kupac", h.Sell_to_Name);
                Assert.Equal("Niš", h.Ship_to_City);
                Assert.Null(h.Ship_to_Name);
                Assert.Null(h.T_Delivery_Period);

                // Teardown runs line, then header, then signalling row, and the status view is
                // checked after the last of these.
                db.PorudzbinaLinija_DELETE(pa);
                Assert.False(db.vNAV_PorudzbineLinije.Any(x => x.pID == pID));
                db.PorudzbinaHeder_DELETE(pID);
                Assert.Empty(db.PorudzbinaHeder_SELECT(pID).ToList());
                db.PorudzbinaSignal_DELETE(pID);
                Assert.False(db.vNAV_PorudzbineStatusi.Any(x => x.pID == pID));
            }
        }

        [Fact]
        public void PickedQuantityOfAnOrderLineIsReadBack()
        {
            JediniceMere jm;
            Artikli art = NewArticle(out jm);
            using (MSWEntities db = ModelFactory.getMSWModel())
            {
                // Only a signalling row is created here; the line is inserted without any header.
                var pID = new ObjectParameter("pID", typeof(int));
                db.PorudzbinaSignal_INSERT(TestDb.Unique("PO"), pID);
                var paID = new ObjectParameter("paID", typeof(int));
                db.PorudzbinaLinija_INSERT((int)pID.Value, 10000, art.artikal, 9m, jm.sifraJM, paID,
                    new ObjectParameter("artID", typeof(int)), new ObjectParameter("jmID", typeof(short)));
                int pa = (int)paID.Value;

                var qty = new ObjectParameter("qty", typeof(decimal));
                // With no PorudzbineZadaciLinije row for the line, the output is DBNull.Value, not
                // zero.
                db.PribaviPikiraneKolicine(pa, qty);
                Assert.Equal(DBNull.Value, qty.Value);

                // One task row with pikirano 4.5 for this paID makes the output 4.5. The fresh
                // ObjectParameter ensures the value read comes only from the second call.
                TestDb.Add(new PorudzbineZadaciLinije { paID = pa, pikirano = 4.5m, tlzapoceta = DateTime.Now, zstID = 2 });
                qty = new ObjectParameter("qty", typeof(decimal));
                db.PribaviPikiraneKolicine(pa, qty);
                Assert.Equal(4.5m, (decimal)qty.Value);
            }
        }

        [Fact]
        public void LineForAnUnknownItemNumberIsRefused()
        {
            JediniceMere jm;
            NewArticle(out jm);
            var sig = TestDb.Add(new PrijemiSignalling { brojPrijema = TestDb.Unique("PR"), stID = 1, tzapoceto = DateTime.Now });
            string nepoznat = TestDb.Unique("X");
            using (MSWEntities db = ModelFactory.getMSWModel())
            {
                // ThrowsAny accepts any exception type, and GetBaseException reaches the innermost
                // exception, whose message must name the unknown item number.
                var e = Assert.ThrowsAny<Exception>(() => db.PrijemLinija_INSERT(sig.prID, 10000, nepoznat, 1m, jm.sifraJM,
                    new ObjectParameter("praID", typeof(int)), new ObjectParameter("artID", typeof(int)), new ObjectParameter("jmID", typeof(short))));
                Assert.Contains(nepoznat, e.GetBaseException().Message);
                // The refused insert leaves no PrijemiRazmena row for the receipt. The order case
                // below checks PorudzbineRazmena the same way.
                Assert.False(db.PrijemiRazmena.Any(r => r.prID == sig.prID));

                var pID = new ObjectParameter("pID", typeof(int));
                db.PorudzbinaSignal_INSERT(TestDb.Unique("PO"), pID);
                int p = (int)pID.Value;
                e = Assert.ThrowsAny<Exception>(() => db.PorudzbinaLinija_INSERT(p, 10000, nepoznat, 1m, jm.sifraJM,
                    new ObjectParameter("paID", typeof(int)), new ObjectParameter("artID", typeof(int)), new ObjectParameter("jmID", typeof(short))));
                Assert.Contains(nepoznat, e.GetBaseException().Message);
                Assert.False(db.PorudzbineRazmena.Any(r => r.pID == p));
            }
        }

        [Fact]
        public void BarcodesUnitsMakersAndVendorsAreBroughtInAndChanged()
        {
            JediniceMere jm;
            Artikli art = NewArticle(out jm);
            var jm2 = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("P") });
            string bk = TestDb.Unique("86"), bk2 = TestDb.Unique("87");
            string kod = TestDb.Unique("M"), dob = TestDb.Unique("V");
            // Source rows are written straight into the nav schema. The pNAV_mp_* procedures then
            // copy them into the application tables by code.
            TestDb.Scalar("insert into nav.\"ManufacturerDescription\" (\"Code\", \"Description\") values (@p0, @p1)", kod, "Proizvođač A");
            TestDb.Scalar("insert into nav.\"Vendor\" (\"No_\", \"Name\") values (@p0, @p1)", dob, "Dobavljač A");

            using (MSWEntities db = ModelFactory.getMSWModel())
            {
                // The barcode is tied to the article and unit by their codes, and it is found
                // below through artID.
                db.pNAV_mp_CrossReference_INSERT(art.artikal, jm.sifraJM, bk);
                var b = db.BarKodovi.Single(x => x.artID == art.artID);
                Assert.Equal(bk, b.barkod);
                Assert.Equal(jm.jmID, b.jmID);
                // The update finds the barcode by its old value bk, writes bk2 and switches the
                // unit to jm2.
                db.pNAV_mp_CrossReference_UPDATE(art.artikal, jm2.sifraJM, bk, bk2);
                // b is tracked by this context, so Reload is needed to see the row the procedure
                // changed; without it b would still show bk.
                db.Entry(b).Reload();
                Assert.Equal(bk2, b.barkod);
                Assert.Equal(jm2.jmID, b.jmID);

                // This moves the article's base unit bjmID to jm2.
                db.pNAV_mp_UnitOfMeasure_UPDATE(art.artikal, jm2.sifraJM);
                Assert.Equal(jm2.jmID, db.Artikli.Single(x => x.artID == art.artID).bjmID);

                db.pNAV_mp_ManufacturerDescription_INSERT(kod);
                Assert.Equal("Proizvođač A", db.Set<ProizvodjackiPodaci>().Single(x => x.ProizvKod == kod).ProizvOpis);
                // The description is changed only in the source table.
                // pNAV_mp_ManufacturerDescription_UPDATE then copies it again, and AsNoTracking
                // bypasses the entity tracked by the query above.
                TestDb.Scalar("update nav.\"ManufacturerDescription\" set \"Description\" = @p1 where \"Code\" = @p0", kod, "Proizvođač B");
                db.pNAV_mp_ManufacturerDescription_UPDATE(kod);
                Assert.Equal("Proizvođač B", db.Set<ProizvodjackiPodaci>().AsNoTracking().Single(x => x.ProizvKod == kod).ProizvOpis);

                db.pNAV_mp_Vendor_INSERT(dob);
                Assert.Equal("Dobavljač A", TestDb.Scalar("select \"nazivDobavljaca\" from \"Dobavljaci\" where \"brojDobavljaca\" = @p0", dob));
                // The vendor follows the same pattern: change the source Name, then
                // pNAV_mp_Vendor_UPDATE refreshes nazivDobavljaca in Dobavljaci.
                TestDb.Scalar("update nav.\"Vendor\" set \"Name\" = @p1 where \"No_\" = @p0", dob, "Dobavljač B");
                db.pNAV_mp_Vendor_UPDATE(dob);
                Assert.Equal("Dobavljač B", TestDb.Scalar("select \"nazivDobavljaca\" from \"Dobavljaci\" where \"brojDobavljaca\" = @p0", dob));
            }
        }
    }
}
