namespace SolviTec.SELVAROArtikli
{
    /// <summary>
    /// Klasa koja definise artikal.
    /// </summary>
    public class ArtikalData
    {
        /// <summary>
        /// ID artikla.
        /// </summary>
        public int artID { get; set; }

        /// <summary>
        /// Šifra artikla.
        /// </summary>
        public string artikal { get; set; }

        /// <summary>
        /// Naziv artikla.
        /// </summary>
        public string opis { get; set; }

        /// <summary>
        /// ID jedinice mere.
        /// </summary>
        public short? bjmID { get; set; }

        /// <summary>
        /// Faktor pakovanja.
        /// </summary>
        public decimal? faktorp { get; set; }

        /// <summary>
        /// ID dobavljaca.
        /// </summary>
        public int? dobavljacID { get; set; }

        /// <summary>
        /// Broj gde se artikal nalazi u skladištu (u hali).
        /// </summary>
        public string adrpolice { get; set; }

        /// <summary>
        /// Broj gde se artikal nalazi u skladištu (u spratu, ako postoji).
        /// </summary>
        public string adrpolice2 { get; set; }

        /// <summary>
        /// ID grupe podgrupe.
        /// </summary>
        public int? ppodID { get; set; }

        /// <summary>
        /// Neto masa.
        /// </summary>
        public decimal? netoMasa { get; set; }

        /// <summary>
        /// Količina po jedinici dinamičke robe.
        /// </summary>
        public decimal? kolPoJd { get; set; }

        /// <summary>
        /// Podrazumevani konstruktor.
        /// </summary>
        public ArtikalData()
        { }

        /// <summary>
        /// Parametarski konstruktor.
        /// </summary>
        /// <param name="ArtID">ID artikla.</param>
        /// <param name="Artikal">Šifra artikla.</param>
        /// <param name="Opis">Naziv artikla.</param>
        /// <param name="BjmID">ID jedinice mere.</param>
        /// <param name="Faktorp">Faktor pakovanja.</param>
        /// <param name="DobavljacID">ID dobavljaca.</param>
        /// <param name="Adrpolice">Broj gde se artikal nalazi u skladištu (u hali).</param>
        /// <param name="Adrpolice2">Broj gde se artikal nalazi u skladištu (u spratu, ako postoji).</param>
        /// <param name="PpodID">ID grupe podgrupe.</param>
        /// <param name="NetoMasa">Neto masa artikla.</param>
        /// <param name="KolPoJd">Količina po jedinici dinamičke robe.</param>
        public ArtikalData(int ArtID, string Artikal, string Opis, short? BjmID, decimal? Faktorp, int? DobavljacID, string Adrpolice, string Adrpolice2, int? PpodID, decimal? NetoMasa, decimal? KolPoJd)
        {
            // Parameters follow property order. Adrpolice and Adrpolice2 are both strings, and
            // NetoMasa and KolPoJd are both decimal?. Passing either pair swapped compiles without
            // error and stores the values in the wrong properties.
            artID = ArtID;
            artikal = Artikal;
            opis = Opis;
            bjmID = BjmID;
            faktorp = Faktorp;
            dobavljacID = DobavljacID;
            adrpolice = Adrpolice;
            adrpolice2 = Adrpolice2;
            ppodID = PpodID;
            netoMasa = NetoMasa;
            kolPoJd = KolPoJd;
        }
    }
}
