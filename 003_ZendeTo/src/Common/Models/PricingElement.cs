/*
 * Models for order pricing, order notes, status labels and filters, order-type picking, several
 * order kinds, payment methods and top-up products. Pricing arrives as JSON and becomes a price
 * plus typed sub-prices, which are rendered as "base + extra" text. Each order subclass reads its
 * extra fields in UpdateOrder and appends them as URL parameters before handing submission to its
 * base class. ImageOrder uploads an attached image only after the base submit succeeds. Static
 * ActiveOrderEntry fields hold the order being entered until ResetActiveOrder replaces it, and
 * Product and Provider round-trip through InitFromJson and ToJson using the same keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZendeTo
{
    /// <summary>
    /// A price read from JSON or built directly, plus an optional breakdown. When the breakdown is
    /// present, ToString shows it in place of the single Price.
    /// </summary>
    public class PricingElement : UpdateTrackObject
    {
        public int Param1 = 0;
        public double Price = 0.0;
        public List<SubPriceElement> SubPrices = new List<SubPriceElement>();
        public PricingElement() { }

        /// <summary>
        /// Reads "param1" and "price" through the UpdateTrackObject helpers and then the "sub"
        /// array. Missing numeric keys fall back to 0.
        /// </summary>
        public PricingElement(JsonObj json)
        {
            UpdateInt(ref Param1, json.getInt("param1", 0));
            UpdateDouble(ref Price, json.getDouble("price", 0.0));
            ParseSubPricing(json.getArray("sub"));
        }

        /// <summary>
        /// Appends to SubPrices without clearing it, so a second call adds the same entries again.
        /// Each item in the list must be a JsonObj, or the foreach cast fails.
        /// </summary>
        public void ParseSubPricing(ArrayList list)
        {
            foreach(JsonObj j in list)
            {
                SubPrices.Add(new SubPriceElement(j));
            }
        }

        /// <summary>
        /// A null list keeps the empty list created by the field initializer, so SubPrices is never
        /// null after this constructor.
        /// </summary>
        public PricingElement(int param1, double price, List<SubPriceElement> list)
        {
            Param1 = param1;
            Price = price;
            if (list != null)
                SubPrices = list;
        }

        /// <summary>
        /// A BasePrice entry replaces everything built so far, and every other entry is appended
        /// with " + ". For example, [Fee 2, BasePrice 10, Tax 1] loses the Fee and renders as the
        /// base text, then " + ", then the tax text. With no BasePrice entry the result starts with
        /// " + ".
        /// </summary>
        public override string ToString()
        {
            if(SubPrices.Count > 0)
            {
                string txt = "";
                foreach(SubPriceElement e in SubPrices)
                {
                    if(e.Type == SubPriceElementType.BasePrice)
                    {
                        txt = e.ToString();
                    }
                    else
                        txt += " + " + e.ToString();
                }

                return txt;
            }

            // An empty breakdown falls back to the plain formatted Price.
            return Price.FormatAmount();
        }
    }

    /// <summary>
    /// One part of a price breakdown. Display, when set, overrides the generated label.
    /// </summary>
    public class SubPriceElement
    {
        public double Price;
        public SubPriceElementType Type;
        string Description = "";
        string Display = "";

        /// <summary>
        /// Reads "amount", "type", "desc" and "display". A missing "type" becomes the enum value
        /// cast from 1.
        /// </summary>
        public SubPriceElement(JsonObj j)
        {
            Price = j.getDouble("amount", 0.0);
            Type = (SubPriceElementType)j.getInt("type", 1);
            Description = j.getString("desc", "");
            Display = j.getString("display", "");
        }

        /// <summary>
        /// Display stays empty here, so ToString always builds the "amount label" form for elements
        /// made this way.
        /// </summary>
        public SubPriceElement(SubPriceElementType type, double price, string description)
        {
            Type = type;
            Price = price;
            Description = description;
        }
        /// <summary>
        /// The type only picks a suffix word, and BasePrice gets none. The result is the formatted
        /// amount followed by a space, even when the suffix is empty. A non-empty Display is
        /// returned instead and ignores Price and Type.
        /// </summary>
        public override string ToString()
        {
            string t = "";
            switch (Type)
            {
                case SubPriceElementType.Delivery: t = Translation.GetText(Trx.Menu_Delivery); break;
                case SubPriceElementType.Fee: t = "Fee"; break;
                case SubPriceElementType.Tax: t = "Tax"; break;
                case SubPriceElementType.Original: t = "Original Price"; break;
                case SubPriceElementType.BasePrice: break;
            }

            if(Display.Length > 0)
                return Display;

            return Price.FormatAmount() + " " + t;
        }
    }

    /// <summary>
    /// A timestamped record attached to an order, held either as text (StringData) or bytes
    /// (ByteData), with OrderDataType telling which.
    /// </summary>
    public class OrderData
    {
        public long Id;
        public DataType OrderDataType;
        public string StringData;
        public byte[] ByteData;
        public DateTime DataTime;

        public OrderData(long id, DataType dataType, DateTime time)
        {
            Id = id;
            OrderDataType = dataType;
            DataTime = time;
        }

        /// <summary>
        /// True only for the six text note types. Every other type, including types added later,
        /// counts as non-text.
        /// </summary>
        public bool IsString()
        {
            switch (OrderDataType)
            {
                case DataType.TxtAdminNotes:
                case DataType.TxtCustomerNotes:
                case DataType.TxtDeliveryNotes:
                case DataType.TxtDescription:
                case DataType.TxtDriverNotes:
                case DataType.TxtPickupNotes:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Produces two lines: the short date and time, then a header naming who wrote the note,
        /// followed directly by StringData with no space after the colon. Types outside the six
        /// note types get an empty header, so only the date line and the raw text remain.
        /// </summary>
        public string GetFormattedNote()
        {
            string header = "";
            switch (OrderDataType)
            {
                case DataType.TxtAdminNotes:
                    header = "QuaroTro:";
                    break;
                case DataType.TxtCustomerNotes:
                    header = Translation.GetText(Trx.General_Customer) + ":";
                    break;
                case DataType.TxtDeliveryNotes:
                    header = Translation.GetText(Trx.General_Driver) + " @ " + Translation.GetText(Trx.Menu_Delivery) + ":";
                    break;
                case DataType.TxtDescription:
                    header = "Desc:";
                    break;
                case DataType.TxtDriverNotes:
                    header = Translation.GetText(Trx.General_Driver) + ":";
                    break;
                case DataType.TxtPickupNotes:
                    header = Translation.GetText(Trx.General_Driver) + " @ " + Translation.GetText(Trx.General_Pickup) + ":";
                    break;
            }
            return DataTime.ToShortDateString() + " " + DataTime.ToShortTimeString() + "\n" + header + StringData;
        }
    }

    /// <summary>
    /// Pairs an order status with the audience of a list, so that the same status can be labelled
    /// differently per audience, for example in a picker that calls ToString.
    /// </summary>
    public class OrderStatusString
    {
        public OrderStatus Status;
        public OrderListType ListType = OrderListType.Admin;

        public OrderStatusString(OrderStatus status)
        {
            Status = status;
        }

        public OrderStatusString(OrderStatus status, OrderListType listType)
        {
            Status = status;
            ListType = listType;
        }

        public override string ToString()
        {
            return ToString(Status, ListType);
        }

        /// <summary>
        /// Maps each status to its translated label. Blank stands for the "All" filter entry. Any
        /// status without a case falls back to the Processing label rather than returning empty
        /// text.
        /// </summary>
        static public string ToString(OrderStatus Status)
        {
            switch (Status)
            {
                case OrderStatus.BeingPrepared: return Translation.GetText(Trx.OrderStatus_BeingPrepared);
                case OrderStatus.Blank: return Translation.GetText(Trx.General_All);
                case OrderStatus.Delivered: return Translation.GetText(Trx.OrderStatus_Delivered);
                case OrderStatus.DriverDelivered: return Translation.GetText(Trx.OrderStatus_DriverDelivered);
                case OrderStatus.OrderBeingDelivered: return Translation.GetText(Trx.OrderStatus_OrderBeingDelivered);
                case OrderStatus.OrderPickedUp: return Translation.GetText(Trx.OrderStatus_OrderPickedUp);
                case OrderStatus.Processing: return Translation.GetText(Trx.OrderStatus_Processing);
                case OrderStatus.ReadyForDelivery: return Translation.GetText(Trx.OrderStatus_ReadyForDelivery);
                case OrderStatus.DrivingToPickup: return Translation.GetText(Trx.OrderStatus_DrivingToPickup);
                case OrderStatus.Accepted: return Translation.GetText(Trx.General_Accepted);
                case OrderStatus.Cancelled: return Translation.GetText(Trx.General_Cancelled);
                case OrderStatus.Created: return Translation.GetText(Trx.OrderStatus_Created);
                case OrderStatus.WaitingForPayment: return Translation.GetText(Trx.OrderStatus_WaitingForPayment);
            }
            return Translation.GetText(Trx.OrderStatus_Processing);
        }

        /// <summary>
        /// Audience-aware wrapper: customers see OrderPickedUp under the ReadyForDelivery label,
        /// while admins and drivers see the OrderPickedUp label. Every other status goes through
        /// the single-argument overload.
        /// </summary>
        static public string ToString(OrderStatus Status, OrderListType type)
        {
            switch (Status)
            {
                case OrderStatus.Blank:
                    return Translation.GetText(Trx.General_All);
                case OrderStatus.OrderPickedUp:
                    if (type == OrderListType.Customer)
                        return Translation.GetText(Trx.OrderStatus_ReadyForDelivery);
                    else
                        return Translation.GetText(Trx.OrderStatus_OrderPickedUp);
                default:
                    return ToString(Status);
            }
        }

        /// <summary>
        /// Builds the status filter entries for one audience, always starting with Blank (the "All"
        /// entry). The customer list leaves out BeingPrepared and ReadyForDelivery and puts
        /// DrivingToPickup earlier. An audience with no case gets an empty list. New instances are
        /// created on each call.
        /// </summary>
        static public List<OrderStatusString> GetFilterOptions(OrderListType listType)
        {
            List<OrderStatusString> list = new List<OrderStatusString>();
            switch (listType)
            {
                case OrderListType.Admin:
                    list.Add(new OrderStatusString(OrderStatus.Blank, listType));
                    list.Add(new OrderStatusString(OrderStatus.Processing, listType));
                    list.Add(new OrderStatusString(OrderStatus.BeingPrepared, listType));
                    list.Add(new OrderStatusString(OrderStatus.ReadyForDelivery, listType));
                    list.Add(new OrderStatusString(OrderStatus.OrderPickedUp, listType));
                    list.Add(new OrderStatusString(OrderStatus.OrderBeingDelivered, listType));
                    list.Add(new OrderStatusString(OrderStatus.DriverDelivered, listType));
                    list.Add(new OrderStatusString(OrderStatus.Delivered, listType));
                    list.Add(new OrderStatusString(OrderStatus.DrivingToPickup, listType));
                    list.Add(new OrderStatusString(OrderStatus.Accepted, listType));
                    list.Add(new OrderStatusString(OrderStatus.Cancelled, listType));
                    list.Add(new OrderStatusString(OrderStatus.WaitingForPayment, listType));
                    break;

                case OrderListType.Customer:
                    list.Add(new OrderStatusString(OrderStatus.Blank, listType));
                    list.Add(new OrderStatusString(OrderStatus.Processing, listType));
                    list.Add(new OrderStatusString(OrderStatus.DrivingToPickup, listType));
                    list.Add(new OrderStatusString(OrderStatus.OrderPickedUp, listType));
                    list.Add(new OrderStatusString(OrderStatus.OrderBeingDelivered, listType));
                    list.Add(new OrderStatusString(OrderStatus.DriverDelivered, listType));
                    list.Add(new OrderStatusString(OrderStatus.Delivered, listType));
                    list.Add(new OrderStatusString(OrderStatus.Accepted, listType));
                    list.Add(new OrderStatusString(OrderStatus.Cancelled, listType));
                    list.Add(new OrderStatusString(OrderStatus.WaitingForPayment, listType));
                    break;

                case OrderListType.Driver:
                    list.Add(new OrderStatusString(OrderStatus.Blank, listType));
                    list.Add(new OrderStatusString(OrderStatus.Processing, listType));
                    list.Add(new OrderStatusString(OrderStatus.BeingPrepared, listType));
                    list.Add(new OrderStatusString(OrderStatus.ReadyForDelivery, listType));
                    list.Add(new OrderStatusString(OrderStatus.DrivingToPickup, listType));
                    list.Add(new OrderStatusString(OrderStatus.OrderPickedUp, listType));
                    list.Add(new OrderStatusString(OrderStatus.OrderBeingDelivered, listType));
                    list.Add(new OrderStatusString(OrderStatus.DriverDelivered, listType));
                    list.Add(new OrderStatusString(OrderStatus.Delivered, listType));
                    list.Add(new OrderStatusString(OrderStatus.Accepted, listType));
                    list.Add(new OrderStatusString(OrderStatus.Cancelled, listType));
                    list.Add(new OrderStatusString(OrderStatus.WaitingForPayment, listType));
                    break;
            }
            return list;
        }

        /// <summary>
        /// Returns the first entry in the list whose status matches, or null if none does. The
        /// match is by status only, so the audience of the entry is ignored, and the caller gets
        /// back the actual instance held in the list.
        /// </summary>
        static public OrderStatusString GetObject(List<OrderStatusString> list, OrderStatus status)
        {
            foreach(OrderStatusString s in list)
            {
                if (s.Status == status)
                    return s;
            }
            return null;
        }
    }

    /// <summary>
    /// A picker preloaded with one item per order type, Blank first. Items show
    /// GenericOrder.OrderTypeLabel through OrderTypePickerItem.ToString.
    /// </summary>
    public class OrderTypePicker : Xamarin.Forms.Picker
    {
        List<OrderTypePickerItem> OTs = new List<OrderTypePickerItem> ();
        public OrderTypePicker()
        {
            OTs.Add(new OrderTypePickerItem(OrderType.Blank));
            OTs.Add(new OrderTypePickerItem(OrderType.Delivery));
            OTs.Add(new OrderTypePickerItem(OrderType.Pharmacy));
            OTs.Add(new OrderTypePickerItem(OrderType.Septic));
            OTs.Add(new OrderTypePickerItem(OrderType.Shopping));
            OTs.Add(new OrderTypePickerItem(OrderType.Taxi));
            OTs.Add(new OrderTypePickerItem(OrderType.Tow));

            // The picker binds to this same list instance, so SetSelectedItem can select entries
            // by reference.
            ItemsSource = OTs;
        }

        /// <summary>
        /// Scans every item and selects the one whose type matches; if several matched, the last
        /// would win. When nothing matches, the current selection stays as it was.
        /// </summary>
        public void SetSelectedItem(OrderType type)
        {
            foreach(OrderTypePickerItem t in OTs)
            {
                if (t.orderType == type)
                    SelectedItem = t;
            }
        }
    }

    /// <summary>
    /// A wrapper that lets the picker display an order type through its ToString override.
    /// </summary>
    public class OrderTypePickerItem
    {
        public OrderType orderType;
        public OrderTypePickerItem(OrderType type)
        {
            orderType = type;
        }

        public override string ToString()
        {
            return GenericOrder.OrderTypeLabel(orderType);
        }
    }

    /// <summary>
    /// An order that may carry one image to upload (ImageStream) and keeps the ids of images
    /// already stored for it.
    /// </summary>
    public class ImageOrder : GenericOrder
    {
        public byte[] ImageStream = null;
        public List<long> ImageIds = new List<long>();
        public long ImageStreamId = 0;

        public ImageOrder() : base() { }

        /// <summary>
        /// The base submit runs first, and the image is uploaded only if that returns true, since
        /// the upload needs the Id it sets. The upload runs in a background task that is not
        /// awaited, so this returns true before the upload finishes. A failed upload does not
        /// change the result.
        /// </summary>
        public async override Task<bool> SubmitOrderAsync(string additionalParams = "")
        {
            if (await base.SubmitOrderAsync(additionalParams) == true)
            {
                if (ImageStream != null)
                {

                    Task.Run(async () =>
                    {
                        Dictionary<string, string> kv = new Dictionary<string, string>();
                        kv.Add("type", "2");
                        kv.Add("item", "Order");
                        kv.Add("itemId", Id.ToString());
                        JsonObj obj = await APICall.UploadFileAsync(kv, ImageStream);
                        // Only a positive id counts as a successful upload. Both the id list and
                        // ImageStreamId are then updated on the main thread, because this runs on
                        // a background task.
                        long imageId = obj.getLong("ImageId");
                        if (imageId > 0)
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                ImageIds.Add(imageId);
                                ImageStreamId = imageId;
                            });
                        }
                        return;
                    }).DoNotAwait();

                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same order as SubmitOrderAsync: the base modification must succeed before the image is
        /// sent. This path calls APICall.UploadFile, records no returned id, and returns true
        /// whatever the upload does.
        /// </summary>
        public async override Task<bool> SubmitOrderModification(string additionalParams = "")
        {
            if (await base.SubmitOrderModification(additionalParams) == true)
            {
                if (ImageStream != null)
                {
                    Dictionary<string, string> kv = new Dictionary<string, string>();
                    kv.Add("type", "2");
                    kv.Add("item", "Order");
                    kv.Add("itemId", Id.ToString());
                    APICall.UploadFile(kv, ImageStream);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces ImageIds with the server's "images" array after the base fields are updated.
        /// Nothing here touches ImageStream.
        /// </summary>
        public override void UpdateOrder(JsonObj order)
        {
            base.UpdateOrder(order);
            ImageIds = order.getLongArray("images");
        }

        /// <summary>
        /// Compares array references, not contents: passing the array already held does not set
        /// Modified, but a new array with the same bytes does. Passing null clears the pending
        /// image and marks the order modified when one was set.
        /// </summary>
        public void ModifyImageStream(byte[] imgStrm)
        {
            if (imgStrm != ImageStream)
            {
                ImageStream = imgStrm;
                Modified = true;
            }
        }

        /// <summary>
        /// newOrder must be an ImageOrder or a subclass, or the casts throw InvalidCastException.
        /// The image byte array is shared by reference between both orders, while ImageIds is
        /// copied into a new list so the two id lists can change independently.
        /// </summary>
        public override void CopyValuesTo(GenericOrder newOrder)
        {
            base.CopyValuesTo(newOrder);
            ((ImageOrder)newOrder).ImageStream = ImageStream;
            ((ImageOrder)newOrder).ImageStreamId = ImageStreamId;
            ((ImageOrder)newOrder).ImageIds = new List<long>();
            foreach (long k in ImageIds)
                ((ImageOrder)newOrder).ImageIds.Add(k);
        }

        /// <summary>
        /// Only the base comparison decides the result, so a difference in image fields alone
        /// reports false.
        /// </summary>
        public override bool OrderIsDifferent(GenericOrder order, bool CheckModifiedOnly = false)
        {
            if (base.OrderIsDifferent(order, CheckModifiedOnly))
                return true;

            ImageOrder orig = order as ImageOrder;
            return false;
        }
    }

    /// <summary>
    /// A septic service order. Its only extra field sent to the server is TruckSize, carried as
    /// "val1".
    /// </summary>
    public class SepticOrder : GenericOrder
    {
        /// <summary>
        /// Truck sizes run from 1 to this value. GetSizeList, GetSizePicture and GetSizeLabel all
        /// depend on that range.
        /// </summary>
        public const int NUM_OF_SIZE_CHOICES = 2;
        /// <summary>
        /// The order currently being entered, shared app-wide. ResetActiveOrder swaps in a fresh
        /// instance, so code holding the old reference keeps the old order.
        /// </summary>
        public static SepticOrder ActiveOrderEntry = new SepticOrder();
        public static SepticOrder ActiveModifyOrderEntry = null;
        public double WellSize = 0;
        public int TruckSize = 0;

        public SepticOrder() : base()
        {
            type = OrderType.Septic;
        }

        public override string TypeLabel()
        {
            return Translation.GetText(Trx.Order_SepticRequest);
        }

        /// <summary>
        /// Reads TruckSize back from "val1", defaulting to 0. Zero has no picture or label.
        /// </summary>
        public override void UpdateOrder(JsonObj order)
        {
            base.UpdateOrder(order);
            TruckSize = order.getInt("val1", 0);
        }

        /// <summary>
        /// Adds "&amp;val1=" with the truck size to the caller's parameters before the base submit.
        /// For example, with TruckSize 2 and no extra parameters the base receives "&amp;val1=2".
        /// </summary>
        public async override Task<bool> SubmitOrderAsync(string additionalParams = "")
        {
            return await base.SubmitOrderAsync(additionalParams + "&val1=" + TruckSize);
        }

        public async override Task<bool> SubmitOrderModification(string additionalParams = "")
        {
            return await base.SubmitOrderModification(additionalParams + "&val1=" + TruckSize);
        }

        static public void ResetActiveOrder()
        {
            ActiveOrderEntry = new SepticOrder();
        }

        /// <summary>
        /// Appends the cubic-metre unit to WellSize using the default double-to-string formatting.
        /// </summary>
        public string GetWellsizeString()
        {
            return WellSize + " m³";
        }

        public string GetSizePicture()
        {
            return GetSizePicture(TruckSize);
        }

        /// <summary>
        /// Size 1 and size 2 each map to a bundled image name. Any other size, including 0, returns
        /// an empty string.
        /// </summary>
        public static string GetSizePicture(int size)
        {
            switch (size)
            {
                case 1: return "smallseptictrim100.png";
                case 2: return "largeseptictrim72h.png";
            }
            return "";
        }

        public string GetSizeLabel()
        {
            return GetSizeLabel(TruckSize);
        }

        /// <summary>
        /// Translated small or large label for sizes 1 and 2. Any other size gives an empty string.
        /// </summary>
        public static string GetSizeLabel(int size)
        {
            switch (size)
            {
                case 1: return Translation.GetText(Trx.General_Small);
                case 2: return Translation.GetText(Trx.General_Large);
            }
            return "";
        }

        /// <summary>
        /// One entry per valid size, in ascending order, for use as picker items.
        /// </summary>
        static public List<SepticAutoType> GetSizeList()
        {
            List<SepticAutoType> list = new List<SepticAutoType>();
            for (int i = 1; i <= NUM_OF_SIZE_CHOICES; i++)
            {
                list.Add(new SepticAutoType(i));
            }

            return list;
        }

        /// <summary>
        /// Returns the first entry with the given size, or null when the size is outside the list.
        /// That happens for the default TruckSize of 0.
        /// </summary>
        static public SepticAutoType GetAutoType(List<SepticAutoType> AutoTypeList, int size)
        {
            foreach (SepticAutoType type in AutoTypeList)
            {
                if (type.Size == size)
                    return type;
            }
            return null;
        }
    }

    /// <summary>
    /// A picker item for a septic truck size that shows the size label as its text.
    /// </summary>
    public class SepticAutoType
    {
        public int Size;

        public SepticAutoType(int size)
        {
            Size = size;
        }

        public static string ToString(int size)
        {
            return SepticOrder.GetSizeLabel(size);
        }

        public override string ToString()
        {
            return ToString(Size);
        }
    }

    /// <summary>
    /// A tow order: an image order that also carries a pickup location and a free-text description.
    /// </summary>
    public class TowOrder : ImageOrder
    {
        public static TowOrder ActiveOrderEntry = new TowOrder();
        public static TowOrder ActiveModifyOrderEntry = null;
        public Location FromLoc = null;
        public string Description = "";
        public TowOrder() : base()
        {
            type = OrderType.Tow;
        }

        public override string TypeLabel()
        {
            return Translation.GetText(Trx.Tow_TowRequest);
        }

        /// <summary>
        /// Tries the cached location with id "FromLocId" first. If that gives null, it builds a
        /// Location from the "From"-prefixed fields of the same JSON. Description comes from
        /// "Desc".
        /// </summary>
        public override void UpdateOrder(JsonObj order)
        {
            base.UpdateOrder(order);

            FromLoc = Location.GetLocation(order.getInt("FromLocId", 0));
            if (FromLoc == null)
                FromLoc = new Location(order, "From", " ");
            Description = order.getString("Desc", "");
        }

        /// <summary>
        /// FromLoc must be set before submitting, since it is dereferenced here. The description is
        /// URL-encoded so that characters such as "&amp;" cannot split the parameter string.
        /// </summary>
        public async override Task<bool> SubmitOrderAsync(string additionalParams = "")
        {
            return await base.SubmitOrderAsync(additionalParams + FromLoc.GetUrlParams("From") + "&Desc=" + APICall.UrlEncode(Description));
        }

        public async override Task<bool> SubmitOrderModification(string additionalParams = "")
        {
            return await base.SubmitOrderModification(additionalParams + FromLoc.GetUrlParams("From") + "&Desc=" + APICall.UrlEncode(Description));
        }

        /// <summary>
        /// A description needs at least three characters to count as valid. For example, "car"
        /// passes and "ok" fails.
        /// </summary>
        internal bool ValidDescription()
        {
            return Description.Length > 2;
        }

        public static void ResetActiveOrder()
        {
            ActiveOrderEntry = new TowOrder();
        }
    }

    /// <summary>
    /// A selectable payment option: a payment type, plus the card when the type is a stored card.
    /// Name holds its display text.
    /// </summary>
    public class PaymentMethod : VFListViewItem
    {
        /// <summary>
        /// A lazily built shared list of the Orange Money and Cash options. GetQuaroTroMethods
        /// fills it once and returns the same instances afterwards.
        /// </summary>
        public static ArrayList QuaroTroMethods = null;
        public const int nQuaroTroMethods = 2;
        public PaymentType paymentType;
        public CreditCard creditCard;
        public string Name { get; set; }

        /// <summary>
        /// Name is computed at once, so a stored-card type needs a non-null card here or MakeName
        /// throws. Only the available-credit option listens for "BalanceUpdated" messages from
        /// APICall. On each message it rebuilds Name and raises a property change on the main
        /// thread, so the shown balance stays current.
        /// </summary>
        public PaymentMethod(PaymentType pt, CreditCard cc = null)
        {
            paymentType = pt;
            creditCard = cc;
            Name = MakeName();

            SelectedColor = Xamarin.Forms.Color.Transparent;

            if (pt == PaymentType.AvailableCredit)
            {
                Xamarin.Forms.MessagingCenter.Subscribe<APICall>(this, "BalanceUpdated", (APICall obj) =>
                   {
                       Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                       {
                           Name = MakeName();
                           OnPropertyChanged("Name");
                       });
                   });
            }

            // Reads SelectedColor right after it is set, as the log text itself states.
            Logger.Log(LogLevel.Info, "Just to bypas bug. " + SelectedColor.ToString());
        }

        /// <summary>
        /// Rebuilds Name on every call, so list text reflects the current balance or card even
        /// without a balance message.
        /// </summary>
        public override string ToString()
        {
            Name = MakeName(); //I want it to always update the name in the list
            return Name;
        }

        /// <summary>
        /// Stored cards show the masked card number. Available credit shows the translated label
        /// with the account balance formatted to fixed-point. Cash and Orange Money have their own
        /// labels, and every other type reads as "new credit card".
        /// </summary>
        public string MakeName()
        {
            if (paymentType == PaymentType.CreditCardStored)
                return creditCard.getMaskedNumber();
            if (paymentType == PaymentType.AvailableCredit)
                return Translation.GetText(Trx.Payment_UseAvailableCredit) + " ($" + AccountInfo.balance.ToString("F") + ")";
            if (paymentType == PaymentType.Cash)
                return Translation.GetText(Trx.Payment_Cash);
            if (paymentType == PaymentType.OrangeMoney)
                return Translation.GetText(Trx.Payment_OrangeMoney);

            return Translation.GetText(Trx.Payment_NewCreditCard);
        }

        /// <summary>
        /// A compact version of MakeName for tight layouts: a shorter masked card number and a
        /// shorter credit label, with the same fallback to a "new card" label.
        /// </summary>
        public string ShortName
        {
            get
            {
                if (paymentType == PaymentType.CreditCardStored)
                    return creditCard.getShortMaskedNum();
                if (paymentType == PaymentType.AvailableCredit)
                    return Translation.GetText(Trx.Topup_Credit) + " ($" + AccountInfo.balance.ToString("F") + ")";
                if (paymentType == PaymentType.Cash)
                    return Translation.GetText(Trx.Payment_Cash);
                if (paymentType == PaymentType.OrangeMoney)
                    return Translation.GetText(Trx.Payment_OrangeMoney);
                return Translation.GetText(Trx.Payment_NewCC);
            }
        }

        /// <summary>
        /// Stored cards match only the very same card object. Every other type matches on payment
        /// type alone, so two Cash options count as the same. A null argument is never the same.
        /// </summary>
        public bool IsSame(PaymentMethod pm)
        {
            if (pm == null)
                return false;
            if (paymentType == PaymentType.CreditCardStored)
                return creditCard == pm.creditCard;

            return paymentType == pm.paymentType;
        }

        static public ArrayList GetQuaroTroMethods()
        {
            if (QuaroTroMethods == null)
            {
                QuaroTroMethods = new ArrayList();
                QuaroTroMethods.Add(new PaymentMethod(PaymentType.OrangeMoney));
                QuaroTroMethods.Add(new PaymentMethod(PaymentType.Cash));
            }
            return QuaroTroMethods;
        }

        public string GetPaymentImage()
        {
            return GetPaymentImage(paymentType);
        }

        /// <summary>
        /// Image names exist only for Cash and Orange Money. Other types return an empty string.
        /// </summary>
        public static string GetPaymentImage(PaymentType type)
        {
            switch (type)
            {
                case PaymentType.Cash:
                    return "cashdollar80h.png";
                case PaymentType.OrangeMoney:
                    return "orangemoneywhite80h.png";
            }
            return "";
        }
    }

    public class PaymentCell : Xamarin.Forms.ViewCell
    {
        public PaymentCell()
        {

        }
    }

    /// <summary>
    /// A purchasable product read from or written to JSON. It may have a fixed list of
    /// denominations or a min/max range.
    /// </summary>
    public class Product : VFListViewItem
    {
        public string Name { get; set; }
        public int ProductCode { get; set; }
        public int Type { get; set; }
        public double MinDenomination { get; set; }
        public double MaxDenomination { get; set; }
        public double Cost;
        public Provider Operator;
        public List<double> Denominations = new List<double>();
        public double DestinationValue = 0.0;
        public string DestinationCurrency = null;
        public int Category { get; set; }
        public string Logo;
        public string UPC = null;

        public Product() : base() { }
        public Product(JsonObj json) { InitFromJson(json); }

        /// <summary>
        /// Operator is looked up by "operatorCode" through AccountInfo and may end up null if no
        /// provider matches. Denominations is appended to and not cleared, so calling this twice on
        /// one object duplicates the values.
        /// </summary>
        public override void InitFromJson(JsonObj json)
        {
            ProductCode = json.getInt("productCode", 0);
            Name = json.getString("name", "");
            int operatorCode = json.getInt("operatorCode", 0);
            Operator = AccountInfo.GetProvider(operatorCode);
            Type = json.getInt("type", 0);
            MinDenomination = json.getDouble("denominationMin", 0);
            MaxDenomination = json.getDouble("denominationMax", 0);
            Cost = json.getDouble("cost", 0.0);
            DestinationValue = json.getDouble("destinationValue", 0.0);
            DestinationCurrency = json.getString("destinationCurrency", "");
            Category = json.getInt("category", 0);
            Logo = json.getString("logo", "");
            UPC = json.getString("UPC", "");

            // A string "denomination" is split on commas, and each piece is parsed with the
            // current culture. Pieces that fail to parse, and values of zero or below, are
            // skipped. For example, "5,10,x,0" gives [5, 10].
            if (json.IsString("denomination"))
            {
                string deno = json.getString("denomination", "");
                string[] denos = deno.Split(',');
                foreach (string one in denos)
                {
                    try
                    {
                        double val = Double.Parse(one);
                        if (val > 0)
                            Denominations.Add(val);
                    }
                    catch { }
                }
            }
            else
            {
                // A numeric "denomination" adds one value, but only if it is positive.
                double d = json.getDouble("denomination", 0.0);
                if (d > 0)
                    Denominations.Add(d);
            }
        }

        /// <summary>
        /// Writes the same keys that InitFromJson reads. A null Operator is written as code 0.
        /// </summary>
        public override string ToJson()
        {
            string deno = JsonUtil.DoubleListToJson(Denominations, "");
            // Keeps the helper's output after its first four characters and drops its last
            // character. The rest is written as a quoted string, the form that InitFromJson's
            // string branch splits on commas.
            deno = deno.Substring(4, deno.Length - 5);
            int code = Operator == null ? 0 : Operator.Code;
            return "{" + JsonUtil.JsonIntField("productCode", ProductCode) + ","
                + JsonUtil.JsonStringField("name", Name) + ","
                + JsonUtil.JsonIntField("operatorCode", code) + ","
                + JsonUtil.JsonIntField("type", Type) + ","
                + JsonUtil.JsonDoubleField("denominationMin", MinDenomination) + ","
                + JsonUtil.JsonDoubleField("denominationMax", MaxDenomination) + ","
                + JsonUtil.JsonDoubleField("cost", Cost) + ","
                + JsonUtil.JsonDoubleField("destinationValue", DestinationValue) + ","
                + JsonUtil.JsonStringField("destinationCurrency", DestinationCurrency) + ","
                + JsonUtil.JsonIntField("category", Category) + ","
                + JsonUtil.JsonStringField("logo", Logo) + ","
                + JsonUtil.JsonStringField("UPC", UPC) + ","
                + "\"denomination\":\"" + deno + "\"}";
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A product paired with one chosen amount. Name is rendered as "$amount productname".
    /// </summary>
    public class ProductAmount : VFListViewItem
    {
        public Product product;
        public double Amount;
        public string Name { get; set; }
        public bool _IsSelected = false;

        public ProductAmount(Product prod, double amount)
        {
            product = prod;
            Amount = amount;
            UpdateName();
            Logger.Log(LogLevel.Info, "PA: " + Amount);
        }

        /// <summary>
        /// An amount within 0.01 above a whole number is shown without decimals, and any other
        /// amount as fixed-point. For example, 10.004 becomes "$10" and 7.5 becomes "$7.50".
        /// Because the "#" format prints nothing for zero, an amount of 0 renders as "$ " followed
        /// by the name. The property change is raised so that bound list cells refresh.
        /// </summary>
        private void UpdateName()
        {
            string n = "";
            if (Math.Abs(Math.Floor(Amount) - Amount) < .01)
                n = Amount.ToString("#");
            else
                n = Amount.ToString("F");
            Name = "$" + n + " " + product.ToString();
            OnPropertyChanged("Name");
        }

        /// <summary>
        /// Rebuilds Name on each call so the text always matches the current Amount.
        /// </summary>
        public override string ToString()
        {
            UpdateName();
            return Name;
        }
    }

    /// <summary>
    /// A mobile operator with its country details, read from or written to JSON with the same keys.
    /// </summary>
    public class Provider : VFListViewItem
    {
        public int Code;
        public string Logo;
        public int CountryCode;
        public string CountryName;
        public string CountryFlag;
        public string CountryPrefix;

        private string _Name = "";
        /// <summary>
        /// Every read of Name is written to the log.
        /// </summary>
        public string Name
        {
            get
            {
                Logger.Log(LogLevel.Info, "Getting provide name: " + _Name);
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        public Provider() : base() { }

        public Provider(int code, string name, string logo, int countryCode, string countryName, string countryFlag, string countryPrefix)
        {
            Code = code;
            Name = name;
            Logo = logo;
            CountryCode = countryCode;
            CountryName = countryName;
            CountryFlag = countryFlag;
            CountryPrefix = countryPrefix;
        }

        public Provider(JsonObj json) { InitFromJson(json); }

        /// <summary>
        /// Only "operatorCode" has an explicit default of 0. The other keys use the single-argument
        /// getters, whose result for a missing key depends on JsonObj.
        /// </summary>
        public override void InitFromJson(JsonObj json)
        {
            Code = json.getInt("operatorCode", 0);
            Name = json.getString("name");
            Logo = json.getString("logo");
            CountryCode = json.getInt("countryCode");
            CountryName = json.getString("countryName");
            CountryFlag = json.getString("countryFlag");
            CountryPrefix = json.getString("countryPrefix");
        }

        /// <summary>
        /// Logs the code and name, with an asterisk when the item is selected, each time the list
        /// asks for the text.
        /// </summary>
        public override string ToString()
        {
            Logger.Log(LogLevel.Info, Code + ":" + Name + (IsSelected ? "*" : ""));
            return Name;
        }

        /// <summary>
        /// Uses the same keys as InitFromJson, so a provider written here can be read back by it.
        /// </summary>
        public override string ToJson()
        {
            return "{" + JsonUtil.JsonIntField("operatorCode", Code) + ","
                + JsonUtil.JsonStringField("name", Name) + ","
                + JsonUtil.JsonStringField("logo", Logo) + ","
                + JsonUtil.JsonIntField("countryCode", CountryCode) + ","
                + JsonUtil.JsonStringField("countryName", CountryName) + ","
                + JsonUtil.JsonStringField("countryFlag", CountryFlag) + ","
                + JsonUtil.JsonStringField("countryPrefix", CountryPrefix) + "}";
        }
    }
}
