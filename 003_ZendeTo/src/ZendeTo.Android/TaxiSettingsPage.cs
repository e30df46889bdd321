/*
 * Lets the user view and replace the photo stored as AccountInfo.AutoImageId and upload the new
 * one. The constructor builds the layout first, then fills the image area with either the current
 * remote image or a camera placeholder. Tapping that area or the Change Picture button runs
 * ChangeImageAsync. It takes a photo from the camera or the library, keeps its bytes in
 * ImageStream and shows a preview. Save uploads ImageStream, stores the returned ImageId when the
 * reply reports success, and closes the page in either case.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeTo
{
    public class TaxiSettingsPage : CustomContentDetailPage
    {
        /// <summary>
        /// Holds the bytes of the most recently chosen photo; this is what Save uploads.
        /// </summary>
        public byte[] ImageStream;
        StackLayout ImageStack;
        Image ChosenImage;
        public TaxiSettingsPage()
        {
            menuType = MenuType.Back;
            TerminationMethod = PageTerminationMethod.ModalPop;

            // ShowMainContent must run first because it creates ImageStack, which showTempImage
            // fills.
            ShowMainContent();
            showTempImage();
        }

        private void ShowMainContent()
        {
            ImageStack = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, MinimumHeightRequest = 200 };

            Content = new StackLayout
            {
                Children =
                {
                    GetNavStack(),
                    new ScrollView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Content = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Padding = 10,
                            Children =
                            {
                                ImageStack,
                            }
                        },
                    },
                    new Button
                    {
                        Text = Translation.GetText(Trx.General_ChangePicture),
                        BackgroundColor = Color.Blue,
                        TextColor = Color.White,
                        Margin = new Thickness(20, 10, 20, 10),
                        Command = new Command(async () => { await ChangeImageAsync(Translation.GetText(Trx.General_HowToSelectPhoto) + "?"); }),
                        VerticalOptions = LayoutOptions.End,
                    },
                    new Button
                    {
                        Text = Translation.GetText(Trx.General_Save),
                        BackgroundColor = Color.LimeGreen,
                        TextColor = Color.White,
                        Margin = new Thickness(20, 10, 20, DeviceDependent.BottomMargin),
                        Command = new Command(() => { Handle_SubmitClickedAsync().DoNotAwait(); }),
                        VerticalOptions = LayoutOptions.End,
                    }
                }
            };
        }

        void showTempImage()
        {
            // A positive id shows the stored image at 800x800; zero or negative shows the
            // tap-to-take-photo placeholder.
            if (AccountInfo.AutoImageId > 0)
            {
                ImageStack.Children.Add(new RemoteImage(AccountInfo.AutoImageId, 800, 800));
            }
            else
            {
                ImageStack.Children.Add(new StackLayout
                {
                    HeightRequest = 200,
                    WidthRequest = 200,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Aqua,
                    Children =
                    {
                        new StackLayout
                        {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                new Image { Source = "icons8compactcamerafilled100.png" },
                                new Label { Text = Translation.GetText(Trx.Call_TakeTaxiPhoto), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center }
                            },

                        }
                    },
                });
            }

            // The tap handler sits on ImageStack itself, so it keeps working after
            // ChangeImageAsync replaces the stack's children.
            TapGestureRecognizer tGesture = new TapGestureRecognizer();
            tGesture.Tapped += async (s, e) => { await ChangeImageAsync(Translation.GetText(Trx.General_HowToSelectPhoto) + "?"); };
            ImageStack.GestureRecognizers.Add(tGesture);
        }

        /// <summary>
        /// Returns the chosen option's text, or the Cancel text if the camera or picker returns no
        /// file. Without a camera or photo-taking support, the action sheet is skipped and the
        /// library picker opens directly. Any other sheet result matches neither branch and is
        /// returned unchanged, leaving the image as it was.
        /// </summary>
        public async Task<string> ChangeImageAsync(string prompt)
        {
            string action = "";
            Console.WriteLine("Image Change");
            // The media plugin is initialised before its camera flags are read.
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                Console.WriteLine("Camera Not Available");
                action = Translation.GetText(Trx.General_FromLibrary);
            }
            else
            {
                Console.WriteLine("Camera Available");
                action = await DisplayActionSheet(prompt, Translation.GetText(Trx.General_Cancel), null, Translation.GetText(Trx.General_FromCamera), Translation.GetText(Trx.General_FromLibrary));
            }

            // The action sheet returns the text of the pressed button, so the choice is recognised
            // by comparing it with the same translated labels.
            if (action == Translation.GetText(Trx.General_FromCamera))
            {
                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test.jpg",
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 92
                });

                if (file == null)
                {
                    return Translation.GetText(Trx.General_Cancel);
                }

                // The rotated bytes are kept for upload and wrapped in a MemoryStream for the
                // preview; the image source lambda returns that same stream each time.
                ImageStream = file.ReadRotatedBytes();
                Stream stream = new MemoryStream(ImageStream);
                ChosenImage = new Image
                {
                    Source = ImageSource.FromStream(() => stream),
                    HeightRequest = 200,
                    HorizontalOptions = LayoutOptions.Center,
                };
                if (ImageStack != null)
                {
                    ImageStack.Children.Clear();
                    ImageStack.Children.Add(ChosenImage);
                }
            }

            // This is a separate check rather than an else, but the camera and library labels
            // differ, so at most one branch runs.
            if (action == Translation.GetText(Trx.General_FromLibrary))
            {
                MediaFile file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 92,
                });

                if (file == null)
                {
                    return Translation.GetText(Trx.General_Cancel);
                }

                ImageStream = file.ReadRotatedBytes();
                Stream stream = new MemoryStream(ImageStream);
                ChosenImage = new Image
                {
                    Source = ImageSource.FromStream(() => stream),
                    HeightRequest = 200,
                    HorizontalOptions = LayoutOptions.Center,
                };
                if (ImageStack != null)
                {
                    ImageStack.Children.Clear();
                    ImageStack.Children.Add(ChosenImage);
                }
            }

            return action;
        }

        private async Task Handle_SubmitClickedAsync()
        {
            Dictionary<string, string> item = new Dictionary<string, string>();
            item.Add("type", "2");
            item.Add("item", "UserImage");
            item.Add("itemId", "2");
            // ImageStream is sent as the file body along with the type, item and itemId fields
            // above.
            JsonObj json = await APICall.UploadFileAsync(item, ImageStream);
            if (json.getInt("msg_no", 0) == 200)
            {
                // Only a 200 reply updates the stored image id; a missing ImageId reads as 0,
                // which showTempImage treats as no image.
                AccountInfo.AutoImageId = json.getInt("ImageId", 0);
            }

            ClosePage();
        }
    }
}
