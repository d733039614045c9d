/*
 * Row shape returned by the header select: prID, No_, the Buy_from_Vendor name and number,
 * Vendor_Shipment_No_, an optional Posting_Date and Vendor_Posting_Group.
 */
namespace SolviTec
{
    using System;

    public class PrijemHeder_SELECT_Result
    {
        public int prID { get; set; }
        public string No_ { get; set; }
        public string Buy_from_Vendor_Name { get; set; }
        public string Buy_from_Vendor_No_ { get; set; }
        public string Vendor_Shipment_No_ { get; set; }
        public Nullable<System.DateTime> Posting_Date { get; set; }
        public string Vendor_Posting_Group { get; set; }
    }
}
