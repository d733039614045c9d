/*
 * Entity for a unit of measure with its code, and with the exchange lines that use it, started as
 * an empty collection.
 */
namespace SolviTec
{
    using System.Collections.ObjectModel;
    
    public class JediniceMere
    {
        public JediniceMere()
        {
            this.PrijemiRazmena = new ObservableCollection<PrijemiRazmena>();
        }
    
        public short jmID { get; set; }
        public string sifraJM { get; set; }
    
        public virtual ObservableCollection<PrijemiRazmena> PrijemiRazmena { get; set; }
    }
}
