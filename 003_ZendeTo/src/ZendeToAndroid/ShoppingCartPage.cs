/*
 * Lists the cart's entries, each with a minus button, followed by a total and a Confirm button
 * that is enabled only while the cart has entries. ShowItems rebuilds the list, the total and the
 * button state from the shared cart list; it runs after construction and after every removal.
 * Confirming asks for a delivery location and submits a cash order while the interface is blocked.
 * On success it records the order, empties the cart and closes toward the orders page.
 */
using System;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// The shopping cart: its items, quantities and total; Confirm asks for the delivery location and places the order.
    /// </summary>
    public class ShoppingCartPage : CustomContentDetailPage
    {
        StackLayout ItemsLayout;
        Label TotalLabel;
        Button ConfirmButton;

        public ShoppingCartPage()
        {
            menuType = MenuType.MainMenu;
            cartDisplay = CartDisplayType.Hide;

            ItemsLayout = new StackLayout();
            TotalLabel = new Label
            {
                TextColor = Color.LightGreen,
                FontSize = DeviceDependent.FontSize(24),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };
            ConfirmButton = new Button
            {
                Text = "  " + Translation.GetText(Trx.General_Confirm) + "  ",
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Command = new Command(ConfirmClicked)
            };

            Content = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, DeviceDependent.BottomMargin),
                Children =
                {
                    GetNavStack(),
                    new Label
                    {
                        Text = Translation.GetText(Trx.Shop_Shop),
                        TextColor = Color.White,
                        FontSize = DeviceDependent.FontSize(24),
                        HorizontalOptions = LayoutOptions.Center
                    },
                    new ScrollView { Content = ItemsLayout, VerticalOptions = LayoutOptions.FillAndExpand },
                    TotalLabel,
                    ConfirmButton
                }
            };
            ShowItems();
        }

        /// <summary>
        /// Sums quantity times price over the cart. For example, 2 x 3.50 plus 1 x 4.00 gives
        /// 11.00, and an empty cart gives 0.
        /// </summary>
        double Total()
        {
            double total = 0;
            foreach (CartItem item in ShoppingCart.cartList)
            {
                total += item.quantity * item.item.price;
            }
            return total;
        }

        void ShowItems()
        {
            // Clearing first lets the method run again after each change without duplicating rows.
            // With an empty cart, only the empty-cart notice is added, because the loop then adds
            // nothing.
            ItemsLayout.Children.Clear();
            if (ShoppingCart.cartList.Count == 0)
            {
                ItemsLayout.Children.Add(new Label { Text = Translation.GetText(Trx.Shop_CartEmpty), TextColor = Color.White, HorizontalOptions = LayoutOptions.Center });
            }
            foreach (CartItem cartItem in ShoppingCart.cartList)
            {
                // The per-iteration copy keeps each minus button bound to its own entry.
                CartItem item = cartItem;
                ItemsLayout.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 5, 10, 5),
                    Children =
                    {
                        new RemoteImage(item.item.image, 0, 60),
                        new Label { Text = item.item.name, TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center },
                        new Label { Text = item.quantity + " x " + item.item.price.FormatAmount(), TextColor = Color.White, VerticalOptions = LayoutOptions.Center },
                        new Button { Text = "  -  ", BackgroundColor = Color.Red, TextColor = Color.White, Command = new Command(() => { RemoveItem(item); }) }
                    }
                });
            }
            TotalLabel.Text = Translation.GetText(Trx.Payment_Total) + ": " + Total().FormatAmount();
            ConfirmButton.IsEnabled = ShoppingCart.cartList.Count > 0;
        }

        void RemoveItem(CartItem item)
        {
            // Each tap removes one unit. An entry that reaches zero is dropped, so at quantity 1 a
            // tap takes it to 0 and its row disappears on the redraw.
            item.quantity--;
            if (item.quantity <= 0)
                ShoppingCart.cartList.Remove(item);
            MessagingCenter.Send<Page>(this, "CartUpdated");
            ShowItems();
        }

        void ConfirmClicked(object obj)
        {
            // The work runs on the main thread because it shows a location picker, alerts and
            // navigation. The cart is checked again here in case it was emptied before the
            // callback runs.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (ShoppingCart.cartList.Count == 0)
                    return;
                Location loc = await Location.SelectLocation(Translation.GetText(Trx.Location_SelectDeliveryLoc), this);
                // A null location ends the flow without submitting anything.
                if (loc == null)
                    return;

                Order order = new Order(DateTime.Now, ShoppingCart.cartList, loc);
                // The price sent is the order's own total, worked out from the cart list passed
                // in, and payment is fixed to cash.
                order.Price = order.Total;
                order.paymentMethod = new PaymentMethod(PaymentType.Cash);

                // The interface stays blocked only while the order is submitted, and it is
                // unblocked before either alert.
                await BaseApp.BlockInterface();
                bool ok = await order.SubmitOrderAsync();
                await BaseApp.UnblockInterface();
                if (ok)
                {
                    // The cart is cleared only after a successful submit, so a failed request
                    // leaves it in place for another try. Listeners are then told about the now
                    // empty cart.
                    GenericOrder.All.Add(order);
                    ShoppingCart.cartList.Clear();
                    MessagingCenter.Send<Page>(this, "CartUpdated");
                    await DisplaySuccessAlert(Trx.General_RequestSent);
                    ClosePage("MyOrdersPage");
                }
                else
                {
                    await DisplayErrorAlert(Trx.Error_UnableToCompleteRequest);
                }
            });
        }
    }
}
