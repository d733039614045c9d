namespace SolviTec.CrossReference
{
    /// <summary>
    /// Maps one barcode to an article and a unit of measure. gotBarkod tells whether the IDs came
    /// from stored data.
    /// </summary>
    public class BarcodeCrossRef
    {
        public BarcodeCrossRef() { }

        /// <summary>
        /// Only barkod is set. The IDs stay 0 and gotBarkod stays false, which marks the barcode as
        /// not found.
        /// </summary>
        public BarcodeCrossRef(string BarKod)
        {
            this.barkod = BarKod;
        }

        public BarcodeCrossRef(BarKodovi BarkodEnt)
        {
            artID = BarkodEnt.artID;
            barkodID = BarkodEnt.barkodID;
            barkod = BarkodEnt.barkod;
            jmID = BarkodEnt.jmID;
            refOK = true;
        }

        /// <summary>
        /// ArtikalNo is accepted but not stored.
        /// </summary>
        public BarcodeCrossRef(int ArtikalID, string ArtikalNo, int BarkodID, string Barkod, short jedmID)
        {
            this.artID = ArtikalID;
            this.barkodID = BarkodID;
            this.barkod = Barkod;
            this.jmID = jedmID;
            this.refOK = true;
        }

        public int artID { get;  set; }

        public int barkodID { get; set; }

        public string barkod { get;  set; }

        public short jmID { get; set; }


        private bool refOK;

        public bool gotBarkod
        {
            get { return refOK; }
            set { refOK = value; }
        }
    }
}
