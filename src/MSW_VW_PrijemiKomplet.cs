namespace SolviTec
{
    using System;
    
    public class MSW_VW_PrijemiKomplet
    {
        public int praID { get; set; }
        public byte stID { get; set; }
        public string brojIsporukeDob { get; set; }
        public Nullable<decimal> nedostaje { get; set; }
    }
}
