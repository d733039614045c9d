/*
 * Plain data shape for one row with a required praID and stID, string identifiers and article
 * text, and a nullable decimal nedostaje that may be absent.
 */
namespace SolviTec
{
    using System;
    
    public class MSW_VW_PrijemiKomplet
    {
        public int praID { get; set; }
        public byte stID { get; set; }
        public string brojIsporukeDob { get; set; }
        public string brojPrijema { get; set; }
        public string artikal { get; set; }
        public string opis { get; set; }
        public string sifraJM { get; set; }
        public Nullable<decimal> nedostaje { get; set; }
    }
}
