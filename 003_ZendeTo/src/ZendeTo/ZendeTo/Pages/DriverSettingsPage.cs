/*
 * Builds a driver settings screen showing a language picker, the vehicle and driver pictures, the
 * vehicle type and the app version, and saves the chosen language through an API call. Save sends
 * the picker's value as an integer to "SetUserSetting". The reply comes back through
 * MessagingCenter under "APIResponseSetUserSetting", which the constructor subscribes to and
 * CleanupPage unsubscribes from. Only a reply with msg_no 200 applies the language locally and
 * closes the page. The layout is rebuilt each time the page appears, but the picker is created
 * once and reused, so its selection carries over between rebuilds.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZendeTo
{
    public class DriverSettingsPage : CustomContentDetailPage
    {
        /// <summary>
        /// Created once in the constructor and placed into each rebuilt layout; SaveResponse and
        /// Save both read its SelectedItem, so this same instance must be the one on screen.
        /// </summary>
        Picker LanguagePicker;
        /// <summary>
        /// Reassigned on every OnAppearing to the row holding the vehicle picture and its Change
        /// button.
        /// </summary>
        ViewCell AccountPicture;
        public DriverSettingsPage()
        {
            // The order of this list sets the order of the picker entries.
            List<Language> languages = new List<Language>();
            languages.Add(Language.English);
            languages.Add(Language.Francais);
            // Starts on the current language, so pressing Save without changing anything resends
            // the current setting.
            LanguagePicker = new Picker() { ItemsSource = languages, SelectedItem = Translation.SelectedLanguage };
            // The reply to Save arrives under this message name; the subscription stays active
            // until CleanupPage removes it.
            MessagingCenter.Subscribe<APICall, JsonObj>(this, "APIResponseSetUserSetting", SaveResponse);
        }
        private void SaveResponse(APICall arg1, JsonObj json)
        {
            // The message may arrive from wherever the API call completes, so alerts and
            // navigation are moved onto the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Unblocked before either outcome is shown, so a failed save still leaves the page
                // usable.
                await BaseApp.UnblockInterface();
                // A reply without msg_no reads as 0 and is treated as a failure.
                if (json.getInt("msg_no", 0) == 200)
                {
                    // The app language changes only after the server has accepted the setting.
                    Translation.SelectedLanguage = (Language)LanguagePicker.SelectedItem;
                    await DisplaySuccessAlert(Trx.Settings_SettingsSaved);
                    ClosePage("MainPage");
                }
                else
                {
                    // The page stays open and Translation.SelectedLanguage is unchanged, so the
                    // user can try again.
                    await DisplayErrorAlert(Trx.Settings_SaveFailed);
                }
            });
        }
        public override void CleanupPage()
        {
            base.CleanupPage();
            // Without this, the page would keep handling replies after it has been closed.
            MessagingCenter.Unsubscribe<APICall, JsonObj>(this, "APIResponseSetUserSetting");
        }
        private void Save(object obj)
        {
            // The enum's integer value is sent, giving a query fragment such as
            // "&setting=language&value=n".
            Language lang = (Language)LanguagePicker.SelectedItem;
            // Not awaited, because the outcome is handled in SaveResponse when the reply message
            // arrives.
            BaseApp.ApiCall("SetUserSetting", string.Format("&setting=language&value={0}", (int)lang), true, true, this).DoNotAwait();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The cell wraps the shared picker, so every rebuild shows the same selection.
            PickerCell LanguageCell = new PickerCell() { Label = Translation.GetText(Trx.General_Language), Picker = LanguagePicker };
            Logger.Log(LogLevel.Info, "Auto Image Id=" + AccountInfo.AutoImageId.ToString());
            Image AutoImage = new Image();
            // If the id is 0 or less, an empty Image stays in the row, and it still receives the
            // tap handler below.
            if (AccountInfo.AutoImageId > 0)
            {
                AutoImage = new RemoteImage(AccountInfo.AutoImageId, 400, 400, false, "General") { HorizontalOptions = LayoutOptions.End };
            }
            // Tapping the picture opens the same modal page as the Change button.
            AutoImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    BaseApp.ShowModalPage(new TaxiSettingsPage(), true).DoNotAwait();
                })
            });
            AccountPicture = new ViewCell
            {
                View = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 100.0,
                    Margin = new Thickness(20, 5, 5, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label
                        {
                            Text = Translation.GetText(Trx.General_AutoPicture),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                        },
                        new Button
                        {
                            Text = Translation.GetText(Trx.General_Change),
                            Command = new Command(() =>
                            {
                                BaseApp.ShowModalPage(new TaxiSettingsPage(), true).DoNotAwait();
                            }),
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center,
                        },
                        AutoImage,
                    }
                }
            };
            // The driver picture is display-only; unlike the vehicle picture, it has no tap
            // handler and no Change button.
            Image AccountImage = new Image();
            if (AccountInfo.AccountImageId > 0)
            {
                AccountImage = new RemoteImage(AccountInfo.AccountImageId, 400, 400, false, "General") { HorizontalOptions = LayoutOptions.End };
            }
            ViewCell AccountImageCell = new ViewCell
            {
                View = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 100.0,
                    Margin = new Thickness(20, 5, 5, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new Label
                        {
                            Text = Translation.GetText(Trx.Signup_PictureDriver),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                        },
                        AccountImage,
                    }
                }
            };
            // The order of the cells in this section sets the order of the rows on screen.
            TableSection TaxiSection = new TableSection(Translation.GetText(Trx.General_General))
            {
                LanguageCell,
                new TextSettingCell { Label = Translation.GetText(Trx.Settings_AutoType), Value = DeliveryAutoType.ToString(AccountInfo.AutoSize) },
                AccountPicture,
                AccountImageCell,
                new TextSettingCell { Label = "Version", Value = DependencyService.Get<IAppVersion>().Version + "/" + DependencyService.Get<IAppVersion>().Build },
            };
            TableView table = new TableView
            {
                Root = new TableRoot
                {
                    TaxiSection
                },
                HasUnevenRows = true,
                Intent = TableIntent.Form
            };
            // The table background colour is set only on Android.
            if (DeviceDependent.IsAndroid())
            {
                table.BackgroundColor = DeviceDependent.TableBackgroundColor;
            }
            // The spaces around the text widen the button.
            Button cancelButton = new Button() { BackgroundColor = Color.Red, TextColor = Color.White, Text = "  " + Translation.GetText(Trx.General_Cancel) + "  " };
            cancelButton.Command = new Command(() =>
            {
                // Closes without calling the API; Translation.SelectedLanguage stays as it was.
                ClosePage("MainPage");
            });
            Button saveButton = new Button() { BackgroundColor = Color.Green, TextColor = Color.White, Text = "   " + Translation.GetText(Trx.General_Save) + "   " };
            // Command passes its parameter to Save, which ignores it.
            saveButton.Command = new Command(Save);
            StackLayout saveList = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
            saveList.Children.Add(cancelButton);
            saveList.Children.Add(saveButton);
            StackLayout layout = new StackLayout()
            {
                Margin = new Thickness(0, 0, 0, DeviceDependent.BottomMargin),
                Children =
                {
                    GetNavStack(),
                    table,
                    saveList,
                }
            };
            // Replaces the whole page content on every appearance.
            Content = layout;
        }
    }
}
