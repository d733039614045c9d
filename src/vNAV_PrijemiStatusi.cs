/*
 * Property-only record for a header row, holding vendor name and number, an optional posting date,
 * a vendor posting group, start and optional completion times, and a byte status with its text.
 */
using System;

namespace SolviTec
{
    public class vNAV_PrijemiStatusi
    {
		public int prID { get; set; }
		public string No_ { get; set; }
		public string Buy_from_Vendor_Name { get; set; }
		public string Buy_from_Vendor_No_ { get; set; }
		public DateTime? Posting_Date { get; set; }
		public string Vendor_Posting_Group { get; set; }
		public DateTime Time_Started { get; set; }
		public DateTime? Time_Complete { get; set; }
		public byte Status_ID { get; set; }
		public string status { get; set; }
	}
}
