// A replacement for Newtonsoft.Json.Schema written for this project: only the members its callers
// use.
using System;

namespace Newtonsoft.Json.Schema
{
    /// <summary>
    /// This replacement needs no licence key: registering one only checks that a key was given.
    /// </summary>
    public static class License
    {
        #region Methods

        public static void RegisterLicense(string license)
        {
            if (string.IsNullOrWhiteSpace(license))
            {
                throw new ArgumentException("The licence key must not be empty.", nameof(license));
            }
        }

        #endregion
    }
}
