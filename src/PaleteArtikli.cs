/*
 * One line under a Palete, joined to it by plID, with an artID and a required potrebno amount.
 */
namespace SolviTec
{
    public class PaleteArtikli
    {
        public int plArtID { get; set; }
        public int plID { get; set; }
        public int artID { get; set; }
        public decimal potrebno { get; set; }
    }
}
