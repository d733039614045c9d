/*
 * Holds one result row of three byte arrays, dasV, dpsV and dpmV, each of which may be null.
 */
namespace SolviTec
{
    public class MSW_REP_PromeneListeStanica_Result
    {
        public byte[] dasV { get; set; }
        public byte[] dpsV { get; set; }
        public byte[] dpmV { get; set; }
    }
}
