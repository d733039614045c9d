/*
 * Row keyed by the byte zstID with statusZadatka and opis texts. The constructor starts its
 * PrijemiSignalling and PopisiLinijeZadaci collections empty, so related rows can be added right
 * away.
 */
namespace SolviTec
{
    using System.Collections.ObjectModel;

    public class StatusiZadataka
    {
        public StatusiZadataka()
        {
            this.PrijemiSignalling = new ObservableCollection<PrijemiSignalling>();
            this.PopisiLinijeZadaci = new ObservableCollection<PopisiLinijeZadaci>();
        }

        public byte zstID { get; set; }
        public string statusZadatka { get; set; }
        public string opis { get; set; }

        public virtual ObservableCollection<PrijemiSignalling> PrijemiSignalling { get; set; }
        public virtual ObservableCollection<PopisiLinijeZadaci> PopisiLinijeZadaci { get; set; }
    }
}
