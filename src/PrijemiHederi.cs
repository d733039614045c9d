/*
 * Header row keyed by prID, holding text fields and an optional datumknj. The optional priDobID
 * ties it to one PrijemiIsporukeDob, whose PrijemiHederi collection lists it back, and
 * PrijemiSignalling references its related row.
 */
namespace SolviTec
{
    using System;
    
    public class PrijemiHederi
    {
        public int prID { get; set; }
        public string imeDobavljaca { get; set; }
        public string brojDobavljaca { get; set; }
        public string brojIsporukeDob { get; set; }
        public Nullable<System.DateTime> datumknj { get; set; }
        public string grupaknj { get; set; }
        public byte[] version { get; set; }
        public Nullable<int> priDobID { get; set; }
    
        public virtual PrijemiSignalling PrijemiSignalling { get; set; }
        public virtual PrijemiIsporukeDob PrijemiIsporukeDob { get; set; }
    }
}
