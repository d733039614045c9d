/*
 * Holds one row as plain properties: int keys przaID, prID, praID and artID, a stnID that may be
 * null beside nazivStanice, a decimal kolicina and a vreme that is never null.
 */
namespace SolviTec
{
    using System;
    
    public class SELVARO_VW_Ulaganja_DML
    {
        public int przaID { get; set; }
        public int prID { get; set; }
        public int praID { get; set; }
        public int artID { get; set; }
        public string artikal { get; set; }
        public string opis { get; set; }
        public Nullable<short> stnID { get; set; }
        public string nazivStanice { get; set; }
        public decimal kolicina { get; set; }
        public string adrpolice { get; set; }
        public System.DateTime vreme { get; set; }
    }
}
