/*
 * Holds one article row as an Entity Framework entity. Nullable properties stand for columns that
 * may be empty, and virtual navigation properties lead to its unit, its manufacturer data and its
 * exchange lines.
 */
namespace SolviTec
{
    using System;
    using System.Collections.ObjectModel;
    
    public class Artikli
    {
        public Artikli()
        {
            // Starting with an empty collection lets callers add exchange lines without first
            // checking for null.
            this.PrijemiRazmena = new ObservableCollection<PrijemiRazmena>();
        }
    
        public int artID { get; set; }
        public string artikal { get; set; }
        public string opis { get; set; }
        public Nullable<short> bjmID { get; set; }
        public Nullable<decimal> faktorp { get; set; }
        public Nullable<int> dobavljacID { get; set; }
        public string adrpolice { get; set; }
        public string adrpolice2 { get; set; }
        public Nullable<decimal> kolPoJd { get; set; }
        public Nullable<decimal> netoMasa { get; set; }
        public Nullable<int> ppodID { get; set; }
    
        public virtual JediniceMere JediniceMere { get; set; }
        public virtual ObservableCollection<PrijemiRazmena> PrijemiRazmena { get; set; }
        public virtual ProizvodjackiPodaci ProizvodjackiPodaci { get; set; }
    }
}
