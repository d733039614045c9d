/*
 * Entity with key prID, brojPrijema, a required stID and an optional zstID, a start time, a
 * dokLogID and a byte-array version. It navigates to its PrijemiHederi, PrijemiLocks,
 * PrijemiRazmena and PrijemiStanice and to both status tables. PrijemKomplet carries one of these
 * beside each PrijemiRazmena line it wraps.
 */
namespace SolviTec
{
    using System;
    using System.Collections.ObjectModel;
    
    public class PrijemiSignalling
    {
        public PrijemiSignalling()
        {
            // All three collections start empty rather than null.
            this.PrijemiLocks = new ObservableCollection<PrijemiLocks>();
            this.PrijemiRazmena = new ObservableCollection<PrijemiRazmena>();
            this.PrijemiStanice = new ObservableCollection<PrijemiStanice>();
        }
    
        public int prID { get; set; }
        public string brojPrijema { get; set; }
        public byte stID { get; set; }
        /// <summary>
        /// Unlike stID, zstID is nullable, so a row may have no value here.
        /// </summary>
        public Nullable<byte> zstID { get; set; }
        public Nullable<System.DateTime> tzapoceto { get; set; }
        /// <summary>
        /// Nullable like PorudzbineSignalling.dokLogID, which syncOrders fills from a procedure
        /// output.
        /// </summary>
        public Nullable<int> dokLogID { get; set; }
        public byte[] version { get; set; }
    
        public virtual PrijemiHederi PrijemiHederi { get; set; }
        public virtual ObservableCollection<PrijemiLocks> PrijemiLocks { get; set; }
        public virtual ObservableCollection<PrijemiRazmena> PrijemiRazmena { get; set; }
        public virtual ObservableCollection<PrijemiStanice> PrijemiStanice { get; set; }
        public virtual Statusi Statusi { get; set; }
        public virtual StatusiZadataka StatusiZadataka { get; set; }
    }
}
