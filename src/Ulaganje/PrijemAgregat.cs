/*
 * Bundles pridob, prijem and heder records as one item of UlaganjeAgregat.
 */
namespace SolviTec.Ulaganje
{
    public class PrijemAgregat
    {
        public PrijemiIsporukeDob pridob { get; set; }
        public PrijemiSignalling prijem { get; set; }
        public PrijemiHederi heder { get; set; }
    }
}
