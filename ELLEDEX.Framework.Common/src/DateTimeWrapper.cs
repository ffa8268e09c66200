/*
 * Holds an optional DateTime in a public nullable field: the parameterless constructor leaves
 * Value null, while Now and the DateTime constructor set it, Now using local time.
 */
using System;

namespace ELLEDEX.Framework.Common
{
    public class DateTimeWrapper
    {
        public DateTime? Value;

        public static DateTimeWrapper Now
        {
            get
            {
                return new DateTimeWrapper(DateTime.Now);
            }
        }

        public DateTimeWrapper()
        {
        }

        public DateTimeWrapper(DateTime dateTime)
        {
            this.Value = new DateTime?(dateTime);
        }
    }
}
