/*
 * Lets the user pick a geographic position on a map page and reports the choice through the public
 * Position, PositionName and PositionSelected fields. The constructor builds the whole layout: the
 * map, map-type buttons, Select and Cancel buttons, a top bar, and, when search is enabled, a
 * search bar with an autocomplete results grid. Typing triggers debounced "PlaceAutoComplete"
 * calls, and the results grid is rebuilt from each answer. Submitting the search calls
 * "SearchPlaces", and tapping a suggestion calls "PlaceDetail"; both responses become map pins
 * through AddPlacesToMap. Tapping the map drops a single custom pin instead. DoneClicked reads the
 * selected pin, or the map centre, before closing the page.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZendeTo
{

    /// <summary>
    /// Callers read Position, PositionName and PositionSelected after the page closes.
    /// PositionSelected is true only when Select succeeded.
    /// </summary>
    public class ChooseLocationOnMap : CustomContentDetailPage
    {

        /// <summary>
        /// True once the map has been centred on a real position, either from the constructor or
        /// from the first location update. After that, location updates no longer move the map.
        /// </summary>
        bool PositionSet;
        readonly SearchLocationMap map;
        readonly Button myLocationButton;
        readonly bool AllowSearch;
        readonly SearchBar SearchEntry;
        readonly StackLayout BtmStk;
        readonly Grid MainGrid;
        /// <summary>
        /// Last centre the page itself moved the map to. DoneClicked falls back to it when the map
        /// or its visible region is null.
        /// </summary>
        Position Center;
        /// <summary>
        /// The single pin dropped by tapping the map, or null. It is kept separately so it can be
        /// replaced or removed without touching the search-result pins.
        /// </summary>
        Pin TappedPin;

        /// <summary>
        /// Result of the page. Select sets it. Cancel resets it to (0,0). Result pins also
        /// overwrite it whenever they are clicked or change.
        /// </summary>
        public Position Position;
        public string PositionName = "";
        /// <summary>
        /// Set true only by a successful Select. Back and Cancel set it false.
        /// </summary>
        public bool PositionSelected;
        /// <summary>
        /// Session token returned by the autocomplete service and sent back on later autocomplete
        /// and detail calls. It is cleared after a successful place detail lookup, so the next
        /// search starts a new session.
        /// </summary>
        string AutoCompleteSession = "";
        readonly Grid AutoCompleteResults;
        /// <summary>
        /// Static debounce counter, shared by every instance of this page. Each keystroke takes a
        /// new number, and pending lookups whose number is no longer current give up.
        /// </summary>
        static int nSearch;
        /// <summary>
        /// Half-transparent overlay holding a spinner. Adding it to MainGrid covers the page while
        /// a search runs.
        /// </summary>
        readonly ContentView BusyIndicator;

        //////////////////////////////////////////////
        //// Choose Location Page Constructor
        //////////////////////////////////////////////
        public ChooseLocationOnMap(Position CurrentPosition, bool allowSearch = false)
        {
            AllowSearch = allowSearch;
            AllowSearch = true;
            // Back, Select and Cancel all leave the page through ClosePage("", null, false).
            TerminationMethod = PageTerminationMethod.ModalPop;
            //////////////////////////////////////////////
            //// Initialise Map
            //////////////////////////////////////////////
            map = new SearchLocationMap()
            {
                IsShowingUser = true
            };
                
            // Map taps and pin selection are wired only in search mode. In that mode the chosen
            // pin, not the map centre, is the result.
            if (AllowSearch)
            {
                map.Tapped += MapTapped;
                map.OnPinSelected += MapPinSelected;
            }

            Position pos = new Position(14.6825, -17.4398);
            // A CurrentPosition of exactly (0,0) means no position was supplied. The page then
            // uses the live location if it is valid, and otherwise keeps the fixed fallback with
            // PositionSet left false, so the first location update can still recentre the map.
            if (CurrentPosition.Equals(new Position(0,0)))
            {
                if (LocationTracking.ValidPosition)
                {
                    pos = LocationTracking.CurrentPosition;
                    PositionSet = true;
                }
            }
            else
            {
                pos = CurrentPosition;
                PositionSet = true;
            }

            Logger.Log(LogLevel.Info, "Setting Map Region");

            // Center has to match the initial region so Done has a usable fallback before the user
            // pans anywhere.
            Center = pos;
            map.MoveToRegion(MapSpan.FromCenterAndRadius(pos, Distance.FromMiles(2)));

            //////////////////////////////////////////////
            //// MAP Options
            //////////////////////////////////////////////
            double bFontSize = DeviceDependent.FontSize(12);
            double hMargin = DeviceDependent.proportionalWidth(8);
            Button satelliteButton = new Button()
            {
                Command = new Command(SatelliteClicked),
            BackgroundColor = Color.Brown,
            TextColor = Color.White,
            Margin = new Thickness(hMargin),
            FontSize = bFontSize,
                Text = "  " + Translation.GetText(Trx.Map_Satellite) + "  "
            };
            Button hybridButton = new Button()
            {
                Command = new Command(HybridClicked),
                BackgroundColor = Color.Brown,
                TextColor = Color.White,
                Margin = new Thickness(hMargin),
                FontSize = bFontSize,
                Text = "  " + Translation.GetText(Trx.Map_Hybrid) + "  "
            };
            Button streetButton = new Button()
            {
                Command = new Command(StreetClicked),
                BackgroundColor = Color.Brown,
                TextColor = Color.White,
                Margin = new Thickness(hMargin),
                FontSize = bFontSize,
                Text = "  " + Translation.GetText(Trx.Map_Street) + "  "
            };


            //////////////////////////////////////////////
            //// Complete MAP 
            //////////////////////////////////////////////
            Grid optionGrid = new Grid();
            // The three map-type buttons sit in columns 0 to 2 of a single row.
            optionGrid.Children.Add(satelliteButton, 0, 0);
            optionGrid.Children.Add(hybridButton, 1, 0);
            optionGrid.Children.Add(streetButton, 2, 0);

            //////////////////////////////////////////////
            //// Bottom Menu
            //////////////////////////////////////////////
            Grid btm = new Grid
            {
                Children = {
                    { new Button {
                        Text = "  " + Translation.GetText(Trx.General_Select) + "  ",
                        BackgroundColor = Color.Green,
                    TextColor = Color.White,
                    Margin = new Thickness(hMargin),
                    Command = new Command(DoneClicked),
                    }, 0, 0 },
                    { new Button {
                        Text = "  " + Translation.GetText(Trx.General_Cancel) + "  ",
                        BackgroundColor = Color.Red,
                    TextColor = Color.White,
                    Margin = new Thickness(hMargin),
                    Command = new Command(CancelClicked),
                    }, 1, 0 },
                }
            };

            // Kept in a field because the autocomplete results remove it from MainGrid and
            // ClearAutoCompleteResults puts it back.
            BtmStk = new StackLayout
            {
                Children = {
                    optionGrid,
                    btm,
                },
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 10, 25)
            };

            Button backButton = new Button
            {
                Text = "  « " + Translation.GetText(Trx.General_Back) + "  ",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                BackgroundColor = Color.Blue,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 10, 0),
                Command = new Command(() => {
                    // Unlike Cancel, Back leaves Position unchanged. It only marks that nothing
                    // was selected.
                    PositionSelected = false;
                    ClosePage("",null,false);
                })
            };

            myLocationButton = new Button
            {
                ImageSource = "mylocation48.png",
                IsVisible = true,
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Command = new Command(OnLocationButtonClicked)
            };

            //////////////////////////////////////////////
            //// Top Bar
            //////////////////////////////////////////////
            Grid topBar = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    backButton
                }
            };

            // The custom my-location button is added to the top bar only on platforms other than
            // Android.
            if (!DeviceDependent.IsAndroid())
            {
                topBar.Children.Add(myLocationButton);
            }
            //////////////////////////////////////////////
            //// Search Entry
            //////////////////////////////////////////////
            SearchEntry = new SearchBar()
            {
                SearchCommand = new Command(() =>
                {
                    SearchTriggered();
                })
            };

            // SearchFocused is empty, so focusing the search bar has no effect. Text changes drive
            // the autocomplete.
            SearchEntry.Focused += SearchFocused;
            SearchEntry.TextChanged += SearchTextChanged;

            AutoCompleteResults = new Grid
            {
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Results grid columns: icon, text (which takes the remaining width), and an optional
            // distance.
            AutoCompleteResults.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }); // Icon
            AutoCompleteResults.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Text
            AutoCompleteResults.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }); // Distance

            //////////////////////////////////////////////
            //// Layout
            //////////////////////////////////////////////
            StackLayout topLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, DeviceDependent.TopMargin, 10, 0),
                Children = {
                    topBar
                }
            };

            // The search bar and the scrollable results grid appear only in search mode. Both sit
            // under the top bar in the same vertical stack.
            if (AllowSearch)
                topLayout.Children.Add(SearchEntry);

            if (AllowSearch)
                topLayout.Children.Add(new ScrollView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = AutoCompleteResults
                });

            // layout
            MainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    map,
                    topLayout,
                    BtmStk
                }
            };

            // Without search, a fixed marker image is drawn over the centre of the map. Done then
            // returns whatever position lies under that marker, the visible region's centre.
            if (!AllowSearch)
            {
                MainGrid.Children.Add(new Image()
                {
                    Source = "icons8locationfilled50.png",
                    IsVisible = true,
                    Margin = new Thickness(0, 0, 0, 50),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                });
            }
            // The child order in MainGrid sets the stacking: the map is at the bottom, and the top
            // and bottom overlays are drawn above it in the same cell.
            Content = MainGrid;

            ActivityIndicator ai = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.Black,
                MinimumHeightRequest = 40,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // BusyIndicator is built here but not added. StartActivityIndicator adds it as the
            // last child of MainGrid, so it covers everything else.
            BusyIndicator = new ContentView
            {
                Content = ai,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(1, 1, 1, 0.5)
            };


        }

        /// <summary>
        /// Detaches the TextChanged handler while setting the text, so a programmatic change does
        /// not start another autocomplete lookup. The handler is re-attached right after.
        /// </summary>
        void SetSearchText(string txt)
        {
            SearchEntry.TextChanged -= SearchTextChanged;
            SearchEntry.Text = txt;
            SearchEntry.TextChanged += SearchTextChanged;
        }

        /// <summary>
        /// Debounced autocomplete. For example, typing "a" then "b" within 750 ms gives nSearch 1
        /// and then 2. The first task wakes, sees 2 != 1, and quits, so only the second one calls
        /// the service.
        /// </summary>
        void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            nSearch++;
            int thisSearch = nSearch;
            string txt = SearchEntry.Text;
            Logger.Log(LogLevel.Debug, "Search Text = " + txt);
            // An empty search box clears the suggestions and brings back the bottom buttons. No
            // service call is made.
            if (txt.Length == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ClearAutoCompleteResults();
                });
            }
            else
            {
                // The service call runs off the UI thread. Every change to the view goes back
                // through Device.BeginInvokeOnMainThread.
                _ = Task.Run(async () =>
                {
                    await Task.Delay(750);
                    // A newer keystroke arrived during the delay, so this lookup is abandoned.
                    if (nSearch != thisSearch)
                        return;

                    // The search is biased to the visible map area: its centre and its radius in
                    // metres, rounded to 2 decimals. The device's current location is sent as the
                    // origin for distances.
                    double radius = Math.Round(map.VisibleRegion.Radius.Meters, 2);
                    JsonObj res = await APICall.CallAndWaitAsync("PlaceAutoComplete",
                        $"&txt={APICall.UrlEncode(txt)}&lng={map.VisibleRegion.Center.Longitude}&lat={map.VisibleRegion.Center.Latitude}" +
                        $"&radius={radius}&originLat={LocationTracking.CurrentPosition.Latitude}&originLng={LocationTracking.CurrentPosition.Longitude}&session={AutoCompleteSession}");

                    // The counter is checked a second time because the call may finish after a
                    // newer keystroke. A stale answer is dropped and does not overwrite newer
                    // results.
                    if (res.getInt("msg_no", 0) == 200 && nSearch == thisSearch)
                    {
                        // The returned session replaces the stored one, which links later requests
                        // to this autocomplete session.
                        AutoCompleteSession = res.getString("session", "");
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            AutoCompleteResults.Children.Clear();
                            ArrayList places = res.getArray("places");
                            if (places.Count > 0)
                            {
                                // Rows 0 and 1 hold a "search for the typed text" entry and its
                                // separator, so places start at row 2. When the answer has no
                                // places, the grid is left empty but the bottom buttons stay
                                // hidden only if they were already removed.
                                int row = 2;
                                AutoCompleteResults.RowDefinitions.Clear();

                                // One tap recognizer is shared by the first row's icon and label.
                                // It runs a full SearchPlaces search for the current text.
                                TapGestureRecognizer tap = new TapGestureRecognizer
                                {
                                    Command = new Command(
                                        execute: () => { ClearAutoCompleteResults(); SearchTriggered(); },
                                        canExecute: () => { return true; }
                                        )
                                };

                                Image image = new Image
                                {
                                    Source = "icons8searchfilledred30.png"
                                };
                                image.GestureRecognizers.Add(tap);

                                AutoCompleteResults.Children.Add(image, 0, 0);

                                Label label = new Label
                                {
                                    Text = txt,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    VerticalTextAlignment = TextAlignment.Center
                                };
                                label.GestureRecognizers.Add(tap);
                                AutoCompleteResults.Children.Add(label, 1, 0);

                                BoxView line = new BoxView
                                {
                                    HeightRequest = 1,
                                    Color = Color.Black,
                                };
                                AutoCompleteResults.Children.Add(line, 0, 1);
                                Grid.SetColumnSpan(line, 3);

                                AutoCompleteResults.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                                AutoCompleteResults.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });


                                // Each place takes two rows: its content, then a 1-unit separator.
                                // With 3 places, content goes in rows 2, 4 and 6, separators in
                                // rows 3, 5 and 7, and the grid ends with 8 row definitions.
                                foreach (JsonObj place in places)
                                {
                                    // Converts metres to km and rounds: 12345 gives 12.345, which
                                    // rounds to 12 (10 km or more gives whole km), and 3456 gives
                                    // 3.456, which rounds to 3.5. A distance of -1 becomes -0.001,
                                    // which is below zero and hides the km column.
                                    double dist = place.getDouble("distance", -1) / 1000;
                                    double dst = dist;
                                    if (dst >= 10)
                                        dst = Math.Round(dst, 0);
                                    else
                                        dst = Math.Round(dst, 1);

                                    string pId = place.getString("id", "");
                                    TapGestureRecognizer tap2;
                                    // A place with an id is a concrete location: tapping it
                                    // fetches its details and pins it. A place without an id is
                                    // only a query suggestion.
                                    if (pId.Length > 0)
                                    {
                                        tap2 = new TapGestureRecognizer
                                        {
                                            Command = new Command(() => { SearchItemTapped(pId); })
                                        };

                                        Image newImage = new Image
                                        {
                                            Source = "icons8locationblue30.png"
                                        };
                                        newImage.GestureRecognizers.Add(tap2);
                                        AutoCompleteResults.Children.Add(newImage, 0, row);

                                        // address
                                        StackLayout addrLayout = new StackLayout
                                        {
                                            Orientation = StackOrientation.Vertical,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Children = {
                                                new Label {
                                                    Text = place.getString("line1", ""),
                                                    FontSize = DeviceDependent.FontSize(12)
                                                },
                                                new Label {
                                                    Text = place.getString("line2", ""),
                                                    FontSize = DeviceDependent.FontSize(10)
                                                }
                                            }
                                        };
                                        addrLayout.GestureRecognizers.Add(tap2);
                                        AutoCompleteResults.Children.Add(addrLayout, 1, row);

                                    }
                                    else
                                    {

                                        // Tapping a suggestion copies its line1 into the search
                                        // box without firing autocomplete, clears the list, and
                                        // runs a full search with that text.
                                        tap2 = new TapGestureRecognizer
                                        {
                                            Command = new Command(() => { SetSearchText(place.getString("line1", "")); ClearAutoCompleteResults(); SearchTriggered(); })
                                        };

                                        Image newImage = new Image
                                        {
                                            Source = "icons8searchfilledred30.png"
                                        };
                                        newImage.GestureRecognizers.Add(tap2);
                                        AutoCompleteResults.Children.Add(newImage, 0, row);

                                        Label label2 = new Label
                                        {
                                            Text = place.getString("line1", ""),
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            VerticalTextAlignment = TextAlignment.Center
                                        };
                                        label2.GestureRecognizers.Add(tap2);
                                        AutoCompleteResults.Children.Add(label2, 1, row);

                                    }
                                    // The distance column is shown only for a non-negative
                                    // distance. It shares the row's tap recognizer, so tapping the
                                    // distance acts like tapping the row.
                                    if (dist >= 0)
                                    {
                                        // km
                                        StackLayout kmLayout = new StackLayout
                                        {
                                            Orientation = StackOrientation.Vertical,
                                            Children = {
                                                new Label {
                                                    Text = dst.ToString(),
                                                    FontSize = DeviceDependent.FontSize(16),
                                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                                    HorizontalTextAlignment =TextAlignment.Center,
                                                    VerticalTextAlignment = TextAlignment.End
                                                },
                                                new Label {
                                                    Text = "km away",
                                                    FontSize = DeviceDependent.FontSize(8),
                                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                                    HorizontalTextAlignment =TextAlignment.Center,
                                                    VerticalTextAlignment = TextAlignment.Start
                                                }
                                            }
                                        };

                                        kmLayout.GestureRecognizers.Add(tap2);
                                        AutoCompleteResults.Children.Add(kmLayout, 2, row);
                                    }


                                    BoxView line2 = new BoxView
                                    {
                                        HeightRequest = 1,
                                        Color = Color.Black,
                                    };
                                    AutoCompleteResults.Children.Add(line2, 0, row + 1);
                                    Grid.SetColumnSpan(line2, 3);

                                    AutoCompleteResults.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                                    AutoCompleteResults.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });

                                    // Skips past this place's content row and separator row.
                                    row += 2;
                                }

                                // The bottom buttons are taken off while suggestions show.
                                // ClearAutoCompleteResults restores them.
                                MainGrid.Children.Remove(BtmStk);
                            }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// The Contains check stops BtmStk from being added twice when this runs while the buttons
        /// are still visible.
        /// </summary>
        void ClearAutoCompleteResults()
        {
            AutoCompleteResults.Children.Clear();
            if (!MainGrid.Children.Contains(BtmStk))
                MainGrid.Children.Add(BtmStk);
        }

        /// <summary>
        /// Shows the spinner, fetches one place by id, and then, back on the UI thread, hides the
        /// spinner, closes the suggestions, replaces the pins with the result, and selects the
        /// first pin.
        /// </summary>
        void SearchItemTapped(string placeId)
        {
            Logger.Log(LogLevel.Debug, "Get Place " + placeId);
            Device.BeginInvokeOnMainThread(() =>
            {
                StartActivityIndicator();
                string txt = SearchEntry.Text;
                _ = Task.Run(async () =>
                {
                    double LongitudeDegrees = map.VisibleRegion.LongitudeDegrees;
                    double LatitudeDegrees = map.VisibleRegion.LatitudeDegrees;
                    double Radius = map.VisibleRegion.Radius.Meters;
                    // The session parameter is left out entirely when no autocomplete session is
                    // held.
                    string session = (AutoCompleteSession.Length > 0) ? ("&session=" + AutoCompleteSession) : "";
                    JsonObj res = await APICall.CallAndWaitAsync("PlaceDetail",
                                    $"&placeId={placeId}" + session);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        StopActivityIndicator();
                        // The spinner and suggestions are cleared whatever the status. Pins change
                        // only on status 200.
                        ClearAutoCompleteResults();
                        if (res.getInt("msg_no", 0) == 200)
                        {
                            ArrayList places = res.getArray("places");
                            AddPlacesToMap(places);

                            if (map.Pins.Count > 0)
                            {
                                map.SelectedPin = map.Pins[0];
                            }
                            // The session ends once a place has been resolved, so the next typing
                            // starts a fresh one.
                            AutoCompleteSession = "";   // new session for new search
                        }
                    });
                });
            });
        }
        //////////////////////////////////////////////
        //// Our Events
        //////////////////////////////////////////////

        void SearchFocused(object sender, FocusEventArgs e)
        {
        }

        /// <summary>
        /// Selecting any pin other than the custom tapped pin removes that custom pin and forgets
        /// it. Selecting the tapped pin again keeps it.
        /// </summary>
        void MapPinSelected(object sender, MapPinSelectEventArgs e)
        {
            Pin p = e.Pin;
            if (p != TappedPin)
            {
                if (TappedPin != null)
                    map.Pins.Remove(TappedPin);
                TappedPin = null;
            }
        }

        /// <summary>
        /// At most one custom pin exists. The previous one is removed before a new one is placed at
        /// the tap, and the new one is selected so Done picks it up.
        /// </summary>
        void MapTapped(object sender, MapTapEventArgs e)
        {
            if (TappedPin != null)
            {
                map.Pins.Remove(TappedPin);
            }

            TappedPin = new Pin
            {
                Label = "Custom",
                Position = e.Position
            };
            map.Pins.Add(TappedPin);
            map.SelectedPin = TappedPin;
        }

        /// <summary>
        /// Full search for the search box text inside the visible map region. It sends the centre,
        /// the span in degrees and the radius in metres. A status other than 200 shows an error
        /// alert and leaves the current pins.
        /// </summary>
        void SearchTriggered()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                StartActivityIndicator();
                string txt = SearchEntry.Text;
                _ = Task.Run(async () =>
                {
                    double LongitudeDegrees = map.VisibleRegion.LongitudeDegrees;
                    double LatitudeDegrees = map.VisibleRegion.LatitudeDegrees;
                    double Radius = map.VisibleRegion.Radius.Meters;
                    JsonObj res = await APICall.CallAndWaitAsync("SearchPlaces",
                                    $"&txt={APICall.UrlEncode(txt)}&lng={map.VisibleRegion.Center.Longitude}&lat={map.VisibleRegion.Center.Latitude}" +
                                    $"&dlng={LongitudeDegrees}&dlat={LatitudeDegrees}&radius={Radius}");

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        StopActivityIndicator();
                        if (res.getInt("msg_no", 0) == 200)
                        {
                            ArrayList places = res.getArray("places");
                            AddPlacesToMap(places);
                        }
                        else
                            _ = DisplayErrorAlert(Trx.General_Error);
                    });
                });
            });
        }

        /// <summary>
        /// Replaces every pin on the map, including a custom tapped pin, with one pin per returned
        /// place. It then zooms so the pins fit.
        /// </summary>
        void AddPlacesToMap(ArrayList places)
        {
            map.Pins.Clear();

            foreach (JsonObj o in places)
            {
                string addr = o.getString("address", "");
                string id = o.getString("id", "");
                string name = o.getString("name", "");
                double lat = o.getDouble("lat", -999);
                double lng = o.getDouble("lng", -999);

                Pin pin = new Pin
                {
                    Address = addr,
                    Position = new Position(lat, lng),
                    Label = name,
                    Type = PinType.Place,
                };

                // Clicking a result pin writes its position straight into the public Position
                // field, even before Select is pressed.
                pin.Clicked += (object sender, EventArgs e) =>
                {
                    Pin p = (Pin)sender;
                    Position = p.Position;
                    Logger.Log(LogLevel.Debug, "Position set to " + Position.ToString());
                };

                // Any property change on a result pin also copies its position into Position.
                pin.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
                {
                    Pin p = (Pin)sender;
                    Position = p.Position;
                    Logger.Log(LogLevel.Debug, "Position set to 2 " + Position.ToString());
                };

                map.Pins.Add(pin);

            }
            // Runs after the loop so the zoom covers every pin just added.
            map.ZoomToIncludePositionAndPins();
        }


        //////////////////////////////////////////////
        //// Location Tracker
        //////////////////////////////////////////////
        void OnLocationTracker(object sender, Position e)
        {
            // The first location update recentres the map only if the constructor had no real
            // position. PositionSet then blocks later updates from fighting the user's panning.
            if (!PositionSet)
            {
                map.MoveToRegion(MapSpan.FromCenterAndRadius(LocationTracking.CurrentPosition, Distance.FromMiles(2)));
                Center = LocationTracking.CurrentPosition;
                PositionSet = true;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Registered on appearing and removed on disappearing, so the handler only runs while
            // the page is shown.
            LocationTracking.AddLocationMonitor(OnLocationTracker);
        }
        protected override void OnDisappearing()
        {
            LocationTracking.RemoveLocationMonitor(OnLocationTracker);
            base.OnDisappearing();
        }

        //////////////////////////////////////////////
        //// Button Clicked Event
        //////////////////////////////////////////////
        void OnLocationButtonClicked(object sender)
        {
            // Recentres on the live location with the same 2-mile radius and updates Center to
            // match.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(LocationTracking.CurrentPosition, Distance.FromMiles(2)));
            Center = LocationTracking.CurrentPosition;
        }

        /// <summary>
        /// Picks the result in priority order: Center if the map is null; in search mode, the
        /// selected pin; otherwise the visible region's centre, or Center if that region is null.
        /// </summary>
        void DoneClicked(object sender)
        {
            if (map == null)
            {
                Logger.Log(LogLevel.Info, "Map is null");
                Position = Center;
            }
            else if (AllowSearch)
            {
                // In search mode, Select with no pin selected shows an error alert and keeps the
                // page open.
                if (map.SelectedPin == null)
                {
                    _ = DisplayErrorAlert(Trx.General_Error);
                    return;
                }
                else
                {
                    Position = map.SelectedPin.Position;
                    // PositionName comes from result pins only. For the custom tapped pin it keeps
                    // its previous value, which starts as "".
                    if (map.SelectedPin != TappedPin)
                        PositionName = map.SelectedPin.Label;
                }
            }

            else if (map.VisibleRegion == null)
            {
                Logger.Log(LogLevel.Info, "Map VR is null");
                Position = Center;
            }
            else
            {
                // Without search, the result is whatever lies under the centred marker image.
                Position = map.VisibleRegion.Center;
            }

            System.Console.WriteLine($"Lat={Position.Latitude}, Lng={Position.Longitude}");
            // PositionSelected is set before ClosePage, so the caller sees it once the page
            // closes.
            PositionSelected = true;
            ClosePage("", null, false);
        }

        void CancelClicked(object sender)
        {
            // Cancel clears Position to (0,0), the same value the constructor treats as "no
            // position".
            Position = new Position(0, 0);
            PositionSelected = false;
            ClosePage("", null, false);
        }

        /// <summary>
        /// The three map-type buttons only switch map.MapType; they do not touch pins or the
        /// selection.
        /// </summary>
        void HybridClicked(object sender)
        {
            map.MapType = MapType.Hybrid;
        }
        void StreetClicked(object sender)
        {
            map.MapType = MapType.Street;
        }
        void SatelliteClicked(object sender)
        {
            map.MapType = MapType.Satellite;
        }

        /// <summary>
        /// Adding the overlay last puts it above the map and the other overlays.
        /// </summary>
        void StartActivityIndicator()
        {
            MainGrid.Children.Add(BusyIndicator);
        }

        /// <summary>
        /// Removes the overlay added by StartActivityIndicator.
        /// </summary>
        void StopActivityIndicator()
        {
            MainGrid.Children.Remove(BusyIndicator);
        }

    }
}
