/*
 * Entity with key popID, naziv, lokacija, a stID status byte and a tzapoceto time. It holds its
 * PopisiLinijeZadaci and PopisiStanice and a Statusi navigation.
 */
namespace SolviTec
{
    using System;
    using System.Collections.ObjectModel;
    
    public class Popisi
    {
        public Popisi()
        {
            // Both collections start empty rather than null.
            this.PopisiLinijeZadaci = new ObservableCollection<PopisiLinijeZadaci>();
            this.PopisiStanice = new ObservableCollection<PopisiStanice>();
        }
    
        public int popID { get; set; }
        public string naziv { get; set; }
        public string lokacija { get; set; }
        /// <summary>
        /// AktivniPopisi counts a row as active only while stID is below
        /// StatusiEnum.ESTAPOP.Zatvoren.
        /// </summary>
        public byte stID { get; set; }
        public System.DateTime tzapoceto { get; set; }
    
        public virtual ObservableCollection<PopisiLinijeZadaci> PopisiLinijeZadaci { get; set; }
        public virtual ObservableCollection<PopisiStanice> PopisiStanice { get; set; }
        public virtual Statusi Statusi { get; set; }
    }
}
