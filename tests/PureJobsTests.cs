/*
 * Checks logic that needs no database: how SQLRowVersion orders and compares, including nulls;
 * points and ratios derived by PTuple, PKorisnik and Koeficijent; file names built by FileUtils;
 * and status text of put-away lines and order aggregates. The assembly attribute turns off
 * parallel test runs for every test class, since tests share static state such as
 * AppCredentials.stationID and the station sign-in.
 */
using System;
using System.IO;
using System.Linq;
using SolviTec;
using SolviTec.AAA;
using SolviTec.FileIO;
using SolviTec.Performanse;
using SolviTec.SELVAROArtikli;
using SolviTec.Ulaganje;
using SolviTec.Zadaci;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MSW.Tests
{
    public class PureJobsTests
    {
        /// <summary>
        /// On a little-endian machine, reversing BitConverter's bytes gives the 8-byte big-endian
        /// form of n: 255 becomes 00…00 FF and 256 becomes 00…01 00.
        /// </summary>
        static byte[] V(ulong n) { return BitConverter.GetBytes(n).Reverse().ToArray(); }

        [Fact]
        public void RowVersionsCompareAsBigEndianNumbers()
        {
            // 255 < 256 even though a's last byte (FF) is greater than b's (00), so comparison
            // goes by big-endian value.
            SQLRowVersion a = V(0x00000000000000FF), b = V(0x0000000000000100);
            Assert.True(a < b);
            Assert.True(b > a);
            Assert.True(a == (SQLRowVersion)V(255));
            Assert.Equal(255UL, a.value);
            Assert.Equal(V(256), (byte[])b);
            Assert.Equal(-1, ((IComparable)a).CompareTo(b));
        }

        [Fact]
        public void RowVersionNullsAndBadLengths()
        {
            SQLRowVersion a = V(1);
            // null sorts below any version and equals only null.
            Assert.True((SQLRowVersion)null < a);
            Assert.False(a < (SQLRowVersion)null);
            Assert.True((SQLRowVersion)null == (SQLRowVersion)null);
            Assert.False(a == (SQLRowVersion)null);
            Assert.True((SQLRowVersion)null <= a);
            Assert.False(a <= (SQLRowVersion)null);
            Assert.True(a >= (SQLRowVersion)null);
            // An empty array gives a null value, while a length of 2 is rejected.
            Assert.Null(new SQLRowVersion(new byte[0]).value);
            Assert.Throws<ArgumentException>(() => new SQLRowVersion(new byte[] { 1, 2 }));
        }

        [Fact]
        public void WorkerPointsAddUpFromTheirDataSets()
        {
            // Points are ispunjeno × koef_i summed: 40 × 0.5 + 10 × 1 = 30, and BrojLinija with no
            // coefficient adds 0.
            var ulaz = new SkupPodataka
            {
                BrojPikova = new PTuple { ispunjeno = 40, koef_i = 0.5m },
                Masa = new PTuple { ispunjeno = 10, koef_i = 1 },
                BrojLinija = new PTuple { ispunjeno = 3 }
            };
            var korisnik = new PKorisnik { UlazStanica = ulaz, PopisTerminal = new SkupPodataka() };
            Assert.Equal(30m, korisnik.totalPoints);
            // totalPoints is recomputed from the data sets: 20 + 20 = 40; a PKorisnik with no data
            // sets gives 0.
            ulaz.Masa.ispunjeno = 20;
            Assert.Equal(40m, korisnik.totalPoints);
            Assert.Equal(0m, new PKorisnik().totalPoints);
        }

        [Fact]
        public void TupleDerivedValues()
        {
            // ispunjeno_p = 30 / 40 = 0.75, poen_p = 0.75 × 2 = 1.5, and vremeH = 5400 / 3600 =
            // 1.5.
            var t = new PTuple { zadato = 40, ispunjeno = 30, koef_i_p = 2, vreme = 5400 };
            Assert.Equal(1.5m, t.poen_p);
            Assert.Equal(0.75m, t.ispunjeno_p);
            Assert.Equal(1.5m, t.vremeH);
            Assert.Equal(15m, t.isp_po_satu);
            // A zero zadato or zero vreme gives 0 instead of a division error.
            t.zadato = 0;
            t.vreme = 0;
            Assert.Equal(0m, t.poen_p);
            Assert.Equal(0m, t.isp_po_satu);
            Assert.Equal(0m, new PTuple().poen);
        }

        [Fact]
        public void CoefficientIsClamped()
        {
            // Values are clamped to ±1,000,000, and ToString is "K" plus the index, or "-" when
            // unset.
            var k = new Koeficijent { index = 3, value = 2500000 };
            Assert.Equal(1000000m, k.value);
            k.value = -2000000;
            Assert.Equal(-1000000m, k.value);
            k.value = 12.5m;
            Assert.Equal(12.5m, k.value);
            Assert.Equal("K3", k.ToString());
            Assert.Equal("-", new Koeficijent().ToString());
        }

        [Fact]
        public void IncrementFileNameFindsAFreeName()
        {
            string dir = Path.Combine(Path.GetTempPath(), "msw-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            short? stanica = AppCredentials.stationID;
            try
            {
                // The station ID is part of the generated name, so it is set here and restored in
                // finally.
                AppCredentials.stationID = 7;
                var date = new DateTime(2026, 12, 13, 8, 30, 5);
                string prvo = FileUtils.incrementFileName(dir, "lista:1.pdf", date);
                // ':' becomes '_', and the station ID and date (yyyyMMdd HHmmss) are appended; a
                // name that already exists gets "(0)", while '{' is kept.
                Assert.Equal(dir + "\\lista_1 7 20261213 083005.pdf", prvo);
                File.WriteAllText(prvo, "");
                Assert.Equal(dir + "\\lista_1 7 20261213 083005(0).pdf", FileUtils.incrementFileName(dir, "lista:1.pdf", date));
                Assert.Equal(dir + "\\bad{name 7 20261213 083005.pdf", FileUtils.incrementFileName(dir, "bad{name.pdf", date));
            }
            finally
            {
                AppCredentials.stationID = stanica;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void PutAwayAddressStatus()
        {
            // ulAdresaStatus is null before a put-away address is set, "1" or "2" when it matches
            // adrpolice1 or adrpolice2, and "N" otherwise.
            var l = new UlaganjeLinija { adrpolice1 = "A-01", adrpolice2 = "B-02" };
            Assert.Null(l.ulAdresaStatus);
            l.adrpoliceUl = "A-01";
            Assert.Equal("1", l.ulAdresaStatus);
            l.adrpoliceUl = "B-02";
            Assert.Equal("2", l.ulAdresaStatus);
            l.adrpoliceUl = "C-03";
            Assert.Equal("N", l.ulAdresaStatus);
        }

        [Fact]
        public void OrderTaskStatusName()
        {
            // The status is "Nov" by default and "Potvrđen" for minStatus 1 with maxStatus 4; a
            // missing maxStatus gives "GREŠKA".
            var a = new PorudzbineZadaciAgregat();
            Assert.Equal("Nov", a.status);
            a.minStatus = 1;
            a.maxStatus = 4;
            Assert.Equal("Potvrđen", a.status);
            a.maxStatus = null;
            Assert.Equal("GREŠKA", a.status);
        }

        [Fact]
        public void DeclarationsAreDistinctByArticle()
        {
            // The comparer looks at artID only, so the two artID 1 entries collapse into one, and
            // it handles nulls without throwing.
            var cmp = new DeklaracijaData.KomparatorByArtID();
            var lista = new[]
            {
                new DeklaracijaData { artID = 1, kodJID = 1 },
                new DeklaracijaData { artID = 1, kodJID = 2 },
                new DeklaracijaData { artID = 2 }
            };
            Assert.Equal(2, lista.Distinct(cmp).Count());
            Assert.True(cmp.Equals(null, null));
            Assert.False(cmp.Equals(lista[0], null));
        }
    }
}
