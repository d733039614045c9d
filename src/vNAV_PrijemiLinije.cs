/*
 * Property-only record for one line, holding its quantity to receive and the quantity received, a
 * start time, an optional completion time, and a byte status code with its text.
 */
using System;

namespace SolviTec
{
    public class vNAV_PrijemiLinije
    {
		public int praID { get; set; }
		public int prID { get; set; }
		public string oNo_ { get; set; }
		public int Line_No_ { get; set; }
		public string No_ { get; set; }
		public string sifraJM { get; set; }
		public decimal Qty__to_Receive { get; set; }
		public decimal Received_Qty { get; set; }
		public DateTime Time_Started { get; set; }
		/// <summary>
		/// Nullable, so a line that is not complete can have no completion time.
		/// </summary>
		public DateTime? Time_Complete { get; set; }
		public byte StatusID { get; set; }
		public string status { get; set; }
	}
}
