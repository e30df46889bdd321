/*
 * Lets a driver attach a photo of the delivered package to the active driver order, then moves on
 * to the next drop-off page. The constructor builds the layout, starts the asynchronous camera
 * check in initMedia, and fills ImageStack with either the order's stored photo or a placeholder.
 * CameraClicked and LibraryClicked each store the new image bytes on the order's
 * DeliveryImageStream and swap the preview. NextClicked reads those bytes and CameraSupported to
 * decide whether the driver may continue, then opens the payment or notes page depending on the
 * order.
 */
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using System.IO;
using Plugin.Media;

namespace ZendeTo
{
    public class DeliveryDropoffPhotoPage: BaseOrderRequestPage
    {
        Button BackButton;
        Button NextButton;
        /// <summary>
        /// Order captured once from GenericOrder.ActiveDriverOrder in the constructor; the pickers
        /// write the photo bytes to it and NextClicked reads them.
        /// </summary>
        GenericOrder activeDeliveryOrder;
        private Button CameraBtn;
        private Button LibraryBtn;
        /// <summary>
        /// Starts true, so until initMedia's check finishes NextClicked still demands a photo; it
        /// becomes false only when the device cannot take photos.
        /// </summary>
        private bool CameraSupported = true;
        private Image ChosenImage;
        private StackLayout ImageStack;

        public DeliveryDropoffPhotoPage() : base(true)
        {
            menuType = MenuType.None;
            TerminationMethod = PageTerminationMethod.ModalPop;

            activeDeliveryOrder = GenericOrder.ActiveDriverOrder;

            string pageTitle = Translation.GetText(Trx.Delivery_TakeDeliveryPicture);
            string pageImage = "icons8camera30.png";

            double hMargin = DeviceDependent.proportionalWidth(10);
            double vPad = DeviceDependent.proportionalWidth(15);

            // Hidden at first; initMedia makes it visible only once the media plugin reports a
            // usable camera.
            CameraBtn = new Button
            {
                IsVisible = false,
                BackgroundColor = Color.Magenta,
                Text = Translation.GetText(Trx.General_FromCamera),
                Padding = new Thickness(5, vPad, 5, vPad),
                Margin = new Thickness(hMargin, 5, hMargin, 5),
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                Command = new Command(CameraClicked),
            };

            LibraryBtn = new Button
            {
                BackgroundColor = Color.Green,
                Text = Translation.GetText(Trx.General_FromLibrary),
                Padding = new Thickness(5,vPad,5, vPad),
                Margin = new Thickness(hMargin,5,hMargin,5),
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                Command = new Command(LibraryClicked),
            };


            StackLayout btnStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { CameraBtn },
            };

            // Holds one child at a time, either the placeholder or the chosen image; the pickers
            // clear it before adding the new preview.
            ImageStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            }; ;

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

            // Back sits in column 0 and Next in column 1 of a single row; the bottom margin comes
            // from DeviceDependent.BottomMargin.
            Grid NavButtonStack = new Grid()
            {
                HorizontalOptions = LayoutOptions.Center,                
                Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin),
            };

            NavButtonStack.Children.Add(BackButton, 0, 0);
            NavButtonStack.Children.Add(NextButton, 1, 0);

            Content = new StackLayout
            {
                Children = {
                     GetNavStack(),
                     new StackLayout {
                         Orientation = StackOrientation.Horizontal,
                         Margin = new Thickness(10,5,10,5),
                         Children = {
                             new Image {Source=pageImage},
                             new Label {Text=pageTitle,TextColor=Color.White,FontSize = DeviceDependent.FontSize(24)}
                         },
                     },
                     ImageStack,
                     btnStack,
                     NavButtonStack,
                   },
            };
            // Runs after Content is built because its callback toggles CameraBtn, which must
            // already be part of the page.
            initMedia();

            // When the page is opened again for an order that already has a photo, the stored
            // bytes are shown instead of the placeholder.
            if (activeDeliveryOrder.DeliveryImageStream != null)
            {
                // Wraps the stored byte array in a memory stream that the image source reads from.
                System.IO.Stream DeliveryImageStream = new System.IO.MemoryStream(activeDeliveryOrder.DeliveryImageStream);
                ChosenImage = new Xamarin.Forms.Image { Source = ImageSource.FromStream(() => DeliveryImageStream), HeightRequest=200, HorizontalOptions=LayoutOptions.Center};
                ImageStack?.Children.Clear();
                ImageStack?.Children.Add(ChosenImage);
            }
            else
            {
                showTempImage();
            }
        }

        void SkipClicked(object obj)
        {
            activeDeliveryOrder.DeliveryImageStream = null;
            Logger.Log(LogLevel.Info, "Skip Clicked");
        }



        void LibraryClicked(object obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Picks a small photo at compression quality 92; a null result leaves both the
                // order and the preview unchanged.
                MediaFile file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions() { PhotoSize = PhotoSize.Small, CompressionQuality = 92 });

                if (file == null)
                    return;

                // Storing the bytes on the order keeps the photo after leaving this page and is
                // what NextClicked checks.
                activeDeliveryOrder.DeliveryImageStream = file.ReadRotatedBytes();

                Stream DeliveryImageStream = new System.IO.MemoryStream(activeDeliveryOrder.DeliveryImageStream);
                // The preview uses the same 200 height request as the placeholder it replaces.
                ChosenImage = new Xamarin.Forms.Image { Source = ImageSource.FromStream(() => DeliveryImageStream), HeightRequest=200, HorizontalOptions=LayoutOptions.Center};
                if (ImageStack != null)
                {
                    ImageStack?.Children.Clear();
                    ImageStack?.Children.Add(ChosenImage);
                }
            });
        }

        void CameraClicked(object obj)
        {
            Logger.Log(LogLevel.Info, "*************** Camera Version 3");
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Takes a rotated, small photo at quality 92, with the file placed under directory
                // "Sample" and named "test.png".
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    RotateImage = true,
                    Directory = "Sample",
                    Name = "test.png",
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 92
                });

                // A null result returns early, so the order keeps any photo it already had.
                if (file == null)
                    return;

                activeDeliveryOrder.DeliveryImageStream = file.ReadRotatedBytes();

                Stream DeliveryImageStream = new System.IO.MemoryStream(activeDeliveryOrder.DeliveryImageStream);
                ChosenImage = new Xamarin.Forms.Image { Source = ImageSource.FromStream(() => DeliveryImageStream), HeightRequest = 200, HorizontalOptions = LayoutOptions.Center };

                if (ImageStack != null)
                {
                    ImageStack?.Children.Clear();
                    ImageStack?.Children.Add(ChosenImage);
                }
            });
        }

        public void initMedia()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Initialization is awaited before the availability flags are read.
                await CrossMedia.Current.Initialize();

                // The camera is treated as unavailable if either the hardware is missing or taking
                // photos is unsupported; both must be true to show the camera button.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    System.Console.WriteLine("Camera Not Available");
                    CameraBtn.IsVisible = false;
                    CameraSupported = false;
                    return;
                }
                else
                {
                    System.Console.WriteLine("Camera Available");
                    CameraBtn.IsVisible = true;
                    CameraSupported = true;
                }
            });
        }

        #region Sequence
        /// <summary>
        /// Back closes the page without touching DeliveryImageStream, so a chosen photo stays on
        /// the order.
        /// </summary>
        public void BackClicked(object obj) { 
            ClosePage("", null, false);
        }

        public void NextClicked(object obj) {
            // A photo is required only when the camera is supported; for example, with
            // CameraSupported false and no stored bytes, the driver continues without a picture.
            if (this.activeDeliveryOrder.DeliveryImageStream == null && CameraSupported)
            {
                // Shows the take-picture message as an error and stays on this page.
                DisplayErrorAlert(Trx.Delivery_TakeDeliveryPicture).DoNotAwait();
                return;
            }


            // The order decides the next step: payment when it is paid at the delivery location,
            // otherwise the notes page.
            if (activeDeliveryOrder.PaymentLocationIsDeliveryLocation())
            {
                BaseApp.ShowModalPage(new DeliveryDropoffPaymentPage()).DoNotAwait();
            }
            else
            {
                BaseApp.ShowModalPage(new DeliveryDropoffNotesPage()).DoNotAwait();
            }
        }
        #endregion


        /// <summary>
        /// Adds a 200-high aqua box with a picture icon and a prompt label; it does not clear
        /// ImageStack first, so it is only called on the freshly built stack.
        /// </summary>
        void showTempImage() {
            ImageStack.Children.Add(
                new StackLayout
                {
                    HeightRequest = 200,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Aqua,
                    Children = {
                        new StackLayout
                        {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children = {
                                new Image { Source="icons8picture96.png" },
                                new Label {
                                    Text = Translation.GetText(Trx.Delivery_PictureOfPackage),
                                    VerticalTextAlignment = TextAlignment.Center,
                                    HorizontalTextAlignment = TextAlignment.Center
                                },
                            }
                        }
                    }
                }
            );
        }
    }
}
