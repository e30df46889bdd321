/*
 * Shows an order's status history followed by its notes and images. The constructor sorts the
 * order's data items into pickup, delivery and general sections, collected in OrderDataStk, and
 * shows a loading label meanwhile. When the page appears, a background task requests the order's
 * status history from the API. Back on the main thread, it builds one row per history entry plus a
 * final Created row from the order date, appends the prebuilt notes section and replaces the page
 * content. If the call fails, it shows an error alert and closes the page.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Xamarin.FormsBook.Toolkit;
using Rg.Plugins.Popup.Pages;
using System.Collections;

namespace ZendeTo
{
    public class OrderStatusPage : CustomContentDetailPage
    {
        GenericOrder GOrder;
        /// <summary>
        /// Built in the constructor but only placed on screen by OnAppearing, below the status
        /// rows.
        /// </summary>
        StackLayout OrderDataStk;

        public OrderStatusPage(GenericOrder order)
        {
            GOrder = order;
            TerminationMethod = PageTerminationMethod.ModalPop;
            menuType = MenuType.Back;
            OrderDataStk = new StackLayout();
            StackLayout PickupNotesStk = new StackLayout();
            StackLayout DeliveryNotesStk = new StackLayout();
            foreach (OrderData orderData in GOrder.OrderDataList)
            {
                // Defaults to the pickup section, but only image and pickup or delivery text items
                // ever add to this parent, so the default never takes effect for admin or driver
                // notes.
                StackLayout orderDataParentStk = PickupNotesStk;
                switch (orderData.OrderDataType)
                {
                    case DataType.TxtPickupNotes:
                    case DataType.ImagePickup:
                        orderDataParentStk = PickupNotesStk;
                        break;
                    case DataType.TxtDeliveryNotes:
                    case DataType.ImageDelivery:
                        orderDataParentStk = DeliveryNotesStk;
                        break;
                    case DataType.TxtAdminNotes:
                    case DataType.TxtDriverNotes:
                        // Admin and driver notes go straight into the general section, each after
                        // a divider. This puts them ahead of the pickup and delivery sections,
                        // which are appended only after the loop.
                        string noteStr = orderData.GetFormattedNote();
                        if(noteStr.Length > 0)
                        {
                            // A white BoxView one unit high serves as the divider line between
                            // entries.
                            OrderDataStk.Children.Add(new BoxView() { HeightRequest = 1, WidthRequest = 1000, BackgroundColor = Color.White });
                            OrderDataStk.Children.Add(new Label() { Text = noteStr, LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.White });
                        }
                        break;
                }
                if(orderData.OrderDataType ==  DataType.ImagePickup || orderData.OrderDataType == DataType.ImageDelivery)
                {
                    // The image goes into the section chosen by the switch and is fetched using
                    // the data item's Id.
                    orderDataParentStk.Children.Add(new RemoteImage(orderData.Id, 800, 1200, false, "Order"));
                }
                if (orderData.OrderDataType == DataType.TxtPickupNotes || orderData.OrderDataType == DataType.TxtDeliveryNotes)
                {
                    string noteStr = orderData.GetFormattedNote();
                    // Empty notes are skipped, so they neither add a label nor make an otherwise
                    // empty section appear.
                    if (noteStr.Length > 0)
                    {
                        orderDataParentStk.Children.Add(new Label() { Text = noteStr, LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.White });
                    }
                }
            }
            // A section gets its divider and heading only if it has content. For example, an order
            // with only delivery images shows just the Delivery heading.
            if (PickupNotesStk.Children.Count > 0)
            {
                OrderDataStk.Children.Add(new BoxView() { HeightRequest = 1, WidthRequest = 1000, BackgroundColor = Color.White });
                OrderDataStk.Children.Add(new Label() { Text = Translation.GetText(Trx.General_Pickup), TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center });
                OrderDataStk.Children.Add(PickupNotesStk);
            }

            if (DeliveryNotesStk.Children.Count > 0) 
            { 
                OrderDataStk.Children.Add(new BoxView() { HeightRequest = 1, WidthRequest = 1000, BackgroundColor = Color.White });
                OrderDataStk.Children.Add(new Label() { Text = Translation.GetText(Trx.Menu_Delivery), TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center });
                OrderDataStk.Children.Add(DeliveryNotesStk);
            }
            StackLayout mainStk = new StackLayout();
            mainStk.Children.Add(GetNavStack());
            // Placeholder shown until OnAppearing replaces Content with the loaded history.
            mainStk.Children.Add(new Label() { VerticalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = Translation.GetText(Trx.General_Loading), TextColor = Color.White });
            Content = mainStk;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The API call runs off the UI thread, and every UI change is sent back through
            // BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                JsonObj jsonStatus = await APICall.CallAndWaitAsync("GetOrderStatusHistory","&id=" + GOrder.Id);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Only a msg_no of 200 counts as success. A missing msg_no defaults to 0 and
                    // takes the error path.
                    if (jsonStatus.getInt("msg_no",0) == 200)
                    {
                        StackLayout statusList = new StackLayout(){ HorizontalOptions = LayoutOptions.FillAndExpand};
                        ArrayList arrayHistory = jsonStatus.getArray("History");
                        foreach (JsonObj statusLine in arrayHistory)
                        {
                            // A missing status defaults to 0 before it is cast to OrderStatus.
                            int statusVal = statusLine.getInt("status", 0);
                            DateTime time = statusLine.GetDateTime("time");
                            AddStatusLine(statusList, (OrderStatus)statusVal, time);
                        }
                        // The Created row is added after all history rows, so it always appears
                        // last, with the order date as its time.
                        AddStatusLine(statusList, OrderStatus.Created, GOrder.OrderDate);
                        statusList.Children.Add(OrderDataStk);
                        Content = new StackLayout() { Children = { GetNavStack(), new ScrollView() { Content = statusList, Margin = new Thickness(5) } } };
                    }
                    else
                    {
                        await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                        ClosePage();
                    }
                });
            });
        }

        /// <summary>
        /// Adds one horizontal row: the status text fills the left side and the time, formatted by
        /// DBTime, sits on the right.
        /// </summary>
        void AddStatusLine(StackLayout statusList, OrderStatus status, DateTime time)
        {
            statusList.Children.Add(new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { new Label() { Text = OrderStatusString.ToString(status), HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.White }, new Label() { Text = time.DBTime(), TextColor = Color.White } } });
        }
    }
}
