/*
 * One task line of a Popisi, keyed by popaID and tied to it by popID. It names an artID and
 * adrpolice and holds a nullable kolicina and start time, an optional stnID, a zstID and a
 * byte-array version.
 */
namespace SolviTec
{
    using System;
    
    public class PopisiLinijeZadaci
    {
        public int popaID { get; set; }
        public int popID { get; set; }
        public int artID { get; set; }
        public string adrpolice { get; set; }
        public Nullable<decimal> kolicina { get; set; }
        public Nullable<System.DateTime> tzapoceto { get; set; }
        public Nullable<short> stnID { get; set; }
        /// <summary>
        /// agregatiPopisa takes the Max and Min of zstID and of version over all lines of one
        /// Popisi.
        /// </summary>
        public byte zstID { get; set; }
        public byte[] version { get; set; }
    
        public virtual Artikli Artikli { get; set; }
        public virtual Stanice Stanice { get; set; }
        public virtual StatusiZadataka StatusiZadataka { get; set; }
    }
}
