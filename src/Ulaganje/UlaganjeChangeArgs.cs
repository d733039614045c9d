/*
 * Carries one poll cycle's result to subscribers: which entity kinds changed, the IDs of changed
 * rows and the current row counts.
 */
using System;

namespace SolviTec.Ulaganje {
    public class UlaganjeChangeArgs : EventArgs {

        public UlaganjeChangePoller.CHANGED_ENTITY changeFlags { get; set; }
        public string[] brojeviIspDob { get; set; }
        public int[] prIDs { get; set; }
        public int[] stnIDs { get; set; }
        public int[] praIDs { get; set; }
        public UlaganjeChangePoller.UlgStanID[] prstIDs { get; set; }
        public int? Plinecount { get; set; }
        public int? PHlinecount { get; set; }
        public int? PSlinecount { get; set; }
        public int? PLlinecount { get; set; }
        public int? STlinecount { get; set; }

        /// <summary>
        /// Defaults to true, so a subscriber that never sets it reports the changes as handled.
        /// </summary>
        private bool changesOk = true;

        public bool ChangesProcessed {
            get {
                return this.changesOk;
            }
            set {
                this.changesOk = value;
            }
        }
    }
}
