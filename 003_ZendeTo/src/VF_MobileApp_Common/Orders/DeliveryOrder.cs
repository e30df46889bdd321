/*
 * Models a delivery order on top of ImageOrder, adding a pickup location, weight, weight category,
 * vehicle size category, description and distance. Submission, modification and price requests
 * append these fields as URL query parameters to the base call, and UpdateOrder reads them back
 * from server JSON. Static helpers map size categories 1–3 to max weights, image names and
 * localized labels. Two static slots hold the order being entered and the one being modified, and
 * StartRequest decides whether to resume one of them or start fresh. The Modify* setters raise
 * Modified only when a value really changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace ZendeTo
{
    public class DeliveryOrder : ImageOrder
    {
        private Location _FromLoc;
        /// <summary>
        /// Assigning a value that differs (by !=) clears PriceRequested, so a pickup change marks
        /// the price as not yet requested; assigning the same value leaves it alone.
        /// </summary>
        public Location FromLoc { 
            get {return _FromLoc; } 
            set { 
                if(value != _FromLoc)
                {
                    PriceRequested = false;
                }
                _FromLoc = value;
            }
        }
        /// <summary>
        /// Filled from the price response's "distance" field, the server order's "Distance" field
        /// or CopyValuesTo; nothing in this class computes it.
        /// </summary>
        public double Distance;

        /// <summary>
        /// A value of 0, or anything outside 1..NUM_OF_WEIGHT_CHOICES, means no category, and
        /// GetWeightString then shows the numeric Weight instead.
        /// </summary>
        public int WeightCategory;
        public double Weight;

        private int _SizeCategory;
        /// <summary>
        /// The backing field exists so UpdateOrder can pass it by ref, which C# does not allow for
        /// a property.
        /// </summary>
        public int SizeCategory { get { return _SizeCategory; } set { _SizeCategory = value; } }
        public string Description = "";

        /// <summary>
        /// ActiveOrderEntry holds the order being entered and ActiveModifyOrderEntry the one being
        /// edited; StartRequest picks between them using GenericOrder.ModifyingOrder.
        /// </summary>
        public static DeliveryOrder ActiveOrderEntry;
        public static DeliveryOrder ActiveModifyOrderEntry;

        public DeliveryOrder()
        {
            type = OrderType.Delivery;
        }

        /// <summary>
        /// Goes through the FromLoc setter, so PriceRequested is cleared whenever from is not null.
        /// </summary>
        public DeliveryOrder(double weight, Location from, Location to)
        {
            type = OrderType.Delivery;
            Weight = weight;
            FromLoc = from;
            Loc = to;
        }


        public const int NUM_OF_WEIGHT_CHOICES = 3;
        public const int NUM_OF_SIZE_CHOICES = 3;

        public override async Task<bool> SubmitOrderAsync(string additionalParams = "")
        {
            // Numbers use en-US formatting so the decimal separator is '.', e.g. Weight 2.5
            // becomes weight=2.500 whatever the device culture; the description is URL-encoded
            // since it can hold any characters.
            bool returnVal = await base.SubmitOrderAsync(additionalParams + FromLoc.GetUrlParams("From")
                + "&weight=" + Weight.ToString("F3", new CultureInfo("en-US"))
                + "&distance=" + Distance.ToString("F3", new CultureInfo("en-US"))
                + "&WeightCat=" + WeightCategory
                + "&SizeCat=" + SizeCategory
                + "&Desc=" + APICall.UrlEncode(Description)
                );

            return returnVal;

        }
        public override async Task<bool> SubmitOrderModification(string additionalParams = "")
        {
            // Same parameters as SubmitOrderAsync, except that distance is written with five
            // decimals instead of three.
            bool returnVal = await base.SubmitOrderModification(additionalParams + FromLoc.GetUrlParams("From")
                + "&weight=" + Weight.ToString("F3", new CultureInfo("en-US"))
                + "&distance=" + Distance.ToString("F5", new CultureInfo("en-US"))
                + "&WeightCat=" + WeightCategory
                + "&SizeCat=" + SizeCategory
                + "&Desc=" + APICall.UrlEncode(Description)
                );
            return returnVal;
        }

        public override void UpdateOrder(JsonObj order)
        {
            base.UpdateOrder(order);

            // Each field is refreshed through an Update* helper that takes it by ref; a missing
            // Weight defaults to 0.
            UpdateDouble(ref Weight, order.getDouble("Weight", 0));            

            // The pickup location is resolved by id first: if FromLoc is null or has another id,
            // it is replaced by the lookup result. E.g. FromLoc id 5 with FromLocId 7 gives
            // GetLocation(7).
            int fromLocId = order.getInt("FromLocId", 0);
            Location l = Location.GetLocation(fromLocId);
            if (FromLoc == null || FromLoc.id != fromLocId)
            {
                FromLoc = l;
                Updated = true;
            }

            // Reached when the lookup gave null; the location is then built from the order JSON
            // with the "From" argument.
            if (FromLoc == null)
            {
                FromLoc = new Location(order, "From", " ");
                Updated = true;
            }


            UpdateInt(ref WeightCategory, order.getInt("WeightCat", 0));
            UpdateInt(ref _SizeCategory, order.getInt("SizeCat", 0));
            
            UpdateString(ref Description, order.getString("Desc", ""));
            UpdateDouble(ref Distance, order.getDouble("Distance", 0));

        }
        public double GetSizeMaxWeight()
        {
            return GetSizeMaxWeight(SizeCategory);
        }
        /// <summary>
        /// Maximum weight per size category: 1 gives 20, 2 gives 200, 3 gives 2000; any other
        /// value, including an unset 0, gives -1.
        /// </summary>
        public static double GetSizeMaxWeight(int sizecat)
        {
            switch(sizecat)
            {
                case 1:
                    return 20;
                case 2:
                    return 200;
                case 3:
                    return 2000;
                default:
                    return -1;
            }
        }
        public override string TypeLabel()
        {
            return (Translation.GetText(Trx.Delivery_DeliveryRequest));
        }
        /// <summary>
        /// Needs at least three characters: "abc" passes and "ab" fails. Description starts as "",
        /// so it fails until it is set.
        /// </summary>
        internal bool ValidDescription()
        {
            return Description.Length > 2;
        }

        /// <summary>
        /// Uses the category label when WeightCategory is 1..3 and otherwise the exact weight with
        /// two decimals: category 0 with Weight 3.456 gives "3.46kg".
        /// </summary>
        public string GetWeightString()
        {
            if (WeightCategory > 0 && WeightCategory <= NUM_OF_WEIGHT_CHOICES)
            {
                return GetWeightString(WeightCategory);
            }
            return Weight.ToString("F2", new CultureInfo("en-US")) + "kg";
        }
        public static string GetWeightString(int cat)
        {
            switch (cat)
            {
                case 1:
                    return "< 5kg";
                case 2:
                    return "5kg-20kg";
                case 3:
                    return "21kg - 50kg";
                default:
                    return "";
            }
        }

        public string GetSmallSizeImageName()
        {
            return GetSmallSizeImageName(SizeCategory);
        }
        public string GetMiniSizeImageName()
        {
            return GetMiniSizeImageName(SizeCategory);
        }

        /// <summary>
        /// Sizes 1..3 map to the scooter, tuctuc and van images in the 50h variant. The 30h and 80h
        /// methods follow the same mapping, and any other size gives "".
        /// </summary>
        public static string GetSmallSizeImageName(int size)
        {
            switch (size)
            {
                case 1:
                    return "deliveryscooter50h.png";
                case 2:
                    return "deliverytuctuc50h.png";
                case 3:
                    return "deliveryvan50h.png";
                default:
                    return "";
            }
        }
        public static string GetMiniSizeImageName(int size)
        {
            switch (size)
            {
                case 1:
                    return "deliveryscooter30h.png";
                case 2:
                    return "deliverytuctuc30h.png";
                case 3:
                    return "deliveryvan30h.png";
                default:
                    return "";
            }
        }
        public string GetImageName()
        {
            return GetImageName(SizeCategory);
        }
        public static string GetImageName(int size)
        {
            switch (size)
            {
                case 1:
                    return "deliveryscooter80h.png";
                case 2:
                    return "deliverytuctuc80h.png";
                case 3:
                    return "deliveryvan80h.png";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Also supplies the display text of DeliveryAutoType; unknown sizes give an empty string.
        /// </summary>
        public static string GetSizeName(int size)
        {
            switch (size)
            {
                case 1:
                    return Translation.GetText(Trx.General_Scooter);
                case 2:
                    return Translation.GetText(Trx.General_TucTuc);
                case 3:
                    return Translation.GetText(Trx.General_Van);
                default:
                    return "";
            }
        }
        public static void ResetActiveOrder()
        {
            ActiveOrderEntry = new DeliveryOrder();
        }

        /// <summary>
        /// Unlike submission, this sends no distance or size category; Distance is read back in
        /// ParsePriceResponse.
        /// </summary>
        public override async Task<JsonObj> RequestPrice(string additionalParams = "")
        {
            JsonObj response = await base.RequestPrice(additionalParams + FromLoc.GetUrlParams("From") 
                + "&weight=" + Weight.ToString("F3", new CultureInfo("en-US"))  
                + "&WeightCat=" + WeightCategory
                + "&Desc=" + APICall.UrlEncode(Description)
                );

            return response;
        }
        public override void ParsePriceResponse(JsonObj json)
        {
            base.ParsePriceResponse(json);
            Distance = json.getDouble("distance", 0);
        }

        /// <summary>
        /// Stores the size-dependent price in Price before returning it, and ModifySizeCategory
        /// relies on that side effect to refresh Price.
        /// </summary>
        public override double GetPrice()
        {
            
            Price = GetPrice(SizeCategory);
            return Price;
        }
        public override PricingElement GetPriceElement()
        {
            return GetPriceElement(SizeCategory);
        }
        public override bool PaymentRequired()
        {
            return PaymentRequired(SizeCategory);
        }

        /// <summary>
        /// Builds one DeliveryAutoType for each size 1..NUM_OF_SIZE_CHOICES, the same list the
        /// picker creates.
        /// </summary>
        public static List<DeliveryAutoType> GetSizeList()
        {

            List<DeliveryAutoType> list = new List<DeliveryAutoType>();
            for (int id = 1; id <= NUM_OF_SIZE_CHOICES; id++)
            {
                list.Add(new DeliveryAutoType(id));
            }
            return list;
        }

        /// <summary>
        /// Linear search that returns the first entry with a matching Size, or null when none
        /// matches.
        /// </summary>
        public static DeliveryAutoType GetAutoType(List<DeliveryAutoType> AutoTypeList, int size)
        {
            foreach (DeliveryAutoType at in AutoTypeList)
            {
                if (at.Size == size)
                {
                    return at;
                }
            }
            return null;
        }

        /// <summary>
        /// Dereferences FromLoc, so it must be set before this is called.
        /// </summary>
        public override bool PaymentLocationIsPickupLocation()
        {
            return FromLoc.SameLocation(PaymentLocation, true);

        }
        public static void StartRequest()
        {
            // A null current order starts fresh. A submitted order (Id > 0) restarts if it was
            // being modified and resumes at CurrentRequestStep if it was edited since submission.
            // It opens the Orange Money payment if that is the method and a balance is still due,
            // and otherwise restarts. An unsubmitted order resumes only if it was modified.
            DeliveryOrder o = GenericOrder.ModifyingOrder ? ActiveModifyOrderEntry : ActiveOrderEntry;
            if (o == null)
            {
                Logger.Log(LogLevel.Debug, "StartDeliveryRequest: active order is null, starting new");
                StartNewRequest(); return;
            }
            if (o.Id > 0)//we have submitted an order before                
            {
                if (GenericOrder.ModifyingOrder)
                {
                    Logger.Log(LogLevel.Debug, "StartDeliveryRequest: was Modifying order, starting new");
                    StartNewRequest();//lets start new
                }
                else if (o.OrderModified())//if we modified anything on the  last order, lets continue from the last one
                {
                    Logger.Log(LogLevel.Debug, "StartDeliveryRequest: was modified since last submission, goto last known page");
                    MainLink.GotoPage(o.CurrentRequestStep, null, null);
                }
                else if (o.paymentMethod?.paymentType == PaymentType.OrangeMoney && o.BalanceDue > 0)//if we havent pay orange yet, we still continue
                {
                    Logger.Log(LogLevel.Debug, $"StartDeliveryRequest: Needs to pay for Orange");
                    BaseApp.GotoPage(new RequestDeliveryConfirmPage((new OrangeMoneyPage(o))));
                }
                else//last order was submitted. Lets just go to the new item
                {
                    Logger.Log(LogLevel.Debug, "StartDeliveryRequest: Last order was submitted, so just go to new order");
                    StartNewRequest();
                }
            }
            else //havent submitted anything yet. If not modified, lets start new
            {
                if (o.OrderModified())//if we modified anything on the  last order, lets continue from the last one
                {
                    Logger.Log(LogLevel.Debug, "StartDeliveryRequest: Order not yet submitted, goto last known page");
                    MainLink.GotoPage(o.CurrentRequestStep, null, null);
                }
                else//didnt modify anything. Lets start new
                {
                    Logger.Log(LogLevel.Debug, "StartDeliveryRequest: Order not yet submitted and not modified, start new order");
                    StartNewRequest();
                }
            }
        }

        /// <summary>
        /// ModifyingOrder is cleared first so a later StartRequest reads ActiveOrderEntry; the
        /// reference-order reset runs on the new order after the pickup location page is opened.
        /// </summary>
        public static void StartNewRequest()
        {
            GenericOrder.ModifyingOrder = false;
            ActiveOrderEntry = new DeliveryOrder();
            MainLink.GotoPage("RequestDeliveryPickupLocPage");
            ActiveOrderEntry.ResetRefereneOrder();

        }

        /// <summary>
        /// Also passes through the FromLoc setter, so a real change clears PriceRequested as well
        /// as setting Modified.
        /// </summary>
        public void ModifyFromLoc(Location loc)
        {
            if (FromLoc != loc)
            {
                FromLoc = loc;
                Modified = true;
            }
        }
        public void ModifyDescription(string desc)
        {
            if (Description != desc)
            {
                Description = desc;
                Modified = true;
            }
        }
        /// <summary>
        /// A size change also recomputes Price through GetPrice, because the price depends on the
        /// size category.
        /// </summary>
        public void ModifySizeCategory(int size)
        {
            if (SizeCategory != size)
            {
                SizeCategory = size;
                Modified = true;
                GetPrice();
            }
        }

        /// <summary>
        /// newOrder must be a DeliveryOrder, otherwise the casts throw InvalidCastException.
        /// </summary>
        public override void CopyValuesTo(GenericOrder newOrder)
        {
            base.CopyValuesTo(newOrder);
            ((DeliveryOrder)newOrder).FromLoc = FromLoc;
            ((DeliveryOrder)newOrder).Description = Description;
            ((DeliveryOrder)newOrder).Weight = Weight;
            ((DeliveryOrder)newOrder).WeightCategory = WeightCategory;
            ((DeliveryOrder)newOrder).SizeCategory = SizeCategory;
            ((DeliveryOrder)newOrder).Distance = Distance;
        }

        /// <summary>
        /// Returns true at the first difference found and logs which field differs. Doubles are
        /// compared with a 0.0001 tolerance, so 2.00005 and 2.0 count as equal. With
        /// CheckModifiedOnly the Distance check is skipped.
        /// </summary>
        public override bool OrderIsDifferent(GenericOrder order, bool CheckModifiedOnly = false)
        {
            if (base.OrderIsDifferent(order, CheckModifiedOnly))
                return true;
            DeliveryOrder d = order as DeliveryOrder;
            if (d == null)
            {
                Logger.Log(LogLevel.Debug, "- Its not a Delivery Order");
                return true;
            }
            // Compares the locations with !=, not SameLocation or their ids.
            if (d.FromLoc != FromLoc)
            {
                Logger.Log(LogLevel.Debug, "- From Loc is Different");
                return true;
            }
            if (d.Description != Description)
            {
                Logger.Log(LogLevel.Debug, "- Desc is Different");
                return true;
            }
            if (Math.Abs(d.Weight - Weight) > 0.0001)
            {
                Logger.Log(LogLevel.Debug, "- Weight is Different");
                return true;
            }
            if (d.WeightCategory != WeightCategory)
            {
                Logger.Log(LogLevel.Debug, "- Weight Cat is Different");
                return true;
            }
            if (d.SizeCategory != SizeCategory)
            {
                Logger.Log(LogLevel.Debug, "- Size is Different");
                return true;
            }
            if (!CheckModifiedOnly && Math.Abs(d.Distance - Distance) > 0.0001)
            {
                Logger.Log(LogLevel.Debug, "- Distance is Different");
                return true;
            }
            return false;
        }

    }
}
