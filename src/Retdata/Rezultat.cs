namespace SolviTec.Retdata
{
    /// <summary>
    /// Outcome of a booking on a receipt or order line: a status, a message for the user and the
    /// line, article or basket it concerns.
    /// </summary>
    public class Rezultat
    {
        public enum statusiRezultata
        {
            sveOK = 0,
            greska,
            nepostojiPrijemnica,
            potrebnoAktiviratiPaletu,
            greskaAzuriranjaPaleta,
            previseJeSkinuto,
            podatakJeAzurirao,
            podatakJeAzuriran,
            nemoguceOduzeti,
            nemaArtikla,
            nemaPodataka,
            artikalNePripadaPromeni,
            nemaArtikalaUKorpi,
            previseArtikala
        }

        public Rezultat(statusiRezultata status, string poruka)
            : this(status, poruka, null)
        {
        }

        public Rezultat(statusiRezultata status, string poruka, object podatak)
        {
            this.status = status;
            this.poruka = poruka;
            this.podatak = podatak;
        }

        public statusiRezultata status { get; private set; }
        public string poruka { get; private set; }
        public object podatak { get; private set; }
        public decimal? kolicina { get; set; }
        public bool overrideFaktoraPorudzbine { get; set; }
    }
}
