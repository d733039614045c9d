/*
 * Row pairing a prID with a stnID and a vreme time, with references to the matching
 * PrijemiSignalling and Stanice rows.
 */
namespace SolviTec
{
    using System;
    
    public class PrijemiStanice
    {
        public int prID { get; set; }
        public short stnID { get; set; }
        public System.DateTime vreme { get; set; }
        public byte[] version { get; set; }
    
        public virtual PrijemiSignalling PrijemiSignalling { get; set; }
        public virtual Stanice Stanice { get; set; }
    }
}
