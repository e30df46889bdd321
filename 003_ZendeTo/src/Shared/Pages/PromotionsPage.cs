/*
 * Lists promotions loaded from the server and lets the user open or add one. The constructor first
 * shows a loading label, then calls the "GetPromos" API on a background task. On the main thread
 * it either fills the shared Promos collection and swaps in a ListView bound to it, or shows an
 * error alert. The Add button puts a blank Promotion into the same collection and opens its detail
 * page modally. Promotion reads its fields from a JsonObj, using defaults for missing fields.
 */
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ZendeTo
{
    public class PromotionsPage : CustomContentDetailPage
    {
        /// <summary>
        /// The Add button and the ListView share this collection. Because it is observable, a
        /// promotion added after the list appears shows up in the list without a rebuild.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<Promotion> Promos = new System.Collections.ObjectModel.ObservableCollection<Promotion>();

        public PromotionsPage()
        {
            menuType = MenuType.MainMenu;
            TerminationMethod = PageTerminationMethod.GotoMainPage;

            TopMenuButtons.Add(new Button
            {
                Text = "  Add  ",
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                Command = new Command(() =>
                {
                    Promotion promo = new Promotion();
                    Promos.Add(promo);
                    OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(new PromotionDetailPage(promo)));
                }),
            });

            StackLayout promoStack = new StackLayout
            {
                Children =
                {
                    GetNavStack(),
                    new Label
                    {
                        Text = Translation.GetText(Trx.General_Loading),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                    },
                },
            };

            Content = promoStack;

            // The API wait runs off the UI thread so the constructor returns at once. Every view
            // change is marshalled back with BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                JsonObj json = await APICall.CallAndWaitAsync("GetPromos");

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Only msg_no 200 counts as success. A reply without msg_no reads as 0 and
                    // takes the error branch.
                    if (json.getInt("msg_no", 0) == 200)
                    {
                        // Clearing first also drops any blank promotions added with the Add button
                        // before the reply arrived.
                        Promos.Clear();
                        System.Collections.ArrayList array = json.getArray("Promos");
                        foreach (JsonObj jpromo in array)
                        {
                            Promos.Add(new Promotion(jpromo));
                        }

                        ListView promoListView = new ListView
                        {
                            ItemsSource = Promos,
                        };
                        // The tapped row is the Promotion object itself, so the detail page works
                        // on the same instance the list holds.
                        promoListView.ItemTapped += (object sender, ItemTappedEventArgs e) =>
                        {
                            OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(new PromotionDetailPage((Promotion)e.Item)));
                        };
                        Content = new StackLayout
                        {
                            Children =
                            {
                                GetNavStack(),
                                promoListView,
                            },
                        };
                    }
                    else
                    {
                        OtherExtensions.DoNotAwait(DisplayErrorAlert(Trx.Error_UnableToCompleteRequest));
                    }
                });
            });
        }
    }

    public class Promotion
    {
        public long Id;
        public string Name;
        public OrderType orderType;
        public int Param1;
        public double DiscountPercent;
        public double Discount;
        public double FeePercent;
        public double Fee;
        public string FeeName = "";

        public Promotion()
        {
        }

        /// <summary>
        /// A missing field falls back to its default: 0 or "" for most, 1 for orderType and -1 for
        /// param1.
        /// </summary>
        public Promotion(JsonObj jpromo)
        {
            Id = jpromo.getLong("id", 0);
            Name = jpromo.getString("name", "");
            orderType = (OrderType)jpromo.getInt("orderType", 1);
            Param1 = jpromo.getInt("param1", -1);
            DiscountPercent = jpromo.getDouble("discountPercent", 0);
            Discount = jpromo.getDouble("discount", 0);
            FeePercent = jpromo.getDouble("feePercent", 0);
            Fee = jpromo.getDouble("fee", 0);
            FeeName = jpromo.getString("feeName", "");
        }

        /// <summary>
        /// The ListView has no item template, so each row shows this Name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Holds an id and a start and end time. The parameterless constructor leaves both times at
    /// DateTime's default value.
    /// </summary>
    public class PromotionTime
    {
        public long Id;
        public DateTime Start;
        public DateTime End;

        public PromotionTime()
        {
        }
    }
}
