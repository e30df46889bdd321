/*
 * Shows a submitted delivery order's type, number and status with a running spinner, plus buttons
 * to open its detail page or close. While the page is visible, it listens for OrderStatusUpdate
 * messages. For this order's id only, it rewrites the status label from the order object's current
 * Status on the main thread.
 */
using System;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// Shown once a delivery request is submitted: the order and its status, updated as the status changes,
    /// with a way to its order detail.
    /// </summary>
    public class RequestDeliveryProcessingPage : CustomContentDetailPage
    {
        DeliveryOrder Order;
        Label StatusLabel;

        public RequestDeliveryProcessingPage(DeliveryOrder order)
        {
            Order = order;
            menuType = MenuType.MainMenu;

            StatusLabel = new Label
            {
                Text = OrderStatusString.ToString(Order.Status),
                TextColor = Color.LightGreen,
                FontSize = DeviceDependent.FontSize(24),
                HorizontalOptions = LayoutOptions.Center
            };

            Content = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, DeviceDependent.BottomMargin),
                Children =
                {
                    GetNavStack(),
                    new Label
                    {
                        Text = Order.TypeLabel() + " #" + Order.Id,
                        TextColor = Color.White,
                        FontSize = DeviceDependent.FontSize(24),
                        HorizontalOptions = LayoutOptions.Center
                    },
                    new ActivityIndicator { IsRunning = true, Color = Color.White },
                    StatusLabel,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        Children =
                        {
                            new Button { Text = "  " + Translation.GetText(Trx.General_View) + "  ", BackgroundColor = Color.Blue, TextColor = Color.White, Command = new Command(ViewClicked) },
                            new Button { Text = "  " + Translation.GetText(Trx.General_Done) + "  ", BackgroundColor = Color.Green, TextColor = Color.White, Command = new Command(() => { ClosePage(); }) }
                        }
                    }
                }
            };
        }

        void ViewClicked(object obj)
        {
            // The detail page opens as a modal in the customer view of the order, and the call is
            // not awaited.
            BaseApp.ShowModalPage(new OrderDetailPage(Order, OrderListType.Customer), true).DoNotAwait();
        }

        void HandleOrderStatusUpdate(AccountInfo sender, long orderId)
        {
            // Messages for other orders are ignored. The id only filters, because the new status
            // is read from the shared order object and not from the message.
            if (orderId != Order.Id)
                return;
            // The message may arrive off the main thread, so the label is changed through
            // BeginInvokeOnMainThread.
            Device.BeginInvokeOnMainThread(() =>
            {
                StatusLabel.Text = OrderStatusString.ToString(Order.Status);
            });
        }

        public override void OnAppearingInherit()
        {
            // Pairing this with the unsubscribe on disappearing means updates arrive only while
            // the page is shown. A change made while the page is hidden leaves the label stale
            // until the next message.
            MessagingCenter.Subscribe<AccountInfo, long>(this, "OrderStatusUpdate", HandleOrderStatusUpdate);
        }

        public override void OnDisappearingInherit()
        {
            MessagingCenter.Unsubscribe<AccountInfo, long>(this, "OrderStatusUpdate");
        }
    }
}
