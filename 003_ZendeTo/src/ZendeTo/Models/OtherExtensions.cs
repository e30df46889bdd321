using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Globalization;

using Xamarin.Forms.Maps;

namespace ZendeTo
{
    /// <summary>
    /// Extensions.
    /// </summary>
    public static class OtherExtensions
    {
        /// <summary>
        /// Sort the specified observable collection and comparision delegate.
        /// </summary>
        /// <param name="collection">Collection. Generic type</param>
        /// <param name="comparison">The generic comparison delegate</param>
        /// <typeparam name="T">The generic type.</typeparam>
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            // Sorts a copy, then moves items in place, so the same collection instance stays bound
            // and raises move notifications instead of being replaced.
            var sortableList = new List<T>(collection);
            sortableList.Sort(comparison);

            for (int i = 0; i < sortableList.Count; i++)
            {
                // Items before index i are already in sorted order, so moving the next sorted item
                // to i keeps them there.
                collection.Move(collection.IndexOf(sortableList[i]), i);
            }
        }

        /// <summary>
        /// Distance from two specified positions.
        /// </summary>
        /// <returns>the squared distance as a double value.</returns>
        /// <param name="position">the destination.</param>
        /// <param name="position2">the position where to count the distance from.</param>
        public static double Distance(this Position position, Position position2)
        {
            // Squared difference in degrees, with no square root and no earth curvature. It only
            // orders nearer against farther and is not a length. Example: (1,1) to (0,0) gives 2.
            return Math.Pow(position.Latitude - position2.Latitude, 2) + Math.Pow(position.Longitude - position2.Longitude, 2);
        }

        /// <summary>
        /// Get the time for the datetime.
        /// </summary>
        /// <returns>The time in string form.</returns>
        /// <param name="time">the DateTime time.</param>
        public static string DBTime(this DateTime time)
        {
            // Converts to UTC first; ToUniversalTime treats an Unspecified Kind as local. HH is a
            // 24-hour clock.
            return time.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Get the time db time.
        /// </summary>
        /// <returns>The time db time in URL encode format.</returns>
        /// <param name="time">the time.</param>
        public static string URLDBTime(this DateTime time)
        {
            // Encoded because the timestamp holds a space and colons.
            return APICall.UrlEncode(time.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// Do not wait for a task to complete.
        /// </summary>
        /// <returns>void.</returns>
        /// <param name="task">the task.</param>
        public static void DoNotAwait(this Task task) { }

        /// <summary>
        /// Gets the URL parameter values for the Latitude and Longitude of the position with a specified parameter prefix.
        /// </summary>
        /// <returns>a url specification of the position parameters.</returns>
        /// <param name="position">the position.</param>
        /// <param name="pfx">the url parameter prefix.</param>
        public static string GetUrlParams(this Position position, string pfx)
        {
            // en-US forces '.' as the decimal separator. "#.#####" rounds to five decimals and
            // drops trailing zeros, so 12.3456789 gives "12.34568", 0.5 gives ".5", and exactly 0
            // gives an empty value.
            return $"&{pfx}Lat={position.Latitude.ToString("#.#####", new CultureInfo("en-US"))}&{pfx}Lng={position.Longitude.ToString("#.#####", new CultureInfo("en-US"))}";
        }
    }
}
