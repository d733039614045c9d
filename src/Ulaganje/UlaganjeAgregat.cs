/*
 * Keeps PrijemAgregat items that all share the delivery number and PriDobID given to the
 * constructor. InsertItem and SetItem throw ArgumentException for any item whose
 * heder.brojIsporukeDob or pridob.priDobID differs. stID, zstID and tzapoceto are computed from
 * the current items on every read. stID and zstID each go into a fresh Statusi that tracks its
 * smallest and largest value. The line and station binding lists are plain properties that callers
 * fill.
 */
using SolviTec.Popis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace SolviTec.Ulaganje
{
    public class UlaganjeAgregat: Collection<PrijemAgregat>
    {
        private int? _priDobID;
        private DateTime? _vremeIspDob;
        private string _brojIspDob;

        /// <summary>
        /// Setting PriDobID does not recheck items already held; only later inserts and
        /// replacements are compared with the new value.
        /// </summary>
        public int? PriDobID 
        {
            get { return _priDobID; }
            set { _priDobID = value; }
        }
        public DateTime? VremeIspDob 
        {
            get { return _vremeIspDob;}
            set { _vremeIspDob = value; }
        }

        public string brojIsporukeDobavljaca
        {
            get { return _brojIspDob; }
        }

        /// <summary>
        /// Byte collection that keeps minStatus and maxStatus current: an insert updates them in
        /// place, while replace and remove rescan all items. For example, adding 3, 1 and 5 gives 1
        /// and 5, and removing the 1 rescans to 3 and 5. Both are null when the collection is
        /// empty.
        /// </summary>
        public class Statusi : Collection<byte>
        {
            private byte? _minStatus;
            public byte? minStatus
            {
                get { return _minStatus; }
            }

            private byte? _maxStatus;
            public byte? maxStatus
            {
                get { return _maxStatus; }
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                _minStatus = null;
                _maxStatus = null;
            }
            protected override void InsertItem(int index, byte item)
            {
                base.InsertItem(index, item);
                updateMinMax(item);
            }
            protected override void SetItem(int index, byte item)
            {
                base.SetItem(index, item);
                // The replaced value may have been the minimum or maximum, so both are recomputed
                // from every item.
                refreshMinMax();
            }
            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);
                refreshMinMax();
            }

            private void refreshMinMax()
            {
                _minStatus = null;
                _maxStatus = null;
                foreach (byte status in this)
                {
                    updateMinMax(status);
                }
            }

            private void updateMinMax(byte item)
            {
                if (_minStatus == null || item < _minStatus) _minStatus = item;
                if (_maxStatus == null || item > _maxStatus) _maxStatus = item;
            }
        }

        /// <summary>
        /// Built anew from prijem.stID of every item on each read, duplicates included, so changing
        /// the returned collection never affects this aggregate.
        /// </summary>
        public UlaganjeAgregat.Statusi stID
        {
            get { return pribavistID(); }
        }

        /// <summary>
        /// Like stID, but items whose prijem.zstID has no value are skipped, so the result may be
        /// empty, with null min and max, even when items exist.
        /// </summary>
        public UlaganjeAgregat.Statusi zstID
        {
            get { return pribavizstID(); }
        }

        public BindingList<UlaganjeLinijaAgregat> AgregatiLinija { get; set; }

        public BindingList<UlaganjeLinija> ListaLinija { get; set; }

        /// <summary>
        /// Null only when the first item's prijem.tzapoceto is null; an empty aggregate gives
        /// default(DateTime), not null.
        /// </summary>
        public DateTime? tzapoceto
        {
            get { return pribaviTZ(); }
        }

        public int? brojLinija { get; set; }

        public BindingList<StaniceAgregat> stanice { get; set; }

        public UlaganjeAgregat(int PrijemDobavljacID, string brojIsporukeDobavljaca) : base()
        {
            _priDobID = PrijemDobavljacID;
            _brojIspDob = brojIsporukeDobavljaca;
        }

        /// <summary>
        /// Returns a new list, empty when no item matches; an item with a null prijem makes the
        /// lambda throw NullReferenceException.
        /// </summary>
        public List<PrijemAgregat> FindByPrID(int prID)
        {
            return this.Where(i => i.prijem.prID == prID).ToList();
        }

        /// <summary>
        /// Collection&lt;T&gt;(IList&lt;T&gt;) wraps lista without calling InsertItem, so each
        /// member is checked here instead; later changes made directly on lista bypass these
        /// checks.
        /// </summary>
        public UlaganjeAgregat(int PrijemDobavljacID, string brojIsporukeDobavljaca, IList<PrijemAgregat> lista)
            : base(lista)
        {
            _priDobID = PrijemDobavljacID;
            _brojIspDob = brojIsporukeDobavljaca;
            if (lista != null)
            {
                foreach (PrijemAgregat pa in lista)
                {
                    if (pa.heder.brojIsporukeDob != _brojIspDob || pa.pridob.priDobID != _priDobID) throw new ArgumentException("Broj isporuke dobavljača mora biti isti za sve članove liste."); 
                }
            }
            else
            {
                throw new ArgumentNullException("Dostavljena lista ne postoji ili je prazna.");
            }
        }

        /// <summary>
        /// Add and Insert on Collection&lt;T&gt; both route through here, so after construction no
        /// item with another brojIsporukeDob or priDobID gets in.
        /// </summary>
        protected override void InsertItem(int index, PrijemAgregat item)
        {
            if (item.heder.brojIsporukeDob != _brojIspDob || item.pridob.priDobID != _priDobID) throw new ArgumentException("Broj isporuke dobavljača mora biti isti za sve članove liste.");
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, PrijemAgregat item)
        {
            if (item.heder.brojIsporukeDob != _brojIspDob || item.pridob.priDobID != _priDobID) throw new ArgumentException("Broj isporuke dobavljača mora biti isti za sve članove liste.");
            base.SetItem(index, item);
        }

        private Statusi pribavistID()
        {
            Statusi retval = new Statusi();
            foreach (PrijemAgregat pagr in this)
            {
                retval.Add(pagr.prijem.stID);
            }
            return retval;
        }

        private Statusi pribavizstID()
        {
            Statusi retval = new Statusi();
            try
            {
                foreach (PrijemAgregat pagr in this) if (pagr.prijem.zstID.HasValue) retval.Add(pagr.prijem.zstID.Value);
            }
            catch (Exception exc) { throw exc; }
            return retval;
        }

        private DateTime? pribaviTZ()
        {
            DateTime? retVal = default(DateTime);
            try
            {
                if (Count > 0 )
                    retVal = this.FirstOrDefault().prijem.tzapoceto;
            }
            catch (Exception exc)
            {
                throw exc;
            }

            return retVal;
        }
    }
}
