/*
 * Row keyed by priDobID, with a brojIsporukeDob text, a vreme time and version bytes, plus
 * collections of the PrijemiHederi, Palete and DirektnoOdvajanje rows tied to it.
 */
namespace SolviTec
{
    using System;
    using System.Collections.ObjectModel;
    
    public class PrijemiIsporukeDob
    {
        /// <summary>
        /// All three collections are created empty here, so a new instance can take items without a
        /// null check. ObservableCollection raises change notifications as items come and go.
        /// </summary>
        public PrijemiIsporukeDob()
        {
            this.PrijemiHederi = new ObservableCollection<PrijemiHederi>();
            this.Palete = new ObservableCollection<Palete>();
            this.DirektnoOdvajanje = new ObservableCollection<DirektnoOdvajanje>();
        }
    
        public int priDobID { get; set; }
        public string brojIsporukeDob { get; set; }
        public System.DateTime vreme { get; set; }
        public byte[] version { get; set; }
    
        public virtual ObservableCollection<PrijemiHederi> PrijemiHederi { get; set; }
        public virtual ObservableCollection<Palete> Palete { get; set; }
        public virtual ObservableCollection<DirektnoOdvajanje> DirektnoOdvajanje { get; set; }
    }
}
