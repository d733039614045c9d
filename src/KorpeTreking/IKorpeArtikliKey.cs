/*
 * Key contract exposing a settable kpID and artID pair.
 */
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace SolviTec.KorpeTreking
{
    /// <summary>
    /// Interface IKorpeArtikliKey
    /// </summary>
    public interface IKorpeArtikliKey
    {
        short kpID { get; set; }
        int artID { get; set; }
    }
}
