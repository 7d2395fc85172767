/*
 * Two process-wide static DateTime values, shared across the partial class.
 */
using System;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        /// <summary>
        /// Reads DateTime.MinValue until something assigns it.
        /// </summary>
        public static DateTime StartTime;
        public static DateTime EndTime;
    }
}
