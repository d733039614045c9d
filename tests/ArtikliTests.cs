using SolviTec;
using SolviTec.CrossReference;
using SolviTec.SELVAROArtikli;
using Xunit;

namespace MSW.Tests
{
    public class ArtikliTests
    {
        public ArtikliTests() { TestDb.UsePreferences(); }

        [Fact]
        public void LookupArtikalReturnsTheArticleOrNull()
        {
            var jm = TestDb.Add(new JediniceMere { sifraJM = TestDb.Unique("K") });
            var art = TestDb.Add(new Artikli { artikal = TestDb.Unique("A"), opis = "Vijak M6", bjmID = jm.jmID, faktorp = 10, adrpolice = "A-01-02", netoMasa = 0.25m });

            ArtikalData d = ArtikalLookup.lookupArtikal(art.artID);
            Assert.Equal(art.artikal, d.artikal);
            Assert.Equal("Vijak M6", d.opis);
            Assert.Equal(jm.jmID, d.bjmID);
            Assert.Equal(10m, d.faktorp);
            Assert.Equal("A-01-02", d.adrpolice);
            Assert.Null(ArtikalLookup.lookupArtikal(-1));
        }
    }
}
