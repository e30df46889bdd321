/*
 * Lets a subclass copy fresh values into its fields through typed helpers that all lead to one
 * generic compare-and-assign. That step sets the shared Updated flag whenever any field really
 * changes. Nothing here resets Updated, so it stays true until the caller clears it.
 */
using System;
using System.Collections.Generic;

namespace ZendeTo
{
    /// <summary>
    /// Base of objects refreshed from the backend: Updated tells whether the last refresh changed anything.
    /// </summary>
    public class UpdateTrackObject
    {
        public bool Updated = false;

        public void UpdateInt(ref int field, int value)
        {
            Update(ref field, value);
        }

        public void UpdateLong(ref long field, long value)
        {
            Update(ref field, value);
        }

        public void UpdateDouble(ref double field, double value)
        {
            Update(ref field, value);
        }

        public void UpdateString(ref string field, string value)
        {
            Update(ref field, value);
        }

        public void UpdateBool(ref bool field, bool value)
        {
            Update(ref field, value);
        }

        public void UpdateDateTime(ref DateTime field, DateTime value)
        {
            Update(ref field, value);
        }

        void Update<T>(ref T field, T value)
        {
            // Uses the type's default equality, so strings compare by value and two nulls count as
            // equal. An equal value leaves both the field and the flag untouched.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                Updated = true;
            }
        }
    }
}
