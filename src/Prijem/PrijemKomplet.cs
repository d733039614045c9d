namespace SolviTec.Prijem
{
    /// <summary>
    /// One receipt line with its article, unit and receipt, as AktivniPrijemi books on it.
    /// </summary>
    public class PrijemKomplet
    {
        public PrijemKomplet(PrijemiRazmena prijemRed, Artikli art, JediniceMere jed, PrijemiSignalling prisig)
        {
            this.prijemRed = prijemRed;
            this.art = art;
            this.jed = jed;
            this.prisig = prisig;
        }

        public PrijemiRazmena prijemRed { get; private set; }
        public Artikli art { get; private set; }
        public JediniceMere jed { get; private set; }
        public PrijemiSignalling prisig { get; private set; }
        public decimal? primljenoDelta { get; set; }
    }
}
