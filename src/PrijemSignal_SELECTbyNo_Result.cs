/*
 * Has the same columns as PrijemSignal_SELECT_Result, kept as a separate type for the by-number
 * select. Time_Complete is null while no completion time is stored, and status is the text for
 * Status_ID.
 */
namespace SolviTec
{
    using System;

    public class PrijemSignal_SELECTbyNo_Result
    {
        public int prID { get; set; }
        public string No_ { get; set; }
        public string Buy_from_Vendor_Name { get; set; }
        public string Buy_from_Vendor_No_ { get; set; }
        public Nullable<System.DateTime> Posting_Date { get; set; }
        public string Vendor_Posting_Group { get; set; }
        public System.DateTime Time_Started { get; set; }
        public Nullable<System.DateTime> Time_Complete { get; set; }
        public byte Status_ID { get; set; }
        public string status { get; set; }
    }
}
