/*
 * Pairs a pID with a grupaknj string, both plain properties.
 */
namespace SolviTec
{
    public class PorudzbineHederi
    {
        public int pID { get; set; }
        public string grupaknj { get; set; }
    }
}
