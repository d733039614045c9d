/*
 * Holds the columns stnID, nazivStanice and sttpID with three related collections and one related
 * StaniceTipovi; the constructor gives each collection an empty ObservableCollection, so code can
 * add to a new Stanice at once without a null check.
 */
namespace SolviTec
{
    using System.Collections.ObjectModel;
    
    public class Stanice
    {
        public Stanice()
        {
            this.PrijemiLocks = new ObservableCollection<PrijemiLocks>();
            this.PrijemiStanice = new ObservableCollection<PrijemiStanice>();
            this.PrijemiZadaciLinije = new ObservableCollection<PrijemiZadaciLinije>();
        }
    
        public short stnID { get; set; }
        public string nazivStanice { get; set; }
        public byte sttpID { get; set; }
    
        public virtual ObservableCollection<PrijemiLocks> PrijemiLocks { get; set; }
        public virtual ObservableCollection<PrijemiStanice> PrijemiStanice { get; set; }
        public virtual ObservableCollection<PrijemiZadaciLinije> PrijemiZadaciLinije { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public virtual StaniceTipovi StaniceTipovi { get; set; }
    }
}
