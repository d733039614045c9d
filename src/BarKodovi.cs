/*
 * Entity for one barcode row, linking a barcode string to an article ID and a unit ID, with its
 * declaration rows as a collection.
 */
namespace SolviTec
{
    using System.Collections.ObjectModel;
    
    public class BarKodovi
    {
        public BarKodovi()
        {
            this.PrijemiDeklaracije = new ObservableCollection<PrijemiDeklaracije>();
        }
    
        public int barkodID { get; set; }
        public int artID { get; set; }
        public string barkod { get; set; }
        public short jmID { get; set; }
    
        public virtual ObservableCollection<PrijemiDeklaracije> PrijemiDeklaracije { get; set; }
    }
}
