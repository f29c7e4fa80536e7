using System;

namespace TypeLib
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Seconds since 1970-01-01 of the time as it is written, whatever its Kind.
        /// </summary>
        public static long ToUnixTimeStamp(this DateTime d)
        {
            return (long)(d - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
