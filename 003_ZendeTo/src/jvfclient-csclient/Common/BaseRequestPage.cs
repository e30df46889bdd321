/*
 * Builds a page that walks the user through a sequence of photo, text and location prompts and
 * shows the answers in one scrolling form. Init stores the three request lists and builds the
 * layout. If photos are requested it adds tappable placeholders, then starts the guided prompts on
 * the main thread. The prompts go photos first, then text entries, then locations, and the run
 * stops at the first cancelled prompt. The request objects are shared state: the layout writes its
 * controls into them, and the prompts write the chosen bytes, text and locations back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Xamarin.Forms;

using Plugin.Media;
using Plugin.Media.Abstractions;

namespace ZendeTo
{
    public class BaseRequestPage : CustomContentDetailPage
    {
        /// <summary>
        /// Holds RequestEntry items; each one gets its own row with a label and an Entry.
        /// </summary>
        public ArrayList Entries;
        public ArrayList Locations;
        public ArrayList Images;
        /// <summary>
        /// The image built by the most recent successful ChangeImageAsync call. startInterviewAsync
        /// reads it back after each await.
        /// </summary>
        Image ChosenImage;

        /// <summary>
        /// Callers must pass non-null lists because each list's Count is read. The layout must be
        /// built before showTempImages runs, since ShowMainContent is what creates each
        /// RequestImage.ImageStack that the placeholders are added to.
        /// </summary>
        public void Init(ArrayList requestEntries, ArrayList requestLocations, ArrayList requestImages)
        {
            Entries = requestEntries;
            Locations = requestLocations;
            Images = requestImages;

            ShowMainContent();

            if (Images.Count > 0)
            {
                showTempImages();
            }
            // Runs the prompts as a queued main-thread task, so Init returns before the first
            // dialog opens.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await startInterviewAsync();
            });
        }

        /// <summary>
        /// Rebuilds the whole page content. An image stack that already exists on a RequestImage is
        /// reused, so a chosen photo or placeholder survives a rebuild. Each call creates new Entry
        /// and location Label controls and stores them on the request objects, replacing the
        /// earlier ones.
        /// </summary>
        void ShowMainContent()
        {
            StackLayout StackOuter = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 10 };

            // Images
            for (int iP = 0; iP < Images.Count; iP++)
            {
                StackLayout imageStack = ((RequestImage)Images[iP]).ImageStack ?? new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, MinimumHeightRequest = 200 };
                StackOuter.Children.Add(imageStack);

                ((RequestImage)Images[iP]).ImageStack = imageStack;
            }

            // Entries
            for (int iE = 0; iE < Entries.Count; iE++)
            {
                Entry entry = new Entry { VerticalOptions = LayoutOptions.Center, WidthRequest = 200 };
                ((RequestEntry)Entries[iE]).UIEntry = entry;

                StackOuter.Children.Add(
                    new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        new Label { Text = ((RequestEntry)Entries[iE]).Pfx + ": ",
                            VerticalOptions = LayoutOptions.Center,
                            TextColor = Color.White },
                            entry }
                });
            }

            // Locations
            for (int iL = 0; iL < Locations.Count; iL++)
            {
                // A per-iteration copy of the index. The for variable is shared across iterations,
                // so capturing iL directly would make every button see Locations.Count.
                int iBtn = iL;

                Label locLabel = new Label { Text = ((RequestLocation)Locations[iL]).Pfx + ": ", VerticalOptions = LayoutOptions.Center, TextColor = Color.White };
                ((RequestLocation)Locations[iL]).LocLabel = locLabel;
                StackOuter.Children.Add(
                    new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                            locLabel,
                            new Button {
                                Text = "Change",
                                Command = new Command( ()=>{
                                    Console.WriteLine("Changing Loc");
                                    // Fire-and-forget: the returned location is ignored here
                                    // because ChangeLoc already updates the label and Loc itself.
                                    ChangeLoc(iBtn).DoNotAwait();
                                }),
                                VerticalOptions = LayoutOptions.Center }
                        }
                });
            }

            StackLayout contentStack = new StackLayout();
            contentStack.Children.Add(GetNavStack());
            contentStack.Children.Add(new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Content = StackOuter });
            // The Confirm action goes through the virtual HandleConfirmClickedAsync, so subclasses
            // decide what confirming does.
            contentStack.Children.Add(new Button { Text = "Confirm", BackgroundColor = Color.LimeGreen, Margin = new Thickness(20, 10, 20, 20), Command = new Command(() => HandleConfirmClickedAsync().DoNotAwait()), VerticalOptions = LayoutOptions.End });

            this.Content = contentStack;

        }

        /// <summary>
        /// Prompts for every item in order. For example, with 2 images, 1 entry and 1 location,
        /// cancelling the second photo leaves the entry and location unasked. The page stays open
        /// with whatever was filled so far.
        /// </summary>
        async Task startInterviewAsync()
        {

            string result = "";
            // Images
            for (int iI = 0; iI < Images.Count; iI++)
            {
                RequestImage rImage = (RequestImage)Images[iI];
                result = await ChangeImageAsync(rImage);
                // Rebuilds the layout after each photo, then re-inserts ChosenImage into the
                // reused stack below.
                ShowMainContent(); // Reshow
                // A "Cancel" result comes from the action sheet's cancel button or from an empty
                // camera or library pick. A null result ends the run the same way.
                if (result == "Cancel" || result == null)
                {
                    return;
                }
                else
                {
                    rImage.ImageStack.Children.Clear();
                    rImage.ImageStack.Children.Add(ChosenImage);
                }
            }

            // Entries
            for (int iE = 0; iE < Entries.Count; iE++)
            {
                string txt = await TextInputCancellableView.OpenInputAlertDialog(((RequestEntry)Entries[iE]).Question, ok: Trx.General_Save, cancel: Trx.General_Cancel);
                // An empty answer is treated like cancel and ends the whole run. The Entry in the
                // form can still be edited by hand afterwards.
                if (string.IsNullOrEmpty(txt))
                {
                    return;
                }
                else
                {
                    ((RequestEntry)Entries[iE]).UIEntry.Text = txt;
                    Console.WriteLine("Entry " + iE + "= " + txt);
                }
            }

            // Locations
            for (int iL = 0; iL < Locations.Count; iL++)
            {
                // A null location means nothing was selected, so the remaining location prompts
                // are skipped.
                Location location = await ChangeLoc(iL);
                if (location == null)
                {
                    return;
                }
                else
                {
                    ((RequestLocation)Locations[iL]).Loc = location;
                }
            }

        }

        /// <summary>
        /// Gives each image slot a placeholder with a camera icon and a tap handler, so a photo can
        /// be retaken later. The handler ignores the returned action.
        /// </summary>
        void showTempImages()
        {
            foreach (RequestImage rImage in Images)
            {
                // Adding a blank image as a temp
                RequestImage tImage = rImage;
                rImage.ImageStack.Children.Add(new StackLayout
                {
                    HeightRequest = 200,
                    WidthRequest = 200,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Aqua,
                    Children = {
                    new StackLayout {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Children = {
                            new Image { Source = "icons8compactcamerafilled100.png" },
                            new Label { Text = "Take Photo", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center  }
                        }
                    }
                }
                });

                // Tap listener
                var tap = new TapGestureRecognizer();
                // The tap handler reopens the picker for that image. ChangeImageAsync replaces the
                // placeholder in the stack when a photo is chosen.
                tap.Tapped += async (s, e) =>
                {
                    await ChangeImageAsync(tImage);
                };

                rImage.ImageStack.GestureRecognizers.Add(tap);
            }
        }

        /// <summary>
        /// Looks up the location request by index and lets the user pick a location. A non-null
        /// result is written to both the label text, as "Pfx: label", and rLoc.Loc. The result is
        /// returned so startInterviewAsync can tell when the user cancelled.
        /// </summary>
        public async Task<Location> ChangeLoc(int i)
        {

            RequestLocation rLoc = (RequestLocation)Locations[i];
            Console.WriteLine("Changing Loc");
            Location result = await Location.SelectLocation(rLoc.Question, this, true);
            Console.WriteLine("Changing Loc");
            if (result != null)
            {
                rLoc.LocLabel.Text = rLoc.Pfx + ": " + result.getLabel();
                rLoc.Loc = result;
            }
            return result;
        }

        /// <summary>
        /// Returns the chosen action string, or "Cancel" when the camera or library returns no
        /// file. With no usable camera, the action sheet is skipped and the photo library opens
        /// directly.
        /// </summary>
        public async Task<string> ChangeImageAsync(RequestImage rImage)
        {
            string action = "";
            Console.WriteLine("Image Change");
            // The media plugin has to be initialized before availability is checked or a photo is
            // taken.
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                Console.WriteLine("Camera Not Available");
                action = "From Photo Library";
            }
            else
            {
                Console.WriteLine("Camera Available");
                // Returns "Cancel" if the cancel button is used. The string comparisons below must
                // match these button texts exactly.
                action = await DisplayActionSheet(rImage.Question, "Cancel", null, "Take Photo From Camera", "From Photo Library");
            }

            if (action == "Take Photo From Camera")
            {

                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test.jpg",
                    PhotoSize = PhotoSize.Full,
                    CompressionQuality = 92
                });

                if (file == null)
                {
                    return "Cancel";
                }

                // ImageStream holds the photo bytes themselves.
                rImage.ImageStream = file.ReadRotatedBytes();
                byte[] imgBytes = rImage.ImageStream;

                // The stream factory wraps the same byte array in a new MemoryStream each time the
                // image source asks for a stream.
                ChosenImage = new Image { Source = ImageSource.FromStream(() => new MemoryStream(imgBytes)), HeightRequest = 200, HorizontalOptions = LayoutOptions.Center };
                // ImageStack is null if this runs before ShowMainContent. The bytes and
                // ChosenImage are still set in that case.
                if (rImage.ImageStack != null)
                {
                    rImage.ImageStack.Children.Clear();
                    rImage.ImageStack.Children.Add(ChosenImage);
                }

            }

            if (action == "From Photo Library")
            {

                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Full, CompressionQuality = 92 });

                if (file == null)
                {
                    return "Cancel";
                }

                rImage.ImageStream = file.ReadRotatedBytes();
                byte[] imgBytes = rImage.ImageStream;
                ChosenImage = new Image { Source = ImageSource.FromStream(() => new MemoryStream(imgBytes)), HeightRequest = 200, HorizontalOptions = LayoutOptions.Center };
                if (rImage.ImageStack != null)
                {
                    rImage.ImageStack.Children.Clear();
                    rImage.ImageStack.Children.Add(ChosenImage);
                }
            }
            return action;
        }

        /// <summary>
        /// The base version only returns to the main page. Subclasses override it to act on the
        /// collected answers.
        /// </summary>
        public virtual async Task HandleConfirmClickedAsync()
        {
            BaseApp.GotoMainPage();
        }
    }

    public class RequestLocation
    {
        /// <summary>
        /// Question is the prompt text passed to the location picker. Pfx is the row label prefix.
        /// </summary>
        public String Question = "";
        public String Pfx = "";
        public Label LocLabel;
        public Location Loc;
    }

    public class RequestEntry
    {
        public String Question = "";
        public String Pfx = "";
        public Entry UIEntry;
    }

    /// <summary>
    /// Question is used as the action-sheet title. ImageStack is assigned by ShowMainContent and
    /// reused across rebuilds.
    /// </summary>
    public class RequestImage
    {
        public String Question = "";
        public byte[] ImageStream;
        public StackLayout ImageStack;
        public Image ChosenImage;
    }

}
