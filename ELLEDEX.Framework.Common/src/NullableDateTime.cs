using System;

namespace ELLEDEX.Framework.Common
{
    // Class for nullable DateTime
    public class NullableDateTime
    {
        // default private member
        private Nullable<DateTime> nullDateTime = null;

        // public constructor
        public NullableDateTime() { }

        // public constructor
        public NullableDateTime(DateTime value) 
        {
            // The parameterless constructor leaves the value empty; this one always sets it.
            this.nullDateTime = new Nullable<DateTime>(value);
        }

        // Wrapper for nullDateTime.HasValue
        public bool HasValue { get { return this.nullDateTime.HasValue; } }
        
        // Wrapper for nullDateTime.Value
        public DateTime Value
        {
            // Reading Value when HasValue is false throws InvalidOperationException, so check
            // HasValue first.
            get { return this.nullDateTime.Value; }
            // Setting Value always makes HasValue true; there is no way to clear it again.
            set { this.nullDateTime = new Nullable<DateTime>(value); }
        }

        // convenient static property to get a current dateTime
        public static NullableDateTime Now { get { return new NullableDateTime(DateTime.Now); } }

        // convenient static property to get a current dateTime in GMT
        public static NullableDateTime UtcNow { get { return new NullableDateTime(DateTime.UtcNow); } }
    }
}
