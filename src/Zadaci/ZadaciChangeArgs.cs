/*
 * Carries one detected change to its handlers: flags for which entities changed, the affected id
 * arrays and line counts.
 */
using BasicUtils;
using BasicUtils.BU;
using System;

namespace SolviTec.Zadaci
{
    public class ZadaciChangeArgs : EventArgs
    {
        public ZadaciChangePoller.CHANGED_ENTITY changeFlags { get; set; }
        public int[] pIDs { get; set; }
        public int[] hpIDs { get; set; }
        public int[] paIDs { get; set; }
        public int[] zpaIDs { get; set; }
        public int? Plinecount { get; set; }
        public int? PHlinecount { get; set; }
        public int? PZlinecount { get; set; }
        public int? PLlinecount { get; set; }
        /// <summary>
        /// Starts true; a handler can set ChangesProcessed to false to report that it did not
        /// handle the change.
        /// </summary>
        bool changesOk = true;
        public bool ChangesProcessed { get { return this.changesOk; } set { this.changesOk = value; } }
    }
}
