/*
 * Acts as the shared Xamarin.Forms application object for every AppTypes variant. The constructor
 * wires MessagingCenter subscriptions, the SIP phone and location tracking. StartApp shows a
 * launch page and asks the server for the init view, and GetAppInitViewResponse then loads store,
 * location, country and tile data before building the MasterDetailPage shell. Push notifications
 * are handled at once by RemoteNotificationReceived while the app is foreground and initialized;
 * otherwise they wait in NotificationQueue until DisplayPendingNotifications replays them, with
 * modal pages collected in PendingModalDisplayPages and shown one at a time. Nearly all state is
 * static and shared across these paths, so GotoPage, GotoMainPage and the order handlers rely on
 * MasterDetailPage having been built first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using Syncfusion.Licensing;
using System.Timers;
using Xamarin.Forms.Maps;

namespace ZendeTo
{
	public class BaseApp : Application
	{
		/// <summary>
		/// Resolved from DependencyService in the constructor; the lifecycle and notification
		/// methods below call DependencyService.Get&lt;ISIPPhone&gt; again instead of reading this
		/// field.
		/// </summary>
		public static ISIPPhone sipPhone;

		/// <summary>
		/// Tile groups passed to each TilePage built in this class; SetTileStatus changes their
		/// tiles in place from the server's TileStatus list.
		/// </summary>
		public static List<TileGroup> TileGroups = new List<TileGroup>();

		public static string BackendUrl = "https://api2.backend.example/";

		/// <summary>
		/// Cleared by the constructor and by StartApp(restart: true), and set to true once the main
		/// page is installed; it gates live notification handling and the init-view retry.
		/// </summary>
		public static bool initialized = false;
		
		/// <summary>
		/// Also copied into AccountInfo.AppType by the constructor. BE skips the server init call
		/// in StartApp, and Driver selects driver order lists and signup pages.
		/// </summary>
		public static AppTypes AppType = AppTypes.Customer;

		/// <summary>
		/// Root navigation shell, built in StartApp for BE or in GetAppInitViewResponse otherwise;
		/// GotoPage, GotoMainPage and the SharedOrder alert dereference it.
		/// </summary>
		public static MasterDetailPage MasterDetailPage;

		/// <summary>
		/// Cache of permission categories known to be granted; PermissionGranted checks it before
		/// asking the platform, and the code here only ever adds entries to it.
		/// </summary>
		public static List<PermissionCategories> GrantedPermissions = new List<PermissionCategories>();
		/// <summary>
		/// Steps run in order: the instance is published as SharedInstance, AppType is copied
		/// before anything reads it, and the message subscriptions are in place before the SIP
		/// phone and AccountInfo are created.
		/// </summary>
		public BaseApp (AppTypes appType)
		{
			Logger.Log (LogLevel.Info, "******* Creating new BaseApp Instance *********");
			initialized = false;
			// The most recently constructed instance becomes the sender used by
			// SendToMessageCenter.
			SharedInstance = this;
			string key = "YOUR_SYNCFUSION_LICENSE_KEY";
			// Syncfusion expects the license to be registered before any of its controls are
			// created, so this runs ahead of any page construction.
			SyncfusionLicenseProvider.RegisterLicense(key);

			AppType = appType;
			AccountInfo.AppType = appType;
			Xamarin.FormsBook.Toolkit.Toolkit.Init ();
			Xamarin.FormsBook.Toolkit.Maps.Toolkit.Init ();
			// Each subscription maps a named message to a handler below; the APICall sender and
			// the parsed JSON body are passed through unchanged.
			MessagingCenter.Subscribe<APICall,JsonObj>(this, "APIResponseGetItemsFromList", (sender, json) => { HandleAction(sender,json); });
			MessagingCenter.Subscribe<APICall,JsonObj>(this, "APIResponseGetSubItems", (sender, json) => { GetSubItemsResponse(sender,json); });
			MessagingCenter.Subscribe<APICall,JsonObj>(this, "APIResponseGetAppInitView", (sender, json) => { GetAppInitViewResponse(sender,json); });

			// Push payloads posted by AccountInfo go through RemoteNotificationReceivedMessage,
			// which chooses between handling them now and queuing them.
			MessagingCenter.Subscribe<AccountInfo, JsonObj>(this, "RemoteNotificationReceivedJson", (sender, json) => { RemoteNotificationReceivedMessage(sender,json); });
			MessagingCenter.Subscribe<BaseActiveCall, string>(this, "CallStatus", (sender, status) => { CallStatus(sender, status); });
			// An incoming SIP call raises a modal call page; see IncomingCall.
			MessagingCenter.Subscribe<BaseActiveCall>(this, "IncomingCall", (sender) =>  { IncomingCall(sender); });
			Logger.Log (LogLevel.Info, "Base App subscribed to messages");
			LocationTracking.LocationTracker = new LocationTracking ();
			// SetTransport runs right after resolving the phone, so any later register call
			// already uses AccountInfo.SIPTransport.
			sipPhone = DependencyService.Get <ISIPPhone>();
			sipPhone.SetTransport (AccountInfo.SIPTransport);
			accountInfo = new AccountInfo ();
			// Resize makes the Android window shrink above the soft keyboard instead of panning,
			// so fields near the bottom stay visible.
			Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this, Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
		
		}

		private void CallStatus(BaseActiveCall call,string status) {
		}

		public static AccountInfo accountInfo;

		/// <summary>
		/// Handles a notification immediately only when the app is foreground and initialized,
		/// passing the inner data object. Otherwise it queues title, body, sender and data under
		/// the notification id for DisplayPendingNotifications. After live handling, any queued
		/// copy with the same id is removed so a later replay does not repeat it. Example: a
		/// payload without idNotification yields 0, so queued entries whose Id is 0 are removed.
		/// </summary>
		private void RemoteNotificationReceivedMessage(AccountInfo arg1, JsonObj json) {
			var title = json.getString ("title","");
			var body = json.getString("body","");
			var from = json.getString("from","");
			var data = json.getJson("data");
			int IdNotification = data.getInt("idNotification", 0);

			// This flag is read from the outer payload, not from data.
			bool LaunchedFromNotification = json.getBoolean ("LaunchedFromNotification", false);
			Logger.Log (LogLevel.Info, "Notification Id="+ IdNotification);
			if (AppIsForeground && initialized) {
				Logger.Log(LogLevel.Info, "Notification App is Open"+ (LaunchedFromNotification? ", Launched from Notification": ""));
				RemoteNotificationReceived (data, LaunchedFromNotification);
				NotificationQueue.Notifications.RemoveAll (n => n.Id == IdNotification);
			} else {
				Logger.Log (LogLevel.Info, "Adding Notification to pending queue");
				NotificationQueue.Add (title, body, from, data, (long)IdNotification);
			}
		}

		/// <summary>
		/// Shows a LaunchPage straight away. For non-BE apps it then requests the init view, whose
		/// reply reaches GetAppInitViewResponse and installs the real page. For BE it builds the
		/// tile shell at once with no server data. restart = true clears initialized so that the
		/// reply is treated as a first start.
		/// </summary>
		public void StartApp(bool restart=false) {

			if (restart)
				initialized = false;

			MainPage = new LaunchPage (LaunchPageIcon, Translation.GetText(Trx.General_Initializing));

			if (AppType != AppTypes.BE) {
				AccountInfo.AppGetInitView (AppType);
			} else {
				initialized = true;
				TilePage tp = new TilePage(TileGroups);
				MasterDetailPage = new CartMasterDetailPage() { 
					Master = new MenuPage(), 
					Detail = new BaseNavigationPage(tp)
				};
				Application.Current.MainPage = MasterDetailPage;
			}
		}

		/// <summary>
		/// Response to GetItemsFromList: merges groups and items into StoreGroup but, unlike
		/// GetSubItemsResponse, neither flags a group as retrieved nor sends StoreItemsUpdated.
		/// </summary>
		private void HandleAction(APICall obj, JsonObj json) {
			
			StoreGroup.AddItems (json.getArray("groups"), json.getArray("items"));
		}

		/// <summary>
		/// Returns true when a system banner should be shown for a push payload. Most types show
		/// only while the app is in the background. StartPostingLocation, StopPostingLocation and
		/// unknown types return false, and SMS and WebPromo return true in either state. The type
		/// comes from the nested data object.
		/// </summary>
		public static bool DisplaySystemNotificationForAlert(JsonObj apn) {
			
			var title = apn.getString("title","");
			var body = apn.getString("body","");
			var from = apn.getString("from","");
			JsonObj data = apn.getJson ("data");
			var LaunchedFromNotification = data.getBoolean("LaunchedFromNotification", true);
			var msgType = data.getString("msgType","");

			System.Console.WriteLine ("DisplaySystemNotificationForAlert - App Received APN: " + msgType);

			// Example: a FriendLocation push gives true when backgrounded and false when
			// foreground.
			switch (msgType) {
			case "FriendLocation":
				if (!AppIsForeground)
					return true;
				else
					return false;

			// Every listed updateType except StatusUpdate shows only in the background, the same
			// as the default branch.
			case "OrderUpdate":
				var updateType = data.getString ("updateType", "");

				switch (updateType) {

				case "CustomerTaxiRequest":
					if (!AppIsForeground)
						return true;
					else
						return false;

				case "CustomerCancelTaxi":
					if (!AppIsForeground)
						return true;
					else
						return false;

				case "CustomerTaxiPickup":
					if (!AppIsForeground)
						return true;
					else
						return false;

				case "TaxiRequest":
					if (!AppIsForeground)
						return true;
					else
						return false;

				case "CancelTaxi":
					if (!AppIsForeground)
						return true;
					else
						return false;

				case "TaxiPickup":
					if (!AppIsForeground)
						return true;
					else
						return false;

				case "TaxiRideComplete":
					if (!AppIsForeground)
						return true;
					else
						return false;

				case "DriverDelivery":
					if (!AppIsForeground)
						return true;
					else
						return false;

				case "DeliveryOrder":
					if (!AppIsForeground)
						return true;
					else
						return false;

				case "OrderOffer":
					if (!AppIsForeground)
						return true;
					else
						return false;

				case "SharedOrder":
					if (!AppIsForeground)
						return true;
					else
						return false;

				// In the foreground this case applies the status itself, sends OrderStatusUpdate
				// and still returns true. The cached customer order takes precedence: the driver
				// copy changes only when no customer order with that id is cached. Example:
				// updateValue 3 with idOrder 42 sets the cached order 42 to (OrderStatus)3. A
				// missing value (-1) or 0 leaves the status unchanged, but the message is still
				// sent.
				case "StatusUpdate":
					if (!AppIsForeground)
						return true;
					else {
						Logger.Log (LogLevel.Info, "Order Status Update Notification");

						var updateValue = data.getInt("updateValue", -1);
						var idOrder = data.getInt("idOrder", 0);
						if (updateValue > 0) {

							GenericOrder order = GenericOrder.GetOrder (idOrder, OrderListType.Customer);
							GenericOrder driverOrder = GenericOrder.GetOrder (idOrder, OrderListType.Driver);
							if (order != null) {
								order.Status = (OrderStatus)updateValue;
							} else {
								if (driverOrder != null)
									driverOrder.Status = (OrderStatus)updateValue;
							}
						}
						MessagingCenter.Send<AccountInfo, long> (AccountInfo.sharedInstance, "OrderStatusUpdate", idOrder);
						return true;
					}

				default:
					if (!AppIsForeground)
						return true;
					else
						return false;
				}

			// Location start and stop requests never produce a banner in either state.
			case "StartPostingLocation":
				if (!AppIsForeground)
					return false;
				else
					return false;
				
			case "StopPostingLocation":
				if (!AppIsForeground)
					return false;
				else
					return false;

			// In the foreground a chat banner is suppressed only when the visible ChatPage shows
			// the same conversation. Example: idChat 17 while conversation 17 is open returns
			// false; idChat 18, or no open chat page, returns true.
			case "ChatMsg":
				Logger.Log (LogLevel.Info, "ShouldDisplaySystemNote: Checking.");
				if (!AppIsForeground)
					return true;
				else {
					Logger.Log (LogLevel.Info, "ShouldDisplaySystemNote: App is foreground.");
					var refId = data.getLong ("idChat", 0);

					ChatPage chatPage = ChatPage.ShownInstance;
					if (chatPage != null) {
						Conversation active = chatPage.conversation;

						if (refId == active.Id)
							return false;
					}
					return true;
				}

			case "SMS":
				return true;

			case "WebPromo":
				if (!AppIsForeground)
					return true;
				else
					return true;

			default:
				if (!AppIsForeground)
					return false;
				else
					return false;
			}
		}
		/// <summary>
		/// Acts on a notification's data object according to msgType. With QueueModals true, as
		/// DisplayPendingNotifications passes it, modal pages are added to PendingModalDisplayPages
		/// instead of being pushed, so replayed notifications appear one after another later.
		/// FriendLocation and WebPromo report the notification id back through ConfirmNotification.
		/// </summary>
		public static void RemoteNotificationReceived(JsonObj json, bool LaunchedFromNotification = false, bool QueueModals = false) {

			var msgType = json.getString("msgType","");
			long idNotification = json.getLong ("idNotification",0);

			System.Console.WriteLine ("RemoteNotificationReceived - App Received APN: " + msgType);

			switch (msgType) {
			case "FriendLocation":
				// Missing coordinates default to 0, 0.
				ShowFriendLocation (new Xamarin.Forms.Maps.Position(json.getDouble("locLat",0), json.getDouble("locLng", 0)), json.getString ("FromPhone", ""), QueueModals);
				APICall.Call("ConfirmNotification", "&id=" + idNotification);
				break;

			case "OrderUpdate":
				OrderUpdate (json, QueueModals);
				break;

			case "StartPostingLocation":
				// Location posting is started and stopped with the SystemRequest event.
				LocationTracking.StartPostingPosition(PostLocationEvent.SystemRequest);
				break;

			case "StopPostingLocation":
				LocationTracking.StopPostingPosition(PostLocationEvent.SystemRequest);
				break;

			// Re-registers SIP on a voip push, setting the transport first in the same way as
			// OnStart and OnResume.
			case "voip":
				Logger.Log(LogLevel.Info, "Processing voip notification.");
				DependencyService.Get<ISIPPhone>().SetTransport (AccountInfo.SIPTransport);
				DependencyService.Get<ISIPPhone>().register ();
				break;

			case "WebPromo":
				//Load the URL
				APICall.Call("ConfirmNotification", "&id=" + idNotification);

				var url = json.getString("url", "");
				// The notification is confirmed even when the url is empty; an empty url only
				// skips the promo page.
				if (url.Length > 0) {

					PromoPage page = new PromoPage (url);

					if (QueueModals) {
						PendingModalDisplayPages.Add (page);
					} else {
						// Modal pushes are marshalled onto the UI thread because notifications can
						// arrive from other threads.
						Device.BeginInvokeOnMainThread (async () => {
							await ShowModalPage (page, true);
						});
					}
				}
				break;

			// When the visible ChatPage already shows this conversation, the message is appended
			// to it and the method returns, so no notification or navigation happens.
			case "ChatMsg":
				var chatId = json.getLong ("idChat", 0);

				ChatPage chatPage = ChatPage.ShownInstance;
				if (chatPage != null) {
					Conversation chatConversation = chatPage.conversation;

					if (chatId == chatConversation.Id) {
						// The payload is flagged as incoming before a ChatMessage is built from
						// the same JSON.
						json.AddBool("incoming", true);
						Device.BeginInvokeOnMainThread (() => {
							Logger.Log(LogLevel.Info, "Adding new chat message to active chatpage");
							chatConversation.ChatMessages.Add (new ChatMessage (json));
							chatPage.ScrollToEnd();
						});
						return;
					
					}
				}

				//Display new message as a local notification
				if (LaunchedFromNotification) {
					
					// Chosen navigation: toAdmin chats open admin alerts at idAlert. Chats with
					// refType equal to ReferenceType.Order open the order list at idRef with an
					// OrderChat action for this chat, using the driver list in the driver app. Any
					// other chat opens the customer-to-admin chat list.
					Device.BeginInvokeOnMainThread (() => {
						Logger.Log(LogLevel.Info, "RemoteNotificationReceived - Chat Launched from Notification");
	
						var toAdmin = json.getBoolean ("toAdmin", false);
	
						long refId;
	
	
						if (toAdmin) {
							refId = json.getLong ("idAlert", 0);
							//we are sending to admin
							BaseApp.GotoPage (new AdminAlertsPage (refId));
						} else {
							var refType = json.getInt ("refType",0);
							refId = json.getLong ("idRef",0);
	
							if (refType == (int)ReferenceType.Order) {
								BaseApp.GotoPage (new BaseOrderListPage (ListRecordsType.All, AppType==AppTypes.Driver?OrderListType.Driver:OrderListType.Customer, refId,  new PerformAction {  ActionType= ActionType.OrderChat, ActionParam1=chatId}));
							} else {
								BaseApp.GotoPage (new ChatListPage (chatId, ConversationParty.Customer, ConversationParty.Admin));
							}
						}
					});
				} else {
					// When the app was not launched from the notification, the message becomes a
					// local notification on Android; on other platforms it is only built and
					// logged.
					ChatMessage msg = new ChatMessage (json);
					Logger.Log (LogLevel.Info, "Chat Message logged");

					if (DeviceDependent.IsAndroid ()) {
						// The whole payload is passed as the notification's data string, with id
						// 0.
						DependencyService.Get<INotification> ().DisplayLocalNotification (new Notification ("QuaroTro", msg.GetNotificationText(), "", json.GetJsonString (), 0));
					}
				}
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Uses the same pattern as the other modal notifications: queue the page when QueueModals
		/// is set, otherwise push it on the UI thread.
		/// </summary>
		public static void ShowFriendLocation(Position pos, string phone, bool QueueModals) {
			var page = new FriendLocationNotificationPage (pos, phone);
			if (QueueModals) {
				PendingModalDisplayPages.Add (page);
			} else {
				Device.BeginInvokeOnMainThread (async () => {
					await ShowModalPage (page, true);
				});
			}
		}
		/// <summary>
		/// Runs as async void, so callers such as OrderUpdate and GetOrderResponse return before it
		/// finishes. Both cached copies of the order are looked up first. The driver-facing taxi,
		/// delivery and offer cases refetch the driver copy with GetOrFetchOrderAsync and stop if
		/// nothing comes back, while the customer-facing cases use the cached customer order
		/// directly.
		/// </summary>
		public static async void handleOrderUpdateAsync(String updateType, long idOrder, JsonObj json, bool QueueModals = false) {

			GenericOrder order = GenericOrder.GetOrder (idOrder, OrderListType.Customer);
			GenericOrder driverOrder = GenericOrder.GetOrder (idOrder, OrderListType.Driver);

			Logger.Log (LogLevel.Info, "Handling Order Update " + updateType);
			switch (updateType) {
			case "CustomerTaxiRequest":
				// After the fetch, the taxi direction page is built on the UI thread and
				// TaxiRequested is then sent to BaseApp subscribers.
				driverOrder = await GenericOrder.GetOrFetchOrderAsync (idOrder, OrderListType.Driver);
				if (driverOrder == null) break;

				Device.BeginInvokeOnMainThread (() => {
				TaxiMapDirectionTaxi page = new TaxiMapDirectionTaxi (driverOrder.Id, driverOrder.Loc.position);
				if (QueueModals) {
					PendingModalDisplayPages.Add (page);
				} else {
					OtherExtensions.DoNotAwait (ShowModalPage (page, true));
				}

				SendToMessageCenter ("TaxiRequested");
				});
				break;

			// These cases only broadcast, with Application.Current as sender, for any page that
			// subscribed to the name.
			case "CustomerCancelTaxi":
				MessagingCenter.Send<Application> (Xamarin.Forms.Application.Current, "CustomerCancelTaxi");
				break;

			case "CustomerTaxiPickup":
				MessagingCenter.Send<Application> (Xamarin.Forms.Application.Current, "CustomerTaxiPickup");
				break;

			// Builds the customer's arriving page from the cached customer order's id and driver
			// id, then sends TaxiRequested as well.
			case "TaxiRequest":
				Device.BeginInvokeOnMainThread (() => {
				CustomerTaxiArrivingPage cPage = new CustomerTaxiArrivingPage(order.Id, order.DriverId);
					if (QueueModals) {
						PendingModalDisplayPages.Add (cPage);
					} else {
						OtherExtensions.DoNotAwait(ShowModalPage(cPage));
					}
				
				SendToMessageCenter("TaxiRequested");
				});
				break;

			case "CancelTaxi":
				MessagingCenter.Send<Application> (Xamarin.Forms.Application.Current, "CancelTaxi");
				break;

			case "TaxiPickup":
				MessagingCenter.Send<Application> (Xamarin.Forms.Application.Current, "TaxiPickup");
				break;

			// Shows a rating view; a chosen rating is posted to RateActivity with the order id,
			// and cancelling only logs.
			case "TaxiRideComplete":
                Logger.Log(LogLevel.Info, "Showing Rating View2");

                Device.BeginInvokeOnMainThread (() => {                
					Logger.Log (LogLevel.Info, "Showing Rating View");

					RateView rv = new RateView("How was your Taxi Ride?", rating => {
						Logger.Log (LogLevel.Info, "Rating=" + rating);
						APICall.Call ("RateActivity", "&OrderId=" + order.Id + "&rating=" + rating);
					}, () => {
						Logger.Log (LogLevel.Info, "Cancelled");
					});
					rv.Show (false);
				});
				break;

			// Opens the customer order detail page in its ConfirmDelivery mode.
			case "DriverDelivery":
				var page3 = new OrderDetailPage (order, OrderListType.Customer, OrderDetailPageType.ConfirmDelivery);
				if (QueueModals) {
					PendingModalDisplayPages.Add (page3);
				} else {
					Device.BeginInvokeOnMainThread (async () => {
						await ShowModalPage (page3, true);
					});
				}
				break;

			// ConfirmNotification is sent only on the immediate-display path; a queued page is not
			// confirmed here.
			case "DeliveryOrder":
                    Logger.Log(LogLevel.Info, "Showing DeliveryOrder Notification");

				driverOrder = await GenericOrder.GetOrFetchOrderAsync (idOrder, OrderListType.Driver);
				if (driverOrder != null) {
                    var page4 = new NotificationRequestDelivery(driverOrder.Loc.position, driverOrder.Id, PageTerminationMethod.ModalPop);
                    if (QueueModals) {
						PendingModalDisplayPages.Add (page4);
					} else {
						Device.BeginInvokeOnMainThread (() => {
							OtherExtensions.DoNotAwait (ShowModalPage (page4, true));
                            APICall.Call("ConfirmNotification", "&type=16&idref=" + driverOrder.Id);
						});
					}
				}
				break;

			// The offer page type depends on the fetched order: DeliveryOrder gets the delivery
			// offer page, and any other order gets the generic offer page.
			case "OrderOffer":
                    Logger.Log(LogLevel.Info, "Showing DeliveryOrderOffer Notification");

				driverOrder = await GenericOrder.GetOrFetchOrderAsync (idOrder, OrderListType.Driver);
				if (driverOrder == null) break;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Page offerPage;
                        DeliveryOrder dOrder = driverOrder as DeliveryOrder;
                        if (dOrder == null)
                            offerPage = new NotificationGenericOrderOfferPage(driverOrder.Loc.position, driverOrder, PageTerminationMethod.ModalPop);
                        else
                            offerPage = new NotificationDeliveryOfferPage(driverOrder.Loc.position, dOrder, PageTerminationMethod.ModalPop);

                        if (QueueModals)
                        {
                            PendingModalDisplayPages.Add(offerPage);
                        }
                        else
                        {
                            OtherExtensions.DoNotAwait(ShowModalPage(offerPage, true));
                        }
                    });
                    break;

			// DisplayAlert returns true for the View button. ConfirmNotification is sent whichever
			// button is chosen, and only View opens the order detail.
			case "SharedOrder":
                    Logger.Log(LogLevel.Info, "Showing Shared Order Notifcation");
                    Device.BeginInvokeOnMainThread(async () => {
                        bool res = await MasterDetailPage.DisplayAlert(Translation.GetText(Trx.General_Shared), Translation.GetText(Trx.Order_OrderSharedWithYou), Translation.GetText(Trx.General_View), Translation.GetText(Trx.General_OK));

                        APICall.Call("ConfirmNotification", "&type=7&idref=" + order.Id);
                        if (res)
                            OtherExtensions.DoNotAwait(ShowModalPage(new OrderDetailPage(order, OrderListType.Customer), true));
                    });
                    break;
				

			// Same status handling as in DisplaySystemNotificationForAlert, but applied whether or
			// not the app is in the foreground.
			case "StatusUpdate":
                    Logger.Log(LogLevel.Info, "Order Status Update Notification");

				var updateValue = json.getInt("updateValue", -1);
					if (updateValue > 0) {
						
						if (order != null) {
							order.Status = (OrderStatus)updateValue;
						} else {
							if (driverOrder != null)
								driverOrder.Status = (OrderStatus)updateValue;
						}
					}
				MessagingCenter.Send<AccountInfo, long> (AccountInfo.sharedInstance, "OrderStatusUpdate", idOrder);
                    break;
			}
		}

		/// <summary>
		/// Requires a positive idOrder; zero or missing ids are logged and dropped. Only the
		/// customer list is checked here. When no customer order is cached, GetOrder is called with
		/// updateType as returnAction, so that GetOrderResponse can resume the update once the
		/// orders are stored. Example: TaxiRequest for order 42 in the driver app sends
		/// &amp;returnAction=TaxiRequest&amp;idOrder=42&amp;driver=1.
		/// </summary>
		public static void OrderUpdate(JsonObj json, bool QueueModals = false) {
			var updateType = json.getString ("updateType", "");

			var idOrder = json.getInt ("idOrder", 0);

			if (idOrder <= 0) {
				Console.WriteLine ("Error: Order update with no Order Id");
				return;
			}
			GenericOrder order = GenericOrder.GetOrder (idOrder, OrderListType.Customer);
			if (order == null) {
				string driver = AccountInfo.AppType == AppTypes.Driver ? "&driver=1" : "";

				// The request runs off the UI thread, and the reply is handed back to the UI
				// thread for GetOrderResponse.
				Task.Run (async () => {
					JsonObj result = await APICall.CallAndWaitAsync ("GetOrder", "&returnAction=" + updateType + "&idOrder=" + idOrder+driver);
					Device.BeginInvokeOnMainThread (() => GetOrderResponse (null, result));
				});
			} else {
				handleOrderUpdateAsync (updateType, idOrder, json, QueueModals);
			}
		}

		public static void SetCartBadge () {
			System.Console.WriteLine ("Set Badge");
		}

		/// <summary>
		/// Replaces the detail with a fresh TilePage under a black and white navigation bar, and
		/// closes the menu.
		/// </summary>
		public static void GotoMainPage() {
			Logger.Log (LogLevel.Info, "Going to main page");
			MasterDetailPage.Detail = new NavigationPage (new TilePage (TileGroups)) { 
				BarBackgroundColor = Color.Black,
				BarTextColor = Color.White
			};
			MasterDetailPage.IsPresented = false;
			BaseApp.SetCartBadge ();
		}

		/// <summary>
		/// Swaps the detail page without keeping the previous navigation stack, and closes the
		/// menu.
		/// </summary>
		public static void GotoPage(Page page) {
			MasterDetailPage.Detail = new NavigationPage (page);
			MasterDetailPage.IsPresented = false;
		}


		/// <summary>
		/// Only msg_no 200 is processed. Items are merged, StoreItemsUpdated is sent, and the group
		/// named by root (default 0) is then marked as retrieved.
		/// </summary>
		void GetSubItemsResponse(APICall api, JsonObj json) {
			var msgno = json.getInt ("msg_no", 0);
			if (msgno == 200) {
				StoreGroup.AddItems (json.getArray ("groups"), json.getArray ("items"));
				MessagingCenter.Send (this, "StoreItemsUpdated");
				StoreGroup.GetGroup (json.getInt ("root", 0)).ItemsRetrieved = true;
			}
		}

		/// <summary>
		/// The order list type is customer unless driver or admin is set; admin is checked last, so
		/// driver=true with admin=true gives Admin. The orders are stored first, and returnAction
		/// then resumes with lastId as the order id.
		/// </summary>
		public static void GetOrderResponse(APICall arg1, JsonObj json) {
			var returnAction = json.getString ("returnAction", "");

			OrderListType OrderType = OrderListType.Customer;

			//driver was sent as boolean 06/02/2020
			if(json.getBoolean("driver",false))
				OrderType = OrderListType.Driver;

			if (json.getBoolean("admin",false))
				OrderType = OrderListType.Admin;

			GenericOrder.UpdateOrders (json.getArray("orders"), OrderType, false);

			var lastId = json.getInt ("lastId", 0);

			handleOrderUpdateAsync (returnAction, lastId, json);
		}

		/// <summary>
		/// The whole handler sits in a try block that only logs exceptions, so a failure part way
		/// through keeps the data loaded so far and leaves initialized unchanged.
		/// </summary>
		public void GetAppInitViewResponse(APICall api, JsonObj json) {
			try {
				var msgno = json.getInt ("msg_no", 0);
				if (msgno == 200) {
					// A missing LogLevel becomes (LogLevel)99.
					Logger.ServerLoggingLevel = (LogLevel)(json.getInt ("LogLevel", 99));

					//Reset notification framework if requested by server
					if (json.getBoolean ("resetNotification", false)) {
						DependencyService.Get<INotification> ().ResetNotificationFramework();
					}

					Logger.Log (LogLevel.Info, "GetAppInitView: Loading Groups & Items");
					StoreGroup.AddItems (json.getArray ("groups"), json.getArray ("items"));
					// The root group 0 is flagged as retrieved once the initial items are merged.
					StoreGroup.GetGroup (0).ItemsRetrieved = true;

					Logger.Log (LogLevel.Info, "GetAppInitView: Loading Locations");
					Location.UpdateLocations (json.getArray ("locations"));

					Logger.Log (LogLevel.Info, "GetAppInitView: Loading Countries");
					Country.UpdateCountries (json.getArray ("countries"));
					// Default country fallback chain: defCountry (default 1), then the device
					// locale's country code, then id 2, then the first listed country. It stays
					// null only when the list is empty.
					Country.DefaultCountry = Country.GetCountry (json.getInt ("defCountry", 1));
					if (Country.DefaultCountry == null)
						Country.DefaultCountry = Country.GetCountryFromCode2 (DependencyService.Get<IAppVersion> ().DeviceLocaleCountry);
					
					if (Country.DefaultCountry == null)
						Country.DefaultCountry = Country.GetCountry (2);
					if (Country.DefaultCountry == null && Country.All.Count>0)
						Country.DefaultCountry = Country.All [0];
					
				
					// Server-side pending notifications go into NotificationQueue unless their id
					// is already queued; they are shown later by DisplayPendingNotifications.
					ShowPendingNotifications (json.getArray ("Notifications"));
					TileStatusType.UpdateTileStatus (json.getArray ("TileStatus"));
					// Runs after UpdateTileStatus so the tiles read the fresh status list.
					SetTileStatus ();

					Logger.Log (LogLevel.Info, "GetAppInitView: Starting App");
					Device.BeginInvokeOnMainThread (() => {
                        // Only the first successful reply builds the UI; later replies refresh the
                        // data above but leave the pages alone.
                        if (!initialized) {
                            Logger.Log(LogLevel.Info, "GetAppInitView: Initializing 1 .. ");

                            // Statuses 1 to 3 change the shell only in the driver app: 1 shows the
                            // signup service page and 2 or 3 the pending page. Any other status
                            // builds the normal tile shell.
                            var activationStatus = json.getInt("activationStatus", 0);

                            if (activationStatus == 1)  // driver awaiting interview
                            {
                                if (AppType == AppTypes.Driver) {
                                    Logger.Log(LogLevel.Info, "Starting Driver Interview");
                                    MasterDetailPage = new CartMasterDetailPage()
                                    {
                                        Master = new MenuPage(),
                                        Detail = new BaseNavigationPage(new DriverSignupServicePage())
                                    };
                                }
                            }
                            else if (activationStatus == 2 || activationStatus == 3)
                            {
                            if (AppType == AppTypes.Driver)
                            {
                                MasterDetailPage = new CartMasterDetailPage()
                                {
                                    Master = new MenuPage(),
                                    Detail = new BaseNavigationPage(new SignupPendingPage())
                                };
                            }
                        }
                        else
                            {
                                MasterDetailPage = new CartMasterDetailPage()
                                {
                                    Master = new MenuPage(),
                                    Detail = new BaseNavigationPage(new TilePage(TileGroups))
                                };
                            }

                            // An account with no phone number is sent to ActivationPage instead of
                            // the shell.
                            if (AccountInfo.phone.Length > 0)
                            {
                                Application.Current.MainPage = MasterDetailPage;
                            }
                            else
                            {
                                Application.Current.MainPage = new ActivationPage();
                            }
                            // Set only after the main page is installed, so notifications arriving
                            // earlier keep being queued.
                            initialized = true;
                            Logger.Log(LogLevel.Info, "GetAppInitView: Done Initializing");


                        
                            if (ZendeTo.MainPage.SharedInstance != null)

                            {
                                ZendeTo.MainPage.SharedInstance.refreshItems();
                            }

                            Logger.Log(LogLevel.Info, "GetAppInitView: Done Refreshing Items");

                        }
					});

				} else if (!initialized) {
					//Repeat attempt
					Device.BeginInvokeOnMainThread (async () => {
						// Failure is handled only before initialization. 489 shows the upgrade
						// alert and opens the store with the server's url. Any other code shows an
						// error and calls AppGetInitView again, so each failed reply brings
						// another alert and another attempt.
						if (msgno == 489) {
							var url = json.getString ("url", "");
							//Need to upgrade app
							await MainPage.DisplayAlert (Translation.GetText (Trx.General_Error), 
								Translation.GetText (Trx.AppActivation_AppUpgradeRequired), 
								Translation.GetText (Trx.General_OK));

							DependencyService.Get<IAppVersion> ().GotoAppStore (AppType, url);
						} else {
							await MainPage.DisplayAlert (Translation.GetText (Trx.General_Error), 
								Translation.GetText (Trx.General_AppInitFailed), 
								Translation.GetText (Trx.General_TryAgain));

							AccountInfo.AppGetInitView (AppType);
						}
					});

				}
			} catch (Exception e) {
				Logger.Log (LogLevel.Info, "Error in AppGetInitViewResponse: " + e.Message);
			}
		}

		/// <summary>
		/// Matches tiles to status entries by Id. Tiles with no entry keep their flags, and with
		/// duplicate ids the last entry wins. Example: a tile with Id 5 and an entry {Id 5, Enabled
		/// false, Hidden true} ends up disabled and hidden.
		/// </summary>
		private void SetTileStatus() {
			foreach (TileGroup g in TileGroups) {
				foreach (Tile t in g.Tiles) {
					foreach (TileStatusType s in TileStatusType.AllTileStatus) {
						if (s.Id == t.Id) {
							t.Enabled = s.Enabled;
							t.Hide = s.Hidden;
						}
					}
				}
			}
		}

		/// <summary>
		/// Queues each server notification whose id is not already in NotificationQueue, leaving
		/// existing entries untouched.
		/// </summary>
		private void ShowPendingNotifications(ArrayList notes) {
			foreach(JsonObj json in notes) {
				var id = json.getLong("id", 0);
				var title = json.getString ("title", "");
				var body = json.getString ("body", "");
				var data = json.getJson ("data");
				DateTime crDate = json.GetDateTime ("creationdate");
				long type = json.getLong ("type", 0);
				long validity = json.getLong ("validity", 0);

				Notification n = NotificationQueue.GetNotificationFromId (id);
				if (n == null) {

					// The id is stamped into data because RemoteNotificationReceived reads
					// idNotification from data when it confirms the notification.
					data.AddLong ("idNotification", id);
					NotificationQueue.Add (title, body, "", data, id);
				}
			}
		}

		/// <summary>
		/// Replays every queued notification with LaunchedFromNotification and QueueModals both
		/// true, then clears the queue. The collected modal pages are copied and the shared list
		/// cleared before display, so pages queued during display wait for the next call. Each page
		/// is pushed and then awaited until its Disappearing event fires, so pages appear strictly
		/// one after another.
		/// </summary>
		public void DisplayPendingNotifications() {
			Logger.Log (LogLevel.Info, "Checking and displaying pending notifications.");
			foreach (Notification n in NotificationQueue.Notifications) {
				Logger.Log (LogLevel.Info, "Displaying a pending notification.");
				RemoteNotificationReceived (n.Data, true, true);
			}
			Logger.Log (LogLevel.Info, "Done Displaying pending notifications.");
			NotificationQueue.Notifications.Clear ();

			Device.BeginInvokeOnMainThread (async () => {
				List<Page> pages = new List<Page> (PendingModalDisplayPages);
				PendingModalDisplayPages.Clear ();
				foreach (Page page in pages) {

					// A new auto-reset handle per page, set when that page disappears.
					System.Threading.EventWaitHandle waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);

					page.Disappearing += (sender2, e2) => {
						waitHandle.Set();
					};

					await ShowModalPage(page, true);

					// The blocking wait runs on a background task so the UI thread stays free
					// while the user deals with the page.
					await Task.Run(() => { waitHandle.WaitOne(); });
				}
			});
		}

		public static List<Page> PendingModalDisplayPages = new List<Page> ();

		/// <summary>
		/// Sent with SharedInstance as sender, so subscribers must subscribe with BaseApp as the
		/// sender type.
		/// </summary>
		public static void SendToMessageCenter(string message) {
			MessagingCenter.Send<BaseApp>(SharedInstance, message);
		}

		public static BaseApp SharedInstance;

		/// <summary>
		/// OnStart starts App Center only when the iOS id is non-empty; the Android id is appended
		/// to the "ios=…;android=…" string as it is.
		/// </summary>
		public static string AppCenterAppIdIos = "";
		public static string AppCenterAppIdAndroid = "";

		// When the app starts, your implementation of this method is invoked.
		protected override void OnStart ()
		{
			// Handle when your app starts
			Logger.Log (LogLevel.Info, "BaseApp(OnStart): App starting.");

			// SIP is re-registered and the app marked foreground before location tracking is told
			// it is in the foreground.
			DependencyService.Get <ISIPPhone>().SetTransport (AccountInfo.SIPTransport);
			DependencyService.Get <ISIPPhone>().register ();
			AppIsForeground = true;
			LocationTracking.OnForegrounding ();

			if (AppCenterAppIdIos.Length > 0) {
				Microsoft.AppCenter.AppCenter.Start ("ios=" + AppCenterAppIdIos + ";android=" + AppCenterAppIdAndroid,
					typeof (Microsoft.AppCenter.Analytics.Analytics),
					typeof (Microsoft.AppCenter.Crashes.Crashes));
			}
		}

		// The method is invoked when your app moves from the foreground to the background.
		protected override void OnSleep ()
		{
			// Handle when your app sleeps
			Logger.Log (LogLevel.Info, "App going to sleep.");

			// Location tracking is told first; on Android SIP is unregistered; the foreground flag
			// is cleared last.
			LocationTracking.OnBackgrounding ();

			if (DeviceDependent.IsAndroid ()) {
				// Attempt to unregister from SIP services if switching to background
				DependencyService.Get <ISIPPhone>().unregister ();
			}
			AppIsForeground = false;
		}

		// When your app resumes from the background / sleeping state,
		//the method that is invoked.
		protected override void OnResume ()
		{
			// Handle when your app resumes
			AppIsForeground = true;
			Logger.Log (LogLevel.Info, "App resuming from sleep.");

			LocationTracking.OnForegrounding ();

			DependencyService.Get <ISIPPhone>().SetTransport (AccountInfo.SIPTransport);
			DependencyService.Get <ISIPPhone>().register ();
			// Queued notifications are replayed on the UI thread after SIP re-registration.
			Device.BeginInvokeOnMainThread (DisplayPendingNotifications);
		}

		/// <summary>
		/// Read by the notification routing and IncomingCall; set in OnStart and OnResume and
		/// cleared in OnSleep.
		/// </summary>
		public static bool AppIsForeground = false;

		/// <summary>
		/// Icon shown on the LaunchPage that StartApp creates.
		/// </summary>
		public static string LaunchPageIcon = "";

		public void microphoneGranted(bool granted) {
			Console.WriteLine("App: Mic Granted.");
		}

		/// <summary>
		/// Every modal push in this class goes through OrderedModalPages, which also handles the
		/// matching pops below.
		/// </summary>
		public static async Task ShowModalPage(Page page, bool animated = true) {
			await OrderedModalPages.PushPage (page, animated);
		}

		public static async Task PopAllModalPages() {
			await OrderedModalPages.PopAllPages ();
		}

		public static async Task PopPages(int nPages) {
			await OrderedModalPages.PopPages (nPages);
		}


		public static async Task PopModalPage(Page page, bool animated = true) {
			await OrderedModalPages.PopPage (page, animated);
		}

		/// <summary>
		/// Optionally shows the processing page first, then starts APICall.Call without waiting for
		/// the reply; nothing here unblocks, so UnblockInterface must be called separately.
		/// </summary>
		public static async Task ApiCall(string func, string param, bool blockInterface, bool userAccount, object requestor = null) {

			if (blockInterface)
				await BlockInterface ();

			APICall.Call (func, param, userAccount, requestor);
		}

		public static bool interfaceBlocked = false;

		public static Xamarin.Forms.Page processingPage;
		/// <summary>
		/// The flag is set before the await, so overlapping calls show a single ProcessingPage.
		/// Example: two ApiCall requests with blockInterface true push one page.
		/// </summary>
		public static async Task BlockInterface() {
			if (!interfaceBlocked) {
				Logger.Log (LogLevel.Info, "Blocking Interface");
				interfaceBlocked = true;
				processingPage = new ProcessingPage ();
				await BaseApp.ShowModalPage(processingPage, false);
				Logger.Log (LogLevel.Info, "Interface Blocked");
			}
		}

		/// <summary>
		/// Pops the same processingPage that BlockInterface pushed, and clears the flag only after
		/// the pop finishes.
		/// </summary>
		public static async Task UnblockInterface() {
			Logger.Log (LogLevel.Info, "Checking if need to UnBlock Interface");
			if (interfaceBlocked) {
				Logger.Log (LogLevel.Info, "UnBlocking Interface");
				await PopModalPage(processingPage, false);
				interfaceBlocked = false;
			}
		}

		/// <summary>
		/// Taxi calls get a TaxiNotificationPage and are reported to CallKit only when the app is
		/// in the background, then return. All other purposes get an IncomingCallPage and are
		/// always reported to CallKit. An unknown purpose leaves the caller text empty.
		/// </summary>
		private void IncomingCall(BaseActiveCall call) {
			Logger.Log (LogLevel.Info, "BaseApp(IncomingCall): Start");
			//Create UI for incoming call

			string callerText = "";

			switch (call.CallPurpose) {
			case (int) CallType.Taxi:
				callerText = "Taxi Call";

				Position pos = call.CallerPosition;
				long idOrder = call.OrderId;
				OtherExtensions.DoNotAwait (ShowModalPage (new TaxiNotificationPage (pos, idOrder, PageTerminationMethod.ModalPop, call)));

				if (!AppIsForeground) {
					callerText = "Taxi Call";
					Logger.Log (LogLevel.Info, "App is in the background.");
					DependencyService.Get <ICallKit>().ReportIncomingCall (callerText, call);
				}
				return;

			case (int) CallType.Delivery:
				callerText = Translation.GetText(Trx.Call_CallFromDriver);
				break;

			case (int) CallType.Call:
				callerText = Translation.GetText(Trx.Call_IncomingCall);
				break;

			case (int) CallType.Support:
                    callerText = Translation.GetText(Trx.General_Customer);
				break;

			default:
				break;
			}
			OtherExtensions.DoNotAwait (ShowModalPage (new IncomingCallPage (callerText, PageTerminationMethod.ModalPop, call)));

			DependencyService.Get <ICallKit>().ReportIncomingCall (callerText, call);
		}

		/// <summary>
		/// The cache is checked first. SIP and Location query the platform service and cache a
		/// granted result, while any other category is answered from the cache alone.
		/// </summary>
		public static bool PermissionGranted(PermissionCategories perm) {

			if (GrantedPermissions.Contains (perm))
				return true;

			switch (perm) {
			case PermissionCategories.SIP:
				if (DependencyService.Get <ISIPPhone> ().PermissionGranted ()) {
					GrantedPermissions.Add (perm);
					return true;
				}
				return false;


			case PermissionCategories.Location:
				if (DependencyService.Get <ILocationTracker>().PermissionGranted ()) {
					GrantedPermissions.Add (perm);
					return true;
				}
				return false;

			default:
				return GrantedPermissions.Contains (perm);
			}
		}

		/// <summary>
		/// Asks the platform for SIP or Location permission; other categories are ignored and
		/// nothing is cached here.
		/// </summary>
		public static void RequestPermission(PermissionCategories perm) {
			Logger.Log (LogLevel.Info, "Requesting Persmissions");
			switch (perm) {
			case PermissionCategories.SIP:
				Logger.Log (LogLevel.Info, "Requesting Persmissions.SIP");
				DependencyService.Get <ISIPPhone>().RequestPermissions ();
				break;

			case PermissionCategories.Location:
				Logger.Log (LogLevel.Info, "Requesting Permissions.Location");
				DependencyService.Get <ILocationTracker>().RequestPermissions ();
				break;
			}
		}

		/// <summary>
		/// The callback is handed to the platform service; for categories other than SIP and
		/// Location it is never called.
		/// </summary>
		public static void RequestPermission(PermissionCategories perm, Action<bool> Response) {
			Logger.Log (LogLevel.Info, "Requesting Persmissions");
			switch (perm) {
			case PermissionCategories.SIP:
				Logger.Log (LogLevel.Info, "Requesting Persmissions.SIP");
				DependencyService.Get <ISIPPhone> ().RequestPermission (Response);
				break;

			case PermissionCategories.Location:
				Logger.Log (LogLevel.Info, "Requesting Permissions.Location");
				DependencyService.Get <ILocationTracker> ().RequestPermission (Response);
				break;
			}
		}

		/// <summary>
		/// Adds SIP without a duplicate check; a repeated entry does not change Contains results.
		/// </summary>
		public void OnPermissionsResponse(bool granted) {
			Logger.Log (LogLevel.Info, granted? "SIP Persmissions Granted": "SIP Persmissions Not Granted");
			if (granted) 
				GrantedPermissions.Add (PermissionCategories.SIP);
		}

		/// <summary>
		/// Records a granted category only once, and a denial changes nothing.
		/// </summary>
		public static void GenericPermissionResponse(PermissionCategories perm, bool granted) {
			if (granted && !GrantedPermissions.Contains (perm)) {
				GrantedPermissions.Add (perm);
			}
		}
    }
}
