using System;

namespace ZendeTo
{
    /// <summary>
    /// A call in a call log: the other phone and when the call started.
    /// </summary>
    public class CallRecord
    {
        public string Phone { get; set; } = "";
        public DateTime CallTime { get; set; }
        public string FormattedTime { get; set; } = "";
    }
}
