/*
 * Collects a pickup photo for the active driver order, from the camera or the photo library,
 * stores its bytes on the order and shows a preview. The constructor builds the layout and starts
 * camera detection in the background. It then shows either the order's existing photo or a
 * placeholder. Both pickers write the order's PickupImageStream, which NextClicked checks before
 * opening either the payment-collection page or the pickup-notes page. CameraSupported is shared
 * between initMedia and NextClicked and decides whether a photo is mandatory.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using Xamarin.Forms;

namespace ZendeTo
{
    public class DeliveryPickupPhotoPage : BaseOrderRequestPage
    {
        private Button BackButton;
        private Button NextButton;
        private GenericOrder activeDeliveryOrder;
        private Button CameraBtn;
        private Button LibraryBtn;
        private Image ChosenImage;
        private StackLayout ImageStack;
        /// <summary>
        /// Starts true, so Next insists on a photo until initMedia finds no usable camera; once
        /// false, Next lets the driver continue without one.
        /// </summary>
        private bool CameraSupported = true;

        public DeliveryPickupPhotoPage() : base(true)
        {
            menuType = MenuType.None;
            TerminationMethod = PageTerminationMethod.ModalPop;

            // The order is read once here, and every photo taken on this page is written to this
            // same object.
            activeDeliveryOrder = GenericOrder.ActiveDriverOrder;

            String title = Translation.GetText(Trx.Delivery_TakePickupPicture);
            String imageName = "icons8camera30.png";

            double hMargin = DeviceDependent.proportionalWidth(10);
            double vPad = DeviceDependent.proportionalWidth(15);

            // Hidden at first; initMedia shows it only after the plugin reports a camera that can
            // take photos.
            CameraBtn = new Button { Text = Translation.GetText(Trx.General_FromCamera), IsVisible = false, BackgroundColor = Color.Magenta, TextColor = Color.White, FontSize = DeviceDependent.FontSize(20), Padding = new Thickness(5, vPad, 5, vPad), Margin = new Thickness(hMargin, 5, hMargin, 5), Command = new Command(CameraClicked) };
            LibraryBtn = new Button { Text = Translation.GetText(Trx.General_FromLibrary), BackgroundColor = Color.Green, TextColor = Color.White, FontSize = DeviceDependent.FontSize(20), Padding = new Thickness(5, vPad, 5, vPad), Margin = new Thickness(hMargin, 5, hMargin, 5), Command = new Command(LibraryClicked) };
            StackLayout ButtonStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Children = { CameraBtn } };
            ImageStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            BackButton = new Button { Text = "  « " + Translation.GetText(Trx.General_Back) + "  ", BackgroundColor = Color.Orange, TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = DeviceDependent.FontSize(18), Margin = new Thickness(0, 0, 10, 0), Command = new Command(BackClicked) };
            NextButton = new Button { Text = "  " + Translation.GetText(Trx.General_Next) + " »  ", BackgroundColor = Color.Blue, TextColor = Color.White, FontAttributes = FontAttributes.Bold, FontSize = DeviceDependent.FontSize(18), Margin = new Thickness(10,0,0,0), Command = new Command(NextClicked) };

            Grid BottomGrid = new Grid() { HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin) };
            BottomGrid.Children.Add(BackButton, 0, 0);
            BottomGrid.Children.Add(NextButton, 1, 0);

            Content = new StackLayout
            {
                Children =
                {
                    GetNavStack(),
                    new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(10,5,10,5), Children =
                        {
                            new Image { Source = imageName},
                            new Label { Text = title, TextColor = Color.White, FontSize = DeviceDependent.FontSize(24) }
                        }
                    },
                    ImageStack,
                    ButtonStack,
                    BottomGrid
                }
            };

            // initMedia only queues its work on the main thread and returns at once, so the camera
            // button and CameraSupported change some time after the constructor finishes.
            initMedia();
            // On return to this page the order already holds a photo, so it is previewed again
            // instead of the placeholder.
            if (activeDeliveryOrder.PickupImageStream != null)
            {
                // The FromStream lambda hands back this same MemoryStream instance on every call
                // rather than a new one.
                var imgStream = new System.IO.MemoryStream(activeDeliveryOrder.PickupImageStream);
                ChosenImage = new Image { Source = ImageSource.FromStream(() => { return imgStream; }), HeightRequest = 200, HorizontalOptions = LayoutOptions.Center };
                ImageStack.Children.Clear();
                ImageStack.Children.Add(ChosenImage);
            } else
            {
                showTempImage();
            }
            
        }

        void SkipClicked(object obj)
        {
            activeDeliveryOrder.PickupImageStream = null;
            Logger.Log(LogLevel.Info, "Skip Clicked");
        }

        void LibraryClicked(object obj)
        {
            // The click handler returns before the user picks anything; the await runs inside a
            // main-thread callback, so the preview changes after it happen on the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                MediaFile file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions { PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small, CompressionQuality = 92});
                // A null file means nothing was chosen; the order's earlier photo and the current
                // preview stay as they were.
                if (file == null)
                {
                    return;
                }
                // The new bytes replace any earlier photo on the order, which is what NextClicked
                // later checks.
                activeDeliveryOrder.PickupImageStream = file.ReadRotatedBytes();
                var imgStream = new System.IO.MemoryStream(activeDeliveryOrder.PickupImageStream);
                ChosenImage = new Image { Source = ImageSource.FromStream(() => { return imgStream; }), HeightRequest = 200, HorizontalOptions = LayoutOptions.Center };
                if (ImageStack != null)
                {
                    // Clearing first removes the placeholder or the previous preview, so the stack
                    // holds exactly one child.
                    ImageStack.Children.Clear();
                    ImageStack.Children.Add(ChosenImage);
                }
                return;
            });
        }

        void CameraClicked(object obj)
        {
            Logger.Log(LogLevel.Info, "*************** Camera Version 3");
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Same flow as LibraryClicked, but the plugin captures a new photo; RotateImage
                // and the small, 92-quality settings keep the stored bytes oriented and compact.
                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions { RotateImage = true, Directory = "Sample", Name = "test.png", PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small, CompressionQuality = 92 });
                if (file == null)
                {
                    return;
                }
                // Overwrites any photo chosen earlier from the library or camera on this order.
                activeDeliveryOrder.PickupImageStream = file.ReadRotatedBytes();
                var imgStream = new System.IO.MemoryStream(activeDeliveryOrder.PickupImageStream);
                ChosenImage = new Image { Source = ImageSource.FromStream(() => { return imgStream; }), HeightRequest = 200, HorizontalOptions = LayoutOptions.Center };
                if (ImageStack != null)
                {
                    ImageStack.Children.Clear();
                    ImageStack.Children.Add(ChosenImage);
                }
                return;
            });
        }

        public void initMedia()
        {
            // Initialize must complete before IsCameraAvailable and IsTakePhotoSupported are read,
            // hence the await inside the queued callback.
            Device.BeginInvokeOnMainThread(async () =>
            {
                //initialize plugin 
                await CrossMedia.Current.Initialize();
                //check media availability
                if (!CrossMedia.Current.IsCameraAvailable
                || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    Console.WriteLine("Camera Not Available");
                    // Hides the camera button and makes the photo optional for NextClicked.
                    CameraBtn.IsVisible = false;
                    CameraSupported = false;
                }
                else
                {
                    Console.WriteLine("Camera Available");
                    CameraBtn.IsVisible = true;
                    CameraSupported = true;
                }
                return;
            });
        }

        public void BackClicked(object obj)
        {
            // Only closes this page; any photo already stored on the order stays there.
            ClosePage();
        }

        public void NextClicked(object obj)
        {
            // For example, with no photo and CameraSupported true, an alert asks for the pickup
            // picture and the page stays; with no photo on a device without a camera, the code
            // goes on to the next page.
            if (activeDeliveryOrder.PickupImageStream == null && CameraSupported)
            {
                DisplayErrorAlert(Trx.Delivery_TakePickupPicture).DoNotAwait();
                return;
            }
            // The order decides the next step: collecting payment when it is paid at the pickup
            // location, otherwise entering pickup notes.
            if (activeDeliveryOrder.PaymentLocationIsPickupLocation())
            {
                // The new page is shown modally without awaiting, so this handler returns at once.
                BaseApp.ShowModalPage(new ConfirmPaymentCollectionPage(), true).DoNotAwait();
            } else
            {
                BaseApp.ShowModalPage(new DeliveryPickupNotesPage(), true).DoNotAwait();
            }
        }

        private void showTempImage()
        {
            // The placeholder is 200 high, like the photo preview, so the layout keeps the same
            // height when a photo replaces it.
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
                                    HorizontalOptions = LayoutOptions.FillAndExpand, Children =
                                    {
                                        new Image { Source = "icons8picture96.png" },
                                        new Label { Text = Translation.GetText(Trx.Delivery_PictureOfPackage), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center}
                                    }
                                }
                            }
            });
        }
    }
}
