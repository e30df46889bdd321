/*
 * Lets a driver who is signing up supply a photo of themselves, either from the photo library or,
 * where the device supports it, from the camera. The constructor builds the layout and then fills
 * ImageStack with one of three things: bytes already held in AccountInfo.AccountImageStream, else
 * a remote image looked up by AccountInfo.AccountImageId, else a placeholder. Picking or taking a
 * photo stores the rotated bytes in AccountInfo.AccountImageStream and swaps the preview, so the
 * choice outlives this page through AccountInfo. Next leaves only once bytes or a nonzero image id
 * exist, while Back picks its target page from AccountInfo.AccessRequests[0].
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// A sign-up step page whose navigation is done by naming the next page to ClosePage.
    /// </summary>
    public class DriverSignupDriverPicturePage : BaseOrderRequestPage
    {
        Button BackButton, NextButton;
        Button CameraBtn, LibraryBtn;
        Image ChosenImage;

        /// <summary>
        /// Holds the current preview; the camera and library handlers clear it before adding, so
        /// only the latest picture is shown.
        /// </summary>
        StackLayout ImageStack;

        public DriverSignupDriverPicturePage() : base(false)
        {
            this.menuType = MenuType.None;
            TerminationMethod = PageTerminationMethod.GotoMainPage;

            string TitleLabel = Translation.GetText(Trx.Signup_PictureDriver);
            string TitleImage = "icons8camera30.png";

            double sideMargin = DeviceDependent.proportionalWidth(10);
            double vertMargin = DeviceDependent.proportionalWidth(15);


            // Starts hidden; initMedia makes it visible only after the media plugin reports both a
            // camera and photo-taking support.
            CameraBtn = new Button
            {
                Text = Translation.GetText(Trx.General_FromCamera),
                IsVisible = false,
                BackgroundColor = Color.Magenta,
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                Padding = new Thickness(5, vertMargin, 5, vertMargin),
                Margin = new Thickness(sideMargin, 5, sideMargin, 5),
                Command = new Command(CameraClicked)
            };


            LibraryBtn = new Button
            {
                Text = Translation.GetText(Trx.General_FromLibrary),
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                Padding = new Thickness(5, vertMargin, 5, vertMargin),
                Margin = new Thickness(sideMargin, 5, sideMargin, 5),
                Command = new Command(LibraryClicked)
            };




            // TOP ROW OF BUTTONS
            StackLayout topRow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    CameraBtn, LibraryBtn
                }
            };

            // IMAGE
            ImageStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };


            // NAV ROW OF BUTTONS
            BackButton = new Button
            {
                Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
                BackgroundColor = Color.Orange,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(0, 0, 10, 0),
                Command = new Command(BackClicked)
            };

            NextButton = new Button
            {
                Text = "  " + Translation.GetText(Trx.General_Next) + " »  ",
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Margin = new Thickness(10, 0, 0, 0),
                Command = new Command(NextClicked)
            };
            // A one-row grid puts Back in column 0 and Next in column 1, side by side and centred
            // as a pair.
            Grid bottomRow = new Grid
            {
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin),
            };

            bottomRow.Children.Add(BackButton, 0, 0);
            bottomRow.Children.Add(NextButton, 1, 0);

            // Top to bottom: navigation bar, title row with icon, the image area, the picker
            // buttons, then Back and Next.
            StackLayout verticalStack = new StackLayout()
            {
                Children =
                {
                    GetNavStack(),
                    new StackLayout {
                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness (10, 5, 10, 5 ),
                        Children = {
                           new Image { Source = ImageSource.FromFile(TitleImage) },
                            new Label() {
                                Text = TitleLabel,
                                TextColor = Color.White,
                                FontSize = DeviceDependent.FontSize(24)
                            }
                        }
                    },
                    ImageStack, topRow, bottomRow
                }
            };



            //Sending the entire Stack to Parent class to show as Content
            Content = verticalStack;

            // The work inside is queued on the main thread, so the camera button's visibility is
            // settled after the constructor returns, not during it.
            initMedia();

            // Local bytes win over a remote id, so a photo picked on this visit is shown even when
            // an id is also set.
            if((AccountInfo.AccountImageStream != null))
            { 
                // The stream is created once here, and the lambda returns that same instance
                // whenever ImageSource asks for it.
                Stream stream = new MemoryStream(AccountInfo.AccountImageStream);
                ChosenImage = new Image { Source = ImageSource.FromStream(() => stream), HeightRequest = 200, HorizontalOptions = LayoutOptions.Center };
                ImageStack.Children.Clear();
                ImageStack.Children.Add(ChosenImage);
            }
            else if (AccountInfo.AccountImageId > 0)
            {
                Logger.Log(LogLevel.Info, "**** Using Remote Image");
                // Used only when no local bytes exist but the account already has a stored image
                // id greater than zero.
                ChosenImage = new RemoteImage(AccountInfo.AccountImageId, 800, 800, false, "Order")
                { HeightRequest = 200, HorizontalOptions = LayoutOptions.Center };
                ImageStack.Children.Clear();
                ImageStack.Children.Add(ChosenImage);
            }
            else
            {
                Logger.Log(LogLevel.Info, "**** Using Temp Image");
                // Neither bytes nor an id is set, so a placeholder stands in the image area until
                // a photo is chosen.
                showTempImage();
            }

        }

        void SkipClicked(object obj)
        {
            // Clears the stored bytes before leaving, so the pages after this one see no local
            // picture.
            AccountInfo.AccountImageStream = null;
            ClosePage("RequestDeliveryItemDescPage");
            Logger.Log(LogLevel.Info, "Skip Clicked");

        }

        void LibraryClicked(object obj)
        {
            // The picker runs inside an async lambda, so this handler returns before the user has
            // finished choosing.
            Device.BeginInvokeOnMainThread(async () =>
            {
#pragma warning disable CS0618 // Type or member is obsolete
                var file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 92
                });
#pragma warning restore CS0618 // Type or member is obsolete

                // A null result, for example when the picker is dismissed, leaves both the stored
                // bytes and the preview as they were.
                if (file == null)
                    return;
                // The bytes are saved before the preview is built, so NextClicked accepts the pick
                // even if ImageStack were null.
                AccountInfo.AccountImageStream = file.ReadRotatedBytes();

                Stream stream = new MemoryStream(AccountInfo.AccountImageStream);
                ChosenImage = new Image { Source = ImageSource.FromStream(() => stream), HeightRequest = 200, HorizontalOptions = LayoutOptions.Center };
                if (ImageStack != null)
                {
                    ImageStack.Children.Clear();
                    ImageStack.Children.Add(ChosenImage);
                }

            });
        }

        void CameraClicked(object obj)
        {
            Logger.Log(LogLevel.Info, "*************** Camera Version 3");
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Asks the plugin to rotate the photo and save it under the given directory and
                // name, at small size and quality 92 like the library path.
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    RotateImage=true,
                    Directory = "Sample",
                    Name = "test.png",
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 92
                });

                if (file == null)
                    return;
                // Same tail as LibraryClicked: store the bytes in AccountInfo first, then replace
                // the preview.
                AccountInfo.AccountImageStream = file.ReadRotatedBytes();

                Stream stream = new MemoryStream(AccountInfo.AccountImageStream);
                ChosenImage = new Image
                    { Source = ImageSource.FromStream(() => stream), HeightRequest = 200, HorizontalOptions = LayoutOptions.Center};
                if (ImageStack != null)
                {
                    ImageStack.Children.Clear();
                    ImageStack.Children.Add(ChosenImage);
                }
            });
        }


        public void initMedia()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The plugin must finish initialising before its camera flags are read on the next
                // line.
                await Plugin.Media.CrossMedia.Current.Initialize();

                // Both checks must pass; a device with a camera that cannot take photos through
                // the plugin keeps the button hidden.
                if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                {
                    Console.WriteLine("Camera Not Available");
                    CameraBtn.IsVisible = false;
                }
                else
                {
                    Console.WriteLine("Camera Available");
                    CameraBtn.IsVisible = true;
                }

            });
        }



        // - - - - - - - - - - - - - - - - - - - - - - - - NAV BUTTON CONTROLS
        public void BackClicked(object obj)
        {
            // Needs at least one entry in AccessRequests. A value of 1 returns to the auto class
            // page and 3 to the septic size page; any other value, such as 0 or 2, returns to the
            // service page.
            if (AccountInfo.AccessRequests[0] == 1)
            {
                ClosePage("DriverSignupAutoClassPage");
            }
            else if (AccountInfo.AccessRequests[0]== 3)
            {
                ClosePage("DriverSignupSepticAutoSizePage");
            }
            else
            {
                ClosePage("DriverSignupServicePage");
            }
        }

        public void NextClicked(object obj)
        {
            // Blocks only when both are absent: no bytes picked on this visit and an image id of
            // exactly 0.
            if(AccountInfo.AccountImageStream == null && AccountInfo.AccountImageId == 0)
            {
                // The message reuses the page's title text with a full stop added, telling the
                // user what is still missing.
                this.DisplayAlert(Translation.GetText(Trx.General_Error),
                    Translation.GetText(Trx.Signup_PictureDriver) + ".",
                    Translation.GetText(Trx.General_OK));
            }
            else
            {
                // Reached with either local bytes or a nonzero id, so the next page always has
                // some image to work from.
                ClosePage("DriverSignupAutoPicturePage");

            }
        }

        /// <summary>
        /// Adds without clearing first, so it relies on ImageStack being empty, as it is when the
        /// constructor calls it.
        /// </summary>
        private void showTempImage()
        {
            StackLayout tempImageStack = new StackLayout
            {
                HeightRequest = 200,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Aqua
            };

            // Stacks the picture icon above the prompt text, centred inside the 200-high aqua box.
            StackLayout s1 = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                Children = {
                    new Image
                    {
                        Source = "icons8picture96.png",
                    },
                    new Label
                    {
                        Text = Translation.GetText(Trx.Signup_PictureDriver ),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                }

            };

            tempImageStack.Children.Add(s1);

            this.ImageStack.Children.Add(tempImageStack);
        }

    }
}
