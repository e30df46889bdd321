/*
 * Models a place shown as a list item: a named saved position, the device's current location, or a
 * point picked on a map, with its display name and background colour derived from that kind. A
 * static observable MyLocations collection holds the saved places. UpdateLocations rebuilds it
 * from server JSON and sorts it by name. Positions are rounded to five decimals when set, and
 * (0,0) means "no position". SelectLocation asks the user through an action sheet and returns a
 * new Location or null. SaveLocation, SaveLocationAsync and GetUrlParams write API query strings
 * with en-US number formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Collections.ObjectModel;

namespace ZendeTo
{
    public class Location : VFListViewItem
    {
        /// <summary>
        /// Shared by every page. Being an ObservableCollection, adds, removes and clears raise
        /// change notifications to any bound list.
        /// </summary>
        public static ObservableCollection<Location> MyLocations = new ObservableCollection<Location>();
        public LocationType locationType;
        /// <summary>
        /// Only written through the position setter, so it always holds values rounded to five
        /// decimals.
        /// </summary>
        private Position _Position;
        public string _name = "";
        public int id = 0;

        public Position position
        {

            get
            {
                return _Position;
            }

            set
            {
                // Rounds to five decimals, e.g. 32.1234567 becomes 32.12346. The setter raises a
                // change for "name" because a ChooseFromMap name embeds the formatted position and
                // depends on its validity.
                double lat = System.Math.Round(value.Latitude, 5);
                double lng = System.Math.Round(value.Longitude, 5);
                _Position = new Position(lat, lng);
                Logger.Log(LogLevel.Info, "Position Changed " + GetFormattedPosition());
                this.OnPropertyChanged("name");

            }

        }

        public string name
        {
            get
            {
                // ChooseFromMap with a valid position gives the translated label plus _name, or
                // the formatted position when _name is empty. Without a valid position it gives
                // the label alone. CurrentLocation always gives its translated label and ignores
                // _name. Other kinds return _name.
                if (locationType == LocationType.ChooseFromMap)
                {
                    Logger.Log(LogLevel.Info, "Location is choose from map");
                    if (ValidPosition())
                        return Translation.GetText(Trx.Location_ChooseFromMap) + " (" + (_name.Length > 0 ? _name : GetFormattedPosition()) + ")";
                    else
                    {
                        Logger.Log(LogLevel.Info, "Position Not Valid (" + GetFormattedPosition() + ")");
                        return Translation.GetText(Trx.Location_ChooseFromMap);
                    }
                }
                else if (locationType == LocationType.CurrentLocation)
                    return Translation.GetText(Trx.Location_CurrentLocation);
                else
                    return _name;

            }
            set
            {
                _name = value;
                this.OnPropertyChanged("name");
            }
        }

        public Color BackGroundColor
        {
            get
            {
                // Current location is sky blue and map choice yellow. Other items are light grey
                // on Android and transparent elsewhere.
                if (locationType == LocationType.CurrentLocation)
                    return Color.SkyBlue;
                if (locationType == LocationType.ChooseFromMap)
                    return Color.Yellow;

                if (DeviceDependent.IsAndroid())
                    return Color.FromRgb(245, 245, 245);
                return Color.Transparent;


            }

        }


        public Location(LocationType locType)
        {
            locationType = locType;
           if (locType == LocationType.CurrentLocation)
            {
                // The position is fetched on a pool thread and assigned when it arrives. The
                // constructor returns first, so position stays (0,0) until then, and the name
                // change notification is raised from that background thread.
                Task.Run(async () =>
                {
                    position = await LocationTracking.GetCurrentPosition();
                });
            }
        }

        /// <summary>
        /// locationType is left at its enum default here. Setting position last raises the name
        /// notification after both fields are filled.
        /// </summary>
        public Location(string nam, Position pos)
        {
            name = nam;
            position = pos;
        }

        public string GetFormattedPosition()
        {
            // Display-only format with three decimals in the current culture, e.g. 32.12346 gives
            // "32.123".
            return _Position.Latitude.ToString("F3") + " , " + _Position.Longitude.ToString("F3");
        }

        /// <summary>
        /// Reads keys prefixed by pfx, the same keys GetUrlParams writes; e.g. pfx "From" reads
        /// FromLocName, FromLat, FromLng and FromLocId. Missing values fall back to "" and 0. A
        /// non-empty overrideName is trimmed and wins over the JSON name.
        /// </summary>
        public Location(JsonObj json, string pfx, string overrideName = "")
        {
            if (overrideName.Length > 0)
                name = overrideName.Trim();
            else
                name = json.getString(pfx + "LocName", "");
            position = new Position(json.getDouble(pfx + "Lat", 0), json.getDouble(pfx + "Lng", 0));
            id = json.getInt(pfx + "LocId", 0);
        }

        public void SaveLocation()
        {

            // The en-US culture keeps '.' as the decimal separator whatever the device locale. F5
            // matches the setter's five-decimal rounding. locid is sent only for an already saved
            // location (id > 0).
            string prms = "&name=" + APICall.UrlEncode(name) + "&lat=" + position.Latitude.ToString("F5", new System.Globalization.CultureInfo("en-US")) + "&lng=" + position.Longitude.ToString("F5", new System.Globalization.CultureInfo("en-US"));
            if (id > 0)
                prms += "&locid=" + id;
            APICall.Call("SaveLocation", prms, true);
        }

        public async Task<bool> SaveLocationAsync()
        {
            string prms = "&name=" + APICall.UrlEncode(name) + "&lat=" + position.Latitude.ToString("F5", new System.Globalization.CultureInfo("en-US")) + "&lng=" + position.Longitude.ToString("F5", new System.Globalization.CultureInfo("en-US"));
            if (id > 0)
                prms += "&locid=" + id;
            JsonObj json = await APICall.CallAndWaitAsync("SaveLocation", prms, true);
            // A new location takes the id returned by the server. Success is reported only when
            // msg_no is 200; a missing msg_no reads as 0 and gives false.
            if (id == 0) id = json.getInt("id", 0);
            return (json.getInt("msg_no", 0) == 200);
        }

        static public Location addLocation(string name, Position pos)
        {
            Location loc = new Location(name, pos);
            MyLocations.Add(loc);
            return loc;
        }

        static public void addLocation(Location loc)
        {
            MyLocations.Add(loc);
        }

        static public void removeLocation(Location loc)
        {
            MyLocations.Remove(loc);
        }

        static public void getLocations()
        {

        }

        public string getLabel()
        {
            // Rough label with up to two decimals in the current culture, e.g. 32.12346 gives
            // "32.12°".
            return name + " (" + position.Latitude.ToString("#.##") + "°," + position.Longitude.ToString("#.##") + "°)";
        }

        public string GetUrlParams(string pfx)
        {
            // "#.#####" writes up to five decimals and drops trailing zeros, e.g. 32.1 gives
            // "32.1". The keys mirror the JSON constructor so the server can echo them back.
            return "&" + pfx + "LocName=" + APICall.UrlEncode(name) + "&" + pfx + "LocId=" + id + "&" + pfx + "Lat=" +
                position.Latitude.ToString("#.#####", new CultureInfo("en-US")) + "&" + pfx + "Lng=" + position.Longitude.ToString("#.#####", new System.Globalization.CultureInfo("en-US"));
        }
        /// <summary>
        /// The choice is matched by its display string against the translated labels and then
        /// against saved names. Cancel, or any string matching nothing, leaves validPosition false
        /// and returns null.
        /// </summary>
        async static public Task<Location> SelectLocation(string desc, Page page, bool showSaved = true)
        {
            var position = new Position();
            bool validPosition = false;
            var possiblities = new List<string>();
            if (showSaved)
            {
                foreach (Location loc in MyLocations)
                {
                    possiblities.Add(loc.name);
                }
            }
            possiblities.Add(Translation.GetText(Trx.Location_CurrentLocation));
            possiblities.Add(Translation.GetText(Trx.Location_ChooseFromMap));



            var action = await page.DisplayActionSheet(desc, Translation.GetText(Trx.General_Cancel), null, possiblities.ToArray());
            if (action == Translation.GetText(Trx.Location_CurrentLocation))
            {
                Logger.Log(LogLevel.Info, "Getting current position");
                position = await LocationTracking.GetCurrentPosition();
                Console.WriteLine("Lat=" + position.Latitude + ", Lng=" + position.Longitude);
                validPosition = LocationTracking.ValidPosition;
            }
            else if (action == Translation.GetText(Trx.Location_ChooseFromMap))
            {
                Console.WriteLine("Choosing From Map");
                // The map page is shown modally without awaiting. Its Disappearing event sets the
                // AutoReset handle, and the wait runs on a pool thread so the UI thread stays free
                // while the user picks.
                EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

                ChooseLocationOnMap mapPage = new ChooseLocationOnMap(new Position(0, 0));
                mapPage.Disappearing += (sender2, e2) => waitHandle.Set();

                BaseApp.ShowModalPage(mapPage).DoNotAwait();

                await Task.Run(() => waitHandle.WaitOne());
                waitHandle.Dispose();

                position = mapPage.Position;
                // An untouched map leaves (0,0), which counts as no choice.
                validPosition = (position == new Position(0, 0)) ? false : true; // validate data
                // A name supplied by the map page replaces the menu label and becomes the new
                // Location's name.
                if (mapPage.PositionName.Length >0)
                    action = mapPage.PositionName;
                
            }
            else
            {
                // The loop does not stop at a match, so with duplicate names the last matching
                // saved location supplies the position.
                foreach (Location loc in MyLocations)
                {
                    if (action == loc.name)
                    {
                        position = loc.position;
                        validPosition = true;
                    }
                }


            }
            if (validPosition)
            {
                // The result is a fresh Location built with the name constructor, so its
                // locationType is the enum default. It is not added to MyLocations.
                Location chosen = new Location(action, position);
                return chosen;
            }
            else
                return null;


        }

        static public void UpdateLocations(System.Collections.ArrayList list)
        {
            // The list is cleared first, so the server list fully replaces local entries. A null
            // name is replaced with "" so sorting and display keep working.
            ZendeTo.Location.MyLocations.Clear();
            foreach (JsonObj json in list)
            {

                string name = json.getString("name","");
                if (name == null)
                {
                    name = "";
                    Logger.Log(LogLevel.Info, "Location name is null");
                }
                int id = json.getInt("id", 0);
                double lat = json.getDouble("lat", 0);
                double lng = json.getDouble("lng", 0);
                Location loc = new Location(name, new Position(lat, lng));
                Console.WriteLine("Adding Location " + name + " " + lat + " " + lng);
                loc.id = id;
                addLocation(loc);

            }
            SortLocations();
        }

        /// <summary>
        /// Returns name, which SortLocations compares.
        /// </summary>
        public override string ToString()
        {
            string s = (this.name == null ? "null" : this.name);
            return this.name;

        }

        public bool ValidPosition()
        {
            // (0,0) is the "no position" marker used across this class and SelectLocation.
            return position != new Position(0, 0);
        }

        public static void SortLocations()
        {
            OtherExtensions.Sort(MyLocations, (Location a, Location b) =>
            {
                // Uses culture-sensitive string comparison of the names.
                return a.ToString().CompareTo(b.ToString());
            });

        }

        /// <summary>
        /// Returns the first location with this id, or null. Unsaved locations all have id 0, so
        /// looking up 0 returns the first unsaved one.
        /// </summary>
        public static Location GetLocation(int id)
        {
            foreach (Location l in Location.MyLocations)
            {
                if (l.id == id)
                    return l;
            }
            return null;
        }

		/// <summary>
		/// A null argument never matches. Two CurrentLocation items always match. Otherwise a match
		/// needs checkPosition and a distance below 0.000001, except that a Position item without
		/// checkPosition also matches the same reference or a near-identical position.
		/// </summary>
		public bool SameLocation(Location loc, bool checkPosition = false)
		{
            if (loc == null)
                return false;
			switch (this.locationType)
			{
				case LocationType.CurrentLocation:
					if (loc.locationType == LocationType.CurrentLocation)
						return true;
                    else
                        return checkPosition && OtherExtensions.Distance(this.position,loc.position) < 0.000001;

				case LocationType.ChooseFromMap:
                    return checkPosition && OtherExtensions.Distance(this.position,loc.position) < 0.000001;

				case LocationType.Position:
                    if (checkPosition)
                        return OtherExtensions.Distance(this.position,loc.position) < 0.000001;
                    return loc == this || OtherExtensions.Distance(this.position,loc.position) < 0.000001;

				default :
					return false;

			}

		}
	}
}
