/*
 * Models a delivery-style order on the client and keeps three static caches of orders in step with
 * a server reached through APICall. GetOrderList picks the Admin, Driver or general cache for an
 * OrderListType. UpdateOrders and UpdateOrder merge server JSON into those caches, and
 * UpdateOrders can drop orders the server no longer lists. Action methods such as submit, modify,
 * cancel, share, pickup and delivery send a request and treat msg_no 200 as success, and some then
 * change local state. Local edits are tracked against a cloned ReferenceOrder: ResetRefereneOrder
 * takes the snapshot, OrderModified compares against it, and CancelModifications restores it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// Identity for IReferenceObject comes from Id and a fixed order reference type. CreateOrder
    /// picks which subclass to build, and many members are virtual.
    /// </summary>
    public class GenericOrder : UpdateTrackObject, IReferenceObject
    {
        public long Id;
        /// <summary>
        /// Starts as Processing, so a new local order counts as available for pickup and
        /// cancellable until a server merge replaces the status.
        /// </summary>
        public OrderStatus Status = OrderStatus.Processing;
        public OrderType type;
        public string CurrentRequestStep = "";
        public DateTime OrderDate;
        public static bool ModifyingOrder = false;

        private Location _Loc;
        /// <summary>
        /// Any assignment of a different Location, whether from callers, UpdateOrder or
        /// CopyValuesTo, clears PriceRequested. The next RequestPrice then asks the server again
        /// instead of reusing the cached answer.
        /// </summary>
        public Location Loc
        {
            get { return _Loc; }
            set {
                // Re-assigning the same value leaves PriceRequested as it is, so a cached price
                // survives.
                if (value != _Loc)
                {
                    PriceRequested = false;
                }
                _Loc = value; }
        }

        /// <summary>
        /// Set to true by ModifyLoc and ModifyPaymentMethod, but only when the new value differs
        /// from the current one.
        /// </summary>
        public bool Modified;

        public long DriverId;
        /// <summary>
        /// DateTime.MinValue means the order is not cancelled, and Cancelled() tests exactly that
        /// value.
        /// </summary>
        public DateTime CancelDate;

        /// <summary>
        /// Filled by ParsePriceResponse from a RequestPrice reply. GetPrice(int),
        /// GetPriceElement(int) and PaymentRequired(int) search it by Param1.
        /// </summary>
        public List<PricingElement> PriceList = new List<PricingElement>();

        /// <summary>
        /// Entries are merged by id in UpdateOrder. The text of string-type entries arrives later
        /// through RequestOrderTxtData.
        /// </summary>
        public List<OrderData> OrderDataList = new List<OrderData>();

        public PaymentMethod paymentMethod;

        public Location PaymentLocation;

        /// <summary>
        /// Becomes true after a successful RequestPrice and goes back to false when Loc changes.
        /// While it is true, RequestPrice skips the server call.
        /// </summary>
        public bool PriceRequested;

        public string CustomerPhone = "";

        /// <summary>
        /// Holds the snapshot made by ResetRefereneOrder and stays null until that runs.
        /// OrderModified treats null as modified, and CancelModifications needs it to be set.
        /// </summary>
        public GenericOrder ReferenceOrder;//Referece for the original value of order

        /// <summary>
        /// Rebuilt from the "pricing" array on every UpdateOrder, so earlier contents never carry
        /// over.
        /// </summary>
        public PricingElement PriceCalculation;

        public double Price;

        public double PaidAmount;

        /// <summary>
        /// When set before SubmitOrderDelivery succeeds, these bytes are uploaded after the status
        /// change.
        /// </summary>
        public byte[] DeliveryImageStream;

        public string DeliveryNotes;
        /// <summary>
        /// When set before SubmitOrderPickup succeeds, these bytes are uploaded after the status
        /// change.
        /// </summary>
        public byte[] PickupImageStream;
        public string PickupNotes;
        public static GenericOrder ActiveDriverOrder;

        public bool Shared;

        /// <summary>
        /// Mark flag used by UpdateOrders when resetList is true. Orders still unmarked after a
        /// merge are removed from the list.
        /// </summary>
        private bool OrderTouched;

        /// <summary>
        /// Exposes Id unchanged as the reference id.
        /// </summary>
        public long ReferenceId
        {
            get { return Id; }
        }

        public int ReferenceType
        {
            get { return (int)ZendeTo.ReferenceType.Order; }
        }

        // Temporary until Billing and amout due is added to the server
        public double BalanceDue
        {
            get
            {
                return Math.Max(Price - PaidAmount, 0);
            }
        }



        /// <summary>
        /// These three caches are shared by every caller. GetOrderList maps AdminOrders and
        /// DriverOrders to their list types and sends every other type to All. Sort keeps each list
        /// newest-first by Id.
        /// </summary>
        public static List<GenericOrder> All = new List<GenericOrder>();
        public static List<GenericOrder> DriverOrders = new List<GenericOrder>();
        public static List<GenericOrder> AdminOrders = new List<GenericOrder>();

        /// <summary>
        /// The order date starts at creation time, and CancelDate starts at MinValue so the order
        /// is not treated as cancelled.
        /// </summary>
        public GenericOrder()
        {
            OrderDate = DateTime.Now;
            CancelDate = DateTime.MinValue;
        }

        /// <summary>
        /// Refreshes this instance in place. Only a 200 reply whose "orders" array holds exactly
        /// one entry is merged. Zero or several entries return false without touching the order.
        /// </summary>
        public async Task<bool> UpdateOrderFromServer()
        {
            JsonObj json = await APICall.CallAndWaitAsync("GetOrder", "&idOrder=" + Id);
            if (json.getInt("msg_no",0) == 200) {
                ArrayList orders = json.getArray("orders");
                if (orders.Count != 1)
                {
                    return false;
                }
                foreach (JsonObj order in orders)
                {
                    UpdateOrder(order);
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Builds each returned order with the subclass for its "type", merges it, and inserts it
        /// at the front of the chosen list. The order whose Id equals tempIdRef is returned, or
        /// null if none matches or the reply is not 200. Admin and Driver lists add a flag to the
        /// request, and other list types add nothing.
        /// </summary>
        public static async Task<GenericOrder> FetchOrderAsync(long tempIdRef, OrderListType orderListType)
        {
            string addParams = "";
            if (orderListType == OrderListType.Admin)
            {
                addParams = "&admin=1";
            } else if(orderListType == OrderListType.Driver)
            {
                addParams = "&driver=1";
            }

            JsonObj json = await APICall.CallAndWaitAsync("GetOrder", "&idOrder=" + tempIdRef + addParams);
            if (json.getInt("msg_no", 0) == 200)
            {
                GenericOrder dO = null;
                // Order data 
                ArrayList orders = json.getArray("orders");
                foreach (JsonObj order in orders)
                {
                    OrderType t = (OrderType) order.getInt("type");
                    GenericOrder newOrder = CreateOrder(t);
                    newOrder.UpdateOrder(order);
                    Logger.Log(LogLevel.Debug, "GenericOrder.FetchOrderAsync: Inserting Order");
                    GetOrderList(orderListType).Insert(0, newOrder);
                    if (newOrder.Id == tempIdRef)
                    {
                        dO = newOrder;
                    }
                }
                return dO;
            }
            return null;
        }


        /// <summary>
        /// Returns true only for a 200 reply. A null reply or any other code gives false, and
        /// Shared is not changed locally.
        /// </summary>
        public virtual async Task<bool> ShareWithPhoneAndWait(string phone, string additionalParams = "")
        {
            JsonObj json = await APICall.CallAndWaitAsync("ShareOrder", "&OrderID=" + Id + "&SharePhone=" + APICall.UrlEncode(phone) + additionalParams);
            Logger.Log(LogLevel.Info, "Share Order Response Received");
            if (json == null) return false;
            int msgNo = json.getInt("msg_no", 0);
            Logger.Log(LogLevel.Info, "Share Response Code = " + msgNo);
            if (msgNo == 200)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Any 200 reply returns true, but only a response of 1 moves Status to Accepted. Other
        /// responses leave the status to the next server merge.
        /// </summary>
        public virtual async Task<bool> RespondToOfferAndWait(int response)
        {
            JsonObj json = await APICall.CallAndWaitAsync("OfferResponse", "&OrderID=" + Id + "&response=" + response);
            Logger.Log(LogLevel.Info, "RespondToOffer Response Received");
            if (json == null) return false;
            int msgNo = json.getInt("msg_no", 0);
            Logger.Log(LogLevel.Info, "RespondToOffer Response Code = " + msgNo);
            if (msgNo == 200)
            {
                // Success
                if (response == 1)
                {
                    Status = OrderStatus.Accepted;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loc must be set, because its URL parameters are always appended. With no payment method
        /// and no payment location, the extra parameters become just "&amp;PmtLocId=-1". On 200 the
        /// server's OrderId is stored, and a fresh ReferenceOrder is taken so OrderModified reports
        /// false afterwards.
        /// </summary>
        public virtual async Task<bool> SubmitOrderAsync(string additionalParams= "")
        {
            if (paymentMethod != null)
            {
                additionalParams += "&pmt=" + ((int) paymentMethod.paymentType);
            }

            if (PaymentLocation != null)
            {
                additionalParams += PaymentLocation.GetUrlParams("Pmt");
            }
            else
            {
                // A negative payment location id means none. UpdateOrder reads the same convention
                // back and clears PaymentLocation when PmtLocId is below zero.
                additionalParams += "&PmtLocId=-1";
            }

            JsonObj json = await APICall.CallAndWaitAsync("SubmitOrder", "&type=" + (int)type + "&price=" + Price + Loc.GetUrlParams("") + additionalParams);
            System.Console.WriteLine("Submit Order Response Received");
            if (json == null) return false;
            int msgNo = json.getInt("msg_no", 0);
            Logger.Log(LogLevel.Info, "Order Response Code = " + msgNo);
            if (msgNo == 200)
            {
                // Success
                Id = json.getInt("OrderId", 0);
                Logger.Log(LogLevel.Info, "Assigned Order Id = " + Id);
                ResetRefereneOrder();
                return true;
            }
            return false;
        }
        

        // should only be used to submit a drop pin address (non listed one)
        public virtual async Task<bool> SubmitOrderModification(string additionalParams = "")
        {
            if (paymentMethod != null)
            {
                additionalParams += "&pmt=" + ((int)paymentMethod.paymentType);
            }

            if (PaymentLocation != null)
            {
                additionalParams += PaymentLocation.GetUrlParams("Pmt");
            }
            JsonObj json = await APICall.CallAndWaitAsync("SubmitOrderModify", "&id=" + Id + "&price=" + Price + Loc.GetUrlParams("") + additionalParams);
            System.Console.WriteLine("Submit Order Response Received");
            if (json == null) return false;
            int msgNo = json.getInt("msg_no", 0);
            Logger.Log(LogLevel.Info, "Order Response Code = " + msgNo);
            if (msgNo == 200)
            {
                // Success
                ResetRefereneOrder();
                return true;
            }
            return false;
        }

        /// <summary>
        /// On success only CancelDate is set, so Cancelled() becomes true right away. Status keeps
        /// its old value until a later merge.
        /// </summary>
        public async Task<bool> CancelOrderAsync()
        {
            JsonObj json = await APICall.CallAndWaitAsync("CancelOrder", "&orderId=" + Id);
            System.Console.WriteLine("Cancel Order Response Received");
            if (json == null) return false;
            int msgNo = json.getInt("msg_no", 0);
            Logger.Log(LogLevel.Info, "Order Cancel Response Code = " + msgNo);
            if (msgNo == 200)
            {
                //All well
                CancelDate = DateTime.Now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The note is URL-encoded and the party is sent as its integer value. Success is a 200
        /// reply, and no local state changes.
        /// </summary>
        public async Task<bool> AddNoteAsync(string note, OrderListType party)
        {
            JsonObj json = await APICall.CallAndWaitAsync("AddOrderNote", "&orderId=" + Id + "&party=" + ((int) party) + "&note=" + APICall.UrlEncode(note));
            System.Console.WriteLine("AddOrderNote Response Received");
            if (json == null) return false;
            int msgNo = json.getInt("msg_no", 0);
            Logger.Log(LogLevel.Info, "AddOrderNote Response Code = " + msgNo);
            if (msgNo == 200)
            {
                //All well
                return true;
            }
            return false;
        }

        /// <summary>
        /// Admin and Driver map to their own lists, and every other value, Customer included, falls
        /// through to All.
        /// </summary>
        public static List<GenericOrder> GetOrderList(OrderListType orderListType)
        {
            switch (orderListType)
            {
                case OrderListType.Admin:
                    return AdminOrders;
                case OrderListType.Driver:
                    return DriverOrders;
            }
            return All;
        }

        /// <summary>
        /// Linear search that returns the first order with a matching Id, or null when the list has
        /// none.
        /// </summary>
        public static GenericOrder GetOrder(long orderId, OrderListType orderListType)
        {
            List<GenericOrder> orderList = GetOrderList(orderListType);

            foreach (GenericOrder o in orderList)
            {
                if (o.Id == orderId)
                {
                    return o;
                }
            }
            return null;
        }

        //This function should not be used in normal situations, but may be needed by notify to retrieve information on an order not yet recevied via personalize
        public static async Task<GenericOrder> GetOrFetchOrderAsync(long orderId, OrderListType orderListType)
        {
            GenericOrder o = GetOrder(orderId, orderListType);
            if (o != null)
            {
                return o;
            }
            return await FetchOrderAsync(orderId, orderListType);
        }

        /// <summary>
        /// With the default false, this clears every mark before a merge. Passing true marks the
        /// whole list as seen.
        /// </summary>
        public static void SetListOrderTouched(OrderListType orderListType, bool value = false)
        {
            foreach (GenericOrder o in GetOrderList(orderListType))
            {
                o.OrderTouched = value;
            }
        }

        /// <summary>
        /// Works as mark-and-sweep when resetList is true. Say the list holds ids 5 and 7 and the
        /// server sends 7 and 9. Everything is unmarked, 7 is updated and marked, and 9 is created
        /// at the front and marked. Then 5 is removed and the sort leaves 9 then 7. With resetList
        /// false, 5 would stay.
        /// </summary>
        public static void UpdateOrders(ArrayList orders, OrderListType orderListType, bool resetList = false)
        {
            Logger.Log(LogLevel.Debug, "GenericOrder.UpdateOrders Start");
            List<GenericOrder> orderList = GetOrderList(orderListType);

            if (resetList)
            {
                SetListOrderTouched(orderListType);
            }
            // Cleared before merging, so the follow-up request covers only ids added to the shared
            // buffer during these updates.
            missingItems.Clear();
            foreach (JsonObj order in orders)
            {
                long orderId = order.getInt("id", 0);
                GenericOrder o = GetOrder(orderId, orderListType);
                if (o == null)
                {
                    Logger.Log(LogLevel.Debug, "GenericOrder.UpdateOrders Adding an Order");
                    OrderType t = (OrderType) order.getInt("type");
                    o = CreateOrder(t);
                    o.UpdateOrder(order);
                    orderList.Insert(0, o);
                } else {
                    o.UpdateOrder(order);
                }

                o.OrderTouched = true;
            }

            if (resetList)
            {
                // Removals are gathered first because removing from a List while enumerating it
                // with foreach throws InvalidOperationException.
                List<GenericOrder> removeList = new List<GenericOrder>();
                foreach (GenericOrder go in orderList)
                {
                    if (!go.OrderTouched)
                    {
                        removeList.Add(go);
                    }
                }
                foreach (GenericOrder go in removeList)
                {
                    Logger.Log(LogLevel.Debug, "GenericOrder.UpdateOrders Removing an Order");
                    orderList.Remove(go);
                }
            }
            Logger.Log(LogLevel.Debug, "GenericOrder.UpdateOrders Before Sort");
            Sort(orderListType);
            Logger.Log(LogLevel.Debug, "GenericOrder.UpdateOrders After Sort");
            // The ids are joined with leading commas and the first one is trimmed. Buffered ids 3
            // and 8 give ",3,8", which becomes "3,8". The request is fired without waiting for a
            // reply.
            if (missingItems.Count > 0)
            {
                string idList = "";
                foreach(long i in missingItems)
                {
                    idList += "," + i;
                }
                APICall.Call("GetItemsFromList", "&idList=" + idList.TrimStart(','));
            }
        }
        
        /// <summary>
        /// Merges one server order into this instance. Updated is reset first and set to true only
        /// where a differing value is seen, so afterwards it reflects this merge alone. Fields
        /// absent from the JSON fall back to the shown defaults.
        /// </summary>
        public virtual void UpdateOrder(JsonObj order)
        {
            Updated = false;
            Logger.Log(LogLevel.Debug, "Updated Value = " + Updated);

            OrderType newType = (OrderType)order.getInt("type", 0);
            if (type != newType) {
                type = (OrderType)order.getInt("type", 0);
                Updated = true;
            }

            Logger.Log(LogLevel.Debug, "Updated Value = " + Updated);

            UpdateLong(ref Id, order.getInt("id"));
            UpdateDateTime(ref OrderDate, order.GetDateTime("date"));

            Logger.Log(LogLevel.Debug, "Updated Value = " + Updated);

            // The location is looked up in the Location cache by LocId. Assigning Loc through the
            // property also clears PriceRequested.
            int locId = order.getInt("LocId");
            Location newLoc = Location.GetLocation(locId);
            if (Loc == null)
            {
                Loc = newLoc;
                Updated = true;
            }
            else if (Loc.id != locId)
            {
                Loc = newLoc;
                Updated = true;
            }

            // Covers a LocId the cache does not know, including the case where Loc was just set to
            // null. The location is then built from the order JSON's own fields with no prefix.
            if (Loc == null)
            {
                Loc = new Location(order, "");
                Updated = true;
            }

            Logger.Log(LogLevel.Debug, "Updated Value = " + Updated);

            // A missing "is" value defaults to status 1.
            OrderStatus tS = (OrderStatus) order.getInt("is",1);
            if (Status != tS)
            {
                Status = tS;
                Updated = true;
            }

            Logger.Log(LogLevel.Debug, "Updated Value = " + Updated);


            UpdateLong(ref DriverId, order.getLong("idDriver"));
            UpdateDateTime(ref CancelDate, order.GetDateTime("CancelDate"));

            Logger.Log(LogLevel.Debug, "pUpdated Value = " + Updated);

            // A zero or missing "pmt" leaves any existing payment method untouched, so the server
            // cannot clear it this way.
            int tPmt = order.getInt("pmt", 0);
            if (tPmt > 0)
            {
                if (paymentMethod == null)
                {
                    paymentMethod = new PaymentMethod((PaymentType)tPmt);
                    Updated = true;
                }
                else if (paymentMethod.paymentType != (PaymentType)tPmt)
                {
                    PaymentMethod p = new PaymentMethod((PaymentType)tPmt);
                    if (paymentMethod != p)
                    {
                        paymentMethod = p;
                        Updated = true;
                    }
                }
            }

            Logger.Log(LogLevel.Debug, "pLocUpdated Value = " + Updated);

            // A missing PmtLocId defaults to 0 and counts as present, because only negative values
            // mean no payment location. From null with -1, PaymentLocation stays null. From an
            // existing id with -1, it is cleared. From id 4 with 6, it is replaced by the cached
            // location 6 or one built from the "Pmt"-prefixed fields.
            int pLocId = order.getInt("PmtLocId", 0);

            Location pLoc = Location.GetLocation(pLocId);

            Logger.Log(LogLevel.Debug, "pLoc = " + pLocId + "," + order.GetJsonString());
            if (PaymentLocation == null)
            {
                if (pLocId >= 0)
                {
                    if (pLoc == null)
                    {
                        PaymentLocation = new Location(order, "Pmt");
                    }
                    else
                    {
                        PaymentLocation = pLoc;
                    }
                    Updated = true;
                }
            }
            else if (pLocId < 0)
            {
                PaymentLocation = null;
                Updated = true;
            }
            else if (PaymentLocation.id != pLocId)
            {
                if (pLoc == null)
                {
                    PaymentLocation = new Location(order, "Pmt");
                }
                else
                {
                    PaymentLocation = pLoc;
                }
                Updated = true;
            }

            if (PaymentLocation != null && PaymentLocation.id > 0)
            {
                Logger.Log(LogLevel.Debug, "********" + this.Id + " " + PaymentLocation.GetUrlParams(""));
            }

            Logger.Log(LogLevel.Debug, "Updated Value = " + Updated);
            UpdateDouble(ref Price, order.getDouble("price", 0));
            UpdateDouble(ref PaidAmount, order.getDouble("paidAmount", 0));
            UpdateString(ref CustomerPhone, order.getString("customerPhone", ""));
            UpdateBool(ref Shared, order.getBoolean("shared", false));
            Logger.Log(LogLevel.Debug, "Updated Value = " + Updated);


            // Data entries are matched by id. Existing ones get their type and time refreshed, and
            // new ones are appended. Entries the server omits are never removed here, and
            // StringData fetched earlier is kept.
            ArrayList orderData = order.getArray("data");
            foreach (JsonObj jord in orderData)
            {
                long orderDataId = jord.getInt("id", 0);
                OrderData od = GetOrderData(orderDataId);
                DataType dt = (DataType)jord.getInt("type", 0);
                DateTime time = jord.GetDateTime("time");
                if (od != null)
                {
                    if (od.OrderDataType != dt)
                    {
                        od.OrderDataType = dt;
                        Updated = true;
                    }    
                    UpdateDateTime(ref od.DataTime, time);
                }
                else
                {
                    OrderDataList.Add(new OrderData(orderDataId, dt, time));
                    Logger.Log(LogLevel.Info, "New Order Data (" + orderDataId + "," + dt + "," + time.DBTime() + ")");
                    Updated = true;
                }
            }

            Logger.Log(LogLevel.Debug, "Updated Value = " + Updated);

            // A new PricingElement is created each time, and Updated is raised only when its parse
            // reports a change.
            PriceCalculation = new PricingElement();
            PriceCalculation.ParseSubPricing(order.getArray("pricing"));
            if (PriceCalculation.Updated)
            {
                Updated = true;
            }

            Logger.Log(LogLevel.Info, "Order " + Id + ", Driver=" + DriverId + ", CDate=" + CancelDate.ToShortDateString());
        }


        public virtual string TypeLabel()
        {
            return Translation.GetText(Trx.Order_GeneralOrder);
        }

        /// <summary>
        /// Maps each known type to its subclass. Blank and any unlisted value fall back to a plain
        /// GenericOrder.
        /// </summary>
        public static GenericOrder CreateOrder(OrderType t)
        {
            switch (t)
            {
                case OrderType.Shopping:
                    return new Order();
                case OrderType.Delivery:
                    return new DeliveryOrder();
                case OrderType.Pharmacy:
                    return new PharmacyOrder();
                case OrderType.Taxi:
                    return new TaxiOrder();
                case OrderType.Septic:
                    return new SepticOrder();
                case OrderType.Tow:
                    return new TowOrder();
                default:
                    return new GenericOrder();
            }
        }

        public bool Cancelled()
        {
            return CancelDate != DateTime.MinValue;
        }

        /// <summary>
        /// In the admin view, the driver's name is appended in parentheses with no space when
        /// DriverId is positive and AccountInfo knows that driver.
        /// </summary>
        public string GetStatusText(OrderListType type)
        {
            string result = OrderStatusString.ToString(Status, type);
            if (type == OrderListType.Admin && DriverId > 0)
            {
                Driver d = AccountInfo.GetDriver(DriverId);
                if (d != null)
                {
                    result += "(" + d.Name + ")";
                }
            }

            return result;
        }


        /// <summary>
        /// The returned JSON always carries a "pricesuccess" flag for callers. A null reply gives a
        /// new object with false, and a non-200 reply is the server JSON with false added. Success
        /// stores the price list, sets PriceRequested and adds true. Once PriceRequested is set,
        /// later calls return a bare true object with no prices until Loc changes.
        /// </summary>
        public virtual async Task<JsonObj> RequestPrice(string additionalParams = "")
        {
            if (!PriceRequested)
            {
                JsonObj json = await APICall.CallAndWaitAsync("RequestOrderPrice", "&type=" + (int)type + Loc.GetUrlParams("") + additionalParams);
                Console.WriteLine("RequestOrderPrice Response Received");

                if (json == null)
                {
                    return new JsonObj("{\"pricesuccess\":false}");
                }
                int msgNo = json.getInt("msg_no", 0);
                Logger.Log(LogLevel.Info, "Order Response Code = " + msgNo);
                if (msgNo == 200)
                {
                    // Success
                    ParsePriceResponse(json);
                    PriceRequested = true;
                    // If adding the flag fails, the error is only logged. The prices are already
                    // parsed, PriceRequested stays true and the JSON is still returned.
                    try
                    {
                        json.AddBool("pricesuccess", true);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(LogLevel.Warning, "Unable to add Json boolean pricesuccess, error: " + e.Message);
                    }
                    return json;
                }
                else
                {
                    json.AddBool("pricesuccess", false);
                    return json;
                }
            }
            return new JsonObj("{\"pricesuccess\":true}");
        }

        /// <summary>
        /// Replaces rather than appends, so PriceList always matches the latest "prices" array.
        /// </summary>
        public virtual void ParsePriceResponse(JsonObj json)
        {
            PriceList.Clear();
            foreach (JsonObj op in json.getArray("prices"))
            {
                PriceList.Add(new PricingElement(op));
            }
        }

        /// <summary>
        /// Base default of -1 signals that no price is known. It is virtual alongside
        /// GetPriceElement and PaymentRequired.
        /// </summary>
        public virtual double GetPrice()
        {
            return -1;
        }

        public virtual PricingElement GetPriceElement()
        {
            return null;
        }

        public virtual bool PaymentRequired()
        {
            return true;
        }

        /// <summary>
        /// Returns the price of the first element whose Param1 matches, or -1 when none does, the
        /// same sentinel as the parameterless overload.
        /// </summary>
        public double GetPrice(int param1)
        {
            foreach (PricingElement p in PriceList)
            {
                if (p.Param1 == param1)
                {
                    return p.Price;
                }
            }
            return -1;
        }

        public PricingElement GetPriceElement(int param1)
        {
            foreach (PricingElement p in PriceList)
            {
                if (p.Param1 == param1)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// An unknown option is treated as needing payment. A matching price of 0 means no payment
        /// and 12.5 means payment is required.
        /// </summary>
        public bool PaymentRequired(int param1)
        {
            PricingElement p = GetPriceElement(param1);
            if (p == null)
            {
                return true;
            }
            return p.Price > 0;
        }

        /// <summary>
        /// Loc must be set. PaymentLocation may be null and is passed as-is to SameLocation.
        /// </summary>
        public bool PaymentLocationIsDeliveryLocation()
        {
            Logger.Log(LogLevel.Info, "==== " + Id + " " + Loc.GetUrlParams("To"));
            if (PaymentLocation != null)
            {
                Logger.Log(LogLevel.Info, "==== " + PaymentLocation.GetUrlParams("Pmt"));
            }
            return Loc.SameLocation(this.PaymentLocation);
        }

        public virtual bool PaymentLocationIsPickupLocation()
        {
            return false;
        }

        /// <summary>
        /// True for the pickup-side statuses, including DriverDelivered, and false for all others.
        /// </summary>
        public bool AvailableForPickup()
        {
            switch (Status)
            {
                case OrderStatus.Processing:
                case OrderStatus.ReadyForDelivery:
                case OrderStatus.DrivingToPickup:
                case OrderStatus.DriverDelivered:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True only once the order has been picked up or is being delivered.
        /// </summary>
        public bool AvailableForDelivery()
        {
            switch (Status)
            {
                case OrderStatus.OrderPickedUp:
                case OrderStatus.OrderBeingDelivered:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// On 200 the status is set locally to OrderPickedUp before any upload. The pickup image is
        /// sent with the form values shown, and the upload's outcome does not affect the returned
        /// true.
        /// </summary>
        public virtual async Task<bool> SubmitOrderPickup(string additionalParams = "")
        {

            JsonObj resp = await APICall.CallAndWaitAsync("OrderUpdate",
                "&updateType=Pickup&item=Order&id=" + Id + "&notes=" + APICall.UrlEncode(PickupNotes) + additionalParams);
            Console.WriteLine("Submit Order Pickup Response Received");
            if (resp == null)
            {
                return false;
            }
            else
            {
                int MessageCode = resp.getInt("msg_no", 0);
                Logger.Log(LogLevel.Info, "Order Response Code = " + MessageCode);
                switch (MessageCode)
                {
                    case 200:
                        Status = OrderStatus.OrderPickedUp;
                        if (PickupImageStream != null)
                        {
                            Dictionary<string, string> param = new Dictionary<string, string>
                    {
                        { "type", "6" } ,
                        { "item", "Order" } ,
                        { "itemId", "" + Id }
                    };
                            APICall.UploadFile(param, PickupImageStream);
                        }
                        return true;
                    default:
                        return false;
                }
            }
        }

        //Driver and Admin Delivery
        public virtual async Task<bool> SubmitOrderDelivery(string additionalParams = "")
        {
            JsonObj json = await APICall.CallAndWaitAsync("OrderUpdate", "&updateType=DriverConfirmDelivery&item=Order&id=" + Id + "&notes=" + APICall.UrlEncode(DeliveryNotes)+ additionalParams);
            Console.WriteLine("Submit Order Delivery Response Received");
            if (json == null)
            {
                return false;
            }
            int msgNo = json.getInt("msg_no", 0);
            Logger.Log(LogLevel.Info, "Order Response Code = " + msgNo);
            if (msgNo == 200)
            {
                Status = OrderStatus.DriverDelivered;
                if (DeliveryImageStream != null)
                {
                    Dictionary<string, string> postData = new Dictionary<string, string>();

                    postData.Add("type", "7");

                    postData.Add("item","Order");

                    postData.Add("itemId", Id + "");

                    APICall.UploadFile(postData, DeliveryImageStream);
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the first data entry with the given id, or null. UpdateOrder and
        /// RequestOrderTxtData use it to match server data to local entries.
        /// </summary>
        private OrderData GetOrderData(long id)
        {
            foreach(OrderData od in OrderDataList)
            {
                if (od.Id == id)
                {
                    return od;
                }
            }
            return null;
        }

        private OrderData GetOrderData(DataType dataType)
        {
            foreach (OrderData od in OrderDataList)
            {
                if (od.OrderDataType == dataType)
                {
                    return od;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the ids of string-type entries whose text is still null, each followed by a
        /// comma. Updated is set true when anything is requested, before the reply arrives. Passing
        /// this order means replies are matched without a list lookup.
        /// </summary>
        public async Task<bool> RequestOrderTxtData()
        {
            Updated = false;
            Logger.Log(LogLevel.Info, "Starting Request");
            string requestlist = "";
            foreach (OrderData od in OrderDataList)
            {
                if (od.IsString() && od.StringData == null)
                {
                    requestlist += od.Id + ",";
                }
            }
            Logger.Log(LogLevel.Info, "Gathered Ids");
            if (requestlist.Length > 0)
            {
                Updated = true;
            }
            return await RequestOrderTxtData(requestlist, this, OrderListType.Customer);            
        }

        /// <summary>
        /// Builds the same id list across every order in the chosen list. It passes no order, so
        /// each reply entry is matched through GetOrder on that list.
        /// </summary>
        public static async Task<bool> RequestOrderTxtData(OrderListType listType)
        {
            string requestlist = "";

            List<GenericOrder> orderList = GetOrderList(listType);
            foreach (GenericOrder o in orderList)
            {
                foreach (OrderData od in o.OrderDataList)
                {
                    if (od.IsString() && od.StringData == null)
                    {
                        requestlist += od.Id + ",";
                    }
                }
            }

            return await RequestOrderTxtData(requestlist, null, listType);
        }


        /// <summary>
        /// An empty id list returns true without any call. Trailing commas are trimmed, so "12,15,"
        /// is sent as "12,15". Reply entries whose order or data id is not found locally are
        /// skipped.
        /// </summary>
        public static async Task<bool> RequestOrderTxtData(String requestlist, GenericOrder order, OrderListType listType)
        {
            Logger.Log(LogLevel.Info, "Starting API Call");

            if (requestlist.Length == 0)
            {
                return true;
            }
            Logger.Log(LogLevel.Info, "Starting API Call 2");
            requestlist = requestlist.Trim(',');
            Logger.Log(LogLevel.Info, "Starting API Call 3");
            JsonObj json = await APICall.CallAndWaitAsync("GetOrderData", "&type=txt&ids=" + requestlist);
            Logger.Log(LogLevel.Info, "RequestOrderTxtData Response Received");
            if (json == null) return false;
            int msgNo = json.getInt("msg_no", 0);
            Logger.Log(LogLevel.Info, "GetOrderData Response Code = " + msgNo);
            if (msgNo == 200)
            {
                ArrayList jsonDataList = json.getArray("data");
                foreach (JsonObj jod in jsonDataList)
                {
                    int orderId = jod.getInt("idOrder", 0);
                    int odId = jod.getInt("id", 0);
                    string stringData = jod.getString("data", "");
                    Logger.Log(LogLevel.Info, "Order Note = " + stringData);
                    GenericOrder dataOrder = order;
                    if (dataOrder == null)
                    {
                        dataOrder = GetOrder(orderId, listType);
                    }

                    OrderData od = dataOrder?.GetOrderData(odId);
                    if (od != null) od.StringData = stringData;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the statuses before pickup allow a customer cancel. Cancelled and any unlisted
        /// status return false.
        /// </summary>
        public bool CustomerCanCancel()
        {
            switch (Status)
            {
                case OrderStatus.Processing:
                case OrderStatus.BeingPrepared:
                case OrderStatus.ReadyForDelivery:
                case OrderStatus.Accepted:
                case OrderStatus.Created:
                case OrderStatus.WaitingForPayment:
                    return true;
                case OrderStatus.OrderPickedUp:
                case OrderStatus.OrderBeingDelivered:
                case OrderStatus.DriverDelivered:
                case OrderStatus.Delivered:
                case OrderStatus.DrivingToPickup:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Unlike the customer check, this also allows cancelling after pickup and during delivery,
        /// but not once delivered.
        /// </summary>
        public bool AdminCanCancel()
        {
            switch (Status)
            {
                case OrderStatus.Processing:
                case OrderStatus.BeingPrepared:
                case OrderStatus.ReadyForDelivery:
                case OrderStatus.OrderPickedUp:
                case OrderStatus.OrderBeingDelivered:
                case OrderStatus.DrivingToPickup:
                case OrderStatus.Accepted:
                case OrderStatus.Created:
                case OrderStatus.WaitingForPayment:
                    return true;
                case OrderStatus.DriverDelivered:
                case OrderStatus.Delivered:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Follows the admin cancel rules except that WaitingForPayment is refused.
        /// </summary>
        public bool AdminCanChangeDriver()
        {
            switch (Status)
            {
                case OrderStatus.Processing:
                case OrderStatus.BeingPrepared:
                case OrderStatus.ReadyForDelivery:
                case OrderStatus.OrderPickedUp:
                case OrderStatus.OrderBeingDelivered:
                case OrderStatus.DrivingToPickup:
                case OrderStatus.Accepted:
                case OrderStatus.Created:
                    return true;
                case OrderStatus.DriverDelivered:
                case OrderStatus.Delivered:
                case OrderStatus.WaitingForPayment:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Allowed for every status except Delivered and Cancelled, unlisted ones included.
        /// </summary>
        public bool CanCallCustomer()
        {
            switch (Status)
            {
                case OrderStatus.Delivered:
                case OrderStatus.Cancelled:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Allowed only while a driver is active on the order, from driving to pickup through
        /// driver-delivered.
        /// </summary>
        public bool CanCallDriver()
        {
            switch (Status)
            {
                case OrderStatus.OrderPickedUp:
                case OrderStatus.OrderBeingDelivered:
                case OrderStatus.DrivingToPickup:
                case OrderStatus.DriverDelivered:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tracking is narrower than calling and covers only the two statuses where the driver is
        /// moving.
        /// </summary>
        public bool CanTrackDriver()
        {
            switch (Status)
            {
                case OrderStatus.OrderBeingDelivered:
                case OrderStatus.DrivingToPickup:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sharing is allowed only while the server reports the order as not yet shared.
        /// </summary>
        public bool CanShareOrder()
        {
            return !Shared;
        }

        /// <summary>
        /// Processing, BeingPrepared, ReadyForDelivery, Cancelled and any unlisted status count as
        /// not accepted.
        /// </summary>
        public static bool IsAccepted(OrderStatus status)
        {
            switch (status)
            {
                case OrderStatus.Accepted:
                case OrderStatus.Created:
                case OrderStatus.WaitingForPayment:
                case OrderStatus.OrderPickedUp:
                case OrderStatus.OrderBeingDelivered:
                case OrderStatus.DriverDelivered:
                case OrderStatus.Delivered:
                case OrderStatus.DrivingToPickup:
                    return true;
            }

            return false;
        }

        public bool IsAccepted()
        {
            return IsAccepted(Status);
        }

        /// <summary>
        /// Sorts descending by Id, so ids 3, 9, 5 become 9, 5, 3, matching the newest-first inserts
        /// elsewhere.
        /// </summary>
        public static void Sort(OrderListType listType)
        {
            Logger.Log(LogLevel.Debug, "GenericOrder.Sort Sorting Order List");
            GetOrderList(listType).Sort((x, y) => y.Id.CompareTo(x.Id));
        }

        /// <summary>
        /// A tolerance of 0.001 absorbs floating-point error. With a price of 10, paid 9.9995
        /// counts as received and 9.99 does not.
        /// </summary>
        public bool PaymentReceived()
        {
            return PaidAmount >= Price - 0.001;
        }

        /// <summary>
        /// Returns an empty string for any type without a case.
        /// </summary>
        public static string OrderTypeLabel(OrderType type)
        {
            switch (type)
            {
                case OrderType.Blank:
                    return Translation.GetText(Trx.General_All);
                case OrderType.Delivery:
                    return Translation.GetText(Trx.Order_OrderDelivery);
                case OrderType.Pharmacy:
                    return Translation.GetText(Trx.Pharmacy_PharmacyOrder);
                case OrderType.Septic:
                    return Translation.GetText(Trx.Menu_Septic);
                case OrderType.Shopping:
                    return Translation.GetText(Trx.Order_OrderTypeShopping);
                case OrderType.Taxi:
                    return Translation.GetText(Trx.Menu_Taxi);
                case OrderType.Tow:
                    return Translation.GetText(Trx.Menu_TowCar);
            }
            return "";
        }

        /// <summary>
        /// CreateOrder keeps the same subclass before the copy. The copy is shallow: Loc,
        /// paymentMethod and PaymentLocation are shared references, and lists, notes and images are
        /// not copied.
        /// </summary>
        public virtual GenericOrder CloneOrder()
        {
            GenericOrder newOrder = CreateOrder(this.type);
            CopyValuesTo(newOrder);
            return newOrder;
        }



        /// <summary>
        /// Static buffer of ids shared by all orders. UpdateOrders clears it before a merge and
        /// requests whatever ids it holds afterwards.
        /// </summary>
        public static System.Collections.ArrayList missingItems = new System.Collections.ArrayList();

        /// <summary>
        /// Goes through the Loc property, so a real change also clears PriceRequested.
        /// </summary>
        public void ModifyLoc(Location loc)
        {
            if (Loc != loc)
            {
                Loc = loc;
                Modified = true;
            }
        }

        public void ModifyPaymentMethod(PaymentMethod pm)
        {
            if (paymentMethod != pm)
            {
                paymentMethod = pm;
                Modified = true;
            }
        }

        /// <summary>
        /// Used both to build clones and to restore from the snapshot, so a field added here is
        /// both tracked and restored. Assigning Loc through the property can clear the target's
        /// PriceRequested.
        /// </summary>
        public virtual void CopyValuesTo(GenericOrder newOrder)
        {
            newOrder.Loc = Loc;
            newOrder.paymentMethod = paymentMethod;
            newOrder.Id = Id;
            newOrder.OrderDate = OrderDate;
            newOrder.Status = Status;
            newOrder.DriverId = DriverId;
            newOrder.CancelDate = CancelDate;
            newOrder.PaymentLocation = PaymentLocation;
            newOrder.Price = Price;
            newOrder.PaidAmount = PaidAmount;
        }

        /// <summary>
        /// Loc, paymentMethod and PaymentLocation are compared with !=. With CheckModifiedOnly only
        /// those three editable fields are checked. Otherwise the server-owned fields are checked
        /// too, and money counts as equal within 0.0001, so 10.00 and 10.00005 match. A null order
        /// always counts as different.
        /// </summary>
        public virtual bool OrderIsDifferent(GenericOrder order, bool CheckModifiedOnly = false)
        {
            Logger.Log(LogLevel.Debug, "Is Order Differene?");
            if (order == null)
            {
                Logger.Log(LogLevel.Debug, "- Order is null");
                return true;
            }

            if (order.Loc != Loc)
            {
                Logger.Log(LogLevel.Debug, "- Loc is Different");
                return true;
            }

            if (order.paymentMethod != paymentMethod)
            {
                Logger.Log(LogLevel.Debug, "- Payment MEthod is different");
                return true;
            }

            if (order.PaymentLocation != PaymentLocation)
            {
                Logger.Log(LogLevel.Debug, "- Payment Loc Is different");
                return true;
            }
            
            if (!CheckModifiedOnly)
            {
                if (order.Id != Id)
                {
                    Logger.Log(LogLevel.Debug, "- Id is different");
                    return true;
                }

                if (order.OrderDate != OrderDate)
                {
                    Logger.Log(LogLevel.Debug, "- Date is different");
                    return true;
                }

                if (order.Status != Status)
                {
                    Logger.Log(LogLevel.Debug, "- Status is different");
                    return true;
                }
                if (order.DriverId != DriverId)
                {
                    Logger.Log(LogLevel.Debug, "- Driver is different");
                    return true;
                }
                if (order.CancelDate != CancelDate)
                {
                    Logger.Log(LogLevel.Debug, "- Cancel Date is different");
                    return true;
                }
                if (Math.Abs(order.Price - Price) > 0.0001)
                {
                    Logger.Log(LogLevel.Debug, "- Price is different");
                    return true;
                }
                if (Math.Abs(order.PaidAmount - PaidAmount) > 0.0001)
                {
                    Logger.Log(LogLevel.Debug, "- Amount Paid is different");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the snapshot that OrderModified and CancelModifications work against. The submit
        /// methods call it after a 200 reply.
        /// </summary>
        public void ResetRefereneOrder()
        {
            ReferenceOrder = CloneOrder();
        }

        /// <summary>
        /// Compares only the editable fields. It returns true while no snapshot exists yet.
        /// </summary>
        public bool OrderModified()
        {
            return OrderIsDifferent(ReferenceOrder, true);
        }

        /// <summary>
        /// Needs ReferenceOrder to be set. Every field in CopyValuesTo is restored, Id and Status
        /// included, not only the editable ones.
        /// </summary>
        public void CancelModifications()
        {
            ReferenceOrder.CopyValuesTo(this);
        }
    }
}
