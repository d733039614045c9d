/*
 * Holds one row as plain properties with no logic: ints praID and artID, eight text fields, and a
 * timestamp that is null when the row has none.
 */
namespace SolviTec
{
    using System;
    
    public class SELVARO_VW_PrijemiDeklaracije
    {
        public int praID { get; set; }
        public int artID { get; set; }
        public string artikal { get; set; }
        public string opis { get; set; }
        public string barkod { get; set; }
        public string adrpolice { get; set; }
        public string adrpolice2 { get; set; }
        public string ProizvOpis { get; set; }
        public string nazivDobavljaca { get; set; }
        public string nazivDrzave { get; set; }
        /// <summary>
        /// A plain bool, so it is never null and reads false until set.
        /// </summary>
        public bool printed { get; set; }
        public Nullable<System.DateTime> timestamp { get; set; }
    }
}
