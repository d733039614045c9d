/*
 * Holds one task line of a count for display, filled by getLinijePopisa or popuniLinijuPopisa from
 * the task row and its article, unit and station.
 */
namespace SolviTec.Popis
{
    public class LinijaPopisa
    {
        public int popaID { get; set; }
        public int popID { get; set; }
        public int artID { get; set; }
        public string artikal { get; set; }
        public string opis { get; set; }
        public string adresa { get; set; }
        public string stdAdresa { get; set; }
        public string stdAdresa2 { get; set; }
        public decimal? kolicina { get; set; }
        public string sifraJM { get; set; }
        public System.DateTime? vreme { get; set; }
        /// <summary>
        /// An ESTATADR value stored as a byte; adrStatusString holds its member name.
        /// </summary>
        public byte adrStatus { get; set; }
        public string adrStatusString { get; set; }
        public short? stnID { get; set; }
        public string stanica { get; set; }
    }
}
