namespace SolviTec
{
    public partial class PorudzbineSignalling
    {
        /// <summary>
        /// Order states (stID) a picking station moves an order between.
        /// </summary>
        public enum STATUSILISTE : byte
        {
            ISPISANA = 2,
            IMAJUCISTAMPU = 3
        }
    }
}
