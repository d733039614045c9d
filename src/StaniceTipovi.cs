/*
 * Row keyed by the byte sttpID with a tipStanice text. Its Stanice collection starts empty in the
 * constructor and holds the related Stanice rows.
 */
namespace SolviTec
{
    using System.Collections.ObjectModel;
    
    public class StaniceTipovi
    {
        public StaniceTipovi()
        {
            this.Stanice = new ObservableCollection<Stanice>();
        }
    
        public byte sttpID { get; set; }
        public string tipStanice { get; set; }
    
        public virtual ObservableCollection<Stanice> Stanice { get; set; }
    }
}
