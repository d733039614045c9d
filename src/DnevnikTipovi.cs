namespace SolviTec
{
    /// <summary>
    /// Module codes of the module log (logApModID). SVI stands for all modules in filters.
    /// </summary>
    public class DnevnikTipoviModula
    {
        public enum TIPOVIMODULA : short
        {
            Prijem = 1,
            Izdavanje = 2,
            Odvajanje = 3,
            Ulaganje = 4,
            Popis = 5,
            SVI = 255
        }
    }

    /// <summary>
    /// Activity codes of the line change log.
    /// </summary>
    public class DnevnikTipoviAktivnosti
    {
        public enum TIPAKTIVNOSTI : short
        {
            PROMENAVREDNOSTI = 1,
            ANULIRANJEPORUDZBINE = 2,
            Azuriranje_kolicine_artikla = 3,
            PotvrdaAktivneStavkePrijemaMSW = 4
        }
    }

    /// <summary>
    /// Error codes of the line change log. The "no error" value is never written to the log.
    /// </summary>
    public class DnevnikTipoviGresaka
    {
        public enum TIPGRESKE : short
        {
            NEMAGRESKE = 0,
            NIJEGRESKA = NEMAGRESKE,
            PREKORACENJE = 1
        }
    }

    /// <summary>
    /// Station types (sttpID). Put-away (transit) stations are the mobile terminals.
    /// </summary>
    public enum SifarnikTipStanice : short
    {
        prelaz = 2
    }
}
