/*
 * These switches are read once, when HashCodeHelper initializes; set them before its first use.
 */
namespace Internals.Functions
{
    internal static class HashCodeHelperSettings
    {
        public static bool UseDeterministicStringHashAlgorithm { get; set; }

        public static int CollectionHashSeedValue { get; set; }
    }
}
