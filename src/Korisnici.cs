/*
 * Entity for a user keyed by a short ID, with its PrijemiLocks rows started as an empty
 * collection.
 */
namespace SolviTec
{
    using System.Collections.ObjectModel;
    
    public class Korisnici
    {
        public Korisnici()
        {
            this.PrijemiLocks = new ObservableCollection<PrijemiLocks>();
        }
    
        public short uID { get; set; }
    
        public virtual ObservableCollection<PrijemiLocks> PrijemiLocks { get; set; }
    }
}
