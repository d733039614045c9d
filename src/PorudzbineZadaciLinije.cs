/*
 * Task row that shares its paID key with one PorudzbineRazmena and navigates back to it and to
 * Stanice. It holds a pikirano amount, an optional stnID, start and change times, a zstID and a
 * version.
 */
namespace SolviTec
{
    using System;
    
    public class PorudzbineZadaciLinije
    {
        public int paID { get; set; }
        public decimal pikirano { get; set; }
        public Nullable<short> stnID { get; set; }
        public Nullable<System.DateTime> tlpromenjena { get; set; }
        public System.DateTime tlzapoceta { get; set; }
        public byte zstID { get; set; }
        public byte[] version { get; set; }
    
        public virtual PorudzbineRazmena PorudzbineRazmena { get; set; }
        public virtual Stanice Stanice { get; set; }
    }
}
