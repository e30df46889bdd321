using System;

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
            if (field != value)
            {
                field = value;
                Updated = true;
            }
        }

        public void UpdateLong(ref long field, long value)
        {
            if (field != value)
            {
                field = value;
                Updated = true;
            }
        }

        public void UpdateDouble(ref double field, double value)
        {
            if (field != value)
            {
                field = value;
                Updated = true;
            }
        }

        public void UpdateString(ref string field, string value)
        {
            if (field != value)
            {
                field = value;
                Updated = true;
            }
        }

        public void UpdateBool(ref bool field, bool value)
        {
            if (field != value)
            {
                field = value;
                Updated = true;
            }
        }

        public void UpdateDateTime(ref DateTime field, DateTime value)
        {
            if (field != value)
            {
                field = value;
                Updated = true;
            }
        }
    }
}
