/*
 * Lets an action run once per identifier within a two-second window: ShouldExecute prunes stale
 * entries, then refuses any id still recorded.
 */
using System;
using System.Collections.Generic;

namespace ZendeTo
{
	public static class EventDebouncer
	{
        static List<ExecutedEvent> eventList = new List<ExecutedEvent>();
		public static List<ExecutedEvent> EventList { get => eventList; set => eventList = value; }

		public static bool ShouldExecute(string id)
		{
			ClearEventList();
			if (EventList.Exists(x => x.Identifier.Equals(id)))
			{
				return false;
			}
			EventList.Add(new ExecutedEvent() { Identifier = id, LastExecuted = DateTime.Now });
			return true;
		}

		static void ClearEventList()
		{
			// Refused calls never refresh LastExecuted, so an id accepted at 0 ms is refused until
			// over 2000 ms have passed, and accepted again at 2500 ms.
			EventList.RemoveAll(x => (DateTime.Now - x.LastExecuted).TotalMilliseconds > 2000);
		}

	}
}
