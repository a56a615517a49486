/*
 * Holds the Unix epoch in UTC as a Timestamp, converted implicitly from DateTime.
 */
using System;


namespace TcHmiSrv
{
    static class UnixTime
    {
        public static readonly TcHmiSrv.Timestamp UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    };
}
