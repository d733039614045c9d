/*
 * Plain data shape for one result row: a required pID and strings for No_, the Sell_to and Ship_to
 * name, address, city and post code fields and Customer_Posting_Group, plus nullable Posting_Date
 * and T_Delivery_Period.
 */
namespace SolviTec
{
    using System;

    public class PorudzbinaHeder_SELECT_Result
    {
        public int pID { get; set; }
        public string No_ { get; set; }
        public string Sell_to_Name { get; set; }
        public string Sell_to_Customer_No_ { get; set; }
        public string Ship_to_Name { get; set; }
        public string Ship_to_Address { get; set; }
        public string Ship_to_Name_2 { get; set; }
        public string Ship_to_Address_2 { get; set; }
        public string Ship_to_City { get; set; }
        public string Ship_to_Post_Code { get; set; }
        public Nullable<System.DateTime> Posting_Date { get; set; }
        public string Customer_Posting_Group { get; set; }
        public Nullable<System.DateTime> T_Delivery_Period { get; set; }
    }
}
