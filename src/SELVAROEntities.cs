/*
 * Exposes database stored procedures as typed methods on the MSWEntities context, one method per
 * procedure. Each method turns its arguments into named ObjectParameter instances and hands them
 * to ObjectContext.ExecuteFunction under the procedure's function-import name. When an argument is
 * null, the method builds a parameter that has a type but no value, so the parameter is still sent
 * with its name. The _SELECT methods return an ObjectResult of a result type; the others return
 * the int from ExecuteFunction. Some methods take caller-built ObjectParameter objects and pass
 * them through unchanged, so values the procedure writes back are read from those objects after
 * the call.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;

namespace SolviTec
{
    public partial class MSWEntities : DbContext
    {
        /// <summary>
        /// Sends three strings to pNAV_mp_CrossReference_INSERT. The int returned is whatever
        /// ExecuteFunction reports, not an identifier of the new row.
        /// </summary>
        public virtual int pNAV_mp_CrossReference_INSERT(string item_No, string unit_of_Measure, string cross_Reference_No_)
        {
            // For item_No = null, the else branch builds a string-typed Item_No parameter with no
            // value. The command therefore still carries Item_No, and the procedure sees it as
            // null rather than as a missing parameter.
            var item_NoParameter = item_No != null ?
                new ObjectParameter("Item_No", item_No) :
                new ObjectParameter("Item_No", typeof(string));

            var unit_of_MeasureParameter = unit_of_Measure != null ?
                new ObjectParameter("Unit_of_Measure", unit_of_Measure) :
                new ObjectParameter("Unit_of_Measure", typeof(string));

            var cross_Reference_No_Parameter = cross_Reference_No_ != null ?
                new ObjectParameter("Cross_Reference_No_", cross_Reference_No_) :
                new ObjectParameter("Cross_Reference_No_", typeof(string));

            // DbContext has no ExecuteFunction of its own, so the cast to IObjectContextAdapter
            // reaches the underlying ObjectContext. The name string must match the function import
            // in the model exactly, or the call fails at runtime.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("pNAV_mp_CrossReference_INSERT", item_NoParameter, unit_of_MeasureParameter, cross_Reference_No_Parameter);
        }
    
        /// <summary>
        /// The old and new cross-reference numbers arrive as two separate string arguments.
        /// Swapping them at a call site still compiles, and the procedure would then receive them
        /// the other way round.
        /// </summary>
        public virtual int pNAV_mp_CrossReference_UPDATE(string item_No, string unit_of_Measure, string oLD_Cross_Reference_No_, string cross_Reference_No_)
        {
            var item_NoParameter = item_No != null ?
                new ObjectParameter("Item_No", item_No) :
                new ObjectParameter("Item_No", typeof(string));

            var unit_of_MeasureParameter = unit_of_Measure != null ?
                new ObjectParameter("Unit_of_Measure", unit_of_Measure) :
                new ObjectParameter("Unit_of_Measure", typeof(string));

            // OLD_Cross_Reference_No_ follows the same null rule as the other strings, so a null
            // old value reaches the procedure as a null parameter, not as an empty string.
            var oLD_Cross_Reference_No_Parameter = oLD_Cross_Reference_No_ != null ?
                new ObjectParameter("OLD_Cross_Reference_No_", oLD_Cross_Reference_No_) :
                new ObjectParameter("OLD_Cross_Reference_No_", typeof(string));

            var cross_Reference_No_Parameter = cross_Reference_No_ != null ?
                new ObjectParameter("Cross_Reference_No_", cross_Reference_No_) :
                new ObjectParameter("Cross_Reference_No_", typeof(string));

            // Four parameters are sent, each named by its ObjectParameter. Renaming one of those
            // strings breaks the match with the procedure's parameter even though the C# still
            // compiles.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("pNAV_mp_CrossReference_UPDATE", item_NoParameter, unit_of_MeasureParameter, oLD_Cross_Reference_No_Parameter, cross_Reference_No_Parameter);
        }
    
        /// <summary>
        /// Has the same single-Code shape as the UPDATE below; only the procedure name differs, so
        /// the two calls are easy to mix up.
        /// </summary>
        public virtual int pNAV_mp_ManufacturerDescription_INSERT(string code)
        {
            var codeParameter = code != null ?
                new ObjectParameter("Code", code) :
                new ObjectParameter("Code", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("pNAV_mp_ManufacturerDescription_INSERT", codeParameter);
        }
    
        /// <summary>
        /// Sends only Code to pNAV_mp_ManufacturerDescription_UPDATE; any other values the
        /// procedure uses are not supplied from here.
        /// </summary>
        public virtual int pNAV_mp_ManufacturerDescription_UPDATE(string code)
        {
            var codeParameter = code != null ?
                new ObjectParameter("Code", code) :
                new ObjectParameter("Code", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("pNAV_mp_ManufacturerDescription_UPDATE", codeParameter);
        }
    
        /// <summary>
        /// Pairs an item number with a code for pNAV_mp_UnitOfMeasure_UPDATE. Either string may be
        /// null and is then sent as a typed null parameter.
        /// </summary>
        public virtual int pNAV_mp_UnitOfMeasure_UPDATE(string item_No, string code)
        {
            var item_NoParameter = item_No != null ?
                new ObjectParameter("Item_No", item_No) :
                new ObjectParameter("Item_No", typeof(string));

            var codeParameter = code != null ?
                new ObjectParameter("Code", code) :
                new ObjectParameter("Code", typeof(string));

            // The parameter order here follows the method signature: Item_No first, then Code.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("pNAV_mp_UnitOfMeasure_UPDATE", item_NoParameter, codeParameter);
        }
    
        /// <summary>
        /// Sends a single No parameter to pNAV_mp_Vendor_INSERT.
        /// </summary>
        public virtual int pNAV_mp_Vendor_INSERT(string no)
        {
            var noParameter = no != null ?
                new ObjectParameter("No", no) :
                new ObjectParameter("No", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("pNAV_mp_Vendor_INSERT", noParameter);
        }
    
        /// <summary>
        /// Has the same shape as pNAV_mp_Vendor_INSERT and differs only in the procedure it names.
        /// </summary>
        public virtual int pNAV_mp_Vendor_UPDATE(string no)
        {
            var noParameter = no != null ?
                new ObjectParameter("No", no) :
                new ObjectParameter("No", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("pNAV_mp_Vendor_UPDATE", noParameter);
        }
    
        /// <summary>
        /// Deletes by pID through PorudzbinaHeder_DELETE. A null pID is still sent, as an int-typed
        /// parameter with no value.
        /// </summary>
        public virtual int PorudzbinaHeder_DELETE(Nullable<int> pID)
        {
            // Nullable ints are tested with HasValue instead of a null comparison. For pID = 42,
            // the boxed value is a plain int 42, so the parameter takes type int from that value;
            // for null, typeof(int) supplies the type instead.
            var pIDParameter = pID.HasValue ?
                new ObjectParameter("pID", pID) :
                new ObjectParameter("pID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PorudzbinaHeder_DELETE", pIDParameter);
        }
    
        /// <summary>
        /// Takes the header key pID from the caller as an input value, not as an output parameter,
        /// together with twelve header fields. Its argument list is identical to
        /// PorudzbinaHeder_UPDATE.
        /// </summary>
        public virtual int PorudzbinaHeder_INSERT(Nullable<int> pID, string sell_to_Name, string sell_to_Customer_No_, string ship_to_Name, string ship_to_Name_2, string ship_to_Address, string ship_to_Address_2, string ship_to_City, string ship_to_Post_Code, Nullable<System.DateTime> posting_Date, string customer_Posting_Group, Nullable<System.DateTime> t_Delivery_Period, string language_Code)
        {
            var pIDParameter = pID.HasValue ?
                new ObjectParameter("pID", pID) :
                new ObjectParameter("pID", typeof(int));

            var sell_to_NameParameter = sell_to_Name != null ?
                new ObjectParameter("Sell_to_Name", sell_to_Name) :
                new ObjectParameter("Sell_to_Name", typeof(string));

            var sell_to_Customer_No_Parameter = sell_to_Customer_No_ != null ?
                new ObjectParameter("Sell_to_Customer_No_", sell_to_Customer_No_) :
                new ObjectParameter("Sell_to_Customer_No_", typeof(string));

            var ship_to_NameParameter = ship_to_Name != null ?
                new ObjectParameter("Ship_to_Name", ship_to_Name) :
                new ObjectParameter("Ship_to_Name", typeof(string));

            var ship_to_Name_2Parameter = ship_to_Name_2 != null ?
                new ObjectParameter("Ship_to_Name_2", ship_to_Name_2) :
                new ObjectParameter("Ship_to_Name_2", typeof(string));

            var ship_to_AddressParameter = ship_to_Address != null ?
                new ObjectParameter("Ship_to_Address", ship_to_Address) :
                new ObjectParameter("Ship_to_Address", typeof(string));

            var ship_to_Address_2Parameter = ship_to_Address_2 != null ?
                new ObjectParameter("Ship_to_Address_2", ship_to_Address_2) :
                new ObjectParameter("Ship_to_Address_2", typeof(string));

            var ship_to_CityParameter = ship_to_City != null ?
                new ObjectParameter("Ship_to_City", ship_to_City) :
                new ObjectParameter("Ship_to_City", typeof(string));

            var ship_to_Post_CodeParameter = ship_to_Post_Code != null ?
                new ObjectParameter("Ship_to_Post_Code", ship_to_Post_Code) :
                new ObjectParameter("Ship_to_Post_Code", typeof(string));

            // Nullable dates follow the same pattern as the nullable ints: with a value, the
            // DateTime is passed; without one, a DateTime-typed parameter with no value is sent.
            var posting_DateParameter = posting_Date.HasValue ?
                new ObjectParameter("Posting_Date", posting_Date) :
                new ObjectParameter("Posting_Date", typeof(System.DateTime));

            var customer_Posting_GroupParameter = customer_Posting_Group != null ?
                new ObjectParameter("Customer_Posting_Group", customer_Posting_Group) :
                new ObjectParameter("Customer_Posting_Group", typeof(string));

            // T_Delivery_Period is typed as a DateTime, not as a duration, so callers pass a point
            // in time here.
            var t_Delivery_PeriodParameter = t_Delivery_Period.HasValue ?
                new ObjectParameter("T_Delivery_Period", t_Delivery_Period) :
                new ObjectParameter("T_Delivery_Period", typeof(System.DateTime));

            var language_CodeParameter = language_Code != null ?
                new ObjectParameter("Language_Code", language_Code) :
                new ObjectParameter("Language_Code", typeof(string));

            // All thirteen parameters are always sent, including the ones built without a value.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PorudzbinaHeder_INSERT", pIDParameter, sell_to_NameParameter, sell_to_Customer_No_Parameter, ship_to_NameParameter, ship_to_Name_2Parameter, ship_to_AddressParameter, ship_to_Address_2Parameter, ship_to_CityParameter, ship_to_Post_CodeParameter, posting_DateParameter, customer_Posting_GroupParameter, t_Delivery_PeriodParameter, language_CodeParameter);
        }
    
        /// <summary>
        /// Returns the procedure's rows as an ObjectResult. An ObjectResult can be enumerated only
        /// once, so a caller that needs the rows more than once should copy them first, for example
        /// with ToList.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<PorudzbinaHeder_SELECT_Result> PorudzbinaHeder_SELECT(Nullable<int> pID)
        {
            var pIDParameter = pID.HasValue ?
                new ObjectParameter("pID", pID) :
                new ObjectParameter("pID", typeof(int));

            // The generic overload materialises each returned row into
            // PorudzbinaHeder_SELECT_Result, so the procedure's result columns must match that
            // type's properties.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PorudzbinaHeder_SELECT_Result>("PorudzbinaHeder_SELECT", pIDParameter);
        }
    
        /// <summary>
        /// Mirrors PorudzbinaHeder_INSERT argument for argument, so a call can be switched between
        /// insert and update by changing only the method name.
        /// </summary>
        public virtual int PorudzbinaHeder_UPDATE(Nullable<int> pID, string sell_to_Name, string sell_to_Customer_No_, string ship_to_Name, string ship_to_Name_2, string ship_to_Address, string ship_to_Address_2, string ship_to_City, string ship_to_Post_Code, Nullable<System.DateTime> posting_Date, string customer_Posting_Group, Nullable<System.DateTime> t_Delivery_Period, string language_Code)
        {
            var pIDParameter = pID.HasValue ?
                new ObjectParameter("pID", pID) :
                new ObjectParameter("pID", typeof(int));

            var sell_to_NameParameter = sell_to_Name != null ?
                new ObjectParameter("Sell_to_Name", sell_to_Name) :
                new ObjectParameter("Sell_to_Name", typeof(string));

            var sell_to_Customer_No_Parameter = sell_to_Customer_No_ != null ?
                new ObjectParameter("Sell_to_Customer_No_", sell_to_Customer_No_) :
                new ObjectParameter("Sell_to_Customer_No_", typeof(string));

            var ship_to_NameParameter = ship_to_Name != null ?
                new ObjectParameter("Ship_to_Name", ship_to_Name) :
                new ObjectParameter("Ship_to_Name", typeof(string));

            var ship_to_Name_2Parameter = ship_to_Name_2 != null ?
                new ObjectParameter("Ship_to_Name_2", ship_to_Name_2) :
                new ObjectParameter("Ship_to_Name_2", typeof(string));

            var ship_to_AddressParameter = ship_to_Address != null ?
                new ObjectParameter("Ship_to_Address", ship_to_Address) :
                new ObjectParameter("Ship_to_Address", typeof(string));

            var ship_to_Address_2Parameter = ship_to_Address_2 != null ?
                new ObjectParameter("Ship_to_Address_2", ship_to_Address_2) :
                new ObjectParameter("Ship_to_Address_2", typeof(string));

            var ship_to_CityParameter = ship_to_City != null ?
                new ObjectParameter("Ship_to_City", ship_to_City) :
                new ObjectParameter("Ship_to_City", typeof(string));

            var ship_to_Post_CodeParameter = ship_to_Post_Code != null ?
                new ObjectParameter("Ship_to_Post_Code", ship_to_Post_Code) :
                new ObjectParameter("Ship_to_Post_Code", typeof(string));

            var posting_DateParameter = posting_Date.HasValue ?
                new ObjectParameter("Posting_Date", posting_Date) :
                new ObjectParameter("Posting_Date", typeof(System.DateTime));

            var customer_Posting_GroupParameter = customer_Posting_Group != null ?
                new ObjectParameter("Customer_Posting_Group", customer_Posting_Group) :
                new ObjectParameter("Customer_Posting_Group", typeof(string));

            var t_Delivery_PeriodParameter = t_Delivery_Period.HasValue ?
                new ObjectParameter("T_Delivery_Period", t_Delivery_Period) :
                new ObjectParameter("T_Delivery_Period", typeof(System.DateTime));

            var language_CodeParameter = language_Code != null ?
                new ObjectParameter("Language_Code", language_Code) :
                new ObjectParameter("Language_Code", typeof(string));

            // The parameter list matches PorudzbinaHeder_INSERT; only the procedure name differs.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PorudzbinaHeder_UPDATE", pIDParameter, sell_to_NameParameter, sell_to_Customer_No_Parameter, ship_to_NameParameter, ship_to_Name_2Parameter, ship_to_AddressParameter, ship_to_Address_2Parameter, ship_to_CityParameter, ship_to_Post_CodeParameter, posting_DateParameter, customer_Posting_GroupParameter, t_Delivery_PeriodParameter, language_CodeParameter);
        }
    
        /// <summary>
        /// Line rows are deleted by paID, not by the header's pID.
        /// </summary>
        public virtual int PorudzbinaLinija_DELETE(Nullable<int> paID)
        {
            var paIDParameter = paID.HasValue ?
                new ObjectParameter("paID", paID) :
                new ObjectParameter("paID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PorudzbinaLinija_DELETE", paIDParameter);
        }
    
        /// <summary>
        /// paID, artID and jmID are ObjectParameter objects that the caller creates, for example
        /// new ObjectParameter("paID", typeof(int)). They are passed to the procedure untouched,
        /// and any values it writes back are read from their Value after the call returns.
        /// </summary>
        public virtual int PorudzbinaLinija_INSERT(Nullable<int> pID, Nullable<int> line_No_, string no_, Nullable<decimal> qty_to_Ship, string unit_of_Measure_Code, ObjectParameter paID, ObjectParameter artID, ObjectParameter jmID)
        {
            var pIDParameter = pID.HasValue ?
                new ObjectParameter("pID", pID) :
                new ObjectParameter("pID", typeof(int));

            // Line_No_ is an int-typed parameter, and it falls back to a null int when line_No_
            // has no value.
            var line_No_Parameter = line_No_.HasValue ?
                new ObjectParameter("Line_No_", line_No_) :
                new ObjectParameter("Line_No_", typeof(int));

            var no_Parameter = no_ != null ?
                new ObjectParameter("No_", no_) :
                new ObjectParameter("No_", typeof(string));

            // Qty_to_Ship is a decimal, so fractional quantities such as 2.5 pass through without
            // rounding at this layer.
            var qty_to_ShipParameter = qty_to_Ship.HasValue ?
                new ObjectParameter("Qty_to_Ship", qty_to_Ship) :
                new ObjectParameter("Qty_to_Ship", typeof(decimal));

            var unit_of_Measure_CodeParameter = unit_of_Measure_Code != null ?
                new ObjectParameter("Unit_of_Measure_Code", unit_of_Measure_Code) :
                new ObjectParameter("Unit_of_Measure_Code", typeof(string));

            // The caller's paID, artID and jmID objects come last, after the five parameters this
            // method builds. Their names come from the caller, not from this method.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PorudzbinaLinija_INSERT", pIDParameter, line_No_Parameter, no_Parameter, qty_to_ShipParameter, unit_of_Measure_CodeParameter, paID, artID, jmID);
        }
    
        /// <summary>
        /// Sends only pID to PorudzbinaSignal_DELETE.
        /// </summary>
        public virtual int PorudzbinaSignal_DELETE(Nullable<int> pID)
        {
            var pIDParameter = pID.HasValue ?
                new ObjectParameter("pID", pID) :
                new ObjectParameter("pID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PorudzbinaSignal_DELETE", pIDParameter);
        }
    
        /// <summary>
        /// Takes pID as a nullable int, as PorudzbinaSignal_DELETE and PorudzbinaSignal_START do,
        /// and passes it to PorudzbinaSignal_FINISHED.
        /// </summary>
        public virtual int PorudzbinaSignal_FINISHED(Nullable<int> pID)
        {
            var pIDParameter = pID.HasValue ?
                new ObjectParameter("pID", pID) :
                new ObjectParameter("pID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PorudzbinaSignal_FINISHED", pIDParameter);
        }
    
        /// <summary>
        /// Unlike the other Signal methods, pID here is a caller-built ObjectParameter, not a
        /// nullable int. Any value the procedure writes to it is read from pID.Value after the
        /// call.
        /// </summary>
        public virtual int PorudzbinaSignal_INSERT(string brojPorudzbine, ObjectParameter pID)
        {
            var brojPorudzbineParameter = brojPorudzbine != null ?
                new ObjectParameter("brojPorudzbine", brojPorudzbine) :
                new ObjectParameter("brojPorudzbine", typeof(string));

            // brojPorudzbine is sent first, and the caller's pID object is passed through as
            // given.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PorudzbinaSignal_INSERT", brojPorudzbineParameter, pID);
        }
    
        /// <summary>
        /// Sends only pID to PorudzbinaSignal_START.
        /// </summary>
        public virtual int PorudzbinaSignal_START(Nullable<int> pID)
        {
            var pIDParameter = pID.HasValue ?
                new ObjectParameter("pID", pID) :
                new ObjectParameter("pID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PorudzbinaSignal_START", pIDParameter);
        }
    
        /// <summary>
        /// The quantity comes back through the caller's qty ObjectParameter, not through the
        /// returned int. Read qty.Value after the call.
        /// </summary>
        public virtual int PribaviPikiraneKolicine(Nullable<int> paID, ObjectParameter qty)
        {
            var paIDParameter = paID.HasValue ?
                new ObjectParameter("paID", paID) :
                new ObjectParameter("paID", typeof(int));

            // The caller's qty object is passed unchanged after the paID parameter built here.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PribaviPikiraneKolicine", paIDParameter, qty);
        }
    
        /// <summary>
        /// Prijem headers are keyed by prID, just as Porudzbina headers are keyed by pID.
        /// </summary>
        public virtual int PrijemHeder_DELETE(Nullable<int> prID)
        {
            var prIDParameter = prID.HasValue ?
                new ObjectParameter("prID", prID) :
                new ObjectParameter("prID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PrijemHeder_DELETE", prIDParameter);
        }
    
        /// <summary>
        /// The caller supplies prID, as with PorudzbinaHeder_INSERT, and the argument list is
        /// identical to PrijemHeder_UPDATE.
        /// </summary>
        public virtual int PrijemHeder_INSERT(Nullable<int> prID, string buy_from_Vendor_Name, string buy_from_Vendor_No_, string vendor_Shipment_No_, Nullable<System.DateTime> posting_Date, string vendor_Posting_Group)
        {
            var prIDParameter = prID.HasValue ?
                new ObjectParameter("prID", prID) :
                new ObjectParameter("prID", typeof(int));

            var buy_from_Vendor_NameParameter = buy_from_Vendor_Name != null ?
                new ObjectParameter("Buy_from_Vendor_Name", buy_from_Vendor_Name) :
                new ObjectParameter("Buy_from_Vendor_Name", typeof(string));

            var buy_from_Vendor_No_Parameter = buy_from_Vendor_No_ != null ?
                new ObjectParameter("Buy_from_Vendor_No_", buy_from_Vendor_No_) :
                new ObjectParameter("Buy_from_Vendor_No_", typeof(string));

            var vendor_Shipment_No_Parameter = vendor_Shipment_No_ != null ?
                new ObjectParameter("Vendor_Shipment_No_", vendor_Shipment_No_) :
                new ObjectParameter("Vendor_Shipment_No_", typeof(string));

            var posting_DateParameter = posting_Date.HasValue ?
                new ObjectParameter("Posting_Date", posting_Date) :
                new ObjectParameter("Posting_Date", typeof(System.DateTime));

            var vendor_Posting_GroupParameter = vendor_Posting_Group != null ?
                new ObjectParameter("Vendor_Posting_Group", vendor_Posting_Group) :
                new ObjectParameter("Vendor_Posting_Group", typeof(string));

            // Six parameters are sent; any that were null travel as typed parameters with no
            // value.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PrijemHeder_INSERT", prIDParameter, buy_from_Vendor_NameParameter, buy_from_Vendor_No_Parameter, vendor_Shipment_No_Parameter, posting_DateParameter, vendor_Posting_GroupParameter);
        }
    
        /// <summary>
        /// Returns rows materialised as PrijemHeder_SELECT_Result. Like the other ObjectResult, it
        /// can be read only once.
        /// </summary>
        public virtual System.Data.Entity.Core.Objects.ObjectResult<PrijemHeder_SELECT_Result> PrijemHeder_SELECT(Nullable<int> prID)
        {
            var prIDParameter = prID.HasValue ?
                new ObjectParameter("prID", prID) :
                new ObjectParameter("prID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PrijemHeder_SELECT_Result>("PrijemHeder_SELECT", prIDParameter);
        }
    
        /// <summary>
        /// Has the same arguments as PrijemHeder_INSERT; only the procedure name differs.
        /// </summary>
        public virtual int PrijemHeder_UPDATE(Nullable<int> prID, string buy_from_Vendor_Name, string buy_from_Vendor_No_, string vendor_Shipment_No_, Nullable<System.DateTime> posting_Date, string vendor_Posting_Group)
        {
            var prIDParameter = prID.HasValue ?
                new ObjectParameter("prID", prID) :
                new ObjectParameter("prID", typeof(int));

            var buy_from_Vendor_NameParameter = buy_from_Vendor_Name != null ?
                new ObjectParameter("Buy_from_Vendor_Name", buy_from_Vendor_Name) :
                new ObjectParameter("Buy_from_Vendor_Name", typeof(string));

            var buy_from_Vendor_No_Parameter = buy_from_Vendor_No_ != null ?
                new ObjectParameter("Buy_from_Vendor_No_", buy_from_Vendor_No_) :
                new ObjectParameter("Buy_from_Vendor_No_", typeof(string));

            var vendor_Shipment_No_Parameter = vendor_Shipment_No_ != null ?
                new ObjectParameter("Vendor_Shipment_No_", vendor_Shipment_No_) :
                new ObjectParameter("Vendor_Shipment_No_", typeof(string));

            var posting_DateParameter = posting_Date.HasValue ?
                new ObjectParameter("Posting_Date", posting_Date) :
                new ObjectParameter("Posting_Date", typeof(System.DateTime));

            var vendor_Posting_GroupParameter = vendor_Posting_Group != null ?
                new ObjectParameter("Vendor_Posting_Group", vendor_Posting_Group) :
                new ObjectParameter("Vendor_Posting_Group", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PrijemHeder_UPDATE", prIDParameter, buy_from_Vendor_NameParameter, buy_from_Vendor_No_Parameter, vendor_Shipment_No_Parameter, posting_DateParameter, vendor_Posting_GroupParameter);
        }
    
        /// <summary>
        /// Prijem lines are deleted by praID, separately from header deletion through
        /// PrijemHeder_DELETE.
        /// </summary>
        public virtual int PrijemLinija_DELETE(Nullable<int> praID)
        {
            var praIDParameter = praID.HasValue ?
                new ObjectParameter("praID", praID) :
                new ObjectParameter("praID", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PrijemLinija_DELETE", praIDParameter);
        }
    
        /// <summary>
        /// Follows the shape of PorudzbinaLinija_INSERT, but with prID and qty_to_Receive. praID,
        /// artID and jmID are again caller-built ObjectParameter objects whose values are read
        /// after the call.
        /// </summary>
        public virtual int PrijemLinija_INSERT(Nullable<int> prID, Nullable<int> line_No_, string no_, Nullable<decimal> qty_to_Receive, string unit_of_Measure_Code, ObjectParameter praID, ObjectParameter artID, ObjectParameter jmID)
        {
            var prIDParameter = prID.HasValue ?
                new ObjectParameter("prID", prID) :
                new ObjectParameter("prID", typeof(int));

            var line_No_Parameter = line_No_.HasValue ?
                new ObjectParameter("Line_No_", line_No_) :
                new ObjectParameter("Line_No_", typeof(int));

            var no_Parameter = no_ != null ?
                new ObjectParameter("No_", no_) :
                new ObjectParameter("No_", typeof(string));

            // Qty_to_Receive is a decimal and becomes a null decimal parameter when qty_to_Receive
            // has no value.
            var qty_to_ReceiveParameter = qty_to_Receive.HasValue ?
                new ObjectParameter("Qty_to_Receive", qty_to_Receive) :
                new ObjectParameter("Qty_to_Receive", typeof(decimal));

            var unit_of_Measure_CodeParameter = unit_of_Measure_Code != null ?
                new ObjectParameter("Unit_of_Measure_Code", unit_of_Measure_Code) :
                new ObjectParameter("Unit_of_Measure_Code", typeof(string));

            // The caller's praID, artID and jmID objects come last, after the five parameters
            // built here.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PrijemLinija_INSERT", prIDParameter, line_No_Parameter, no_Parameter, qty_to_ReceiveParameter, unit_of_Measure_CodeParameter, praID, artID, jmID);
        }
    }
}
