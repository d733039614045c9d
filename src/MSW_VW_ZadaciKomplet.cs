/*
 * First part of the partial MSW_VW_ZadaciKomplet: paID, pID, a nullable stnID, adrpolice, a
 * required trazeno and nullable netoMasa and faktorp; the remaining columns are in
 * MSW_VW_ZadaciKompletSlot.cs.
 */
namespace SolviTec
{
    using System;
    
    public partial class MSW_VW_ZadaciKomplet
    {
        public int paID { get; set; }
        public int pID { get; set; }
        public Nullable<short> stnID { get; set; }
        public string adrpolice { get; set; }
        public decimal trazeno { get; set; }
        public Nullable<decimal> netoMasa { get; set; }
        public Nullable<decimal> faktorp { get; set; }
    }
}
