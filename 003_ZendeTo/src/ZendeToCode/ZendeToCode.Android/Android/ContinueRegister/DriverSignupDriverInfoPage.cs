/*
 * Collects the driver's first name, last name and date of birth, then submits the driver signup.
 * NextClicked copies the fields into AccountInfo and blocks the UI. On a background task it then
 * calls the DriverSignup API with those values, the first entry of AccountInfo.AccessRequests and
 * AccountInfo.AutoSize, all chosen on earlier pages. Only when that call returns msg_no 200 does
 * it upload the account picture, then the vehicle picture, each optional, storing each returned
 * ImageId. A failed call unblocks the UI and shows an error; success leads to SignupPendingPage.
 * Every UI change from the background task is sent back to the main thread.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;

using Plugin.Media;
using Plugin.Media.Abstractions;

namespace ZendeTo
{
    public class DriverSignupDriverInfoPage : BaseOrderRequestPage
    {
        /// <summary>
        /// Exposed publicly but only assignable here.
        /// </summary>
        public Button BackButton { get; private set; }
        public Button NextButton { get; private set; }
        Entry FirstName;
        Entry LastName;
        /// <summary>
        /// Limited to today or earlier by MaximumDate, and shown in long date format.
        /// </summary>
        DatePicker DOBPicker;




        public DriverSignupDriverInfoPage()
            : base(true)
        {
            menuType = MenuType.None;
            TerminationMethod = PageTerminationMethod.GotoMainPage;
            string strTitle = Translation.GetText(Trx.Signup_DriverInfo);
            string imageFile = "icons8camera30.png";

            double WidthPadding = DeviceDependent.proportionalWidth(10);
            double HeightPadding = DeviceDependent.proportionalWidth(15);



            BackButton = new Button
            {
                Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
                BackgroundColor = Color.Orange,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(0, 0, 10, 0),
                Command = new Command(BackClicked),
            };

            NextButton = new Button
            {
                Text = "  " + Translation.GetText(Trx.General_Send) + " »  ",
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(10, 0, 0, 0),
                Command = new Command(NextClicked),
            };

            Grid ButGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin),
            };
            ButGrid.Children.Add(BackButton, 0, 0);
            ButGrid.Children.Add(NextButton, 1, 0);


            // Prefilled from AccountInfo so values entered earlier reappear. They are written back
            // only by UpdateFields when Send is pressed.
            FirstName = new Entry()
            {
                Placeholder = Translation.GetText(Trx.Contacts_FirstName),
                Text = AccountInfo.FirstName
            };
            LastName = new Entry()
            {
                Placeholder = Translation.GetText(Trx.Contacts_LastName),
                Text = AccountInfo.LastName
            };
            // The initial date is assigned after the picker is built, from AccountInfo.DOB.
            DOBPicker = new DatePicker()
            {
                MaximumDate = DateTime.Today,
                Format = "D"
            };
            DOBPicker.Date = AccountInfo.DOB;


            StackLayout mainstack = new StackLayout()
            {
                Children = {
                    GetNavStack(),
                    new StackLayout{

                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(10,5,10,5),
                        Children = {
                            new Xamarin.Forms.Image()
                            {
                                Source = imageFile,

                            },
                            new Label
                            {
                                Text = strTitle,
                                TextColor = Color.White,
                                FontSize = DeviceDependent.FontSize(24)
                            }
                        }
                    },
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            GetEntryView(FirstName, Trx.Contacts_FirstName),
                            GetEntryView(LastName, Trx.Contacts_LastName),
                            GetEntryView(DOBPicker, Trx.Settings_DOB)
                        }
                    },
                    ButGrid
                }
            };

            this.Content = mainstack;
        }

        /// <summary>
        /// Handler for the Send button, which runs the whole signup and upload sequence.
        /// </summary>
        void NextClicked(object obj)
        {

            // Must run first, because the request string below reads the names and date from
            // AccountInfo, not from the controls.
            UpdateFields();


            Device.BeginInvokeOnMainThread(async () =>
            {
                // Awaited before the background task starts, so input is blocked while the
                // requests run.
                await BaseApp.BlockInterface();

                // Moves the network calls off the main thread. DoNotAwait lets the main-thread
                // callback return at once while the task continues.
                Task.Run(async () =>
                {
                    // Names are URL-encoded. AccessRequests[0] requires at least one entry, which
                    // DriverSignupServicePage.SetValue guarantees by keeping exactly one.
                    JsonObj jResult = await APICall.CallAndWaitAsync("DriverSignup",
                            "&firstName=" + APICall.UrlEncode(AccountInfo.FirstName) +
                            "&lastName=" + APICall.UrlEncode(AccountInfo.LastName) +
                            "&dob=" + AccountInfo.DOB.URLDBTime() +
                            "&requestType=" + AccountInfo.AccessRequests[0] +
                            "&autoSize=" + AccountInfo.AutoSize,
                        true);

                    // getInt defaults to 0, so a missing msg_no counts as a failure.
                    if (jResult.getInt("msg_no", 0) == 200)
                    {
                        // The account picture is optional. When it is null, the flow goes straight
                        // to the vehicle picture.
                        if(AccountInfo.AccountImageStream != null)
                        {
                            Logger.Log(LogLevel.Info, "Uploading Account Image");
                            var upDict = new System.Collections.Generic.Dictionary<string, string>
                            {
                                {"type", "2"},      //Document type
                                {"item", "UserImage"},      //Item type
                                {"itemId", "1"}       //Id of the item
                            };

                            JsonObj jResult0 = await APICall.UploadFileAsync(upDict, AccountInfo.AccountImageStream);
                            if (jResult0.getInt("msg_no", 0) == 200)
                            {
                                // A reply without ImageId stores 0.
                                AccountInfo.AccountImageId = jResult0.getInt("ImageId", 0);
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await BaseApp.UnblockInterface();
                                    DisplayErrorAlert(Trx.Error_UnableToCompleteRequest).DoNotAwait();
                                });
                                // Stops before the vehicle upload and before any navigation. The
                                // user stays on this page with the UI unblocked, and the
                                // DriverSignup call has already succeeded.
                                return;
                            }

                        }

                        // The vehicle picture is also optional. Without it, a successful signup
                        // goes directly to SignupPendingPage.
                        if (AccountInfo.AutoImageStream != null)
                        {
                            Logger.Log(LogLevel.Info, "Uploading Driver Image");
                            var upDict = new System.Collections.Generic.Dictionary<string, string>
                            {
                                {"type", "2"},      //Document type
                                {"item", "UserImage"},      //Item type
                                {"itemId", "2"}       //Id of the item
                            };

                            JsonObj jResult1 = await APICall.UploadFileAsync(upDict, AccountInfo.AutoImageStream);
                            if (jResult1.getInt("msg_no", 0) == 200)
                            {
                                // Stored even though the page navigates away immediately, so later
                                // pages can refer to the uploaded picture.
                                AccountInfo.AutoImageId = jResult1.getInt("ImageId", 0);

                                // The UI is unblocked before ClosePage, and both run on the main
                                // thread because this code is inside Task.Run.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await BaseApp.UnblockInterface();
                                    ClosePage("SignupPendingPage", null, false, 1);
                                    return;
                                });

                            }
                            else
                            {
                                // The signup and any account picture are already sent at this
                                // point. Pressing Send again repeats the whole sequence from the
                                // DriverSignup call.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await BaseApp.UnblockInterface();
                                    DisplayErrorAlert(Trx.Error_UnableToCompleteRequest).DoNotAwait();
                                });
                            }

                        }
                        else
                        {
                            // Reached when signup succeeded and no vehicle picture was picked.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await BaseApp.UnblockInterface();
                                ClosePage("SignupPendingPage", null, false, 1);
                                return;
                            });
                        }

                    }
                    else
                    {
                        // The DriverSignup call itself failed, so nothing was uploaded.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await BaseApp.UnblockInterface();
                            DisplayErrorAlert(Trx.Error_UnableToCompleteRequest).DoNotAwait();
                        });
                        
                    }


                }).DoNotAwait();
                return;

            });

        }

        /// <summary>
        /// Returns to the vehicle-picture step. Edits not yet saved by UpdateFields are not copied
        /// to AccountInfo.
        /// </summary>
        void BackClicked(object obj)
        {
            ClosePage("DriverSignupAutoPicturePage", null, false, 1);
            return;
        }

        /// <summary>
        /// Puts the cursor in the first-name field every time the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            FirstName.Focus();
        }

        /// <summary>
        /// Wraps any view with a translated caption in a light-cyan frame, so the text entries and
        /// the date picker look alike.
        /// </summary>
        Frame GetEntryView(View EntryField, Trx label)
        {
            return new Frame
            {
                BackgroundColor = Color.LightCyan,
                Margin = new Thickness(5),
                Content = new StackLayout()
                {
                    Children =
                        {
                            new Label
                            {
                                Text = Translation.GetText(label)
                            },
                            EntryField
                        }
                }
            };
        }

        /// <summary>
        /// Copies the controls into shared AccountInfo. It is called only from NextClicked.
        /// </summary>
        void UpdateFields()
        {
            AccountInfo.FirstName = FirstName.Text;
            AccountInfo.LastName = LastName.Text;
            AccountInfo.DOB = DOBPicker.Date;
        }
    }
}
