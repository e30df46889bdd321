/*
 * Lets a signing-up driver attach a vehicle picture from the camera or the photo library, and
 * moves between the driver-picture and driver-info signup steps. The constructor builds the layout
 * and starts media initialisation. It then fills ImageStack from whichever source exists: picked
 * bytes in AccountInfo.AutoImageStream first, else a remote image for a positive
 * AccountInfo.AutoImageId, else a placeholder. The camera and library handlers both store the new
 * bytes in AccountInfo.AutoImageStream and swap the preview in ImageStack. NextClicked advances
 * only once bytes or a non-zero id exist, and DriverSignupDriverInfoPage later uploads those
 * bytes.
 */
using System;
using System.IO;
using Xamarin.Forms;

using Plugin.Media;
using Plugin.Media.Abstractions;

namespace ZendeTo
{
    public class DriverSignupAutoPicturePage : BaseOrderRequestPage
    {

        Button BackButton;
        Button NextButton;
        Button CameraBtn;
        Button LibraryBtn;
        /// <summary>
        /// Current preview. Each pick replaces it with a plain Image over the byte array, and the
        /// constructor may use a RemoteImage instead.
        /// </summary>
        Image ChosenImage;
        /// <summary>
        /// Holds the single preview. The pick handlers clear it before adding, so repeated picks
        /// replace the preview rather than stacking.
        /// </summary>
        StackLayout ImageStack;
        
        public DriverSignupAutoPicturePage()
            : base(true)
        {
            menuType = MenuType.None;
            TerminationMethod = PageTerminationMethod.GotoMainPage;

            string strTitle = Translation.GetText(Trx.Signup_PictureAuto);
            string imageFile = "icons8camera30.png";

            double WidthPadding = DeviceDependent.proportionalWidth(10);
            double HeightPadding = DeviceDependent.proportionalWidth(15);


            // Starts hidden. initMedia shows it only after confirming a camera and photo-taking
            // support, so devices without either offer only the library button.
            CameraBtn = new Button
            {
                Text = Translation.GetText(Trx.General_FromCamera),
                IsVisible = false,
                BackgroundColor = Color.Magenta,
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                Padding = new Thickness(5, HeightPadding),
                Margin = new Thickness(WidthPadding, 5),
                Command = new Command(CameraClicked)
            };

            LibraryBtn = new Button
            {
                Text = Translation.GetText(Trx.General_FromLibrary),
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                Padding = new Thickness(5, HeightPadding),
                Margin = new Thickness(WidthPadding, 5),
                Command = new Command(LibraryClicked)
            };

            StackLayout ButtonStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    CameraBtn,
                    LibraryBtn
                }
            };

            ImageStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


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
                Text = "  " + Translation.GetText(Trx.General_Next) + " »  ",
                BackgroundColor = Color.Blue,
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
                    ImageStack,
                    ButtonStack,
                    ButGrid
                }
            };

            this.Content = mainstack;

            // Runs asynchronously on the main thread, so CameraBtn visibility changes after
            // Content is already set. It must come after CameraBtn is created because the callback
            // writes to it.
            initMedia();

            // Locally picked bytes win over an uploaded image id, so a picture chosen on this
            // visit is shown even if an older id exists.
            if(AccountInfo.AutoImageStream != null)
            {
                // Captured in a local so the stream factory below keeps this exact array even if
                // AccountInfo.AutoImageStream is reassigned later.
                byte[] imageBytes = AccountInfo.AutoImageStream;

                // FromStream takes a factory. Returning a new MemoryStream on every call lets each
                // load read from position zero instead of from a spent stream.
                ChosenImage = new Image()
                {
                    Source = ImageSource.FromStream(() => new MemoryStream(imageBytes)),
                    HeightRequest = 200,
                    HorizontalOptions = LayoutOptions.Center
                };

                ImageStack.Children.Clear();
                ImageStack.Children.Add(ChosenImage);

                
            }
            else if(AccountInfo.AutoImageId > 0)
            {
                // Only a positive id counts as an existing uploaded picture. Zero or a negative
                // value falls through to the placeholder.
                Logger.Log(LogLevel.Info, "**** Using Remote Image");
                ChosenImage = new RemoteImage(AccountInfo.AutoImageId, 800, 800, false, "Order")
                {
                    HeightRequest = 200,
                    HorizontalOptions = LayoutOptions.Center
                };

                ImageStack.Children.Clear();
                ImageStack.Children.Add(ChosenImage);
            }
            else
            {
                Logger.Log(LogLevel.Info, "**** Using Temp Image");
                // ImageStack is still empty here, which showTempImage relies on because it adds
                // without clearing.
                showTempImage();
            }

        }
        
        /// <summary>
        /// Discards any picked bytes before leaving for RequestDeliveryItemDescPage, so a later
        /// visit starts without a local picture.
        /// </summary>
        private void SkipClicked(object obj)
        {
            AccountInfo.AutoImageStream = null;
            
            ClosePage("RequestDeliveryItemDescPage", null, false, 1);
            Logger.Log(LogLevel.Info, "Skip Clicked");
            return;
        }

        private void LibraryClicked(object obj)
        {
            // The Command delegate is synchronous, so the picker is awaited inside a main-thread
            // callback, and the preview update then also runs on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Asks the plugin to downscale and compress the photo before its bytes are read.
                MediaFile file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 92
                });

                // A null result, as when the user cancels, leaves the earlier preview and
                // AccountInfo value unchanged.
                if (file == null)
                    return;

                // Stored in shared AccountInfo first, so NextClicked and the later upload see the
                // new picture.
                AccountInfo.AutoImageStream = file.ReadRotatedBytes();
                byte[] imageBytes = AccountInfo.AutoImageStream;
                ChosenImage = new Image()
                {
                    Source = ImageSource.FromStream(() => new MemoryStream(imageBytes)),
                    HeightRequest = 200,
                    HorizontalOptions = LayoutOptions.Center
                };

                // ImageStack is assigned in the constructor before any button can fire. The check
                // only skips the preview update, since the bytes are already saved.
                if(ImageStack != null)
                {
                    ImageStack.Children.Clear();
                    ImageStack.Children.Add(ChosenImage);
                }

            });
        }

        private void CameraClicked(object obj)
        {
            // Same flow as LibraryClicked, but the photo comes from the camera.
            Logger.Log(LogLevel.Info, "*************** Camera Version 3");
            Device.BeginInvokeOnMainThread(async () =>
            {
                // RotateImage asks the plugin to correct orientation. The size and quality match
                // the library picker so both sources yield similar bytes.
                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test.png",
                    RotateImage = true,
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 92
                });

                // Null when no photo was taken. The previous picture stays in place.
                if (file == null)
                    return;

                AccountInfo.AutoImageStream = file.ReadRotatedBytes();
                byte[] imageBytes = AccountInfo.AutoImageStream;
                ChosenImage = new Image()
                {
                    Source = ImageSource.FromStream(() => new MemoryStream(imageBytes)),
                    HeightRequest = 200,
                    HorizontalOptions = LayoutOptions.Center
                };

                if (ImageStack != null)
                {
                    ImageStack.Children.Clear();
                    ImageStack.Children.Add(ChosenImage);
                }

            });
        }

        /// <summary>
        /// Public, and called once from the constructor. The camera button's visibility depends on
        /// its result.
        /// </summary>
        public void initMedia()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Initialize must complete before IsCameraAvailable and IsTakePhotoSupported are
                // read.
                await CrossMedia.Current.Initialize();
                // If either flag is false, the button is hidden.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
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


        /// <summary>
        /// Goes back to the driver-picture step without clearing the chosen vehicle picture.
        /// </summary>
        public void BackClicked(object obj)
        {
            ClosePage("DriverSignupDriverPicturePage", null, false, 1);
            return;
        }

        public void NextClicked(object obj)
        {
            // Blocks only when there are no bytes and the id is exactly 0. Picked bytes or any
            // non-zero id lets the user continue.
            if(AccountInfo.AutoImageStream == null && AccountInfo.AutoImageId == 0)
            {
                // Reuses the page title text, followed by a period, as the error message.
                DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.Signup_PictureAuto) + ".", Translation.GetText(Trx.General_OK));
                return;
            }
            // Moves on to name and date-of-birth entry, where the picture is uploaded.
            ClosePage("DriverSignupDriverInfoPage", null, false, 1);
            return;
        }

        private void showTempImage()
        {
            ImageStack.Children.Add(new StackLayout
            {
                HeightRequest = 200,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Aqua,
                Children =
                    {
                        new StackLayout
                        {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                new Image
                                {
                                    Source = "icons8picture96.png"
                                },
                                new Label
                                {
                                    Text = Translation.GetText(Trx.Signup_PictureAuto),
                                    VerticalTextAlignment = TextAlignment.Center,
                                    HorizontalTextAlignment = TextAlignment.Center
                                }
                            }
                        }
                    }
            });

        }
        
    }
}
