/*
 * Keeps a process-wide list of status entries keyed by an (activity, function) pair. The list is
 * filled either one entry at a time by SetStatus or wholesale from a JSON list by UpdateStatuss.
 * Lookups scan the list and treat a missing entry as offline, and ShouldPostPosition combines two
 * such lookups for the driver app.
 */
using System.Collections;
using System.Collections.Generic;

namespace ZendeTo
{
    public static class OnlineStatusClass
    {
        public static List<OnlineStatusEntry> OnlineStatusList = new List<OnlineStatusEntry>();

        /// <summary>
        /// Works as an upsert: it adds an entry for a new pair, and otherwise overwrites the status
        /// of the first matching entry.
        /// </summary>
        public static void SetStatus(int activity, int function, int status)
        {
            OnlineStatusEntry entry = GetOnlineEntry(activity, function);
            if (entry == null)
            {
                OnlineStatusList.Add(new OnlineStatusEntry(activity, function, status));
            }
            else
            {
                entry.Status = status;
            }
        }

        public static OnlineStatusEntry GetOnlineEntry(int activity, int function)
        {
            // A linear scan that returns the first entry matching both keys, or null when none
            // does.
            foreach (var entry in OnlineStatusList)
            {
                if (entry.Activity == activity && entry.Function == function)
                {
                    return entry;
                }
            }
            return null;
        }

        public static bool GetOnlineStatus(int activity, int function)
        {
            var entry = GetOnlineEntry(activity, function);
            if (entry == null)
            {
                return false;
            }
            else
            {
                // Any positive status counts as online; zero or a negative value does not.
                return entry.Status > 0;
            }
        }

        public static void UpdateStatuss(ArrayList list)
        {
            // Replaces the whole list, so pairs absent from the new data are dropped and later
            // lookups of them return false.
            OnlineStatusList.Clear();
            foreach (JsonObj item in list)
            {
                OnlineStatusList.Add(new OnlineStatusEntry(item));
            }
        }

        public static bool ShouldPostPosition(AppTypes appType)
        {
            if (appType == AppTypes.Driver)
            {
                // Returns true only in the driver app, and only when pair (4,1) or pair (4,2) has
                // a positive status.
                if (GetOnlineStatus(4, 1) || GetOnlineStatus(4, 2))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class OnlineStatusEntry
    {
        public int Activity;
        public int Function;
        public int Status;

        public OnlineStatusEntry(int activity, int function, int status)
        {
            Activity = activity;
            Function = function;
            Status = status;
        }

        public OnlineStatusEntry(JsonObj json)
        {
            // Reads keys A, F and S. A missing key yields 0, which GetOnlineStatus treats as
            // offline.
            Activity = json.getInt("A", 0);
            Function = json.getInt("F", 0);
            Status = json.getInt("S", 0);
        }
    }


}
