/*
 * Exposes the Unix epoch as a single DateTime value of UTC kind.
 */
namespace TcHmiSrv.Core
{
    using System;

    public static class UnixTime
    {
        #region Field members

        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #endregion
    }
}
