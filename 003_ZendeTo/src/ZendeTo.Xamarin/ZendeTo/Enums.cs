/*
 * Defines named integer codes for account roles, app kinds, calls, contacts, orders, payments,
 * pages, logging and display options. Every member has an explicit value, so reordering members
 * leaves the numbers unchanged, and any cast to or from int uses exactly these numbers. Enums that
 * start at 1 have no member for 0, which is the value of default(T) and of unassigned fields. All
 * of them are public except QuaroTroTopupStep, which is internal to its assembly.
 */
namespace ZendeTo
{
    public enum APIAuthMethod
    {
        Username = 0,
        Phone = 1,
        SignatureUsername = 2
    }

    /// <summary>
    /// Values run from 1 to 7 rather than as powers of two, so each names one level and cannot be
    /// combined: Admin (1) | Delivery (2) gives 3, which reads back as Pharmacy. Values 2 to 6
    /// equal those of the like-named members of Functions and OrderType.
    /// </summary>
    public enum AccountLevelFlag
    {
        Admin = 1,
        Delivery = 2,
        Pharmacy = 3,
        Taxi = 4,
        Septic = 5,
        Tow = 6,
        CS = 7
    }

    public enum ActionType
    {
        None = 0,
        OrderChat = 1
    }

    public enum AlertType
    {
        GeneralHelp = 1,
        DriverSignup = 2,
        OrderNoDriver = 3
    }

    public enum AppTypes
    {
        Customer = 1,
        Driver = 2,
        GarvelioDialer = 3,
        SeldeMexMobileCompanion = 4,
        QuaroTroAgent = 5,
        BE = 6,
        Biz = 7
    }

    public enum BottomNavigationStyle
    {
        Single = 0,
        BackNext = 1,
        None = 2
    }

    public enum CallDestType
    {
        Driver = 1,
        PickupContact = 2,
        DeliveryContact = 3,
        Customer = 4,
        Taxi = 5,
        CS = 6,
        ChatUser = 7
    }

    public enum CallType
    {
        Taxi_Private = 1,
        Taxi_RideShare = 2,
        Taxi = 3,
        Delivery = 4,
        Call = 5,
        Support = 6
    }

    public enum CallTerminationCause
    {
        Answered = 1,
        UserNotConnected = 2,
        NoCallingAccount = 3,
        Busy = 4,
        DestinationDoesNotExist = 5,
        NoAswer = 6,
        Cancelled = 7,
        Congestion = 8
    }

    public enum CartDisplayType
    {
        Show = 0,
        HideIfNoItems = 1,
        Hide = 2
    }

    /// <summary>
    /// Members run without gaps from 0 to 21, so an unassigned entry type holds Home (0).
    /// </summary>
    public enum ContactPhoneEntryType
    {
        Home = 0,
        Work = 1,
        iPhone = 2,
        Mobile = 3,
        Main = 4,
        HomeFax = 5,
        WorkFax = 6,
        Pager = 7,
        Other = 8,
        Custom = 9,
        Callback = 10,
        Car = 11,
        CompanyMain = 12,
        Isdn = 13,
        Mms = 14,
        OtherFax = 15,
        Radio = 16,
        Telex = 17,
        TtyTdd = 18,
        WorkMobile = 19,
        WorkPager = 20,
        Assistant = 21
    }

    /// <summary>
    /// Default (0) is separate from Start and End, so an unset position names neither side.
    /// </summary>
    public enum CurrencySymbolPosition
    {
        Default = 0,
        Start = 1,
        End = 2,
        PostfixWithSpace = 3
    }

    public enum DataFileType
    {
        Text = 1,
        Image = 2,
        Audio = 3,
        Video = 4
    }

    public enum DataType
    {
        ImagePng = 1,
        ImageJpg = 2,
        TxtDescription = 3,
        TxtPickupNotes = 4,
        TxtDeliveryNotes = 5,
        ImagePickup = 6,
        ImageDelivery = 7,
        TxtAdminNotes = 8,
        TxtCustomerNotes = 9,
        TxtDriverNotes = 10
    }

    public enum DeliveryDirectionType
    {
        Pickup = 0,
        Delivery = 1
    }

    /// <summary>
    /// NotChecked is 0, so a DeviceType field that is never assigned reads as NotChecked rather
    /// than as any device.
    /// </summary>
    public enum DeviceType
    {
        NotChecked = 0,
        OtherIPhone = 1,
        OtherAndroid = 2,
        iPhoneX = 3
    }

    public enum DialButtonStyle
    {
        LightBackground = 0,
        DarkBackground = 1,
        Custom = 2,
        ClipperHeader = 3
    }

    public enum DialPadButtonType
    {
        IntlPlus = 0,
        MyNumber = 1,
        Blank = 2,
        Call = 3,
        Contacts = 4
    }

    public enum QuaroTroPurchaseType
    {
        CallingCard = 0,
        Airtime = 1,
        IntlAirtime = 2,
        CashOut = 3
    }

    /// <summary>
    /// Steps are numbered 0 to 7 with no gaps, so adding 1 to a step gives the next one, and
    /// Confirm (7) is the last. Unlike the rest of the file, this enum is visible only inside its
    /// assembly.
    /// </summary>
    internal enum QuaroTroTopupStep
    {
        TypeSelection = 0,
        PhoneEntry = 1,
        ProviderSelection = 2,
        ProductSelection = 3,
        AmountEntry = 4,
        Payment = 5,
        PaymentDetail = 6,
        Confirm = 7
    }

    /// <summary>
    /// The driver values 2 to 6 match AccountLevelFlag Delivery through Tow. Customer (1) sits
    /// where AccountLevelFlag has Admin, so an int cast maps Customer to Admin.
    /// </summary>
    public enum Functions
    {
        Customer = 1,
        DeliveryDriver = 2,
        PharmacyDriver = 3,
        TaxiDriver = 4,
        SepticDriver = 5,
        TowDriver = 6
    }

    public enum Item_Type
    {
        item = 1,
        group = 2
    }

    public enum Language
    {
        English = 1,
        Francais = 2
    }

    public enum ListRecordsType
    {
        All = 0,
        Delivered = 1,
        NotDelivered = 2
    }

    public enum LocationType
    {
        Position = 0,
        CurrentLocation = 1,
        ChooseFromMap = 2
    }

    /// <summary>
    /// Values have gaps, and None (99) is above every other member. If levels are compared
    /// numerically against None as a threshold, no level reaches it. Debug (2) sits numerically
    /// above Info (1).
    /// </summary>
    public enum LogLevel
    {
        Info = 1,
        Debug = 2,
        Warning = 5,
        Error = 9,
        None = 99
    }

    public enum MenuType
    {
        MainMenu = 0,
        Back = 1,
        None = 2,
        CustomNavigation = 3,
        Master = 4,
        Alert = 5
    }

    public enum NextButtonType
    {
        Next = 0,
        Process = 1,
        Share = 2,
        Done = 3,
        MenuAction = 4,
        Pay = 5
    }

    public enum NotifcationState
    {
        Initial = 0,
        Answered = 1,
        Requested = 2
    }

    public enum OrderActionType
    {
        ConfirmReceipt = 0,
        OrderCancel = 1
    }

    public enum OrderDetailPageType
    {
        Action = 0,
        ConfirmDelivery = 1
    }

    public enum OrderListType
    {
        Admin = 1,
        Customer = 2,
        Driver = 3
    }

    /// <summary>
    /// The numbers do not follow the order the names suggest: DrivingToPickup (8), Accepted (9) and
    /// Created (12) are all above Delivered (7), so comparing statuses by value does not measure
    /// progress.
    /// </summary>
    public enum OrderStatus
    {
        Blank = 0,
        Processing = 1,
        BeingPrepared = 2,
        ReadyForDelivery = 3,
        OrderPickedUp = 4,
        OrderBeingDelivered = 5,
        DriverDelivered = 6,
        Delivered = 7,
        DrivingToPickup = 8,
        Accepted = 9,
        Cancelled = 10,
        TaxiRequested = 11,
        Created = 12,
        WaitingForPayment = 13
    }

    /// <summary>
    /// Blank (0) is the default. Delivery (2) through Tow (6) share values with AccountLevelFlag
    /// and Functions, while Shopping (1) pairs by number with Admin and Customer.
    /// </summary>
    public enum OrderType
    {
        Blank = 0,
        Shopping = 1,
        Delivery = 2,
        Pharmacy = 3,
        Taxi = 4,
        Septic = 5,
        Tow = 6
    }

    public enum PageTerminationMethod
    {
        Pop = 0,
        ModalPop = 1,
        GotoMainPage = 2,
        None = 3
    }

    /// <summary>
    /// No member is 0, so default(PaymentType) is an unnamed value and Enum.IsDefined returns false
    /// for it.
    /// </summary>
    public enum PaymentType
    {
        Cash = 1,
        AvailableCredit = 2,
        CreditCardStored = 3,
        CreditCardOther = 4,
        OrangeMoney = 5
    }

    public enum PermissionCategories
    {
        SIP = 0,
        CameraAndPhotos = 1,
        Location = 2,
        Phone = 3,
        Contacts = 4
    }

    public enum PhoneStringType
    {
        Entry = 0,
        Sanitized = 1
    }

    public enum PinLocationPageType
    {
        Standard = 0,
        DeliveryDirections = 1,
        MyPlaces = 2
    }

    public enum PostLocationEvent
    {
        Online = 0,
        AssignedDeliveries = 1,
        SystemRequest = 2
    }

    /// <summary>
    /// The ReferenceType members of IReferenceObject and RecordID are plain ints, so moving between
    /// them and this enum needs an explicit cast.
    /// </summary>
    public enum ReferenceType
    {
        None = 0,
        Transaction = 1,
        Order = 2,
        Chat = 3
    }

    public enum RideType
    {
        None = 0,
        Private = 1,
        Rideshare = 2
    }

    public enum SIPTransportType
    {
        TCP = 1,
        UDP = 2
    }

    public enum ShareUserType
    {
        None = 0,
        Pickup = 1,
        Delivery = 2,
        Other = 3
    }

    public enum SourcePageType
    {
        NotDefined = 0,
        OrderDetail = 1,
        Chat = 2,
        OrderList = 3
    }

    public enum SubPriceElementType
    {
        BasePrice = 1,
        Tax = 2,
        Fee = 3,
        Delivery = 4,
        Original = 5
    }

    /// <summary>
    /// Default is 1, not 0, so default(TileStatusEnum) is the unnamed 0 rather than Default.
    /// </summary>
    public enum TileStatusEnum
    {
        Default = 1,
        Hidden = 2,
        Disabled = 3,
        Enabled = 4
    }
}
