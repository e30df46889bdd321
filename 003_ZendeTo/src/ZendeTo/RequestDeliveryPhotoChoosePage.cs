/*
 * Lets the user attach a package photo to a delivery order, either from the camera or the photo
 * library, or skip that step. The constructor picks the order being edited, builds the layout and
 * queues media setup, which reveals the camera button when the device supports it. It then fills
 * ImageStack with the order's stored image bytes, or else its first remote image id, or else a
 * placeholder. The camera and library handlers store the new bytes on the order, clear its
 * description and swap the preview. Back, Skip and Next move on through ClosePage, and Next picks
 * its target by whether the order has an image.
 */
using System;
using System.IO;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace ZendeTo
{
    public class RequestDeliveryPhotoChoosePage : BaseOrderRequestPage
    {
        Button BackButton;
        Button NextButton;
        /// <summary>
        /// The order every handler reads and writes; it is also assigned to the inherited
        /// activeOrderEntry.
        /// </summary>
        DeliveryOrder activeDeliveryOrder;

        /// <summary>
        /// Starts hidden and is only shown once initMedia confirms that a camera exists and can
        /// take photos.
        /// </summary>
        Button CameraBtn;
        Button LibraryBtn;
        Button SkipBtn;
        Image ChosenImage;
        /// <summary>
        /// Holds the single preview. Each image update clears it before adding, so only the latest
        /// picture shows.
        /// </summary>
        StackLayout ImageStack;

        public RequestDeliveryPhotoChoosePage() : base(true)
        {
            // When an existing order is being modified, its modify entry is edited rather than the
            // new-order entry.
            activeDeliveryOrder = GenericOrder.ModifyingOrder ? DeliveryOrder.ActiveModifyOrderEntry : DeliveryOrder.ActiveOrderEntry;
            activeOrderEntry = activeDeliveryOrder;

            string caption = Translation.GetText(Trx.Delivery_PictureOfPackage);
            string imageFile = "icons8camera30.png";
            // Both paddings are scaled by device width, and the three choice buttons share them
            // for padding and margin.
            double horPad = DeviceDependent.proportionalWidth(10), verPad = DeviceDependent.proportionalWidth(15);
            CameraBtn = new Button
            {
                Text = Translation.GetText(Trx.General_FromCamera),
                IsVisible = false,
                BackgroundColor = Color.Magenta,
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                Padding = new Thickness(5, verPad, 5, verPad),
                Margin = new Thickness(horPad, 5, horPad, 5),
                Command = new Command(CameraClicked)
            };
            LibraryBtn = new Button
            {
                Text = Translation.GetText(Trx.General_FromLibrary),
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                Padding = new Thickness(5, verPad, 5, verPad),
                Margin = new Thickness(horPad, 5, horPad, 5),
                Command = new Command(LibraryClicked)
            };
            SkipBtn = new Button
            {
                Text = Translation.GetText(Trx.General_Skip),
                BackgroundColor = Color.OrangeRed,
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                Padding = new Thickness(5, verPad, 5, verPad),
                Margin = new Thickness(horPad, 5, horPad, 5),
                Command = new Command(SkipClicked)
            };
            var buttons = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { CameraBtn, LibraryBtn, SkipBtn }
            };

            ImageStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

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
            var btnStack = new Grid() { Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin), HeightRequest = DeviceDependent.BottomBtnHeight(), MinimumHeightRequest = DeviceDependent.BottomBtnHeight() };
            btnStack.Children.Add(BackButton, 0, 0);
            btnStack.Children.Add(NextButton, 1, 0);

            /// root ///
            Content = new StackLayout
            {
                Children = {
                    GetNavStack(),
                    new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Content =
                        new StackLayout {
                            VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children = {
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Margin = new Thickness(10, 5, 10, 5),
			                        Children = {
                                        new Image{ Source = imageFile },
				                        new Label{Text = caption, TextColor = Color.White, FontSize = DeviceDependent.FontSize(24) }
			                        }
                                },
                                ImageStack,
                                buttons
                            }
                        }
                    },
                    btnStack
                }
            };

            // The setup is queued on the main thread and awaited there, so the camera button may
            // only appear after the constructor has returned.
            initMedia();
            
            Logger.Log(LogLevel.Info, "Image count = " + activeDeliveryOrder.ImageIds.Count);
            // Local bytes win over remote ids. An order holding both an ImageStream and ImageIds
            // shows the stream.
            if (activeDeliveryOrder.ImageStream != null)
            {
                // Wraps the order's byte array. The FromStream lambda hands back this same stream
                // instance on every call.
                Stream stream = new MemoryStream(activeDeliveryOrder.ImageStream);
                ChosenImage = new Image { HeightRequest = 200, Source = ImageSource.FromStream(() => stream), HorizontalOptions = LayoutOptions.Center };
                ImageStack.Children.Clear();
                ImageStack.Children.Add(ChosenImage);
            }
            else if (activeDeliveryOrder.ImageIds.Count > 0)
            {
                Logger.Log(LogLevel.Info, "**** Using Remote Image");
                // Only ImageIds[0] is previewed, even when the order holds several ids.
                ChosenImage = new RemoteImage(activeDeliveryOrder.ImageIds[0], 800, 800, false, "Order") { HeightRequest = 200, HorizontalOptions = LayoutOptions.Center };
                ImageStack.Children.Clear();
                ImageStack.Children.Add(ChosenImage);
            }
            else
            {
                Logger.Log(LogLevel.Info, "**** Using Temp Image");
                // The placeholder is added without clearing, which works because ImageStack is
                // still empty at this point.
                showTempImage();
            }
        }

        /// <summary>
        /// Drops any locally chosen image bytes and goes straight to the item description page.
        /// ImageIds is left as it is.
        /// </summary>
        void SkipClicked(object obj)
        {
            // Each button has its own debounce key, except Back and Next, which share one and so
            // are throttled together.
            if (!EventDebouncer.ShouldExecute("RequestDeliveryChoosePhotoSkip")) return;
            activeDeliveryOrder.ModifyImageStream(null);
            ClosePage("RequestDeliveryItemDescPage");
            Logger.Log(LogLevel.Info, "Skip Clicked");
        }

        void LibraryClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryChoosePhotoLibrary")) return;
            // The picker runs asynchronously on the main thread, so the command returns before the
            // user has chosen anything.
            Device.BeginInvokeOnMainThread(async () =>
            {
                MediaFile file;
                file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Full, CompressionQuality = 92 });
                // A cancelled pick leaves both the order and the preview unchanged.
                if (file == null) return;
                activeDeliveryOrder.ModifyImageStream(file.ReadRotatedBytes());
                // A new photo resets any description entered earlier.
                activeDeliveryOrder.ModifyDescription("");
                // The preview is built from the bytes now stored on the order, not read again from
                // the picked file.
                Stream stream = new MemoryStream(activeDeliveryOrder.ImageStream);
                ChosenImage = new Image { HeightRequest = 200, Source = ImageSource.FromStream(() => stream), HorizontalOptions = LayoutOptions.Center };
                if (ImageStack != null)
                {
                    ImageStack.Children.Clear();
                    ImageStack.Children.Add(ChosenImage);
                }
            });
        }

        /// <summary>
        /// Same flow as LibraryClicked, but it captures a new photo with TakePhotoAsync.
        /// </summary>
        void CameraClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryChoosePhotoCamera")) return;
            Logger.Log(LogLevel.Info, "*************** Camera Version 3");
            Device.BeginInvokeOnMainThread(async () =>
            {
                MediaFile file;
                // Uses the same size and compression settings as the library pick, with
                // RotateImage set as well.
                file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    RotateImage = true,
                    Directory = "Sample",
                    Name = "test.png",
                    PhotoSize = PhotoSize.Full,
                    CompressionQuality = 92
                });
                if (file == null) return;
                activeDeliveryOrder.ModifyImageStream(file.ReadRotatedBytes());
                activeDeliveryOrder.ModifyDescription("");
                Stream stream = new MemoryStream(activeDeliveryOrder.ImageStream);
                ChosenImage = new Image { HeightRequest = 200, Source = ImageSource.FromStream(() => stream), HorizontalOptions = LayoutOptions.Center };
                if (ImageStack != null)
                {
                    ImageStack.Children.Clear();
                    ImageStack.Children.Add(ChosenImage);
                }
            });
        }

        /// <summary>
        /// Initialize is awaited before the capability flags are read. Both IsCameraAvailable and
        /// IsTakePhotoSupported must be true for the camera button to show.
        /// </summary>
        public void initMedia()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    Console.WriteLine("Camera Not Available");
                    CameraBtn.IsVisible = false;
                    return;
                }
                Console.WriteLine("Camera Available");
                CameraBtn.IsVisible = true;
                return;
            });

        }

        public void BackClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryChoosePhotoBackNext")) return;
            // Returns to the destination location step.
            ClosePage("RequestDeliveryDestLocPage");
        }
        public void NextClicked(object obj)
        {
            if (!EventDebouncer.ShouldExecute("RequestDeliveryChoosePhotoBackNext")) return;
            // An order with neither local bytes nor remote ids has no picture, so it can only go
            // on to the description page. For example, if ImageStream is null and ImageIds is
            // empty, a valid description moves on, while an invalid one brings up the alert.
            if (activeDeliveryOrder.ImageStream == null && activeDeliveryOrder.ImageIds.Count == 0)
            {
                if (activeDeliveryOrder.ValidDescription())
                {
                    ClosePage("RequestDeliveryItemDescPage");
                }
                else
                {
                    // The alert is not awaited, and the page stays where it is.
                    DisplayAlert(Translation.GetText(Trx.General_Error), Translation.GetText(Trx.Delivery_PictureOrSkip) + ".", Translation.GetText(Trx.General_OK));
                }
            }
            else
            {
                // Any image, local or remote, lets the order skip the description page and go to
                // the size step.
                ClosePage("RequestDeliverySizePage");
            }
        }

        /// <summary>
        /// Shows a temporary image if the delivery order does not have a picture added yet
        /// </summary>
        private void showTempImage()
        {
            this.ImageStack.Children.Add(new StackLayout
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
                        Children =
                        {
                            new Image {Source = "icons8picture96.png"},
                            new Label { Text = Translation.GetText(Trx.Delivery_PictureOfPackage), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center }
                        }
                    }
                }
            });
        }

        protected override void OnAppearing()
        {
            // Records this page as the order's current step before the base class handles the
            // appearance.
            activeDeliveryOrder.CurrentRequestStep = nameof(RequestDeliveryPhotoChoosePage);
            base.OnAppearing();
        }
    }

}
