/*
 * Two mutable value types: an identifier with a last-executed time, and an id with a reference
 * type and status.
 */
using System;

namespace ZendeTo
{
    public struct ExecutedEvent
    {
        public DateTime LastExecuted;
        public string Identifier;
    }

    public struct RecordID
    {
        public int Id;
        public int ReferenceType;
        public int Status;
    }
}
