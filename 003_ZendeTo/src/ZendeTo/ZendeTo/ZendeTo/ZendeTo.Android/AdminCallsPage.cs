/*
 * Shows an admin list of call records bound to the shared QuaroTroCallRecord.Calls collection,
 * which is fetched again from the server each time the page appears. Each row is built in code
 * from labels bound to the record's formatted properties, laid out as a header line over a
 * two-column from/to grid. Tapping a row that references an order or a chat blocks the UI and
 * loads that item in the background. It then unblocks on the main thread and opens the item as a
 * modal page; other reference types do nothing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;

namespace ZendeTo
{
    public class AdminCallsPage : CustomContentDetailPage
    {
        public AdminCallsPage()
        {
            var listView = new ListView();
            // Binding to the shared observable collection lets the refresh in OnAppearing update
            // the rows in place without reassigning ItemsSource.
            listView.ItemsSource = QuaroTroCallRecord.Calls;
            // Rows stack a header line over a grid of multi-line columns, so their heights vary
            // from item to item.
            listView.HasUnevenRows = true;
            listView.ItemTemplate = new DataTemplate(() => {
                // From
                var lbFrom = new Label {};
                lbFrom.SetBinding(Label.TextProperty, "FromPhone");
                var lbTo = new Label {};
                lbTo.SetBinding(Label.TextProperty, "Phone");
                // Duration
                var lbDuration = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment=TextAlignment.Center };
                lbDuration.SetBinding(Label.TextProperty, "FormattedDuration");
                // TIme
                var lbTime = new Label { FontAttributes = FontAttributes.Bold };
                lbTime.SetBinding(Label.TextProperty, "FormattedTime");
                // App
                var lbFromApp = new Label { };
                lbFromApp.SetBinding(Label.TextProperty, "FromAppS");
                var lbToApp = new Label{ };
                lbToApp.SetBinding(Label.TextProperty, "ToAppS");
                // DestType
                var lbDestType = new Label();
                lbDestType.SetBinding(Label.TextProperty, "DestTypeS");
                // RefType
                var lbRefType = new Label();
                lbRefType.SetBinding(Label.TextProperty, "RefType");
                // RefId
                var lbRefId = new Label();
                lbRefId.SetBinding(Label.TextProperty, "RefId");
                // CALL TERMINATION
                var lbResultCode = new Label { FontAttributes = FontAttributes.Bold };
                lbResultCode.SetBinding(Label.TextProperty, "TerminationCause");
                // Reference
                var lbReference = new Label{ };
                lbReference.SetBinding(Label.TextProperty, "FormattedReference");

                // Column 0 holds the caller side plus the termination cause, and column 1 holds
                // the callee side plus the destination type; the tinted backgrounds tell the two
                // apart.
                var infoGrid = new Grid { HorizontalOptions=LayoutOptions.FillAndExpand };
                infoGrid.Children.Add(
                    new StackLayout
                    {
                        BackgroundColor = Color.FromRgb(240, 240, 255),
                        Children = { new Label { Text = "From:" }, lbFrom, lbFromApp, lbResultCode },
                    }, 0, 0);
                infoGrid.Children.Add(
                    new StackLayout
                    {
                        BackgroundColor = Color.FromRgb(240, 255, 240),
                        Children = { new Label { Text = "To:" }, lbTo, lbToApp, lbDestType },
                    }, 1, 0);
                var result = new StackLayout
                {
                    Margin = new Thickness(10, 5, 5, 5),
                    HorizontalOptions= LayoutOptions.FillAndExpand,
                    Children = {
                        new StackLayout { Orientation=StackOrientation.Horizontal, HorizontalOptions=LayoutOptions.FillAndExpand, Children= 
                            { lbTime,lbDuration, lbReference}},      
                        infoGrid
                    }
                };

                return new ViewCell { View = result };

            });
            listView.ItemTapped += ItemTapped;
          
            var sl = new StackLayout();
            sl.Children.Add(GetNavStack());
            sl.Children.Add(listView);

            Content = sl;

        }

        void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The bound items are QuaroTroCallRecord instances from Calls, so the cast matches the
            // bound type.
            var call = (QuaroTroCallRecord)(e.Item);

            // The two checks are separate ifs, but a record has one RefType, so at most one branch
            // runs and any other type leaves the tap ignored.
            if (call.RefType == ReferenceType.Order)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await BaseApp.BlockInterface();
                    Task.Run(async () =>
                    {
                        // The order lookup runs on a pool thread; if it returns null, the UI is
                        // unblocked and nothing opens, with no message shown.
                        var order = await GenericOrder.GetOrFetchOrderAsync(call.RefId, OrderListType.Admin);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await BaseApp.UnblockInterface();
                            if (order != null)
                            {
                                BaseApp.ShowModalPage(new OrderDetailPage(order, OrderListType.Admin, OrderDetailPageType.Action), true).DoNotAwait();
                            }
                        });

                    }).DoNotAwait();

                });
            }
            if (call.RefType == ReferenceType.Chat)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await BaseApp.BlockInterface();
                    await Task.Run(async () =>
                    {
                        // The chat is fetched by the record's RefId. msg_no and idChat are read
                        // here, so the main-thread callback only needs the json to build the
                        // conversation.
                        var json = await APICall.CallAndWaitAsync("GetChats", "&id=" + call.RefId, true);
                        var msgno = json.getInt("msg_no", 0);
                        var idChat = json.getLong("idChat", 0);

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await BaseApp.UnblockInterface();

                            // Both a 200 reply and a positive idChat are required; for example,
                            // msg_no 200 with idChat 0 unblocks the UI but opens nothing.
                            if (msgno == 200 && idChat > 0)
                            {
                                var chat = new Conversation(json.getJson("chat"));
                                // Messages from the same reply are loaded into the conversation
                                // before its page is shown.
                                chat.UpdateMessagesFromJson(json);
                                await BaseApp.ShowModalPage(new ChatPage(chat, true), true);
                            }

                        });

                        return (msgno == 200 && idChat > 0);
                    });
                });
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Not awaited, so the page appears at once; the list fills in when the call finishes
            // and stays unchanged if the call fails.
            QuaroTroCallRecord.GetCalls().DoNotAwait();
        }
    }
}
