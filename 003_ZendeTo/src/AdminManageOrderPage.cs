/*
 * Lets an administrator assign a driver to an order on a modal page with a driver picker and
 * Cancel and Save buttons. The constructor asks AccountInfo to refresh its driver list, binds the
 * picker to AccountInfo.Drivers and preselects the order's current driver. It then subscribes to
 * two MessagingCenter messages. One re-applies that selection when a driver list update arrives.
 * The other reports the result of the save request sent by Save.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZendeTo
{
    public class AdminManageOrderPage : CustomContentDetailPage
    {
        GenericOrder Order;

        Picker DriverPicker;

        public AdminManageOrderPage(GenericOrder order)
        {
            TerminationMethod = PageTerminationMethod.ModalPop;

            this.Order = order;
            // Selection at the end of the constructor may run before this refresh has filled the
            // list, so UserListUpdated sets the selection again once a "Driver" list update is
            // published.
            AccountInfo.UpdateDrivers();
            menuType = MenuType.Back;
            Grid actions = new Grid()
            {
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 10, 40),
            };
            actions.Children.Add(new Button()
            {
                Text = "Cancel",
                BackgroundColor = Color.Red,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Command = new Command(() =>
                {
                    this.ClosePage();
                }),
            }, 0, 0);
            actions.Children.Add(new Button()
            {
                Text = "Save",
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Command = new Command(Save),
            }, 1, 0);
            DriverPicker = new Picker()
            {
                ItemsSource = AccountInfo.Drivers,
                Margin = new Thickness(5, 20, 5, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            Logger.Log(LogLevel.Info, "Current Driver for Order: " + this.Order.DriverId);
            // Looks the driver up by id rather than using an object from the order, so the picker
            // gets the matching item from its own ItemsSource.
            DriverPicker.SelectedItem = AccountInfo.GetDriver(order.DriverId);
           
            Content = new StackLayout()
            {
                Children = {
                    GetNavStack(),
                    new StackLayout {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.Center,
                        Children = {new StackLayout{Orientation = StackOrientation.Horizontal, Children = { new Label{Text = "Driver:",TextColor = Color.White, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center},DriverPicker}} },
                    },
                    actions
                },
            };
            MessagingCenter.Subscribe<AccountInfo, string>(this, "UserListUpdated", UserListUpdated);
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseAdminUpdateOrder", AdminUpdateOrderResponse);
            Logger.Log(LogLevel.Info, "Launched Order Manager");
        }

        void UserListUpdated(AccountInfo arg1, string listType)
        {
            Logger.Log(LogLevel.Info, "UserList Update in Order List");
            // Other list types are ignored, so only driver list refreshes reset the picker.
            if (listType == "Driver")
            {
                DriverPicker.SelectedItem = AccountInfo.GetDriver(this.Order.DriverId);
                Logger.Log(LogLevel.Info, "Driver List Updated.");
            }
        }

        void AdminUpdateOrderResponse(APICall obj, JsonObj json)
        {
            // Switches to the main thread, because the alerts and closing the page are UI work and
            // the message may arrive on another thread.
            Device.BeginInvokeOnMainThread(async () =>
            {

                await BaseApp.UnblockInterface();
                // A missing msg_no reads as 0, so it is treated as a failure, like any code other
                // than 200.
                if (json.getInt("msg_no", 0) == 200)
                {
                    await DisplayAlert("Success", "Driver Has been Saved.", "OK");
                    this.ClosePage();
                }
                else
                {
                    await DisplayAlert("Error", "Unable To Save", "OK");
                }
            });
        }

        void Save(object obj)
        {

            var driver = (Driver)DriverPicker.SelectedItem;
            // With no selection the id sent is 0; for example, order 42 with driver 7 sends
            // "&action=SetDriver&idOrder=42&idDriver=7", and with none "&idDriver=0".
            long driverID = driver == null ? 0 : driver.Id;
            // The call is not awaited, and its outcome is handled in AdminUpdateOrderResponse.
            BaseApp.ApiCall("AdminUpdateOrder", "&action=SetDriver&idOrder=" + Order.Id + "&idDriver=" + driverID, true, true, this).DoNotAwait();
        }
    }

}
