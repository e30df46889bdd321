/*
 * Keeps one shared, observable list of admin alerts loaded from the "GetAlerts" API call and shows
 * it in a page where each alert can be opened or cleared. AdminAlert holds both the static
 * collection and the code that fills it, and AdminAlertsPage binds its ListView straight to that
 * collection. A refresh fetches on a background task, then queues the clear, merge and sort on the
 * main thread, and ShowAlerts swaps the page content between the list and a "No Alerts" label.
 * Tapping an alert picks a handler by its type: a user edit page, an order detail page or a chat
 * page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    public class AdminAlert
    {
        /// <summary>
        /// Static, so every page instance and every refresh share one list; the page binds to it
        /// directly, so changes to it are made on the main thread.
        /// </summary>
        public static ObservableCollection<AdminAlert> Alerts = new ObservableCollection<AdminAlert>();
        public long Id;
        public string Description { get; set; }
        public AlertType type;
        public string Phone { get; set; }
        public long UserId;
        public long iParam1 { get; set; }
        /// <summary>
        /// Left at DateTime.MinValue until the constructor sets it.
        /// </summary>
        public DateTime AlertTime = DateTime.MinValue;
        /// <summary>
        /// Primary sort key in Sort, ahead of AlertTime.
        /// </summary>
        public DateTime LastActivity = DateTime.MinValue;

        public string DateTimeDisplay
        {
            get
            {
                return AlertTime.ToString("yyyy-MM-dd HH:mm");
            }
        }

        /// <summary>
        /// Any type value not matched here, including values cast from unexpected server numbers,
        /// shows as "Other".
        /// </summary>
        public string AlertTypeString
        {
            get
            {
                switch(type)
                {
                    case AlertType.GeneralHelp: return "User Help Request";
                    case AlertType.DriverSignup: return "Driver Signup";
                    case AlertType.OrderNoDriver: return "Order No Driver";
                    default: return "Other";
                }
            }
        }

        public AdminAlert(long id, AlertType t, string d, DateTime date, long uid, string phone, long ip1, DateTime last)
        {
            Id = id;
            type = t;
            Description = d;
            AlertTime = date;
            UserId = uid;
            Phone = phone;
            iParam1 = ip1;
            LastActivity = last;
        }

        /// <summary>
        /// Returns true as soon as the main-thread update is queued, not once it has run, so
        /// callers must not read Alerts right after this returns. A reply without msg_no 200
        /// returns false and leaves the current list untouched.
        /// </summary>
        public static async System.Threading.Tasks.Task <bool> GetAlerts()
        {
            JsonObj js = await APICall.CallAndWaitAsync("GetAlerts", "");
            if (js.getInt("msg_no", 0) == 200)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Clearing first means GetAlert finds nothing in UpdateAlerts, so every alert
                    // in the reply is inserted fresh rather than merged.
                    Alerts.Clear();
                    UpdateAlerts(js.getArray("Alerts"));
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Merges the JSON array into Alerts by id: unknown ids are inserted at the front, known
        /// ones are updated in place, so a duplicate id in the same array overwrites the entry made
        /// a moment before. The final Sort settles the order, so insertion position does not
        /// matter.
        /// </summary>
        public static void UpdateAlerts(System.Collections.ArrayList jsonAlerts)
        {
            foreach(JsonObj js in jsonAlerts)
            {
                long id = js.getLong("id", 0);
                AdminAlert alert = GetAlert(id);
                if (alert == null)
                {
                    // The server's numeric type is cast straight to AlertType, and a missing
                    // "type" becomes 0.
                    Alerts.Insert(0, new AdminAlert(
                        id,
                        (AlertType)(int)js.getLong("type", 0),
                        js.getString("desc",""),
                        js.GetDateTime("time"),
                        js.getLong("idUser", 0),
                        js.getString("phone",""),
                        js.getLong("iParam1", 0),
                        js.GetDateTime("last")
                        ));
                } else
                {
                    // Updated in place rather than replaced, so the bound list row keeps its
                    // object.
                    alert.type = (AlertType)(int)js.getLong("type", 0);
                    alert.Description = js.getString("desc", "");
                    alert.AlertTime = js.GetDateTime("time");
                    alert.UserId = js.getLong("idUser", 0);
                    alert.Phone = js.getString("phone", "");
                    alert.iParam1 = js.getLong("iParam1", 0);
                    alert.LastActivity = js.GetDateTime("last");
                }
            }
            Sort();
        }

        /// <summary>
        /// Linear search by id; returns null when the id is absent, including when the list is
        /// empty.
        /// </summary>
        public static AdminAlert GetAlert (long id)
        {
            foreach(AdminAlert alert in Alerts)
            {
                if (alert.Id == id) return alert;
            }
            return null;
        }

        /// <summary>
        /// Newest activity first, with ties broken by newest AlertTime. Example: A with
        /// LastActivity 10:00 comes before B with 09:00; if both are 10:00, the one whose AlertTime
        /// is later comes first.
        /// </summary>
        public static void Sort()
        {
            Alerts.Sort((x, y) => x.LastActivity == y.LastActivity ? y.AlertTime.CompareTo(x.AlertTime) : y.LastActivity.CompareTo(x.LastActivity));
        }
    }
    

    public class AdminAlertsPage : CustomContentDetailPage
    {
        ListView AlertListView;
        /// <summary>
        /// An alert id to open automatically after the first successful load; 0 means none.
        /// </summary>
        long LaunchAlertId;
        Label LoadingLabel;

        /// <summary>
        /// The list view is built here but not shown: Content starts with only the loading label,
        /// and ShowAlerts replaces it once data arrives.
        /// </summary>
        public AdminAlertsPage (long launchAlertId = 0)
        {
            LaunchAlertId = launchAlertId;
            this.TopMenuButtons.Add(new Button
            {
                Text = "  Refresh  ",
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                Command = new Command(() => RefreshAlerts())
            }); 
            AlertListView = new ListView
            {
                ItemsSource = AdminAlert.Alerts,
                HasUnevenRows = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label lbDesc = new Label()
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        LineBreakMode = LineBreakMode.WordWrap,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    // Binding paths must match AdminAlert property names; fields such as Id or
                    // type cannot be bound this way.
                    lbDesc.SetBinding(Label.TextProperty, "Description");

                    Label lbDateTime = new Label() { FontSize=DeviceDependent.FontSize(12) };
                    lbDateTime.SetBinding(Label.TextProperty, "DateTimeDisplay");

                    Label lbType = new Label() { FontSize = DeviceDependent.FontSize(12) };
                    lbType.SetBinding(Label.TextProperty, "AlertTypeString");
                    
                    Label lbPhone = new Label() { HorizontalOptions=LayoutOptions.FillAndExpand, HorizontalTextAlignment=TextAlignment.Center, FontSize = DeviceDependent.FontSize(12) };
                    lbPhone.SetBinding(Label.TextProperty, "Phone");

                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(10, 3, 5, 3),
                            Children =
                            {
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        lbType,
                                        lbPhone,
                                        lbDateTime
                                    }
                                },
                                lbDesc
                            }
                        }
                    };
                })
            };
            if (DeviceDependent.IsAndroid()) AlertListView.BackgroundColor = DeviceDependent.TableBackgroundColor;
            AlertListView.ItemTapped += AlertTapped;
            LoadingLabel = new Label { TextColor = Color.White, Text = "Loading ...", VerticalOptions= LayoutOptions.FillAndExpand, HorizontalOptions= LayoutOptions.FillAndExpand, VerticalTextAlignment= TextAlignment.Center, HorizontalTextAlignment= TextAlignment.Center };
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    GetNavStack(),
                    LoadingLabel
                }
            };
            RefreshAlerts();
        }

        /// <summary>
        /// Fire-and-forget: the fetch runs on a background task and both outcomes return to the UI
        /// through the main thread. On failure only the loading label text changes.
        /// </summary>
        private void RefreshAlerts()
        {
            Task.Run(async () =>
            {
                // GetAlerts has only queued its list update at this point; ShowAlerts posts its
                // own main-thread work after that call.
                bool success = await AdminAlert.GetAlerts() ;
                if (success)
                {
                    ShowAlerts();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => {
                        LoadingLabel.Text = "Error: Unable to laod.";
                    });
                }
            });
        }

        /// <summary>
        /// Returns whether the target (user, order or chat) was found, computed on the background
        /// task. The modal page opens later, from a queued main-thread callback. In every branch
        /// the interface is blocked first and unblocked inside that callback, whether or not the
        /// lookup succeeded.
        /// </summary>
        async System.Threading.Tasks.Task<bool> ShowAlertDetail (AdminAlert alert)
        {
            if (alert.type == AlertType.DriverSignup)
            {
                await BaseApp.BlockInterface();
                bool success = await System.Threading.Tasks.Task.Run(async () =>
                {
                    
                    Logger.Log(LogLevel.Info, "Alert user " + alert.UserId);
                    // Logging the id before the lookup keeps a record of which user was requested
                    // even when the lookup returns null.
                    User user = await User.GetUserAsync(alert.UserId);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await BaseApp.UnblockInterface();
                        if (user != null)
                        {
                            Logger.Log(LogLevel.Info, "Editing user " + user.Id);
                            await BaseApp.ShowModalPage(new UserEditPage(user, alert), true);
                        }
                    });
                    return user != null;
                });
                return success;
            }
            else if (alert.type == AlertType.OrderNoDriver)
            {
                await BaseApp.BlockInterface();
                bool success = await System.Threading.Tasks.Task.Run(async () => {

                    // For this alert type iParam1 is used as the order id; the local cached order
                    // is tried first and the server is queried only when it is not found.
                    GenericOrder order = GenericOrder.GetOrder(alert.iParam1, OrderListType.Admin);
                    if (order == null) order = await GenericOrder.FetchOrderAsync(alert.iParam1, OrderListType.Admin);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await BaseApp.UnblockInterface();
                        if (order != null)
                        {
                            await BaseApp.ShowModalPage(new OrderDetailPage(order, OrderListType.Admin, OrderDetailPageType.Action, SourcePage.NotDefined), true);
                        }
                    });

                    return order != null;
                });
                return success;
            }
            else
            {
                // Every type other than driver signup and order-without-driver, including general
                // help, ends up here and treats iParam1 as the chat lookup id.
                await BaseApp.BlockInterface();
                bool success = await System.Threading.Tasks.Task.Run(async () => {

                    JsonObj json = await APICall.CallAndWaitAsync("GetChats", "&id=" + alert.iParam1);
                    int msgno = json.getInt("msg_no", 0);
                    long idChat = json.getLong("idChat", 0);
                    
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await BaseApp.UnblockInterface();
                        // Both checks are needed: msg_no 200 with an idChat of 0 still counts as
                        // failure and opens no chat.
                        if (msgno == 200 && idChat > 0)
                        {
                            Conversation conv = new Conversation(json.getJson("chat"));
                            conv.UpdateMessagesFromJson(json);
                            await BaseApp.ShowModalPage(new ChatPage(conv, true), true);
                        }
                    });
                    return msgno == 200 && idChat > 0;
                });
                return success;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Logger.Log(LogLevel.Info, "AdminAlertsPage - Done OnAppearing");
        }

        /// <summary>
        /// The item is cast without a check, so the list must only contain AdminAlert objects.
        /// </summary>
        void AlertTapped(object sender, ItemTappedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                AdminAlert alert = (AdminAlert)e.Item;

                if (alert.type == AlertType.DriverSignup)
                {
                    string clear = Translation.GetText(Trx.General_Clear);
                    string back = Translation.GetText(Trx.General_Back);
                    string respond = Translation.GetText(Trx.General_Respond);


                    // In the action sheet, back is the cancel button and clear is the destructive
                    // one; dismissing the sheet or choosing back matches neither comparison below,
                    // so nothing happens.
                    string action = await DisplayActionSheet(Translation.GetText(Trx.General_Action) + "?", back, clear, respond);
                    if (clear == action)
                    {
                        await BaseApp.BlockInterface();
                        // Not awaited, so the tap handler finishes while the clear request is
                        // still running; the blocked interface stops further input meanwhile.
                        Task.Run(async () =>
                        {
                            JsonObj js = await APICall.CallAndWaitAsync("ClearAlert", "&alertId=" + alert.Id);
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await BaseApp.UnblockInterface();
                                if (js.getInt("msg_no", 0) == 200)
                                {
                                    // The alert leaves the local list only after the server
                                    // confirms with 200; on any other reply it stays and an error
                                    // is shown.
                                    AdminAlert.Alerts.Remove(alert);
                                } else
                                {
                                    await DisplayAlert("Error", "Unable to clear Alert", "OK");
                                }
                            });
                        });
                    }
                    else if (respond == action)
                    {
                        // Unlike the branch below, a failed lookup here shows no error message.
                        bool success = await ShowAlertDetail(alert);
                    }
                } 
                else
                {
                    bool success = await ShowAlertDetail(alert);
                    if (!success) await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                }
            });
        }

        /// <summary>
        /// Rebuilds the whole Content each time, reusing the same list view. An empty collection
        /// gives the "No Alerts" view, and a launch alert is looked for only when the list has
        /// items.
        /// </summary>
        public void ShowAlerts ()
        {
            Logger.Log(LogLevel.Info, "Updating Alerts View");
            Device.BeginInvokeOnMainThread(() => { 
                if (AdminAlert.Alerts.Count == 0)
                {
                    Content = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            GetNavStack(),
                            new Label {Text = "No Alerts", TextColor = Color.White, VerticalOptions= LayoutOptions.FillAndExpand, HorizontalOptions= LayoutOptions.FillAndExpand, VerticalTextAlignment= TextAlignment.Center, HorizontalTextAlignment= TextAlignment.Center }
                        }
                    };
                } else
                {
                    Content = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            GetNavStack(),
                            AlertListView
                        }
                    };

                    // Runs once: the id is reset whether or not the alert was found, so later
                    // refreshes never reopen it.
                    if (LaunchAlertId > 0)
                    {
                        Logger.Log(LogLevel.Info, "Looking for alert: " + LaunchAlertId);
                        AdminAlert alert = AdminAlert.GetAlert(LaunchAlertId);
                        if (alert != null)
                        {
                            Logger.Log(LogLevel.Info, "Launching detail for alert: " + LaunchAlertId);
                            // The detail is started without being awaited here, so this
                            // main-thread callback returns before the lookup finishes.
                            OtherExtensions.DoNotAwait(ShowAlertDetail(alert));
                        }
                        LaunchAlertId = 0;
                    }
                }
            });
        }

    }
}
