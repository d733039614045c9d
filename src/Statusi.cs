/*
 * Row keyed by the byte stID with status and opisstatusa texts. The constructor creates empty
 * collections for the Popisi, PorudzbineSignalling and PrijemiSignalling rows that refer to it, so
 * none of them is null on a new instance.
 */
namespace SolviTec
{
    using System.Collections.ObjectModel;

    public class Statusi
    {
        public Statusi()
        {
            this.Popisi = new ObservableCollection<Popisi>();
            this.PorudzbineSignalling = new ObservableCollection<PorudzbineSignalling>();
            this.PrijemiSignalling = new ObservableCollection<PrijemiSignalling>();
        }

        public byte stID { get; set; }
        public string status { get; set; }
        public string opisstatusa { get; set; }

        public virtual ObservableCollection<Popisi> Popisi { get; set; }
        public virtual ObservableCollection<PorudzbineSignalling> PorudzbineSignalling { get; set; }
        public virtual ObservableCollection<PrijemiSignalling> PrijemiSignalling { get; set; }
    }
}
