/*
 * Photo step of the tow flow, working on the shared active tow order. The user can pick a library
 * photo, take a camera photo, or skip. A chosen picture is stored as bytes on the order and shown
 * in place of a placeholder. initMedia runs after the layout is built and shows the camera button
 * only when the device supports it. Next and Skip choose the following page according to whether
 * the order has an image or a valid description.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
namespace ZendeTo
{
    public class RequestTowPhotoChoosePage : BaseOrderRequestPage
    {
        /// <summary>
        /// The buttons and the image container are kept as fields because the asynchronous media
        /// callbacks change them after the constructor has returned.
        /// </summary>
        Button BackButton;
        Button NextButton;
        TowOrder activeTowOrder;
        Button CameraBtn;
        Button LibraryBtn;
        Button SkipBtn;
        Image ChosenImage;
        StackLayout ImageStack;
        public RequestTowPhotoChoosePage() : base(true)
        {
            // The order being modified is used when the modifying flag is set; otherwise the new
            // order entry is used.
            activeTowOrder = GenericOrder.ModifyingOrder ? TowOrder.ActiveModifyOrderEntry : TowOrder.ActiveOrderEntry;

            var title = Translation.GetText(Trx.Tow_ProvidePicture);
            var image = "icons8camera30.png";

            // Both paddings scale with the device width through DeviceDependent, so the buttons
            // keep their proportions on different screens.
            double horPad = DeviceDependent.proportionalWidth(10);
            double verPad = DeviceDependent.proportionalWidth(15);

            // The camera button starts hidden; initMedia shows it later, once the media plugin
            // confirms that a camera is present.
            CameraBtn = new Button { Text = Translation.GetText(Trx.General_FromCamera), IsVisible = false,
                BackgroundColor = Color.Aqua,
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                Padding = new Thickness(5, verPad, 5, verPad),
                Margin = new Thickness(horPad, 5, horPad, 5),
                Command = new Xamarin.Forms.Command(CameraClicked)
            };

            LibraryBtn = new Button { Text = Translation.GetText(Trx.General_FromLibrary),
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                Padding = new Thickness(5, verPad, 5, verPad),
                Margin = new Thickness(horPad, 5, horPad, 5),
                Command = new Xamarin.Forms.Command(LibraryClicked)
            };

            SkipBtn = new Button { Text = Translation.GetText(Trx.General_Skip),
                BackgroundColor = Color.OrangeRed,
                TextColor = Color.White,
                FontSize = DeviceDependent.FontSize(20),
                Padding = new Thickness(5, verPad, 5, verPad),
                Margin = new Thickness(horPad, 5, horPad, 5),
                Command = new Xamarin.Forms.Command(SkipClicked)
            };

            StackLayout buttonStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    CameraBtn, LibraryBtn, SkipBtn
                }
            };


            // ImageStack holds exactly one child at a time: either the placeholder or the chosen
            // picture.
            ImageStack = new StackLayout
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
                Command = new Command(BackClicked),
                Margin = new Thickness(0, 0, 10, 0)
            };

            NextButton = new Button
            {
                Text = "  " + Translation.GetText(Trx.General_Next) + " »  ",
                BackgroundColor = Color.Blue,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = DeviceDependent.FontSize(18),
                Command = new Command(NextClicked),
                Margin = new Thickness(10, 0, 0, 0)
            };

            var buttonGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin)
            };

            // Back and Next sit side by side in columns 0 and 1 of the first row.
            buttonGrid.Children.Add(BackButton, 0, 0); buttonGrid.Children.Add(NextButton, 1, 0);

            this.Content = new StackLayout
            {
                Children =
                {
					GetNavStack(),
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(10,5),
                        Children = {
                            new Image {
                                Source = image
                            },
                            new Label {
                                Text = title,
                                TextColor = Color.White,
                                FontSize = DeviceDependent.FontSize(24)
                            }
                        }
                    },
                    ImageStack,
                    buttonStack,
                    buttonGrid
                }
            };
            // initMedia only queues its work on the main thread, so the camera button's visibility
            // may change after the page is already on screen.
            initMedia();
            // A picture chosen earlier is shown again when the user returns to this step, because
            // the bytes live on the shared order and not on the page.
            if (activeTowOrder.ImageStream != null)
            {
                // The bytes are wrapped in a MemoryStream that the ImageSource factory returns
                // each time it is asked for the image.
                Stream stream = new MemoryStream(activeTowOrder.ImageStream);
                ChosenImage = new Image
                {
                    Source = ImageSource.FromStream(() => stream),
                    HeightRequest = 200,
                    HorizontalOptions = LayoutOptions.Center
                };
                ImageStack.Children.Clear(); ImageStack.Children.Add(ChosenImage);
            }
            else
            {
                showTempImage();
            }
        }
        /// <summary>
        /// Skip drops any chosen picture and goes to the description page, since an order with no
        /// image needs a description instead.
        /// </summary>
        private void SkipClicked(object obj)
        {
            activeTowOrder.ImageStream = null;
            MainLink.GotoPage("RequestTowItemDescPage");
            Logger.Log(LogLevel.Info, "Skip Clicked");

        }
        /// <summary>
        /// The picker runs inside BeginInvokeOnMainThread so that the UI changes after the await
        /// happen on the main thread.
        /// </summary>
        private void LibraryClicked(object obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The photo is requested at small size and quality 92, which keeps the byte array
                // stored on the order small.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 92
                });
                // A cancelled pick returns null; the method then leaves the order and the preview
                // as they were.
                if (file == null)
                    return;
                // ReadRotatedBytes stores the photo as a byte array, and the preview is built from
                // these same bytes.
                activeTowOrder.ImageStream = file.ReadRotatedBytes();
                // Choosing a photo clears the description, so an order holds a picture or a
                // description but not both from this step.
                activeTowOrder.Description = "";
                Stream stream = new MemoryStream(activeTowOrder.ImageStream);

                ChosenImage = new Image
                {
                    Source = ImageSource.FromStream(() => stream),
                    HeightRequest = 200,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The ImageStack check guards the callback, which runs asynchronously after the
                // constructor has finished.
                if (ImageStack != null)
                {
                    ImageStack.Children.Clear();
                    ImageStack.Children.Add(ChosenImage);
                }

            });
        }
        private void CameraClicked(object obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Same flow as LibraryClicked, but the photo comes from the camera and is saved
                // under the given directory and file name.
                var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test.jpg",
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 92
                });
                // A dismissed camera returns null, which leaves the earlier picture in place.
                if (file == null)
                    return;
                activeTowOrder.ImageStream = file.ReadRotatedBytes();
                activeTowOrder.Description = "";
                Stream stream = new MemoryStream(activeTowOrder.ImageStream);

                ChosenImage = new Image
                {
                    Source = ImageSource.FromStream(() => stream),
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
        /// Shows the camera button only when a camera is available and taking photos is supported;
        /// if either check fails, it stays hidden.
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
                }
                else
                {
                    Console.WriteLine("Camera Available");
                    CameraBtn.IsVisible = true;
                }
            });
        }

        public void BackClicked(object obj)
        {
            MainLink.GotoPage("RequestTowDestLocPage");

        }

        /// <summary>
        /// Without an image, Next goes to the description page only when a valid description
        /// already exists; otherwise it asks for a picture or a skip. With an image, Next goes
        /// straight to payment.
        /// </summary>
        public void NextClicked(object obj)
        {
            if (activeTowOrder.ImageStream == null)
            {
                if (activeTowOrder.ValidDescription())
                    MainLink.GotoPage("RequestTowItemDescPage");
                else
                    DisplayErrorAlert(Trx.Tow_ProvidePictureOrSkip).DoNotAwait();
            }
            else {
                MainLink.GotoPage("RequestTowPaymentPage");

            }
        }

        /// <summary>
        /// The placeholder is added without clearing ImageStack; it is only called from the
        /// constructor when no image is stored.
        /// </summary>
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

                    new StackLayout{
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            new Image { Source = "icons8picture96.png" },
                            new Label {
                                Text = Translation.GetText(Trx.Tow_PictureOfCar),
                                VerticalTextAlignment = TextAlignment.Center,
								HorizontalTextAlignment = TextAlignment.Center
                            },
                        }
                    }

                }
            });
        }


    }
}
