/*
 * Row keyed by przaID under a PrijemiRazmena line through praID, holding a decimal kolicina, an
 * adrpolice text and a time. stnID is optional, so Stanice may be null.
 */
namespace SolviTec
{
    using System;
    
    public class PrijemiZadaciLinije
    {
        public int przaID { get; set; }
        public int praID { get; set; }
        public Nullable<short> stnID { get; set; }
        public decimal kolicina { get; set; }
        public string adrpolice { get; set; }
        public System.DateTime vreme { get; set; }
        public byte[] version { get; set; }
    
        public virtual PrijemiRazmena PrijemiRazmena { get; set; }
        public virtual Stanice Stanice { get; set; }
    }
}
