/*
 * Maps each Trx enum value to display text in English or French, and checks a runtime override
 * collection before the built-in text. GetEnglishText looks in Translation.EnUpdates first;
 * otherwise it returns a literal from its switch, and "???" for any value it does not list.
 * GetFrenchText does the same against Translation.FrUpdates. For a value it does not list, it
 * calls GetEnglishText and puts an asterisk in front of the result. The full lookup order for
 * French is therefore: French override, French literal, English override, English literal, then
 * "???". UnixTimeVersion is a public static field kept beside the tables, and nothing in this file
 * reads or writes it.
 */
using System;

namespace ZendeTo
{
    /// <summary>
    /// Static holder for the two lookup methods and one static field, so it is never instantiated.
    /// Apart from UnixTimeVersion, the only state these methods see is the override collections on
    /// Translation, which they read but never modify.
    /// </summary>
    public static class TranslationData
    {
        /// <summary>
        /// Returns the English text for one key. An override entry wins; otherwise the switch
        /// supplies a literal. For example, Trx.Menu_Orders with no override yields "My Orders",
        /// but if EnUpdates holds an entry for Menu_Orders, that entry's value is returned and the
        /// literal is never reached. GetFrenchText also calls this method as its fallback, so an
        /// English override changes untranslated French text too.
        /// </summary>
        public static string GetEnglishText(Trx trx)
        {
            // Checking for the key before indexing keeps a missing key from reaching the indexer,
            // and a missing key falls through to the built-in literal. Whatever value is stored
            // for the key is returned unchanged, with no check of its content, so an override can
            // replace the built-in text entirely.
            if (Translation.EnUpdates.ContainsKey(trx)) return Translation.EnUpdates[trx];

            // Trx is switched on as an enum. C# rejects a repeated case label, so each key has at
            // most one English literal here, and the order of the cases has no effect on the
            // result. A Trx member added without a case here returns "???" unless an English
            // override supplies it.
            switch (trx)
            {

				// Short menu captions. Most are one or two words, and Menu_Orders reads "My
				// Orders" rather than repeating the key's wording, so callers should not derive
				// display text from key names.
				case Trx.Menu_Services :
					return "Services";
				case Trx.Menu_Balance :
					return "Balance";
				case Trx.Menu_Delivery :
					return "Delivery";
				case Trx.Menu_MyAccount :
					return "My Account";
				case Trx.Menu_Septic :
					return "Septic";
				case Trx.Menu_Taxi :
					return "Taxi";
				case Trx.Menu_Pharmacy :
					return "Pharmacy";
				case Trx.Menu_TowCar :
					return "Tow Car";
				case Trx.Menu_Topup :
					return "Topup";
				case Trx.Menu_Settings :
					return "Settings";
				case Trx.Menu_Places :
					return "Places";
				case Trx.Menu_Orders :
					return "My Orders";
				case Trx.Menu_CallCS :
					return "Call CS";
				// General-purpose words used across screens. Each key is independent, so changing
				// "Cancel" here does not change Order_Cancel, which has its own longer literal
				// further down.
				case Trx.General_Success :
					return "Success";
				case Trx.General_Error :
					return "Error";
				case Trx.General_OK :
					return "OK";
				case Trx.General_Save :
					return "Save";
				case Trx.General_Cancel :
					return "Cancel";
				case Trx.General_Back :
					return "Back";
				case Trx.General_Next :
					return "Next";
				// Location prompts for choosing the two ends of a trip. The literals are complete
				// sentences with no placeholders, so callers can show them as returned without
				// formatting them.
				case Trx.Location_SelectPickupLoc :
					return "Select Pickup Location";
				case Trx.Location_SelectDeliveryLoc :
					return "Select Delivery Location";
				// Delivery flow prompts. Delivery_PictureOrSkip, a few lines below, is a longer
				// variant of Delivery_PicturePackage that also mentions skipping, and the two keys
				// are edited separately.
				case Trx.Delivery_DescribePackage :
					return "Please describe the package";
				case Trx.Delivery_PicturePackage :
					return "Please provide a picture of the package to be delivered";
				case Trx.General_FromCamera :
					return "From Camera";
				case Trx.General_FromLibrary :
					return "From Library";
				case Trx.General_Skip :
					return "Skip";
				case Trx.Delivery_PictureOrSkip :
					return "Please provide a picture of the package, or skip to provide a description";
				case Trx.Delivery_PictureOfPackage :
					return "Picture of Package";
				case Trx.Delivery_WhatPackageSize :
					return "What is the package size";
				case Trx.General_Language :
					return "Language";
				case Trx.General_General :
					return "General";
				case Trx.Settings_SettingsSaved :
					return "Settings have been saved";
				case Trx.Settings_SaveFailed :
					return "Unable to Save Settings";
				case Trx.Map_Satellite :
					return "Satellite";
				case Trx.Map_Street :
					return "Street";
				case Trx.Map_Hybrid :
					return "Hybrid";
				// Error text that ends with a retry hint. It is returned as a plain string, so any
				// retry behaviour belongs to the caller.
				case Trx.Error_UnableToCompleteRequest :
					return "Unable to complete request. Try again";
				case Trx.Map_Directions :
					return "Directions";
				case Trx.General_Call :
					return "Call";
				// Delivery_Delivered and OrderStatus_Delivered further down both return
				// "Delivered", but they are separate keys. Editing one literal, or overriding one
				// key, leaves the other unchanged.
				case Trx.Delivery_Delivered :
					return "Delivered";
				case Trx.Order_Cancel :
					return "Cancel Order";
				case Trx.Order_Modify :
					return "Modify Order";
				case Trx.Order_ChangeDriver :
					return "Change Driver";
				case Trx.Order_OrderCancelled :
					return "Order has been cancelled";
				case Trx.Order_UnableToCancel :
					return "Sorry, we are unable to cancel this order";
				case Trx.General_Action :
					return "Action";
				case Trx.General_ContactCS :
					return "Contact CS";
				case Trx.General_WhatWouldYouLikeToDo :
					return "What would you like to do";
				case Trx.General_Confirm :
					return "Confirm";
				case Trx.General_ConfirmCancel :
					return "Are you sure you would like to cancel";
				case Trx.General_Yes :
					return "Yes";
				case Trx.General_No :
					return "No";
				case Trx.Order_PickupLocMap :
					return "Pickup Location Map";
				case Trx.Order_DeliveryLocMap :
					return "Delivery Location Map";
				case Trx.Order_ConfirmDelivery :
					return "Confirm Delivery";
				case Trx.General_CallCustomer :
					return "Call Customer";
				case Trx.Order_LocationMap :
					return "Location Map";
				// Captions for a sequence of order states. Each returns a short phrase, and
				// OrderStatus_OrderBeingProcessed further down is the one state with a full
				// multi-sentence message instead of a short label.
				case Trx.OrderStatus_Processing :
					return "Processing";
				case Trx.OrderStatus_BeingPrepared :
					return "Being Prepared";
				case Trx.OrderStatus_ReadyForDelivery :
					return "Ready For Delivery";
				case Trx.OrderStatus_OrderPickedUp :
					return "Order Picked Up";
				case Trx.OrderStatus_OrderBeingDelivered :
					return "Order Being Delivered";
				case Trx.OrderStatus_DriverDelivered :
					return "Driver Delivered";
				case Trx.OrderStatus_Delivered :
					return "Delivered";
				case Trx.Order_ViewDriver :
					return "Track Driver Location";
				case Trx.General_Driver :
					return "Driver";
				// More Menu_ keys appear here, apart from the first menu group. Position in the
				// switch has no effect, so new keys can be appended anywhere without changing
				// existing lookups.
				case Trx.Menu_Deliveries :
					return "Deliveries";
				case Trx.Menu_Admin :
					return "Admin";
				case Trx.Menu_ManageOrders :
					return "Manage Orders";
				case Trx.Menu_Alerts :
					return "Alerts";
				case Trx.Menu_Users :
					return "Users";
				case Trx.Menu_History :
					return "History";
				// Prompts and button captions for phone-number activation. Keys prefixed Btn
				// return button-length text, while the others are questions or instructions.
				case Trx.AppActivation_EnterPhone :
					return "What is your phone number";
				case Trx.AppActivation_BtnSendCode :
					return "Send Activation Code";
				case Trx.AppActivation_EnterCode :
					return "Enter the activation code";
				case Trx.AppActivation_BtnVerifyCode :
					return "Verify Code";
				case Trx.AppActivation_PhoneNotAuthorizedForApp :
					return "This phone number is not authorized to use this app. Please contact quaroTro Support";
				case Trx.General_Initializing :
					return "Initializing";
				case Trx.Location_FriendLocation :
					return "Friend Location";
				case Trx.Location_FriendLocReceived :
					return "You have received a location from a Friend";
				case Trx.General_Review :
					return "Review";
				case Trx.General_Ignore :
					return "Ignore";
				case Trx.Order_OrderDelivery :
					return "Order Delivery";
				case Trx.Order_PleaseConfirmOrderReceipt :
					return "Please confirm if you have received your order";
				case Trx.Order_PleaseConfirmOrderDelivered :
					return "Please confirm if you have delivered the order";
				// The longest initialisation message. It is a single literal containing two
				// sentences, so a caller that needs only the first sentence has to split it
				// itself.
				case Trx.General_AppInitFailed :
					return "Failed to initialize the app. Please check your internet connection and try again.";
				case Trx.General_TryAgain :
					return "Try Again";
				// Call-related captions. Call_Answer further down is the action and Call_Answered
				// is the resulting state; they are distinct keys with distinct literals.
				case Trx.Call_CallFromDriver :
					return "Call from Driver";
				case Trx.Call_IncomingCall :
					return "Incoming Call";
				case Trx.General_Customer :
					return "Customer";
				case Trx.Location_CurrentLocation :
					return "Current Location";
				case Trx.Location_ChooseFromMap :
					return "Choose From Map";
				case Trx.Delivery_ConfirmDeliveryRequest :
					return "Confirm Delivery Request";
				case Trx.General_SendRequest :
					return "Send Request";
				case Trx.General_Size :
					return "Size";
				case Trx.General_Weight :
					return "Weight";
				case Trx.General_Done :
					return "Done";
				case Trx.General_View :
					return "View";
				case Trx.Delivery_DeliveryRequest :
					return "Delivery Request";
				// The apostrophe in this literal sits inside a normal C# string and needs no
				// escaping; only a double quote or a backslash would.
				case Trx.Location_WhatsNameOfLoc :
					return "What's the name of this location";
				case Trx.General_Name :
					return "Name";
				case Trx.Error_CantBeBlank :
					return "Can't be blank";
				case Trx.General_Share :
					return "Share";
				case Trx.Location_ShowLocOnMap :
					return "Show location on map";
				case Trx.General_ChangeName :
					return "Change name";
				case Trx.Location_ShareLoc :
					return "Share location";
				case Trx.Location_LocationSaved :
					return "Location has been saved";
				case Trx.Location_UnableToSaveLoc :
					return "Unable to Save the Location. Try again";
				case Trx.Location_HowToSelectLoc :
					return "How would you like to Select the location";
				case Trx.Location_ShareCurrentLoc :
					return "Share current location";
				case Trx.General_Send :
					return "Send";
				case Trx.General_PhoneNumber :
					return "Phone Number";
				case Trx.Location_WhichLocToSend :
					return "Which location do you want to send";
				// Confirmation shown once a location has been sent. The short past-tense form
				// contrasts with the question asked by Location_WhichLocToSend just above.
				case Trx.Location_LocSent :
					return "Location Sent";
				case Trx.General_From :
					return "From";
				case Trx.General_To :
					return "To";
				case Trx.General_Warehouse :
					return "Warehouse";
				case Trx.General_Cancelled :
					return "Cancelled";
				case Trx.General_Loading :
					return "Loading";
				// Order-list texts. Order_YouHaveNoOrders is a full sentence, while the
				// neighbouring General_ keys are single words.
				case Trx.Order_YouHaveNoOrders :
					return "You have no orders";
				case Trx.General_Wallet :
					return "Wallet";
				case Trx.Order_ModifyingOrder :
					return "Modifying Order";
				case Trx.Order_ConfirmReceipt :
					return "Confirm Receipt";
				// Order_Quantity returns the abbreviation "Qty" in English, while the French table
				// returns the full word "Quantité". Text length therefore differs by language for
				// the same key, and layouts should allow for the longer one.
				case Trx.Order_Quantity :
					return "Qty";
				case Trx.Order_SepticRequest :
					return "Septic Request";
				case Trx.Order_ConfirmSepticRequest :
					return "Confirm Septic Request";
				case Trx.Order_SelectSepticLoc :
					return "Select Septic Tank Location";
				case Trx.General_Pickup :
					return "Pickup";
				case Trx.General_Complete :
					return "Complete";
				// Taxi status messages. Some name who acted, the driver or the customer, and those
				// are separate keys, so the caller picks the key that matches which side reported
				// the change.
				case Trx.Taxi_TaxiPickupComplete :
					return "Taxi Indicated that pickup is Complete";
				case Trx.Taxi_TaxiDriverCancelled :
					return "Taxi Driver has Cancelled the request";
				case Trx.Taxi_UnableToCancelTaxi :
					return "Unable to cancel Taxi. Please try again.";
				case Trx.Taxi_TaxiRequestFailed :
					return "Request Taxi Failed. Tray Again.";
				case Trx.Taxi_SelectTaxiPickupLoc :
					return "Select Taxi Pickup Location";
				case Trx.Taxi_CustomerPickupComplete :
					return "Customer Indicated that pickup is Complete";
				case Trx.Taxi_CustomerCancelledTaxi :
					return "Customer has cancelled the Taxi Request";
				case Trx.Taxi_TaxiRequest :
					return "Taxi Request";
				// Call controls mixed with general verbs. General_Accept sits between two Call_
				// keys, but its prefix, not its position, is what groups it.
				case Trx.Call_Answer :
					return "Answer";
				case Trx.General_Accept :
					return "Accept";
				case Trx.Call_Hangup :
					return "Hangup";
				case Trx.Call_TakeTaxiPhoto :
					return "Take Photo Of Taxi";
				case Trx.Call_UnableToStartCall :
					return "Unable To Start Call. Try Again";
				case Trx.General_HowToSelectPhoto :
					return "How would you like to Select the photo";
				// Tow request prompts. They parallel the Delivery_ picture and description prompts
				// but are separate keys with their own literals in both languages.
				case Trx.Tow_TowRequest :
					return "Tow Request";
				case Trx.Tow_ConfirmTowRequest :
					return "Confirm Car Tow Request";
				case Trx.Tow_SelectDest :
					return "Select Car Destination Location";
				case Trx.Tow_DescribeAuto :
					return "Describe the Car";
				case Trx.Tow_ProvidePicture :
					return "Please provide a picture of the car";
				case Trx.Tow_ProvidePictureOrSkip :
					return "Please provide a picture of the car, or skip to provide a description";
				case Trx.Tow_PictureOfCar :
					return "Picture of Car";
				case Trx.Tow_SelectPickupLoc :
					return "Select Car Pickup Location";
				case Trx.General_Offline :
					return "Offline";
				case Trx.General_Online :
					return "Online";
				// Top-up captions. Topup_mynum returns a short label containing a "#" sign, and
				// the French table returns a matching short form.
				case Trx.Topup_mynum :
					return "my #";
				case Trx.Contacts_AddToExistingContact :
					return "Add To Existing Contact";
				case Trx.Contacts_CreateNewContact :
					return "Create New Contact";
				case Trx.General_ComingSoon :
					return "Coming Soon";
				case Trx.General_RequestSent :
					return "Request has been submitted";
				case Trx.Topup_WhatIsPhoneNumber :
					return "What Is the phone number";
				case Trx.Topup_PhoneNumberNoMatchProduct :
					return "Selected product does not match phone number";
				case Trx.Topup_NoProductsForCarrier :
					return "Sorry we do not have any products for the selected Carrier";
				case Trx.Topup_WhichProduct :
					return "Which Product";
				case Trx.Topup_CheckPhoneNum :
					return "Please check the phone number";
				// Topup_CreditAmount and Topup_Credit both return "Credit Amount", and the French
				// table also gives both keys one shared literal. Editing one leaves the other
				// unchanged, so keep them in step if they should match.
				case Trx.Topup_CreditAmount :
					return "Credit Amount";
				case Trx.Topup_Credit :
					return "Credit Amount";
				case Trx.General_Phone :
					return "Phone";
				case Trx.General_Product :
					return "Product";
				case Trx.General_Amount :
					return "Amount";
				case Trx.General_TransactionCompleted :
					return "Transaction Completed Successfully";
				// Payment confirmation. Topup_CCChargedUseOrTransfer a few lines below is a longer
				// message that also covers what can be done with the credit.
				case Trx.Payment_CreditCardCharged :
					return "Your Credit Card has been charged";
				case Trx.Topup_TopupFailed :
					return "We're unable to complete the topup. Please try again later";
				case Trx.Topup_CCChargedUseOrTransfer :
					return "Your credit card has been Charged. You can use the available credit for international calling or transfer to another person";
				case Trx.Topup_CarrierNotSelected :
					return "Something went wrong. No Carrier Selected";
				case Trx.General_Submit :
					return "Submit";
				case Trx.Store_StoreOrder :
					return "Store Order";
				case Trx.Order_GeneralOrder :
					return "General Order";
				case Trx.Pharmacy_PharmacyOrder :
					return "Pharmacy Order";
				case Trx.General_Custom :
					return "Custom";
				// Payment_NewCC and Payment_NewCreditCard are a short and a long form of the same
				// caption, kept as two keys so a caller can choose by available space.
				case Trx.Payment_NewCC :
					return "New CC";
				case Trx.Payment_NewCreditCard :
					return "New Credit Card";
				case Trx.Payment_UseAvailableCredit :
					return "Use Available Credit";
				case Trx.Payment_Payment :
					return "Payment";
				case Trx.Topup_PIN :
					return "PIN";
				case Trx.Contacts_FirstName :
					return "First Name";
				case Trx.Contacts_LastName :
					return "Last Name";
				case Trx.Contacts_UnableToSave :
					return "Unable to Save Contact Changes";
				case Trx.General_Failed :
					return "Failed";
				case Trx.Contacts_LoadingContacts :
					return "Loading Contacts";
				case Trx.Contacts_SelectContact :
					return "Select Contact";
				case Trx.Call_Calling :
					return "Calling";
				case Trx.Call_Speaker :
					return "Speaker";
				case Trx.Call_Mute :
					return "Mute";
				case Trx.Call_Ringing :
					return "Ringing";
				case Trx.Call_Ended :
					return "Ended";
				case Trx.General_Decline :
					return "Decline";
				case Trx.General_Help :
					return "Help";
				// General_Processing returns the same word as OrderStatus_Processing above. In
				// French, both also share "En traitement", yet they remain separate keys.
				case Trx.General_Processing :
					return "Processing";
				case Trx.Call_Answered :
					return "Answered";
				// The trailing ellipsis is written as three periods, not a single ellipsis
				// character. The French literal does the same.
				case Trx.General_EnterValueHere :
					return "Enter Value Here ...";
				case Trx.Taxi_SelectRideType :
					return "Select type of Taxi";
				case Trx.Taxi_RideShare :
					return "Ride Share";
				case Trx.Taxi_Private :
					return "Private";
				case Trx.Septic_SelectSize :
					return "Select Septic Truck Size";
				case Trx.General_Small :
					return "Small";
				case Trx.General_Large :
					return "Large";
				// Three-letter English month abbreviations. Nothing here converts a month number
				// to a key, so a caller that has the number 1 must choose Trx.MonthAbbr_Jan
				// itself.
				case Trx.MonthAbbr_Jan :
					return "Jan";
				case Trx.MonthAbbr_Feb :
					return "Feb";
				case Trx.MonthAbbr_Mar :
					return "Mar";
				case Trx.MonthAbbr_Apr :
					return "Apr";
				case Trx.MonthAbbr_May :
					return "May";
				case Trx.MonthAbbr_Jun :
					return "Jun";
				case Trx.MonthAbbr_Jul :
					return "Jul";
				case Trx.MonthAbbr_Aug :
					return "Aug";
				case Trx.MonthAbbr_Sep :
					return "Sep";
				case Trx.MonthAbbr_Oct :
					return "Oct";
				case Trx.MonthAbbr_Nov :
					return "Nov";
				case Trx.MonthAbbr_Dec :
					return "Dec";
				// Full English month names, paired one-to-one with the abbreviation keys above.
				// May returns "May" for both its full and its abbreviated key.
				case Trx.Month_January :
					return "January";
				case Trx.Month_February :
					return "February";
				case Trx.Month_March :
					return "March";
				case Trx.Month_April :
					return "April";
				case Trx.Month_May :
					return "May";
				case Trx.Month_June :
					return "June";
				case Trx.Month_July :
					return "July";
				case Trx.Month_August :
					return "August";
				case Trx.Month_September :
					return "September";
				case Trx.Month_October :
					return "October";
				case Trx.Month_November :
					return "November";
				case Trx.Month_December :
					return "December";
				case Trx.Taxi_RideComplete :
					return "Ride Completed";
				case Trx.Taxi_CustomerRideComplete :
					return "Customer Indicated that Taxi ride is Complete";
				case Trx.Delivery_WhatPackageWeight :
					return "What is the package weight";
				case Trx.Delivery_EnterActualWeight :
					return "Enter actual weight";
				case Trx.Delivery_SelectWeight :
					return "Please Select Estimated Weight";
				// Validation message for a trip whose two ends are the same. The French literal
				// quotes the two words it refers to inside the string.
				case Trx.Location_FromToLocMustBeDifferent :
					return "From and To locations must be different";
				case Trx.General_Other :
					return "Other";
				// Payment method and payment place prompts. Both are questions ending with a
				// question mark, unlike most prompts in this table.
				case Trx.Payment_SelectPaymentMethod :
					return "How would yo like to pay?";
				case Trx.Delivery_ProvideContactInfo :
					return "Please provide your contact information";
				case Trx.Payment_Cash :
					return "Cash";
				// The French table returns identical text for this key, so this caption does not
				// change with the language.
				case Trx.Payment_OrangeMoney :
					return "Orange Money";
				case Trx.Payment_SelectPaymentLocation :
					return "Where would you like to pay?";
				case Trx.Location_PickupLocation :
					return "Pickup Location";
				case Trx.Location_DeliveryLocation :
					return "Delivery Location";
				case Trx.Payment_Total :
					return "Total";
				case Trx.General_TBD :
					return "TBD";
				// Picture prompts for the two ends of a delivery. Delivery_TakePickupPicture and
				// Delivery_TakeDeliveryPicture below are separate keys even though the sentences
				// differ only in their subject.
				case Trx.Delivery_TakePickupPicture :
					return "Take a picture of the pickup item";
				case Trx.General_AddNotes :
					return "Add any notes";
				case Trx.Delivery_ConfirmPickup :
					return "Confirm Pickup";
				case Trx.Payment_DidYouCollectPayment :
					return "Did you collect the payment?";
				case Trx.Delivery_TakeDeliveryPicture :
					return "Take a picture of delivery proof";
				case Trx.General_Filter :
					return "Filter";
				case Trx.General_ChangePicture :
					return "Change Picture";
				case Trx.General_Change :
					return "Change";
				case Trx.General_AutoPicture :
					return "Auto Picture";
				case Trx.General_All :
					return "All";
				case Trx.General_MinDate :
					return "Min Date";
				case Trx.General_MaxDate :
					return "Max Date";
				case Trx.General_Status :
					return "Status";
				case Trx.General_Type :
					return "Type";
				// Coverage message for a chosen location. AppActivation_AreaNotCovered further
				// down is a different key with its own message about app availability.
				case Trx.Location_LocationNotCovered :
					return "The location you selected is not covered by our service";
				case Trx.Delivery_SizeOtherWillbeContacted :
					return "You will be contacted by customer service to get more details on the package.";
				case Trx.General_Delete :
					return "Delete";
				case Trx.Location_ConfirmDelete :
					return "Are you sure you want to delete this location";
				case Trx.General_HowWasService :
					return "How was the service?";
				case Trx.General_Select :
					return "Select";
				case Trx.Order_ShareOrder :
					return "Share Order";
				case Trx.General_Shared :
					return "Shared";
				case Trx.Order_OrderSharedWithYou :
					return "An order has been shared with you.";
				case Trx.Settings_AutoType :
					return "Auto Type";
				case Trx.OrderStatus_DrivingToPickup :
					return "Driving To Pickup";
				case Trx.General_CallDriver :
					return "Call Driver";
				case Trx.General_Accepted :
					return "Accepted";
				// The one order-status key whose text is a full message rather than a label. It
				// refers to the "My Orders" caption by name inside the literal, so renaming
				// Menu_Orders does not update this sentence.
				case Trx.OrderStatus_OrderBeingProcessed :
					return "Your order is being processed. You can continue to wait or do other things. You can also check the status from 'My Orders'";
				case Trx.OrderStatus_Created :
					return "Created";
				// Signup captions. Signup_SignupPending and Signup_SignupDeclined below embed
				// contact details directly in their literals. The French table repeats those
				// details in its own literals, so a change has to be made in both methods, or in
				// both override collections.
				case Trx.Signup_PictureDriver :
					return "Photo of Driver";
				case Trx.Signup_PictureAuto :
					return "Photo of Vehicle";
				case Trx.Signup_SignupPending :
					return "Your signup request is being processed. Please visit our office to complete the signup. Sample Plaza No 1 - Sampletown, +000000000000.";
				case Trx.Signup_SignupDeclined :
					return "Your signup request was Declined. If you have questions, please visit our office. Sample Plaza No 1 - Sampletown, +000000000000.";
				case Trx.Signup_WhatService :
					return "What service are you requesting?";
				case Trx.Signup_WhatAutoClass :
					return "What type of vehicle do you have?";
				// Error for a phone number that does not belong to the expected service. It is a
				// single sentence with no placeholder for the number itself.
				case Trx.Error_PhoneNotQuaroTro :
					return "Phone number is not an QuaroTro phone number.";
				case Trx.Menu_CashOut :
					return "Cash Out";
				case Trx.Signup_DriverInfo :
					return "Driver Information";
				case Trx.Settings_DOB :
					return "Date of Birth";
				case Trx.Chat_WhatChatSubject :
					return "What is your request about?";
				case Trx.General_Continue :
					return "Continue";
				case Trx.Chat_Subject :
					return "Subject";
				case Trx.Order_ShareOrderUserType :
					return "What is the role of this person?";
				case Trx.Order_OrderNumber :
					return "Order Number";
				case Trx.Order_OrderNumberInvalid :
					return "Invalid Order Number";
				case Trx.General_ContactCustomer :
					return "Contact Customer";
				case Trx.AppActivation_InvalidCode :
					return "The code you entered is not correct.";
				case Trx.AppActivation_CheckPhoneNumber :
					return "The phone number is not valid. Please check phone number and try again.";
				// Upgrade notice. Returning this text does not itself enforce any upgrade; it is
				// only the message.
				case Trx.AppActivation_AppUpgradeRequired :
					return "A newer version of the app is available. Please upgrade your app.";
				// Vehicle type captions. General_Scooter has no French case, so GetFrenchText
				// returns "*Scooter" for it, while General_TucTuc and General_Van have French
				// literals.
				case Trx.General_Scooter :
					return "Scooter";
				case Trx.General_TucTuc :
					return "Tuc Tuc";
				case Trx.General_Van :
					return "Van";
				case Trx.Call_Calls :
					return "Calls";
				// Share messages for recipients without the app contain a web link inside the
				// literal. The location message two entries below has no French case, so in French
				// it comes back as an asterisk followed by this English sentence.
				case Trx.Order_ShareOrderSubjectNonQuaroTro :
					return "Order Shared";
				case Trx.Order_ShareOrderMsgNonQuaroTro :
					return "An quarotro order has been shared with you. Please download the quarotro app to view the order. http://quarotro.example/app.php";
				case Trx.Location_ShareLocationMsgNonQuaroTro :
					return "An quaroTro location has been shared with you. Please download the quarotro app to view the location. http://quarotro.example/app.php";
				case Trx.Location_ShareLocationSubjectNonQuaroTro :
					return "Shared Location";
				case Trx.General_ContactDriver :
					return "Contact Driver";
				case Trx.General_Clear :
					return "Clear";
				case Trx.General_Respond :
					return "Respond";
				case Trx.Order_OrderTypeShopping :
					return "Shopping";
				case Trx.General_Refresh :
					return "Refresh";
				case Trx.AppActivation_SelectCountry :
					return "Please select your country.";
				// These three BE_ keys have no French case. GetFrenchText returns them with an
				// asterisk in front of the English text, for example "*Aircraft 1".
				case Trx.BE_Aircraft1 :
					return "Aircraft 1";
				case Trx.BE_Aircrafts :
					return "Aircrafts";
				case Trx.BE_Aircraft2 :
					return "Aircraft 2";
				// App-sharing texts. The two message keys differ only in the link they carry, and
				// none of the three keys has a French case.
				case Trx.Share_ShareAppSubjectNonQuaroTro :
					return "App Recommendation";
				case Trx.Share_ShareAppMsgNonQuaroTro1 :
					return "Your friend liked this app and would like to share it with you. http://quarotro.example/app.php";
				case Trx.Share_ShareAppMsgNonQuaroTro2 :
					return "Your friend liked this app and would like to share it with you. http://quarotro.example/app2.php";
				case Trx.General_Promotions :
					return "Promotions";
				case Trx.General_CustomerService :
					return "Customer Service";
				case Trx.General_SendAd :
					return "Send Ad";
				// Chat recording error. It has no French case and falls back to "*Unable to record
				// message" in French.
				case Trx.Chat_UnableToRecord :
					return "Unable to record message";
				// Shop_Shop has no French case, so GetFrenchText returns "*Shop". The other two
				// Shop_ keys at the end of this switch do have French literals.
				case Trx.Shop_Shop :
					return "Shop";
				case Trx.AppActivation_AreaNotCovered :
					return "The app is not available in your areas at this time. Please check again later.";
				case Trx.AppActivation_UnableToSendCode :
					return "Unable to send activation code. Please check phone number and try again.";
				// OrderStatus_WaitingForPayment and Payment_MakePayment have no French cases.
				// Payment_MakePayment returns the single word "Pay", which becomes "*Pay" in
				// French.
				case Trx.OrderStatus_WaitingForPayment :
					return "Waiting For Payment";
				case Trx.Payment_MakePayment :
					return "Pay";
				// Balance texts for top-up. Neither key has a French case, so both appear with an
				// asterisk prefix in French.
				case Trx.Topup_ExceedsAvailableBalance :
					return "Amount exceeds available balance.";
				case Trx.Topup_AvailableBalance :
					return "Available Balance";
				// transfer and cash_in are lower-case enum members and are switched on like any
				// other key. Both have French literals.
				case Trx.transfer :
					return "Transfer";
				case Trx.cash_in :
					return "Cash In";
				case Trx.General_Collected :
					return "Collected";
				case Trx.General_ConfirmAndPay :
					return "Confirm and Pay";
				// The last English entries. A new key belongs above the default label; after it,
				// the case would still compile but reads as though it were part of the fallback.
				case Trx.Shop_AddToCart :
					return "Add to Cart";
				case Trx.Shop_CartEmpty :
					return "Your cart is empty";

				// Reached for any Trx value without a case, including an integer cast to Trx that
				// matches no named member, which C# allows. Through the French fallback, such a
				// key becomes "*???" in French.
				default: return "???";
			}
        }

        /// <summary>
        /// Returns the French text for one key by the same override-then-switch steps as
        /// GetEnglishText, but against Translation.FrUpdates. A key missing from both is handed to
        /// GetEnglishText and marked with a leading asterisk. For example, Trx.Menu_Orders yields
        /// "Mes commandes", while Trx.Shop_Shop yields "*Shop".
        /// </summary>
        public static string GetFrenchText(Trx trx)
        {
            // A French override takes priority over both the French literal and the English
            // fallback. Adding an override for an untranslated key therefore also removes its
            // asterisk.
            if (Translation.FrUpdates.ContainsKey(trx)) return Translation.FrUpdates[trx];

            // The cases here follow a different order from the English switch. Order has no effect
            // on lookup, and C# still allows each key only once.
            switch (trx)
            {
				// General words come first in this table. Several entries, such as General_Action
				// just below, are identical to the English text.
				case Trx.General_Language :
					return "Langue";
				case Trx.General_No :
					return "Non";
				case Trx.General_Yes :
					return "Oui";
				// An explicit case for identical text is what keeps the asterisk off. Without this
				// entry, the fallback would return "*Action".
				case Trx.General_Action :
					return "Action";
				case Trx.General_Back :
					return "Retour";
				case Trx.General_Call :
					return "Appel";
				case Trx.General_CallCustomer :
					return "Appeler le client";
				case Trx.General_Cancel :
					return "Annuler";
				case Trx.General_Confirm :
					return "Confirmer";
				case Trx.General_ConfirmCancel :
					return "Êtes-vous sûr de vouloir annuler?";
				case Trx.General_ContactCS :
					return "Contactez le service clientèle";
				case Trx.General_Driver :
					return "Chauffeur";
				case Trx.General_Error :
					return "Erreur";
				case Trx.General_FromCamera :
					return "à partir du caméra";
				case Trx.General_FromLibrary :
					return "à partir du bibliothèque";
				case Trx.General_General :
					return "Général";
				case Trx.General_Next :
					return "Suivant";
				case Trx.General_Save :
					return "sauvegarder";
				case Trx.General_Skip :
					return "Passer";
				case Trx.General_Success :
					return "Succès";
				case Trx.Location_SelectDeliveryLoc :
					return "Sélectionnez le lieu de livraison";
				case Trx.Location_SelectPickupLoc :
					return "Sélectionnez le lieu de ramassage";
				// Map captions. Map_Directions and Map_Satellite match the English text, so they
				// are listed only to avoid the asterisk fallback.
				case Trx.Map_Directions :
					return "Directions";
				case Trx.Map_Hybrid :
					return "Hybride";
				case Trx.Map_Satellite :
					return "Satellite";
				case Trx.Map_Street :
					return "Rue";
				case Trx.Error_UnableToCompleteRequest :
					return "Impossible de compléter la demande. Réessayer";
				case Trx.Delivery_Delivered :
					return "Livré";
				case Trx.Delivery_PictureOfPackage :
					return "Image du paquet";
				case Trx.Delivery_PicturePackage :
					return "Veuillez fournir une photo du colis à livrer";
				case Trx.Delivery_WhatPackageSize :
					return "Quelle est la taille du paquet";
				// French menu captions. Menu_Services, Menu_Taxi and Menu_Admin below repeat the
				// English word and exist to prevent the "*" prefix.
				case Trx.Menu_Balance :
					return "solde";
				case Trx.Menu_CallCS :
					return "Appeler le service clientèle";
				case Trx.Menu_Delivery :
					return "Livraison";
				case Trx.Menu_MyAccount :
					return "Mon compte";
				case Trx.Menu_Orders :
					return "Mes commandes";
				case Trx.Menu_Pharmacy :
					return "Pharmacie";
				case Trx.Menu_Places :
					return "Les endroits";
				case Trx.Menu_Septic :
					return "vidange";
				case Trx.Menu_Services :
					return "Services";
				case Trx.Menu_Settings :
					return "Réglages";
				case Trx.Menu_Taxi :
					return "Taxi";
				case Trx.Menu_Topup :
					return "Recharge";
				case Trx.Menu_TowCar :
					return "Voiture de remorquage";
				case Trx.Order_Cancel :
					return "annuler la commande";
				case Trx.Order_ChangeDriver :
					return "Changer le chauffeur";
				case Trx.Order_ConfirmDelivery :
					return "Confirmer la livraison";
				case Trx.Order_DeliveryLocMap :
					return "Carte de livraison";
				case Trx.Order_LocationMap :
					return "Lieu de ramassage";
				case Trx.Order_Modify :
					return "Modifier la commande";
				case Trx.Order_OrderCancelled :
					return "La commande a été annulée";
				case Trx.Order_PickupLocMap :
					return "Carte de ramassage";
				case Trx.Order_UnableToCancel :
					return "Désolé, cette commande ne peut pas être annulée";
				case Trx.Order_ViewDriver :
					return "Localiser le chauffeur";
				// French order status captions. OrderStatus_Processing here and General_Processing
				// further down both return "En traitement".
				case Trx.OrderStatus_BeingPrepared :
					return "En cours de préparation";
				case Trx.OrderStatus_Delivered :
					return "Livré";
				case Trx.OrderStatus_DriverDelivered :
					return "Livré par un chauffeur";
				case Trx.OrderStatus_OrderBeingDelivered :
					return "Commande en cours de livraison";
				case Trx.OrderStatus_Processing :
					return "En traitement";
				case Trx.OrderStatus_ReadyForDelivery :
					return "Prêt pour la livraison";
				case Trx.OrderStatus_OrderPickedUp :
					return "Commande été ramassée";
				case Trx.Settings_SettingsSaved :
					return "Les paramètres ont été sauvegardés";
				case Trx.Delivery_DescribePackage :
					return "Décrire le paquet, svp";
				case Trx.General_OK :
					return "OK";
				case Trx.Settings_SaveFailed :
					return "Paramètres non enregistrés";
				case Trx.General_WhatWouldYouLikeToDo :
					return "Que désirez-vous faire";
				case Trx.Delivery_PictureOrSkip :
					return "SVP, fournir Image ou description";
				case Trx.Menu_Admin :
					return "Admin";
				case Trx.Menu_Alerts :
					return "Alertes";
				case Trx.Menu_Deliveries :
					return "Livraisons";
				case Trx.Menu_ManageOrders :
					return "Gérer les commandes";
				case Trx.Menu_Users :
					return "Utilisateurs";
				// A single literal containing two sentences, longer than the English one. Space
				// for this message should be sized for the French text.
				case Trx.General_AppInitFailed :
					return "Échec d'initialisation de l'application. S'il vous plaît, vérifiez votre connexion à internet et réessayez";
				case Trx.General_Cancelled :
					return "Annulé";
				case Trx.General_ChangeName :
					return "Changer le nom";
				case Trx.General_Customer :
					return "Client";
				case Trx.General_Done :
					return "Terminé";
				case Trx.General_From :
					return "à partir de";
				case Trx.General_Ignore :
					return "Ignorer";
				case Trx.General_Initializing :
					return "initialisation";
				case Trx.General_Loading :
					return "Chargement";
				case Trx.General_Name :
					return "nom";
				case Trx.General_PhoneNumber :
					return "Numéro de téléphone";
				case Trx.General_Review :
					return "réviser";
				case Trx.General_Send :
					return "Envoyer";
				case Trx.General_SendRequest :
					return "Envoyer une demande";
				case Trx.General_Share :
					return "Partager";
				case Trx.General_Size :
					return "Taille";
				case Trx.General_To :
					return "À";
				case Trx.General_TryAgain :
					return "Réessayer";
				case Trx.General_View :
					return "voir";
				case Trx.General_Wallet :
					return "Portefeuille";
				case Trx.General_Warehouse :
					return "Entrepôt";
				case Trx.General_Weight :
					return "Poids";
				// French activation prompts. AppActivation_CheckPhoneNumber,
				// AppActivation_UnableToSendCode and AppActivation_SelectCountry have no case here
				// and fall back to English with an asterisk.
				case Trx.AppActivation_BtnSendCode :
					return "Envoyer le code d'activation";
				case Trx.AppActivation_BtnVerifyCode :
					return "Vérifier le code";
				case Trx.AppActivation_EnterCode :
					return "Entrez le code d'activation";
				case Trx.AppActivation_EnterPhone :
					return "Quel est votre numéro de téléphone?";
				case Trx.AppActivation_PhoneNotAuthorizedForApp :
					return "Ce numéro de téléphone n'est pas autorisé à utiliser cette application. S'il vous plaît contacter le support quaroTro";
				case Trx.Call_CallFromDriver :
					return "Appel du chauffeur";
				case Trx.Call_IncomingCall :
					return "Appel entrant";
				case Trx.Delivery_ConfirmDeliveryRequest :
					return "Confirmer la demande de livraison";
				case Trx.Delivery_DeliveryRequest :
					return "Demande de livraison";
				case Trx.Error_CantBeBlank :
					return "Ne peut pas être vide";
				case Trx.Location_ChooseFromMap :
					return "Choisissez sur la carte";
				case Trx.Location_CurrentLocation :
					return "Localisation actuelle";
				case Trx.Location_FriendLocation :
					return " Localisation de votre ami";
				case Trx.Location_FriendLocReceived :
					return "Vous avez reçu un emplacement d'un ami";
				case Trx.Location_HowToSelectLoc :
					return "Comment voulez-vous sélectionner l'emplacement";
				case Trx.Location_LocationSaved :
					return "La position a été sauvegardée";
				case Trx.Location_LocSent :
					return "Lieu envoyé";
				case Trx.Location_ShareCurrentLoc :
					return "Partager la position actuelle";
				case Trx.Location_ShareLoc :
					return "Partagez votre position";
				case Trx.Location_ShowLocOnMap :
					return "Afficher l'emplacement sur la carte";
				case Trx.Location_UnableToSaveLoc :
					return "Impossible d'enregistrer la position. Réessayer";
				case Trx.Location_WhatsNameOfLoc :
					return "Quel est le nom de cet endroit";
				case Trx.Location_WhichLocToSend :
					return "Quel endroit voulez-vous envoyer";
				case Trx.Menu_History :
					return "Historique";
				// French order texts. Order_Quantity below is written out in full, unlike the
				// English abbreviation.
				case Trx.Order_ConfirmReceipt :
					return "Reçu de confirmation";
				case Trx.Order_ConfirmSepticRequest :
					return "Confirmer la demande du vidange";
				case Trx.Order_ModifyingOrder :
					return "Modification de la commande";
				case Trx.Order_OrderDelivery :
					return "Livraison de la commande";
				case Trx.Order_PleaseConfirmOrderDelivered :
					return "S'il vous plaît confirmer si vous avez livré la commande";
				case Trx.Order_PleaseConfirmOrderReceipt :
					return "S'il vous plaît confirmer si vous avez reçu votre commande";
				case Trx.Order_Quantity :
					return "Quantité";
				case Trx.Order_SelectSepticLoc :
					return "Choisissez l'emplacement du fosse vidange";
				case Trx.Order_SepticRequest :
					return "Demande du fosse vidange";
				case Trx.Order_YouHaveNoOrders :
					return "Vous n'avez pas d'ordres";
				// French taxi messages. They are grouped here rather than in English order, which
				// has no effect on lookup.
				case Trx.Taxi_CustomerCancelledTaxi :
					return "Le client a annulé la demande de taxi";
				case Trx.Taxi_CustomerPickupComplete :
					return "Le client a indiqué que l'enlèvement est terminé";
				case Trx.Taxi_SelectTaxiPickupLoc :
					return "Sélectionnez l'emplacement du taxi";
				case Trx.Taxi_TaxiDriverCancelled :
					return "Le chauffeur de taxi a annulé la demande";
				case Trx.Taxi_TaxiPickupComplete :
					return "Taxi indiqué que le ramassage est terminé";
				case Trx.Taxi_TaxiRequest :
					return "Demande de taxi";
				case Trx.Taxi_TaxiRequestFailed :
					return "La demande de taxi a échoué. Réessayer.";
				case Trx.Taxi_UnableToCancelTaxi :
					return "Impossible d'annuler le taxi. Veuillez réessayer.";
				case Trx.General_Accept :
					return "Acceptez";
				case Trx.General_Complete :
					return "compléter";
				case Trx.General_Pickup :
					return "Ramasser";
				// French call captions. Call_Ended below and General_Done above both return
				// "Terminé", so two different keys show the same word in French.
				case Trx.Call_Answer :
					return "Réponse";
				case Trx.Call_Answered :
					return "Répondu";
				case Trx.Call_Calling :
					return "En train d'appeler";
				case Trx.Call_Ended :
					return "Terminé";
				case Trx.Call_Hangup :
					return "Raccrocher";
				case Trx.Call_Mute :
					return "Muet";
				case Trx.Call_Ringing :
					return "En train de sonner";
				case Trx.Call_Speaker :
					return "haut parleur";
				case Trx.Call_TakeTaxiPhoto :
					return "Prendre une photo de taxi";
				case Trx.Call_UnableToStartCall :
					return "Impossible de démarrer l'appel. Réessayer";
				// French contact-handling captions. All seven Contacts_ keys used in English have
				// French literals here.
				case Trx.Contacts_AddToExistingContact :
					return "Ajouter au contact existant";
				case Trx.Contacts_CreateNewContact :
					return "Créer un nouveau contact";
				case Trx.Contacts_FirstName :
					return "Prénom";
				case Trx.Contacts_LastName :
					return "Nom de famille";
				case Trx.Contacts_LoadingContacts :
					return "Chargement des contacts";
				case Trx.Contacts_SelectContact :
					return "Sélectionnez un contact";
				case Trx.Contacts_UnableToSave :
					return "Impossible d'enregistrer les modifications de contact";
				case Trx.General_Amount :
					return "Montant";
				case Trx.General_ComingSoon :
					return "Arrive bientôt";
				case Trx.General_Custom :
					return "Douane";
				case Trx.General_Decline :
					return "refuser";
				case Trx.General_Failed :
					return "Échoué";
				case Trx.General_Help :
					return "aide et assistance";
				case Trx.General_HowToSelectPhoto :
					return "Comment voudriez-vous sélectionner la photo";
				case Trx.General_Offline :
					return "Hors ligne";
				case Trx.General_Online :
					return "En ligne";
				case Trx.General_Phone :
					return "Téléphone";
				case Trx.General_Processing :
					return "En traitement";
				case Trx.General_Product :
					return "Produit";
				case Trx.General_RequestSent :
					return "La demande a été soumise";
				case Trx.General_Submit :
					return "Soumettre";
				case Trx.General_TransactionCompleted :
					return "Transaction terminée avec succès";
				case Trx.Order_GeneralOrder :
					return "Ordre Général";
				case Trx.Payment_CreditCardCharged :
					return "Votre carte de crédit a été débitée";
				case Trx.Payment_NewCC :
					return "Nouvelle CC";
				case Trx.Payment_NewCreditCard :
					return "Nouvelle carte de crédit";
				case Trx.Payment_Payment :
					return "Paiement";
				case Trx.Payment_UseAvailableCredit :
					return "Utiliser le crédit disponible";
				case Trx.Store_StoreOrder :
					return "Commande en magasin";
				// French top-up texts. Topup_ExceedsAvailableBalance and Topup_AvailableBalance
				// have no case here and fall back to English with an asterisk.
				case Trx.Topup_CarrierNotSelected :
					return "Quelque chose s'est mal passé. Aucun transporteur sélectionné";
				case Trx.Topup_CCChargedUseOrTransfer :
					return "Votre carte de crédit a été chargée. Vous pouvez utiliser le crédit disponible pour les appels internationaux ou le transférer à une autre personne.";
				case Trx.Topup_CheckPhoneNum :
					return "S'il vous plaît vérifier le numéro de téléphone";
				// Topup_Credit and Topup_CreditAmount again share one literal, as in English, but
				// each must be edited separately.
				case Trx.Topup_Credit :
					return "Montant du crédit";
				case Trx.Topup_CreditAmount :
					return "Montant du crédit";
				case Trx.Topup_mynum :
					return "Mon #";
				case Trx.Topup_NoProductsForCarrier :
					return "Désolé, nous n'avons aucun produit pour le transporteur sélectionné.";
				case Trx.Topup_PhoneNumberNoMatchProduct :
					return "Le produit sélectionné ne correspond pas au numéro de téléphone";
				// PIN is identical in both languages. It is listed so the French result carries no
				// asterisk.
				case Trx.Topup_PIN :
					return "PIN";
				case Trx.Topup_TopupFailed :
					return "Nous ne pouvons pas terminer la recharge. Veuillez réessayer plus tard";
				case Trx.Topup_WhatIsPhoneNumber :
					return "Quel est le numéro de téléphone";
				case Trx.Topup_WhichProduct :
					return "Quel produit";
				// French tow prompts. They cover the same eight Tow_ keys as the English table.
				case Trx.Tow_ConfirmTowRequest :
					return "Confirmer la demande de remorquage de voiture";
				case Trx.Tow_DescribeAuto :
					return "Décrivez la voiture";
				case Trx.Tow_PictureOfCar :
					return "Image de voiture";
				case Trx.Tow_ProvidePicture :
					return "S'il vous plaît fournir une photo de la voiture";
				case Trx.Tow_ProvidePictureOrSkip :
					return "S'il vous plaît fournir une photo de la voiture, ou sauter pour fournir une description";
				case Trx.Tow_SelectDest :
					return "Sélectionnez le lieu de destination de votre voiture";
				case Trx.Tow_SelectPickupLoc :
					return "Sélectionnez le lieu de prise en charge";
				case Trx.Tow_TowRequest :
					return "Demande de remorquage";
				case Trx.Pharmacy_PharmacyOrder :
					return "Commande a partir de pharmacie";
				case Trx.General_Large :
					return "Grand";
				case Trx.General_Small :
					return "Petite";
				case Trx.Delivery_EnterActualWeight :
					return "Entrez le poids réel";
				case Trx.Delivery_SelectWeight :
					return "Veuillez sélectionner un poids estimé";
				case Trx.Delivery_WhatPackageWeight :
					return "Quel est le poids du colis?";
				case Trx.General_EnterValueHere :
					return "Entrez la valeur ici ...";
				// Full French month names, listed alphabetically by key rather than in calendar
				// order. Switch order does not matter, and all twelve months are present.
				case Trx.Month_April :
					return "avril";
				case Trx.Month_August :
					return "août";
				case Trx.Month_December :
					return "décembre";
				case Trx.Month_February :
					return "février";
				case Trx.Month_January :
					return "janvier";
				case Trx.Month_July :
					return "juillet";
				case Trx.Month_June :
					return "juin";
				case Trx.Month_March :
					return "Mars";
				case Trx.Month_May :
					return "Mai";
				case Trx.Month_November :
					return "novembre";
				case Trx.Month_October :
					return "octobre";
				case Trx.Month_September :
					return "septembre";
				// French month abbreviations vary in length, for example "Févr" and "Sept" have
				// four letters while "Nov" has three. A layout should not assume a fixed width the
				// way the English three-letter forms might suggest.
				case Trx.MonthAbbr_Apr :
					return "Avr";
				case Trx.MonthAbbr_Aug :
					return "Août";
				case Trx.MonthAbbr_Dec :
					return "Déc";
				case Trx.MonthAbbr_Feb :
					return "Févr";
				case Trx.MonthAbbr_Jan :
					return "Janv";
				case Trx.MonthAbbr_Jul :
					return "Juil";
				case Trx.MonthAbbr_Jun :
					return "Juin";
				case Trx.MonthAbbr_Mar :
					return "Mars";
				case Trx.MonthAbbr_May :
					return "Mai";
				case Trx.MonthAbbr_Nov :
					return "Nov";
				case Trx.MonthAbbr_Oct :
					return "Oct";
				case Trx.MonthAbbr_Sep :
					return "Sept";
				case Trx.Septic_SelectSize :
					return "Choisir la taille du camion septique";
				// French taxi ride texts. The ride-type keys Taxi_Private, Taxi_RideShare and
				// Taxi_SelectRideType are all covered here.
				case Trx.Taxi_CustomerRideComplete :
					return "Le client a indiqué que le trajet en taxi est terminé";
				case Trx.Taxi_Private :
					return "Privé";
				case Trx.Taxi_RideComplete :
					return "voyage terminé";
				case Trx.Taxi_RideShare :
					return "voyage partagé";
				case Trx.Taxi_SelectRideType :
					return "Sélectionnez le type de taxi";
				case Trx.General_Other :
					return "Autre";
				// Same text as the English entry. It is listed so French shows this caption
				// without the fallback marker.
				case Trx.Payment_OrangeMoney :
					return "Orange Money";
				case Trx.Delivery_ConfirmPickup :
					return "Confirmer le ramassage";
				case Trx.Delivery_ProvideContactInfo :
					return "Veuillez fournir vos coordonnées";
				case Trx.Delivery_TakePickupPicture :
					return "Prendre une photo de l'élément de ramassage";
				case Trx.General_AddNotes :
					return "Ajouter des notes";
				case Trx.Payment_Cash :
					return "espèces";
				case Trx.Payment_SelectPaymentLocation :
					return "Où voulez-vous payer?";
				case Trx.Payment_SelectPaymentMethod :
					return "Comment aimeriez-vous payer?";
				// Total matches the English word and is listed only to avoid the "*" prefix.
				case Trx.Payment_Total :
					return "Total";
				case Trx.Location_DeliveryLocation :
					return "Lieu de livraison";
				case Trx.Location_PickupLocation :
					return "Emplacement de ramassage";
				case Trx.Location_FromToLocMustBeDifferent :
					return "les emplacements doivent être différents 'de' et 'A'";
				case Trx.Delivery_TakeDeliveryPicture :
					return "Prenez une photo de preuve de livraison";
				// French filter and list captions. General_All, General_Status and General_Type
				// sit together here but are independent keys.
				case Trx.General_All :
					return "Tout";
				case Trx.General_AutoPicture :
					return "Image automatique";
				case Trx.General_Change :
					return "Changer";
				case Trx.General_ChangePicture :
					return "Changer l'image";
				case Trx.General_Filter :
					return "Filtrer";
				case Trx.General_MaxDate :
					return "Date maximum";
				case Trx.General_MinDate :
					return "Date minimum";
				case Trx.General_Status :
					return "Statut";
				case Trx.General_TBD :
					return "À déterminer";
				case Trx.General_Type :
					return "Genre";
				case Trx.Location_LocationNotCovered :
					return "Le lieu que vous avez sélectionné n'est pas couvert par notre service.";
				case Trx.Payment_DidYouCollectPayment :
					return "Avez-vous perçu le paiement?";
				// French activation and chat texts. Chat_UnableToRecord has no case here and comes
				// back as "*Unable to record message".
				case Trx.AppActivation_InvalidCode :
					return "Le code que vous avez entré n'est pas correct";
				case Trx.Chat_Subject :
					return "Sujet";
				case Trx.Chat_WhatChatSubject :
					return "Quelle est votre demande?";
				case Trx.Delivery_SizeOtherWillbeContacted :
					return "Vous serez contacté par le service clientèle pour obtenir plus de détails sur le paquet";
				case Trx.Error_PhoneNotQuaroTro :
					return "Le numéro de téléphone n'est pas un numéro de QuaroTro";
				case Trx.General_Accepted :
					return "Accepté";
				case Trx.General_CallDriver :
					return "Appeler le chauffeur";
				case Trx.General_ContactCustomer :
					return "Contacter le client";
				case Trx.General_Continue :
					return "Continuer";
				case Trx.General_Delete :
					return "Effacer";
				case Trx.General_HowWasService :
					return "Comment était le service?";
				case Trx.General_Select :
					return "Sélectionner";
				case Trx.General_Shared :
					return "partagé";
				case Trx.Location_ConfirmDelete :
					return "Êtes-vous sûr de vouloir supprimer cet emplacement?";
				case Trx.Menu_CashOut :
					return "Retrait";
				case Trx.Order_OrderNumber :
					return "Numéro de commande";
				case Trx.Order_OrderNumberInvalid :
					return "Numéro de commande invalide";
				case Trx.Order_OrderSharedWithYou :
					return "Une commande a été partagée avec vous.";
				case Trx.Order_ShareOrder :
					return "Partager la commande";
				case Trx.Order_ShareOrderUserType :
					return "Quel est le rôle de cette personne?";
				case Trx.OrderStatus_Created :
					return "Créé";
				case Trx.OrderStatus_DrivingToPickup :
					return "Conduire pour ramasser";
				case Trx.OrderStatus_OrderBeingProcessed :
					return "Votre commande est en traitement. Vous pouvez continuer à attendre ou à faire autre chose. Vous pouvez également vérifier le statut de «Mes commandes».";
				case Trx.Settings_AutoType :
					return "Type automatique";
				case Trx.Settings_DOB :
					return "Date de naissance";
				case Trx.Signup_DriverInfo :
					return "Information du conducteur";
				case Trx.Signup_PictureAuto :
					return "Photo du véhicule";
				case Trx.Signup_PictureDriver :
					return "Photo du conducteur";
				// These two signup messages carry the same embedded contact details as their
				// English counterparts, copied into separate literals.
				case Trx.Signup_SignupDeclined :
					return "Votre demande d'inscription a été refusée. Si vous avez des questions, s'il vous plaît visitez notre bureau. Sample Plaza No 1 - Sampletown, +000000000000.";
				case Trx.Signup_SignupPending :
					return "Votre demande d'inscription est en cours de traitement. S'il vous plaît visitez notre bureau pour compléter l'inscription. Sample Plaza No 1 - Sampletown, +000000000000.";
				case Trx.Signup_WhatAutoClass :
					return "Quel type de véhicule avez-vous?";
				case Trx.Signup_WhatService :
					return "Quel service demandez-vous?";
				// French upgrade notice. It puts its two sentences in the opposite order to the
				// English message.
				case Trx.AppActivation_AppUpgradeRequired :
					return "S'il vous plaît mettre à jour votre application. Une nouvelle version est disponible.";
				case Trx.Call_Calls :
					return "Appels";
				// General_TucTuc matches the English text, while General_Scooter is absent here
				// and falls back to "*Scooter".
				case Trx.General_TucTuc :
					return "Tuc Tuc";
				case Trx.General_Van :
					return "Fourgon";
				// Only the order share texts have French cases. The location share and app share
				// keys fall back to English with an asterisk.
				case Trx.Order_ShareOrderMsgNonQuaroTro :
					return "Une commande quarotro a été partagée avec vous. S'il vous plaît télécharger l'application quarotro pour voir la commande. http://quarotro.example/app.php";
				case Trx.Order_ShareOrderSubjectNonQuaroTro :
					return "Commande partagée";
				case Trx.AppActivation_AreaNotCovered :
					return "L'application n'est pas disponible dans vos régions pour le moment. Veuillez vérifier à nouveau plus tard";
				// French entries for the lower-case enum members transfer and cash_in.
				case Trx.transfer :
					return "Transfert";
				case Trx.cash_in :
					return "Encaissement";
				case Trx.General_Collected :
					return "Récupéré";
				case Trx.General_ConfirmAndPay :
					return "Confirmer et payer";
				// The last French entries, matching the last two English ones.
				case Trx.Shop_AddToCart :
					return "Ajouter au panier";
				case Trx.Shop_CartEmpty :
					return "Votre panier est vide";

				// Worked example: Trx.General_Promotions has no French case and no French
				// override, so GetEnglishText returns "Promotions" (or its English override) and
				// this line returns "*Promotions". A key unknown to both tables comes back as
				// "*???".
				default: return "*" + GetEnglishText(trx);
			}
        }

        /// <summary>
        /// Public static and neither const nor readonly, so any code can reassign it while the app
        /// runs. It is not read or written in this file, and its value plays no part in either
        /// lookup.
        /// </summary>
        public static long UnixTimeVersion = 1558884713;
    }
}
