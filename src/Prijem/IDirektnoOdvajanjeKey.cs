/*
 * Key contract exposing a single settable integer doID.
 */
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace SolviTec.Prijem
{
    /// <summary>
    /// Interface IDirektnoOdvajanjeKey
    /// </summary>
    public interface IDirektnoOdvajanjeKey
    {
        int doID { get; set; }
    }
}
