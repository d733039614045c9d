/*
 * Row keyed by dkID that belongs to a PrijemiRazmena line through praID and optionally to a
 * BarKodovi row through barkodID. Its version bytes can be wrapped by SQLRowVersion for ordering.
 */
namespace SolviTec
{
    using System;
    
    public class PrijemiDeklaracije
    {
        public int dkID { get; set; }
        public Nullable<int> barkodID { get; set; }
        public int praID { get; set; }
        public short kopija { get; set; }
        public byte[] version { get; set; }
        public System.DateTime timestamp { get; set; }
        public bool printed { get; set; }
    
        public virtual BarKodovi BarKodovi { get; set; }
        public virtual PrijemiRazmena PrijemiRazmena { get; set; }
    }
}
