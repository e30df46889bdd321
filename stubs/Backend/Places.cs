// Stand-in for the PHP backend's place functions: an account's saved places (SaveLocation, DeleteLocation),
// the place search over the seed's places (SearchPlaces, PlaceAutoComplete, PlaceDetail: found by name,
// nearest first), and SendLocation, which pushes a location to the account of another phone.

using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public static partial class Api
    {
        // &name=&lat=&lng= [&locid= to change one] -> id
        public static JObject SaveLocation(Call c)
        {
            string name = c.Str("name").Trim();
            if (name.Length == 0 || !c.Has("lat") || !c.Has("lng"))
                return Reply(400);
            Place p = new Place { Id = c.Store.NewId() };
            if (c.Has("locid"))
            {
                p = c.Account.Locations.FirstOrDefault(x => x.Id == c.Long("locid"));
                if (p == null)
                    return Reply(400);
            }
            else
                c.Account.Locations.Add(p);
            p.Name = name;
            p.Lat = c.Double("lat");
            p.Lng = c.Double("lng");
            JObject r = Reply(200);
            r["id"] = p.Id;
            return r;
        }

        // &locid=
        public static JObject DeleteLocation(Call c)
        {
            return Reply(c.Account.Locations.RemoveAll(x => x.Id == c.Long("locid")) > 0 ? 200 : 400);
        }

        // The seed's places whose name holds txt (case and accents aside), nearest to lat, lng first.
        static Place[] FindPlaces(Call c)
        {
            string txt = c.Str("txt").Trim();
            CompareInfo ci = CultureInfo.InvariantCulture.CompareInfo;
            return c.Store.Places.Where(p => txt.Length > 0 && ci.IndexOf(p.Name, txt, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0)
                .OrderBy(p => Store.Km(c.Double("lat"), c.Double("lng"), p.Lat, p.Lng)).ToArray();
        }

        static JObject PlacesReply(params Place[] places)
        {
            JObject r = Reply(200);
            r["places"] = new JArray(places.Select(p => { JObject j = PlaceJson(p); j["id"] = p.Id.ToString(); return j; }));
            return r;
        }

        // &txt=&lng=&lat=&dlng=&dlat=&radius= -> places (id, name, address, lat, lng)
        public static JObject SearchPlaces(Call c)
        {
            return PlacesReply(FindPlaces(c));
        }

        // &txt=&lng=&lat=&radius=&originLat=&originLng=&session= -> session, places (id, line1, line2, distance in metres from the origin)
        public static JObject PlaceAutoComplete(Call c)
        {
            JObject r = Reply(200);
            r["session"] = c.Str("session").Length > 0 ? c.Str("session") : RandomHex(8);
            r["places"] = new JArray(FindPlaces(c).Take(5).Select(p => new JObject
            {
                ["id"] = p.Id.ToString(), ["line1"] = p.Name, ["line2"] = p.Address,
                ["distance"] = Math.Round(Store.Km(c.Double("originLat"), c.Double("originLng"), p.Lat, p.Lng) * 1000)
            }));
            return r;
        }

        // &placeId=[&session=] -> places: the one place
        public static JObject PlaceDetail(Call c)
        {
            Place p = c.Store.Places.FirstOrDefault(x => x.Id == c.Long("placeId"));
            return p == null ? Reply(400) : PlacesReply(p);
        }

        // &toPhone=&locLat=&locLng=&locName= : a FriendLocation push to the account of that phone.
        public static JObject SendLocation(Call c)
        {
            Account to = c.Store.AccountByPhone(c.Str("toPhone"));
            if (to == null || !c.Has("locLat") || !c.Has("locLng"))
                return Reply(400);
            JObject data = new JObject
            {
                ["msgType"] = "FriendLocation", ["locLat"] = c.Double("locLat"), ["locLng"] = c.Double("locLng"),
                ["locName"] = c.Str("locName"), ["FromPhone"] = c.Account.Phone
            };
            c.Store.Notify(to.Id, "Location", c.Account.Phone + " sent you a location: " + c.Str("locName"), data);
            return Reply(200);
        }
    }
}
