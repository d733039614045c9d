namespace SolviTec.SELVAROArtikli
{
    using System.Linq;

    /// <summary>
    /// Klasa koja definiše strukturu za turbo pretragu artikala iz tabele artikala.
    /// </summary>
    public class ArtikalLookup
    {
        /// <summary>
        /// Statican metoda za turbo učitavanje artikla po ID artikla
        /// </summary>
        /// <param name="artID">ID artikla</param>
        /// <returns>Namenski objekat koji sadrži podatke o traženom artiklu</returns>
        public static ArtikalData lookupArtikal(int artID)
        {
            // Returns null when no article has the ID. Otherwise the first match is copied into a
            // detached ArtikalData, so nothing depends on the context after it is disposed.
            using (var mwsEntModel = DataFactories.ModelFactory.getMSWModel())
            {
                mwsEntModel.Configuration.AutoDetectChangesEnabled = false;
                mwsEntModel.Configuration.ProxyCreationEnabled = false;
                // With proxy creation off, Entity Framework cannot lazy-load navigation properties
                // whatever this flag says. Only scalar columns are copied below.
                mwsEntModel.Configuration.LazyLoadingEnabled = true;

                var dataOut = from l in mwsEntModel.Artikli where l.artID == artID select l;
                // Any and FirstOrDefault run as two separate queries.
                if (dataOut.Any())
                {
                    Artikli artikal = dataOut.FirstOrDefault();
                    ArtikalData outData = new ArtikalData
                    {
                        artID = artikal.artID,
                        artikal = artikal.artikal,
                        opis = artikal.opis,
                        bjmID = artikal.bjmID,
                        faktorp = artikal.faktorp,
                        dobavljacID = artikal.dobavljacID,
                        adrpolice = artikal.adrpolice,
                        adrpolice2 = artikal.adrpolice2,
                        kolPoJd = artikal.kolPoJd,
                        netoMasa = artikal.netoMasa,
                        ppodID = artikal.ppodID
                    };
                    return outData;
                }
            }
            return null;
        }
    }
}
