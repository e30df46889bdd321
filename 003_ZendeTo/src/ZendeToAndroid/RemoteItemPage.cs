/*
 * Shows one shop item as a modal page with a quantity picker and an add-to-cart button. The
 * constructor makes sure it holds a StoreItem, then lays out the images, texts, price and quantity
 * controls. It then calls SetQuantity so the quantity label gets its text. Adding to the cart
 * updates the cart, sends CartUpdated, refreshes the cart badge and closes the page.
 */
using System;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// A shop item: its images, name, description and price, and a quantity to add to the cart.
    /// </summary>
    public class RemoteItemPage : CustomContentDetailPage
    {
        StoreItem Item;
        int Quantity = 1;
        Label QuantityLabel;

        public RemoteItemPage(CategoryDisplayPageItem item)
        {
            // A list entry that is not already a StoreItem is wrapped in a new StoreItem built
            // from its own name, image, description, id and type. The rest of the page can then
            // read StoreItem members such as images and price.
            Item = item as StoreItem ?? new StoreItem(item.name, item.image, item.description, item.Id, 0, null, item.Type);
            menuType = MenuType.Back;
            TerminationMethod = PageTerminationMethod.ModalPop;
            cartDisplay = CartDisplayType.Show;

            var images = new StackLayout { Orientation = StackOrientation.Horizontal };
            // Each id in the item's image list gets its own image, side by side in a horizontal
            // scroller. With no list or an empty one, the single main image is shown instead.
            if (Item.images != null && Item.images.Count > 0)
            {
                foreach (int imageId in Item.images)
                    images.Children.Add(new RemoteImage(imageId, 500, 250));
            }
            else
            {
                images.Children.Add(new RemoteImage(Item.image, 500, 250));
            }

            QuantityLabel = new Label { TextColor = Color.White, FontSize = DeviceDependent.FontSize(24), VerticalOptions = LayoutOptions.Center };

            Content = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, DeviceDependent.BottomMargin),
                Children =
                {
                    GetNavStack(),
                    new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = images },
                    new Label { Text = Item.name, TextColor = Color.White, FontSize = DeviceDependent.FontSize(24), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center },
                    new Label { Text = Item.description, TextColor = Color.White, HorizontalOptions = LayoutOptions.Center },
                    new Label { Text = Item.price.FormatAmount(), TextColor = Color.LightGreen, FontSize = DeviceDependent.FontSize(24), HorizontalOptions = LayoutOptions.Center },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Center,
                        Children =
                        {
                            new Label { Text = Translation.GetText(Trx.Order_Quantity) + ":", TextColor = Color.White, VerticalOptions = LayoutOptions.Center },
                            new Button { Text = "  -  ", BackgroundColor = Color.Red, TextColor = Color.White, Command = new Command(() => { SetQuantity(Quantity - 1); }) },
                            QuantityLabel,
                            new Button { Text = "  +  ", BackgroundColor = Color.Green, TextColor = Color.White, Command = new Command(() => { SetQuantity(Quantity + 1); }) }
                        }
                    },
                    new Button
                    {
                        Text = "  " + Translation.GetText(Trx.Shop_AddToCart) + "  ",
                        BackgroundColor = Color.Blue,
                        TextColor = Color.White,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center,
                        Command = new Command(AddToCartClicked)
                    }
                }
            };
            // QuantityLabel starts without text, so this call puts the initial 1 on screen. It has
            // to come after QuantityLabel is created.
            SetQuantity(1);
        }

        void SetQuantity(int qty)
        {
            // Clamps to at least 1, so pressing minus at 1 keeps 1. There is no upper bound.
            Quantity = Math.Max(qty, 1);
            QuantityLabel.Text = Quantity.ToString();
        }

        void AddToCartClicked(object obj)
        {
            // The steps run in this order: add to the cart, notify CartUpdated subscribers,
            // refresh the badge, then close. Listeners therefore see the new cart before the page
            // goes away.
            ShoppingCart.addItem(Item, Quantity);
            MessagingCenter.Send<Page>(this, "CartUpdated");
            BaseApp.SetCartBadge();
            ClosePage();
        }
    }
}
