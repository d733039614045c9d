/*
 * Pairs one count entity with its summary values and the line and station lists that AktivniPopisi
 * fills in place; both lists stay null until first loaded.
 */
using System.ComponentModel;

namespace SolviTec.Popis
{
    public class PopisiAgregat
    {
        public Popisi popis { get; set; }
        public byte? minZstatus { get; set; }
        public byte? maxZstatus { get; set; }
        public byte[] minZversion { get; set; }
        public byte[] maxZversion { get; set; }
        public int? brojLinijaPopisa { get; set; }        
        public BindingList<LinijaPopisa> linije { get; set; }
        public BindingList<StaniceAgregat> stanice { get; set; }
    }
}
