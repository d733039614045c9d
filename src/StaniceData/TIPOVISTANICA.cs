/*
 * Three kinds, each tagged with a Description attribute giving its display label.
 */
using System.ComponentModel;
using System.Data.Entity;

namespace SolviTec.StaniceData
{
    public enum TIPOVISTANICA
    {
        /// <summary>
        /// Being first, NEDEFINISAN is the default value, zero.
        /// </summary>
        [Description("Nedefinisan")]
        NEDEFINISAN,
        [Description("Računar")]
        RACUNAR,
        [Description("Mobilni terminal")]
        MTERMINAL
    }
}
