/*
 * Line row keyed by praID under header prID, with position brReda, an artID that links to Artikli
 * and a jmID that links to JediniceMere. Three decimal quantities, potrebno, primljeno and
 * odstampano, sit beside optional times of the last change and the last print.
 */
namespace SolviTec
{
    using System;
    using System.Collections.ObjectModel;
    
    public class PrijemiRazmena
    {
        /// <summary>
        /// Both child collections start empty, so a new line never has a null PrijemiDeklaracije or
        /// PrijemiZadaciLinije.
        /// </summary>
        public PrijemiRazmena()
        {
            this.PrijemiDeklaracije = new ObservableCollection<PrijemiDeklaracije>();
            this.PrijemiZadaciLinije = new ObservableCollection<PrijemiZadaciLinije>();
        }
    
        public int praID { get; set; }
        public int prID { get; set; }
        public int brReda { get; set; }
        public int artID { get; set; }
        public short jmID { get; set; }
        public decimal potrebno { get; set; }
        public decimal primljeno { get; set; }
        public decimal odstampano { get; set; }
        public Nullable<System.DateTime> tlastchange { get; set; }
        public Nullable<System.DateTime> tlastprint { get; set; }
        public byte[] version { get; set; }
    
        public virtual Artikli Artikli { get; set; }
        public virtual JediniceMere JediniceMere { get; set; }
        public virtual ObservableCollection<PrijemiDeklaracije> PrijemiDeklaracije { get; set; }
        public virtual PrijemiSignalling PrijemiSignalling { get; set; }
        public virtual ObservableCollection<PrijemiZadaciLinije> PrijemiZadaciLinije { get; set; }
    }
}
