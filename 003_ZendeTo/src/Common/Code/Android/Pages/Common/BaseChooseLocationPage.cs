/*
 * Shows a list from which the user picks a location, plus Back and Next buttons whose actions
 * derived pages supply by overriding BackClicked and NextClicked. The constructor builds the list
 * (a current-location entry, a choose-from-map entry and the saved locations) and the buttons
 * once. OnAppearing rebuilds the page content each time the page shows, and OnDisappearing clears
 * it again. Tapping an ordinary entry proceeds through NextClicked at once. Tapping the map entry
 * opens a modal map page, waits for it to close and copies its result into the shared map entry.
 * SelectLocation lets callers preselect an entry.
 */
using ZendeTo.Mobile;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;


namespace ZendeTo
{
    public class BaseChooseLocationPage : BaseOrderRequestPage
    {
        public VFListView LocListView;
        public Button BackButton;
        public Button NextButton;
        Grid BtmBtnGrid;
        private string TitleTxt = "";
        private string TitleImage = "";
        /// <summary>
        /// Single shared entries that stand for "choose on map" and "current location"; the map
        /// choice and SelectLocation overwrite their position and name rather than adding new
        /// entries.
        /// </summary>
        public Location ChooseFromMapLoc = null;
        public Location CurrentLoc = null;
        /// <summary>
        /// Item source of LocListView; as an ObservableCollection, entries added later by
        /// SelectLocation appear in the list without rebuilding it.
        /// </summary>
        ObservableCollection<Location> locations;
        Color ListBorderColor = Color.White;
        /// <summary>
        /// These four fields are read only in OnAppearing, so they must be set before the page
        /// appears; PreviousLocation must be non-null whenever ShowPreviousLocation is true.
        /// </summary>
        public bool ShowPreviousLocation = false;
        public Location PreviousLocation = null;
        public string PreviousLocationTitle = "";
        public string PreviousLocationNavigationPage = "";
        public BaseChooseLocationPage(string title, Color listBorderColor, string titleImage = "", Location dontShowLoc = null) : base(true)
        {
            TitleTxt = title;
            TitleImage = titleImage;
            ListBorderColor = listBorderColor;
            locations = new ObservableCollection<Location>();


            // Field initializers leave both fields null, so both entries are always created fresh
            // here.
            if (ChooseFromMapLoc == null)
            {
                ChooseFromMapLoc = new Location(LocationType.ChooseFromMap);
            }
            if (CurrentLoc == null)
            {
                CurrentLoc = new Location(LocationType.CurrentLocation);
            }

            // The current-location entry is left out only when dontShowLoc is itself a
            // current-location entry; the map entry is always added.
            if(dontShowLoc == null)
            {
                locations.Add(CurrentLoc);
            }
            else if (dontShowLoc.locationType != LocationType.CurrentLocation)
            {
                locations.Add(CurrentLoc);
            }
            locations.Add(ChooseFromMapLoc);
            // IsSelected is cleared on the shared saved locations so none starts out marked, and
            // the one matching dontShowLoc is skipped.
            foreach (Location loc in Location.MyLocations)
            {
                loc.IsSelected = false;
                if(dontShowLoc == null || dontShowLoc != loc)
                {
                    locations.Add(loc);
                }
            }


            Logger.Log(LogLevel.Info,"Creating Loc List");
            LocListView = new VFListView()
            {
                ItemsSource = locations,

                ItemTemplate = new DataTemplate(() =>
                {
                    //Text of the location
                    Label txtLabel = new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    };
                    // Cell bindings use the Location property names "name", "SelectedColor" and
                    // "BackGroundColor"; renaming those properties breaks the bindings without a
                    // compile error.
                    txtLabel.SetBinding(Label.TextProperty, "name");
                    // Text is forced to black only on Android; other platforms keep the default
                    // label colour.
                    if (DeviceDependent.IsAndroid())
                    {
                        txtLabel.TextColor = Color.Black;
                    }
                    //Something to indicate is cell is selected
                    BoxView selectedMarker = new BoxView
                    {
                        WidthRequest = DeviceDependent.proportionalWidth(20),
                        HeightRequest = DeviceDependent.proportionalWidth(20),
                        VerticalOptions = LayoutOptions.Center
                    };
                    selectedMarker.SetBinding(BoxView.BackgroundColorProperty, "SelectedColor");

                    //layout the cell
                    StackLayout locLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(DeviceDependent.proportionalWidth(10), DeviceDependent.proportionalHeight(10), 3, DeviceDependent.proportionalHeight(10)),
                        Children = {
                            selectedMarker,
                            txtLabel,
                        }
                    };
                    locLayout.SetBinding(StackLayout.BackgroundColorProperty, "BackGroundColor");
                    //wrap the cell and return it.
                    return new ViewCell
                    {
                        View = locLayout
                    };
                })
            };
            Logger.Log(LogLevel.Info, "Creating Loc List. Done");

            LocListView.ItemTapped += LocListView_ItemTapped;

            BackButton = new Button
            {
                Text = "  « "+ Translation.GetText(Trx.General_Back) + "  ",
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
            // Back sits in column 0 and Next in column 1 of the same row.
            BtmBtnGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 0, 5, DeviceDependent.BottomMargin),
                VerticalOptions = LayoutOptions.EndAndExpand,
                MinimumHeightRequest = DeviceDependent.proportionalHeight(60)
            };
            BtmBtnGrid.Children.Add(BackButton, 0, 0);
            BtmBtnGrid.Children.Add(NextButton, 1, 0);

        }

        protected override void OnAppearing()
        {
            Logger.Log(LogLevel.Info, "OnAppearing");
            // Created anew on each appearance; it stays hidden unless ShowPreviousLocation is set.
            Frame PreviousLocFrame = new Frame()
            {
                IsVisible = ShowPreviousLocation,
                BackgroundColor = Color.Blue
            };
            // The frame is tappable only when a navigation page name is given; tapping passes that
            // name to ClosePage.
            if(PreviousLocationNavigationPage.Length > 0)
            {
                TapGestureRecognizer previousLocTap = new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        ClosePage(PreviousLocationNavigationPage);
                    })
                };
                PreviousLocFrame.GestureRecognizers.Add(previousLocTap);
            }
            // PreviousLocation.position is read here, which is why PreviousLocation must be set
            // together with ShowPreviousLocation.
            if (ShowPreviousLocation)
            {
                PreviousLocFrame.Content = new StackLayout()
                {
                    Children =
                {
                    new Label()
                    {
                        Text =PreviousLocationTitle,
                        TextColor=Color.White
                    },
                    new MapWithMarkerImage(PreviousLocation.position){}
                }
                };
            }

            // Rebuilt every time because OnDisappearing sets Content to null; the same LocListView
            // and BtmBtnGrid instances are placed into the new layout.
            Content = new StackLayout() {
                Children = {
                    GetNavStack(),
                    PreviousLocFrame,
                    new StackLayout(){
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10,5,10,5),
                        Children = {
                            new Image()
                            {
                                Source = TitleImage
                            },
                            new Label()
                            {
                                Text = TitleTxt,
                                TextColor = Color.White,
                                FontSize = DeviceDependent.FontSize(18)
                            },

                            }
                    },
                    new Frame()
                    {
                    BackgroundColor = ListBorderColor,
                    Padding = new Thickness(7),
                    Content = LocListView
                    },
                   BtmBtnGrid
                }
            };
            base.OnAppearing();
            
        }

        private void LocListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Items come from the locations collection, so each tapped item is cast to Location.
            Location loc = (Location)e.Item;

            if (loc.locationType == LocationType.ChooseFromMap)
            {
                // Runs on the main thread because it shows a modal page and then reads that page's
                // results after it closes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Logger.Log(LogLevel.Info,"Selected Item before Choose=" + LocListView.SelectedItemFromSource);
                    Logger.Log(LogLevel.Info, "Selected Item before Choose=" + LocListView.SelectedItem);
                    Console.WriteLine("Choosing From Map");
                    // AutoReset handle signalled by the map page's Disappearing event; WaitOne
                    // runs inside Task.Run so the main thread is not blocked while the map page is
                    // shown.
                    EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
                    // The map opens at the map entry's last position, so a second visit starts
                    // where the first choice left off.
                    ChooseLocationOnMap mapPage = new ChooseLocationOnMap(ChooseFromMapLoc.position,false);
                    mapPage.Disappearing += delegate (object sender2, EventArgs e2)
                    {
                        waitHandle.Set();
                    };
                    // ShowModalPage is not awaited; the page closing is detected through
                    // Disappearing and the wait handle instead.
                    OtherExtensions.DoNotAwait(BaseApp.ShowModalPage(mapPage));
                    await Task.Run(() => waitHandle.WaitOne());
                    waitHandle.Dispose();
                    Position pos = mapPage.Position;
                    // A position of (0,0) counts as no choice, so the map entry keeps its old
                    // position and name and the page does not proceed.
                    if (!pos.Equals( new Position(0,0)))
                    {
                        Logger.Log(LogLevel.Info, "Setting new Position From Map Choose");
                        ChooseFromMapLoc.position = pos;
                        // An empty name keeps the previous name, so a position can change while
                        // its label stays the same.
                        if(mapPage.PositionName.Length > 0)
                        {
                            ChooseFromMapLoc.name = mapPage.PositionName;
                        }
                        // Only a confirmed selection moves on; otherwise the new position is
                        // stored and the user stays on this page.
                        if (mapPage.PositionSelected)
                        {
                            NextClicked(null);
                        }
                    }
                });
            }
            else if (loc != null)
            {
                // Any other entry proceeds at once; NextClicked receives null as its argument.
                NextClicked(null);
            }
        }

        /// <summary>
        /// Empty here; derived pages override it. It runs from the Back button's command.
        /// </summary>
        public virtual void BackClicked(Object obj)
        {

        }

        /// <summary>
        /// Empty here; derived pages override it. It runs from the Next button and from item taps,
        /// which pass null.
        /// </summary>
        public virtual void NextClicked(Object obj)
        {

        }

        /// <summary>
        /// Maps a given location onto the list's entries instead of always selecting the object
        /// passed in. A current-location argument selects the shared CurrentLoc, and its position
        /// is not copied. A map-type argument copies its position and _name into ChooseFromMapLoc.
        /// Any other location is appended if missing and then selected. A null argument clears the
        /// selection.
        /// </summary>
        public void SelectLocation(Location loc)
        {

            Logger.Log(LogLevel.Info, "Executing BaseChhoseLocationPage:SelectLocation");
            if (loc == null)
            {
                LocListView.SelectedItem = null;
            }
            else if (loc.locationType == LocationType.CurrentLocation)
            {
                LocListView.SelectedItem = CurrentLoc;
            }
            else if (loc.locationType == LocationType.ChooseFromMap)
            {
                ChooseFromMapLoc.position = loc.position;
                ChooseFromMapLoc.name = loc._name;
                LocListView.SelectedItem = ChooseFromMapLoc;
            }
            else
            {
                // Contains uses the Location's equality, so an equal location already in the list
                // is not added twice.
                if (!(locations.Contains(loc)))
                {
                    locations.Add(loc);
                }
                LocListView.SelectedItem = loc;
            }
        }

        protected override void OnDisappearing()
        {
            // Content is dropped when the page disappears and rebuilt in OnAppearing when it shows
            // again.
            Content = null;
            base.OnDisappearing();
        }
    }
}
