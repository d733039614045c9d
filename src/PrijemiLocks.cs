/*
 * Row keyed by prID that records a uID and a stnID with a time, and links to the Korisnici,
 * PrijemiSignalling and Stanice rows those keys name.
 */
namespace SolviTec
{
    using System;
    
    public class PrijemiLocks
    {
        public int prID { get; set; }
        public short uID { get; set; }
        public short stnID { get; set; }
        public System.DateTime time { get; set; }
        public byte[] version { get; set; }
    
        public virtual Korisnici Korisnici { get; set; }
        public virtual PrijemiSignalling PrijemiSignalling { get; set; }
        public virtual Stanice Stanice { get; set; }
    }
}
