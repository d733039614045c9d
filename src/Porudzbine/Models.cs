/*
 * Plain model classes for order lines and station tasks. LinijaPorudzbineKomplet groups the
 * objects that describe one line and raises PropertyChanged when pikirano is set or when
 * SignalKorpeChange is called. Its basket properties are derived from PZKorpe and rebuilt on every
 * read. ZadaciStanice holds per-station totals and keeps its station in an object field.
 */
using BasicUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace SolviTec.Porudzbine


{
    public class LineCountChangeEventArgs : EventArgs
    {
        private int? _id, _oldCount, _newCount;
        public int? Id { get { return _id; } set { _id = value; } }
        public int? OldCount { get { return _oldCount; } set { _oldCount = value; } }
        public int? NewCount { get { return _newCount; } set { _newCount = value; } }
        public LineCountChangeEventArgs() { }
        /// <summary>
        /// OldCount is left null by this constructor; only Id and NewCount are set.
        /// </summary>
        public LineCountChangeEventArgs(int ID, int newCount) { _id = ID; _newCount = newCount; }
    }
    public class PikiranoStanje
    {
        public int paID { get; set; }
        public decimal kolicina { get; set; }
        public byte[] verzija { get; set; }
        public PikiranoStanje() { }
    }
    public class LinijaPorudzbineKomplet : INotifyPropertyChanged
    {
        private PikiranoStanje _pikirano;
        /// <summary>
        /// The event is raised on every set, even when the same instance is assigned again.
        /// </summary>
        public PikiranoStanje pikirano { get { return _pikirano; } set { _pikirano = value; OnPropertyChanged(nameof(pikirano)); } }
        public event PropertyChangedEventHandler PropertyChanged;
        public short[] korpeIDs { get 
            {
                if (PZKorpe != null)
                {
                    // A new array is built from each element's kpID, in list order.
                    return PZKorpe.Select(i => i.kpID).ToArray();
                }
                return null;
            } }
        /// <summary>
        /// Returns null when PZKorpe is null and an empty string for an empty list.
        /// </summary>
        public string korpeIDstring { get
            {
                if (PZKorpe != null)
                {
                    string str = "";
                    var ids = korpeIDs;
                    if (ids != null)
                    {
                        foreach (short ks in ids)
                        {
                            // For ids 7 and 42 this gives "K007 K042 ", with a trailing space.
                            str += "K" + ks.ToString("000") + " ";
                        }
                    }
                    return str;


                }
                return null;
            }}
        public decimal? odvojenoDelta { get; set; }
        public PorudzbineSignalling porudzbinaSig { get; set; }
        public PorudzbineRazmena porudzbinaRed { get; set; }
        public Artikli artikal { get; set; }
        public JediniceMere jedm { get; set; }
        public List<PorudzbineZadaciLinijeKorpe> PZKorpe { get; set; }
        /// <summary>
        /// Replacing or editing PZKorpe raises no notification by itself. This raises one for the
        /// list and for both properties derived from it.
        /// </summary>
        public void SignalKorpeChange()
        {
            OnPropertyChanged(nameof(PZKorpe));
            OnPropertyChanged(nameof(korpeIDstring));
            OnPropertyChanged(nameof(korpeIDs));
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    public class ZadaciStanice
    {
        private object _stanica;

        public int? artikala { get; set; }
        public decimal? pikova { get; set; }
        public decimal? netoMasa { get; set; }
        public Stanice stanica
        {
            get
            {
                if (_stanica != null)
                    return (Stanice)_stanica;
                return null;
            }

            set { _stanica = value; }
        }
        public object Parent { get; set; }
        public object Tag { get; set; }
    }
}
