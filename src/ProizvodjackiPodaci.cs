/*
 * Row keyed by ppodID with ProizvKod and ProizvOpis texts. The constructor starts its Artikli
 * collection empty, so related rows can be added at once.
 */
namespace SolviTec
{
    using System.Collections.ObjectModel;

    public class ProizvodjackiPodaci
    {
        public ProizvodjackiPodaci()
        {
            this.Artikli = new ObservableCollection<Artikli>();
        }
    
        public int ppodID { get; set; }
        public string ProizvKod { get; set; }
        public string ProizvOpis { get; set; }
    
        public virtual ObservableCollection<Artikli> Artikli { get; set; }
    }
}
