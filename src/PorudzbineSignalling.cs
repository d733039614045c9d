/*
 * Entity with key pID, brojPorudzbine, a stID status byte, an optional dokLogID and a version,
 * holding its PorudzbineRazmena lines and a Statusi navigation.
 */
namespace SolviTec
{
    using System;
    using System.Collections.ObjectModel;
    
    public partial class PorudzbineSignalling
    {
        public PorudzbineSignalling()
        {
            // Starts empty, so lines can be added without a null check.
            this.PorudzbineRazmena = new ObservableCollection<PorudzbineRazmena>();
        }
    
        public int pID { get; set; }
        public string brojPorudzbine { get; set; }
        /// <summary>
        /// syncOrders takes rows whose stID runs from Nov up to Zatvoren and sets it to
        /// STATUSILISTE.ISPISANA.
        /// </summary>
        public byte stID { get; set; }
        public Nullable<int> dokLogID { get; set; }
        public byte[] version { get; set; }
    
        public virtual ObservableCollection<PorudzbineRazmena> PorudzbineRazmena { get; set; }
        public virtual Statusi Statusi { get; set; }
    }
}
