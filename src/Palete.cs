/*
 * Entity with key plID, two reference strings and an optional priDobID. It navigates to its
 * PaleteArtikli lines and to one PrijemiIsporukeDob.
 */
namespace SolviTec
{
    using System;
    using System.Collections.ObjectModel;
    
    public class Palete
    {
        public Palete()
        {
            // Starts with an empty collection, so lines can be added without a null check.
            this.PaleteArtikli = new ObservableCollection<PaleteArtikli>();
        }
    
        public int plID { get; set; }
        public string loadNumber { get; set; }
        public string palletReference { get; set; }
        public Nullable<int> priDobID { get; set; }
    
        public virtual ObservableCollection<PaleteArtikli> PaleteArtikli { get; set; }
        public virtual PrijemiIsporukeDob PrijemiIsporukeDob { get; set; }
    }
}
